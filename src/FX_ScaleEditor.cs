/*
 * Drives a scale-tween editing panel. It previews the target material's texture in DragImg at one
 * eighth of its pixel size, resizes the preview as the X and Y scale fields change, and turns the
 * fields into a "ScaleTo" command. An anchor chosen through AnchorBtns is kept in Anchor and shown
 * by coloring the matching button red. OnEnable loads the image through GetImage, which reapplies
 * the current scale and, when the texture differs, resets the fields through
 * ApplyDefaultParameters. ReEdit loads an existing command into the fields and
 * EdittingCommandNode, so the next WeaveCommand replaces it rather than adding one.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
public class FX_ScaleEditor : MonoBehaviour {
	
	public Image DragImg;
	public InputField ScaleX;
	public InputField ScaleY;
	public InputField InputTime;
	public InputField InputDelay;
	/// <summary>
	/// When on, editing either scale field copies its text to the other field and resizes both axes
	/// by it.
	/// </summary>
	public Toggle GeometricEnlarge;
	public Vector2 m_Scale;

	/// <summary>
	/// Anchor written into the woven command. Its enum name must match a button's BtnString for
	/// RefreshAnchor to highlight that button.
	/// </summary>
	public tk2dBaseSprite.Anchor Anchor;
	public List<ButtonBase> AnchorBtns = new List<ButtonBase>();

	/// <summary>
	/// Set in Awake to this panel's component so other code can reach the panel statically.
	/// </summary>
	public static FX_ScaleEditor ScaleEdit;
	public CommandNode EdittingCommandNode;
	public List<LanInfo> LanTxt = new List<LanInfo>();
	public LanInfo LI;

	public InputField InputLoopTimes;
	public Toggle LoopTypeRestart;
	public Toggle LoopTypeYoyo;
	
	void Awake()
	{
		ScaleEdit = gameObject.GetComponent<FX_ScaleEditor>();
	}

	void Start () {


		ScaleX.text = "1";
		ScaleY.text = "1";
	}

	void SetLanguage()
	{
		foreach (LanInfo LAN in LanTxt)
		{
			LAN.Reset();
		}
	}

	/// <summary>
	/// Resets the anchor to MiddleCenter and highlights only the button whose BtnString is
	/// "MiddleCenter".
	/// </summary>
	public void SetAnchor()
	{
		Anchor = tk2dBaseSprite.Anchor.MiddleCenter;
		for (int i = 0; i < AnchorBtns.Count; i++)
		{
			if (AnchorBtns[i].BtnString != "MiddleCenter")
			{
				AnchorBtns[i].Btn.image.color = Color.white;
			}
			else
			{
				AnchorBtns[i].Btn.image.color = Color.red;
			}
		}
	}

	/// <summary>
	/// Maps the button's BtnString to the anchor of the same name. An unknown string leaves Anchor
	/// unchanged, though the buttons are still recolored.
	/// </summary>
	public void SetAnchor(ButtonBase btn)
	{
		Debug.Log(btn.BtnString);
		if (btn.BtnString == "LowerLeft")
		{
			Anchor = tk2dBaseSprite.Anchor.LowerLeft;
		}
		else if(btn.BtnString == "LowerCenter")
		{
			Anchor = tk2dBaseSprite.Anchor.LowerCenter;
		}
		else if(btn.BtnString == "LowerRight")
		{
			Anchor = tk2dBaseSprite.Anchor.LowerRight;
		}
		else if(btn.BtnString  == "MiddleLeft")
		{
			Anchor = tk2dBaseSprite.Anchor.MiddleLeft;
		}
		else if(btn.BtnString == "MiddleCenter")
		{
			Anchor = tk2dBaseSprite.Anchor.MiddleCenter;
		}
		else if(btn.BtnString == "MiddleRight")
		{
			Anchor = tk2dBaseSprite.Anchor.MiddleRight;
		}
		else if(btn.BtnString == "UpperLeft")
		{
			Anchor = tk2dBaseSprite.Anchor.UpperLeft;
		}
		else if(btn.BtnString == "UpperCenter")
		{
			Anchor = tk2dBaseSprite.Anchor.UpperCenter;
		}
		else if(btn.BtnString == "UpperRight")
		{
			Anchor = tk2dBaseSprite.Anchor.UpperRight;
		}
		RefreshAnchor();
	}

	/// <summary>
	/// Compares each button with the enum name of Anchor, so only a button whose BtnString matches
	/// exactly turns red.
	/// </summary>
	void RefreshAnchor()
	{
		for (int i = 0; i < AnchorBtns.Count; i++)
		{
			if (AnchorBtns[i].BtnString != Anchor.ToString())
			{
				AnchorBtns[i].Btn.image.color = Color.white;
			}
			else
			{
				AnchorBtns[i].Btn.image.color = Color.red;
			}
		}
	}

	/// <summary>
	/// Width is scale times texture width times 0.125, so 2 with a 512-pixel texture gives 128, and
	/// the height is kept. With GeometricEnlarge on, the height also follows ScaleX and ScaleY
	/// takes its text.
	/// </summary>
	public void InputXToFloat()
	{
		DragImg.rectTransform.sizeDelta = new Vector2((float.Parse(ScaleX.text) * DragImg.sprite.texture.width) * 0.125f, DragImg.rectTransform.sizeDelta.y);

		if (GeometricEnlarge.isOn)
		{
			DragImg.rectTransform.sizeDelta = new Vector2((float.Parse(ScaleX.text) * DragImg.sprite.texture.width) * 0.125f, (float.Parse(ScaleX.text) * DragImg.sprite.texture.height) * 0.125f);
			ScaleY.text = ScaleX.text;
		}
	}
	/// <summary>
	/// Same as InputXToFloat for the Y field; with GeometricEnlarge on, ScaleY drives both axes and
	/// is copied into ScaleX.
	/// </summary>
	public void InputYToFloat()
	{
		DragImg.rectTransform.sizeDelta = new Vector2(DragImg.rectTransform.sizeDelta.x, (float.Parse(ScaleY.text) * DragImg.sprite.texture.height) * 0.125f);

		if (GeometricEnlarge.isOn)
		{
			DragImg.rectTransform.sizeDelta = new Vector2((float.Parse(ScaleY.text) * DragImg.sprite.texture.width) * 0.125f, (float.Parse(ScaleY.text) * DragImg.sprite.texture.height) * 0.125f);
			ScaleX.text = ScaleY.text;
		}
	}

	/// <summary>
	/// Keeps the loop toggles from both being on. Both off is read as Yoyo.
	/// </summary>
	public void LoopTypeRestartSwitch()
	{
		if (LoopTypeRestart.isOn && LoopTypeYoyo.isOn)
		{
			LoopTypeYoyo.isOn = false;
		}
	}

	public void LoopTypeYoyoSwitch()
	{
		if (LoopTypeYoyo.isOn && LoopTypeRestart.isOn)
		{
			LoopTypeRestart.isOn = false;
		}
	}

	void OnEnable()
	{
		if (EditorCore.TargetMaterial != null)
		{
			GetImage();
		}
		SetLanguage();
	}

	public void SetPosToString(Vector2 scale,InputField InputFieldX,InputField InputFieldY)
	{
		InputFieldX.text = (scale.x * 1f).ToString();
		InputFieldY.text = (scale.y * 1f).ToString();
	}
	/// <summary>
	/// Creates a centered-pivot sprite from the whole texture and resets size and position before
	/// applying SetPosition commands; with several, the last one sets the position.
	/// </summary>
	public void GetImage()
	{
		Texture2D TD2 = EditorCore.TargetMaterial.Mat.sprite.texture;
		Sprite S = Sprite.Create(TD2, new Rect(0f, 0f, (float)TD2.width, (float)TD2.height), new Vector2(0.5f, 0.5f));
		DragImg.sprite = S;
		DragImg.rectTransform.sizeDelta = new Vector2((float)TD2.width, (float)TD2.height) * 0.125f;
		DragImg.rectTransform.anchoredPosition = Vector2.zero;
		for (int i = 0; i < EditorCore.TargetMaterial.Commands.Count; i++)
		{
			if (EditorCore.TargetMaterial.Commands[i].CommandType == "SetPosition")
			{
				CommandNode CN = EditorCore.TargetMaterial.Commands[i];
				DragImg.rectTransform.anchoredPosition = CN.Params[0].ToVector2() * 0.125f; ;
				DragImg.rectTransform.sizeDelta = new Vector2((float)TD2.width, (float)TD2.height) * 0.125f; ;
			}
		}
		// Reapplies the current scale fields to the freshly reset preview size.
		InputXToFloat();
		InputYToFloat();

		// For the same texture the fields keep their values; otherwise defaults replace them.
		if (FXEditor.Instance.isSameTexture == true)
		{

		}
		else
		{
			ApplyDefaultParameters();
		}
	}

	/// <summary>
	/// Defaults are scale 1x1, time 1, delay 0, MiddleCenter anchor, no loops and Restart off. The
	/// preview is resized after the fields are set so it shows these values.
	/// </summary>
	void ApplyDefaultParameters()
	{
		Debug.Log("Scale ApplyDefaultParameters");
		ScaleX.text = "1";
		ScaleY.text = "1";
		InputTime.text = "1";
		InputDelay.text = "0";
		SetAnchor();
		InputXToFloat();
		InputYToFloat();
		InputLoopTimes.text = "0";
		LoopTypeRestart.isOn = false;
	}

	string GetLoopTypeString()
	{
		if (LoopTypeRestart.isOn)
		{
			return LoopType.Restart.ToString();
		}
		else
		{
			return LoopType.Yoyo.ToString();
		}
	}

	string GetEaseTypeString()
	{
		return Ease.Linear.ToString();
	}

	/// <summary>
	/// Checks the fields in order and returns false with a message at the first one that cannot be
	/// parsed. Empty time, delay and loop count become "0", while empty scale fields fail.
	/// </summary>
	public bool WeaveCommand()
	{
		float result = 0;
		if (float.TryParse(ScaleX.text, out result) == false)
		{
			Debug.Log("Error : Can't Parse ScaleX");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse ScaleX", true, 2f);
			return false;
		}
		if (float.TryParse(ScaleY.text, out result) == false)
		{
			Debug.Log("Error : Can't Parse ScaleY");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse ScaleY", true, 2f);
			return false;
		}
		if (string.IsNullOrEmpty(InputTime.text))
		{
			InputTime.text = "0";
		}
		if (float.TryParse(InputTime.text, out result) == false)
		{
			Debug.Log("Error : Can't Parse Time");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse Time", true, 2f);
			return false;
		}
		if (string.IsNullOrEmpty(InputDelay.text))
		{
			InputDelay.text = "0";
		}
		if (float.TryParse(InputDelay.text, out result) == false)
		{
			Debug.Log("Error : Can't Parse Delay");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse Delay", true, 2f);
			return false;
		}

		int result2 = 0;
		if (string.IsNullOrEmpty(InputLoopTimes.text))
		{
			InputLoopTimes.text = "0";
		}
		if (int.TryParse(InputLoopTimes.text, out result2) == false)
		{
			Debug.Log("Error : Can't Parse LoopTimes");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse LoopTimes", true, 2f);
			return false;
		}

		if (EdittingCommandNode.Params.Count == 0)
		{
			// The scale is written as a pair, so ScaleX 1.5 and ScaleY 2 give
			// "Vector2:Scale:(1.5,2)". ReEdit reads the parameters back by index, so this order
			// must be kept.
			string str0 = "Vector2:Scale:(" + ScaleX.text + "," + ScaleY.text + ")";
			string str1 = "float:Time:" + InputTime.text;
			string str2 = "float:Delay:" + InputDelay.text;
			string str3 = "Anchor:Anchor:" + Anchor.ToString();
			string str4 = "int:LoopTimes:" + InputLoopTimes.text;
			string str5 = "LoopType:LoopType:" + GetLoopTypeString();
			string str6 = "Ease:EaseType:" + GetEaseTypeString();
			CommandNode CN = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "ScaleTo",new string[]
				{str0,str1,str2,str3,str4,str5,str6});

			CN = GetCommandNodeWithOuterCommandType(CN);

			EditorCore.TargetMaterial.EditorMat.AddCommand(CN);
			FXEditor.Instance.ShowQuickPreviewBtn(false);
		}
		else
		{
			// The edited command's CommandID is carried onto the rewoven node before it is passed
			// to ReNewCommand.
			int TempID = EdittingCommandNode.CommandID;
			EdittingCommandNode = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "ScaleTo", new string[]
			{"Vector2:Scale:(" + ScaleX.text + "," + ScaleY.text + ")","float:Time:" + InputTime.text,"float:Delay:" + InputDelay.text, "Anchor:Anchor:" + Anchor.ToString(), "int:LoopTimes:" + InputLoopTimes.text, "LoopType:LoopType:" + GetLoopTypeString(), "Ease:EaseType:" + GetEaseTypeString()});
			EdittingCommandNode.CommandID = TempID;
			EdittingCommandNode.CreateParamStruct();
			EdittingCommandNode = GetCommandNodeWithOuterCommandType(EdittingCommandNode);
			EditorCore.TargetMaterial.EditorMat.ReNewCommand(EdittingCommandNode);
		}
		// Clears the edit target, so another ReEdit is needed before a later weave replaces a
		// command.
		EdittingCommandNode = new CommandNode();
		return true;
	}

	/// <summary>
	/// Uses the same language mapping as GetOuterCommandType: the traditional Chinese, simplified
	/// Chinese and Japanese codes pick their label from LI, and anything else uses ENG.
	/// </summary>
	public CommandNode GetCommandNodeWithOuterCommandType(CommandNode CN)
	{
		if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
		{
			CN.CommandType_Outer = LI.CHT;
		}
		else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
		{
			CN.CommandType_Outer = LI.CHS;
		}
		else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
		{
			CN.CommandType_Outer = LI.JPN;
		}
		else
		{
			CN.CommandType_Outer = LI.ENG;
		}
		return CN;
	}

	public string GetOuterCommandType()
	{
		string OuterString = string.Empty;
		if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
		{
			OuterString = LI.CHT;
		}
		else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
		{
			OuterString = LI.CHS;
		}
		else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
		{
			OuterString = LI.JPN;
		}
		else
		{
			OuterString = LI.ENG;
		}
		return OuterString;
	}

	/// <summary>
	/// GetImage runs first because it may reset every field to defaults; the node's values are
	/// written afterwards so they take effect.
	/// </summary>
	public void ReEdit(CommandNode CN)
	{
		GetImage();
		EdittingCommandNode = CN;
		// Parameters are read by position: 0 scale vector, 1 time, 2 delay, 3 anchor, 4 loop
		// count, 5 loop type.
		ScaleX.text = EdittingCommandNode.Params[0].ToVector2().x.ToString();
		ScaleY.text = EdittingCommandNode.Params[0].ToVector2().y.ToString();
		InputTime.text = EdittingCommandNode.Params[1].Value.ToString();
		InputDelay.text = EdittingCommandNode.Params[2].Value.ToString();
		// Nodes without an anchor parameter fall back to MiddleCenter.
		if(EdittingCommandNode.Params.Count > 3)
		{
			Anchor = EdittingCommandNode.Params[3].ToAnchor();
		}
		else
		{
			Anchor = tk2dBaseSprite.Anchor.MiddleCenter;
		}
		RefreshAnchor();

		// Resizes the preview for the loaded scale.
		InputXToFloat();
		InputYToFloat();
		// Loop settings are read only when all seven parameters exist; otherwise the loop fields
		// keep their previous contents.
		if (CN.Params.Count == 7)
		{
			InputLoopTimes.text = EdittingCommandNode.Params[4].Value;
			if (EdittingCommandNode.Params[5].ToLoopType() == LoopType.Restart)
			{
				LoopTypeRestart.isOn = true;
			}
			else
			{
				LoopTypeRestart.isOn = false;
			}
		}
		FXEditor.Instance.ShowQuickPreviewBtn(true);
	}

	void Update () {
		
	}
}
