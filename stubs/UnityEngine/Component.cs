// Stand-in for the Unity engine (UnityEngine): Component and Behaviour (enabled sends OnEnable/OnDisable).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;

		/// <summary>
		/// In this stub the game object is still returned after the component is destroyed, while
		/// Unity throws MissingReferenceException for a destroyed component.
		/// </summary>
		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (this is MonoBehaviour mb)
			{
				mb.Disable();
				if (mb.m_Awoken) mb.SendMsg("OnDestroy");
				Engine.Forget(mb);
			}
			m_GameObject?.m_Components.Remove(this);
			m_Destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && !m_Destroyed && m_GameObject.activeInHierarchy)
				{
					if (value) mb.AwakeAndEnable(); else mb.Disable();
				}
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; } }
	}
}
