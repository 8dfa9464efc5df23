/*
 * Drives one episode row in the project editor and keeps three copies of the episode in step: the
 * UI controls, the local episode folder with its cover file and EpData.xml, and the server record
 * reached through ComicServer. Each server action is a coroutine that yields on one ComicServer
 * call, receives a JsonData reply through a callback and branches on its Status. A new episode is
 * created online first, which assigns EID, and later saves go through the edit path. Publishing
 * passes a chain of checks and a confirmation, then saves locally, pushes the episode as published
 * and pushes the parent story. Statistics, comment counts and click counts are pulled on demand
 * into the linked EpisodeStatistics panel and the comment button label.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds both the controls of one episode row and the episode's persisted state; CreateXML
/// serializes most of these fields, and several ComicServer calls receive the whole component.
/// </summary>
public class EpisodeData : MonoBehaviour
{
    public Text EpisodeNum;
    public InputField Name;
    public InputField AuthorMurmur;
    public InputField ExternalLinkDescription;
    public InputField ExternalLinkURL;
    public InputField Price;
    public RectTransform rectTransform;
    /// <summary>
    /// Local episode folder; its Name is the path segment SaveCover and CreateXML use under
    /// ACProject/CurAID/CurStoryName, and ChangeEpisodeTitle renames it.
    /// </summary>
    public DirectoryInfo DirInfo;
    public Text TextInfo;
    public StoryData StoryBelongs;
    public Image Cover;
    public Sprite DefaultCover;
    public int Volume;
    /// <summary>
    /// Cover path as handed over by the picker; every use drops its first seven characters before
    /// touching the file system, so it must carry that prefix.
    /// </summary>
    public string CoverPath;
    public Toggle Toggle_Donate;
    public Button BtnPublish;
    public Button BtnDelete;
    public Button BtnComment;
    
    public Toggle ExteranalLink_Enable;
    /// <summary>
    /// Chooses which server edit call RunEditOnWeb makes and blocks DeleteOnWeb; within this class
    /// only ConfirmPublish sets it to true.
    /// </summary>
    public bool isPublished;
    public Text Text_ReleaseDate;
    /// <summary>
    /// Must be true before PublishEID lets publishing go on; this class only reads it and writes it
    /// into the XML.
    /// </summary>
    public bool isUploaded;
    public string ModifiedTime;
    /// <summary>
    /// Kept as text; when set here it has the form yyyy-MM-dd, and RunShowEpisodeStatistics parses
    /// it back to a date to measure how many days the statistics span.
    /// </summary>
    public string ReleaseDate;
    /// <summary>
    /// Comment list filled by RunShowEpisodeStatistics and handed to the comment viewer; the
    /// comment button counts are derived from its size.
    /// </summary>
    public CommentData curCommentData = new CommentData();

    /// <summary>
    /// Server episode id; empty means the episode does not exist online yet, which sends
    /// CreateOnWeb to creation and makes DeleteOnWeb refuse.
    /// </summary>
    public string EID = string.Empty;
    /// <summary>
    /// Id of the server-side click counter event; RunEditOnWeb creates the event when this is
    /// empty, and RunGetEventCount is started only when it is set.
    /// </summary>
    public string EventID;
    public Text Text_ClickCount;
    public EpisodeStatistics _EpisodeStatistics;
    /// <summary>
    /// After a successful publish, true sets the story's isHide to "0" and false sets it to "1"
    /// before the story is pushed to the server.
    /// </summary>
    public bool PublishStory= true;
    /// <summary>
    /// Gates controls by user class: A and S see the price and external-link controls, B sees the
    /// link controls without the price, and any other class has the link controls hidden while
    /// Price keeps whatever active state the scene gave it.
    /// </summary>
    private void Start()
    {
        if (ProjectManager.PM.UserClass == "B" || ProjectManager.PM.UserClass == "A" || ProjectManager.PM.UserClass == "S")
        {
            if (ProjectManager.PM.UserClass=="A" || ProjectManager.PM.UserClass == "S")
            {
                Price.gameObject.SetActive(true);
            }
            else
            {
                Price.gameObject.SetActive(false);
            }
            ExternalLinkDescription.gameObject.SetActive(true);
            ExternalLinkURL.gameObject.SetActive(true);
            ExteranalLink_Enable.gameObject.SetActive(true);
        }
        else
        {
            ExternalLinkDescription.gameObject.SetActive(false);
            ExternalLinkURL.gameObject.SetActive(false);
            ExteranalLink_Enable.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reads the Statistics info of the counter event named by EventID and writes its Count to the
    /// click label after the yield, whatever the status; reading Count from a reply that lacks it
    /// throws, as the indexer does in CreateXML.
    /// </summary>
    IEnumerator RunGetEventCount()
    {
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.GetEventInfo(EventID,"Statistics",delegate (JsonData value) 
        {
            Result = value;
        }));
        Text_ClickCount.text = "Clicks:"+Result["Count"].ToString();
    }
    /// <summary>
    /// Hands this component to the material picker PF as the episode-cover target and swaps the
    /// project manager out for the picker; GetCover is the return step, and it shows the project
    /// manager again.
    /// </summary>
    public void SelectCover()
    {
        UnityEngine.Debug.Log("Select Cover");
        EditorCore.Instance().PF.TargetMatType = MatType.EpisodeCover;
        EditorCore.Instance().PF.TargetEpisodeData = this.gameObject.GetComponent<EpisodeData>();
        EditorCore.Instance().PF.gameObject.SetActive(true);
        ProjectManager.PM.gameObject.SetActive(false);

    }
    public void GetCover(PreviewData PD)
    {
        ProjectManager.PM.gameObject.SetActive(true);
        
        StartCoroutine(RunGetCover(PD));
    }
    /// <summary>
    /// The sprite and CoverPath are set before the upload so the row shows the pick at once; on
    /// failure both are cleared, which leaves Cover.sprite null rather than DefaultCover, and
    /// OnPublishValueChange treats null as no cover.
    /// </summary>
    IEnumerator RunGetCover(PreviewData PD)
    {
        EditorCore.Instance().PF.TargetStoryData = null;
        Cover.sprite = PD.m_sprite;
        CoverPath = PD.FilePath;
        JsonData Result = new JsonData();
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Uploading Episode Cover.", false, 2);
        // Uploads from the local path with the seven-character prefix removed, keyed by the parent
        // story's SID and this EID.
        yield return StartCoroutine(ComicServer.instance.UploadEpisodeCover(CoverPath.Remove(0, 7), StoryBelongs.SID, EID, delegate (JsonData value) {
            Result = value;
        }));
        if (Result["Status"].ToString()== "Success")
        {
            // Only a successful upload copies the file into the project folder.
            SaveCover();
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("Editor_Info_UploadCompleted"), true, 2);
        }
        else
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("Editor_Info_UploadFailed")+Result["Message"].ToString(), true, 2);
            CoverPath = string.Empty; 
            Cover.sprite = null;
        }
       
    }

    
    /// <summary>
    /// Copies the picked file into the episode folder as EpisodeCover plus the source extension and
    /// overwrites any earlier copy of that name; a .png pick becomes EpisodeCover.png, and an
    /// earlier EpisodeCover.jpg stays beside it.
    /// </summary>
    public void SaveCover()
    {
        FileInfo CoverInfo = new FileInfo(CoverPath.Remove(0, 7));
        UnityEngine.Debug.Log(CoverInfo.Name);
        UnityEngine.Debug.Log(CoverInfo.Extension);
        UnityEngine.Debug.Log(CoverInfo.FullName);
        FileInfo EpisodeCover = new FileInfo(Application.dataPath + "/ACProject/" + EditorCore.Instance().CurAID + "/" + EditorCore.Instance().CurStoryName + "/" + DirInfo.Name + "/EpisodeCover"+ CoverInfo.Extension);
        File.Copy(CoverPath.Remove(0, 7), EpisodeCover.FullName, true);
    }
    /// <summary>
    /// Renames the episode folder to the current Name text by putting the new name in place of the
    /// old folder name within the full path; when the two already match it returns before touching
    /// the disk.
    /// </summary>
    public void ChangeEpisodeTitle()
    {
        string DirFullPath = DirInfo.FullName;
        
        if (DirInfo.Name == Name.text)
        {
            return;
        }
        DirFullPath = DirFullPath.Replace(DirInfo.Name, Name.text);
        UnityEngine.Debug.Log(DirFullPath);
        Directory.Move(DirInfo.FullName, DirFullPath);
    }

    /// <summary>
    /// Local removal is left to ProjectManager; RunCreateOnWeb calls this when the server rejects a
    /// create or an edit, and RunDeleteOnWeb calls it after a server delete succeeds.
    /// </summary>
    public void DeleteEpisode()
    {
        ProjectManager.PM.DeleteEpisode(this.GetComponent<EpisodeData>());
    }

    /// <summary>
    /// Rewrites EpData.xml in the episode folder from the current UI and fields. The file is
    /// deleted and recreated rather than appended to, so each save leaves a single Episode element.
    /// User-typed text is URL-escaped, so characters such as &lt; and &amp; are percent-encoded,
    /// while EID, Volume, the flags, EventID, ReleaseDate and LastUpdate go in as raw text.
    /// </summary>
    private void CreateXML()
    {
        UnityEngine.Debug.Log("EpisodeDirName : " + DirInfo.Name);
        StreamWriter sr;
        FileInfo EpData_Info = new FileInfo(Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/" + DirInfo.Name + "/EpData.xml");

        if (!EpData_Info.Exists)
        {
            sr = EpData_Info.CreateText();
        }
        else
        {
            EpData_Info.Delete();
            sr = EpData_Info.CreateText();
        }
        // TextInfo briefly holds the last-update stamp so that stamp lands in both the TextInfo
        // and LastUpdate elements; it is cleared again once the file is written.
        TextInfo.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Label_LastUpdate")+System.DateTime.Now.ToString();
        // This layout, which has Price and no link or donate fields, reaches disk only for class C
        // and R users, because every other class gets the second layout below. ReleaseDate is a
        // string, so the date format specifier has no effect and its text is written unchanged.
        string Episode =
          "<Episode>" +
          "<EpisodeName>" + WWW.EscapeURL(Name.text) + "</EpisodeName>" +
          "<AuthorMurmur>" + WWW.EscapeURL(AuthorMurmur.text) + "</AuthorMurmur>" +
          "<TextInfo>" + WWW.EscapeURL(TextInfo.text) + "</TextInfo>" +
          "<EID>" + EID + "</EID>" +
          "<Volume>" + Volume.ToString() + "</Volume>" +
          "<Published>" + isPublished.ToString() + "</Published>" +
          "<ExternalLink_Enable>" + ExteranalLink_Enable.isOn.ToString() + "</ExternalLink_Enable>" +
          "<EventID>" + EventID.ToString() + "</EventID>" +
          "<Uploaded>" + isUploaded.ToString() + "</Uploaded>" +
        "<ReleaseDate>" + string.Format("{0:yyyy-MM-dd}", ReleaseDate) + "</ReleaseDate>" +
        "<LastUpdate>" + TextInfo.text + "</LastUpdate>" +
        "<Price>" + Price.text + "</Price>" +
          "</Episode>";

        // For other classes Name may be a JSON object carrying Description,
        // ExternalLinkDescription, ExternalLinkURL, Donate and, optionally, EventID; it is
        // unpacked into the separate controls first, so the saved name becomes the plain
        // Description.
        if (ProjectManager.PM.UserClass != "C" && ProjectManager.PM.UserClass != "R")
        {
            if(ComicServer.instance.IsJsonObject(Name.text))
            {
                JsonData ParseTitle = JsonMapper.ToObject(Name.text);
                Name.text = ParseTitle["Description"].ToString();
                ExternalLinkDescription.text = ParseTitle["ExternalLinkDescription"].ToString();
                ExternalLinkURL.text = ParseTitle["ExternalLinkURL"].ToString();
                Toggle_Donate.isOn = bool.Parse(ParseTitle["Donate"].ToString());
                // EventID is optional in that JSON; LitJson throws KeyNotFoundException for a
                // missing key, which is logged and leaves EventID as it was.
                try
                {
                    EventID = ParseTitle["EventID"].ToString();
                }
                catch (KeyNotFoundException e)
                {
                    Debug.LogWarning("No EventID Key : " + e);
                }
            }
            // Replaces the first layout entirely: it adds the escaped link texts and the Donate
            // flag and leaves Price out.
            Episode =
        "<Episode>" +
        "<EpisodeName>" + WWW.EscapeURL(Name.text) + "</EpisodeName>" +
        "<AuthorMurmur>" + WWW.EscapeURL(AuthorMurmur.text) + "</AuthorMurmur>" +
        "<TextInfo>" + WWW.EscapeURL(TextInfo.text) + "</TextInfo>" +
        "<ExternalLinkDescription>" + WWW.EscapeURL(ExternalLinkDescription.text) + "</ExternalLinkDescription>" +
        "<ExternalLinkURL>" + WWW.EscapeURL(ExternalLinkURL.text) + "</ExternalLinkURL>" +
          "<EID>" + EID + "</EID>" +
          "<Volume>" + Volume.ToString() + "</Volume>" +
          "<Published>" + isPublished.ToString() + "</Published>" +
          "<EventID>" + EventID.ToString() + "</EventID>" +
          "<ExternalLink_Enable>" + ExteranalLink_Enable.isOn.ToString() + "</ExternalLink_Enable>" +
          "<Uploaded>" + isUploaded.ToString() + "</Uploaded>" +
        "<ReleaseDate>" + string.Format("{0:yyyy-MM-dd}", ReleaseDate) + "</ReleaseDate>" +
        "<Donate>" + Toggle_Donate.isOn.ToString() + "</Donate>" +
        "<LastUpdate>" + TextInfo.text + "</LastUpdate>" +
          "</Episode>";

        }

        

        // CreateText opened the file fresh, so no earlier content survives, and Close flushes the
        // text to disk.
        sr.Write(Episode);
        sr.Close();
        TextInfo.text = string.Empty;
        // Unpublished episodes get the not-published button label and have TextInfo hidden;
        // published ones get the published label and keep TextInfo visible, though it is empty
        // after the line above.
        if (!isPublished)
        {
            BtnPublish.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Btn_Not_Publish");
            TextInfo.gameObject.SetActive(false);
        }
        else
        {
            BtnPublish.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Btn_Publish");
        }
        

    }

    /// <summary>
    /// Every local save in this class goes through here to CreateXML.
    /// </summary>
    public void SaveEpisode()
    {
        CreateXML();
    }

    public void EditEpisode()
    {
            ProjectManager.PM.GoIntoEpisode(this.GetComponent<EpisodeData>());
    }
    /// <summary>
    /// Turns off Button components on direct children only; buttons nested deeper in the row stay
    /// interactable.
    /// </summary>
    public void DisableBtns()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).GetComponent<Button>())
            {
                transform.GetChild(i).GetComponent<Button>().interactable = false;
            }
        }

    }
    /// <summary>
    /// Does nothing unless both this episode and its story have a sprite. Both branches start
    /// RunEditOnWeb with Publish left at false, so the server call made depends on isPublished and
    /// not on the toggle's value.
    /// </summary>
    public void OnPublishValueChange(bool Publish)
    {
        if (Cover.sprite == null)
        {
            return;
        }
        if (StoryBelongs.Cover.sprite == null)
        {
            return;
        }
        Debug.Log("OnPublishValueChange");
        if (Publish)
        {
            StartCoroutine(RunEditOnWeb());
        }
        else
        {
            StartCoroutine(RunEditOnWeb());
        }

    }
    /// <summary>
    /// The checks run in order and stop at the first failure with a message: episode cover not the
    /// default, story cover not the default, a non-blank name, an earlier upload, and no
    /// PublishLock on the project manager. Only then is a confirmation shown, and its yes or no
    /// answer comes back through ConfirmPublish.
    /// </summary>
    public void PublishEID()
    {
        if (Cover.sprite == DefaultCover)
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("This episode don't have cover yet",true,2);
            return;
        }
        if (StoryBelongs.Cover.sprite == StoryBelongs.DefaultCover)
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("This story don't have cover yet", true, 2);
            return;
        }
        if (string.IsNullOrEmpty(Name.text.Trim()))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("Please fill up the form to continue."), true, 2);
            return;
        }

        if (string.IsNullOrEmpty(Name.text.Trim()))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("Please fill up the form to continue."), true, 2);
            return;
        }
        if (!isUploaded)
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("To publish a this Episode,You must upload this episode first ", true, 2);
            return;
        }
        if (ProjectManager.PM.PublishLock)
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Please fill up the form on "+ LanguageManager.Instance.GetLocalizedString_String("StoryHead_Btn_Profile") , true, 2);
            return;
        }

        SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(ConfirmPublish);
        SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage(LanguageManager.Instance.GetLocalizedString_String("Episode_Info_PublishWarining"));
        SingletonMonoBehaviour<MessageSystem>.Instance.boolDelegate = ConfirmPublish;
    }
    /// <summary>
    /// On yes, marks the episode published and stamps today's UTC date as yyyy-MM-dd before saving,
    /// so the XML SaveEpisode writes already carries both; RunEditOnWeb(true) then takes its
    /// published branch. A no answer changes nothing.
    /// </summary>
    public void ConfirmPublish(bool publish)
    {
        Debug.Log(publish);
        if (publish == true)
        {
            isPublished = true;
           
            ReleaseDate = string.Format("{0:yyyy-MM-dd}", System.DateTime.UtcNow);

            SaveEpisode();
            StartCoroutine(RunEditOnWeb(publish));
        }
        else
        {
        }
    }

    

    /// <summary>
    /// Requires the parent story to exist online with a non-empty SID. Price is range-checked
    /// unless it is exactly "0": empty text passes, "30" is rejected as below 50, "20000" as above
    /// 10000, and "50" through "10000" pass. An episode that already has an EID is saved through
    /// RunEditOnWeb instead of being created again.
    /// </summary>
    public void CreateOnWeb()
    {
        if (string.IsNullOrEmpty(StoryBelongs.SID))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Story not created yet\nplease create story first", true, 2);
            return;
        }
		if(Price.text!="0")
		{
        if (!string.IsNullOrEmpty(Price.text) && int.Parse(Price.text) < 50)
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Info_PriceLower50"), true, 2);
            return;
        }
        if (!string.IsNullOrEmpty(Price.text) && int.Parse(Price.text) > 10000)
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Info_PriceHigher100"), true, 2);
            return;
        }
		}
        if (!string.IsNullOrEmpty(EID))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Info_Saved"), true, 2);
            StartCoroutine(RunEditOnWeb());
            return;
        }

        StartCoroutine(RunCreateOnWeb());
    }
    /// <summary>
    /// Pushes the episode's current state to the server. The Publish flag is forwarded only on the
    /// published path, where it also refreshes the release date label; unpublished episodes go
    /// through the hide variant of the edit call.
    /// </summary>
    public IEnumerator RunEditOnWeb(bool Publish = false)
    {
        
        JsonData Result = new JsonData();

        // A JSON-object name is unpacked as in CreateXML, though Donate and EventID are not read
        // from it here.
        if (ProjectManager.PM.UserClass != "C" && ProjectManager.PM.UserClass != "R")
        {
            if (ComicServer.instance.IsJsonObject(Name.text))
            {
                JsonData EpisodeDescription = JsonMapper.ToObject(Name.text);
                Name.text = EpisodeDescription["Description"].ToString();
                ExternalLinkDescription.text = EpisodeDescription["ExternalLinkDescription"].ToString();
                ExternalLinkURL.text = EpisodeDescription["ExternalLinkURL"].ToString();
            }
            // A missing EventID gets a counter event named from the EID, passed as both arguments:
            // EID 42 gives EID_42_ExLinkCounter. The new id is kept only when creation reports
            // Success, and the edit below goes ahead either way.
            if (string.IsNullOrEmpty(EventID))
            {
                yield return StartCoroutine(ComicServer.instance.CreateEvent("EID_" + EID + "_ExLinkCounter", "EID_" + EID + "_ExLinkCounter", delegate (JsonData value)
                {
                    Result = value;
                }));
                Debug.Log(Result.ToString());
                if (Result["Status"].ToString() == "Success")
                {
                    EventID = Result["EventID"].ToString();
                }
            }
           
        }
        // Result is reused, so the Status read below comes from the edit call and not from event
        // creation.
        if (isPublished)
        {
            yield return StartCoroutine(ComicServer.instance.SetEpisodeInfo_Edit(this.GetComponent<EpisodeData>(), delegate (JsonData value)
             {
                 Result = value;
             },Publish));

            if (Result["Status"].ToString() == "Success")
            {
                Debug.Log("EID :" + EID);
                // SaveEpisode runs before ReleaseDate is refreshed below, so the XML keeps the
                // date ConfirmPublish stored; on that path both values are today's UTC date.
                SaveEpisode();
                if (Publish)
                {
                    ReleaseDate = string.Format("{0:yyyy-MM-dd}", DateTime.UtcNow);
                    // Trims a time part after T if the text has one. TextInfo was emptied by the
                    // SaveEpisode above, so the part of the label after the slash is empty.
                    if (ReleaseDate.Contains("T"))
                    {
                        Text_ReleaseDate.text = "ReleaseDate : " + ReleaseDate.Remove(ReleaseDate.IndexOf('T')) + "  /  " + TextInfo.text;
                    }
                    else
                    {
                        Text_ReleaseDate.text = "ReleaseDate : " + ReleaseDate + "  /  " + TextInfo.text;
                    }
                }
                // After a successful publish the button is disabled, the story's isHide is set
                // from PublishStory, and the story push and first-comment flag are started without
                // waiting, so both run alongside each other.
                BtnPublish.interactable = false;
                if (PublishStory)
                {
                    StoryBelongs.isHide = "0";
                }
                else
                {
                    StoryBelongs.isHide = "1";
                }
                StartCoroutine(AutoPublishStory());
                StartCoroutine(SetFirstComment());
            }
            else
            {
                SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(Result["Message"].ToString(), true, 2);
            }
        }
        else
        {
            yield return StartCoroutine(ComicServer.instance.SetEpisodeInfo_Edit_Hide(this.GetComponent<EpisodeData>(), delegate (JsonData value)
            {
                Result = value;
            }));

            if (Result["Status"].ToString() == "Success")
            {
                Debug.Log("EID :" + EID);
                SaveEpisode();
            }
            else
            {
                SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(Result["Message"].ToString(), true, 2);
            }
        }
        
    }
    /// <summary>
    /// Sends AuthorMurmur as the episode's first-comment flag; the outcome is only logged and
    /// nothing is retried.
    /// </summary>
    IEnumerator SetFirstComment()
    {
        
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SetFlag_Episode_Comment(EID ,AuthorMurmur.text, delegate (JsonData value)
        {
            Result = value;
        }));

        if (Result["Status"].ToString() == "Success")
        {
            Debug.Log("Set EID " + EID + " FirstComment :" + AuthorMurmur.text);
        }
        else
        {
            Debug.Log("Failed to Set EID " + EID + " FirstComment :" + AuthorMurmur.text);
        }
    }
    /// <summary>
    /// With no EID the server creates the episode and its returned ID becomes EID; with an EID the
    /// episode is edited as unpublished and EID is overwritten from the reply's ID. On success the
    /// XML is saved; on failure a message shows and the local episode is removed through
    /// DeleteEpisode.
    /// </summary>
    public IEnumerator RunCreateOnWeb()
    {
        JsonData Result = new JsonData();

        if (string.IsNullOrEmpty(EID))
        {
            Debug.Log("Create Episode");
            yield return StartCoroutine(ComicServer.instance.SetEpisodeInfo_Create(this.GetComponent<EpisodeData>(), delegate (JsonData value)
            {
                Result = value;
            }));

            if (Result["Status"].ToString() == "Success")
            {
                EID = Result["ID"].ToString();
                Debug.Log("EID :" + EID);
                SaveEpisode();
            }
            else
            {
                SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Info_Created"), true, 2);
                DeleteEpisode();
            }
        }
        else
        {
            Debug.Log("Save Episode");
            yield return StartCoroutine(ComicServer.instance.SetEpisodeInfo_Edit(this.GetComponent<EpisodeData>(), delegate (JsonData value)
            {
                Result = value;
            },false));

            if (Result["Status"].ToString() == "Success")
            {
                EID = Result["ID"].ToString();
                Debug.Log("Saved Episode EID :" + EID);
                SaveEpisode();

            }
            else
            {
                SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Info_Created"), true, 2);
                DeleteEpisode();
            }


        }
    }

    /// <summary>
    /// Refuses, each time with a message, when the story has no SID, when the episode is published,
    /// or when it has no EID; only an unpublished episode that exists online reaches the server
    /// delete.
    /// </summary>
    public void DeleteOnWeb()
    {
        if (string.IsNullOrEmpty(StoryBelongs.SID))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Story not created yet\nplease create story first.", true, 2);
            return;
        }
        if (string.IsNullOrEmpty(StoryBelongs.SID))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Story not created yet\nplease create story first.", true, 2);
            return;
        }
        if (isPublished)
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Info_CantDeleteEpisode"), true, 2);
            return;
        }
        if (string.IsNullOrEmpty(EID))
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Not created online yet", true, 2);
            return;
        }
        StartCoroutine(RunDeleteOnWeb());
    }

    /// <summary>
    /// The Deleting message shows before the call. On Success EID is cleared before local removal;
    /// a Failed status shows the server's message, and any other status shows nothing.
    /// </summary>
    public IEnumerator RunDeleteOnWeb()
    {
        JsonData Result = new JsonData();
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Deleting...", true, 2);

        yield return StartCoroutine(ComicServer.instance.DeleteEpisode(this.GetComponent<EpisodeData>(), delegate (JsonData value)
        {
            Result = value;
        }));

        if (Result["Status"].ToString() == "Success")
        {
            EID = string.Empty;
            DeleteEpisode();
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Delete success", true, 2);
        }
        else if (Result["Status"].ToString() == "Failed")
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Failed to Delete : " + Result["Message"].ToString(), true, 2);
        }
    }
    /// <summary>
    /// Sends the parent story, including the isHide value RunEditOnWeb just set, and saves it
    /// locally only if the server accepts it.
    /// </summary>
    public IEnumerator AutoPublishStory()
    {
        JsonData Result = new JsonData();


        yield return StartCoroutine(ComicServer.instance.SetSeriesInfo_Edit(StoryBelongs, delegate (JsonData value) { Result = value; }));
        if (Result["Status"].ToString() == "Success")
        {
            StoryBelongs.SaveStory();
        }
    }
    /// <summary>
    /// Shows the viewer with the comments RunShowEpisodeStatistics cached, then records the count
    /// on the server, which RunShowEpisodeStatistics later compares against the list size.
    /// </summary>
    public void OpenCommentViewer()
    {
        ProjectManager.PM._CommentViewer.gameObject.SetActive(true);
        ProjectManager.PM._CommentViewer.SetComments(curCommentData.Comments);
        StartCoroutine(RunSetLastCommentCount());
    }
    public IEnumerator RunSetLastCommentCount()
    {
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SetRegistryData_EID_CommentCount(this.GetComponent<EpisodeData>(), delegate (JsonData value)
        {
            Result = value;
        })); 

        if (Result["Status"].ToString() == "Success")
        {
            Debug.Log("Set EID : " + EID + " Comment Count to "+ curCommentData.Comments.Count);
            // Success and Failed update the label the same way, with one fewer than the list
            // holds: 4 cached comments read (3), and with 0 or 1 the label is left as it was. The
            // text written here has no star, so it replaces a starred label.
            if (curCommentData.Comments.Count - 1 > 0)
            {
                BtnComment.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Btn_ReadersMessage")+"(" + (curCommentData.Comments.Count - 1).ToString() + ")";
            }
        }
        else if (Result["Status"].ToString() == "Failed")
        {
            Debug.Log("Failed to Set EID : " + EID + " Comment Count to " + curCommentData.Comments.Count);
            if (curCommentData.Comments.Count - 1 > 0)
            {
                BtnComment.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Btn_ReadersMessage") + "(" + (curCommentData.Comments.Count - 1).ToString() + ")";
            }
        }
    }
    public void UploadEpisode()
    {
        SingletonMonoBehaviour<UploadManager>.Instance.InitUpload(this.GetComponent<EpisodeData>());
    }
    public void ClipboardToTitle()
    {
    }
    public void ClipboardToMurmur()
    {
    }

    public void ShowEpisodeStatistics()
    {
        StartCoroutine(RunShowEpisodeStatistics());
    }
    /// <summary>
    /// Runs up to four server reads in sequence, each overwriting Result: the latest statistics,
    /// the comment list, the stored comment count and, when more than seven days have passed since
    /// release, the seventh-day snapshot. Diff carries the day span from the first read to the
    /// last, and the click count is started separately at the end.
    /// </summary>
    IEnumerator RunShowEpisodeStatistics()
    {
        JsonData Result = new JsonData();
        double Diff = 0;
        string LatestDate = string.Empty;
        DateTime LatestDT=new DateTime();
        DateTime ReleaseDT = new DateTime();
        yield return StartCoroutine(ComicServer.instance.GetStatisticsData_Episode_Now(EID, delegate (JsonData value)
        {
            Result = value;
        }));
        Debug.Log(Result.ToJson());
        if (Result["Status"].ToString() == "Success")
        {
            if (Result["Data"].Count > 0)
            {
                // Only the first entry of Data is taken as the latest statistics.
                _EpisodeStatistics.NewData = Newtonsoft.Json.JsonConvert.DeserializeObject<EpisodeStatisticsData>(Result["Data"][0].ToJson());
                //計算因發布日差而錯開的統計資料 
                LatestDate = Result.ToJson().Remove(0, 10);
                LatestDate = LatestDate.Remove(8);
                //((20250514)) = "202505-14"
                LatestDate = LatestDate.Insert(6, "-");
                //((202505-14)) = "2025-05-14"
                LatestDate = LatestDate.Insert(4, "-");

                Debug.Log(LatestDate);
                LatestDT = Convert.ToDateTime(LatestDate);
                Debug.Log(ReleaseDate);
                // If ReleaseDate does not parse, ReleaseDT stays at DateTime's default, so Diff
                // becomes very large and the seventh-day step below still runs.
                try
                {
                    ReleaseDT = Convert.ToDateTime(ReleaseDate);
                }
                catch(FormatException e)
                {
                    Debug.Log("FormatExeption : "+e);
                }
                // Both dates are at midnight, so Diff is a whole day count: a latest stamp ten
                // days after release gives 10, which passes the check against 7.
                TimeSpan dateDiff = new TimeSpan(LatestDT.Ticks - ReleaseDT.Ticks);
                Diff = dateDiff.TotalDays;
                Debug.Log(Diff.ToString() + " Days");
                // Zero opens shows the empty state instead of the fetched numbers.
                if (_EpisodeStatistics.NewData.Opens!=0)
                {
                    _EpisodeStatistics.SetNewData(_EpisodeStatistics.NewData);
                }
                else
                {
                    _EpisodeStatistics.SetEmptyData();
                }
            }
        }
        else
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : " + Result["Message"].ToString(), true, 2);
        }

        yield return StartCoroutine(ComicServer.instance.GetFlagType_Comment(EID, delegate (JsonData value)
        {
            Result = value;
        }));
        if (Result["Status"].ToString() == "Success")
        {
            Debug.Log(Result["Data"].Count);
            // An empty list clears the comment percentage. Otherwise the button is shown, the list
            // is cached for the viewer, and the label first shows the full count before the
            // stored-count step below may rewrite it.
            if (Result["Data"].Count==0)
            {
                _EpisodeStatistics.Text_Comments.text = string.Empty;
            }
            else
            {
                BtnComment.gameObject.SetActive(true);
                _EpisodeStatistics.NewData.Comments = Result["Data"].Count;
                // The percentage leaves one comment out of the count and divides by opens: 5
                // comments over 200 opens gives 4 * 100 / 200 = 2.00%. With a single comment the
                // text is left untouched.
                if (_EpisodeStatistics.NewData.Comments > 1)
                {
                    _EpisodeStatistics.Text_Comments.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Btn_ReadersMessage") + " : " + string.Format("{0:F2}%", ((Result["Data"].Count - 1) * 100f) / _EpisodeStatistics.NewData.Opens);
                }
                curCommentData.Comments = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CommentSingle>>(Result["Data"].ToJson());
                BtnComment.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Btn_ReadersMessage") + "(" + Result["Data"].Count + ")";
            }                 
        }
        else
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : " + Result["Message"].ToString(), true, 2);
        }

        yield return StartCoroutine(ComicServer.instance.GetRegistryData_EID_CommentCount(this.GetComponent<EpisodeData>(), delegate (JsonData value)
        {
            Result = value;
        }));
        Debug.Log(Result.ToJson());
        if (Result["Status"].ToString() == "Success")
        {
            // A stored count lower than the cached list size marks the label with a star: stored 3
            // against 5 cached shows ✭ (4). Otherwise the plain label shows the list size minus
            // one.
            int serverCount = int.Parse(Result["Data"].ToString());
            if (curCommentData.Comments.Count - 1 > 0)
            {
                if (serverCount < curCommentData.Comments.Count)
                {
                    BtnComment.GetComponentInChildren<Text>().text = "✭ "+LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Btn_ReadersMessage") + "(" + (curCommentData.Comments.Count-1).ToString() + ")";
                }
                else
                {
                    BtnComment.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Btn_ReadersMessage") + "(" + (curCommentData.Comments.Count - 1).ToString() + ")";
                }
            }
        }
        else if (Result["Message"].ToString() == "Error: Data not found")
        {
            // No stored count yet is treated like the lower-count case and also gets the star; any
            // other failure shows the server message.
            if (curCommentData.Comments.Count - 1 > 0)
            {
                BtnComment.GetComponentInChildren<Text>().text = "✭ " + LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Btn_ReadersMessage") + "(" + (curCommentData.Comments.Count - 1).ToString() + ")";
            }
        }
        else
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : " + Result["Message"].ToString(), true, 2);
        }

        // The seventh-day snapshot is keyed by the release date plus six days in yyyyMMdd, so
        // release day counts as day one; it is fetched only once Diff exceeds seven.
        if (Diff>7)
        {
            string[] Datecode = new string[1] { string.Format("{0:yyyyMMdd}", ReleaseDT.AddDays(6))};
            yield return StartCoroutine(ComicServer.instance.GetStatisticsData_Episode_DateArray(EID,Datecode,delegate (JsonData value) { Result = value; }));
            Debug.Log(Result.ToJson());
            if (Result["Status"].ToString() == "Success")
            {
                // A Data payload of two characters or fewer is an empty JSON object or array, so
                // nothing is appended.
                if (Result["Data"].ToJson().Length > 2)
                {
                    Debug.Log(Result["Data"][string.Format("{0:yyyyMMdd}", ReleaseDT.AddDays(6))].ToJson());
                    EpisodeStatisticsData Day7 = Newtonsoft.Json.JsonConvert.DeserializeObject<EpisodeStatisticsData>(Result["Data"][string.Format("{0:yyyyMMdd}", ReleaseDT.AddDays(6))].ToJson());
                    // Day-seven figures are appended in brackets after the current ones. The likes
                    // text gets forwards over likes and the forwards text gets forwards over
                    // opens, each times 100, and a zero divisor gives (0%): 4 forwards over 50
                    // opens appends (8%).
                    _EpisodeStatistics.Text_Opens.text += "(" + Day7.Opens+")";
                    if (Day7.Likes != 0)
                    {
                        _EpisodeStatistics.Text_Likes.text += "(" + (Day7.Forwards * 100) / Day7.Likes + "%)";
                    }
                    else
                    {
                        _EpisodeStatistics.Text_Likes.text += "(0%)";
                    }
                    if (Day7.Opens != 0)
                    {
                        _EpisodeStatistics.Text_Forwards.text += "(" + (Day7.Forwards * 100) / Day7.Opens + "%)";
                    }
                    else
                    {
                        _EpisodeStatistics.Text_Forwards.text += "(0%)";
                    }
                }
                
            }
        }
        
        // Started without a yield, so the click count fills in after this coroutine has ended.
        if (!string.IsNullOrEmpty(EventID))
        {
            StartCoroutine(RunGetEventCount());
        }
    }

    

}
