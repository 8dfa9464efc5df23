using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class LocalizationSprite : MonoBehaviour
{
	public Image Img;

	public string SpriteID = string.Empty;

	public bool isBtn;

	public bool hasSubSprite;

	public string SubSpriteID = string.Empty;

	public Button Btn;

	// Use this for initialization
	void Start ()
	{
		LoadFromResource ();
	}

	public void ApplyLanguage ()
	{
		Start ();
	}

	void LoadFromResource ()
	{
		// Img is fetched again on every load, so any inspector value is replaced by the result of
		// GetComponent on this object.
		Img = gameObject.GetComponent<Image> ();

		if (isBtn) {
			Btn = gameObject.GetComponent<Button> ();
		}
		string LanguageSuffix = "_ENG";

		// Both a three-letter code and a lowercase locale tag are accepted; e.g. "ja-jp" gives
		// "_JPN", so SpriteID "Logo" loads "Logo_JPN", and any unlisted language falls back to
		// "_ENG".
		if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw") {
			LanguageSuffix = "_CHT";
		} else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn") {
			LanguageSuffix = "_CHS";
		} else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp") {
			LanguageSuffix = "_JPN";
		} else if (EditorCore.Language == "KOR" || EditorCore.Language == "ko-kr") {
			LanguageSuffix = "_KOR";
		} else if (EditorCore.Language == "FRA" || EditorCore.Language == "fr-fr") {
			LanguageSuffix = "_FRA";
		} else if (EditorCore.Language == "THA" || EditorCore.Language == "th-th") {
			LanguageSuffix = "_THA";
		} else {
			LanguageSuffix = "_ENG";
		}


		string FileName = SpriteID + LanguageSuffix;
		Texture2D Tex = (Texture2D)Resources.Load(FileName, typeof (Texture2D));
		// A missing resource only logs a warning and leaves the current sprite in place.
		if (Tex != null) {
			Debug.LogWarning ("Loaded Sprite From ::" + FileName);
			// The rect covers the whole texture, and the pivot (0.5, 0.5) is its centre.
			Img.sprite = Sprite.Create (Tex, new Rect (0, 0, Tex.width, Tex.height), Vector2.one * 0.5f);
		} else {
			Debug.LogWarning ("Failed Loading Sprite From Resource ::" + FileName);
		}


		if (hasSubSprite) {
			Tex = (Texture2D)Resources.Load (SubSpriteID + LanguageSuffix, typeof (Texture2D));
			if (Tex != null) {
				Debug.LogWarning ("Loaded Sprite From ::" + SubSpriteID + LanguageSuffix);

				// A fresh SpriteState sets only the pressed sprite, so the highlighted and
				// disabled sprites on Btn become unset.
				SpriteState st = new SpriteState ();
				st.pressedSprite = Sprite.Create (Tex, new Rect (0, 0, Tex.width, Tex.height), Vector2.one * 0.5f);
				Btn.spriteState = st;
			} else {
				Debug.LogWarning ("Failed Loading Sprite From Resource ::" + SubSpriteID + LanguageSuffix);
			}
			
		}

	}

	IEnumerator LoadSprite ()
	{
		Img = gameObject.GetComponent<Image> ();

		string LanguageSuffix = "_ENG";
		if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw") {
			LanguageSuffix = "_CHT";
		} else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn") {
			LanguageSuffix = "_CHS";
		} else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp") {
			LanguageSuffix = "_JPN";
		} else if (EditorCore.Language == "KOR" || EditorCore.Language == "ko-kr") {
			LanguageSuffix = "_KOR";
		} else if (EditorCore.Language == "FRA" || EditorCore.Language == "fr-fr") {
			LanguageSuffix = "_FRA";
		} else if (EditorCore.Language == "THA" || EditorCore.Language == "th-th") {
			LanguageSuffix = "_THA";
		} else {
			LanguageSuffix = "_ENG";
		}

		string FileName = SpriteID + LanguageSuffix;
		string filepath = "jar:file://" + Application.dataPath + "!/assets";

		var www = new WWW (Path.Combine (filepath, FileName));

		// Yielding the WWW suspends the coroutine until the request finishes; after that, error is
		// empty on success.
		yield return www;
		Debug.LogWarning ("Loaded Sprite From ::" + Path.Combine (filepath, FileName));

		if (string.IsNullOrEmpty (www.error)) {
			Img.sprite = Sprite.Create (www.texture, new Rect (0, 0, www.texture.width, www.texture.height), Vector2.one * 0.5f);
		} else {
			Debug.LogWarning ("Failed Loading Sprite From ::" + Path.Combine (filepath, FileName));
		}
	}

	void OnEnable ()
	{
		Start ();
	}
}
