// Stand-in for the Prime31 Facebook/Twitter sign-in plug-ins (FacebookCombo, TwitterCombo, Facebook, FacebookManager):
// a sign-in service that never signs in. Login calls log and leave the user signed out, there is no access token,
// and Graph requests answer with an error through their callback.
using System;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			Debug.Log(obj == null ? "null" : obj.ToString());
		}
	}

	public class FacebookMeResult
	{
		public string id;
		public string name;
	}

	public static class FacebookManager
	{
		/// <summary>Raised when a Graph request completes; never raised, since no request reaches Facebook.</summary>
		public static event Action<object> graphRequestCompletedEvent { add { } remove { } }
	}

	public class Facebook
	{
		public static readonly Facebook instance = new Facebook();
		public bool debugRequests;

		public void getMe(Action<string, FacebookMeResult> completionHandler)
		{
			if (completionHandler != null) completionHandler("Facebook (stand-in): not signed in", null);
		}
	}

	public static class FacebookCombo
	{
		public static void init()
		{
		}

		public static void login()
		{
			Debug.Log("Facebook (stand-in): sign-in unavailable");
		}

		public static void loginWithReadPermissions(string[] permissions)
		{
			login();
		}

		public static string getAccessToken()
		{
			return string.Empty;
		}

		public static void logout()
		{
		}
	}

	public static class TwitterCombo
	{
		public static void init(string consumerKey, string consumerSecret)
		{
		}

		public static void showLoginDialog()
		{
			Debug.Log("Twitter (stand-in): sign-in unavailable");
		}
	}
}
