using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The author's stories and episodes as kept under ACProject/AID: one folder per story, named by
/// its number, with the StoryData.xml that StoryData writes; in it one folder per episode, named by
/// its number, with the EpData.xml that EpisodeData writes and the EpisiodeData.xml of its frames
/// that EditorCore saves.
/// </summary>
public class ProjectManager : MonoBehaviour
{
    public static ProjectManager PM;

    public List<StoryData> Stories = new List<StoryData>();
    public List<EpisodeData> Episodes = new List<EpisodeData>();
    public StoryData CurStoryData;
    public EpisodeData CurEpisodeData;

    public StoryData StoryPrefab;
    public EpisodeData EpisodePrefab;
    public RectTransform StoryMainRect;
    public RectTransform StoryContainer;
    public RectTransform EpisodeMainRect;
    public RectTransform EpisodeContainer;
    // The pickers are shared by every story in the list.
    public EditorLanguageSelection LanguageSelection;
    public TagSelection TagSelection;

    /// <summary>
    /// The author's class from the server: B, A and S may add external links, A and S may set a
    /// price, and S may use Live2D.
    /// </summary>
    public string UserClass = "C";
    public bool PublishLock;

    public Mail.MailSystem MailSys;
    public CommentViewer _CommentViewer;
    public AuthorStatistics _AuthorStatistics;
    public EpisodeImporter EpisodeImporter;

    void Awake()
    {
        // Set in Awake, because PrefData's Start may already ask for the login screen. The first
        // one stays, as with the other singletons.
        if (PM == null)
        {
            PM = GetComponent<ProjectManager>();
        }
    }

    string AuthorPath
    {
        get { return Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID; }
    }

    public void SetUserClass(string nClass)
    {
        Debug.Log("UserClass : " + nClass);
        UserClass = nClass;
    }

