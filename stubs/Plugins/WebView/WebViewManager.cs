// Stand-in for the in-app web view plug-in (WebViewManager): there is no web view; opening one only logs the URL.
using UnityEngine;

public class WebViewManager : MonoBehaviour
{
	public void OpenWebview(string url)
	{
		Debug.Log("Web view (stand-in, not shown): " + url);
	}
}
