/*
 * Drives a rotation-tween editing panel. It previews the target material's texture in DragImg,
 * keeps a text field and a slider in sync with the preview angle, and turns the panel's fields
 * into a "RotateTo" command. OnEnable loads the image through GetImage, which either keeps the
 * current field values or resets them through ApplyDefaultParameters. ReEdit fills the fields from
 * an existing command and stores that node in EdittingCommandNode, so the next WeaveCommand
 * replaces the command instead of adding one. Labels shown for commands come from LI, chosen by
 * EditorCore.Language.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
public class FX_RotateEditor : MonoBehaviour {

	public Image DragImg;
	public InputField InputRotation;
	public InputField InputTime;
	public InputField InputLaps;
	public InputField InputDelay;
	public Slider SlideRotation;
	public InputField InputLoopTimes;
	public Toggle LoopTypeRestart;
	public Toggle LoopTypeYoyo;

	public Vector2 m_Scale;

	/// <summary>
	/// Set in Awake to this panel's component so other code can reach the panel statically.
	/// </summary>
	public static FX_RotateEditor RotateEdit;
	/// <summary>
	/// Node being edited: an empty Params list makes WeaveCommand add a new command, while a filled
	/// one makes it replace the existing command.
	/// </summary>
	public CommandNode EdittingCommandNode;
	public List<LanInfo> LanTxt = new List<LanInfo>();
	/// <summary>
	/// Localized labels written into CommandType_Outer of each woven command.
	/// </summary>
	public LanInfo LI;

	void Awake()
	{
		RotateEdit = gameObject.GetComponent<FX_RotateEditor>();
	}
	/// <summary>
	/// Start runs after the first OnEnable, so on the first activation this overwrites the rotation
	/// text that GetImage may have set, without updating the slider or image.
	/// </summary>
	void Start () {
		InputRotation.text = "0";
	}

	void SetLanguage()
	{
		foreach (LanInfo LAN in LanTxt)
		{
			LAN.Reset();
		}
	}

	/// <summary>
	/// The angle is negated because a positive Z rotation in Unity turns counter-clockwise, so
	/// entering 90 gives AngleAxis(-90), a clockwise quarter turn. The slider then takes the same
	/// value so both controls agree.
	/// </summary>
	public void InputRotationToFloat()
	{
		DragImg.transform.localRotation = Quaternion.AngleAxis(float.Parse(InputRotation.text) * -1f, Vector3.forward);
		SlideRotation.value = float.Parse(InputRotation.text);
	}
	/// <summary>
	/// Mirror of InputRotationToFloat driven by the slider, which writes its value back into the
	/// text field.
	/// </summary>
	public void SliderRotationToFloat()
	{
		DragImg.transform.localRotation = Quaternion.AngleAxis(SlideRotation.value * -1f, Vector3.forward);
		InputRotation.text = SlideRotation.value.ToString();
	}

	/// <summary>
	/// Keeps the two loop toggles from both being on. Both may be off, which GetLoopTypeString
	/// reads as Yoyo.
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
	/// Builds a sprite from the whole texture with a centered pivot and shows it at one eighth of
	/// its pixel size, so 512x256 becomes 64x32.
	/// </summary>
	public void GetImage()
	{
		Texture2D TD2 = EditorCore.TargetMaterial.Mat.sprite.texture;
		Sprite S = Sprite.Create(TD2, new Rect(0f, 0f, (float)TD2.width, (float)TD2.height), new Vector2(0.5f, 0.5f));
		DragImg.sprite = S;
		DragImg.rectTransform.sizeDelta = new Vector2((float)TD2.width, (float)TD2.height) * 0.125f;
		DragImg.rectTransform.anchoredPosition = Vector2.zero;
		// Places the preview from SetPosition commands, scaled by the same factor; with several,
		// the last one wins, and (400,-80) gives (50,-10).
		for (int i = 0; i < EditorCore.TargetMaterial.Commands.Count; i++)
		{
			if(EditorCore.TargetMaterial.Commands[i].CommandType == "SetPosition")
			{
				CommandNode CN = EditorCore.TargetMaterial.Commands[i];
				DragImg.rectTransform.anchoredPosition = CN.Params[0].ToVector2() * 0.125f; ;
			}
		}
		// When the same texture is edited again the fields keep their values; otherwise defaults
		// replace them.
		if (FXEditor.Instance.isSameTexture == true)
		{

		}
		else
		{
			ApplyDefaultParameters();
		}
	}

	void ApplyDefaultParameters()
	{
		// Defaults are rotation 1, time 1, no laps, delay or loops, and Restart off, which yields
		// Yoyo.
		InputRotation.text = "1";
		InputTime.text = "1";
		InputDelay.text = "0";
		InputLaps.text = "0";
		InputRotationToFloat();
		InputLoopTimes.text = "0";
		LoopTypeRestart.isOn = false;
	}

	string GetLoopTypeString()
	{
		if(LoopTypeRestart.isOn)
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
	/// Validates each field in order and stops at the first that fails, showing a message and
	/// returning false. Empty laps, time and delay become "0", while an empty rotation or loop
	/// count fails to parse.
	/// </summary>
	public bool WeaveCommand()
	{
		float result = 0;
		int result2 = 0;
		if (float.TryParse(InputRotation.text, out result) == false)
		{
			Debug.Log("Error : Can't Parse Rotation");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse Rotation", true, 2f);
			return false;
		}

		if (string.IsNullOrEmpty(InputLaps.text))
		{
			InputLaps.text = "0";
		}
		if (float.TryParse(InputLaps.text, out result) == false)
		{
			Debug.Log("Error : Can't Parse Laps");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse Laps", true, 2f);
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

		if (int.TryParse(InputLoopTimes.text, out result2) == false)
		{
			Debug.Log("Error : Can't Parse LoopTimes");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse LoopTimes", true, 2f);
			return false;
		}

		// Parameters are "type:name:value" strings such as "float:Time:1". ReEdit reads them back
		// by index, so their order must stay the same. The ease is always Linear.
		if (EdittingCommandNode.Params.Count == 0)
		{
			string str0 = "float:value:" + InputRotation.text;
			string str1 = "int:Laps:" + InputLaps.text;
			string str2 = "float:Time:" + InputTime.text;
			string str3 = "float:Delay:" + InputDelay.text;;
			string str4 = "int:LoopTimes:" + InputLoopTimes.text;
			string str5 = "LoopType:LoopType:" + GetLoopTypeString();
			string str6 = "EaseType:ET:" + GetEaseTypeString();

			CommandNode CN = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "RotateTo",new string[]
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
			EdittingCommandNode = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "RotateTo", new string[]
			{"float:value:" + InputRotation.text,"int:Laps:" + InputLaps.text,"float:Time:" + InputTime.text,"float:Delay:" + InputDelay.text,"int:LoopTimes:" + InputLoopTimes.text,"LoopType:LoopType:" + GetLoopTypeString(),"EaseType:ET:" + GetEaseTypeString()});
			EdittingCommandNode.CommandID = TempID;
			EdittingCommandNode.CreateParamStruct();
			EdittingCommandNode = GetCommandNodeWithOuterCommandType(EdittingCommandNode);
			EditorCore.TargetMaterial.EditorMat.ReNewCommand(EdittingCommandNode);
		}
		// Clears the edit target after either path, so a later weave replaces a command only after
		// another ReEdit.
		EdittingCommandNode = new CommandNode();
		return true;
	}

	/// <summary>
	/// Maps "CHT"/"zh-tw", "CHS"/"zh-cn" and "JPN"/"ja-jp" to the matching label in LI, and any
	/// other language to ENG. GetOuterCommandType applies the same mapping but returns the string.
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
	/// Loads a RotateTo node's parameters by position: 0 rotation, 1 laps, 2 time, 3 delay. Loop
	/// settings are read only when all seven parameters exist; otherwise the loop fields keep what
	/// they showed.
	/// </summary>
	public void ReEdit(CommandNode CN)
	{
		EdittingCommandNode = CN;
		InputRotation.text = CN.Params[0].Value;
		InputLaps.text = CN.Params[1].Value;
		InputTime.text = CN.Params[2].Value;
		InputDelay.text = CN.Params[3].Value;
		if(CN.Params.Count == 7)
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
		// Applies the loaded angle to the preview image and the slider.
		InputRotationToFloat();
		FXEditor.Instance.ShowQuickPreviewBtn(true);
	}

	void Update () {
		
	}
}
