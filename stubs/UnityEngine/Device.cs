// Stand-in for the Unity engine (UnityEngine): the on-screen keyboard, the Java bridge
// (there is no Android here: calls do nothing and return defaults) and Analytics (events go nowhere).
using System.Collections.Generic;

namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		public static bool isSupported => false;
		public string text { get; set; } = "";
	}

	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) => default;
		public T GetStatic<T>(string fieldName) => default;
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
	}
}
