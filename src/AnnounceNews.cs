/*
 * Shows a queue of news items in a popup, one at a time, using a picture button, a text field and
 * a close button. ApplyNewsInfoData takes the queue and shows the entry at CurNewsInfoDataNum.
 * Close advances to the next entry, and after the last one it releases the pictures, clears the
 * queue, sets isLoaded and hides the popup. An entry carrying client update info turns the popup
 * into an update notice, and a forced update hides the close button and opens the store page after
 * a delay. GoToLink acts on the current entry's AID, SID or URL, in that order of priority.
 * AuthorInfoData picks an author description to match the current language.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class AnnounceNews : MonoBehaviour
{
    public static AnnounceNews Instance;
    /// <summary>
    /// Items waiting to be shown; CurNewsInfoDataNum indexes the one on screen and is set back to 0
    /// whenever the popup is dismissed.
    /// </summary>
    public List<NewsInfoData> CurNewsInfoDatas;
    public int CurNewsInfoDataNum;
    public Text InfoText;
    public Button BtnPic;
    public Button Btn_Close;
    /// <summary>
    /// Becomes true once the user has closed through every queued item.
    /// </summary>
    public bool isLoaded;
    public string CurBundleVersion = string.Empty;
    // Use this for initialization
    void Start()
    {
        Instance = GetComponent<AnnounceNews>();
    }
    /// <summary>
    /// Falls back to a scene search when Start has not yet assigned Instance, and caches what it
    /// finds.
    /// </summary>
    public static AnnounceNews GetInstance()
    {
        if (Instance == null)
        {
            Instance = GameObject.FindObjectOfType<AnnounceNews>();
        }
        return Instance;
    }
    // Update is called once per frame
    void Update()
    {
        // Polls each frame so that a Picture assigned to the current entry after it was applied
        // still appears; a sprite that is already set is never replaced here.
        if (CurNewsInfoDatas.Count > 0 && BtnPic.image.sprite == null && CurNewsInfoDatas[CurNewsInfoDataNum].Picture != null)
        {
            BtnPic.image.sprite = CurNewsInfoDatas[CurNewsInfoDataNum].Picture;
            BtnPic.transform.localScale = Vector3.one;
            BtnPic.image.rectTransform.anchorMax = Vector2.one * 1;
            BtnPic.image.rectTransform.anchorMin = Vector2.one * 0;
            BtnPic.image.rectTransform.anchoredPosition = Vector2.zero;
            BtnPic.image.color = Color.white;
        }
    }
    /// <summary>
    /// Takes a new queue and shows the entry at the current index, acting on update flags; it
    /// activates the popup itself, unlike the overload without arguments.
    /// </summary>
    public void ApplyNewsInfoData(List<NewsInfoData> nNIDs)
    {
        this.gameObject.SetActive(true);
        CurNewsInfoDatas = nNIDs;

        // The index is not reset here, so it must fall inside the new list; an empty list throws
        // on this line.
        BtnPic.image.sprite = CurNewsInfoDatas[CurNewsInfoDataNum].Picture;
        ClientUpdateData Info = CurNewsInfoDatas[CurNewsInfoDataNum].GetClientUpdateInfo();
        // Only entries carrying client update info get the update treatment: the store link, the
        // tint and the localized update message.
        if (Info != null)
        {
            Debug.LogWarning(Info.UpdateVersion);
            Debug.LogWarning("isUpdate = " + Info.isUpdate);
            Debug.LogWarning("ForceUpdate = " + Info.ForceUpdate);
            // Overwrites the entry's own URL, so GoToLink opens the store page for an update entry
            // unless it also has an AID or SID.
            CurNewsInfoDatas[CurNewsInfoDataNum].URL = "https://play.google.com/store/apps/details?id=com.example.comicreader";

            GetComponent<Image>().color = new Color(1.0f, 0.6f, 0.06666667f, 1.0f);

            if (Info.isUpdate)
            {
                gameObject.SetActive(true);
                Debug.LogWarning("Update Open ");
            }
            // Hiding the close button is what Close later checks to tell a forced update apart
            // from a normal one.
            if (Info.ForceUpdate)
            {
                Btn_Close.gameObject.SetActive(false);
                StartCoroutine(GoToUpdateLink());
                Debug.LogWarning("ForceUpdate Open ");
            }

            InfoText.text = LanguageManager.Instance.GetLocalizedString_String("Login_Update_Message");
        }
        BtnPic.image.rectTransform.anchorMax = Vector2.one * 1;
        BtnPic.image.rectTransform.anchorMin = Vector2.one * 0;
        BtnPic.image.rectTransform.anchoredPosition = Vector2.zero;
        ResizeImg();
    }
    /// <summary>
    /// Re-shows the entry at the current index after Close has advanced it. Unlike the list
    /// overload, it neither activates the popup nor acts on isUpdate.
    /// </summary>
    public void ApplyNewsInfoData()
    {
        BtnPic.image.sprite = CurNewsInfoDatas[CurNewsInfoDataNum].Picture;
        ClientUpdateData Info = CurNewsInfoDatas[CurNewsInfoDataNum].GetClientUpdateInfo();
        if (Info != null)
        {
            CurNewsInfoDatas[CurNewsInfoDataNum].URL = "https://play.google.com/store/apps/details?id=com.example.comicreader";

            GetComponent<Image>().color = new Color(1.0f, 0.6f, 0.06666667f, 1.0f);
            InfoText.text = LanguageManager.Instance.GetLocalizedString_String("Login_Update_Message");
            if (Info.ForceUpdate)
            {
                Btn_Close.gameObject.SetActive(false);
                StartCoroutine(GoToUpdateLink());
            }
        }
        BtnPic.image.rectTransform.anchorMax = Vector2.one * 1;
        BtnPic.image.rectTransform.anchorMin = Vector2.one * 0;
        BtnPic.image.rectTransform.anchoredPosition = Vector2.zero;
    }
    public void ApplyNewsInfoData_Failed()
    {
        // Used when there is no news: it hides the opening panel and goes straight to Close, which
        // finishes at once when the queue is empty.
        Debug.Log("Closed by no News");
        OpeningPanel.Instance.gameObject.SetActive(false);
        BtnPic.image.rectTransform.anchorMax = Vector2.one * 1;
        BtnPic.image.rectTransform.anchorMin = Vector2.one * 0;
        BtnPic.image.rectTransform.anchoredPosition = Vector2.zero;
        ResizeImg();
        Close();
    }
    void ResizeImg()
    {


    }
    /// <summary>
    /// With an active close button, Close steps through the queue. With 3 items the index goes
    /// 0→1→2, and closing at index 2 (2 &lt; 2 is false) runs the cleanup. An empty queue gives 0
    /// &lt; −1, which is false, so it cleans up immediately.
    /// </summary>
    public void Close()
    {
        Debug.Log("Close News");
        // A hidden close button marks a forced update: instead of advancing, the store page is
        // opened again after the delay and the popup stays up.
        if (Btn_Close.gameObject.activeInHierarchy == false)
        {
            StartCoroutine(GoToUpdateLink());
            return;
        }
        if (CurNewsInfoDataNum < CurNewsInfoDatas.Count - 1)
        {
            CurNewsInfoDataNum += 1;
            ApplyNewsInfoData();
        }
        else
        {
            for (int i = 0; i < CurNewsInfoDatas.Count; i++)
            {
                // Clearing every Picture reference and the button sprite before UnloadUnusedAssets
                // lets those textures count as unused and be unloaded.
                CurNewsInfoDatas[i].Picture = null;
            }
            CurNewsInfoDatas.Clear();
            BtnPic.image.sprite = null;
            Resources.UnloadUnusedAssets();
            isLoaded = true;
            this.gameObject.SetActive(false);
            CurNewsInfoDataNum = 0;
        }
    }

    IEnumerator GoToUpdateLink()
    {
        // WaitForSeconds(0) still yields a frame, so the store page opens a frame plus about two
        // seconds after the coroutine starts.
        yield return new WaitForSeconds(0);
        yield return new WaitForSeconds(2);
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.comicreader");
    }
    /// <summary>
    /// Checks the current entry in a fixed order: AID first, then SID, then URL; an entry with none
    /// of them does nothing.
    /// </summary>
    public void GoToLink()
    {
        Debug.Log("1");
        if (!string.IsNullOrEmpty(CurNewsInfoDatas[CurNewsInfoDataNum].AID))
        {
            // Stores the AID as a URL-scheme string and lets the announce panel handle it. The
            // popup is then hidden without clearing the queue or setting isLoaded.
            PrefData.SetString(SaveStringsOptions.URL_ConvertedUrlScheme, "anicomic://?aid=" + CurNewsInfoDatas[CurNewsInfoDataNum].AID);
            PanelManager.Instance.AnnouceInfoPanel.CheckUrlScheme();
            CurNewsInfoDataNum = 0;
            this.gameObject.SetActive(false);
        }
        else if (!string.IsNullOrEmpty(CurNewsInfoDatas[CurNewsInfoDataNum].SID))
        {
            StartCoroutine(RunGetSeriesInfo(CurNewsInfoDatas[CurNewsInfoDataNum].SID));
        }
        else if (!string.IsNullOrEmpty(CurNewsInfoDatas[CurNewsInfoDataNum].URL))
        {
            Debug.Log("2");
            Application.OpenURL(CurNewsInfoDatas[CurNewsInfoDataNum].URL);
        }
    }

    /// <summary>
    /// Loads a series by SID and opens it in StoryInfoPanel. The series record comes first, then
    /// the open flag is set, and then episodes and author are fetched using the first list entry's
    /// AID.
    /// </summary>
    IEnumerator RunGetSeriesInfo(string SID)
    {
        LoadingObj_Client.Instance.StartLoading();
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.GetSeriesInfo_Single(SID, (value => Result = value)));
        yield return StartCoroutine(ComicServer.instance.SetFlag_Open_SID(SID));
        JsonData Result2 = new JsonData();
        // A failed reply or an empty list ends loading here and leaves the popup as it is.
        if (Result["Status"].ToString() != "Success" || Result["List"].Count == 0)
        {
            LoadingObj_Client.Instance.EndLoading();
            yield break;
        }
        // Episodes and author are both looked up by the AID of the first series entry; later
        // entries in List are ignored.
        yield return StartCoroutine(ComicServer.instance.GetEpisodeInfo(Result["List"][0]["AID"].ToString(), SID, value => Result2 = value));
        JsonData Result3 = new JsonData();
        yield return StartCoroutine(ComicServer.instance.GetSpecificAuthorInfo(Result["List"][0]["AID"].ToString(), value => Result3 = value));
        if (Result["Status"].ToString() == "Success")
        {
            PanelManager.Instance.StoryInfoPanel.SID = Result["List"][0]["ID"].ToString();
            PanelManager.Instance.StoryInfoPanel.Title = Result["List"][0]["Title"].ToString();
            PanelManager.Instance.StoryInfoPanel.Text_Title.text = PanelManager.Instance.StoryInfoPanel.Title;
            PanelManager.Instance.StoryInfoPanel.Language = Result["List"][0]["Language"].ToString();
            PanelManager.Instance.StoryInfoPanel.Description = Result["List"][0]["Description"].ToString();
            PanelManager.Instance.StoryInfoPanel.Tags = Result["List"][0]["Tags"].ToString();
            PanelManager.Instance.StoryInfoPanel.Price = Result["List"][0]["Price"].ToString();
            PanelManager.Instance.StoryInfoPanel.Hide = Result["List"][0]["Hide"].ToString();
            PanelManager.Instance.StoryInfoPanel.FileURL = Result["List"][0]["FileURL"].ToString();
            // int.Parse throws if Volumes is not a whole number, which stops the coroutine before
            // the panel is shown.
            PanelManager.Instance.StoryInfoPanel.Volumes = int.Parse(Result["List"][0]["Volumes"].ToString());
            if (PanelManager.Instance.StoryInfoPanel.Text_Volume)
            {
                PanelManager.Instance.StoryInfoPanel.Text_Volume.text = "Volumes : " + PanelManager.Instance.StoryInfoPanel.Volumes;
            }
            PanelManager.Instance.StoryInfoPanel.AID = Result["List"][0]["AID"].ToString();
            // A Description that is itself a JSON object is split into its Description and
            // ShortDescription fields, but only when no short description has been set yet.
            if (string.IsNullOrEmpty(PanelManager.Instance.StoryInfoPanel.DescriptionShort) && ComicServer.instance.IsJsonObject(PanelManager.Instance.StoryInfoPanel.Description))
            {
                JsonData DescriptionData = JsonMapper.ToObject(PanelManager.Instance.StoryInfoPanel.Description);
                PanelManager.Instance.StoryInfoPanel.Description = DescriptionData["Description"].ToString();
                PanelManager.Instance.StoryInfoPanel.DescriptionShort = DescriptionData["ShortDescription"].ToString();
            }
        }
        // The author's Information field is a JSON string, parsed a second time into
        // AuthorInfoData and then narrowed to the current language by InitDescriptionData.
        AuthorInfoData Info = JsonMapper.ToObject<AuthorInfoData>(Result3["Information"].ToString());
        Info.InitDescriptionData();
        Info.AID = PanelManager.Instance.StoryInfoPanel.AID;
        Info.FileURL = Result3["FileURL"].ToString();
        Info.Available = true;
        PanelManager.Instance.StoryInfoPanel.Text_Description.text = PanelManager.Instance.StoryInfoPanel.Description;
        PanelManager.Instance.StoryInfoPanel.Text_AuthorName.text = Info.Name;
        PanelManager.Instance.StoryInfoPanel.CurAuthorInfoData = Info;
        PanelManager.Instance.ShowPanel(PanelManager.Instance.StoryInfoPanel.gameObject);
        PanelManager.Instance.StoryInfoPanel.ShowEpisodeInfos(Result2["List"]);
        // Appending Random.value as a query parameter gives each cover request a different URL for
        // the same file.
        PanelManager.Instance.StoryInfoPanel.CoverURL = Result["List"][0]["FileURL"].ToString() + "/StoryCover.jpg?p=" + Random.value;
        PanelManager.Instance.StoryInfoPanel.GetSeriesCover();
        LoadingObj_Client.Instance.EndLoading();
        // Hides the popup and resets the index, leaving the remaining queue untouched.
        this.gameObject.SetActive(false);
        CurNewsInfoDataNum = 0;
    }
}

/// <summary>
/// Author profile, deserialized by LitJson from the server's Information string; RunGetSeriesInfo
/// fills in AID, FileURL and Available afterwards.
/// </summary>
[System.Serializable]
public class AuthorInfoData
{
    public string AID;
    public string Name;
    public string Description;
    public string ShortDescription;
    public List<AuthorDescriptionFragment> DescriptionFragments;
    public string FacebookURL;
    public string TwitterURL;
    public string deviantArtURL;
    public string PixivURL;
    public string PlurkURL;
    public string PixoStyleURL;
    public string ExternalLinkURL;
    public string ExternalLinkType;
    public string FileURL;
    public bool Available;
    public Sprite Portrait;
    /// <summary>
    /// Unescapes the top-level texts first, then lets one fragment override them: the
    /// current-language fragment if present, else "en-us", else the isMain fragment. With no
    /// fragments, or none that match, the top-level texts stay in place.
    /// </summary>
    public void InitDescriptionData()
    {
        Description = ComicServer.JsonUnEscapeStringValue(Description);
        ShortDescription = ComicServer.JsonUnEscapeStringValue(ShortDescription);
        if (DescriptionFragments != null)
        {
            Debug.Log("Check Fragments Count : " + DescriptionFragments.Count);
            Debug.Log("CurLanguage = " + EditorCore.LanguageStringForServer(EditorCore.Language));
            bool isLanguageExistinFragment = false;
            for (int i = 0; i < DescriptionFragments.Count; i++)
            {
                if (string.IsNullOrEmpty(DescriptionFragments[i].Description) && string.IsNullOrEmpty(DescriptionFragments[i].ShortDescription))
                {
                }
            }
            for (int i = 0; i < DescriptionFragments.Count; i++)
            {
                // Returns at the first fragment whose language matches, so any later duplicate for
                // that language is ignored.
                if (DescriptionFragments[i].Language == EditorCore.LanguageStringForServer(EditorCore.Language))
                {
                    Description = ComicServer.JsonUnEscapeStringValue(DescriptionFragments[i].Description);
                    ShortDescription = ComicServer.JsonUnEscapeStringValue(DescriptionFragments[i].ShortDescription);
                    isLanguageExistinFragment = true;
                    return;
                }
            }
            if (!isLanguageExistinFragment)
            {
                for (int i = 0; i < DescriptionFragments.Count; i++)
                {
                    if (DescriptionFragments[i].Language == "en-us")
                    {
                        Description = ComicServer.JsonUnEscapeStringValue(DescriptionFragments[i].Description);
                        ShortDescription = ComicServer.JsonUnEscapeStringValue(DescriptionFragments[i].ShortDescription); isLanguageExistinFragment = true;
                        return;
                    }
                }
            }
            if (!isLanguageExistinFragment)
            {
                for (int i = 0; i < DescriptionFragments.Count; i++)
                {
                    // This loop does not stop at a match, so if several fragments are marked
                    // isMain, the last one wins.
                    if (DescriptionFragments[i].isMain)
                    {
                        Description = ComicServer.JsonUnEscapeStringValue(DescriptionFragments[i].Description);
                        ShortDescription = ComicServer.JsonUnEscapeStringValue(DescriptionFragments[i].ShortDescription);
                    }
                }
            }
        }
    }
}
