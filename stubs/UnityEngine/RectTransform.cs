// Stand-in for the Unity engine (UnityEngine): RectTransform (anchors, pivot, sizeDelta, anchoredPosition; rect and local
// position follow the parent's rect as in Unity) and RectTransformUtility (screen points map 1:1 to world points).
using System;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
		internal Vector2 m_AnchoredPosition, m_SizeDelta = new Vector2(100f, 100f);

		public RectTransform() { }

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }

		Vector2 ParentSize()
		{
			var p = m_Parent as RectTransform;
			if (p == null) return new Vector2(0f, 0f);
			Rect r = p.rect;
			return new Vector2(r.width, r.height);
		}

		public Rect rect
		{
			get
			{
				Vector2 ps = ParentSize();
				float w = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * ps.x, h = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * ps.y;
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		// The point in the parent's space that anchoredPosition is measured from.
		Vector2 AnchorReference()
		{
			var p = m_Parent as RectTransform;
			if (p == null) return new Vector2(0f, 0f);
			Rect r = p.rect;
			return new Vector2(r.x + r.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
				r.y + r.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
		}

		public override Vector3 localPosition
		{
			get { Vector2 a = AnchorReference(); return new Vector3(a.x + m_AnchoredPosition.x, a.y + m_AnchoredPosition.y, m_LocalPosition.z); }
			set { Vector2 a = AnchorReference(); m_AnchoredPosition = new Vector2(value.x - a.x, value.y - a.y); m_LocalPosition = value; }
		}
	}

	public static class RectTransformUtility
	{
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			// Unity casts a ray through the screen point onto the rectangle's plane and returns
			// false when it misses. This stub ignores cam and returns true for any rectangle that
			// is not null.
			worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect == null ? 0f : rect.position.z);
			return rect != null;
		}
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = new Vector2(0f, 0f);
			if (rect == null) return false;
			Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			localPoint = new Vector2(p.x, p.y);
			return true;
		}
	}
}
