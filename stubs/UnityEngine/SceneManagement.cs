// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are built by the player. LoadScene destroys every
// object not marked DontDestroyOnLoad and calls the player's SceneManager.Loader (at the end of the frame when called
// during one, as Unity completes the load in the next frame).
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary>Stand-in: builds scene n (set by the player).</summary>
		public static Action<int> Loader;
		/// <summary>Stand-in: the scene names by build index, for LoadScene(string).</summary>
		public static string[] SceneNames = new string[0];

		static int s_Active, s_Pending = -1;

		public static Scene GetActiveScene()
		{
			return new Scene { buildIndex = s_Active };
		}

		public static void LoadScene(string sceneName)
		{
			int index = Array.IndexOf(SceneNames, sceneName);
			if (index < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
			else LoadScene(index);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			s_Pending = sceneBuildIndex;
			if (!Engine.InFrame) RunPendingLoad();
		}

		internal static void RunPendingLoad()
		{
			if (s_Pending < 0) return;
			s_Active = s_Pending;
			s_Pending = -1;
			foreach (GameObject go in Engine.s_GameObjects.Where(g => g.transform.m_Parent == null && !g.m_DontDestroyOnLoad).ToArray())
				go.DestroyNow();
			Time.LevelLoaded();
			Loader?.Invoke(s_Active);
		}

		internal static void Reset() { s_Active = 0; s_Pending = -1; }
	}
}
