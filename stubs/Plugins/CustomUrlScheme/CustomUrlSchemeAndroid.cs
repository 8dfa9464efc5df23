// Stand-in for the device's custom URL scheme plug-in (CustomUrlSchemeAndroid): there is no launch URL unless the
// player sets one through LaunchUrl (stand-in API).
public static class CustomUrlSchemeAndroid
{
	/// <summary>Stand-in API: the URL the program was "launched" with; null means none.</summary>
	public static string LaunchUrl;

	/// <summary>The launch URL, or null; with clear true it is consumed (later calls return null).</summary>
	public static string GetLaunchedUrl(bool clear)
	{
		string url = LaunchUrl;
		if (clear) LaunchUrl = null;
		return url;
	}
}
