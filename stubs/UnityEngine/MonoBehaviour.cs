// Stand-in for the Unity engine (UnityEngine): MonoBehaviour (messages by reflection, coroutines) and the
// yield instructions (WaitForSeconds, WaitForEndOfFrame, AsyncOperation). Engine.cs runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Awoken, m_Started, m_EnabledCalled;

		internal void AwakeAndEnable()
		{
			if (!m_Awoken) { m_Awoken = true; SendMsg("Awake"); }
			if (m_Enabled && !m_EnabledCalled && !m_Destroyed && m_GameObject.activeInHierarchy) { m_EnabledCalled = true; SendMsg("OnEnable"); }
		}
		internal void Disable()
		{
			if (!m_EnabledCalled) return;
			m_EnabledCalled = false;
			SendMsg("OnDisable");
		}

		static readonly Dictionary<(Type, string, bool), MethodInfo> s_Methods = new Dictionary<(Type, string, bool), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			var key = (type, name, withArg);
			lock (s_Methods)
			{
				if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.ContainsGenericParameters && m.GetParameters().Length <= (withArg ? 1 : 0)
							&& (found == null || m.GetParameters().Length > found.GetParameters().Length)) found = m;
				return s_Methods[key] = found;
			}
		}

		// Calls the named method (public or not) if the class has it; a returned IEnumerator runs as a coroutine.
		internal bool SendMsg(string methodName, object value = null, bool withArg = false)
		{
			MethodInfo m = FindMethod(GetType(), methodName, withArg);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
				// In this stub, any message method that returns an IEnumerator runs as a
				// coroutine, Awake and OnEnable included. Unity runs Start that way but does not
				// run Awake as a coroutine.
				if (r is IEnumerator e && !m_Destroyed && m_GameObject.activeInHierarchy) StartCoroutine(e);
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
			catch (ArgumentException ex) { Debug.LogException(ex); }
			return true;
		}

		// ---- coroutines ----
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_Destroyed || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { m_Owner = this, m_Routine = routine };
			Engine.s_Coroutines.Add(co);
			Engine.Step(co);
			return co;
		}

		// As in Unity, only the same enumerator stops a coroutine, and a name only stops coroutines started by name
		// (StartCoroutine(string), which the code never calls).
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.m_Routine == routine); }
		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
		public void StopCoroutine(string methodName) { }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal bool m_Done, m_Running;
		internal Engine.Wait m_Kind;
		internal int m_Frame, m_Phase;
		internal float m_Until;
		internal object m_WaitOn;
		internal Coroutine m_Waiter;
		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; protected set; }
	}
}
