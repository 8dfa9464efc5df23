// Stand-in for the Unity engine (UnityEngine): the frame loop. Unity runs it itself; here the player (and tests) call
// this stand-in-only API: Engine.RunFrame / RunUntil / Reset / Quit / MakePrefab.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal enum Wait { NextFrame, EndOfFrame, Child, Seconds, Condition }

		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
		static int s_Phase;

		/// <summary>Every exception a message or coroutine threw (Unity logs them and goes on).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();
		/// <summary>True while RunFrame runs.</summary>
		public static bool InFrame { get; private set; }
		/// <summary>Set by Application.Quit and Engine.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>One frame: Start()s, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, Destroy()s, scene load.</summary>
		public static void RunFrame(float deltaTime = 1f / 30f)
		{
			Time.Advance(deltaTime);
			InFrame = true;
			try
			{
				s_Phase = 0;
				RunStarts();
				s_Phase = 1;
				Send("Update");
				Resume(s_Phase = 2);
				Send("LateUpdate");
				Send("OnGUI");
				GUI.EndFrame();
				Resume(s_Phase = 3);
				s_Phase = 4;
				RunDestroys();
				SceneManagement.SceneManager.RunPendingLoad();
			}
			finally { InFrame = false; s_Phase = 0; Input.EndFrame(); }
		}

		/// <summary>Runs frames until done() or maxSeconds of game time; while a coroutine waits on a download the frames
		/// follow real time. Returns done().</summary>
		public static bool RunUntil(Func<bool> done, float maxSeconds)
		{
			float end = Time.unscaledTime + maxSeconds;
			while (!done())
			{
				if (Time.unscaledTime >= end || QuitRequested) return done();
				bool pending = s_Coroutines.Exists(c => !c.m_Done && c.m_Kind == Wait.Condition);
				RunFrame();
				if (pending) System.Threading.Thread.Sleep(33);
			}
			return true;
		}

		/// <summary>Destroys every object now (OnDisable/OnDestroy sent) and clears coroutines, invokes, Time and Input.</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_GameObjects.Where(g => g.transform.m_Parent == null).ToArray()) go.DestroyNow();
			s_GameObjects.Clear(); s_Behaviours.Clear(); s_Coroutines.Clear(); s_PendingDestroys.Clear();
			Exceptions.Clear();
			QuitRequested = false;
			Time.Reset();
			Input.Reset();
			GUI.EndFrame();
			SceneManagement.SceneManager.Reset();
		}

		/// <summary>Sends OnApplicationQuit to every behaviour.</summary>
		public static void Quit()
		{
			QuitRequested = true;
			foreach (MonoBehaviour mb in s_Behaviours.ToArray()) if (!mb.m_Destroyed) mb.SendMsg("OnApplicationQuit");
		}

		/// <summary>Marks go as a prefab asset: it keeps activeSelf but is not in the scene (no messages, not found);
		/// Instantiate makes live copies. Mark before adding components so that no Awake runs.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			bool was = go.activeInHierarchy;
			go.transform.root.gameObject.m_IsPrefab = true;
			if (was) GameObject.Deactivate(go);
			return go;
		}

		// ---- frame phases ----
		static void RunStarts()
		{
			for (bool again = true; again;)
			{
				again = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
					if (!mb.m_Started && mb.m_Awoken && mb.isActiveAndEnabled) { mb.m_Started = true; mb.SendMsg("Start"); again = true; }
			}
		}

		static void Send(string message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (mb.m_Started && mb.isActiveAndEnabled) mb.SendMsg(message);
		}

		static void RunDestroys()
		{
			while (true)
			{
				int index = s_PendingDestroys.FindIndex(p => p.Value <= Time.time);
				if (index < 0) break;
				Object obj = s_PendingDestroys[index].Key;
				s_PendingDestroys.RemoveAt(index);
				if (!obj.m_Destroyed) obj.DestroyNow();
			}
		}

		internal static void Forget(MonoBehaviour mb)
		{
			s_Behaviours.Remove(mb);
			StopCoroutines(mb, null);
		}

		// ---- coroutines ----
		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == (object)owner && (which == null || which(c))) { c.m_Done = true; s_Coroutines.Remove(c); }
		}

		static void Resume(int phase)
		{
			int frame = Time.frameCount;
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done) continue;
				bool later = frame > c.m_Frame, earlierPhase = later || c.m_Phase < phase;
				bool ready;
				switch (c.m_Kind)
				{
					case Wait.EndOfFrame: ready = phase == 3 && earlierPhase; break;
					case Wait.NextFrame: ready = phase == 2 && later; break;
					case Wait.Seconds: ready = phase == 2 && later && Time.time >= c.m_Until; break;
					case Wait.Condition: ready = phase == 2 && later && !StillWaiting(c.m_WaitOn); break;
					default: ready = false; break;
				}
				if (ready) Step(c);
			}
		}

		static readonly Dictionary<Type, PropertyInfo> s_IsDone = new Dictionary<Type, PropertyInfo>();
		static PropertyInfo IsDoneProperty(Type t)
		{
			lock (s_IsDone)
			{
				if (!s_IsDone.TryGetValue(t, out PropertyInfo p))
				{
					p = t.GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
					s_IsDone[t] = p = p != null && p.PropertyType == typeof(bool) ? p : null;
				}
				return p;
			}
		}

		static bool StillWaiting(object o)
		{
			try
			{
				return !(bool)IsDoneProperty(o.GetType()).GetValue(o);
			}
			catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); return false; }
		}

		// Runs a coroutine up to its next yield and records what it waits for.
		internal static void Step(Coroutine co)
		{
			if (co.m_Running) return;
			co.m_Running = true;
			try
			{
				if (!co.m_Done)
				{
					MonoBehaviour owner = co.m_Owner;
					if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy) { Finish(co, false); return; }
					bool more;
					try { more = co.m_Routine.MoveNext(); }
					catch (Exception e) { Debug.LogException(e); Finish(co, false); return; }
					if (co.m_Done) return;
					if (!more) { Finish(co, true); return; }
					object y = co.m_Routine.Current;
					co.m_Frame = Time.frameCount;
					co.m_Phase = InFrame ? s_Phase : 4;
					co.m_WaitOn = y;
					if (y == null) co.m_Kind = Wait.NextFrame;
					else if (y is WaitForSeconds w) { co.m_Kind = Wait.Seconds; co.m_Until = Time.time + w.m_Seconds; }
					else if (y is WaitForEndOfFrame) co.m_Kind = Wait.EndOfFrame;
					else if (IsDoneProperty(y.GetType()) != null) co.m_Kind = Wait.Condition;
					else if (y is Coroutine || y is System.Collections.IEnumerator)
					{
						// a child that already ended resumes its parent on the next frame; a running one when it ends
						Coroutine child = y as Coroutine ?? owner.StartCoroutine((System.Collections.IEnumerator)y);
						co.m_Kind = child == null || child.m_Done ? Wait.NextFrame : Wait.Child;
						co.m_WaitOn = child;
						if (child != null) child.m_Waiter = co;
					}
					else co.m_Kind = Wait.NextFrame;
				}
			}
			finally { co.m_Running = false; }
		}

		static void Finish(Coroutine co, bool resumeWaiter)
		{
			co.m_Done = true;
			s_Coroutines.Remove(co);
			Coroutine w = co.m_Waiter;
			if (resumeWaiter && w != null && !w.m_Done && w.m_Kind == Wait.Child && w.m_WaitOn == co) Step(w);
		}
	}
}
