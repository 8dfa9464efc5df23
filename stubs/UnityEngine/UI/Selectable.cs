// Stand-in for Unity's UI module (UnityEngine.UI): selectables (Selectable, Button, Toggle, Slider, Scrollbar).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		Image m_Image;
		public bool interactable { get; set; } = true;
		public SpriteState spriteState { get; set; }
		// Unity's controls show an Image on the same object; one is added if the object has none.
		public Image image
		{
			get { return m_Image != null ? m_Image : (m_Image = GetComponent<Image>() ?? gameObject.AddComponent<Image>()); }
			set { m_Image = value; }
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}
	}

	public class Slider : Selectable
	{
		float m_MinValue, m_MaxValue = 1, m_Value;
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
		public virtual float value
		{
			get { return m_Value; }
			// Unity's Slider also invokes onValueChanged when the clamped value changes, while
			// this stub notifies nothing.
			set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); }
		}
	}

	public class Scrollbar : Selectable
	{
		float m_Value;
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, 0f, 1f); } }
	}
}
