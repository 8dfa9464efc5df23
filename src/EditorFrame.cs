using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Xml;
using System.IO;
using System.Security;


public class EditorFrame : MonoBehaviour
{

	public int mFrameID;
    public int FrameID
    {
        get
        {
            return mFrameID;
        }
        set
        {
            mFrameID = value;

            Text_TopID.text = (value + 1).ToString();
            Text_BotID.text = (value + 1).ToString();
        }
    }
    public Text Text_TopID;
    public Text Text_BotID;

    public List<MatNCommand> Mats;

    [HideInInspector]
    public bool hasLoadPicture;

    [HideInInspector]
    public Texture2D LoadedPicture;

    [HideInInspector]
    public Sprite LoadedPictureSprite;

    [HideInInspector]
    public Image LoadedPictureImage;

    /// <summary>
    /// 自己的rect
    /// </summary>
    public RectTransform RectTrans;

    /// <summary>
	/// 產生素材的Prefab
	/// </summary>
	public Image MaterialPrefab;

    /// <summary>
    /// 用來當作素材父節點的的rect
    /// </summary>
    public RectTransform MidRect;

    public Button AddFrameButton;

    public Button btn;

    float m_hieght = 250f;
    public bool dragOnSurfaces = true;

    public float height
    {
        get
        {
            return m_hieght;
        }
        set
        {
            m_hieght = value;
            RectTrans.sizeDelta = new Vector2(0f, value);
        }
    }

    public List<LanInfo> LanTxt = new List<LanInfo>();

    public Toggle InWhite;
    public Toggle InBlack;
    public Toggle OutWhite;
    public Toggle OutBlack;

    public Toggle FadeIn;
    public Image FadeInColor;
    public Toggle FadeOut;
    public Image FadeOutColor;

    public Toggle SetCameraColor;
    public Image CameraColor;

    public Toggle AutoNextToggle;
    public InputField AutoNextExtraDelay;

    public bool CanBeArranged = false;
    public void OnFadeInBlackChange()
    {
        if (InBlack.isOn == true)
        {
            InWhite.isOn = false;
        }
    }
    public void OnFadeInWhiteChange()
    {
        if (InWhite.isOn == true)
        {
            InBlack.isOn = false;
        }
    }
    public void OnFadeOutBlackChange()
    {
        if (OutBlack.isOn == true)
        {
            OutWhite.isOn = false;
        }
    }
    public void OnFadeOutWhiteChange()
    {
        if (OutWhite.isOn == true)
        {
            OutBlack.isOn = false;
        }
    }

    public Button Btn_AddL2D;

    // Use this for initialization
    void Start()
    {
        ApplyLanguage();
        if(ProjectManager.PM.UserClass=="S")
        {
            //開啟Live2D功能按鈕
            Btn_AddL2D.gameObject.SetActive(true);
        }
    }

    void OnEnable()
    {
        ApplyLanguage();
    }
    void ApplyLanguage()
    {
#if UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL
        foreach (LanInfo lan in LanTxt)
        {
            lan.Reset();
        }
#endif
    }


    /// <summary>
	/// PreviewData 送下來用來建立素材的資料
	/// </summary>
	public void CreateNewMaterial(PreviewData previewData)
    {
        //如果音檔是Null -> 表示現在要生的是畫面or Live2D 素材
        if (previewData.Sound == null)
        {
            //生一個新的素材
            Image image = GameObject.Instantiate(MaterialPrefab);
            SetHeight(RectTrans.sizeDelta.y + EditorCore.MatHeight);

            image.transform.SetParent(MidRect.transform);
            image.rectTransform.anchoredPosition = new Vector2(0, Mats.Count * -EditorCore.MatHeight);
            image.rectTransform.sizeDelta = new Vector2(-20, 200);

            if (EditorCore.DebugMode == true)
            {
                Debug.Log(previewData.m_sprite.texture.width + ":" + previewData.m_sprite.texture.height);
            }
            MatNCommand matNCommand = new MatNCommand(image, Mats.Count);
            matNCommand.EditorMat = image.GetComponent<EditorMaterial>();
            matNCommand.EditorMat.Img.sprite = previewData.m_sprite;
            matNCommand.EditorMat.Img.rectTransform.sizeDelta = new Vector2(100, 100);
            float AspectRatio = 1;
            if (previewData.m_sprite.texture.width > previewData.m_sprite.texture.height)
            {
                AspectRatio = ((float)previewData.m_sprite.texture.height / (float)previewData.m_sprite.texture.width);
                matNCommand.EditorMat.Img.rectTransform.sizeDelta = new Vector2(100, 100 * AspectRatio);
            }
            else if (previewData.m_sprite.texture.height > previewData.m_sprite.texture.width)
            {
                AspectRatio = ((float)previewData.m_sprite.texture.width / (float)previewData.m_sprite.texture.height);
                matNCommand.EditorMat.Img.rectTransform.sizeDelta = new Vector2(100 * AspectRatio, 100);
            }
            matNCommand.Mat = matNCommand.EditorMat.Img;
            matNCommand.EditorMat.FrameID = FrameID;
            matNCommand.EditorMat.MatID = Mats.Count;
            matNCommand.FilePath = previewData.FilePath;

            Debug.Log(previewData.L2D_Data.isAvailable());

            if (previewData.L2D_Data.isAvailable())
            {
                matNCommand.EditorMat.L2D_Data = previewData.L2D_Data;

                matNCommand.MaterialType = MatType.L2D_Character;
                

                matNCommand.EditorMat.MaterialType = MatType.L2D_Character;

            }

            Mats.Add(matNCommand);
        }
        else
        {
            //生一個新的素材-音檔
            Image image = GameObject.Instantiate(MaterialPrefab);
            SetHeight(RectTrans.sizeDelta.y + EditorCore.MatHeight);

            image.transform.SetParent(MidRect.transform);
            image.rectTransform.anchoredPosition = new Vector2(0, Mats.Count * -EditorCore.MatHeight);
            image.rectTransform.sizeDelta = new Vector2(-20, 200);

            if (EditorCore.DebugMode == true)
            {
                Debug.Log(previewData.m_sprite.texture.width + ":" + previewData.m_sprite.texture.height);
            }
            MatNCommand matNCommand = new MatNCommand(image, Mats.Count);
            matNCommand.MaterialType = MatType.Audio;
            matNCommand.EditorMat = image.GetComponent<EditorMaterial>();
            matNCommand.EditorMat.Img.sprite = previewData.m_sprite;
            matNCommand.EditorMat.Img.rectTransform.sizeDelta = new Vector2(120, 94);
            matNCommand.Mat = matNCommand.EditorMat.Img;
            matNCommand.EditorMat.MaterialType = MatType.Audio;
            matNCommand.EditorMat.FrameID = this.FrameID;
            matNCommand.EditorMat.MatID = this.Mats.Count;
            matNCommand.FilePath = previewData.FilePath;
            if (EditorCore.DebugMode == true)
            {
                Debug.Log("Create Audio");
            }
            this.Mats.Add(matNCommand);
        }




    }



