/*
 * Drives the editor panel that builds a MoveTo command for the target material from destination X
 * and Y, time, delay, loop count and loop type, held as InputField text. DragImg previews the
 * destination inside PreviewContent, where screen values sit at one eighth in local coordinates
 * and PreviewContent itself is scaled by PreviewScale. OnEnable rebuilds that preview with the
 * material image, translucent copies of the frame's earlier materials, and numbered markers at
 * positions reached before this move. WeaveCommand validates the fields and adds a new command or
 * replaces the one ReEdit loaded, depending on EdittingCommandNode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class FX_MoveEditor : MonoBehaviour
{
	public Image DragImg;
	
	public Image DummyScreen;

	public Image PreviewContent;

	public InputField destinationX;

	public InputField destinationY;

	public InputField InputTime;

	public InputField InputDelay;

	public InputField InputLoopTimes;

	public Toggle LoopTypeRestart;
	public Toggle LoopTypeYoyo;

	public Image FootageTag;

	/// <summary>
	/// Markers made by CreateFootage; a marker's place in this list gives its number and its
	/// opacity.
	/// </summary>
	public List<Image> Footages;

	public RectTransform DragRect;

	public Vector2 m_destination;

	public RectTransform PreviewRect;

	public Image BGImgsPrefab;

	public static FX_MoveEditor MoveEdit;

	/// <summary>
	/// A node with no Params means WeaveCommand adds a command; otherwise it replaces this one
	/// under the same CommandID. Starts null, so ReEdit or an earlier WeaveCommand must set it
	/// first.
	/// </summary>
	public CommandNode EdittingCommandNode = null;

	/// <summary>
	/// Background images made by LoadAllBG, destroyed and rebuilt on each call.
	/// </summary>
	public List<Image> BGImgs = new List<Image>();

	public LanInfo LI;

	public List<LanInfo> LanTxt = new List<LanInfo>();

	/// <summary>
	/// Zoom of the preview; PreviewScale_Add and PreviewScale_Minus keep it at 1, 2, 4 or 8.
	/// </summary>
	public int PreviewScale = 1;

	void Awake()
	{
		MoveEdit = this.gameObject.GetComponent<FX_MoveEditor>();
	}

	/* Preview Editor */
	public float Minify = 8;
	/// <summary>
	/// Screen-to-preview factor, 1 / Minify, which stays 1 until Start or SetMinifyRate runs. The
	/// scale methods keep Minify at 8 / PreviewScale, so MinifyRate / PreviewScale comes to 1/8: at
	/// scale 2, Minify is 4, the rate is 0.25, and 0.25 / 2 = 0.125.
	/// </summary>
	public float MinifyRate = 1;
	/// <summary>
	/// Also applies PreviewScale to PreviewContent, so children keep their local positions and grow
	/// with the zoom.
	/// </summary>
	public void SetMinifyRate(float newRate = 8)
	{
		Minify = newRate;
		MinifyRate = 1 / Minify;
		PreviewContent.rectTransform.localScale = Vector3.one * PreviewScale;
	}
	void Start ()
	{
		destinationX.text = "0";
		destinationY.text = "0";

		// With the default Minify of 8 this gives 0.125.
		MinifyRate = 1 / ( Minify);
	}

	void SetLanguage()
	{
		foreach(LanInfo lt in LanTxt)
		{
			lt.Reset();
		}
	}

	/// <summary>
	/// Moves the preview to the typed X without dividing by PreviewScale, so it agrees with
	/// InputXToFloat_Edit only at scale 1; float.Parse throws on non-numeric text.
	/// </summary>
	public void InputXToFloat()
	{
		DragImg.rectTransform.anchoredPosition = new Vector2(float.Parse(destinationX.text)*MinifyRate,DragImg.rectTransform.anchoredPosition.y);
	}
	public void InputYToFloat()
	{
		DragImg.rectTransform.anchoredPosition = new Vector2(DragImg.rectTransform.anchoredPosition.x, float.Parse(destinationY.text) * MinifyRate);
	}
	public void InputXToFloat_Edit()
	{
		DragImg.rectTransform.anchoredPosition = new Vector2(float.Parse(destinationX.text) * MinifyRate/PreviewScale, DragImg.rectTransform.anchoredPosition.y);
	}
	public void InputYToFloat_Edit()
	{
		DragImg.rectTransform.anchoredPosition = new Vector2(DragImg.rectTransform.anchoredPosition.x, float.Parse(destinationY.text) * MinifyRate/PreviewScale);
	}

	/// <summary>
	/// The first press puts the image's centre half its texture width inside -640; pressing again
	/// when X already equals that value puts it half a width outside. With a 200-pixel texture this
	/// gives -540, then -740. SetToRight, SetToDown and SetToUp do the same against 640, -360 and
	/// 360.
	/// </summary>
	public void SetToLeft()
	{
		float newX = -640f + DragImg.sprite.texture.width * 0.5f;
		if (float.Parse(destinationX.text) != newX)
		{
			destinationX.text = newX.ToString();
		}
		else
		{
			destinationX.text = (-640f + DragImg.sprite.texture.width * -0.5f).ToString();
		}
		DragImg.rectTransform.anchoredPosition = new Vector2(float.Parse(destinationX.text) * MinifyRate / PreviewScale, DragImg.rectTransform.anchoredPosition.y);
	}

	public void SetToRight()
	{
		float newX = 640f + DragImg.sprite.texture.width * -0.5f;
		if (float.Parse(destinationX.text) != newX)
		{
			destinationX.text = newX.ToString();
		}
		else
		{
			destinationX.text = (640f + DragImg.sprite.texture.width * 0.5f).ToString();
		}
		DragImg.rectTransform.anchoredPosition = new Vector2(float.Parse(destinationX.text) * MinifyRate / PreviewScale, DragImg.rectTransform.anchoredPosition.y);
	}

	public void SetToDown()
	{
		float newY = -360f + DragImg.sprite.texture.height * 0.5f;
		if (float.Parse(destinationY.text) != newY)
		{
			destinationY.text = newY.ToString();
		}
		else
		{
			destinationY.text = (-360f + DragImg.sprite.texture.height * -0.5f).ToString();
		}
		DragImg.rectTransform.anchoredPosition = new Vector2(DragImg.rectTransform.anchoredPosition.x, float.Parse(destinationY.text) * MinifyRate / PreviewScale);
	}

	public void SetToUp()
	{
		float newY = 360f + DragImg.sprite.texture.height * -0.5f;
		if (float.Parse(destinationY.text) != newY)
		{
			destinationY.text = newY.ToString();
		}
		else
		{
			destinationY.text = (360f + DragImg.sprite.texture.height * 0.5f).ToString();
		}
		DragImg.rectTransform.anchoredPosition = new Vector2(DragImg.rectTransform.anchoredPosition.x, float.Parse(destinationY.text) * MinifyRate / PreviewScale);
	}

	/// <summary>
	/// Sets both the preview and the field to 0 directly, since 0 maps to 0 at every scale.
	/// </summary>
	public void SetToVerticalMid()
	{
		DragImg.rectTransform.anchoredPosition = new Vector2(DragImg.rectTransform.anchoredPosition.x,0);
		destinationY.text = "0";
	}

	public void SetToHorizontalMid()
	{
		DragImg.rectTransform.anchoredPosition = new Vector2(0, DragImg.rectTransform.anchoredPosition.y);
		destinationX.text = "0";
	}

	/// <summary>
	/// Keeps the two loop toggles from being on together; both may be off, and GetLoopTypeString
	/// then reports Yoyo.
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
	private void OnEnable()
	{
		if (EditorCore.TargetMaterial != null)
		{
			// GetImage runs before RefreshFootages because it may reset InputDelay to 0, and
			// RefreshFootages compares commands against that value.
			GetImage();
			LoadAllBG();
			RefreshFootages();
		}
		SetLanguage();
	}

	/// <summary>
	/// Builds one half-transparent image for each material in the target's frame whose index is
	/// below the target's MatID, at 1/8 size. Each image sits at the last SetPosition command in
	/// that material's list, or at the centre if there is none.
	/// </summary>
	public void LoadAllBG()
	{
		for (int i = 0; i < BGImgs.Count; i++)
		{
			Destroy(BGImgs[i].gameObject);
		}
		BGImgs.Clear();
		EditorFrame EF = EditorCore.EC.Frames[EditorCore.TargetMaterial.EditorMat.FrameID];
		for (int i = 0; i < EditorCore.TargetMaterial.MatID; i++)
		{
			Texture2D tempTex = EF.Mats[i].Mat.sprite.texture;
			Sprite tempSpr = Sprite.Create(tempTex, new Rect(0 , 0 , tempTex.width,tempTex.height), new Vector2(0.5f, 0.5f));

			Image tempImg = Instantiate(BGImgsPrefab);
			tempImg.transform.SetParent(PreviewContent.transform);
			tempImg.sprite = tempSpr;
			tempImg.color = CommonFunc.getColorWithAlphaChange(tempImg.color,0.5f);
			tempImg.rectTransform.sizeDelta = new Vector2(tempTex.width, tempTex.height) * MinifyRate / PreviewScale;
			tempImg.rectTransform.anchoredPosition = Vector2.zero;
			for (int j = 0; j < EF.Mats[i].Commands.Count; j++)
			{
				if (EF.Mats[i].Commands[j].CommandType == "SetPosition")
				{
					CommandNode EditorCommand = EF.Mats[i].Commands[j];
					tempImg.rectTransform.anchoredPosition = EditorCommand.Params[0].ToVector2() * MinifyRate / PreviewScale;
				}
			}
			// Each new image is inserted at sibling index 1, which pushes earlier ones above it,
			// so lower-indexed materials draw on top.
			tempImg.transform.SetSiblingIndex(1);
			BGImgs.Add(tempImg);
		}
	}
	/// <summary>
	/// Numbers markers in two passes: first every SetPosition target, then each MoveTo target whose
	/// delay (Params[2]) is strictly below the delay typed here. How the two command types
	/// interleave in the list therefore never affects the numbering. With a typed delay of 2, a
	/// MoveTo with delay 1 is shown and one with delay 2 is not.
	/// </summary>
	public void RefreshFootages()
	{
		ClearFootages();
		if (EditorCore.TargetMaterial == null)
		{
			return;
		}
		for (int i = 0; i < EditorCore.TargetMaterial.Commands.Count; i++)
		{
			if (EditorCore.TargetMaterial.Commands[i].CommandType == "SetPosition")
			{
				CommandNode EditorCommand = EditorCore.TargetMaterial.Commands[i];
				CreateFootage(EditorCommand.Params[0].ToVector2());
			}
		}

		for (int i = 0; i < EditorCore.TargetMaterial.Commands.Count; i++)
		{
			if (EditorCore.TargetMaterial.Commands[i].CommandType == "MoveTo")
			{
				CommandNode EditorCommand = EditorCore.TargetMaterial.Commands[i];
				if (float.Parse(InputDelay.text) > EditorCommand.Params[2].ToFloat())
				{
					CreateFootage(EditorCommand.Params[0].ToVector2());
				}

				
			}
		}
	}

	private void ClearFootages()
	{
		for (int i = 0; i < Footages.Count; i++)
		{
			Destroy(Footages[i].gameObject);
		}
		Footages.Clear();
	}

	/// <summary>
	/// Needs the tag prefab's first child to carry a Text, and the label is the marker's 1-based
	/// position. After each add, every alpha is recomputed as (i + 0.5) / count, so four markers
	/// read 0.125, 0.375, 0.625 and 0.875, with the newest the most opaque.
	/// </summary>
	private void CreateFootage(Vector2 Pos)
	{
		Image tempFootageImg = Instantiate(FootageTag);
		Text tempFootageText = tempFootageImg.transform.GetChild(0).GetComponent<Text>();
		tempFootageImg.transform.SetParent(PreviewContent.transform);
		tempFootageImg.rectTransform.anchoredPosition = Pos *MinifyRate/PreviewScale;
		
		Footages.Add(tempFootageImg);
		tempFootageText.text = Footages.Count.ToString();

		for (int i = 0; i < Footages.Count; i++)
		{
			Footages[i].color = CommonFunc.getColorWithAlphaChange(Footages[i].color, 1.0f*(i+0.5f)/Footages.Count);
		}

	}

	/// <summary>
	/// Inverse of the preview mapping: Minify times PreviewScale is 8 after the scale methods, so a
	/// preview x of 10 becomes 80.
	/// </summary>
	public void SetPosToString(Vector2 pos ,InputField InputFieldX , InputField InputFieldY)
	{
		InputFieldX.text = (pos.x * Minify * PreviewScale).ToString();
		InputFieldY.text = (pos.y * Minify * PreviewScale).ToString();
	}

	public void GetImage()
	{
		FXEditor.Instance.SetPreviewImg();
		Texture2D tempTex = EditorCore.TargetMaterial.Mat.sprite.texture;
		Sprite tempSpr = Sprite.Create(tempTex, new Rect(0, 0, tempTex.width, tempTex.height), new Vector2(0.5f, 0.5f));
		DragImg.sprite = tempSpr;
		// 0.125 equals MinifyRate / PreviewScale at every zoom level, so the image size matches
		// the 1/8 mapping used for positions.
		DragImg.rectTransform.sizeDelta = new Vector2(tempTex.width, tempTex.height)*0.125f;

		if (FXEditor.Instance.isSameTexture)
		{
		}
		else
		{
			ApplyDefaultParameters();
		}
	}

	private void ApplyDefaultParameters()
	{
		destinationX.text = "0";
		destinationY.text = "0";

		// The fields were just set to 0, so both conversions yield 0 whatever the scale.
		InputXToFloat();
		InputYToFloat();

		InputTime.text = "1";
		InputDelay.text = "0";
		InputLoopTimes.text = "0";
		// With Restart off, GetLoopTypeString reports Yoyo.
		LoopTypeRestart.isOn = false;
	}
	private string GetLoopTypeString()
	{
		if (LoopTypeRestart.isOn)
		{
			return DG.Tweening.LoopType.Restart.ToString();
		}
		else
		{
			return DG.Tweening.LoopType.Yoyo.ToString();
		}


	}
	/// <summary>
	/// The ease is always Linear; the panel has no field for it.
	/// </summary>
	private string GetEaseTypeString()
	{
		return DG.Tweening.Ease.Linear.ToString();
	}

	/// <summary>
	/// Destination X and Y must parse as floats, and empty fails. Empty Time, Delay and LoopTimes
	/// become 0 before they are parsed. Any failure shows a message and returns false before the
	/// command list is touched.
	/// </summary>
	public bool WeaveCommand()
	{
		Debug.Log("WeaveCommand");
		
		float temp = 0;
		if (!float.TryParse(destinationX.text, out temp))
		{
			Debug.Log("Error : Can't Parse destinationX");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse destinationX", true);
			return false;
		}
		if (!float.TryParse(destinationY.text, out temp))
		{
			Debug.Log("Error : Can't Parse destinationY");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse destinationY", true);
			return false;
		}
		
		if (string.IsNullOrEmpty(InputTime.text))
		{
			InputTime.text = "0";
		}
		if (!float.TryParse(InputTime.text, out temp))
		{
			Debug.Log("Error : Can't Parse Time");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse Time", true);
			return false;
		}

		if (string.IsNullOrEmpty(InputDelay.text))
		{
			InputDelay.text = "0";
		}
		if (!float.TryParse(InputDelay.text, out temp))
		{
			Debug.Log("Error : Can't Parse Delay");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse Delay", true);
			return false;
		}
		int tempInt = 0;
		if (string.IsNullOrEmpty(InputLoopTimes.text))
		{
			InputLoopTimes.text = "0";
		}
		if (!int.TryParse(InputLoopTimes.text, out tempInt))
		{
			Debug.Log("Error : Can't Parse LoopTimes");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse LoopTimes", true);
			return false;
		}
		
		//Weave Command
		if (EdittingCommandNode.Params.Count == 0)
		{
			// Six parameters in this order. ReEdit and RefreshFootages read Params[0] as the
			// target and Params[2] as the delay, and ReEdit reads the delay and loop fields only
			// when exactly six exist.
			CommandNode CN = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "MoveTo", new string[] { "Vector2:TargetPos:(" + destinationX.text + "," + destinationY.text+")", "float:Time:" + InputTime.text, "float:Delay:" + InputDelay.text, "int:LoopTimes:" + InputLoopTimes.text, "LoopType:LoopType:" + GetLoopTypeString(), "Ease:EaseType:" + GetEaseTypeString() });
			Debug.Log(EditorCore.TargetMaterial.EditorMat.name);

			CN = GetCommandNodeWithOuterCommandType(CN);
			EditorCore.TargetMaterial.EditorMat.AddCommand(CN);

			FXEditor.Instance.ShowQuickPreviewBtn(false);
		}
		else
		{
			// The rebuilt node gets the edited command's CommandID, so the replacement carries the
			// same ID.
			int ID = EdittingCommandNode.CommandID;
			EdittingCommandNode = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "MoveTo", new string[] { "Vector2:TargetPos:(" + destinationX.text + "," + destinationY.text+")", "float:Time:" + InputTime.text, "float:Delay:" + InputDelay.text, "int:LoopTimes:" + InputLoopTimes.text, "LoopType:LoopType:" + GetLoopTypeString(), "Ease:EaseType:" + GetEaseTypeString() });
			EdittingCommandNode.CommandID = ID;
			EdittingCommandNode.CreateParamStruct();
			EdittingCommandNode = GetCommandNodeWithOuterCommandType(EdittingCommandNode);
			EditorCore.TargetMaterial.EditorMat.ReNewCommand(EdittingCommandNode);
		}

		// Replaces the reference so the node just stored is not reused by the next call.
		EdittingCommandNode = new CommandNode();
		return true;
	}

	/// <summary>
	/// Maps EditorCore.Language, given as a short code or a locale tag, to the matching LI label,
	/// falling back to English, and returns the same node.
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
		string ReString = string.Empty;

		if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
		{
			ReString = LI.CHT;
		}
		else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
		{
			ReString = LI.CHS;
		}
		else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
		{
			ReString = LI.JPN;
		}
		else
		{
			ReString = LI.ENG;
		}

		return ReString;
	}

	public void ReEdit(CommandNode CN)
	{
		// Must run before the fields are filled, because GetImage may reset them. A node without
		// exactly six Params loads only position and time, and the other fields keep what GetImage
		// left. The Yoyo toggle is never set here; Restart off already weaves Yoyo.
		GetImage();
		EdittingCommandNode = CN;
		destinationX.text = EdittingCommandNode.Params[0].ToVector2().x.ToString();
		destinationY.text = EdittingCommandNode.Params[0].ToVector2().y.ToString();
		InputXToFloat_Edit();
		InputYToFloat_Edit();
		InputTime.text = EdittingCommandNode.Params[1].Value;
		if (CN.Params.Count == 6)
		{
			InputDelay.text = EdittingCommandNode.Params[2].Value;
			InputLoopTimes.text = EdittingCommandNode.Params[3].Value;
			if (EdittingCommandNode.Params[4].ToLoopType() == DG.Tweening.LoopType.Restart)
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

	/// <summary>
	/// Doubles the zoom up to 8; the integer division 8 / PreviewScale is exact for 1, 2, 4 and 8.
	/// </summary>
	public void PreviewScale_Add()
	{
		if (PreviewScale < 8)
		{
			PreviewScale = PreviewScale * 2;
			Minify = 8 / PreviewScale;
			SetMinifyRate(Minify);
		}
	}

	/// <summary>
	/// Halves the zoom down to 1 and recomputes Minify the same way.
	/// </summary>
	public void PreviewScale_Minus()
	{
		if (PreviewScale > 1)
		{
			PreviewScale = PreviewScale / 2;
			Minify = 8 / PreviewScale;
			SetMinifyRate(Minify);
		}
	}

	void Update ()
	{

	}
}
