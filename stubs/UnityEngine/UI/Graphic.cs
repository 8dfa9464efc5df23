// Stand-in for Unity's UI module (UnityEngine.UI): graphics (Graphic, MaskableGraphic, Text, Image) and the
// raycast filter interface. Nothing is drawn; the components hold the values the code sets and reads.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = Color.white;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }
		public virtual Texture mainTexture { get { return null; } }
		// Unity fades the CanvasRenderer's alpha over time (color is left as it is); nothing is drawn here.
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
	}

	public abstract class MaskableGraphic : Graphic
	{
		public class CullStateChangedEvent : UnityEvent<bool> { }
		CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
		public CullStateChangedEvent onCullStateChanged { get { return m_OnCullStateChanged; } set { m_OnCullStateChanged = value; } }
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font { get; set; }
		public FontStyle fontStyle { get; set; }
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
		public override Texture mainTexture { get { return sprite == null ? null : sprite.texture; } }
	}

	// Looks up, or makes, the child graphic a control shows (Unity's controls come with it).
	static class UIChild
	{
		public static T Get<T>(Component owner, string name) where T : Component
		{
			T c = owner.GetComponentInChildren<T>();
			if (c != null) return c;
			var go = new GameObject(name);
			go.transform.SetParent(owner.transform);
			return go.AddComponent<T>();
		}
	}
}