    public void SetHeight(float newHeight)
    {
        float changeValue = RectTrans.sizeDelta.y;
        RectTrans.sizeDelta = new Vector2(0, newHeight);
        EditorCore.EC.ScrollRect.sizeDelta = new Vector2(0, EditorCore.EC.ScrollRect.sizeDelta.y + (newHeight - changeValue));
    }

    /// <summary>
    /// 呼叫該框格用來生成素材的Function
    /// </summary>
    public void CallPictureFinder()
    {
        EditorCore.TargetFrame = FrameID;
        EditorCore.EC.PF.TargetMatType = MatType.Image;
        EditorCore.EC.OpenPictureFinder();
    }
    /// <summary>
    /// 呼叫該框格用來生成音素材
    /// </summary>
    public void CallAudioFinder()
    {
        EditorCore.TargetFrame = FrameID;
        EditorCore.EC.PF.TargetMatType = MatType.Audio;
        EditorCore.EC.OpenPictureFinder();
    }
    /// <summary>
	/// 呼叫Finder進行選角，選完角色驗證合法後回來框格生素材
	/// </summary>
	public void CallL2DCharaFinder()
    {
        EditorCore.TargetFrame = FrameID;
        EditorCore.EC.PF.TargetMatType = MatType.L2D_Character;
        EditorCore.EC.OpenPictureFinder();
    }

    public void RemoveMaterial(int matID)
    {
        GameObject Des = Mats[matID].EditorMat.gameObject;
        Mats.RemoveAt(matID);

        Mats.Sort((s1, s2) => s1.MatID.CompareTo(s2.MatID));
        for (int i = 0; i < Mats.Count; i++)
        {
            Mats[i].MatID = i;
            Mats[i].EditorMat.MatID = i;
            Mats[i].ResetAllCommandTarget();

        }
        SetHeight(RectTrans.sizeDelta.y - EditorCore.MatHeight);
        GameObject.Destroy(Des);

    }

