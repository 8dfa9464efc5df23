// Stand-in for the Unity engine (UnityEngine): Input. There is no keyboard or device here: the player holds keys with
// the stand-in call Input.PressKey and sets Input.mousePosition; location and gyro are off.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Tab = 9, Return = 13, Escape = 27,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54,
		C = 99, O = 111, LeftAlt = 308, Mouse0 = 323
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_Pending = new HashSet<KeyCode>(), s_Held = new HashSet<KeyCode>();

		/// <summary>Stand-in: holds key for one frame (GetKey/GetKeyDown are true during the next frame).</summary>
		public static void PressKey(KeyCode key) { s_Pending.Add(key); }

		public static bool GetKey(KeyCode key) { Begin(); return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { Begin(); return s_Held.Contains(key); }
		/// <summary>"Fire1" is the left mouse button (KeyCode.Mouse0), as in Unity's default input settings.</summary>
		public static bool GetButtonDown(string buttonName) { return buttonName == "Fire1" && GetKeyDown(KeyCode.Mouse0); }
		public static Vector3 mousePosition { get; set; }
		public static readonly LocationService location = new LocationService();
		public static readonly Gyroscope gyro = new Gyroscope();

		static int s_Frame = -1;
		// Keys pressed before a frame become held when that frame first asks.
		static void Begin()
		{
			if (s_Frame == Time.frameCount || !Engine.InFrame) return;
			s_Frame = Time.frameCount;
			s_Held.UnionWith(s_Pending);
			s_Pending.Clear();
		}
		internal static void EndFrame()
		{
			Begin();
			s_Held.Clear();
		}
		internal static void Reset() { s_Pending.Clear(); s_Held.Clear(); s_Frame = -1; mousePosition = default(Vector3); }
	}

	public enum LocationServiceStatus { Stopped = 0, Initializing = 1, Failed = 3 }
	public struct LocationInfo { public float latitude, longitude; }

	public class LocationService
	{
		public bool isEnabledByUser { get { return false; } }
		public LocationServiceStatus status { get { return LocationServiceStatus.Stopped; } }
		public LocationInfo lastData { get { return default(LocationInfo); } }
		public void Start() { }
		public void Stop() { }
	}

	public class Gyroscope { public bool enabled { get; set; } }
}
