// Stand-in for Unity's UI module (UnityEngine.UI): InputField and Dropdown.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		public enum ContentType { Standard, Alphanumeric, Password }
		protected TouchScreenKeyboard m_Keyboard;
		string m_Text = "";
		Text m_TextComponent;
		public ContentType contentType { get; set; }
		public Text textComponent
		{
			get { return m_TextComponent != null ? m_TextComponent : (m_TextComponent = UIChild.Get<Text>(this, "Text")); }
			set { m_TextComponent = value; }
		}
		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; ForceLabelUpdate(); }
		}
		// The label (when there is one) shows the text, or one '*' per character for a password.
		public void ForceLabelUpdate()
		{
			// Unity masks with asteriskChar, which is '*' by default, while here '*' is fixed.
			if (m_TextComponent != null) m_TextComponent.text = contentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
		}
	}

	public class Dropdown : Selectable
	{
		[System.Serializable]
		public class OptionData
		{
			public OptionData(string text) { this.text = text; }
			public string text { get; set; }
		}
		List<OptionData> m_Options = new List<OptionData>();
		Text m_CaptionText;
		int m_Value;
		public List<OptionData> options { get { return m_Options; } }
		public Text captionText
		{
			get { return m_CaptionText != null ? m_CaptionText : (m_CaptionText = UIChild.Get<Text>(this, "Label")); }
			set { m_CaptionText = value; }
		}
		public int value
		{
			get { return m_Value; }
			// Unity also invokes onValueChanged when the value changes, while this stub notifies
			// nothing.
			set { if (value == m_Value || m_Options.Count == 0) return; m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1); RefreshShownValue(); }
		}
		public void AddOptions(List<string> options)
		{
			foreach (string s in options) m_Options.Add(new OptionData(s));
			RefreshShownValue();
		}
		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}
		void RefreshShownValue()
		{
			captionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : "";
		}
	}
}
