// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept in a JSON file (PlayerPrefs.FilePath, set by the player;
// in memory while it is null) and Resources.Load reading from a folder (Resources.Folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static string s_FilePath;
		static Dictionary<string, string[]> s_Values; // key -> [type ("f" or "s"), value]

		/// <summary>Stand-in: the JSON file the prefs live in (written on every change).</summary>
		public static string FilePath { get { return s_FilePath; } set { s_FilePath = value; s_Values = null; } }

		static Dictionary<string, string[]> Values
		{
			get
			{
				if (s_Values == null)
					s_Values = s_FilePath != null && File.Exists(s_FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(s_FilePath))
						: new Dictionary<string, string[]>();
				return s_Values;
			}
		}

		static string Get(string key, string type)
		{
			lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out string[] v) && v[0] == type ? v[1] : null;
		}
		static void Set(string key, string type, string value)
		{
			lock (typeof(PlayerPrefs)) { Values[key] = new[] { type, value }; Save(); }
		}

		public static float GetFloat(string key, float defaultValue = 0f) { string v = Get(key, "f"); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, "s") ?? defaultValue; }
		public static void SetFloat(string key, float value) { Set(key, "f", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s", value); }
		public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return Values.ContainsKey(key); }
		static void Save()
		{
			lock (typeof(PlayerPrefs))
				if (s_FilePath != null && s_Values != null)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(s_FilePath)));
					File.WriteAllText(s_FilePath, JsonSerializer.Serialize(s_Values));
				}
		}
	}

	public static class Resources
	{
		/// <summary>Stand-in: the folder Resources.Load reads (a path "a/b" is the file Folder/a/b.png, .jpg...).</summary>
		public static string Folder { get; set; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (Folder == null || !typeof(Texture2D).IsAssignableFrom(systemTypeInstance) && systemTypeInstance != typeof(Object)) return null;
			foreach (string ext in new[] { ".png", ".jpg", ".jpeg" })
			{
				string file = Path.Combine(Folder, path + ext);
				if (!File.Exists(file)) continue;
				var tex = new Texture2D(2, 2);
				tex.LoadImage(File.ReadAllBytes(file), false);
				tex.name = Path.GetFileName(path);
				return tex;
			}
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new DoneOperation(); }
		sealed class DoneOperation : AsyncOperation { public DoneOperation() { isDone = true; } }
	}
}
