/*
 * Edits a PlayAudio command for the target material. Volume, repeat count and delay are entered in
 * the fields (volume can also come from a slider), checked, and woven into a CommandNode. That
 * node is either added to the material's editor or replaces the node that ReEdit loaded.
 * WeaveCommand tells the two cases apart by whether EdittingCommandNode has any params, and clears
 * it to an empty node afterwards. The command's shown type text comes from LI, chosen by
 * EditorCore.Language.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class FX_PlayAudioEditor : MonoBehaviour
{
    public InputField InputVolume;
    public InputField InputTimes;
    public InputField InputDelay;
    public Image AudioIcon;
    public Slider SlideVolume;

	public static FX_PlayAudioEditor PlayAudioEdit;
    /// <summary>
    /// An empty Params list means the next WeaveCommand adds a new command; ReEdit fills it with an
    /// existing node so the next weave renews that node instead.
    /// </summary>
    public CommandNode EdittingCommandNode;

    public LanInfo LI;
    public List<LanInfo> LanTxt = new List<LanInfo>();

    void Awake()
    {
        PlayAudioEdit = gameObject.GetComponent<FX_PlayAudioEditor>();
    }

    void Start()
    {
        PlayAudioEdit = gameObject.GetComponent<FX_PlayAudioEditor>();
    }

    void SetLanguage()
    {
        foreach (var item in LanTxt)
        {
            item.Reset();
        }
    }

    /// <summary>
    /// float.Parse throws on text it cannot read, such as an empty field, so this path has no
    /// fallback, unlike WeaveCommand.
    /// </summary>
    public void InputVolumeoFloat()
    {
        SlideVolume.value = float.Parse(InputVolume.text);
    }

    public void SliderVolumeToFloat()
    {
        InputVolume.text = SlideVolume.value.ToString();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Checks volume, times and delay in that order and returns false at the first failure. Empty
    /// Times and Delay become "0" first, but an empty Volume fails. For example, volume "0.5",
    /// times "" and delay "1.5" give "float:value:0.5", "int:times:0" and "float:Delay:1.5".
    /// </summary>
    public bool WeaveCommand()
    {
		float res;
        int tInt;
        if (!float.TryParse(InputVolume.text, out res))
        {
            Debug.Log("Error : Can't Parse Volume");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse Volume", true, 2);
            return false;
        }

        if (string.IsNullOrEmpty(InputTimes.text))
        {
            InputTimes.text = "0";
        }

        if (!int.TryParse(InputTimes.text, out tInt))
        {
            Debug.Log("Error : Can't Parse Times");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse Times", true, 2);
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

        if (EdittingCommandNode.Params.Count == 0)
        {
			Debug.Log("Wrong");
			CommandNode CN = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "PlayAudio", new string[]{
				"float:value:" + InputVolume.text,
				"int:times:" + InputTimes.text,
				"float:Delay:" + InputDelay.text
			});

            // Only Audio-type materials receive the new node; otherwise it is dropped after a log,
            // and the method still returns true.
            if (EditorCore.TargetMaterial.EditorMat.MaterialType == MatType.Audio)
            {
                CN = GetCommandNodeWithOuterCommandType(CN);
                EditorCore.TargetMaterial.EditorMat.AddCommand(CN);
            }
            else
            {
                Debug.Log("Can't Add because matType mismatch");
            }
			
			FXEditor.Instance.ShowQuickPreviewBtn(false);
        }
        else
        {
            Debug.Log("Right");
            // The freshly woven node gets a new identity, so the old CommandID is copied onto it
            // before ReNewCommand receives it.
            int OldCommandID = EdittingCommandNode.CommandID;
            EdittingCommandNode = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "PlayAudio", new string[]{
                "float:value:" + InputVolume.text,
                "int:times:" + InputTimes.text,
                "float:Delay:" + InputDelay.text
            });
			
			EdittingCommandNode.CommandID = OldCommandID;
			EdittingCommandNode.CreateParamStruct();

            EdittingCommandNode = GetCommandNodeWithOuterCommandType(EdittingCommandNode);

			EditorCore.TargetMaterial.EditorMat.ReNewCommand(EdittingCommandNode);
        }

		// Resetting here makes the next call add a new command unless ReEdit runs again first.
		EdittingCommandNode = new CommandNode();


        return true;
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
    /// Wraps the whole texture of the target material's sprite in a centre-pivoted sprite and shows
    /// it at 70% size; a 200x100 texture is displayed at 140x70.
    /// </summary>
    public void GetImage()
    {
        Texture2D Result = EditorCore.TargetMaterial.Mat.sprite.texture;
        Sprite Icon = Sprite.Create(Result, new Rect(0, 0, Result.width, Result.height), new Vector2(.5f, .5f));
        AudioIcon.sprite = Icon;
        AudioIcon.rectTransform.sizeDelta = new Vector2(Result.width, Result.height) * 0.7f;
    }

    /// <summary>
    /// Each language matches either a short code or a locale code, for example "CHT" or "zh-tw";
    /// any other value falls back to LI.ENG.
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
    /// Reads params 0, 1 and 2 as volume, times and delay, the order WeaveCommand writes them, so
    /// the node needs at least three params.
    /// </summary>
    public void ReEdit(CommandNode CN)
    {
        EdittingCommandNode = CN;

        InputVolume.text = CN.Params[0].Value;
        InputTimes.text = CN.Params[1].Value;
        InputDelay.text = CN.Params[2].Value;

		FXEditor.Instance.ShowQuickPreviewBtn(true);
    }
}
