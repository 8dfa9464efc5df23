/*
 * Loads a JSON array of localized string entries into LanInfos at startup, restores the saved
 * editor language, and answers lookups by ID with either the whole entry or its text in one
 * language. Lookups fall back to ErrorLanInfo for an unknown ID and to the ENG text for an
 * unrecognised language code. Start must have run before lookups can return anything other than
 * ErrorLanInfo or entries already assigned in the Inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class LanguageManager : MonoBehaviour
{
	private static LanguageManager _instance;
	/// <summary>
	/// Start appends the parsed entries here without clearing the list first, so entries assigned
	/// in the Inspector stay ahead of them.
	/// </summary>
	public List<LanInfo> LanInfos;
	/// <summary>
	/// Returned by every lookup when no entry's ID matches.
	/// </summary>
	public LanInfo ErrorLanInfo;
	public string JsonString;

	public Font Font_Normal;
	public Font Font_Thai;

	public static LanguageManager Instance
	{
		get
		{
			// Resolved lazily by searching the scene, and stays null if no LanguageManager exists.
			if (_instance == null)
			{
				_instance = FindObjectOfType<LanguageManager>();
			}
			return _instance;
		}
	}

	// Use this for initialization
	private void Start() 
	{
		JsonData jsonVale = JsonMapper.ToObject(JsonString);
		Debug.Log(jsonVale.ToJson());
		// JsonString must hold a JSON array, and each element is re-serialized and mapped to one
		// LanInfo.
		for (int i = 0; i < jsonVale.Count; ++i)
		{
			LanInfos.Add(JsonMapper.ToObject<LanInfo>(jsonVale[i].ToJson()));
		}
		EditorCore.Language = PrefData.GetString(SaveStringsOptions.Editor_Language);
	}

	public LanInfo GetLocalizedString(string id)
	{
		LanInfo CurInfo = ErrorLanInfo;
		// The scan never stops early, so if two entries share an ID the last one wins.
		for (int i = 0; i < LanInfos.Count; ++i)
		{
			if (LanInfos[i].ID == id)
			{
				CurInfo = LanInfos[i];
			}
		}
		return CurInfo;
	}

	public string GetLocalizedString_String(string id)
	{
		LanInfo CurInfo = ErrorLanInfo;
		for (int i = 0; i < LanInfos.Count; ++i)
		{
			if (LanInfos[i].ID == id)
			{
				CurInfo = LanInfos[i];
			}
		}

		return GetTranslatedString(CurInfo);
	}

	public string GetLocalizedString_String(string id, string language)
	{
		LanInfo CurInfo = ErrorLanInfo;
		for (int i = 0; i < LanInfos.Count; ++i)
		{
			if (LanInfos[i].ID == id)
			{
				CurInfo = LanInfos[i];
			}
		}
		return GetTranslatedString(CurInfo, language);
	}

	private string GetTranslatedString(LanInfo LI, string language)
	{
		// Accepts both three-letter codes and locale tags, so "ja-jp" and "JPN" both return
		// LI.JPN, while any other value, null included, returns LI.ENG.
		if (language == "CHT" || language == "zh-tw")
		{
			return LI.CHT;
		}
		else if (language == "CHS" || language == "zh-cn")
		{
			return LI.CHS;
		}
		else if (language == "JPN" || language == "ja-jp")
		{
			return LI.JPN;
		}
		else if (language == "KOR" || language == "ko-kr")
		{
			return LI.KOR;
		}
		else if (language == "FRA" || language == "fr-fr")
		{
			return LI.FRA;
		}
		else if (language == "THA" || language == "th-th")
		{
			return LI.THA;
		}
		else
		{
			return LI.ENG;
		}
	}

	/// <summary>
	/// Uses the same mapping as the overload above, but reads the current EditorCore.Language.
	/// </summary>
	private string GetTranslatedString(LanInfo LI)
	{
		if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
		{
			return LI.CHT;
		}
		else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
		{
			return LI.CHS;
		}
		else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
		{
			return LI.JPN;
		}
		else if (EditorCore.Language == "KOR" || EditorCore.Language == "ko-kr")
		{
			return LI.KOR;
		}
		else if (EditorCore.Language == "FRA" || EditorCore.Language == "fr-fr")
		{
			return LI.FRA;
		}
		else if (EditorCore.Language == "THA" || EditorCore.Language == "th-th")
		{
			return LI.THA;
		}
		else
		{
			return LI.ENG;
		}
	}

	// Update is called once per frame
	private void Update() 
	{
		
	}

}
