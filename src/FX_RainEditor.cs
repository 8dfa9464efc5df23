/*
 * Edits a Rain command for the target material. Text fields hold generation and target positions
 * and ranges, timing, amount, speed offset and loop settings, and toggles hold movement options.
 * Three preview images mirror the positions and ranges at one eighth scale. GetImage prepares the
 * preview, and ReEdit loads an existing node's fourteen indexed params back into the fields.
 * WeaveCommand validates everything and emits the params in that same order, then adds a new node
 * or renews the one being edited. The choice depends on whether EdittingCommandNode has params,
 * and it is reset to an empty node after each weave.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;


public class FX_RainEditor : MonoBehaviour
{
    /// <summary>
    /// EditableImg shows the material's sprite. EditableRangeImg and EditableTargetRangeImg are
    /// rectangles for the generation and target areas, all drawn at 0.125 of the entered values.
    /// </summary>
    public Image EditableImg;
    public Image EditableRangeImg;
    public Image EditableTargetRangeImg;

    public InputField InputAmount;
    public InputField InputTime;
    public InputField InputDelay;

    public InputField InputGeneX;
    public InputField InputGeneY;

    public InputField InputGeneRangeX;
    public InputField InputGeneRangeY;

    public InputField SpeedOffset;

    public InputField InputTargetX;
    public InputField InputTargetY;

    public InputField InputTargetRangeX;
    public InputField InputTargetRangeY;


    /// <summary>
    /// Toward and RandomRotation are kept mutually exclusive by their change handlers. Relative
    /// maps to RainMoveOption Related when on and Pararrel when off.
    /// </summary>
    public Toggle Toward;
    public Toggle Relative;
    public Toggle RandomRotation;

    public InputField InputLoopTimes;
    /// <summary>
    /// The two loop-type toggles act like radio buttons, but both may be off; GetLoopTypeString
    /// then yields Yoyo.
    /// </summary>
    public Toggle LoopTypeRestart;
    public Toggle LoopTypeYoyo;

    public static FX_RainEditor RainEdit;
    /// <summary>
    /// Empty Params means a new command; a node set by ReEdit means the next weave replaces it.
    /// </summary>
    public CommandNode EdittingCommandNode;

    public LanInfo LI;
    public List<LanInfo> LanTxt = new List<LanInfo>();

    void Awake()
    {
        RainEdit = gameObject.GetComponent<FX_RainEditor>();
    }

    /// <summary>
    /// Sizes the range previews from whatever the fields hold at start. InputRangeXValue parses
    /// without an empty check, while the Y and target-range versions handle empty text.
    /// </summary>
    void Start()
    {
        RainEdit = gameObject.GetComponent<FX_RainEditor>();
        InputRangeXValue();
        InputRangeYValue();
        InputTargetRangeXValue();
        InputTargetRangeYValue();
        SetLanguage();
    }

    void SetLanguage()
    {
        foreach (var item in LanTxt)
        {
            item.Reset();
        }
    }

    /// <summary>
    /// Entered values are scaled by 0.125, so a generation X of 640 puts the range rectangle at x
    /// 80. The sprite image is then moved to the range rectangle's position so both stay centred
    /// together.
    /// </summary>
    public void InputPosXValue()
    {
        EditableRangeImg.rectTransform.anchoredPosition = new Vector2(float.Parse(InputGeneX.text) * 0.125f, EditableRangeImg.rectTransform.anchoredPosition.y);
        EditableImg.rectTransform.anchoredPosition = EditableRangeImg.rectTransform.anchoredPosition;
    }

    public void InputPosYValue()
    {
        EditableRangeImg.rectTransform.anchoredPosition = new Vector2(EditableRangeImg.rectTransform.anchoredPosition.x, float.Parse(InputGeneY.text) * 0.125f);
        EditableImg.rectTransform.anchoredPosition = EditableRangeImg.rectTransform.anchoredPosition;
    }

    public void InputRangeXValue()
    {
        EditableRangeImg.rectTransform.sizeDelta = new Vector2(float.Parse(InputGeneRangeX.text) * 0.125f, EditableRangeImg.rectTransform.sizeDelta.y);
    }

    /// <summary>
    /// An empty field gives a fixed height of 8 preview units, which matches an entered 64.
    /// </summary>
    public void InputRangeYValue()
    {
        if (string.IsNullOrEmpty(InputGeneRangeY.text))
        {
            EditableRangeImg.rectTransform.sizeDelta = new Vector2(EditableRangeImg.rectTransform.sizeDelta.x, 8);
        }
        else
        {
            EditableRangeImg.rectTransform.sizeDelta = new Vector2(EditableRangeImg.rectTransform.sizeDelta.x, float.Parse(InputGeneRangeY.text) * 0.125f);
        }
    }

    public void InputTargetPosXValue()
    {
        EditableTargetRangeImg.rectTransform.anchoredPosition = new Vector2(float.Parse(InputTargetX.text) * 0.125f, EditableTargetRangeImg.rectTransform.anchoredPosition.y);
        EditableImg.rectTransform.anchoredPosition = EditableRangeImg.rectTransform.anchoredPosition;
    }

    public void InputTargetPosYValue()
    {
        EditableTargetRangeImg.rectTransform.anchoredPosition = new Vector2(EditableTargetRangeImg.rectTransform.anchoredPosition.x, float.Parse(InputTargetY.text) * 0.125f);
        EditableImg.rectTransform.anchoredPosition = EditableRangeImg.rectTransform.anchoredPosition;
    }

    /// <summary>
    /// With an empty field, the target rectangle keeps its previous width instead of being reset.
    /// </summary>
    public void InputTargetRangeXValue()
    {
        if (!string.IsNullOrEmpty(InputTargetRangeX.text))
        {
            EditableTargetRangeImg.rectTransform.sizeDelta = new Vector2(float.Parse(InputTargetRangeX.text) * 0.125f, EditableTargetRangeImg.rectTransform.sizeDelta.y);
        }
    }

    public void InputTargetRangeYValue()
    {
        if (!string.IsNullOrEmpty(InputTargetRangeY.text))
        {
            EditableTargetRangeImg.rectTransform.sizeDelta = new Vector2(EditableTargetRangeImg.rectTransform.sizeDelta.x, float.Parse(InputTargetRangeY.text) * 0.125f);
        }
    }

    /// <summary>
    /// Turning Restart on switches Yoyo off. Turning Restart off leaves both off.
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

    /// <summary>
    /// Reverses the 0.125 preview scale, so a preview position of (80, 90) writes "640" and "720"
    /// into the given fields.
    /// </summary>
    public void SetPosToString(Vector2 Pos, InputField InputFieldX, InputField InputFieldY)
    {
        InputFieldX.text = (Pos.x * 8).ToString();
        InputFieldY.text = (Pos.y * 8).ToString();

        EditableImg.rectTransform.anchoredPosition = EditableRangeImg.rectTransform.anchoredPosition;
    }

    /// <summary>
    /// Displays the material's texture at 1/8 size, so a 512x256 texture becomes 64x32. When
    /// FXEditor reports the same texture, the current field values are kept and the previews are
    /// only refreshed. Otherwise every field is reset to defaults. In both cases a SetPosition
    /// command on the material positions the sprite preview.
    /// </summary>
    public void GetImage()
    {
        Texture2D Result = EditorCore.TargetMaterial.Mat.sprite.texture;
        Sprite Icon = Sprite.Create(Result, new Rect(0, 0, Result.width, Result.height), new Vector2(.5f, .5f));
        EditableImg.sprite = Icon;
        EditableImg.rectTransform.sizeDelta = new Vector2(Result.width, Result.height) * 0.125f;

        if (FXEditor.Instance.isSameTexture)
        {
            InputRangeXValue();
            InputRangeYValue();

            Debug.Log("Same");
            // The loop does not break, so if several SetPosition commands exist, the last one
            // decides the generation X and Y fields.
            for (int i = 0; i < EditorCore.TargetMaterial.Commands.Count; i++)
            {
                if (EditorCore.TargetMaterial.Commands[i].CommandType == "SetPosition")
                {
                    CommandNode CN = EditorCore.TargetMaterial.Commands[i];

                    EditableImg.rectTransform.anchoredPosition = CN.Params[0].ToVector2() * 0.125f;
                    InputGeneX.text = CN.Params[0].ToVector2().x.ToString();
                    InputGeneY.text = CN.Params[0].ToVector2().y.ToString();
                }
            }

            // Repositioning from the fields after the loop makes the range rectangle and sprite
            // agree with the SetPosition values just written.
            InputPosXValue();
            InputPosYValue();

            InputTargetPosXValue();
            InputTargetPosYValue();
        }
        else
        {
            ApplyDefaultParameters();
            Debug.Log("Diff");

            for (int i = 0; i < EditorCore.TargetMaterial.Commands.Count; i++)
            {
                if (EditorCore.TargetMaterial.Commands[i].CommandType == "SetPosition")
                {
                    CommandNode CN = EditorCore.TargetMaterial.Commands[i];

                    EditableImg.rectTransform.anchoredPosition = CN.Params[0].ToVector2() * 0.125f;
                }
            }

        }

    }

    public void OnTowardValueChange()
    {
        if (Toward.isOn && RandomRotation.isOn)
        {
            RandomRotation.isOn = false;
        }
    }

    public void OnRandomRotationValueChange()
    {
        if (Toward.isOn && RandomRotation.isOn)
        {
            Toward.isOn = false;
        }
    }

    /// <summary>
    /// Sets the defaults: generation at (0, 720) with range 1280x360, target at (0, -360) with
    /// range 1280x128, time 1, amount 40, delay 0. A SetPosition command overrides the generation
    /// position. In preview units, the defaults put the range at (0, 90) sized 160x45 and the
    /// target at (0, -45) sized 160x16.
    /// </summary>
    void ApplyDefaultParameters()
    {
        InputGeneX.text = "0";
        InputGeneY.text = "720";

        for (int i = 0; i < EditorCore.TargetMaterial.Commands.Count; i++)
        {
            if (EditorCore.TargetMaterial.Commands[i].CommandType == "SetPosition")
            {
                CommandNode CN = EditorCore.TargetMaterial.Commands[i];

                EditableImg.rectTransform.anchoredPosition = CN.Params[0].ToVector2() * 0.125f;
                InputGeneX.text = CN.Params[0].ToVector2().x.ToString();
                InputGeneY.text = CN.Params[0].ToVector2().y.ToString();
            }
        }

        // Each field is applied to the preview right after it is set, because the preview handlers
        // read the field text.
        InputPosXValue();
        InputPosYValue();

        InputGeneRangeX.text = "1280";
        InputGeneRangeY.text = "360";

        InputRangeXValue();
        InputRangeYValue();

        InputTargetX.text = "0";
        InputTargetY.text = "-360";
        InputTargetPosXValue();
        InputTargetPosYValue();

        InputTargetRangeX.text = "1280";
        InputTargetRangeY.text = "128";
        InputTargetRangeXValue();
        InputTargetRangeYValue();

        InputTime.text = "1";
        InputAmount.text = "40";
        InputDelay.text = "0";

        SpeedOffset.text = "0";
        SpeedOffset.text = "0";

        Toward.isOn = true;
        Relative.isOn = true;
        RandomRotation.isOn = false;

        InputLoopTimes.text = "0";
        LoopTypeRestart.isOn = false;
    }

    /// <summary>
    /// Yoyo is returned whenever Restart is off, including when neither loop toggle is checked.
    /// </summary>
    private string GetLoopTypeString()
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

    /// <summary>
    /// The ease is fixed at Linear; no field chooses it.
    /// </summary>
    private string GetEaseTypeString()
    {
        return Ease.Linear.ToString();
    }

    /// <summary>
    /// Checks the fields in a fixed order and returns false at the first one that does not parse.
    /// Positions and ranges have no fallback. Empty Amount becomes "20", empty Time "1", and empty
    /// Delay and LoopTimes "0". SpeedOffset may stay empty and is then written as
    /// "float:SpeedOffset:" with no value.
    /// </summary>
    public bool WeaveCommand()
    {
        float res;
        int tInt;

        if (!float.TryParse(InputGeneX.text, out res))
        {
            Debug.Log("Error : Can't Parse GeneX");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse GeneX", true, 2);
            return false;
        }

        if (!float.TryParse(InputGeneY.text, out res))
        {
            Debug.Log("Error : Can't Parse GeneY");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse GeneY", true, 2);
            return false;
        }

        if (!float.TryParse(InputTargetX.text, out res))
        {
            Debug.Log("Error : Can't Parse TargetX");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse TargetX", true, 2);
            return false;
        }

        if (!float.TryParse(InputTargetY.text, out res))
        {
            Debug.Log("Error : Can't Parse TargetY");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse TargetY", true, 2);
            return false;
        }

        if (!float.TryParse(InputGeneRangeX.text, out res))
        {
            Debug.Log("Error : Can't Parse GeneRangeX");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse GeneRangeX", true, 2);
            return false;
        }

        if (!float.TryParse(InputGeneRangeY.text, out res))
        {
            Debug.Log("Error : Can't Parse GeneRangeY");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse GeneRangeY", true, 2);
            return false;
        }

        // Only non-empty SpeedOffset text is parsed; empty text passes this check.
        if (!string.IsNullOrEmpty(SpeedOffset.text) && !float.TryParse(SpeedOffset.text, out res))
        {
            Debug.Log("Error : Can't Parse SpeedOffset");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse SpeedOffset", true, 2);
            return false;
        }

        if (!float.TryParse(InputTargetRangeX.text, out res))
        {
            Debug.Log("Error : Can't Parse TargetRangeX");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse TargetRangeX", true, 2);
            return false;
        }

        if (!float.TryParse(InputTargetRangeY.text, out res))
        {
            Debug.Log("Error : Can't Parse TargetRangeY");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse TargetRangeY", true, 2);
            return false;
        }

        if (string.IsNullOrEmpty(InputAmount.text))
        {
            InputAmount.text = "20";
        }

        if (!int.TryParse(InputAmount.text, out tInt))
        {
            Debug.Log("Error : Can't Parse Amount");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse Amount", true, 2);
            return false;
        }

        if (string.IsNullOrEmpty(InputTime.text))
        {
            InputTime.text = "1";
        }

        if (!float.TryParse(InputTime.text, out res))
        {
            Debug.Log("Error : Can't Parse Time");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse Time", true, 2);
            return false;
        }

        if (string.IsNullOrEmpty(InputDelay.text))
        {
            InputDelay.text = "0";
        }

        if (!float.TryParse(InputDelay.text, out res))
        {
            Debug.Log("Error : Can't Parse Delay");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse Delay", true, 2);
            return false;
        }

        if (string.IsNullOrEmpty(InputLoopTimes.text))
        {
            InputLoopTimes.text = "0";
        }

        if (!float.TryParse(InputLoopTimes.text, out res))
        {
            Debug.Log("Error : Can't Parse LoopTimes");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse LoopTimes", true, 2);
            return false;
        }

        // The param order here sets the indices ReEdit reads: 0 Amount, 1 GenePos, 2 GeneRange, 3
        // SpeedOffset, 4 TargetPos, 5 TargetRange, 6 Time, 7 Delay, 8 ease, 9 move option, 10
        // toward, 11 random rotation, 12 loop times and 13 loop type. Vectors are written as
        // "(x,y)"; for example, defaults give "Vector2:GenePos:(0,720)".
        if (EdittingCommandNode.Params.Count == 0)
        {
            CommandNode CN = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "Rain", new string[]{
                "int:Amount:" + InputAmount.text,
                "Vector2:GenePos:(" + InputGeneX.text + "," + InputGeneY.text + ")",
                "Vector2:GeneRange:(" + InputGeneRangeX.text + "," + InputGeneRangeY.text + ")",
                "float:SpeedOffset:" + SpeedOffset.text,
                "Vector2:TargetPos:(" + InputTargetX.text + "," + InputTargetY.text + ")",
                "Vector2:TargetRange:(" + InputTargetRangeX.text + "," + InputTargetRangeY.text + ")",
                "float:Time:" + InputTime.text,
                "float:Delay:" + InputDelay.text,
                "EaseType:ET:" + GetEaseTypeString(),
                "RainMoveOption:RMO:RainMoveOption" + ToggleToRainMoveOption(Relative.isOn).ToString(),
                "bool:ToWardTarget:" + Toward.isOn.ToString(),
				"bool:RandomRotation:" + RandomRotation.isOn.ToString(),
                "int:LoopTimes:" + InputLoopTimes.text,
                "LoopType:LoopType:" + GetLoopTypeString()
            });

            // Unlike the audio editor, the Rain node is added without checking the material type.
            CN = GetCommandNodeWithOuterCommandType(CN);
            EditorCore.TargetMaterial.EditorMat.AddCommand(CN);

			FXEditor.Instance.ShowQuickPreviewBtn(false);
        }
        else
        {
            // The re-woven node would otherwise carry a new identity, so the old CommandID is
            // copied onto it before it goes to ReNewCommand.
            int OldCommandID = EdittingCommandNode.CommandID;

            EdittingCommandNode = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "Rain", new string[]{
                "int:Amount:" + InputAmount.text,
                "Vector2:GenePos:(" + InputGeneX.text + "," + InputGeneY.text + ")",
                "Vector2:GeneRange:(" + InputGeneRangeX.text + "," + InputGeneRangeY.text + ")",
                "float:SpeedOffset:" + SpeedOffset.text,
                "Vector2:TargetPos:(" + InputTargetX.text + "," + InputTargetY.text + ")",
                "Vector2:TargetRange:(" + InputTargetRangeX.text + "," + InputTargetRangeY.text + ")",
                "float:Time:" + InputTime.text,
                "float:Delay:" + InputDelay.text,
                "EaseType:ET:" + GetEaseTypeString(),
                "RainMoveOption:RMO:RainMoveOption" + ToggleToRainMoveOption(Relative.isOn).ToString(),
                "bool:ToWardTarget:" + Toward.isOn.ToString(),
				"bool:RandomRotation:" + RandomRotation.isOn.ToString(),
                "int:LoopTimes:" + InputLoopTimes.text,
                "LoopType:LoopType:" + GetLoopTypeString()
            });
			
			EdittingCommandNode.CommandID = OldCommandID;
			EdittingCommandNode.CreateParamStruct();

            EdittingCommandNode = GetCommandNodeWithOuterCommandType(EdittingCommandNode);

			EditorCore.TargetMaterial.EditorMat.ReNewCommand(EdittingCommandNode);
        }

		// Clearing here makes the next weave add a new command unless ReEdit is called again.
		EdittingCommandNode = new CommandNode();


        return true;
    }




    /// <summary>
    /// The starting value is overwritten in both branches: true gives Related and false gives
    /// Pararrel.
    /// </summary>
    public RainMoveOption ToggleToRainMoveOption(bool toggleValue)
    {
        RainMoveOption Result = RainMoveOption.Related;

        if (toggleValue)
        {
            Result = RainMoveOption.Related;
        }
        else
        {
            Result = RainMoveOption.Pararrel;
        }


        return Result;
    }

    /// <summary>
    /// Inverse of ToggleToRainMoveOption: only Related turns the Relative toggle on.
    /// </summary>
    public bool RainOptionToToggleValue(RainMoveOption RMO)
    {
        if (RMO == RainMoveOption.Related)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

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
        string Result = string.Empty;
        if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
        {
            Result = LI.CHT;
        }
        else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
        {
            Result = LI.CHS;
        }
        else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
        {
            Result = LI.JPN;
        }
        else
        {
            Result = LI.ENG;
        }

        return Result;
    }


    /// <summary>
    /// Calls GetImage first so the sprite preview and the default or current field setup happen
    /// before this node's values overwrite the fields. Params are read by the indices WeaveCommand
    /// writes; index 8, the ease, is skipped.
    /// </summary>
    public void ReEdit(CommandNode CN)
    {
        GetImage();

        EdittingCommandNode = CN;

        InputAmount.text = EdittingCommandNode.Params[0].Value;
        InputGeneX.text = EdittingCommandNode.Params[1].ToVector2().x.ToString();
        InputGeneY.text = EdittingCommandNode.Params[1].ToVector2().y.ToString();
        InputGeneRangeX.text = EdittingCommandNode.Params[2].ToVector2().x.ToString();
        InputGeneRangeY.text = EdittingCommandNode.Params[2].ToVector2().y.ToString();

        Debug.Log("GeneRange : " + InputGeneRangeX.text + "," + InputGeneRangeY.text);

        // Passing through ToFloat rewrites the stored text as a formatted float, so "1.50" comes
        // back as "1.5".
        SpeedOffset.text = EdittingCommandNode.Params[3].ToFloat().ToString();

        InputTargetX.text = EdittingCommandNode.Params[4].ToVector2().x.ToString();
        InputTargetY.text = EdittingCommandNode.Params[4].ToVector2().y.ToString();

        InputTargetRangeX.text = EdittingCommandNode.Params[5].ToVector2().x.ToString();
        InputTargetRangeY.text = EdittingCommandNode.Params[5].ToVector2().y.ToString();

        InputTime.text = EdittingCommandNode.Params[6].Value;
        InputDelay.text = EdittingCommandNode.Params[7].Value;

        Relative.isOn = RainOptionToToggleValue(EdittingCommandNode.Params[9].ToRainMoveOption());
        Toward.isOn = EdittingCommandNode.Params[10].ToBool();

        // Nodes with only eleven params have no random-rotation entry and load it as off.
        if (EdittingCommandNode.Params.Count > 11)
        {
            RandomRotation.isOn = EdittingCommandNode.Params[11].ToBool();
        }
        else
        {
            RandomRotation.isOn = false;
        }

        // Loop settings are restored only when exactly fourteen params exist. Otherwise the loop
        // fields keep the values GetImage left there.
        if (CN.Params.Count == 14)
        {
            InputLoopTimes.text = EdittingCommandNode.Params[12].Value;

            if (EdittingCommandNode.Params[13].ToLoopType() == LoopType.Restart)
            {
                LoopTypeRestart.isOn = true;
            }
            else
            {
                LoopTypeRestart.isOn = false;
            }
        }


        // The preview handlers read field text, so they run after all fields are filled. The quick
        // preview button is then shown, which WeaveCommand hides again when adding.
        InputPosXValue();
        InputPosYValue();

        InputRangeXValue();
        InputRangeYValue();

        InputTargetPosXValue();
        InputTargetPosYValue();

        InputTargetRangeXValue();
        InputTargetRangeYValue();

		FXEditor.Instance.ShowQuickPreviewBtn(true);
    }

    void Update()
    {

    }
}
