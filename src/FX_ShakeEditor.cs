/*
 * Drives a panel for a Shake command: range X/Y, duration, repeat count, delay and loop flag. The
 * target material is previewed at one-eighth size, with a second image whose size grows with the
 * range. GetImage places both images at the material's SetPosition offset. It then refreshes the
 * range box from the current fields, or loads the small-shake preset when the texture changed.
 * WeaveCommand validates the fields, fills empty ones with defaults, and writes parameters in the
 * order Range, Time, Times, Delay, Loop, the same indices ReEdit reads back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections.Generic;

public class FX_ShakeEditor : MonoBehaviour {

    public Image EditableImg;
    public Image EditableRangeImg;
    public InputField InputTime;
    public InputField InputTimes;
    public InputField InputDelay;
    public InputField InputRangeX;
    public InputField InputRangeY;
    public Toggle ToggleLoop;
    /// <summary>
    /// Set in Awake, so it is available before any Start runs.
    /// </summary>
    public static FX_ShakeEditor ShakeEdit;
    /// <summary>
    /// Starts with no parameters, so the first WeaveCommand adds a new command.
    /// </summary>
    public CommandNode EdittingCommandNode = new CommandNode();
    public List<LanInfo> LanTxt = new List<LanInfo>();
    public LanInfo LI;

    // Use this for initialization

    void Awake() {
        ShakeEdit = gameObject.GetComponent<FX_ShakeEditor>();
    }

    /// <summary>
    /// Unity calls Start after the first OnEnable, so these zeros replace any range text GetImage
    /// wrote on that first activation.
    /// </summary>
    void Start () {
        InputRangeX.text = "0";
        InputRangeY.text = "0";
    }

    void SetLanguage() {
        foreach (LanInfo _LI in LanTxt)
        {
            _LI.Reset();
        }

    }

    /// <summary>
    /// Box width is (range + texture width) / 8, the same scale as EditableImg, so it exceeds the
    /// image by range / 8: texture width 800 and range 10 give 101.25 against 100.
    /// </summary>
    public void InputRangeXValue() {
        EditableRangeImg.rectTransform.sizeDelta = new Vector2((float.Parse(InputRangeX.text) + EditableImg.sprite.texture.width) * 0.125f, EditableRangeImg.rectTransform.sizeDelta.y);
    }

    public void InputRangeYValue()
    {
        EditableRangeImg.rectTransform.sizeDelta = new Vector2(EditableRangeImg.rectTransform.sizeDelta.x, (float.Parse(InputRangeY.text) + EditableImg.sprite.texture.height) * 0.125f);
    }

    /// <summary>
    /// Image loading is skipped while no material is targeted; the language labels are reset on
    /// every enable.
    /// </summary>
    void OnEnable()
    {
        if (EditorCore.TargetMaterial != null) {
            GetImage();
        }
        SetLanguage();

    }

    /// <summary>
    /// Presets set only range, time and repeat count; delay and the loop toggle keep their values,
    /// and the range box is refreshed to match.
    /// </summary>
    public void SetSmallShake()
    {
        InputRangeX.text = "10";
        InputRangeY.text = "10";
        InputTime.text = "1";
        InputTimes.text = "20";
        InputRangeXValue();
        InputRangeYValue();
    }

    public void SetMidShake()
    {
        InputRangeX.text = "25";
        InputRangeY.text = "25";
        InputTime.text = "1";
        InputTimes.text = "20";
        InputRangeXValue();
        InputRangeYValue();
    }

    public void SetBigShake()
    {
        InputRangeX.text = "60";
        InputRangeY.text = "60";
        InputTime.text = "1";
        InputTimes.text = "20";
        InputRangeXValue();
        InputRangeYValue();
    }

    /// <summary>
    /// Copies the values unscaled, unlike the position panel, which multiplies by Minify.
    /// </summary>
    public void SetPosToString(Vector2 scale, InputField InputFieldX, InputField InputFieldY)
    {
        InputFieldX.text = (scale.x  * 1.0f).ToString();
        InputFieldY.text = (scale.y  * 1.0f).ToString();
    }

    public void GetImage() {
        Texture2D curTexture = EditorCore.TargetMaterial.Mat.sprite.texture;
        Sprite T2S = Sprite.Create(curTexture, new Rect(0, 0, curTexture.width, curTexture.height), new Vector2(0.5f, 0.5f));
        EditableImg.sprite = T2S;
        EditableImg.rectTransform.sizeDelta = new Vector2(curTexture.width, curTexture.height) * 0.125f;
        EditableRangeImg.rectTransform.sizeDelta = new Vector2(curTexture.width, curTexture.height) * 0.125f;


        // Every SetPosition command is applied in turn, so the last wins; with none, the image
        // keeps its previous anchoredPosition.
        for (int i = 0; i < EditorCore.TargetMaterial.Commands.Count; ++i)
        {
            if (EditorCore.TargetMaterial.Commands[i].CommandType == "SetPosition")
            {
                CommandNode cn = EditorCore.TargetMaterial.Commands[i];
                EditableImg.rectTransform.anchoredPosition = cn.Params[0].ToVector2() * 0.125f;
                
            }
        }
        // The range box is centred on the same point as the image, so it grows evenly on both
        // sides.
        EditableRangeImg.rectTransform.anchoredPosition = EditableImg.rectTransform.anchoredPosition;


        if (FXEditor.Instance.isSameTexture)
        {
            InputRangeXValue();
            InputRangeYValue();
        }
        else
        {
            ApplyDefaultParameters();
        }
    }

    void ApplyDefaultParameters()
    {
        SetSmallShake();
    }

    /// <summary>
    /// Each check returns false with a message before any command is built, so a rejected call
    /// changes nothing.
    /// </summary>
    public bool WeaveCommand()
    {
        float test = 0.0f;
        int tmp = 0;

        if (!float.TryParse(InputRangeX.text, out test))
        {
            Debug.Log("Error : Can't Parse RangeX");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse RangeX", true, 2f);
            return false;
        }

        if (!float.TryParse(InputRangeY.text, out test))
        {
            Debug.Log("Error : Can't Parse RangeY");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse RangeY", true, 2f);
            return false;
        }


        // Empty fields get their default written back into the field, so the stored command and
        // the panel show the same value.
        if (string.IsNullOrEmpty(InputTimes.text))
        {
            InputTimes.text = "10";
        }

        if (!int.TryParse(InputTimes.text, out tmp))
        {
            Debug.Log("Error : Can't Parse Times");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse Times", true, 2f);
            return false;
        }

        if (string.IsNullOrEmpty(InputTime.text))
        {
            InputTime.text = "1";
        }
        if (!float.TryParse(InputTime.text, out test))
        {
            Debug.Log("Error : Can't Parse Time");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse Time", true, 2f);
            return false;
        }

        // test holds the parsed Time at this point, so a duration of zero is rejected while
        // negative values pass.
        if (test == 0)
        {
            Debug.Log("Error : Times Can't be 0");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Time Can't be 0", true, 2f);
            return false;
        }

        if (string.IsNullOrEmpty(InputDelay.text))
        {
            InputDelay.text = "0";
        }
        if (!float.TryParse(InputDelay.text, out test))
        {
            Debug.Log("Error : Can't Parse Delay");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse Delay", true, 2f);
            return false;
        }


        // An empty Params list marks adding; a node set by ReEdit has parameters, which switches
        // this to replacing.
        if (EdittingCommandNode.Params.Count == 0) {


            CommandNode CN = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "Shake", new string[] {
            "Vector2:Range:" + "(" + InputRangeX.text + "," + InputRangeY.text + ")", 
            "float:Time:" + InputTime.text,
            "int:Times:" + InputTimes.text,
            "float:Delay:" + InputDelay.text,
            "bool:Loop:" + ToggleLoop.isOn.ToString()

        });

            CN = GetCommandNodeWithOuterCommandType(CN);
            FXEditor.Instance.ShowQuickPreviewBtn(false);
            EditorCore.TargetMaterial.EditorMat.AddCommand(CN);
        }
        else
        {
            // The CommandID is kept so that the rebuilt node replaces the same entry through
            // ReNewCommand.
            int ID = EdittingCommandNode.CommandID;
            EdittingCommandNode = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "Shake", new string[] {
            "Vector2:Range:" + "(" + InputRangeX.text + "," + InputRangeY.text + ")", 
            "float:Time:" + InputTime.text,
            "int:Times:" + InputTimes.text,
            "float:Delay:" + InputDelay.text,
            "bool:Loop:" + ToggleLoop.isOn.ToString()

            });
            EdittingCommandNode = GetCommandNodeWithOuterCommandType(EdittingCommandNode);
            EdittingCommandNode.CommandID = ID;
            EdittingCommandNode.CreateParamStruct();
            EditorCore.TargetMaterial.EditorMat.ReNewCommand(EdittingCommandNode);
        }
        // Cleared after both branches, so the next call adds unless ReEdit is called again.
        EdittingCommandNode = new CommandNode();
        return true;
    }

    /// <summary>
    /// Both short codes and locale-style codes map to the matching LI label; any other language
    /// value falls back to ENG.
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


    /// <summary>
    /// Same language mapping, returning the label instead of setting it on a node.
    /// </summary>
    public string GetOuterCommandType()
    {
        string OuterCommandType = string.Empty;

        if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
        {
            OuterCommandType = LI.CHT;
        }
        else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
        {
            OuterCommandType = LI.CHS;
        }
        else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
        {
            OuterCommandType = LI.JPN;
        }
        else
        {
            OuterCommandType = LI.ENG;
        }


        return OuterCommandType;
    }

    /// <summary>
    /// GetImage runs first since it may load the small-shake preset; the command's values are
    /// written afterwards and override it. Time, Times and Delay are copied as raw text, and the
    /// loop flag is read only when a fifth parameter exists, otherwise the toggle keeps its state.
    /// </summary>
    public void ReEdit(CommandNode CN)
    {
        GetImage();
        EdittingCommandNode = CN;
        InputRangeX.text = EdittingCommandNode.Params[0].ToVector2().x.ToString();
        InputRangeY.text = EdittingCommandNode.Params[0].ToVector2().y.ToString();
        InputRangeXValue();
        InputRangeYValue();
        InputTime.text = EdittingCommandNode.Params[1].Value;
        InputTimes.text = EdittingCommandNode.Params[2].Value;
        InputDelay.text = EdittingCommandNode.Params[3].Value;
        if (EdittingCommandNode.Params.Count == 5) {
            ToggleLoop.isOn = (EdittingCommandNode.Params[4].ToBool());

        }
        FXEditor.Instance.ShowQuickPreviewBtn(true);
    }

    // Update is called once per frame
    void Update () {
	
	}
}
