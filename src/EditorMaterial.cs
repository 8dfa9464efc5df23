using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The row of one material in an EditorFrame: its image, its effect commands as a list of
/// CommandNodeBtns, and the frames of its animation. The commands themselves are kept in the
/// frame's MatNCommand at FrameID/MatID; the buttons only show them.
/// </summary>
public class EditorMaterial : MonoBehaviour
{
    public int FrameID;
    public int MatID;
    public MatType MaterialType;
    public Image Img;
    public L2DData L2D_Data = new L2DData();
    public RectTransform ThisRect;

    public List<CommandNodeBtn> CommandNodeBtns = new List<CommandNodeBtn>();
    public CommandNodeBtn CommandNodeBtnPrefab;
    public RectTransform FXContent;
    public float FXBtnHeight = 30f;

    public bool HaveAnimation;
    public List<AnimationMaterial> AniMats = new List<AnimationMaterial>();
    public AnimationMaterial AniMatPrefab;
    public RectTransform AniMatContent;
    public InputField AniTime;
    public InputField AniTimes;
    public InputField AniDelay;

    MatNCommand Owner
    {
        get { return EditorCore.EC.Frames[FrameID].Mats[MatID]; }
    }

    /// <summary>
    /// IDs only have to differ within one material, so a new command takes the one after the
    /// highest in use.
    /// </summary>
    public void AddCommand(CommandNode CN)
    {
        CN.CommandID = 0;
        foreach (CommandNode Command in Owner.Commands)
        {
            if (Command.CommandID >= CN.CommandID)
            {
                CN.CommandID = Command.CommandID + 1;
            }
        }
        Owner.Commands.Add(CN);

        CommandNodeBtn Btn = Instantiate(CommandNodeBtnPrefab);
        Btn.gameObject.SetActive(true);
        Btn.transform.SetParent(FXContent);
        Btn.MaterialBelongs = this;
        SetCommandBtn(Btn, CN);
        CommandNodeBtns.Add(Btn);
        ArrangeFXContent();
    }

    /// <summary>
    /// Puts an edited command in place of the one with the same CommandID.
    /// </summary>
    public void ReNewCommand(CommandNode CN)
    {
        for (int i = 0; i < Owner.Commands.Count; i++)
        {
            if (Owner.Commands[i].CommandID == CN.CommandID)
            {
                Owner.Commands[i] = CN;
            }
        }
        for (int i = 0; i < CommandNodeBtns.Count; i++)
        {
            if (CommandNodeBtns[i].commandNode.CommandID == CN.CommandID)
            {
                SetCommandBtn(CommandNodeBtns[i], CN);
            }
        }
        ArrangeFXContent();
    }

    public void DeleteFX(CommandNodeBtn Btn)
    {
        Owner.RemoveCommand(Btn.commandNode.CommandID);
        CommandNodeBtns.Remove(Btn);
        Destroy(Btn.gameObject);
        ArrangeFXContent();
    }

    void SetCommandBtn(CommandNodeBtn Btn, CommandNode CN)
    {
        Btn.commandNode = CN;
        // A command without a Delay param starts at once.
        float.TryParse(CN.GetDelayParam().Value, out Btn.curDelay);
        Btn.InputDelay.text = Btn.curDelay.ToString();
        Text Label = Btn.btn.GetComponentInChildren<Text>();
        if (Label != null)
        {
            Label.text = CN.CommandType_Outer;
        }
    }

    /// <summary>
    /// Lists the buttons top down in the order their commands start; commands with the same delay
    /// keep the order they were added in.
    /// </summary>
    public void ArrangeFXContent()
    {
        CommandNodeBtns = CommandNodeBtns.OrderBy(x => x.curDelay).ToList();
        for (int i = 0; i < CommandNodeBtns.Count; i++)
        {
            if (CommandNodeBtns[i].btn.image != null)
            {
                CommandNodeBtns[i].btn.image.rectTransform.anchoredPosition = new Vector2(10f, -FXBtnHeight * i);
            }
        }
        FXContent.sizeDelta = new Vector2(FXContent.sizeDelta.x, FXBtnHeight * CommandNodeBtns.Count);
    }

    /// <summary>
    /// Opens the effect editor on this material. Audio has no picture to preview.
    /// </summary>
    public void CallFXEditor()
    {
        EditorCore.TargetMaterial = Owner;
        EditorCore.EC.FXeditor.EdittingMatType = MaterialType;
        EditorCore.EC.FXeditor.gameObject.SetActive(true);
        if (MaterialType != MatType.Audio)
        {
            EditorCore.EC.FXeditor.SetPreviewImg();
        }
    }

    /// <summary>
    /// Puts the picture into the animation slot EditorCore.TargetAniMatID, or into a new slot at the
    /// end when none is chosen.
    /// </summary>
    public void CreatAniMat(PreviewData PD)
    {
        AnimationMaterial AM;
        if (EditorCore.TargetAniMatID >= 0 && EditorCore.TargetAniMatID < AniMats.Count)
        {
            AM = AniMats[EditorCore.TargetAniMatID];
        }
        else
        {
            AM = Instantiate(AniMatPrefab);
            AM.gameObject.SetActive(true);
            AM.transform.SetParent(AniMatContent);
            AniMats.Add(AM);
        }
        AM.Img.sprite = PD.m_sprite;
        AM.FilePath = PD.FilePath;
        AM.MatBelong = MatID;
        HaveAnimation = true;
        EditorCore.TargetAniMatID = -1;
    }

    /// <summary>
    /// Swaps the picture (or model) of this material and keeps its commands.
    /// </summary>
    public void GetReplaceMaterial(PreviewData PD)
    {
        Img.sprite = PD.m_sprite;
        L2D_Data = PD.L2D_Data;
        Owner.FilePath = PD.FilePath;
        Owner.Mat = Img;
        EditorCore.EC.PF.TargetReplaceMat = null;
        EditorCore.FrameCanvas.SetActive(true);
    }
}
