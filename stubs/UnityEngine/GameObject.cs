// Stand-in for the Unity engine (UnityEngine): GameObject — components, active state and the messages it sends
// (Awake/OnEnable on activation, OnDisable on deactivation), Find, SendMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true, m_DontDestroyOnLoad, m_IsPrefab;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, typeof(Transform), true) { }
		public GameObject(string name, params Type[] components)
			: this(name, components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform), true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, Type transformType, bool register)
		{
			this.name = name;
			var tr = (Transform)Activator.CreateInstance(transformType, true);
			tr.m_GameObject = this;
			m_Components.Add(tr);
			if (register) Engine.s_GameObjects.Add(this);
		}

		public Transform transform { get { return (Transform)m_Components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed) return false;
				for (Transform t = transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf || t.m_GameObject.m_IsPrefab) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			// A destroyed object ignores SetActive in this stub, unlike Unity, which throws a
			// MissingReferenceException when a destroyed GameObject is used.
			if (m_Destroyed || value == m_ActiveSelf) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (!was && now) Activate(this);
			else if (was && !now) Deactivate(this);
		}

		// Runs Awake (first time) and OnEnable on every behaviour of go and its active children, parents first.
		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_Destroyed && go.activeInHierarchy) mb.AwakeAndEnable();
			foreach (Transform child in go.transform.m_Children.ToArray())
				if (child.m_GameObject.m_ActiveSelf && child.m_GameObject.activeInHierarchy) Activate(child.m_GameObject);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_Destroyed) { mb.Disable(); Engine.StopCoroutines(mb, null); }
			foreach (Transform child in go.transform.m_Children.ToArray())
				if (child.m_GameObject.m_ActiveSelf) Deactivate(child.m_GameObject);
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (activeInHierarchy) Deactivate(this);
			SendDestroy(this);
			Transform p = transform.m_Parent;
			if (p != null) p.m_Children.Remove(transform);
			transform.m_Parent = null;
			MarkDestroyed(this);
		}

		static void SendDestroy(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) mb.SendMsg("OnDestroy");
			foreach (Transform child in go.transform.m_Children.ToArray()) SendDestroy(child.m_GameObject);
		}

		static void MarkDestroyed(GameObject go)
		{
			foreach (Transform child in go.transform.m_Children.ToArray()) MarkDestroyed(child.m_GameObject);
			foreach (Component c in go.m_Components) { c.m_Destroyed = true; if (c is MonoBehaviour mb) Engine.Forget(mb); }
			go.m_Destroyed = true;
			Engine.s_GameObjects.Remove(go);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			// AddComponent on a destroyed object gives null in this stub, unlike Unity, which
			// throws a MissingReferenceException.
			if (m_Destroyed) return null;
			bool canvas = type.FullName == "UnityEngine.Canvas", ui = canvas || type == typeof(RectTransform);
			for (Type t = type; t != null && !ui; t = t.BaseType) ui = t.Namespace == "UnityEngine.UI"; // UI components live on a RectTransform
			if (ui && !(transform is RectTransform))
			{
				transform.ReplaceWith(new RectTransform());
				if (canvas && !(transform.m_Parent is RectTransform)) // a root canvas covers the screen
					((RectTransform)transform).m_SizeDelta = new Vector2(Screen.width, Screen.height);
			}
			if (typeof(Transform).IsAssignableFrom(type)) return transform;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour mb)
			{
				Engine.s_Behaviours.Add(mb);
				if (activeInHierarchy) mb.AwakeAndEnable();
			}
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() { return m_Components.Where(c => c is T && !c.m_Destroyed).Cast<T>().ToArray(); }

		public T GetComponentInChildren<T>(bool includeInactive = false) { return InChildren(typeof(T), includeInactive).Cast<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (Component c in m_Components.ToArray()) if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
			foreach (Transform child in transform.m_Children.ToArray())
				foreach (Component c in child.m_GameObject.InChildren(type, includeInactive)) yield return c;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy) continue;
				Component c = t.m_GameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		// ---- messages ----
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (Component c in m_Components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_Destroyed) received |= mb.SendMsg(methodName, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- find ----
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/');
			bool rooted = name.StartsWith("/");
			if (rooted) parts = parts.Skip(1).ToArray();
			foreach (GameObject go in Engine.s_GameObjects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy || go.m_Name != parts[parts.Length - 1]) continue;
				Transform t = go.transform;
				int i = parts.Length - 2;
				for (; i >= 0; i--)
				{
					t = t.m_Parent;
					if (t == null || t.m_GameObject.m_Name != parts[i]) break;
				}
				if (i < 0 && (!rooted || t.m_Parent == null)) return go;
			}
			return null;
		}
	}
}
