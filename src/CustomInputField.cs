/*
 * Caches the touch keyboard on each value change so that, when editing ends, the field takes that
 * keyboard's text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CustomInputField : InputField
{
	TouchScreenKeyboard _openedKeyboard;
	public void OnEndEdit()
	{
		if (TouchScreenKeyboard.isSupported && _openedKeyboard != null)
		{
			text = _openedKeyboard.text;
		}
	}

	public void OnValueChange()
	{
		if (TouchScreenKeyboard.isSupported)
		{
			_openedKeyboard = m_Keyboard;
		}
	}
}
