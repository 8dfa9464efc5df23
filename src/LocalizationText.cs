/*
 * Fills a UI Text with the string that LanguageManager holds for StringID, in the language set in
 * EditorCore.Language. The text is looked up and applied again every time the component is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizationText : MonoBehaviour
{
	public Text TextComponent;
	public string StringID;
	public LanInfo _LanInfo;

	public LanInfo LInfo
	{
		// Assigning a LanInfo redraws the text immediately.
		set
		{
			_LanInfo = value;
			ApplyLanguage ();
		}

		get
		{
			return _LanInfo;
		}
	}
	void Start ()
	{
		TextComponent = gameObject.GetComponent<Text> ();
		LInfo = LanguageManager.Instance.GetLocalizedString (StringID);
		ApplyLanguage ();
	}

	public void ApplyLanguage ()
	{
		TextComponent = gameObject.GetComponent<Text> ();
		// An unrecognised language code shows the ENG text, and only Thai switches to Font_Thai
		// while every other branch uses Font_Normal.
		if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
		{
			TextComponent.font = LanguageManager.Instance.Font_Normal;
			TextComponent.text = LInfo.CHT;
		}
		else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
		{
			TextComponent.font = LanguageManager.Instance.Font_Normal;
			TextComponent.text = LInfo.CHS;
		}
		else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
		{
			TextComponent.font = LanguageManager.Instance.Font_Normal;
			TextComponent.text = LInfo.JPN;
		}
		else if (EditorCore.Language == "KOR" || EditorCore.Language == "ko-kr")
		{
			TextComponent.font = LanguageManager.Instance.Font_Normal;
			TextComponent.text = LInfo.KOR;
		}
		else if (EditorCore.Language == "FRA" || EditorCore.Language == "fr-fr")
		{
			TextComponent.font = LanguageManager.Instance.Font_Normal;
			TextComponent.text = LInfo.FRA;
		}
		else if (EditorCore.Language == "THA" || EditorCore.Language == "th-th")
		{
			TextComponent.font = LanguageManager.Instance.Font_Thai;
			TextComponent.text = LInfo.THA;
		}
		else
		{
			TextComponent.font = LanguageManager.Instance.Font_Normal;
			TextComponent.text = LInfo.ENG;
		}
	}

	/// <summary>
	/// Repeats the lookup on every enable, so a language change appears once the object is
	/// reactivated, which requires LanguageManager.Instance to already exist.
	/// </summary>
	void OnEnable()
	{
		Start ();
	}

	void Update ()
	{
		
	}
}
