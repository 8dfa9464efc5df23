/*
 * Runs an effect-editing panel that shows one sub-editor canvas at a time and sends confirm,
 * cancel and quick-preview actions to that sub-editor. FXEditor keeps the current mode as the
 * string EditMode, which the SetOptions_* methods set while showing the matching entry of
 * CanvasList and hiding the rest. Cancle, SetFX and QuickPreview branch on that string and call
 * the matching sub-editor through its static self reference. FX_FadeEditor is one such sub-editor:
 * it keeps alpha in step between its text field, its scrollbar and a preview image, checks its
 * fields, and builds a FadeTo command that is either added as new or replaces the one loaded by
 * ReEdit. EditorCore.TargetMaterial must be set before SetPreviewImg, GetImage or WeaveCommand
 * run, because each of them reads it without a null check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Color = UnityEngine.Color;
using Button = UnityEngine.UI.Button;

public class FXEditor : MonoBehaviour
{
    /// <summary>
    /// Gates the SetOptions_* methods: Audio materials can only reach PlayAudio, and only
    /// L2D_Character materials can reach L2D_ApplyData, though L2D characters still pass the other
    /// non-audio checks.
    /// </summary>
    public MatType EdittingMatType;
    public Image EdittingMatImg;
    public RectTransform SelectedImg;
    public List<CanvasObj> CanvasList;

    /// <summary>
    /// Key compared as a string by Cancle, SetFX and QuickPreview, where "SetPos" and "SetPosition"
    /// both go to the set-position editor. It changes only when a SetOptions_* call finds a canvas
    /// whose Name matches.
    /// </summary>
    public string EditMode = "SetPos";
    public string WeavedCommand = "Command";


    public List<LanInfo> LanTxt = new List<LanInfo>();
    public List<LanInfo> SelectionText = new List<LanInfo>();
    public Texture2D AudioIcon;
    /// <summary>
    /// Set in Start and read by the sub-editors, for example FX_FadeEditor.GetImage and
    /// WeaveCommand, so those need this object to have started first.
    /// </summary>
    public static FXEditor Instance;
    public static string LastTargetMaterialInstanceID;
    /// <summary>
    /// Backing field for isSameTexture; while it is true, FX_FadeEditor.GetImage keeps the values
    /// already in its fields instead of loading defaults.
    /// </summary>
    public bool isSameTexture2 = true;

    public bool isSameTexture
    {
        get { return isSameTexture2; }
        set
        {
            UnityEngine.Debug.Log("SSS");
            isSameTexture2 = value;
        }
    }

    void Start()
    {
        // GetComponent returns an FXEditor on this same GameObject, and that component becomes the
        // shared instance.
        Instance = GetComponent<FXEditor>();

    }

    /// <summary>
    /// Shown while an existing command is being re-edited; ShowQuickPreviewBtn switches the
    /// interactable state of every button in Btns against it.
    /// </summary>
    public Button QuickPreviewBtn;
    public List<Button> Btns = new List<Button>();
    public PictureFinder PicFinder;

    /// <summary>
    /// Showing the button disables every button in Btns, and hiding it enables them again.
    /// FX_FadeEditor.ReEdit shows it, and SetFX, Cancle, or a fade weave that adds a new command
    /// hide it, which lifts the lock.
    /// </summary>
    public void ShowQuickPreviewBtn(bool show)
    {
        QuickPreviewBtn.gameObject.SetActive(show);
        if (show)
        {
            foreach (var item in Btns)
            {
                item.interactable = false;
            }
        }
        else
        {
            foreach (var item in Btns)
            {
                item.interactable = true;
            }
        }
    }

    void OnEnable()
    {
        SetLanguage();
    }

    void SetLanguage()
    {
        foreach (var item in LanTxt)
        {
            item.Reset();
        }

        foreach (var item in SelectionText)
        {
            item.Reset();
        }
    }

    /// <summary>
    /// Fits the target material's texture into a 120-unit box while keeping its aspect ratio. A
    /// 400x200 texture gives ratio 0.5 and size 120x60; a 200x400 texture gives 60x120; a square
    /// texture gives 120x120. Each call creates a new sprite that covers the whole texture with a
    /// centred pivot.
    /// </summary>
    public void SetPreviewImg()
    {
        Texture2D t = EditorCore.TargetMaterial.Mat.sprite.texture;
        float ratio = 1.0f;
        if (t.width > t.height)
        {
            ratio = (float)t.height / t.width;
            EdittingMatImg.rectTransform.sizeDelta = new Vector2(120.0f, 120.0f * (ratio / 1.0f));
        }
        else if (t.height > t.width)
        {
            ratio = (float)t.width / t.height;
            EdittingMatImg.rectTransform.sizeDelta = new Vector2(120.0f * (ratio / 1.0f), 120.0f);
        }
        else if (t.height == t.width)
        {
            ratio = (float)t.width / t.height;
            EdittingMatImg.rectTransform.sizeDelta = new Vector2(120.0f, 120.0f);
        }
        Sprite newSprite = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), new Vector2(0.5f, 0.5f));
        EdittingMatImg.sprite = newSprite;
    }

    /// <summary>
    /// Tweens the selection marker to (0, newPos) over 0.25, so x is always reset to 0. Each mode
    /// passes its own fixed y value.
    /// </summary>
    public void SelectedImgPosition(float newPos)
    {
        DG.Tweening.DOTween.To
        (() => SelectedImg.anchoredPosition, y => SelectedImg.anchoredPosition = y, new Vector2(0.0f, newPos), 0.25f);
    }
    /// <summary>
    /// The loop has no break, so when several entries share a name the last one wins; it returns
    /// null when none match.
    /// </summary>
    public GameObject GetCanvas(string editorName)
    {
        GameObject obj = null;
        foreach (var item in CanvasList)
        {
            if (item.Name == editorName)
            {
                obj = item.rectTrans.gameObject;
            }
        }
        return obj;
    }

    /// <summary>
    /// Shows the canvas named for this mode and hides every other entry in CanvasList. If no entry
    /// has that name, all canvases are hidden and EditMode keeps its old value.
    /// </summary>
    public void SetOptions_SetPos()
    {
        if (EdittingMatType == MatType.Audio) return;

        foreach (var item in CanvasList)
        {
            if (item.Name == "SetPos")
            {
                EditMode = "SetPos";
                SelectedImgPosition(-10.0f);
                item.rectTrans.gameObject.SetActive(true);
                // Called after SetActive(true), so the component's own enable callbacks have
                // already run before it refreshes its image.
                item.rectTrans.gameObject.GetComponent<FX_SetPosEditor>().GetImage();
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Like SetPos, but it also resizes the preview thumbnail, which needs TargetMaterial to be
    /// set.
    /// </summary>
    public void SetOptions_Move()
    {
        if (EdittingMatType == MatType.Audio) return;

        foreach (var item in CanvasList)
        {

            if (item.Name == "MoveTo")
            {
                EditMode = "MoveTo";
                SelectedImgPosition(-50.0f); item.rectTrans.gameObject.SetActive(true);
                item.rectTrans.gameObject.GetComponent<FX_MoveEditor>().GetImage();
                SetPreviewImg();
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Like Move, but it calls no method on the canvas's own component.
    /// </summary>
    public void SetOptions_Scale()
    {
        if (EdittingMatType == MatType.Audio) return;

        foreach (var item in CanvasList)
        {

            if (item.Name == "ScaleTo")
            {
                EditMode = "ScaleTo";
                SelectedImgPosition(-170.0f);
                item.rectTrans.gameObject.SetActive(true);
                SetPreviewImg();
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }
    public void SetOptions_Rotation()
    {
        if (EdittingMatType == MatType.Audio) return;

        foreach (var item in CanvasList)
        {
            if (item.Name == "RotateTo")
            {
                EditMode = "RotateTo";
                SelectedImgPosition(-130.0f); item.rectTrans.gameObject.SetActive(true);
                SetPreviewImg();
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }
    public void SetOptions_Fade()
    {
        if (EdittingMatType == MatType.Audio) return;

        foreach (var item in CanvasList)
        {
            if (item.Name == "FadeTo")
            {
                EditMode = "FadeTo";
                SelectedImgPosition(-90.0f);
                item.rectTrans.gameObject.SetActive(true);
                SetPreviewImg();
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Does not move the selection marker or refresh the thumbnail, so both stay as the previous
    /// mode left them.
    /// </summary>
    public void SetOptions_Scroll()
    {
        if (EdittingMatType == MatType.Audio) return;

        foreach (var item in CanvasList)
        {
            if (item.Name == "Scroll")
            {
                EditMode = "Scroll";
                item.rectTrans.gameObject.SetActive(true);
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }

    public void SetOptions_Shake()
    {
        if (EdittingMatType == MatType.Audio) return;

        foreach (var item in CanvasList)
        {
            if (item.Name == "Shake")
            {
                EditMode = "Shake";
                SetPreviewImg();
                SelectedImgPosition(-210.0f);
                item.rectTrans.gameObject.SetActive(true);
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Like Scroll, it leaves the marker and the thumbnail unchanged.
    /// </summary>
    public void SetOptions_Animation()
    {
        if (EdittingMatType == MatType.Audio) return;

        foreach (var item in CanvasList)
        {
            if (item.Name == "Animation")
            {
                EditMode = "Animation";
                item.rectTrans.gameObject.SetActive(true);
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }

    public void SetOptions_Rain()
    {
        if (EdittingMatType == MatType.Audio) return;

        foreach (var item in CanvasList)
        {
            if (item.Name == "Rain")
            {
                EditMode = "Rain";
                SelectedImgPosition(-290.0f);
                SetPreviewImg();
                item.rectTrans.gameObject.SetActive(true);
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }
    public void SetOptions_Splash()
    {
        if (EdittingMatType == MatType.Audio) return;

        foreach (var item in CanvasList)
        {
            if (item.Name == "Splash")
            {
                EditMode = "Splash";
                SelectedImgPosition(-250.0f);
                SetPreviewImg();
                item.rectTrans.gameObject.SetActive(true);
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Uses the opposite guard to the other modes, so it runs only for Audio materials. It still
    /// calls SetPreviewImg, so the audio material's sprite must have a texture.
    /// </summary>
    public void SetOptions_PlayAudio()
    {
        if (EdittingMatType != MatType.Audio) return;

        foreach (var item in CanvasList)
        {
            if (item.Name == "PlayAudio")
            {
                EditMode = "PlayAudio";
                SelectedImgPosition(-330.0f);
                SetPreviewImg();
                item.rectTrans.gameObject.SetActive(true);
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs only for L2D_Character materials and uses the same marker y as Splash. InitL2D is
    /// called after the canvas is activated.
    /// </summary>
    public void SetOptions_L2D_ApplyMotion()
    {
        if (EdittingMatType != MatType.L2D_Character) return;
        foreach (var item in CanvasList)
        {

            if (item.Name == "L2D_ApplyData")
            {
                EditMode = "L2D_ApplyData";
                SelectedImgPosition(-250.0f);
                SetPreviewImg();
                item.rectTrans.gameObject.SetActive(true);
                item.rectTrans.gameObject.GetComponent<FX_L2D_ApplyData>().InitL2D();
            }
            else
            {
                item.rectTrans.gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Clears TargetMaterial first, then gives the active sub-editor an empty CommandNode. This is
    /// the same reset that FX_FadeEditor.WeaveCommand does after a weave succeeds, so the fade
    /// editor's next weave adds a command instead of replacing one. Last, it hides the panel and
    /// turns the Btns back on.
    /// </summary>
    public void Cancle()
    {
        EditorCore.TargetMaterial = null;
        if (EditMode == "SetPos" || EditMode == "SetPosition")
        {
            FX_SetPosEditor.SetPosEdit.EdittingCommandNode = new CommandNode();
        }
        else if (EditMode == "MoveTo")
        {
            FX_MoveEditor.MoveEdit.EdittingCommandNode = new CommandNode();
        }
        else if (EditMode == "ScaleTo")
        {
            FX_ScaleEditor.ScaleEdit.EdittingCommandNode = new CommandNode();
        }
        else if (EditMode == "FadeTo")
        {
            FX_FadeEditor.FadeEdit.EdittingCommandNode = new CommandNode();
        }
        else if (EditMode == "RotateTo")
        {
            FX_RotateEditor.RotateEdit.EdittingCommandNode = new CommandNode();
        }
        else if (EditMode == "Shake")
        {
            FX_ShakeEditor.ShakeEdit.EdittingCommandNode = new CommandNode();
        }
        else if (EditMode == "Splash")
        {
            FX_SplashEditor.SplashEdit.EdittingCommandNode = new CommandNode();
        }
        else if (EditMode == "Rain")
        {
            FX_RainEditor.RainEdit.EdittingCommandNode = new CommandNode();
        }
        else if (EditMode == "PlayAudio")
        {
            FX_PlayAudioEditor.PlayAudioEdit.EdittingCommandNode = new CommandNode();
        }
        else if (EditMode == "L2D_ApplyData")
        {
            FX_L2D_ApplyData.L2D_ApplyData.EdittingCommandNode = new CommandNode();
        }

        gameObject.SetActive(false);
        ShowQuickPreviewBtn(false);
    }

    /// <summary>
    /// The panel closes only when the sub-editor's weave returns true. After a parse error it stays
    /// open with the fields as they were, while the quick-preview button is hidden and Btns are
    /// turned back on in every case.
    /// </summary>
    public void SetFX()
    {
        Debug.Log("SetFX");
        if (EditMode == "SetPos" || EditMode == "SetPosition")
        {
            if (FX_SetPosEditor.SetPosEdit.WeaveCommand(false))
            {
                gameObject.SetActive(false);
            }
        }
        else if (EditMode == "MoveTo")
        {
            if (FX_MoveEditor.MoveEdit.WeaveCommand())
            {
                gameObject.SetActive(false);
            }
        }
        else if (EditMode == "ScaleTo")
        {
            if (FX_ScaleEditor.ScaleEdit.WeaveCommand())
            {
                gameObject.SetActive(false);
            }
        }
        else if (EditMode == "FadeTo")
        {
            if (FX_FadeEditor.FadeEdit.WeaveCommand())
            {
                gameObject.SetActive(false);
            }
        }
        else if (EditMode == "RotateTo")
        {
            if (FX_RotateEditor.RotateEdit.WeaveCommand())
            {
                gameObject.SetActive(false);
            }
        }
        else if (EditMode == "Shake")
        {
            if (FX_ShakeEditor.ShakeEdit.WeaveCommand())
            {
                gameObject.SetActive(false);
            }
        }
        else if (EditMode == "Splash")
        {
            if (FX_SplashEditor.SplashEdit.WeaveCommand())
            {
                gameObject.SetActive(false);
            }
        }
        else if (EditMode == "Rain")
        {
            if (FX_RainEditor.RainEdit.WeaveCommand())
            {
                gameObject.SetActive(false);
            }
        }
        else if (EditMode == "PlayAudio")
        {
            if (FX_PlayAudioEditor.PlayAudioEdit.WeaveCommand())
            {
                gameObject.SetActive(false);
            }
        }
        else if (EditMode == "L2D_ApplyData")
        {
            if (FX_L2D_ApplyData.L2D_ApplyData.WeaveCommand())
            {
                gameObject.SetActive(false);
            }
        }

        ShowQuickPreviewBtn(false);
    }
    /// <summary>
    /// Finds the frame that holds the target material by its FrameID index into
    /// EditorCore.EC.Frames, previews it, then calls OpenFXEditor(false) on the current command
    /// button.
    /// </summary>
    private void quickPreviewAction()
    {
        EditorCore.EC.Frames[EditorCore.TargetMaterial.EditorMat.FrameID].PreviewThisFrame();
        EditorCore.EC.EdittingCmdBtn.OpenFXEditor(false);
    }
    /// <summary>
    /// Uses the same branching as SetFX, but a successful weave starts a preview instead of closing
    /// the panel. It does not hide the quick-preview button itself; only sub-editor code that does
    /// so, such as the fade editor's add branch, hides it.
    /// </summary>
    public void QuickPreview()
    {
        Debug.Log("SetFX");
        if (EditMode == "SetPos" || EditMode == "SetPosition")
        {
            if (FX_SetPosEditor.SetPosEdit.WeaveCommand(false))
            {
                quickPreviewAction();
            }
        }
        else if (EditMode == "MoveTo")
        {
            if (FX_MoveEditor.MoveEdit.WeaveCommand())
            {
                quickPreviewAction();
            }
        }
        else if (EditMode == "ScaleTo")
        {
            if (FX_ScaleEditor.ScaleEdit.WeaveCommand())
            {
                quickPreviewAction();
            }
        }
        else if (EditMode == "FadeTo")
        {
            if (FX_FadeEditor.FadeEdit.WeaveCommand())
            {
                quickPreviewAction();
            }
        }
        else if (EditMode == "RotateTo")
        {
            if (FX_RotateEditor.RotateEdit.WeaveCommand())
            {
                quickPreviewAction();
            }
        }
        else if (EditMode == "Shake")
        {
            if (FX_ShakeEditor.ShakeEdit.WeaveCommand())
            {
                quickPreviewAction();
            }
        }
        else if (EditMode == "Splash")
        {
            if (FX_SplashEditor.SplashEdit.WeaveCommand())
            {
                quickPreviewAction();
            }
        }
        else if (EditMode == "Rain")
        {
            if (FX_RainEditor.RainEdit.WeaveCommand())
            {
                quickPreviewAction();
            }
        }
        else if (EditMode == "PlayAudio")
        {
            if (FX_PlayAudioEditor.PlayAudioEdit.WeaveCommand())
            {
                quickPreviewAction();
            }
        }
        else if (EditMode == "L2D_ApplyData")
        {
            if (FX_L2D_ApplyData.L2D_ApplyData.WeaveCommand())
            {
                quickPreviewAction();
            }
        }
    }

    void Update()
    {
    }
}
/// <summary>
/// Edits one FadeTo command: the alpha, the duration, the delay, and how it loops, shown on a
/// thumbnail placed at one eighth scale.
/// </summary>
public class FX_FadeEditor : MonoBehaviour
{
    public Image DragImg;
    public InputField InputAlpha;
    public InputField InputTime;
    public InputField InputDelay;

    public Scrollbar ScrollAlpha;
    public Scrollbar ScrollTime;
    public Vector2 m_Scale;
    /// <summary>
    /// Assigned in Awake, so FXEditor can reach it once this object has been activated at least
    /// once, even before Start.
    /// </summary>
    public static FX_FadeEditor FadeEdit;
    /// <summary>
    /// A node with no Params means the next weave adds a new command; ReEdit sets it to an existing
    /// node, which makes the weave replace that command.
    /// </summary>
    public CommandNode EdittingCommandNode;

    /// <summary>
    /// Holds the localised display names that GetCommandNodeWithOuterCommandType and
    /// GetOuterCommandType choose between.
    /// </summary>
    public LanInfo LI;
    public List<LanInfo> LanTxt = new List<LanInfo>();

    /// <summary>
    /// The two loop toggles exclude each other only when one is turned on. If both are off,
    /// GetLoopTypeString still returns Yoyo.
    /// </summary>
    public InputField InputLoopTimes;
    public Toggle LoopTypeRestart;
    public Toggle LoopTypeYoyo;

    void Awake()
    {
        FadeEdit = gameObject.GetComponent<FX_FadeEditor>();
    }

    void Start()
    {
        InputAlpha.text = "1";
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
    /// Sets the thumbnail's alpha from the text. The scrollbar follows only when the value is a
    /// multiple of 0.5: "0.5" or "1" moves it, but "0.3" does not. float.Parse throws on empty or
    /// non-numeric text, so this handler needs numeric input.
    /// </summary>
    public void InputAlphaToFloat()
    {
        DragImg.color = CommonFunc.getColorWithAlphaChange(DragImg.color, float.Parse(InputAlpha.text));
        if (float.Parse(InputAlpha.text) % 0.5f == 0.0f)
        {
            ScrollAlpha.value = float.Parse(InputAlpha.text);
        }
    }

    /// <summary>
    /// The scrollbar value, from 0 to 1, is copied into both the thumbnail alpha and the text
    /// field.
    /// </summary>
    public void ScrollAlphaToFloat()
    {
        DragImg.color = CommonFunc.getColorWithAlphaChange(DragImg.color, ScrollAlpha.value);
        InputAlpha.text = ScrollAlpha.value.ToString();
    }

    /// <summary>
    /// Maps the scrollbar's 0 to 1 range onto 0 to 3; for example, 0.5 writes "1.5".
    /// </summary>
    public void ScrollTimeToFloat()
    {
        InputTime.text = (ScrollTime.value * 3).ToString();
    }

    public void InPutTimeToFloat()
    {
        if (float.Parse(InputTime.text) % 0.5f == 0.0f)
        {

        }
    }

    /// <summary>
    /// Turning Restart on clears Yoyo. Turning Restart off leaves Yoyo as it is, so both toggles
    /// can end up off.
    /// </summary>
    public void LoopTypeRestartSwitch()
    {
        if (LoopTypeRestart.isOn)
        {
            if (LoopTypeYoyo.isOn)
            {
                LoopTypeYoyo.isOn = false;
            }
        }
    }
    public void LoopTypeYoyoSwitch()
    {
        if (LoopTypeYoyo.isOn)
        {
            if (LoopTypeRestart.isOn)
            {
                LoopTypeRestart.isOn = false;
            }
        }
    }

    /// <summary>
    /// Loads the image only when a target material exists, because GetImage reads it without
    /// checking.
    /// </summary>
    void OnEnable()
    {
        if (EditorCore.TargetMaterial != null)
        {
            GetImage();
        }

        SetLanguage();
    }

    /// <summary>
    /// Writes the x and y components into the two fields; multiplying by 1 leaves the values
    /// unchanged.
    /// </summary>
    public void SetPosToString(Vector2 scale, InputField InputFieldX, InputField InputFieldY)
    {
        InputFieldX.text = (scale.x * 1).ToString();
        InputFieldY.text = (scale.y * 1).ToString();
    }

    /// <summary>
    /// Zeroes the alpha, time and delay fields and applies alpha 0 to the thumbnail.
    /// </summary>
    public void SetHideOnStart()
    {
        InputAlpha.text = "0";
        InputTime.text = "0";
        InputDelay.text = "0";
        InputAlphaToFloat();
        InPutTimeToFloat();
    }

    /// <summary>
    /// Walks the material's commands in list order. A SetPosition command places the thumbnail at
    /// its first parameter, and so does a MoveTo whose delay is at or below the current InputDelay
    /// value. Later matches overwrite earlier ones, and positions are scaled by 0.125, so (800,
    /// 400) becomes (100, 50). InputDelay is parsed for each MoveTo, so it must hold a number.
    /// </summary>
    public void RefreshDelay()
    {
        for (int i = 0; i < EditorCore.TargetMaterial.Commands.Count; i++)
        {

            if (EditorCore.TargetMaterial.Commands[i].CommandType == "SetPosition")
            {
                CommandNode CN = EditorCore.TargetMaterial.Commands[i];
                DragImg.rectTransform.anchoredPosition = CN.Params[0].ToVector2() * 0.125f;
            }
            if (EditorCore.TargetMaterial.Commands[i].CommandType == "MoveTo")
            {
                if (EditorCore.TargetMaterial.Commands[i].GetDelayParam().ToFloat() <= float.Parse(InputDelay.text))
                {
                    CommandNode CN = EditorCore.TargetMaterial.Commands[i];
                    DragImg.rectTransform.anchoredPosition = CN.Params[0].ToVector2() * 0.125f;
                }
            }
        }
    }

    /// <summary>
    /// The thumbnail is one eighth the texture size, so 1024x512 becomes 128x64. After RefreshDelay
    /// the position is reset to zero and only SetPosition commands are applied again. The final
    /// position is therefore the last SetPosition target, or zero when there is none.
    /// </summary>
    public void GetImage()
    {
        Texture2D t = EditorCore.TargetMaterial.Mat.sprite.texture;
        Sprite newSprite = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), new Vector2(0.5f, 0.5f));
        DragImg.sprite = newSprite;
        DragImg.rectTransform.sizeDelta = new Vector2(t.width, t.height) * 0.125f;
        RefreshDelay();

        DragImg.rectTransform.anchoredPosition = Vector2.zero;

        for (int i = 0; i < EditorCore.TargetMaterial.Commands.Count; i++)
        {
            if (EditorCore.TargetMaterial.Commands[i].CommandType == "SetPosition")
            {
                CommandNode CN = EditorCore.TargetMaterial.Commands[i];
                DragImg.rectTransform.anchoredPosition = CN.Params[0].ToVector2() * 0.125f;
                DragImg.rectTransform.sizeDelta = new Vector2(t.width, t.height) * 0.125f;
            }
        }

        // A true value keeps whatever is already in the fields; false loads the defaults below.
        if (FXEditor.Instance.isSameTexture)
        {

        }
        else
        {
            ApplyDefaultParameters();
        }
    }

    /// <summary>
    /// Sets alpha 1, time 1, delay 0 and loop count 0, and turns Restart off, which makes
    /// GetLoopTypeString return Yoyo.
    /// </summary>
    void ApplyDefaultParameters()
    {
        InputAlpha.text = "1";
        InputTime.text = "1";
        InputDelay.text = "0";
        InputAlphaToFloat();

        InputLoopTimes.text = "0";
        LoopTypeRestart.isOn = false;
    }

    /// <summary>
    /// Returns the DOTween enum name, which is what the woven LoopType parameter stores as text.
    /// </summary>
    string GetLoopTypeString()
    {
        if (LoopTypeRestart.isOn)
        {
            return DG.Tweening.LoopType.Restart.ToString();
        }
        return DG.Tweening.LoopType.Yoyo.ToString();
    }
    /// <summary>
    /// The ease is always Linear; this editor has no control for choosing it.
    /// </summary>
    string GetEaseTypeString()
    {
        return DG.Tweening.Ease.Linear.ToString();
    }

    /// <summary>
    /// Checks the alpha, time, delay and loop-count fields in that order. An empty field is written
    /// back as "0" before it is parsed. The first value that fails to parse shows a message with a
    /// 2f duration and returns false, leaving EdittingCommandNode as it was. The parsed numbers are
    /// thrown away; the raw text goes into the command, so alpha "0.5" becomes "float:value:0.5".
    /// </summary>
    public bool WeaveCommand()
    {
        float floatResult = 0.0f;

        if (String.IsNullOrEmpty(InputAlpha.text))
        {
            InputAlpha.text = "0";
        }
        if (!float.TryParse(InputAlpha.text, out floatResult))
        {
            Debug.Log("Error : Can't Parse Alpha");
            MessageSystem.Instance.ShowMessage("Error : Can't Parse Alpha", true, 2f);
            return false;
        }

        if (String.IsNullOrEmpty(InputTime.text))
        {
            InputTime.text = "0";
        }
        if (!float.TryParse(InputTime.text, out floatResult))
        {
            Debug.Log("Error : Can't Parse Time");
            MessageSystem.Instance.ShowMessage("Error : Can't Parse Time", true, 2f);
            return false;
        }

        if (String.IsNullOrEmpty(InputDelay.text))
        {
            InputDelay.text = "0";
        }
        if (!float.TryParse(InputDelay.text, out floatResult))
        {
            Debug.Log("Error : Can't Parse Delay");
            MessageSystem.Instance.ShowMessage("Error : Can't Parse Delay", true, 2f);
            return false;
        }
        int chkInt = 0;
        if (String.IsNullOrEmpty(InputLoopTimes.text))
        {
            InputLoopTimes.text = "0";
        }
        if (!int.TryParse(InputLoopTimes.text, out chkInt))
        {
            Debug.Log("Error : Can't Parse LoopTimes");
            MessageSystem.Instance.ShowMessage("Error : Can't Parse LoopTimes", true, 2f);
            return false;
        }

        // An empty node means this is a new command; otherwise the node that ReEdit loaded is
        // rebuilt and replaced.
        if (EdittingCommandNode.Params.Count == 0)
        {
            // The parameter order matters: ReEdit reads value, Time, Delay, LoopTimes and LoopType
            // back by position, from 0 to 4.
            CommandNode CN = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "FadeTo",
                                "float:value:" + InputAlpha.text,
                                "float:Time:" + InputTime.text,
                                "float:Delay:" + InputDelay.text,
                                "int:LoopTimes:" + InputLoopTimes.text,
                                "LoopType:LoopType:" + GetLoopTypeString(),
                                "EaseType:ET:" + GetEaseTypeString()

                                );

            CN = GetCommandNodeWithOuterCommandType(CN);

            EditorCore.TargetMaterial.EditorMat.AddCommand(CN);

            // Only the add branch hides the quick-preview button here; after a replace, it is
            // hidden later by FXEditor.SetFX.
            FXEditor.Instance.ShowQuickPreviewBtn(false);
        }
        else
        {
            // The weaver builds a new node, so the old CommandID is copied onto it so that
            // ReNewCommand can replace the existing command.
            int temp = EdittingCommandNode.CommandID;
            EdittingCommandNode = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "FadeTo",
                       "float:value:" + InputAlpha.text,
                                "float:Time:" + InputTime.text,
                                "float:Delay:" + InputDelay.text,
                                "int:LoopTimes:" + InputLoopTimes.text,
                                "LoopType:LoopType:" + GetLoopTypeString(),
                                "EaseType:ET:" + GetEaseTypeString()
                          );
            EdittingCommandNode.CommandID = temp;
            EdittingCommandNode.CreateParamStruct();

            EdittingCommandNode = GetCommandNodeWithOuterCommandType(EdittingCommandNode);

            EditorCore.TargetMaterial.EditorMat.ReNewCommand(EdittingCommandNode);
        }

        // Resets to an empty node after success, so the next weave adds a command unless ReEdit
        // runs again.
        EdittingCommandNode = new CommandNode();
        return true;
    }

    /// <summary>
    /// "CHT" or "zh-tw" picks LI.CHT, "CHS" or "zh-cn" picks LI.CHS, and "JPN" or "ja-jp" picks
    /// LI.JPN. Any other value, null included, falls back to LI.ENG. It changes the node it is
    /// given and returns that same node.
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
    /// Uses the same language mapping as GetCommandNodeWithOuterCommandType, but returns the string
    /// instead of setting it on a node.
    /// </summary>
    public string GetOuterCommandType()
    {
        string result = string.Empty;
        if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
        {
            result = LI.CHT;
        }
        else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
        {
            result = LI.CHS;
        }
        else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
        {
            result = LI.JPN;
        }
        else
        {
            result = LI.ENG;
        }
        return result;
    }

    /// <summary>
    /// Loads the alpha, time and delay from the node's Params by position. The loop fields are
    /// loaded only when the node has exactly six params, the count WeaveCommand produces; any other
    /// count leaves them as they are. Only the Restart toggle is set from the loop type, and Yoyo
    /// is not touched. Showing the quick-preview button disables FXEditor's Btns until the edit
    /// ends.
    /// </summary>
    public void ReEdit(CommandNode CN)
    {
        EdittingCommandNode = CN;
        InputAlpha.text = EdittingCommandNode.Params[0].Value;
        InputTime.text = EdittingCommandNode.Params[1].Value;
        InputDelay.text = EdittingCommandNode.Params[2].Value;
        InputAlphaToFloat();

        if (CN.Params.Count == 6)
        {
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
    void Update()
    {
    }

}
