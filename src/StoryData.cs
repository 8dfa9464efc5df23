/*
 * Keeps one story's metadata in step with a local StoryData.xml file and with the story service.
 * Web actions run as coroutines that wait on a ComicServer call and read a JsonData result. Only
 * when its Status equals "Success" do they write the XML and copy the cover through SaveStory; a
 * failed create calls DeleteStory instead. Files live under
 * Application.dataPath/ACProject/<EditorCore.EC.CurAID>/<DirInfo.Name>, so DirInfo must be set
 * before any save. The language and tag pickers get this GameObject as receiver; their
 * Get...FromSelection callbacks change only fields and button labels, which reach disk on the next
 * save.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using UnityEngine.UI;
using LitJson;
using System.Collections.Generic;

public class StoryData : MonoBehaviour
{
    public InputField Name;
    public int EpsodeCount;
    public InputField Description;
    public InputField DescriptionShort;
    public Text LastUpdate;
    public Text NumberText;
    public RectTransform rectTransform;
    public DirectoryInfo DirInfo;

    public PictureFinder PF;

    public string Tag1;
    public string Tag2;
    public string CoverPath;
    public string CurLanguage;
    public Image Cover;
    public Sprite DefaultCover;
    /// <summary>
    /// Empty until a server create succeeds. CreateOnWeb uses emptiness to choose between create
    /// and edit, and DeleteOnWeb refuses while it is empty.
    /// </summary>
    public string SID;
    /// <summary>
    /// String flag, not bool. "0" counts as published: CreateXML shows the publish label and
    /// DeleteOnWeb refuses. Any other value counts as not published. The value is written into the
    /// XML as is.
    /// </summary>
    public string isHide = "1";
    //Selection
    public EditorLanguageSelection LanguageSelection;
    public TagSelection TagSelection;
    public  ButtonBase BtnLanguage;
    public ButtonBase BtnTag1;
    public ButtonBase BtnTag2;
    public StoryStatistics _StoryStatistics;
    public List<LanInfo> LanTxt = new List<LanInfo>();

    void Start()
    {
        SetLanguage();
    }

    void SetLanguage()
    {
        foreach(var Info in LanTxt)
        {
            // Start resets every LanInfo entry through this loop.
            Info.Reset();
        }
    }

    void ChangeStoryName()
    {
        // Same as ChangeStoryTitle: it only rewrites the local XML and makes no server call.
        CreateXML();
    }
    public void ShowStoryStatistics()
    {
        _StoryStatistics.Init(SID);
    }

    //Web Functions
    public void SelectCover()
    {
        Debug.Log("Select Cover");
        // Sets the shared picker's target type and sets this component as its receiver before
        // showing it. It then hides ProjectManager and FXEditor; GetCover shows ProjectManager
        // again.
        EditorCore.Instance().PF.TargetMatType = MatType.StoryCover;
        EditorCore.Instance().PF.TargetStoryData = gameObject.GetComponent<StoryData>();
        EditorCore.Instance().PF.gameObject.SetActive(true);
        ProjectManager.PM.gameObject.SetActive(false);
        FXEditor.Instance.gameObject.SetActive(false);

    }
    public void GetCover(PreviewData PD)
    {
        // Rejects a picture over 512 in either dimension: 600x400 fails, 512x512 passes. Both
        // branches show ProjectManager again, but only the second applies the picture.
        if (PD.Tex.width > 512 || PD.Tex.height > 512)
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Cover format : jpg / 512 * 512 pixel.", true, 2f);
            ProjectManager.PM.gameObject.SetActive(true);
        }
        else
        {
            ProjectManager.PM.gameObject.SetActive(true);
            StartCoroutine(RunGetCover(PD));
        }
    }
    IEnumerator RunGetCover(PreviewData PD)
    {
        // Sprite and CoverPath are applied before the upload so the preview shows at once; the
        // failure branch reverts both.
        EditorCore.Instance().PF.TargetStoryData = null;
        Cover.sprite = PD.m_sprite;
        CoverPath = PD.FilePath;
        JsonData Result = new JsonData();

        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Uploading Story Cover.", false, 2f);
        yield return StartCoroutine(ComicServer.instance.UploadStoryCover(CoverPath.Remove(0, 7), SID, (value) =>
        {
            Result = value;
        }));
        if (Result["Status"].ToString() == "Success")
        {
            SaveCover();
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_StorySaved"), true, 2f);
        }
        else
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("Editor_Info_UploadFailed") + Result["Message"].ToString(), true, 2f);
            // An empty CoverPath makes SaveCover return early on later saves.
            CoverPath = string.Empty;
            Cover.sprite = DefaultCover;
        }
    }
    public void CreateOnWeb()
    {
        
        // A non-empty SID means the series already exists on the server, so it is edited;
        // otherwise it is created and gets a new ID.
        if (!string.IsNullOrEmpty(SID))
        {
            StartCoroutine(RunEditOnWeb());
        }
        else
        {
            StartCoroutine(RunCreateOnWeb());
        }
    }
    public IEnumerator RunEditOnWeb()
    {
        
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Loading...", false, 2f);
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SetSeriesInfo_Edit(gameObject.GetComponent<StoryData >() , (value) =>
        {
            Result = value;
        }));

        if (Result["Status"].ToString() == "Success")
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_StorySaved"), true, 2f);
            // The local save happens only after the server accepts the edit; on failure only the
            // server message is shown.
            SaveStory();
        }
        else
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(string.Concat("Error : " , Result["Message"].ToString()), true, 2f);
        }
    }
    public IEnumerator RunCreateOnWeb()
    {        
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SetSeriesInfo_Create(gameObject.GetComponent<StoryData>(), (value) =>
        {
            Result = value;
        }));
        Debug.Log("RunCreateOnWeb");
        Debug.Log(Result["Status"].ToString());
        if (Result["Status"].ToString() == "Success")
        {
            // The server-assigned ID is stored before SaveStory so it is written into the XML, and
            // later CreateOnWeb calls take the edit path.
            SID = Result["ID"].ToString();
            Debug.Log(SID);
            SaveStory();
        }
        else
        {            
            DeleteStory();
        } 
    }
    
    public void SaveCover()
    {
        // Copying needs both a sprite and a path; an empty path is the state left by a failed
        // upload.
        if (Cover.sprite == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(CoverPath))
        {
            return;
        }

        FileInfo CoverInfo = new FileInfo(CoverPath.Remove(0, 7));
        Debug.Log(CoverInfo.Name);
        Debug.Log(CoverInfo.Extension);
        Debug.Log(CoverInfo.FullName);

        // The destination is StoryCover plus the source's extension in this story's folder, so
        // photo.jpg becomes .../StoryCover.jpg. With overwrite set to true, a later cover with the
        // same extension replaces it.
        FileInfo CoverInfoDist = new FileInfo(Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + DirInfo.Name + "/StoryCover" + CoverInfo.Extension);

        Debug.Log(CoverPath);
        Debug.Log(CoverPath.Remove(7));
        if(CoverPath.Contains("file://"))
        {
            CoverPath = CoverPath.Substring(CoverPath.IndexOf("file://") + 7);
        }
        Debug.Log(CoverPath);

        // When the cover already is the stored StoryCover file, copying it onto itself is skipped.
        if (CoverPath == CoverInfoDist.FullName)
        {
            Debug.Log("Pass copy Cover");
            return;
        }        
        File.Copy(CoverPath, CoverInfoDist.FullName, true);
        // XML written after this point records the project copy. SaveStory writes the XML before
        // calling this method, so the new path reaches the file on the following save.
        CoverPath = CoverInfoDist.FullName;
    }
    public void ChangeStoryTitle()
    {
        CreateXML();
    }
    void CreateXML()
    {
        StreamWriter SW;
        // The file is deleted and recreated, so each call writes the whole document from scratch.
        FileInfo FI = new FileInfo(Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + DirInfo.Name + "/StoryData.xml");
        if (!FI.Exists)
        {
            SW = FI.CreateText();
        }
        else
        {
            FI.Delete();
            SW = FI.CreateText();
        }

        //reset
        if (string.IsNullOrEmpty(Tag1))
        {
            // Empty tags become "None" and an empty language falls back to EditorCore.Language.
            // The fields keep these defaults after the save.
            Tag1 = "None";
        }
        if (string.IsNullOrEmpty(Tag2))
        {
            Tag2 = "None";
        }
        if (string.IsNullOrEmpty(CurLanguage))
        {
            CurLanguage = EditorCore.Language;
        }
        // Text fields and tags are URL-escaped, not XML-escaped: a space becomes "+" and "&"
        // becomes "%26", so readers must URL-decode them. Language is converted by
        // LanguageStringForServer; LastUpdate, isHide and SID are inserted unescaped.
        string aXML = @"<Story><StoryTitle>" + WWW.EscapeURL(Name.text) +
                    "</StoryTitle><Description>" + WWW.EscapeURL(Description.text) +
                    "</Description><DescriptionShort>" + WWW.EscapeURL(DescriptionShort.text) +
                    "</DescriptionShort><CoverPath>" + WWW.EscapeURL(CoverPath) +
                    "</CoverPath><Tag1>" + WWW.EscapeURL(Tag1) +
                    "</Tag1><Tag2>" + WWW.EscapeURL(Tag2) +
                    "</Tag2><Language>" + EditorCore.LanguageStringForServer(CurLanguage) +
                    "</Language><LastUpdate>" + LastUpdate.text +
                    "</LastUpdate><isHide>" + isHide +
                    "</isHide><SID>" + SID + "</SID></Story>";
        Debug.Log(aXML);
        if(isHide == "0")
        {
            // LastUpdate.text has already been written into aXML above. The publish label set here
            // is therefore what the next save writes.
            LastUpdate.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Publish");
        }
        else
        {
            LastUpdate.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Not_Publish");            
        }
        SW.Write(aXML);
        // Close flushes the written text and releases the file.
        SW.Close();
    }
    public void SaveStory()
    {
        CreateXML();
        SaveCover();
    }

    public void GotoThisStory()//Entering Story
    {
        // All three text fields must be non-empty. The first empty one shows the fill-up message
        // and stops before GoIntoStory.
        if (string.IsNullOrEmpty(Name.text))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_FillUptheForm"), true, 2f);
            return;
        }
        if (string.IsNullOrEmpty(Description.text))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_FillUptheForm"), true, 2f);
            return;
        }
        if (string.IsNullOrEmpty(DescriptionShort.text))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_FillUptheForm"), true, 2f);
            return;
        }
        ProjectManager.PM.GoIntoStory(gameObject.GetComponent<StoryData>());
    }

    public void DeleteStory()
    {
        ProjectManager.PM.DeleteStory(gameObject.GetComponent<StoryData>());
    }

    public void DeleteOnLocal()
    {
        // ConfirmDeleteOnLocal is registered as the answer handler both through ShowConfirmMessage
        // and through boolDelegate, and the warning text is set afterwards.
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(ConfirmDeleteOnLocal);
        SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage(LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_DeleteStoryWarning"));
        SingletonMonoBehaviour<MessageSystem>.Instance.boolDelegate = ConfirmDeleteOnLocal;

    }

    public void ConfirmDeleteOnLocal(bool Agree)
    {
        Debug.Log(Agree);
        if (Agree == true)
        {
            // SID is cleared first, so SaveStory writes an empty SID into the XML before the entry
            // goes to ProjectManager.DeleteStory.
            SID = string.Empty;
            SaveStory();
            DeleteStory();
        }
    }

    public void DeleteOnWeb()
    {
        // Three checks run in order: the story must exist on the server, it must not be published,
        // and ProjectManager must report zero episodes. Each failure shows a message and returns.
        if(string.IsNullOrEmpty(SID))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Not created online yet", true, 2f);
            return;
        }
        if(isHide == "0")
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Can't delete a story which has published episode", true, 2f);
            return;
        }
        if (ProjectManager.PM.GetEpisodeCount(gameObject.GetComponent<StoryData>()) > 0) 
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("To Delete this story please delete all episodes under this story. ", true, 2f);
            return;
        }

        
        StartCoroutine(RunDeleteOnWeb());
    }

    //Editor Language

    public void OpenLanguageSelect()
    {
        LanguageSelection.LanguageReciever = gameObject;
        LanguageSelection.gameObject.SetActive(true);
    }

    public void GetLanguageFromSelection(string nLanguage)
    {
        // Picking the current language does nothing. A change resets both tags and their labels to
        // the localized none text, because the tag pickers are opened with this language as
        // TagLanguage.
        if(nLanguage == CurLanguage)
        {
            return;
        }
        CurLanguage = nLanguage;
        BtnLanguage.Txt.text = nLanguage;
        //reset tags
        Tag1 = LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_Tag_None"); ;
        Tag2 = LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_Tag_None"); ;
        BtnTag1.Txt.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_Tag_None");
        BtnTag2.Txt.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_Tag_None");

    }

    public void OpenTag1Select()
    {
        // The receiver and TagLanguage must be set before Open. This method passes slot 1;
        // OpenTag2Select passes 2.
        TagSelection.TagReciever = this.gameObject;
        TagSelection.TagLanguage = EditorCore.LanguageStringForServer(CurLanguage);
        TagSelection.Open(1);
    }

    public void GetTag1FromSelection(string nTag)
    {
        BtnTag1.Txt.text = nTag;
        Tag1 = nTag;
        
    }
    public void OpenTag2Select()
    {
        TagSelection.TagReciever = this.gameObject;
        TagSelection.TagLanguage = EditorCore.LanguageStringForServer(CurLanguage);
        TagSelection.Open(2);
    }
    public void GetTag2FromSelection(string nTag)
    {
        BtnTag2.Txt.text = nTag;
        Tag2 = nTag;
        
    }


    //Web Function
    public IEnumerator RunSetLanguage()
    {
        // Runs the same server edit as RunEditOnWeb but shows no messages; on failure nothing is
        // saved locally.
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SetSeriesInfo_Edit(gameObject.GetComponent<StoryData>(), (value) =>
        {
            Result = value;
        }));
        Debug.Log(Result["Status"].ToString());
        if (Result["Status"].ToString() == "Success")
        {
            SaveStory();
        }
    }
    public IEnumerator RunDeleteOnWeb()
    {
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.DeleteSeries(gameObject.GetComponent<StoryData>() , (value) =>
        {
            Result = value;
        }));
        Debug.Log(Result["Status"].ToString());
        if (Result["Status"].ToString() == "Success")
        {
            // SID is cleared only after the server confirms the delete. On failure the entry stays
            // and no message is shown.
            SID = string.Empty;//Reset value
            DeleteStory();
        }
    }
    
    
    



    public void ClipboardToTitle()
    {
    }

    public void ClipboardToDescription()
    {
    }
    public void ClipboardToShortDescription()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void InputFieldValueChanged(InputField IF)
    {
        // Tints the text bluish while it is being edited; InputFieldValueSubmited restores dark
        // grey.
        IF.textComponent.color = new Color(0.5f, 0.5f, 0.8f, 1f);
    }
    public void InputFieldValueSubmited(InputField IF)
    {
        IF.textComponent.color = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
