// Stand-in for the Unity engine (UnityEngine): Transform — the hierarchy (parent, children, siblings, Find) and plain
// position/rotation/scale (world = parent's point transform of the local values).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
		internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

		protected Transform() { }

		// ---- hierarchy ----
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		internal Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index)
		{
			// Unity throws a UnityException with this message, while this stub throws
			// IndexOutOfRangeException, so a catch for UnityException does not see it here.
			if (index < 0 || index >= m_Children.Count) throw new IndexOutOfRangeException("Transform child out of bounds");
			return m_Children[index];
		}
		internal bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.m_Parent) if (t == parent) return true;
			return false;
		}

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (m_Destroyed) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot set the parent of " + name + " to one of its own children."); return; }
			bool was = m_GameObject.activeInHierarchy;
			SetParentSilently(p, worldPositionStays);
			bool now = m_GameObject.activeInHierarchy;
			if (!was && now) GameObject.Activate(m_GameObject);
			else if (was && !now) GameObject.Deactivate(m_GameObject);
		}

		internal void SetParentSilently(Transform p, bool worldPositionStays)
		{
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = (object)p == null || p.m_Destroyed ? null : p;
			if (m_Parent != null) m_Parent.m_Children.Add(this);
			if (!worldPositionStays) return;
			rotation = wr;
			Vector3 ps = m_Parent == null ? new Vector3(1f, 1f, 1f) : m_Parent.lossyScale;
			m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			position = wp;
		}

		internal void ReplaceWith(Transform t)
		{
			t.m_GameObject = m_GameObject;
			t.m_LocalPosition = m_LocalPosition; t.m_LocalRotation = m_LocalRotation; t.m_LocalScale = m_LocalScale;
			t.m_Parent = m_Parent;
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = t;
			t.m_Children = m_Children;
			foreach (Transform c in m_Children) c.m_Parent = t;
			m_GameObject.m_Components[0] = t;
			m_Children = new List<Transform>();
			m_Parent = null;
			m_Destroyed = true;
		}

		public void SetSiblingIndex(int index)
		{
			// Unity reorders root objects among the scene's roots, while this stub leaves a
			// transform without a parent where it is.
			if (m_Parent == null) return;
			List<Transform> list = m_Parent.m_Children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_Children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string n) { return Find(n); }

		// ---- position, rotation, scale ----
		public virtual Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : Mul(m_Parent.rotation, m_LocalRotation); }
			set { m_LocalRotation = m_Parent == null ? value : Mul(Inverse(m_Parent.rotation), value); }
		}
		internal Vector3 lossyScale
		{
			get
			{
				// Unity's lossyScale allows for rotated parents. This stub multiplies the local
				// scales axis by axis, so it agrees with Unity only when no rotation mixes the
				// axes.
				if (m_Parent == null) return m_LocalScale;
				Vector3 p = m_Parent.lossyScale;
				return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
			}
		}

		internal Vector3 TransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, r = Rotate(rotation, new Vector3(p.x * s.x, p.y * s.y, p.z * s.z)), o = position;
			return new Vector3(o.x + r.x, o.y + r.y, o.z + r.z);
		}
		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 o = position, s = lossyScale;
			Vector3 r = Rotate(Inverse(rotation), new Vector3(p.x - o.x, p.y - o.y, p.z - o.z));
			return new Vector3(Div(r.x, s.x), Div(r.y, s.y), Div(r.z, s.z));
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Vector3 x = Rotate(rotation, new Vector3(1f, 0f, 0f)), y = Rotate(rotation, new Vector3(0f, 1f, 0f)),
					z = Rotate(rotation, new Vector3(0f, 0f, 1f)), s = lossyScale, p = position;
				var m = new Matrix4x4();
				m.m00 = x.x * s.x; m.m10 = x.y * s.x; m.m20 = x.z * s.x;
				m.m01 = y.x * s.y; m.m11 = y.y * s.y; m.m21 = y.z * s.y;
				m.m02 = z.x * s.z; m.m12 = z.y * s.z; m.m22 = z.z * s.z;
				m.m03 = p.x; m.m13 = p.y; m.m23 = p.z; m.m33 = 1f;
				return m;
			}
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
		static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			Quaternion r = Mul(Mul(q, new Quaternion(v.x, v.y, v.z, 0f)), Inverse(q));
			return new Vector3(r.x, r.y, r.z);
		}
	}
}