    public void MoveFrameUp()
    {
        EditorCore.EC.MoveFrameUp(FrameID);
    }
    public void MoveFrameDown()
    {
        EditorCore.EC.MoveFrameDown(FrameID);
    }
    public void MoveMaterialUp(int matID)
    {
        MatNCommand mat1 = Mats[matID];
        if (matID - 1 < 0)
        {
            return;
        }
        MatNCommand mat2 = Mats[matID - 1];
        Mats[matID] = mat2;
        Mats[matID - 1] = mat1;
        Mats[matID].MatID = matID;
        Mats[matID].EditorMat.MatID = matID;
        Mats[matID - 1].MatID = matID - 1;
        Mats[matID - 1].EditorMat.MatID = matID - 1;


        Mats[matID].ResetAllCommandTarget();
        Mats[matID - 1].ResetAllCommandTarget();

        Mats.Sort((s1, s2) => s1.MatID.CompareTo(s2.MatID));

        Mats[0].Mat.rectTransform.anchoredPosition = new Vector2(10, 0);
    }
    public void MoveMaterialDown(int matID)
    {
        MatNCommand mat1 = Mats[matID];
        if (matID + 1 >= Mats.Count)
        {
            return;
        }
        MatNCommand mat2 = Mats[matID + 1];
        Mats[matID] = mat2;
        Mats[matID + 1] = mat1;
        Mats[matID].MatID = matID;
        Mats[matID].EditorMat.MatID = matID;
        Mats[matID + 1].MatID = matID + 1;
        Mats[matID + 1].EditorMat.MatID = matID + 1;


        Mats[matID].ResetAllCommandTarget();
        Mats[matID + 1].ResetAllCommandTarget();

        Mats.Sort((s1, s2) => s1.MatID.CompareTo(s2.MatID));

        Mats[0].Mat.rectTransform.anchoredPosition = new Vector2(10, 0);
    }
    //複製目標素材，將指令複製
    public void DuplicateMaterial(int matID)
    {
        Image image = GameObject.Instantiate(MaterialPrefab);
        EditorMaterial tempEM = image.GetComponent<EditorMaterial>();
        SetHeight(RectTrans.sizeDelta.y + EditorCore.MatHeight);

        image.transform.parent = MidRect.transform;
        image.rectTransform.sizeDelta = new Vector2(-20, 200);

        tempEM.Img.sprite = Mats[matID].Mat.sprite;
        tempEM.L2D_Data = Mats[matID].EditorMat.L2D_Data;
        Debug.Log("2");

        MatNCommand matNCommand = new MatNCommand(image, Mats.Count);
        matNCommand.Mat = tempEM.Img;
        matNCommand.EditorMat = tempEM;
        matNCommand.EditorMat.FrameID = FrameID;
        matNCommand.EditorMat.MatID = Mats.Count;
        matNCommand.FilePath = Mats[matID].FilePath;

        Mats.Add(matNCommand);

        float AspectRatio = 1;
        if (tempEM.Img.sprite.texture.width > tempEM.Img.sprite.texture.height)
        {
            AspectRatio = ((float)tempEM.Img.sprite.texture.height / (float)tempEM.Img.sprite.texture.width);
            matNCommand.EditorMat.Img.rectTransform.sizeDelta = new Vector2(100, 100 * AspectRatio);
        }
        else if (tempEM.Img.sprite.texture.height > tempEM.Img.sprite.texture.width)
        {
            AspectRatio = ((float)tempEM.Img.sprite.texture.width / (float)tempEM.Img.sprite.texture.height);
            matNCommand.EditorMat.Img.rectTransform.sizeDelta = new Vector2(100 * AspectRatio, 100);
        }

        Debug.Log(Mats[matID].EditorMat.CommandNodeBtns.Count);
        for (int i = 0; i < Mats[matID].EditorMat.CommandNodeBtns.Count; i++)
        {
            Debug.Log(Mats[matID].EditorMat.CommandNodeBtns[i].commandNode.OuterXml);
            CommandNode oldNode = Mats[matID].EditorMat.CommandNodeBtns[i].commandNode;
            string[] Params = new string[oldNode.Params.Count];
            for (int j = 0; j < oldNode.Params.Count; j++)
            {
                Params[j] = oldNode.Params[j].ParamString;
            }
            CommandNode newNode = CommandWeaver.WeaveCommandToXML(oldNode.TargetObjectID, oldNode.CommandType, Params);
            oldNode = Mats[matID].EditorMat.CommandNodeBtns[i].commandNode;
            Debug.Log("1");
            EditorCore.TargetMaterial = Mats[Mats.Count - 1];
            Mats[Mats.Count - 1].EditorMat.AddCommand(newNode);
            Mats[Mats.Count - 1].EditorMat.CommandNodeBtns[Mats[Mats.Count - 1].EditorMat.CommandNodeBtns.Count - 1].commandNode.SetTargetMatID(EditorCore.TargetMaterial.MatID);
            Debug.Log("2");

        }

        for (int i = 0; i < Mats[matID].EditorMat.CommandNodeBtns.Count; i++)
        {
            Mats[matID].EditorMat.CommandNodeBtns[i].commandNode.SetTargetMatID(matID);
        }
    }

    /// <summary>
	/// 重新建立自己會用到的素材的FrameID
	/// </summary>
	public void SetMatsNewFrameID(int newID)
    {
        foreach (MatNCommand x in Mats)
        {
            x.EditorMat.FrameID = newID;
        }
    }

