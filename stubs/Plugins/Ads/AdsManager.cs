// Stand-in for the ad service (AdsManager): it caches and shows nothing.
using UnityEngine;

public class AdsManager
{
	public static readonly AdsManager Instance = new AdsManager();

	public void CacheInterstitial()
	{
	}

	public void ShowInterstitial()
	{
		Debug.Log("Ads (stand-in): no interstitial shown");
	}
}
