/*
 * Drives a Unity panel for editing a "Splash" command on the editor's current target material. It
 * shows the material's sprite at one eighth scale, plus a second image whose size follows the
 * range fields. WeaveCommand checks every field, fills in defaults for empty ones and builds an
 * eight-parameter command. It adds that command when EdittingCommandNode has no params, or
 * replaces the command being edited. ReEdit loads an existing command back into the fields in the
 * same parameter order. The static SplashEdit and the shared EditorCore.TargetMaterial link the
 * panel to the rest of the editor.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class FX_SplashEditor:MonoBehaviour
{
	
	/// <summary>
	/// Shows the material's sprite; GetImage sets its size and its position from the material's
	/// SetPosition command.
	/// </summary>
	public Image EditableImg;
	/// <summary>
	/// Marks the splash range; its size is the range field value times 0.125, and it is centred on
	/// EditableImg.
	/// </summary>
	public Image EditableRangeImg;
	public InputField InputAmount;
	public InputField InputTime;
	public InputField InputDelay;
	public InputField InputRangeX;
	public InputField InputRangeY;
	public Toggle FadeOption;
	public InputField InputFadeTime;
	public InputField InputFadeDelay;
	public GameObject Label_FadeTime;
	public GameObject Label_FadeDelay;
	
	/// <summary>
	/// Set in both Awake and Start so other scripts can reach the panel through a static reference.
	/// </summary>
	public static FX_SplashEditor SplashEdit;
	
	/// <summary>
	/// A command with no Params means the next WeaveCommand adds a new command; after each
	/// successful weave this is reset to an empty node.
	/// </summary>
	public CommandNode EdittingCommandNode;

	public List<LanInfo> LanTxt = new List<LanInfo>();
	/// <summary>
	/// Holds the localized display names of the command type; the outer-type methods pick one of
	/// them by EditorCore.Language.
	/// </summary>
	public LanInfo LI;

	/// <summary>
	/// Loop count, written as the eighth parameter; ReEdit fills it only when the command has more
	/// than seven params.
	/// </summary>
	public InputField InputLoopTimes;
	
	// Use this for initialization
	void Awake () 
	{
		SplashEdit = this.gameObject.GetComponent<FX_SplashEditor>();
	}
	
	void Start () 
	{
		SplashEdit = this.gameObject.GetComponent<FX_SplashEditor>();
		// The text must be set before the range methods run, because they parse it; "256" gives a
		// 32 x 32 range image.
		InputRangeX.text = "256";
		InputRangeY.text = "256";
		InputTime.text = "1";
		InputRangeXValue();
		InputRangeYValue();
		FadeOption.isOn = true;
		// The toggle was set before this listener existed, so that change did not call
		// KeepValueChange; the call at the end of Start syncs the fade fields.
		FadeOption.onValueChanged.AddListener((bool newV)=>{KeepValueChange(newV);});
		InputFadeTime.text = "0";
		InputFadeDelay.text = "0";
		
		SetLanguage();
		KeepValueChange(FadeOption.isOn);
	}
	
	void SetLanguage()
	{
		foreach(LanInfo t in LanTxt)
		{
			t.Reset();
		}
	}

	/// <summary>
	/// When fade is on, the fade time and delay fields are disabled and their labels hidden; when
	/// it is off, they are shown and editable.
	/// </summary>
	void KeepValueChange(bool newV)
	{
		
		if(newV == true )
		{
			InputFadeTime.enabled = false;
			InputFadeDelay.enabled = false;
			Label_FadeTime.gameObject.SetActive(false);
			Label_FadeDelay.gameObject.SetActive(false);
		}
		else
		{
			Label_FadeTime.gameObject.SetActive(true);
			Label_FadeDelay.gameObject.SetActive(true);
			InputFadeTime.enabled = true;
			InputFadeDelay.enabled = true;
		}
	}
	
	public void InputRangeXValue()
	{
		// The field must hold a parseable float. For example, "512" gives a width of 64 and leaves
		// the height unchanged.
		EditableRangeImg.rectTransform.sizeDelta = new Vector2(float.Parse(InputRangeX.text)*0.125f,EditableRangeImg.rectTransform.sizeDelta.y);
	}
	
	public void InputRangeYValue()
	{
		EditableRangeImg.rectTransform.sizeDelta = new Vector2(EditableRangeImg.rectTransform.sizeDelta.x,float.Parse(InputRangeY.text)*0.125f);
	}

	void OnEnable()
	{
		// Loads the image only when a material is targeted; the language labels are refreshed
		// either way.
		if(EditorCore.TargetMaterial!= null)
		{
			GetImage();
		}
		SetLanguage();
	}

	public void SetPosToString(Vector2 scale,InputField InputFieldX,InputField InputFieldY)
	{
		InputFieldX.text = ((scale.x * 1)).ToString();
		InputFieldY.text = ((scale.y*1)).ToString();
	}
	
	
	public void GetImage()
	{
		// The sprite covers the whole texture and has a centre pivot, so anchoredPosition refers
		// to the image centre.
		Texture2D MyTex2D= EditorCore.TargetMaterial.Mat.sprite.texture;
		Sprite MySprite = Sprite.Create(MyTex2D,new Rect(0,0,MyTex2D.width,MyTex2D.height),new Vector2(0.5f,0.5f));
		EditableImg.sprite = MySprite;
		
		// Both images start at one eighth of the texture size; a 512 x 256 texture gives 64 x 32.
		EditableImg.rectTransform.sizeDelta = new Vector2 (MyTex2D.width,MyTex2D.height) * 0.125f ;
		EditableRangeImg.rectTransform.sizeDelta = new Vector2 (MyTex2D.width,MyTex2D.height) * 0.125f ;
		// Each SetPosition command overwrites the position, so the last one in the list wins; with
		// none, the position is left unchanged.
		for(int i = 0 ; i < EditorCore.TargetMaterial.Commands.Count ; i++)
		{
			if(EditorCore.TargetMaterial.Commands[i].CommandType == "SetPosition")
			{
				CommandNode Command = EditorCore.TargetMaterial.Commands[i];
				EditableImg.rectTransform.anchoredPosition = Command.Params[0].ToVector2() * 0.125f;
			}
		}
		EditableRangeImg.rectTransform.anchoredPosition = EditableImg.rectTransform.anchoredPosition;
		// With the same texture the range entered before is kept and re-applied; otherwise every
		// field goes back to its default.
		if(FXEditor.Instance.isSameTexture == true)
		{			
			InputRangeXValue();
			InputRangeYValue();
		}
		else
		{
			ApplyDefaultParameters();
		}
	}

	/// <summary>
	/// Same defaults as Start; setting FadeOption here can call KeepValueChange through the
	/// listener.
	/// </summary>
	void ApplyDefaultParameters()
	{
		InputRangeX.text = "256";
		InputRangeY.text = "256";
		InputTime.text = "1";
		FadeOption.isOn = true;
		InputFadeTime.text = "0";
		InputFadeDelay.text = "0";
		InputRangeXValue();
		InputRangeYValue();
	}
	
	
	/// <summary>
	/// After-image preset with zero range, fade off, 10 copies and a 0.5 fade time; the delay keeps
	/// what the user entered unless it is empty.
	/// </summary>
	public void QuickAfterImage()
	{
		InputRangeX.text = "0";
		InputRangeY.text = "0";
		FadeOption.isOn = false;
		InputAmount.text = "10";
		if(string.IsNullOrEmpty(InputDelay.text))
		{
			InputDelay.text = "0";
		}
		InputFadeTime.text = "0.5";
		InputFadeDelay.text = "0";
	}

	/// <summary>
	/// Fields are checked in a fixed order; empty ones get "0" (Amount gets "5"), and the first one
	/// that fails to parse shows a message and returns false before any command is built. Time gets
	/// no default, so an empty Time field fails.
	/// </summary>
	public bool WeaveCommand()
	{
		float TestHasAnyErrorFloatVal;
		int TestHasAnyErrorIntVal;
		
		if(string.IsNullOrEmpty(InputRangeX.text))
		{
			InputRangeX.text = "0";
		}
		if(!float.TryParse(InputRangeX.text , out TestHasAnyErrorFloatVal))
		{
			Debug.Log ("Error : Can't Parse RangeX");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse RangeX" , true , 2);
			return false;
		}
		
		
		
		if(string.IsNullOrEmpty(InputRangeY.text))
		{
			InputRangeY.text = "0";
		}
		if(!float.TryParse(InputRangeY.text , out TestHasAnyErrorFloatVal))
		{
			Debug.Log ("Error : Can't Parse RangeY");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse RangeY" , true , 2);
			return false;
		}
		
		
		if(string.IsNullOrEmpty(InputAmount.text))
		{
			InputAmount.text = "5";
		}
		if(!int.TryParse(InputAmount.text, out TestHasAnyErrorIntVal))
		{
			Debug.Log ("Error : Can't Parse Amount");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse Amount" , true , 2);
			return false;
		}
		
		if(!float.TryParse(InputTime.text , out TestHasAnyErrorFloatVal))
		{
			Debug.Log ("Error : Can't Parse Time");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse Time" , true , 2);
			return false;
		}
		
		if(string.IsNullOrEmpty(InputDelay.text))
		{
			InputDelay.text = "0";
		}
		if(!float.TryParse(InputDelay.text , out TestHasAnyErrorFloatVal))
		{
			Debug.Log ("Error : Can't Parse Delay");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse Delay" , true , 2);
			return false;
		}
		
		if(string.IsNullOrEmpty(InputFadeTime.text))
		{
			InputFadeTime.text = "0";
		}
		if(!float.TryParse(InputFadeTime.text , out TestHasAnyErrorFloatVal))
		{
			Debug.Log ("Error : Can't Parse FadeTime");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse FadeTime" , true , 2);
			return false;
		}
		
		if(string.IsNullOrEmpty(InputFadeDelay.text))
		{
			InputFadeDelay.text = "0";
		}
		if(!float.TryParse(InputFadeDelay.text , out TestHasAnyErrorFloatVal))
		{
			Debug.Log ("Error : Can't Parse FadeDelay");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse FadeDelay" , true , 2);
			return false;
		}
		
		
		if(string.IsNullOrEmpty(InputLoopTimes.text))
		{
			InputLoopTimes.text = "0";
		}
		if(!int.TryParse(InputLoopTimes.text , out TestHasAnyErrorIntVal))
		{
			Debug.Log ("Error : Can't Parse LoopTimes");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse LoopTimes" , true , 2);
			return false;
		}
		
		if(EdittingCommandNode.Params.Count == 0 ) //Add new Command
		{
			// Each parameter is "type:name:value", and Range is written as "(x,y)"; this order
			// fixes the param indices 0 to 7 that ReEdit reads.
			CommandNode Temp = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID , "Splash" , new string[]{
				"int:Amount:"+InputAmount.text,
				"float:Time:"+InputTime.text,
				"float:Delay:"+InputDelay.text,
				"Vector2:Range:("+InputRangeX.text+","+InputRangeY.text+")",
				"bool:Fade:"+FadeOption.isOn.ToString(),
				"float:FadeTime:"+InputFadeTime.text,
				"float:FadeDelay:"+InputFadeDelay.text,
				"int:LoopTimes:" + InputLoopTimes.text
			});
			
			
			Temp = GetCommandNodeWithOuterCommandType(Temp);
			EditorCore.TargetMaterial.EditorMat.AddCommand(Temp);
			FXEditor.Instance.ShowQuickPreviewBtn(false);
		}
		else// Re-Edit
		{
			// The command is rebuilt as a new node, so the old CommandID is kept and put back
			// before ReNewCommand.
			int TempCommandID = EdittingCommandNode.CommandID;
			EdittingCommandNode = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID , "Splash" , new string[]{
				"int:Amount:"+InputAmount.text,
				"float:Time:"+InputTime.text,
				"float:Delay:"+InputDelay.text,
				"Vector2:Range:("+InputRangeX.text+","+InputRangeY.text+")",
				"bool:Fade:"+FadeOption.isOn.ToString(),
				"float:FadeTime:"+InputFadeTime.text,
				"float:FadeDelay:"+InputFadeDelay.text,
				"int:LoopTimes:" + InputLoopTimes.text
			});
			
			EdittingCommandNode.CommandID = TempCommandID;
			EdittingCommandNode.CreateParamStruct();
			
			EdittingCommandNode = GetCommandNodeWithOuterCommandType(EdittingCommandNode);
			EditorCore.TargetMaterial.EditorMat.ReNewCommand(EdittingCommandNode);
		}
		EdittingCommandNode = new CommandNode();
		return true;
	}
	
	
	/// <summary>
	/// Accepts both the short codes and the locale tags for each language; any other value falls
	/// back to English.
	/// </summary>
	public CommandNode GetCommandNodeWithOuterCommandType(CommandNode CN)
	{
		if(EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
		{
			CN.CommandType_Outer = LI.CHT;
		}
		else if(EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn" )
		{
			CN.CommandType_Outer = LI.CHS;
		}
		else if(EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp" )
		{
			CN.CommandType_Outer = LI.JPN;
		}
		else
		{
			CN.CommandType_Outer = LI.ENG;
		}
		return CN;
	}
	
	
	/// <summary>
	/// Uses the same language mapping as GetCommandNodeWithOuterCommandType but returns only the
	/// name.
	/// </summary>
	public string GetOuterCommandType()
	{
		string str = string.Empty;
		if(EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
		{
			str = LI.CHT;
		}
		else if(EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
		{
			str = LI.CHS;
		}
		else if(EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
		{
			str = LI.JPN;
		}
		else
		{
			str = LI.ENG;
		}
		return str;
	}
	
	public void ReEdit(CommandNode CN)
	{
		// GetImage runs first because it can reset the fields to defaults; the command's values
		// are then written over them.
		GetImage();
		EdittingCommandNode = CN;
		InputAmount.text = EdittingCommandNode.Params[0].Value;
		InputTime.text = EdittingCommandNode.Params[1].Value;
		InputDelay.text = EdittingCommandNode.Params[2].Value;
		InputRangeX.text = EdittingCommandNode.Params[3].ToVector2().x.ToString();
		InputRangeY.text = EdittingCommandNode.Params[3].ToVector2().y.ToString();
		InputRangeXValue();
		InputRangeYValue();
		// Changing the toggle here updates the fade field visibility through the listener.
		FadeOption.isOn = EdittingCommandNode.Params[4].ToBool();
		InputFadeTime.text = EdittingCommandNode.Params[5].Value;
		InputFadeDelay.text = EdittingCommandNode.Params[6].Value;
		// Commands with only seven params leave the loop field holding its previous text.
		if(EdittingCommandNode.Params.Count >7)InputLoopTimes.text = EdittingCommandNode.Params[7].Value;
		FXEditor.Instance.ShowQuickPreviewBtn(true);
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
