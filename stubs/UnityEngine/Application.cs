// Stand-in for the Unity engine (UnityEngine): Application (paths and device facts settable by the player), Time
// (advanced by Engine.RunFrame), Debug (lines on standard output), Screen (fixed size) and SystemInfo.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage { Chinese = 6, English = 10, French = 14, Japanese = 22, Korean = 23, Thai = 36, ChineseSimplified = 40, ChineseTraditional = 41, Taiwanese = 43 }

	public static class Application
	{
		/// <summary>
		/// Settable here and starts as the working directory; Unity's dataPath is read-only.
		/// </summary>
		public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
		static string s_Persistent, s_Streaming;
		/// <summary>
		/// Falls back to dataPath when unset, while Unity gives a per-user folder of its own.
		/// </summary>
		public static string persistentDataPath { get { return s_Persistent ?? dataPath; } set { s_Persistent = value; } }
		public static string streamingAssetsPath { get { return s_Streaming ?? dataPath + "/StreamingAssets"; } set { s_Streaming = value; } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get; set; }
		/// <summary>
		/// Always true in this stub; in Unity it is false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		/// <summary>
		/// Only logs the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void Quit() { Engine.Quit(); }
		public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
		public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float timeSinceLevelLoad { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		internal static void Advance(float dt)
		{
			frameCount++;
			deltaTime = dt * timeScale;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
			unscaledTime += dt;
		}
		internal static void LevelLoaded() { timeSinceLevelLoad = 0f; }
		internal static void Reset()
		{
			time = deltaTime = unscaledTime = timeSinceLevelLoad = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public static class Debug
	{
		static void Write(string prefix, object message) { Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString())); }
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception exception)
		{
			lock (Engine.Exceptions) Engine.Exceptions.Add(exception);
			Write("Exception: ", exception);
		}
		/// <summary>
		/// Does nothing here; in Unity it pauses the editor.
		/// </summary>
		public static void Break() { }
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, Landscape = 3 }
	public struct Resolution { public int width; }
	public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

	public static class Screen
	{
		/// <summary>Fixed screen size; settable by the player (stand-in).</summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static Resolution currentResolution { get { return new Resolution { width = width }; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get; set; } =
			new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToString("N");
	}
}
