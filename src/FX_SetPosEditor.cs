/*
 * Drives a panel that picks the target position for a SetPosition command. It keeps the
 * destination X and Y text fields and a draggable preview image in step, dividing field values by
 * Minify and PreviewScale to get preview coordinates. GetImage loads the target material's texture
 * into the drag image, and LoadAllBG rebuilds half-transparent layers for the earlier materials of
 * the same frame. WeaveCommand turns the two fields into a "Vector2:TargetPos:(x,y)" parameter. It
 * either adds a new command or replaces the one handed in by ReEdit under its CommandID. The zoom
 * buttons double or halve PreviewScale between 1 and 8 while keeping Minify * PreviewScale at 8.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;

public class FX_SetPosEditor : MonoBehaviour {

    public Image DragImg;
    public Image DummyScreen;
    /// <summary>
    /// Zoom factor applied as PreviewContent's localScale; PreviewScale_Add and PreviewScale_Minus
    /// keep it at 1, 2, 4 or 8.
    /// </summary>
    public int PreviewScale = 1;
    public Image PreviewContent;
    public InputField destinationX;
    public InputField destinationY;
    public Vector2 m_destination;
    /// <summary>
    /// Field units per preview unit before zoom; MinifyRate is its reciprocal and has to be
    /// recomputed whenever Minify changes, as SetMinifyRate and Start do.
    /// </summary>
    public float Minify = 8.0f;
    public float MinifyRate = 1.0f;
    public RectTransform PreviewRect;
    public List<Image> BGImgs = new List<Image>();
    public Image BGImgsPrefab;
    /// <summary>
    /// Assigned in Start to this component, so other scripts reach the instance that started last.
    /// </summary>
    public static FX_SetPosEditor SetPosEdit;
    public CommandNode EdittingCommandNode;
    public List<LanInfo> LanTxt = new List<LanInfo>();
    public LanInfo LI;

    /// <summary>
    /// Zoom is done by scaling PreviewContent as a whole, so the sizes and positions of DragImg and
    /// the layers are not recomputed here.
    /// </summary>
    public void SetMinifyRate(float newRate = 8.0f) {
        Minify = newRate;
        MinifyRate = 1.0f / Minify;
        PreviewContent.rectTransform.localScale = Vector3.one * PreviewScale;
    }

    void Start () {
        SetPosEdit = gameObject.GetComponent<FX_SetPosEditor>();
        destinationX.text = "0";
        destinationY.text = "0";
        MinifyRate = 1.0f / Minify;
    }

    void SetLanguage() {
         foreach (LanInfo _LI in LanTxt) {
            _LI.Reset();
        }
    }

    /// <summary>
    /// Multiplies by MinifyRate only, without dividing by PreviewScale: at Minify 8 a field value
    /// of 80 puts the image at 10.
    /// </summary>
    public void InputXToFloat()
    {
        DragImg.rectTransform.anchoredPosition = new Vector2(float.Parse(destinationX.text) * MinifyRate , DragImg.rectTransform.anchoredPosition.y);
    }

    public void InputYToFloat()
    {
        DragImg.rectTransform.anchoredPosition = new Vector2(DragImg.rectTransform.anchoredPosition.x, float.Parse(destinationY.text) * MinifyRate );
    }

    /// <summary>
    /// Also divides by PreviewScale, so the result is value / 8 whenever Minify * PreviewScale is
    /// 8: at zoom 2 (Minify 4), 80 * 0.25 / 2 = 10.
    /// </summary>
    public void InputXToFloat_Edit() {
        DragImg.rectTransform.anchoredPosition = new Vector2(float.Parse(destinationX.text) * MinifyRate / PreviewScale , DragImg.rectTransform.anchoredPosition.y);
    }

    public void InputYToFloat_Edit() {
        DragImg.rectTransform.anchoredPosition = new Vector2(DragImg.rectTransform.anchoredPosition.x, float.Parse(destinationY.text) * MinifyRate / PreviewScale);
    }



    /// <summary>
    /// The first press centres the image at -640 + width / 2 so its left edge sits at -640. If the
    /// field already holds exactly that value, the press moves the centre to -640 - width / 2,
    /// putting the right edge there. For width 200 that is -540, then -740. The field text must
    /// parse as a float, or float.Parse throws.
    /// </summary>
    public void SetToLeft()
    {
        float left_size = -640 + DragImg.sprite.texture.width * 0.5f;

        if (float.Parse(destinationX.text) != left_size)
        {
            destinationX.text = left_size.ToString();
        }
        else {
            destinationX.text = ( -640 + DragImg.sprite.texture.width * -0.5f).ToString();
        }


        InputXToFloat_Edit();
    }

    /// <summary>
    /// Mirror of SetToLeft on the +640 side: for width 200 the first press gives 540 and the second
    /// 740.
    /// </summary>
    public void SetToRight()
    {
        float right_size = 640 + DragImg.sprite.texture.width * -0.5f;

        if (float.Parse(destinationX.text) != right_size)
        {
            destinationX.text = right_size.ToString();
        }
        else {
            destinationX.text = (640 + DragImg.sprite.texture.width * 0.5f).ToString();
        }

        // This scales by PreviewScale like the _Edit handlers, as SetToLeft does through
        // InputXToFloat_Edit.
        DragImg.rectTransform.anchoredPosition = new Vector2(float.Parse(destinationX.text) * MinifyRate / PreviewScale, DragImg.rectTransform.anchoredPosition.y);
    }

    /// <summary>
    /// Same toggle on the Y axis against -360 using texture height: for height 100 the presses give
    /// -310, then -410.
    /// </summary>
    public void SetToDown()
    {
        float down_size = -360 + DragImg.sprite.texture.height * 0.5f;

        if (float.Parse(destinationY.text) != down_size)
        {
            destinationY.text = down_size.ToString();
        }
        else {
            destinationY.text = (-360 + DragImg.sprite.texture.height * -0.5f).ToString();
        }


        DragImg.rectTransform.anchoredPosition = new Vector2(DragImg.rectTransform.anchoredPosition.x, float.Parse(destinationY.text) * MinifyRate / PreviewScale);
    }

    /// <summary>
    /// For height 100 the first press gives 310 (top edge at 360), and a second press gives 410.
    /// </summary>
    public void SetToUp()
    {
        float up_size = 360 + DragImg.sprite.texture.height * -0.5f;

        if (float.Parse(destinationY.text) != up_size)
        {
            destinationY.text = up_size.ToString();
        }
        else {
            destinationY.text = (360 + DragImg.sprite.texture.height * 0.5f).ToString();
        }

        InputYToFloat();
        DragImg.rectTransform.anchoredPosition = new Vector2(DragImg.rectTransform.anchoredPosition.x, float.Parse(destinationY.text) * MinifyRate / PreviewScale);
    }

    /// <summary>
    /// Zero maps to zero at every scale, so the preview and the field are set directly without
    /// conversion.
    /// </summary>
    public void SetToVerticalMid() {
        DragImg.rectTransform.anchoredPosition = new Vector2(DragImg.rectTransform.anchoredPosition.x, 0.0f);
        destinationY.text = "0";
    }

    public void SetToHorizontalMid() {
        DragImg.rectTransform.anchoredPosition = new Vector2(0.0f, DragImg.rectTransform.anchoredPosition.y);
        destinationX.text = "0";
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
    /// Inverse of the _Edit mapping, multiplying by Minify * PreviewScale: at zoom 1 an anchored x
    /// of 12.5 becomes "100".
    /// </summary>
    public void SetPosToString(Vector2 pos, InputField InputFieldX, InputField InputFieldY) {
        InputFieldX.text = (pos.x * Minify * PreviewScale).ToString();
        InputFieldY.text = (pos.y * Minify * PreviewScale).ToString();
    }

    /// <summary>
    /// The current layer is sized at texture size divided by Minify times PreviewScale. The earlier
    /// layers, built by LoadAllBG, use the same scale.
    /// </summary>
    public void GetImage()
    {
        FXEditor.Instance.SetPreviewImg();
        Texture2D curTexture = EditorCore.TargetMaterial.Mat.sprite.texture;
        // The pivot at the centre makes anchoredPosition refer to the image centre, which is what
        // the SetTo* edge arithmetic assumes.
        Sprite T2S = Sprite.Create(curTexture, new Rect(0, 0, curTexture.width, curTexture.height), new Vector2(0.5f, 0.5f));
        DragImg.sprite = T2S;
        DragImg.rectTransform.sizeDelta = new Vector2(curTexture.width, curTexture.height) / (Minify * PreviewScale);
        LoadAllBG();
        // When the texture differs from the previous one, the fields go back to 0 and the image is
        // re-centred; otherwise the earlier field values stay.
        if (!FXEditor.Instance.isSameTexture)
        {
            ApplyDefaultParameters();
        }
    }

    /// <summary>
    /// Resets the destination to 0,0 and moves the drag image to match.
    /// </summary>
    void ApplyDefaultParameters()
    {
        destinationX.text = "0";
        destinationY.text = "0";
        InputXToFloat();
        InputYToFloat();
    }

    public void LoadAllBG() {

        // Old layers are destroyed first, otherwise each GetImage call would stack another copy of
        // every layer.
        for (int i = 0; i < BGImgs.Count; ++i) {
            Destroy(BGImgs[i].gameObject);
        }
        BGImgs.Clear();

        // Materials with an index below the current MatID in the same frame become layers, so the
        // frame's Mats list must hold at least MatID entries.
        EditorFrame EF = EditorCore.EC.Frames[EditorCore.TargetMaterial.EditorMat.FrameID];

        for (int i = 0; i < EditorCore.TargetMaterial.MatID; ++i) {

            Texture2D curTexture = EF.Mats[i].Mat.sprite.texture;
            Sprite T2S = Sprite.Create(curTexture, new Rect(0, 0, curTexture.width, curTexture.height), new Vector2(0.5f, 0.5f));
            Image BGImg = Instantiate(BGImgsPrefab);
            BGImg.transform.SetParent(PreviewContent.transform);
            BGImg.sprite = T2S;
            BGImg.color = CommonFunc.getColorWithAlphaChange(BGImg.color, 0.5f);
            BGImg.rectTransform.sizeDelta = new Vector2(curTexture.width, curTexture.height) * MinifyRate / PreviewScale;
            BGImg.rectTransform.anchoredPosition = Vector2.zero;

            // Every SetPosition command is applied in turn, so the last one wins; a material
            // without one stays at the centre.
            for (int j = 0; j < EF.Mats[i].Commands.Count; ++j) {
                if (EF.Mats[i].Commands[j].CommandType == "SetPosition") {
                    CommandNode cn = EF.Mats[i].Commands[j];
                    BGImg.rectTransform.anchoredPosition = cn.Params[0].ToVector2() * MinifyRate / PreviewScale;
                }
            }

            // Each new layer is inserted at sibling index 1, just after the first child, which
            // pushes the layers added before it later in the draw order.
            BGImg.transform.SetSiblingIndex(1);
            BGImgs.Add(BGImg);
        }
    }

    /// <summary>
    /// Returns false and shows a message, changing nothing, when either field does not parse as a
    /// float.
    /// </summary>
    public bool WeaveCommand(bool isPreview = false)
    {
        Debug.Log("In Weave command");

        float test = 0.0f;

        if (!float.TryParse(destinationX.text, out test))
        {
            Debug.Log("Error : Can't Parse destinationX");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse destinationX", true, 2f);
            return false;
        }

        if (!float.TryParse(destinationY.text, out test))
        {
            Debug.Log("Error : Can't Parse destinationY");
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : Can't Parse destinationY", true, 2f);
            return false;
        }

        // An empty Params list marks adding a new command; ReEdit stores a node that has
        // parameters, which switches this to editing.
        if (EdittingCommandNode.Params.Count == 0) {
            Debug.Log("Add FX");

            CommandNode CN = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "SetPosition", new string[] {
            "Vector2:TargetPos:" + "(" + destinationX.text + "," + destinationY.text + ")" });

            CN = GetCommandNodeWithOuterCommandType(CN);
            EditorCore.TargetMaterial.EditorMat.AddCommand(CN);

            Debug.Log("Added FX");

            FXEditor.Instance.ShowQuickPreviewBtn(false);
        }
        else
        {
            // The CommandID is kept so that the rebuilt node replaces the same entry through
            // ReNewCommand.
            int ID = EdittingCommandNode.CommandID;
            Debug.Log("Edit FX");

            EdittingCommandNode.Params[0].Value = "(" + destinationX.text + "," + destinationY.text + ")";


            Debug.Log("Edited FX");

            EdittingCommandNode = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "SetPosition", new string[] {
            "Vector2:TargetPos:" + "(" + destinationX.text + "," + destinationY.text + ")" });

            EdittingCommandNode = GetCommandNodeWithOuterCommandType(EdittingCommandNode);
            EdittingCommandNode.CommandID = ID;
            EdittingCommandNode.CreateParamStruct();
            EditorCore.TargetMaterial.EditorMat.ReNewCommand(EdittingCommandNode);
        }


        // Cleared after both branches, so the next call adds a new command unless ReEdit is called
        // again.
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
    /// Same language mapping as GetCommandNodeWithOuterCommandType, returning the label instead of
    /// setting it on a node.
    /// </summary>
    public string GetOuterCommandType() {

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
    /// GetImage runs first because it may reset the fields to 0; the command's values are written
    /// afterwards so they win. Params[0] must hold a Vector2.
    /// </summary>
    public void ReEdit(CommandNode CN)
    {
        GetImage();
        EdittingCommandNode = CN;
        destinationX.text = CN.Params[0].ToVector2().x.ToString();
        destinationY.text = CN.Params[0].ToVector2().y.ToString();
        InputXToFloat_Edit();
        InputYToFloat_Edit();
        FXEditor.Instance.ShowQuickPreviewBtn(true);
    }


    // Update is called once per frame
    void Update () {
	
	}


    /// <summary>
    /// 8 / PreviewScale is integer division, but PreviewScale is only 2, 4 or 8 here, so Minify is
    /// exactly 4, 2 or 1.
    /// </summary>
    public void PreviewScale_Add() {
        if (PreviewScale < 8)
        {
            PreviewScale = PreviewScale * 2;
            Minify = 8 / PreviewScale;
            SetMinifyRate(Minify);
        }

    }

    /// <summary>
    /// Halving stops at 1, giving Minify 8, 4 or 2 through the same integer division.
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
}
