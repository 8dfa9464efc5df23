using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class EditorLanguageSelection : MonoBehaviour {

	public string CurLanguage;
	public List<ButtonBase> Btns;
	/// <summary>
	/// Each entry is "Name:Code". The name becomes the button label and the server's language code
	/// is what gets reported.
	/// </summary>
	public List<string> LanguageName = new List<string>() {
		"English:en-us",
		"日本語:ja-jp",
		"繁體中文:zh-tw",
		"简体中文:zh-cn",
		"Français:fr-fr",
		"ไทย:th-th",
		"한국어:ko-kr"
	};

	public GameObject LanguageReciever;
	public RectTransform ContainRect;
	// Use this for initialization
	void Start () {
		// The i-th child takes the i-th entry, so the container must hold no more children than
		// LanguageName has entries.
		for(int i = 0 ; i < ContainRect.childCount ; i++){
			ButtonBase tmpbtn = ContainRect.GetChild(i).GetComponent<ButtonBase>();
			tmpbtn.Txt.text = LanguageName[i].Split(':')[0];
			tmpbtn.BtnString = LanguageName[i].Split(':')[1];
			Btns.Add(tmpbtn);
		}
	}

	/// <summary>
	/// The chosen button tweens to opaque white and the rest to half alpha, over 0.3 s with
	/// OutExpo; the receiver gets the code through GetLanguageFromSelection(string).
	/// </summary>
	public void SelectButton(ButtonBase Btn){
		for(int i = 0 ; i < Btns.Count ; i++){
			ButtonBase curBtn = Btns[i];
			if(curBtn == Btn){
				DOTween.To(()=> curBtn.Btn.image.color, x=> curBtn.Btn.image.color = x, Color.white, 0.30f).SetEase(Ease.OutExpo);
				CurLanguage = curBtn.BtnString;
			}else{
				DOTween.To(()=> curBtn.Btn.image.color, x=> curBtn.Btn.image.color = x, new Color(1.0f, 1.0f, 1.0f, 0.5f), 0.30f).SetEase(Ease.OutExpo);
			}
		}

		if(LanguageReciever != null){
			LanguageReciever.SendMessage("GetLanguageFromSelection", CurLanguage);
		}
		// The picker hides itself after every selection.
		this.gameObject.SetActive(false);
	}
}