    /// <summary>
    /// Takes a short code or a server code and keeps the short code; Apply also relabels every
    /// localized text now.
    /// </summary>
    public void SetLanguage(string nLanguage, bool Apply)
    {
        EditorCore.Language = EditorCore.LanguageStringForClient_Editor(nLanguage);
        PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.Language);
        if (Apply)
        {
            EditorCore.ResetEditorLanguage();
        }
    }

    public void ShowLoginSystem()
    {
        SingletonMonoBehaviour<LoginSystem>.Instance.ShowLoginSystem();
    }

    /// <summary>
    /// The projects screen's Profile button: the author profile form, to edit it after log-in.
    /// </summary>
    public void ShowAuthorInfo()
    {
        ShowLoginSystem();
        SingletonMonoBehaviour<LoginSystem>.Instance.CurMode = LoginSystem.Mode.RESET_AUTHOR_INFO;
    }

    /// <summary>
    /// Forgets the session and the saved password and starts the editor scene again at the login.
    /// </summary>
    public void LogOut()
    {
        PrefData.SetString(SaveStringsOptions.User_Password, string.Empty);
        ComicServer.s_UID = string.Empty;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    #region Stories

    /// <summary>
    /// Lists every story folder of the signed-in author that holds a StoryData.xml, in number order,
    /// and starts the author's statistics and the mail inbox.
    /// </summary>
    public void LoadStories()
    {
        foreach (StoryData SD in Stories)
        {
            Destroy(SD.gameObject);
        }
        Stories.Clear();
        DirectoryInfo AuthorDir = new DirectoryInfo(AuthorPath);
        if (!AuthorDir.Exists)
        {
            AuthorDir.Create();
        }
        foreach (DirectoryInfo Dir in AuthorDir.GetDirectories().OrderBy(Number))
        {
            XmlDocument Doc = ReadXML(Dir.FullName + "/StoryData.xml");
            if (Doc == null)
            {
                continue;
            }
            StoryData SD = CreateStoryData(Dir);
            SD.Name.text = WWW.UnEscapeURL(Read(Doc, "StoryTitle"));
            SD.Description.text = WWW.UnEscapeURL(Read(Doc, "Description"));
            SD.DescriptionShort.text = WWW.UnEscapeURL(Read(Doc, "DescriptionShort"));
            SD.CoverPath = WWW.UnEscapeURL(Read(Doc, "CoverPath"));
            SD.Tag1 = WWW.UnEscapeURL(Read(Doc, "Tag1"));
            SD.Tag2 = WWW.UnEscapeURL(Read(Doc, "Tag2"));
            SD.CurLanguage = Read(Doc, "Language");
            SD.isHide = Read(Doc, "isHide");
            SD.SID = Read(Doc, "SID");
            SD.BtnLanguage.Txt.text = SD.CurLanguage;
            SD.BtnTag1.Txt.text = SD.Tag1;
            SD.BtnTag2.Txt.text = SD.Tag2;
            // As StoryData shows it after saving: "0" means published.
            SD.LastUpdate.text = LanguageManager.Instance.GetLocalizedString_String(SD.isHide == "0" ? "StoryData_Label_Publish" : "StoryData_Label_Not_Publish");
            SD.EpsodeCount = GetEpisodeCount(SD);
            if (File.Exists(SD.CoverPath))
            {
                SD.Cover.sprite = LoadSprite(SD.CoverPath);
            }
            Stories.Add(SD);
        }
        StoryMainRect.gameObject.SetActive(true);
        EpisodeMainRect.gameObject.SetActive(false);
        ArrangeRects(Stories.Select(x => x.rectTransform), StoryContainer);
        _AuthorStatistics.SetName(PrefData.Username);
        _AuthorStatistics.Init();
        StartCoroutine(ComicServer.instance.ListMail(MailSys.ListMail));
    }

    /// <summary>
    /// Makes the next numbered story folder and saves an empty story into it; it is created on the
    /// server once its form is filled in.
    /// </summary>
    public void NewStory()
    {
        DirectoryInfo AuthorDir = new DirectoryInfo(AuthorPath);
        AuthorDir.Create();
        DirectoryInfo Dir = AuthorDir.CreateSubdirectory(NextNumber(AuthorDir));
        StoryData SD = CreateStoryData(Dir);
        SD.CurLanguage = EditorCore.LanguageStringForServer(EditorCore.Language);
        SD.BtnLanguage.Txt.text = SD.CurLanguage;
        SD.SaveStory();
        Stories.Add(SD);
        ArrangeRects(Stories.Select(x => x.rectTransform), StoryContainer);
    }

    StoryData CreateStoryData(DirectoryInfo Dir)
    {
        StoryData SD = Instantiate(StoryPrefab);
        SD.gameObject.SetActive(true);
        SD.transform.SetParent(StoryContainer);
        SD.DirInfo = Dir;
        SD.NumberText.text = "No." + Dir.Name;
        SD.Cover.sprite = SD.DefaultCover;
        SD.LanguageSelection = LanguageSelection;
        SD.TagSelection = TagSelection;
        return SD;
    }

    public void DeleteStory(StoryData SD)
    {
        Stories.Remove(SD);
        if (Directory.Exists(SD.DirInfo.FullName))
        {
            EditorCore.DeleteDirectory(SD.DirInfo.FullName);
        }
        Destroy(SD.gameObject);
        ArrangeRects(Stories.Select(x => x.rectTransform), StoryContainer);
    }

    public int GetEpisodeCount(StoryData SD)
    {
        return EpisodeDirs(SD.DirInfo).Count();
    }

    #endregion

    #region Episodes

    /// <summary>
    /// Shows the episodes of the story in number order.
    /// </summary>
    public void GoIntoStory(StoryData SD)
    {
        CurStoryData = SD;
        EditorCore.EC.CurStoryName = SD.DirInfo.Name;
        foreach (EpisodeData ED in Episodes)
        {
            Destroy(ED.gameObject);
        }
        Episodes.Clear();
        foreach (DirectoryInfo Dir in EpisodeDirs(SD.DirInfo))
        {
            XmlDocument Doc = ReadXML(Dir.FullName + "/EpData.xml");
            EpisodeData ED = CreateEpisodeData(Dir, SD);
            ED.Name.text = WWW.UnEscapeURL(Read(Doc, "EpisodeName"));
            ED.AuthorMurmur.text = WWW.UnEscapeURL(Read(Doc, "AuthorMurmur"));
            ED.TextInfo.text = WWW.UnEscapeURL(Read(Doc, "TextInfo"));
            ED.ExternalLinkDescription.text = WWW.UnEscapeURL(Read(Doc, "ExternalLinkDescription"));
            // The file EditorCore writes names the link ExternalLink.
            ED.ExternalLinkURL.text = WWW.UnEscapeURL(Read(Doc, "ExternalLinkURL") + Read(Doc, "ExternalLink"));
            ED.EID = Read(Doc, "EID");
            ED.EventID = Read(Doc, "EventID");
            ED.isPublished = Read(Doc, "Published") == "True";
            ED.isUploaded = Read(Doc, "Uploaded") == "True";
            ED.ExteranalLink_Enable.isOn = Read(Doc, "ExternalLink_Enable") == "True";
            ED.Toggle_Donate.isOn = Read(Doc, "Donate") == "True";
            ED.ReleaseDate = Read(Doc, "ReleaseDate");
            ED.Price.text = Read(Doc, "Price");
            ED.BtnPublish.interactable = !ED.isPublished;
            if (ED.isPublished)
            {
                ED.Text_ReleaseDate.text = "ReleaseDate : " + ED.ReleaseDate;
            }
            foreach (FileInfo CoverFile in Dir.GetFiles("EpisodeCover.*"))
            {
                ED.CoverPath = "file://" + CoverFile.FullName;
                ED.Cover.sprite = LoadSprite(CoverFile.FullName);
            }
            Episodes.Add(ED);
        }
        StoryMainRect.gameObject.SetActive(false);
        EpisodeMainRect.gameObject.SetActive(true);
        ArrangeRects(Episodes.Select(x => x.rectTransform), EpisodeContainer);
    }

    /// <summary>
    /// Makes the next numbered episode folder in the current story and saves an empty episode into
    /// it; it is created on the server once its story is.
    /// </summary>
    public void NewEpisode()
    {
        DirectoryInfo Dir = CurStoryData.DirInfo.CreateSubdirectory(NextNumber(CurStoryData.DirInfo));
        EditorCore.EC.CurStoryName = CurStoryData.DirInfo.Name;
        EpisodeData ED = CreateEpisodeData(Dir, CurStoryData);
        // The episodes before it: SetEpisodeInfo_Create sends EpsodeCount + 1 as the new one's volume.
        CurStoryData.EpsodeCount = Episodes.Count;
        Episodes.Add(ED);
        ArrangeRects(Episodes.Select(x => x.rectTransform), EpisodeContainer);
        ED.SaveEpisode();
    }

    /// <summary>
    /// The folder name is the episode number: UploadManager reads it back from EpisodeNum.
    /// </summary>
    EpisodeData CreateEpisodeData(DirectoryInfo Dir, StoryData SD)
    {
        EpisodeData ED = Instantiate(EpisodePrefab);
        ED.gameObject.SetActive(true);
        ED.transform.SetParent(EpisodeContainer);
        ED.DirInfo = Dir;
        ED.StoryBelongs = SD;
        ED.EpisodeNum.text = "No." + Dir.Name;
        int.TryParse(Dir.Name, out ED.Volume);
        ED.EventID = string.Empty;
        ED.Cover.sprite = ED.DefaultCover;
        return ED;
    }

    public void DeleteEpisode(EpisodeData ED)
    {
        Episodes.Remove(ED);
        if (Directory.Exists(ED.DirInfo.FullName))
        {
            EditorCore.DeleteDirectory(ED.DirInfo.FullName);
        }
        Destroy(ED.gameObject);
        ArrangeRects(Episodes.Select(x => x.rectTransform), EpisodeContainer);
    }

    /// <summary>
    /// Opens the episode in the frame editor and loads its saved frames back: frame and camera
    /// commands, materials with their commands, animation frames and BGMs.
    /// </summary>
    public void GoIntoEpisode(EpisodeData ED)
    {
        CurEpisodeData = ED;
        EditorCore.EC.CurStoryName = ED.StoryBelongs.DirInfo.Name;
        EditorCore.EC.CurProjectName = ED.DirInfo.Name;
        EpisodeMainRect.gameObject.SetActive(false);
        EditorCore.FrameCanvas.SetActive(true);
        // Runs on EditorCore, because this object is hidden while the frames are edited.
        EditorCore.EC.StartCoroutine(RunGoIntoEpisode());
        gameObject.SetActive(false);
    }

    IEnumerator RunGoIntoEpisode()
    {
        EditorCore EC = EditorCore.EC;
        string EpisodePath = CurEpisodeData.DirInfo.FullName;
        XmlNodeList FrameNodes = null;
        yield return EC.StartCoroutine(EC.ReadCurXML(value => FrameNodes = value));

        // The BGMs are saved as "i_i_BGM_i" files (.ogg, with the .mp3 beside it), and the StartBGM commands point at them by i.
        EC.BGM_Editor._data.Clear();
        foreach (FileInfo BGMFile in CurEpisodeData.DirInfo.GetFiles("*_BGM_*.ogg").OrderBy(x => x.Name))
        {
            PreviewData PD = new PreviewData();
            PD.FileName = BGMFile.Name;
            PD.FilePath = "file://" + BGMFile.FullName;
            EC.BGM_Editor.AddBGM(PD);
        }

        // One empty frame is left to start from; an episode never has fewer.
        while (EC.Frames.Count > 1)
        {
            EC.Frames[0].DeleteFrame();
        }
        if (EC.Frames.Count == 0)
        {
            EC.AddFrame();
        }
        for (int f = 0; f < FrameNodes.Count; f++)
        {
            XmlNode FrameNode = FrameNodes[f];
            if (EC.Frames.Count <= f)
            {
                EC.AddFrame();
            }
            EditorFrame Frame = EC.Frames[f];
            foreach (XmlNode Node in FrameNode.SelectNodes("Command[TargetObjID='-1']"))
            {
                Frame.LoadFrameCommand(Node);
            }
            foreach (XmlNode Node in FrameNode.SelectNodes("CameraCommand"))
            {
                Frame.LoadCameraCommand(Node);
            }
            XmlNodeList MatPaths = FrameNode.SelectNodes("MaterialPath");
            for (int m = 0; m < MatPaths.Count; m++)
            {
                // Each MaterialPath is followed by the FileName the material was saved under.
                string FileName = MatPaths[m].NextSibling.InnerText;
                PreviewData PD = null;
                yield return EC.StartCoroutine(LoadPreviewData(EpisodePath + "/" + FileName, value => PD = value));
                string Ext = Path.GetExtension(FileName).ToLower();
                if (Ext == ".moc")
                {
                    yield return EC.StartCoroutine(LoadL2DData(FrameNode, m, EpisodePath, PD.L2D_Data));
                }
                Frame.CreateNewMaterial(PD);
                MatNCommand Mat = Frame.Mats[Frame.Mats.Count - 1];
                if (Ext == ".ogg" || Ext == ".mp3" || Ext == ".wav")
                {
                    Mat.MaterialType = MatType.Audio;
                    Mat.EditorMat.MaterialType = MatType.Audio;
                }
                foreach (XmlNode Node in FrameNode.SelectNodes("PreservedMatData"))
                {
                    string[] DataSet = Node.InnerText.Split(':');
                    if (DataSet[0] == FileName)
                    {
                        Mat.UsePreserveMatID = DataSet[1];
                        Mat.PreservedID = DataSet[2];
                    }
                }
                foreach (XmlNode Node in FrameNode.SelectNodes("AniMat[MatBelong='" + m + "']"))
                {
                    yield return EC.StartCoroutine(LoadPreviewData(EpisodePath + "/" + Node["FileName"].InnerText, value => PD = value));
                    Mat.EditorMat.CreatAniMat(PD);
                }
                foreach (XmlNode Node in FrameNode.SelectNodes("Command[TargetObjID='" + m + "']"))
                {
                    string CommandType = Node["CommandType"].InnerText;
                    XmlNodeList Vals = Node.SelectNodes("Param/Val");
                    // SetAnimation and Animate are woven again from the animation frames on save.
                    if (CommandType == "Animate")
                    {
                        Mat.EditorMat.AniTime.text = Vals[0].InnerText;
                        Mat.EditorMat.AniTimes.text = Vals[1].InnerText;
                        Mat.EditorMat.AniDelay.text = Vals[2].InnerText;
                    }
                    else if (CommandType != "SetAnimation")
                    {
                        CommandNode CN = new CommandNode();
                        CN.LoadXml(Node.OuterXml);
                        CN.TargetObjectID = m;
                        CN.CommandType = CommandType;
                        CN.CreateParamStruct();
                        CN.CommandType_Outer = CommandWeaver.GetOuterCommandType(CommandType);
                        EditorCore.TargetMaterial = Mat;
                        Mat.EditorMat.AddCommand(CN);
                    }
                }
            }
        }
        EditorCore.TargetMaterial = null;
    }

    /// <summary>
    /// Pictures come back as they are; sounds and Live2D models show the finder's icons.
    /// </summary>
    IEnumerator LoadPreviewData(string FilePath, System.Action<PreviewData> result)
    {
        PreviewData PD = new PreviewData();
        PD.FileName = Path.GetFileName(FilePath);
        PD.FilePath = "file://" + FilePath;
        WWW www = new WWW(PD.FilePath);
        yield return www;
        PD.FileSize = www.bytes.Length;
        PD.Loaded = true;
        string Ext = Path.GetExtension(FilePath).ToLower();
        if (Ext == ".ogg" || Ext == ".mp3" || Ext == ".wav")
        {
            PD.Tex = EditorCore.EC.AudioIcon;
        }
        else if (Ext == ".moc")
        {
            PD.Tex = EditorCore.EC.PF.L2DCharaIcon;
            PD.L2D_Data.L2D_MocBytes = www.bytes;
        }
        else
        {
            PD.Tex = www.texture;
        }
        if (PD.Tex == null)
        {
            PD.Tex = new Texture2D(2, 2, TextureFormat.RGB24, false);
        }
        PD.m_sprite = Sprite.Create(PD.Tex, new Rect(0, 0, PD.Tex.width, PD.Tex.height), Vector2.zero);
        result(PD);
    }

    /// <summary>
    /// The model's files were saved beside it as "F_M_Texture_j", "F_M_Model_j" and so on.
    /// </summary>
    IEnumerator LoadL2DData(XmlNode FrameNode, int m, string EpisodePath, L2DData Data)
    {
        foreach (XmlNode Node in FrameNode.SelectNodes("L2D_Tex[MatBelong='" + m + "']"))
        {
            FileInfo TexFile = new FileInfo(EpisodePath + "/" + Node["FileName"].InnerText);
            L2DTextureFile nTF = new L2DTextureFile(TexFile);
            WWW www = new WWW("file://" + TexFile.FullName);
            yield return www;
            nTF.Texture = www.texture;
            nTF.FileName = TexFile.Name;
            Data.PictureFilePath.Add(nTF);
        }
        AddL2DFiles(FrameNode, "L2D_Model", m, EpisodePath, Data.ModelFilePath);
        AddL2DFiles(FrameNode, "L2D_Pose", m, EpisodePath, Data.PoseFilePath);
        AddL2DFiles(FrameNode, "L2D_Motion", m, EpisodePath, Data.MotionFilePath);
        AddL2DFiles(FrameNode, "L2D_Expression", m, EpisodePath, Data.ExpressionFilePath);
        AddL2DFiles(FrameNode, "L2D_Physics", m, EpisodePath, Data.PhysicsFilePath);
    }

    void AddL2DFiles(XmlNode FrameNode, string Tag, int m, string EpisodePath, List<L2DTextFile> Files)
    {
        foreach (XmlNode Node in FrameNode.SelectNodes(Tag + "[MatBelong='" + m + "']"))
        {
            Files.Add(new L2DTextFile(new FileInfo(EpisodePath + "/" + Node["FileName"].InnerText)));
        }
    }

    /// <summary>
    /// The files a save in TempPath refers to: the two XML files and every FileName in the frames.
    /// </summary>
    public List<FileInfo> GetFilesInEpisodeXML_SaveProject(string TempPath)
    {
        List<FileInfo> Files = new List<FileInfo>();
        Files.Add(new FileInfo(Path.Combine(TempPath, "EpisiodeData.xml")));
        Files.Add(new FileInfo(Path.Combine(TempPath, "EpData.xml")));
        XmlDocument Doc = ReadXML(Path.Combine(TempPath, "EpisiodeData.xml"));
        if (Doc != null)
        {
            foreach (XmlNode Node in Doc.SelectNodes("descendant::FileName"))
            {
                Files.Add(new FileInfo(Path.Combine(TempPath, Node.InnerText)));
            }
        }
        return Files;
    }

    #endregion

    #region Tools

    IEnumerable<DirectoryInfo> EpisodeDirs(DirectoryInfo StoryDir)
    {
        return StoryDir.GetDirectories().Where(x => x.Name != "Temp" && File.Exists(x.FullName + "/EpData.xml")).OrderBy(Number);
    }

    static int Number(DirectoryInfo Dir)
    {
        int N;
        return int.TryParse(Dir.Name, out N) ? N : int.MaxValue;
    }

    static string NextNumber(DirectoryInfo Parent)
    {
        return (Parent.GetDirectories().Select(Number).Where(x => x != int.MaxValue).DefaultIfEmpty(0).Max() + 1).ToString();
    }

    static XmlDocument ReadXML(string FilePath)
    {
        if (!File.Exists(FilePath))
        {
            return null;
        }
        XmlDocument Doc = new XmlDocument();
        Doc.Load(FilePath);
        return Doc;
    }

    static string Read(XmlDocument Doc, string Name)
    {
        XmlNode Node = Doc == null ? null : Doc.DocumentElement.SelectSingleNode(Name);
        return Node == null ? string.Empty : Node.InnerText;
    }

    static Sprite LoadSprite(string FilePath)
    {
        Texture2D T = new Texture2D(2, 2, TextureFormat.RGB24, false);
        T.LoadImage(File.ReadAllBytes(FilePath));
        return Sprite.Create(T, new Rect(0, 0, T.width, T.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Stacks the rows top down, 10 apart, and fits the container to them.
    /// </summary>
    static void ArrangeRects(IEnumerable<RectTransform> Rects, RectTransform Container)
    {
        float y = 0f;
        foreach (RectTransform Rect in Rects)
        {
            Rect.anchoredPosition = new Vector2(0f, -y);
            y += Rect.sizeDelta.y + 10f;
        }
        Container.sizeDelta = new Vector2(Container.sizeDelta.x, y);
    }

    #endregion
}