    public string CreateFrameCommand(bool SaveProject = false)
    {
        XmlDocument XMLProcess = new XmlDocument();
        string XMLString = "<Frame><FrameIndex>" + FrameID + "</FrameIndex>";

        if (FadeIn.isOn == true)
        {
            XMLString += "<Command><TargetObjID>" + -1 + "</TargetObjID><CommandType>FadeTopPlaneOnIn</CommandType>" + "<Param><Class>Color</Class><Name>color</Name><Val>" + FadeInColor.color.ToString().Replace("RGBA", string.Empty) + "</Val></Param><Param><Class>float</Class><Name>Time</Name><Val>" + 1.0f + "</Val></Param></Command>";
        }
        if (FadeOut.isOn == true)
        {
            XMLString += "<Command><TargetObjID>" + -1 + "</TargetObjID><CommandType>FadeTopPlaneOnOut</CommandType>" + "<Param><Class>Color</Class><Name>color</Name><Val>" + FadeOutColor.color.ToString().Replace("RGBA", string.Empty) + "</Val></Param><Param><Class>float</Class><Name>Time</Name><Val>" + 1.0f + "</Val></Param></Command>";
        }
        if (SetCameraColor.isOn == true)
        {
            XMLString += "<CameraCommand><TargetCameraIndex>" + 0 + "</TargetCameraIndex><CommandType>ToColor</CommandType>" + "<Param><Class>Color</Class><Name>color</Name><Val>" + CameraColor.color.ToString().Replace("RGBA", string.Empty) + "</Val></Param><Param><Class>float</Class><Name>Time</Name><Val>" + 0 + "</Val></Param><Param><Class>float</Class><Name>Delay</Name><Val>" + 0 + "</Val></Param></CameraCommand>";
        }
        XMLString += "<Command><TargetObjID>" + -1 + "</TargetObjID><CommandType>AutoNext</CommandType>" + "<Param><Class>bool</Class><Name>havAutoNext</Name><Val>" + AutoNextToggle.isOn.ToString() + "</Val></Param><Param><Class>float</Class><Name>ExtraDelayTime</Name><Val>" + SecurityElement.Escape(AutoNextExtraDelay.text) + "</Val></Param></Command>";

        //BGM
        XMLString += EditorCore.EC.BGM_Editor.GetCommand(FrameID);
        for (int i = 0; i < EditorCore.EC.BGM_Editor._data.Count; i++)
        {
            Debug.Log(EditorCore.EC.BGM_Editor._data[i].FI.FullName);
            CopyFileToTempFolder(EditorCore.EC.BGM_Editor._data[i].Path, i + "_" + i + "_BGM_" + i);
            CopyFileToTempFolder(PictureFinder.oggToMp3(EditorCore.EC.BGM_Editor._data[i].Path), i + "_" + i + "_BGM_" + i);
        }


        int AdditionalCommand = 0;
        int AdditionalFrameAniMat = 0;
        string Ani_CommandString = string.Empty;
        for (int i = 0; i < Mats.Count; i++)
        {
            AdditionalCommand = 0;
            Debug.Log(Mats[i].FilePath);
            //素材的路徑
            string tempString = "<MaterialPath>" + SecurityElement.Escape(Mats[i].FilePath) + "</MaterialPath>";
            FileInfo fileInfo = new FileInfo(Mats[i].FilePath.Remove(0, 7));
            Debug.Log(fileInfo.FullName);
            Debug.Log(tempString);
            Debug.Log(Mats[i].FilePath);
            //素材的檔名
            tempString += "<FileName>" + FrameID + "_" + i + fileInfo.Extension + "</FileName>";

            //如果素材是轉置項目or反轉應用的話，請記錄該項目的來源
            if (string.IsNullOrEmpty(Mats[i].UsePreserveMatID) == false || string.IsNullOrEmpty(Mats[i].PreservedID) == false)
            {
                tempString += "<PreservedMatData>" + FrameID + "_" + i + fileInfo.Extension + ":" + Mats[i].UsePreserveMatID + ":" + Mats[i].PreservedID + "</PreservedMatData>";
            }

            string NewPath = Mats[i].FilePath;
            if (tempString.Contains("file://") == true)
            {
                NewPath = Mats[i].FilePath.Remove(0, 7);
                Debug.Log(NewPath);
            }
            CopyFileToTempFolder(NewPath, FrameID + "_" + i);
            // A sound goes with the .mp3 beside its .ogg: the uploader and the reader take the .mp3.
            if (Mats[i].MaterialType == MatType.Audio)
            {
                CopyFileToTempFolder(PictureFinder.oggToMp3(NewPath), FrameID + "_" + i);
            }

            try
            {
                Debug.Log(fileInfo.Length);

            }
            catch (FileNotFoundException e)
            {
                Debug.Log(e.ToString());

                //在temp的ext不應該是json，而是應該隱藏成byte
                fileInfo = new FileInfo(fileInfo.FullName + ".bytes");
            }

            string SavedExt = fileInfo.Extension;

            if (SavedExt == ".bytes")
            {
                SavedExt = ".moc";
            }

            if (SaveProject == true)
            {
                //素材的路徑
                tempString = "<MaterialPath>" + Application.dataPath + "/ACProject/" + EditorCore.Instance().CurAID + "/" + EditorCore.Instance().CurStoryName + "/" + EditorCore.Instance().CurProjectName + "/" + FrameID + "_" + i + SavedExt + "</MaterialPath>";

                //素材的檔名
                tempString += "<FileName>" + FrameID + "_" + i + fileInfo.Extension + "</FileName>";

                //如果素材是轉置項目or反轉應用的話，請記錄該項目的來源
                if (string.IsNullOrEmpty(Mats[i].UsePreserveMatID) == false || string.IsNullOrEmpty(Mats[i].PreservedID) == false)
                {
                    tempString += "<PreservedMatData>" + FrameID + "_" + i + fileInfo.Extension + ":" + Mats[i].UsePreserveMatID + ":" + Mats[i].PreservedID + "</PreservedMatData>";
                }

                tempString += "<bytes>" + fileInfo.Length + "</bytes>";

                Mats[i].FilePath = "file://" + Application.dataPath + "/ACProject/" + EditorCore.Instance().CurAID + "/" + EditorCore.Instance().CurStoryName + "/" + EditorCore.Instance().CurProjectName + "/" + FrameID + "_" + i + SavedExt;
            }

            //如果存的是L2D素材，除了存素材本體以外也要把L2D本體的相關檔案存下來
            if (Mats[i].EditorMat.L2D_Data.isAvailable() == true)
            {
                //Texture
                for (int j = 0; j < Mats[i].EditorMat.L2D_Data.PictureFilePath.Count; j++)
                {
                    tempString += "<L2D_Tex><L2D_TexID>" + j + "</L2D_TexID><Path>" +
                        Mats[i].EditorMat.L2D_Data.PictureFilePath[j].FileInfo.FullName +
                        "</Path><FileName>" +
                        FrameID + "_" + i + "_Texture_" + j + Mats[i].EditorMat.L2D_Data.PictureFilePath[j].FileInfo.Extension +
                        "</FileName><MatBelong>" + i + "</MatBelong></L2D_Tex>";

                    //新增：複製Texture
                    NewPath = Mats[i].EditorMat.L2D_Data.PictureFilePath[j].FileInfo.FullName;
                    Debug.Log("Mats[i].EditorMat.L2D_Data : " + NewPath);
                    if (NewPath.Contains("file://"))
                    {
                        NewPath = NewPath.Remove(0, 7);
                        Debug.Log(NewPath);
                    }
                    CopyFileToTempFolder(NewPath, FrameID + "_" + i + "_Texture_" + j);

                }
                //Model
                for (int j = 0; j < Mats[i].EditorMat.L2D_Data.ModelFilePath.Count; j++)
                {
                    tempString += "<L2D_Model><L2D_ModelID>" + j + "</L2D_ModelID><Path>" +
                        Mats[i].EditorMat.L2D_Data.ModelFilePath[j].FileInfo.FullName +
                        "</Path><FileName>" +
                        FrameID + "_" + i + "_Model_" + j + Mats[i].EditorMat.L2D_Data.ModelFilePath[j].FileInfo.Extension +
                        "</FileName><MatBelong>" + i + "</MatBelong></L2D_Model>";

                    //新增：複製Model
                    NewPath = Mats[i].EditorMat.L2D_Data.ModelFilePath[j].FileInfo.FullName;
                    if (NewPath.Contains("file://"))
                    {
                        NewPath = NewPath.Remove(0, 7);
                        Debug.Log(NewPath);
                    }
                    CopyFileToTempFolder(NewPath, FrameID + "_" + i + "_Model_" + j);

                }
                //Pose
                for (int j = 0; j < Mats[i].EditorMat.L2D_Data.PoseFilePath.Count; j++)
                {
                    tempString += "<L2D_Pose><L2D_PoseID>" + j + "</L2D_PoseID><Path>" +
                        Mats[i].EditorMat.L2D_Data.PoseFilePath[j].FileInfo.FullName +
                        "</Path><FileName>" +
                        FrameID + "_" + i + "_Pose_" + j + Mats[i].EditorMat.L2D_Data.PoseFilePath[j].FileInfo.Extension +
                        "</FileName><MatBelong>" + i + "</MatBelong></L2D_Pose>";

                    //新增：複製Pose
                    NewPath = Mats[i].EditorMat.L2D_Data.PoseFilePath[j].FileInfo.FullName;
                    if (NewPath.Contains("file://"))
                    {
                        NewPath = NewPath.Remove(0, 7);
                        Debug.Log(NewPath);
                    }
                    CopyFileToTempFolder(NewPath, FrameID + "_" + i + "_Pose_" + j);

                }
                //Motion
                for (int j = 0; j < Mats[i].EditorMat.L2D_Data.MotionFilePath.Count; j++)
                {
                    tempString += "<L2D_Motion><L2D_MotionID>" + j + "</L2D_MotionID><Path>" +
                        Mats[i].EditorMat.L2D_Data.MotionFilePath[j].FileInfo.FullName +
                        "</Path><FileName>" +
                        FrameID + "_" + i + "_Motion_" + j + ".mtn</FileName><MatBelong>" + i + "</MatBelong></L2D_Motion>";

                    Debug.Log("Save ::: <L2D_Motion><L2D_MotionID>" + j + "</L2D_MotionID><Path>" +
                        Mats[i].EditorMat.L2D_Data.MotionFilePath[j].FileInfo.FullName +
                        "</Path><FileName>" +
                        FrameID + "_" + i + "_Motion_" + j + ".mtn</FileName><MatBelong>" + i + "</MatBelong></L2D_Motion>");
                    //新增：複製Motion
                    NewPath = Mats[i].EditorMat.L2D_Data.MotionFilePath[j].FileInfo.FullName;
                    if (NewPath.Contains("file://"))
                    {
                        NewPath = NewPath.Remove(0, 7);
                        Debug.Log(NewPath);
                    }
                    CopyFileToTempFolder(NewPath, FrameID + "_" + i + "_Motion_" + j);

                }
                //Expression
                for (int j = 0; j < Mats[i].EditorMat.L2D_Data.ExpressionFilePath.Count; j++)
                {
                    tempString += "<L2D_Expression><L2D_ExpressionID>" + j + "</L2D_ExpressionID><Path>" +
                        Mats[i].EditorMat.L2D_Data.ExpressionFilePath[j].FileInfo.FullName +
                        "</Path><FileName>" +
                        FrameID + "_" + i + "_Expression_" + j + Mats[i].EditorMat.L2D_Data.ExpressionFilePath[j].FileInfo.Extension +
                        "</FileName><MatBelong>" + i + "</MatBelong></L2D_Expression>";


                    //新增：複製Expression
                    NewPath = Mats[i].EditorMat.L2D_Data.ExpressionFilePath[j].FileInfo.FullName;
                    if (NewPath.Contains("file://"))
                    {
                        NewPath = NewPath.Remove(0, 7);
                        Debug.Log(NewPath);
                    }
                    CopyFileToTempFolder(NewPath, FrameID + "_" + i + "_Expression_" + j);

                }
                //Physics
                for (int j = 0; j < Mats[i].EditorMat.L2D_Data.PhysicsFilePath.Count; j++)
                {
                    tempString += "<L2D_Physics><L2D_PhysicsID>" + j + "</L2D_PhysicsID><Path>" +
                        Mats[i].EditorMat.L2D_Data.PhysicsFilePath[j].FileInfo.FullName +
                        "</Path><FileName>" +
                        FrameID + "_" + i + "_Physics_" + j + Mats[i].EditorMat.L2D_Data.PhysicsFilePath[j].FileInfo.Extension +
                        "</FileName><MatBelong>" + i + "</MatBelong></L2D_Physics>";

                    //新增：複製Physics
                    NewPath = Mats[i].EditorMat.L2D_Data.PhysicsFilePath[j].FileInfo.FullName;
                    if (NewPath.Contains("file://"))
                    {
                        NewPath = NewPath.Remove(0, 7);
                        Debug.Log(NewPath);
                    }
                    CopyFileToTempFolder(NewPath, FrameID + "_" + i + "_Physics_" + j);
                }
            }
            
            
            //如果素材有GIF動畫的話，請記錄該項目的來源
            if (Mats[i].EditorMat.HaveAnimation == true)
            {
                List<AnimationMaterial> Holder = Mats[i].EditorMat.AniMats;
                int TargetCount = 0;
                for (int ii = 0; ii < Holder.Count; ii++)
                {
                    if (Holder[ii].Img.sprite != null)
                    {
                        TargetCount++;
                    }
                }

                //增加gif素材
                for (int x = 0; x < TargetCount; x++)
                {
                    FileInfo Wfile = new FileInfo(Holder[x].FilePath);
                    tempString += "<AniMat><AniMatID>" + x + "</AniMatID><Path>" +
                        Holder[x].FilePath +
                        "</Path><FileName>" +
                        FrameID + "_" + i + "_" + x + Wfile.Extension +
                        "</FileName><MatBelong>" + i +
                        "</MatBelong></AniMat>";

                    //增加設定gif素材的指令
                    tempString += "<Command><TargetObjID>" + i + "</TargetObjID><CommandType>SetAnimation</CommandType>" +
                         "<Param><Class>int</Class><Name>MatID</Name><Val>" + (Mats.Count + AdditionalFrameAniMat) + "</Val></Param></Command>";
                    //額外素材增加1
                    AdditionalFrameAniMat++;
                    //額外指令增加1
                    AdditionalCommand++;

                    //素材的路徑
                    NewPath = Holder[x].FilePath;
                    if (tempString.Contains("file://") == true)
                    {
                        NewPath = Holder[x].FilePath.Remove(0, 7);
                        Debug.Log(NewPath);
                    }
                    CopyFileToTempFolder(NewPath, FrameID + "_" + i + "_" + x);
                }

                //增加gif動畫指令（增加1個賴類指令）
                Ani_CommandString = CommandWeaver.WeaveCommandToXML(i, "Animate", "float:Time:" + Mats[i].EditorMat.AniTime.text, "int:Cycle:" + Mats[i].EditorMat.AniTimes.text, "float:Delay:" + Mats[i].EditorMat.AniDelay.text, "EaseType:ET:Linear").OuterXml;
                XMLString += Ani_CommandString;
                //額外指令增加1
                AdditionalCommand++;
            }

            XMLString += tempString;

            int RealCommand = 0;
            for (int j = 0; j < Mats[i].Commands.Count; j++)
            {

                RealCommand++;
                XMLString += Mats[i].Commands[j].OuterXml;
            }

            XMLString += "<CommandCount>" + (RealCommand + AdditionalCommand) + "</CommandCount>";
        }

        XMLProcess.LoadXml(XMLString + "</Frame>");
        Debug.Log(XMLProcess.OuterXml);

        return XMLProcess.OuterXml;
    }

