/*
 * Holds inspector references for an in-app web view window.
 */
using UnityEngine;
using UnityEngine.UI;


public class StandaloneWebView : MonoBehaviour {
    public string Url;
    public string SameDomainUrl;
    public GUIText status;
    public Button closeBtn;
}