    public void ClearTempFolder()
    {
        FileInfo TempFolder = new FileInfo(Application.dataPath + "/ACProject/" + EditorCore.EC.CurStoryName + "/Temp");
        if (TempFolder.Exists)
        {
            EditorCore.DeleteDirectory(TempFolder.FullName);
        }
    }
    public void CopyFileToTempFolder(string OriPath, string TargetFileName)
    {
        Debug.Log(OriPath);
        string NewPath = OriPath;
        if (NewPath.Contains("file://") == true)
        {
            NewPath = NewPath.Remove(0, 7);
            Debug.Log(NewPath);
        }
        FileInfo TempFolder = new FileInfo(Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/Temp/");
        if (TempFolder.Exists == false)
        {
            Directory.CreateDirectory(TempFolder.FullName);
        }
        FileInfo Target = new FileInfo(NewPath);
        if (File.Exists(Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/Temp/" + TargetFileName + Target.Extension))
        {
            FileInfo OldTarget = new FileInfo(Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/Temp/" + TargetFileName + Target.Extension);
            if (Target.Directory.FullName != OldTarget.Directory.FullName)
            {
                Debug.Log("Copied");
                Debug.Log(Target.Directory.FullName);
                Debug.Log(OldTarget.Directory.FullName);
                File.Copy(NewPath, Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/Temp/" + TargetFileName + Target.Extension, true);

            }
        }
        else
        {
            Debug.Log("Copied");
            File.Copy(NewPath, Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/Temp/" + TargetFileName + Target.Extension, true);
        }
    }
	
	/// <summary>
	/// 複製檔案至專案Project檔案夾之中。
	/// </summary>
    public void CopyFileToProjectFolder(string OriPath, string TargetFileName)
    {
        string NewPath = OriPath;

        FileInfo Target = new FileInfo(NewPath);
		//複製素材路徑中，已有想要複製到目標素材檔名的檔案存在，且在檔案路徑中找到。
        if (File.Exists(Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/" + EditorCore.EC.CurProjectName + "/" + TargetFileName + Target.Extension))
        {
			//尋找指定的素材目標位置
            FileInfo OldTarget = new FileInfo(Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/" + EditorCore.EC.CurProjectName + "/" + TargetFileName + Target.Extension);
			//複製來源與目標檔案夾下的目錄路徑，是否相同。
			//（表示不同檔案夾，可以執行複製動作）
            if (Target.Directory.FullName != OldTarget.Directory.FullName)
            {
                Debug.Log("Copied");
                Debug.Log(Target.Directory.FullName);
                Debug.Log(OldTarget.Directory.FullName);
                File.Copy(NewPath, Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/" + EditorCore.EC.CurProjectName + "/" + TargetFileName + Target.Extension, true);

            }
        }
		else //複製素材路徑中，已有想要複製到目標素材檔名的檔案不存在，未在檔案路徑中找到
        {
            Debug.Log("Copied");
            File.Copy(NewPath, Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/" + EditorCore.EC.CurProjectName + "/" + TargetFileName + Target.Extension, true);
        }
    }

    /// <summary>
    /// 讀取框格XML內指令Node，目前知道淡入淡出
    /// </summary>
	/// 參數為本次指引指令路徑的文法結構。
    public void LoadFrameCommand(XmlNode node)
    {
        if (EditorCore.DebugMode == true)
        {
            Debug.Log(node.OuterXml);
            Debug.Log(node.SelectSingleNode("descendant::CommandType").InnerText);
            Debug.Log(node.SelectSingleNode("descendant::Param").InnerText);
            Debug.Log(node.SelectSingleNode("descendant::Param/Val").InnerText);
        }

        string COMValue = node.SelectSingleNode("descendant::CommandType").InnerText;
        string tempValue = string.Empty;
        if (COMValue == "FadeTopPlaneOnIn")
        {
            tempValue = node.SelectSingleNode("descendant::Param/Val").InnerText;
            FadeIn.isOn = true;
            FadeInColor.color = StringToColor(tempValue);
        }
        else if (COMValue == "FadeTopPlaneOnOut")
        {
            tempValue = node.SelectSingleNode("descendant::Param/Val").InnerText;
            FadeOut.isOn = true;
            FadeOutColor.color = StringToColor(tempValue);
        }
        else if (COMValue == "Animate")
        {
            Debug.Log("Get Animate");

        }
        else if (COMValue == "AutoNext")
        {
            if (EditorCore.DebugMode == true)
            {
                Debug.Log("Get AutoNext");
            }
            if (node.SelectSingleNode("descendant::Param/Val").InnerText == "False")
            {
                AutoNextToggle.isOn = false;
            }
            else
            {
                AutoNextToggle.isOn = true;
            }

            if (node.SelectNodes("descendant::Param/Val")[1].InnerText != "0")
            {
                float tempValue2 = 0f;
                if (float.TryParse(node.SelectNodes("descendant::Param/Val")[1].InnerText, out tempValue2))
                {
                    AutoNextExtraDelay.text = tempValue2.ToString();
                }
                else
                {
                    AutoNextExtraDelay.text = "0";
                }
            }
        }
        else if (COMValue == "StartBGM")
        {
            if (EditorCore.DebugMode == true)
            {
                Debug.Log("Get StartBGM : " + node.InnerXml);
            }
            int tempIndex2 = int.Parse(node.SelectNodes("descendant::Param/Val")[0].InnerText);

            EditorCore.EC.BGM_Editor._data[tempIndex2].StartFrame = int.Parse(node.SelectNodes("descendant::Param/Val")[6].InnerText) + 1;

            EditorCore.EC.BGM_Editor._data[tempIndex2].EndFrame = int.Parse(node.SelectNodes("descendant::Param/Val")[7].InnerText) + 1;

            EditorCore.EC.BGM_Editor._data[tempIndex2].Description = WWW.UnEscapeURL(node.SelectSingleNode("descendant::Description").InnerText);

            EditorCore.EC.BGM_Editor._data[tempIndex2].StartDelay = float.Parse(node.SelectNodes("descendant::Param/Val")[1].InnerText);

            EditorCore.EC.BGM_Editor._data[tempIndex2].FadeIn_FromVolume = float.Parse(node.SelectNodes("descendant::Param/Val")[2].InnerText);

            EditorCore.EC.BGM_Editor._data[tempIndex2].FadeIn_ToVolume = float.Parse(node.SelectNodes("descendant::Param/Val")[3].InnerText);

            EditorCore.EC.BGM_Editor._data[tempIndex2].FadeInActionTime = float.Parse(node.SelectNodes("descendant::Param/Val")[4].InnerText);

            if (float.Parse(node.SelectNodes("descendant::Param/Val")[4].InnerText) > 0f)
            {
                EditorCore.EC.BGM_Editor._data[tempIndex2].FadeIn = true;
            }

            EditorCore.EC.BGM_Editor._data[tempIndex2].LoopTimes = int.Parse(node.SelectNodes("descendant::Param/Val")[5].InnerText);
        }
        else if (COMValue == "EndBGM")
        {

            if (EditorCore.DebugMode == true)
            {
                Debug.Log("Get EndBGM");
            }
            int tempIndex2 = int.Parse(node.SelectNodes("descendant::Param/Val")[0].InnerText);
            EditorCore.EC.BGM_Editor._data[tempIndex2].EndDelay = float.Parse(node.SelectNodes("descendant::Param/Val")[1].InnerText);
            EditorCore.EC.BGM_Editor._data[tempIndex2].FadeOut_FromVolume = 1;
            EditorCore.EC.BGM_Editor._data[tempIndex2].FadeOutActionTime = float.Parse(node.SelectNodes("descendant::Param/Val")[3].InnerText);
            EditorCore.EC.BGM_Editor._data[tempIndex2].EndFrame = int.Parse(node.SelectNodes("descendant::Param/Val")[5].InnerText) + 1;
        }

    }
    /// <summary>
    /// 讀取攝影機XML內指令Node，目前知道變換顏色
    /// </summary>
    public void LoadCameraCommand(XmlNode node)
    {
        if (EditorCore.DebugMode == true)
        {
            Debug.Log(node.OuterXml);
            Debug.Log(node.SelectSingleNode("descendant::CommandType").InnerText);
            Debug.Log(node.SelectSingleNode("descendant::Param").InnerText);
            Debug.Log(node.SelectSingleNode("descendant::Param/Val").InnerText);
        }

        string COMValue = node.SelectSingleNode("descendant::CommandType").InnerText;
        string tempValue = string.Empty;
        if (COMValue == "ToColor")
        {
            tempValue = node.SelectSingleNode("descendant::Param/Val").InnerText;
            SetCameraColor.isOn = true;
            CameraColor.color = StringToColor(tempValue);
        }
    }
    /// <summary>
    /// 測試專用預覽功能
    /// </summary>
    public void PreviewThisFrame()
    {
        CommandReader.ClearCommand();
        EditorCore.EC.StartPreview(CreateFrameCommand(), FrameID);
    }

    /// <summary>
	/// 目前框格消失
	/// </summary>
	public void DeleteFrame()
    {
        EditorCore.EC.DeleteFrame(this.FrameID);
    }
    void OnDisable()
    {
    }
    public void CopyMatsToTempFolder()
    {
        for (int i = 0; i < Mats.Count; i++)
        {
            string Path = Mats[i].FilePath;
            CopyFileToTempFolder(Path, FrameID + "_" + i);
        }
    }
    void Update()
    {
        if (CanBeArranged == true)
        {
            if (FrameID > 0)
            {
                //在地一個物件的時候，不要去碰第二個以後的物件。
                RectTrans.anchoredPosition = new Vector2(0f, EditorCore.EC.Frames[FrameID - 1].RectTrans.anchoredPosition.y - 10f - EditorCore.EC.Frames[FrameID - 1].RectTrans.sizeDelta.y);
            }
            else if (FrameID == 0)
            {
                RectTrans.anchoredPosition = new Vector2(0f, 0f);
            }

            if (Mats.Count > 0)
            {
                float AccumulativeHigh = 0f;
                for (int i = 0; i < Mats.Count; i++)
                {
                    AccumulativeHigh += Mats[i].EditorMat.ThisRect.anchoredPosition.y;
                    AccumulativeHigh += Mats[i].EditorMat.ThisRect.sizeDelta.y;

                    RectTrans.sizeDelta = new Vector2(0f, AccumulativeHigh + 145f);
                }
            }
            if (RectTrans.sizeDelta.y <= 0f)
            {
                RectTrans.sizeDelta = RectTrans.sizeDelta = new Vector2(0f, 1f);
            }
        }
    }

    public void SelectFadeInColor()
    {
        EditorCore.EC.ColorPicker.gameObject.SetActive(true);
        EditorCore.EC.ColorPicker.callbackOK = delegate (Color32 color) {
            Debug.Log("SelectFadeInColor : " + color);
            FadeInColor.color = color;

            EditorCore.EC.ColorPicker.gameObject.SetActive(false);
        };
        EditorCore.EC.ColorPicker.callbackCancel = delegate () {
            EditorCore.EC.ColorPicker.gameObject.SetActive(false);
        };

    }
    public void SelectFadeOutColor()
    {
        EditorCore.EC.ColorPicker.gameObject.SetActive(true);
        EditorCore.EC.ColorPicker.callbackOK = delegate (Color32 color) {
            Debug.Log("SelectFadeOutColor : " + color);
            FadeOutColor.color = color;

            EditorCore.EC.ColorPicker.gameObject.SetActive(false);
        };
        EditorCore.EC.ColorPicker.callbackCancel = delegate () {
            EditorCore.EC.ColorPicker.gameObject.SetActive(false);
        };
    }
    public void FadeInSwitch()
    {
        FadeInColor.gameObject.SetActive(FadeIn.isOn);
    }
    public void FadeOutSwitch()
    {
        FadeOutColor.gameObject.SetActive(FadeOut.isOn);
    }
    public void SelectCameraColor()
    {
        EditorCore.EC.ColorPicker.gameObject.SetActive(true);
        EditorCore.EC.ColorPicker.callbackOK = delegate (Color32 color) {
            Debug.Log("SelectCameraColor : " + color);
            CameraColor.color = color;
            Debug.Log("SelectCameraColor : " + CameraColor.color);

            EditorCore.EC.ColorPicker.gameObject.SetActive(false);
        };
        EditorCore.EC.ColorPicker.callbackCancel = delegate () {
            EditorCore.EC.ColorPicker.gameObject.SetActive(false);
        };
    }
    public void CameraColorSwitch()
    {
        CameraColor.gameObject.SetActive(SetCameraColor.isOn);
    }

    public void SetCameraBackgroundColor(Color32 nColor)
    {
        CameraColor.color = nColor;
        EditorCore.EC.ColorPicker.gameObject.SetActive(false);
    }
    public Color StringToColor(string curValue)
    {
        curValue = curValue.Remove(0, 1);
        curValue = curValue.Replace(")", string.Empty);
        string[] RGBA = curValue.Split(',');

        Color curColor = new Color();

        if (RGBA.Length == 4)
        {
            curColor = new Color(float.Parse(RGBA[0]), float.Parse(RGBA[1]), float.Parse(RGBA[2]), float.Parse(RGBA[3]));
        }
        else
        {
            curColor = new Color(float.Parse(RGBA[0]), float.Parse(RGBA[1]), float.Parse(RGBA[2]), 1f);
        }

        return curColor;

    }

}
