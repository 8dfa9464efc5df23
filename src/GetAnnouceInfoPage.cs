/*
 * Drives a Unity home panel that fetches announcement data from ComicServer and fills its child
 * widgets: promotion (special) panel, quick report, news, focus, hot series, new episodes and a
 * per-weekday rotation list. Run_GetAnnouncement does the full online load,
 * Run_GetAnnouncement_Offline fills the same widgets from OfflineModeManager random picks, and
 * Run_GetAnnouncement_New later refreshes only the new-episode list when the panel is re-enabled.
 * The panels in Contents are laid out side by side by ResizeRect, which is re-run whenever a panel
 * is shown, hidden or resized. A stored URL scheme string is turned into a UrlSchemeCommand whose
 * AID, SID or EID opens the author panel or the story panel through the RunGoto coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UnityEngine.UI;
using System.Text;
using System.Linq;

public class GetAnnouceInfoPage : PanelBase
{
    /// <summary>
    /// AID of the promotion series, taken from the first entry of its series info; Run_ShowSpecial
    /// does not read it, it only feeds the special panel.
    /// </summary>
    public string SpecialAID = string.Empty;
    /// <summary>
    /// Filled from the quick report series info; empty until Run_GetAnnouncement reaches that step.
    /// </summary>
    public string QuickReportAID = string.Empty;
    /// <summary>
    /// Kept from the previous load when the server returns an empty value, so GoToACG_QuickReport
    /// can still open the last known series.
    /// </summary>
    public string QuickReportSID = string.Empty;

    public SeriesInfo SeriesInfoPrefab;
    public EpisodeInfo EpisodeInfoPrefab;

    /// <summary>
    /// Rebuilt on each full online load and handed to AnnounceNews; Run_GetAnnouncement_New
    /// re-sends this same list without reloading it.
    /// </summary>
    public List<NewsInfoData> NewsInfoDatas = new List<NewsInfoData>();

    public RectTransform ResultPanel;

    public FocusInfo FocusInfoPanel;


    public List<string> RensaiList = new List<string>();
    public RensaiInfo RensaiInfoPanel;

    public List<string> HotList = new List<string>();
    public RectTransform HotPanel;
    public RectTransform RensaiPanel;
    public RectTransform SpecialPanel;

    /// <summary>
    /// Set once the promotion episode request succeeds; nothing in this class resets it.
    /// </summary>
    public bool ShowSpcial;

    /// <summary>
    /// Filled from the server's promotion tag JSON array and joined into a tag search by
    /// Run_ShowSpecial; cleared only when a fresh non-empty tag value arrives, so a failed request
    /// keeps the old tags.
    /// </summary>
    public List<string> PromotionTags;
    public string PromotionInfoSID;
    public QuickReportInfo SpecialPanelInfo;


    public bool ShowQuickReport;
    public QuickReportInfo QuickReportPanel;

    /// <summary>
    /// One entry per rotation group, each holding its SIDs and the weekday digit it belongs to; the
    /// whole list is passed on by ShowRensaiPanel.
    /// </summary>
    public List<RotateInfoData> RotateList = new List<RotateInfoData>();

    public List<SeriesInfo> RensaiSeriesInfos;
    public List<Json_StoryInfo> RensaiSeriesData;

    public List<SeriesInfo> HotSeriesInfos;

    public RectTransform NewPanel;
    public List<string> NewList = new List<string>();
    /// <summary>
    /// Widget slots for new episodes; slots past the length of NewList are hidden.
    /// </summary>
    public List<EpisodeInfo> NewEpisodeInfos;
    public List<string> UserFavoritedSIDs;
    public List<string> UserSubscribedSIDs;


    public Scrollbar MainScrollbar;
    /// <summary>
    /// Horizontal panels in display order; RensaiPanel is removed when there is no rotation data
    /// and put back at position 1 when the list has shrunk to three.
    /// </summary>
    public List<RectTransform> Contents;
    public RectTransform ScrollContent;

    /// <summary>
    /// True while the hot panel is at its wide size; flipped by ExtendHotSwitch.
    /// </summary>
    public bool Extend_Hot = false;
    /// <summary>
    /// Stays false through the first enable so that enable does not refresh; every later enable
    /// with a user ID refreshes the new list.
    /// </summary>
    public bool ShouldReFreshNew = false;

    /// <summary>
    /// Built by CheckUrlScheme and consumed once by the first matching navigation branch.
    /// </summary>
    public UrlSchemeCommand SchemeCommand;
    public string InsertString;

    /// <summary>
    /// Loads client prefs before reading the favorite and subscribed SID lists, then lays out the
    /// panels once.
    /// </summary>
    void Start()
    {
        PrefData.InitClientPrefs();

        UserFavoritedSIDs = PrefData.FavoriteSIDs;
        UserSubscribedSIDs = PrefData.SubscribeSIDs;
        ResizeRect();
    }

    public override void UsePortraitLayout()
    {
    }

    public override void UseLandscapeLeftLayout()
    {
    }

    /// <summary>
    /// Nothing happens and the scroll position is kept while there is no user ID; Unity calls this
    /// before Start, so the first enable with an ID only arms ShouldReFreshNew.
    /// </summary>
    void OnEnable()
    {
        if (string.IsNullOrEmpty(ComicServer.s_UID))
        {
            return;
        }
        else
        {
            if (!ShouldReFreshNew)
            { ShouldReFreshNew = true; }
            else
            { GetAnnouncement_New(); }
        }
        MainScrollbar.value = 0;
    }

    /// <summary>
    /// Asks the server for a country code only when none is stored; whatever the callback returned,
    /// including an empty string, is saved.
    /// </summary>
    IEnumerator CheckCountry()
    {
        string CC = string.Empty;
        if (string.IsNullOrEmpty(PrefData.GetString(SaveStringsOptions.User_CountryCode)))
        {
            yield return StartCoroutine(ComicServer.instance.GetCountry(
             (string value) =>
             {
                 CC = value;
             }));
            PrefData.SetString(SaveStringsOptions.User_CountryCode, CC);
        }
    }
    /// <summary>
    /// Starts the country check and the refresh side by side, so the refresh does not wait for the
    /// country code; in offline mode nothing is started.
    /// </summary>
    public void GetAnnouncement_New()
    {
        if (!ComicServer.instance.OfflineMode)
        {
            StartCoroutine(CheckCountry());
            StartCoroutine(Run_GetAnnouncement_New());
        }
    }
    /// <summary>
    /// Re-fetches the announcement and updates the new-episode widgets only when the list of EIDs
    /// changed, then ends the loading overlay.
    /// </summary>
    IEnumerator Run_GetAnnouncement_New()
    {
        PanelManager.Instance.ShowLoading();

        JsonData Result = new JsonData();
        // Default delay for closing the loading overlay; set to zero when nothing changed so the
        // overlay closes at once.
        float EndLoadingTime = 0.5f;
        ResizeRect();
        yield return StartCoroutine(ComicServer.instance.GetAnnouncement(10, 18,
        (JsonData value) =>
        {
            Result = value;
        }));

        Debug.Log(Result.ToJson());

        if (Result["Status"].ToString() == "Success")
        {
            List<string> RefreshNew = new List<string>();
            bool haveDifference = false;

            for (int i = 0; i < Result["New"].Count; i++)
            {
                RefreshNew.Add(Result["New"][i].ToString());
            }

            // Compares position by position only when the lengths match; a length change alone is
            // caught by the check below. Example: old [a, b] and new [a, c] set haveDifference at
            // the second item.
            if (RefreshNew.Count == NewList.Count)
            {
                for (int i = 0; i < RefreshNew.Count; i++)
                {
                    if (RefreshNew[i] != NewList[i])
                    { haveDifference = true; }
                }
            }

            if (haveDifference || RefreshNew.Count != NewList.Count)
            {
                Debug.Log("Refresh New list");
                NewList = RefreshNew;
                if (NewList.Count > 0)
                {
                    // Each changed slot gets its EID, is shown and loads its own episode data.
                    for (int i = 0; i < NewList.Count; i++)
                    {
                        Debug.Log(i);
                        NewEpisodeInfos[i].EID = NewList[i];
                        NewEpisodeInfos[i].gameObject.SetActive(true);
                        NewEpisodeInfos[i].GetEpisodeInfo_Self();
                    }
                }

                // Re-sends the news list gathered by the last full load; an empty list tells
                // AnnounceNews the news request failed.
                if (NewsInfoDatas.Count > 0)
                { AnnounceNews.Instance.ApplyNewsInfoData(NewsInfoDatas); }
                else
                { AnnounceNews.Instance.ApplyNewsInfoData_Failed(); }
                CheckUrlScheme();
            }
            else
            {
                Debug.Log("Same New list :: Dont refresh");
                CheckUrlScheme();
                EndLoadingTime = 0f;
            }


            // Shows exactly as many episode slots as there are EIDs; with 3 EIDs and 15 slots,
            // slots 3 to 14 are hidden.
            for (int i = 0; i < NewEpisodeInfos.Count; i++)
            {
                if (i > NewList.Count - 1)
                { NewEpisodeInfos[i].gameObject.SetActive(false); }
                else
                { NewEpisodeInfos[i].gameObject.SetActive(true); }
            }
        }
        else if (Result["Status"].ToString() == "Failed")
        {
            AnnounceNews.Instance.ApplyNewsInfoData_Failed();
        }

        // Reached for any status, including an unrecognised one, so the overlay is always closed.
        SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(EndLoadingTime);

        MainScrollbar.value = 0;
        ResizeRect();
    }
    /// <summary>
    /// Reads the converted URL scheme saved in prefs and, if it carries the expected scheme marker,
    /// navigates to the author, series or episode it names, in that order of priority.
    /// </summary>
    public void CheckUrlScheme()
    {
        string OriginalString = string.Empty;
        OriginalString = PrefData.GetString(SaveStringsOptions.URL_ConvertedUrlScheme);
        if (!string.IsNullOrEmpty(OriginalString) && OriginalString.Contains("anicomic"))
        {
            Debug.Log("URL Scheme IN::" + OriginalString);
            SchemeCommand = new UrlSchemeCommand(OriginalString);

            if (!string.IsNullOrEmpty(SchemeCommand.AID))
            {
                Debug.Log("goto aid " + SchemeCommand.AID);
                // The AID is passed as an argument before ClearCommand runs, so clearing the
                // command does not affect the coroutine already started.
                StartCoroutine(RunGoto_AID(SchemeCommand.AID));
                SchemeCommand.ClearCommand();
            }
            else if (!string.IsNullOrEmpty(SchemeCommand.SID))
            {
                Debug.Log("goto sid " + SchemeCommand.SID);
                StartCoroutine(RunGoto_SID(SchemeCommand.SID));
                SchemeCommand.ClearCommand();
            }
            else if (!string.IsNullOrEmpty(SchemeCommand.EID))
            {
                Debug.Log("goto eid " + SchemeCommand.EID);
                StartCoroutine(RunGoto_eid(SchemeCommand.EID));
                SchemeCommand.ClearCommand();
            }
        }
        // Clears the stored scheme every time, whether or not it was used, so the same link is not
        // followed again on the next check.
        PrefData.SetString(SaveStringsOptions.URL_ConvertedUrlScheme, string.Empty);
        Debug.Log("URL Scheme OUT::" + OriginalString);
    } 

    /// <summary>
    /// Chooses the server load or the offline random fill depending on ComicServer's offline flag.
    /// </summary>
    public void GetAnnouncement()
    {
        if (!ComicServer.instance.OfflineMode)
        {
            StartCoroutine(Run_GetAnnouncement());
        }
        else
        {
            StartCoroutine(Run_GetAnnouncement_Offline());
        }
    }

    /// <summary>
    /// Fills the page from OfflineModeManager instead of the server: 2 focus items, 6 hot series,
    /// 15 new episodes and the stored rotation data.
    /// </summary>
    IEnumerator Run_GetAnnouncement_Offline()
    {
        PanelManager.Instance.ShowLoading();

        // Fixed one-second pause while the loading overlay is shown.
        yield return new WaitForSeconds(1f);

        List<Offline_AID> FocusAIDs = SingletonMonoBehaviour<OfflineModeManager>.Instance.GetRandomFocus(2);
        FocusInfoPanel.AssignFocusInfos_Offline(FocusAIDs);


        List<Offline_SID> HotSIDs = SingletonMonoBehaviour<OfflineModeManager>.Instance.GetRandomHot(6);
        HotList.Clear();
        for (int i = 0; i < HotSIDs.Count; i++)
        {
            HotList.Add(HotSIDs[i].SID);
        }

        // Shows one hot slot per picked SID and hides the rest.
        for (int i = 0; i < HotSeriesInfos.Count; i++)
        {
            if (i > HotList.Count - 1)
            { HotSeriesInfos[i].gameObject.SetActive(false); }
            else
            { HotSeriesInfos[i].gameObject.SetActive(true); }
        }

        // Extra SIDs beyond the number of slots are ignored.
        for (int i = 0; i < HotList.Count; i++)
        {
            if (i < HotSeriesInfos.Count)
            {
                HotSeriesInfos[i].SID = HotList[i];
                HotSeriesInfos[i].GetSeriesInfo_Self();
            }
        }




        List<Offline_EID> NewEIDs = SingletonMonoBehaviour<OfflineModeManager>.Instance.GetRandomNew(15);
        NewList.Clear();
        for (int i = 0; i < NewEIDs.Count; i++)
        {
            NewList.Add(NewEIDs[i].Data.EID);
        }


        // Copies at most as many EIDs as there are episode widgets; each widget loads its own
        // data.
        if (NewEIDs.Count > 0)
        {
            for (int i = 0; i < NewEIDs.Count; i++)
            {
                if (i < NewEpisodeInfos.Count)
                {
                    NewEpisodeInfos[i].EID = NewList[i];
                    NewEpisodeInfos[i].GetEpisodeInfo_Self();
                }
            }
        }
        for (int i = 0; i < NewEpisodeInfos.Count; i++)
        {
            if (i > NewList.Count - 1)
            { NewEpisodeInfos[i].gameObject.SetActive(false); }
            else
            { NewEpisodeInfos[i].gameObject.SetActive(true); }


        }



        RotateList = SingletonMonoBehaviour<OfflineModeManager>.Instance.GetRensaiData();
        Debug.Log("RotateList.Count : " + RotateList.Count);

        if (RotateList.Count != 0)
        {
            // DayOfWeek as an int runs from 0 for Sunday to 6 for Saturday.
            int dayOfWeek = (int)System.DateTime.Now.DayOfWeek;

            Debug.Log("dayOfWeek : " + dayOfWeek);

            int index = 0;
            // Gives the first seven rotation entries the days 0 to 6 in list order and picks
            // today's entry for the rensai panel.
            for (int d = 0; d < 7; d++)
            {
                if (d == dayOfWeek)
                {
                    RensaiInfoPanel.SIDList = RotateList[index].SIDs;
                }
                RotateList[index].Day = d.ToString();
                index++;

            }

            //check dayOfWeek is exist in RotateList[X].Day
            bool hasDayOfWeekToday = false;
            for (int i = 0; i < RotateList.Count; i++)
            {
                if (dayOfWeek.ToString() == RotateList[i].Day)
                { hasDayOfWeekToday = true; }
            }

            // When no entry has today's day, it moves to the entry nearest to the current day. The
            // day moves with each pick, so later entries are compared with the day already chosen.
            // Example: today 3, days "0" and "5": "0" is 3 away (under 7) and is picked; "5" is
            // then 5 away from 0, not under 3, so day 0 stays.
            if (!hasDayOfWeekToday)
            {

                int AbsDiff = 7;
                for (int i = 0; i < RotateList.Count; i++)
                {
                    if (Mathf.Abs(dayOfWeek - int.Parse(RotateList[i].Day)) < AbsDiff)
                    {

                        AbsDiff = Mathf.Abs(dayOfWeek - int.Parse(RotateList[i].Day));
                        dayOfWeek = int.Parse(RotateList[i].Day);
                        RensaiInfoPanel.SIDList = RotateList[i].SIDs;
                        Debug.LogWarning("Set dayOfWeek to" + dayOfWeek);
                    }
                }

            }

            RensaiInfoPanel.SetDayOfWeek(dayOfWeek);
            RensaiInfoPanel.AssignRensaiInfo();

        }
        else if (RotateList.Count == 0)
        {
            // Without rotation data the rensai panel leaves the layout entirely, so ResizeRect
            // gives it no space.
            Contents.Remove(RensaiPanel);
            RensaiPanel.gameObject.SetActive(false);
            ResizeRect();
        }
        ResizeRect();
        MainScrollbar.value = 0;
        PanelManager.Instance.EndLoading(1f);
    }

    /// <summary>
    /// Full online load: gateway, language, promotion tags and panel, quick report, then the
    /// announcement (news, focus, hot, new, rotation), and finally any pending URL scheme
    /// navigation. One Result variable is reused by every request, so each status check reads the
    /// response of the request just before it.
    /// </summary>
    IEnumerator Run_GetAnnouncement()
    {
        PanelManager.Instance.ShowLoading();
        JsonData Result = new JsonData();

        // The gateway request is awaited before any other request is made.
        yield return StartCoroutine(ComicServer.instance.GetGateway("DownloadData"));

        // Stores the language in its server form; the same form is the suffix of every variable
        // name requested below.
        EditorCore.EC.UserLanguage = EditorCore.LanguageStringForServer(PrefData.GetString(SaveStringsOptions.User_Language));

        yield return StartCoroutine(ComicServer.instance.GetVariable("PromoTag_" + EditorCore.LanguageStringForServer(PrefData.GetString(SaveStringsOptions.User_Language)),
          (JsonData value) =>
          {
              Result = value;
          }));
        if (Result["Status"].ToString() == "Success" && !string.IsNullOrEmpty(Result["Value"].ToString()))
        {
            PromotionTags.Clear();
            string tagsJson = Result["Value"].ToString();
            JsonData tagData = new JsonData();
            // The variable value is itself JSON text, parsed here as an array of tag strings.
            tagData = JsonMapper.ToObject(tagsJson);

            for (int i = 0; i < tagData.Count; i++)
            {
                PromotionTags.Add(tagData[i].ToString());
            }
        }
        // The promotion panel is loaded only when there are tags, which may be left over from an
        // earlier load.
        if (PromotionTags.Count > 0)
        {
            yield return StartCoroutine(ComicServer.instance.GetVariable("PromoTagInfo_" + EditorCore.LanguageStringForServer(PrefData.GetString(SaveStringsOptions.User_Language)),
          (JsonData value) =>
          {
              Result = value;
          }));
            if (Result["Status"].ToString() == "Success" && !string.IsNullOrEmpty(Result["Value"].ToString()))
            {
                string tagsJson = Result["Value"].ToString();
                // The PromoTagInfo value is used as the SID of the promotion series.
                PromotionInfoSID = tagsJson;
                SpecialPanelInfo.SID = PromotionInfoSID;
                yield return StartCoroutine(ComicServer.instance.GetSeriesInfo(ComicServer.s_UID, PromotionInfoSID, (JsonData value) => { Result = value; }));

                Debug.LogWarning("SpecialInfo_Result" + Result.ToJson());
                if (Result["Status"].ToString() == "Success" && Result["List"].Count > 0)
                {
                    SpecialAID = Result["List"][0]["AID"].ToString();
                    SpecialPanelInfo.FileURL = Result["List"][0]["FileURL"].ToString();
                    string title = Result["List"][0]["Title"].ToString();
                    QuickReportPanel.AID = QuickReportAID;
                    string DescriptionString = Result["List"][0]["Description"].ToString();
                    // A description may be a JSON object whose Description field holds the text;
                    // otherwise the raw string is shown.
                    if (ComicServer.instance.IsJsonObject(DescriptionString))
                    {
                        JsonData DescriptionData = JsonMapper.ToObject(DescriptionString);
                        SpecialPanelInfo.Description.text = DescriptionData["Description"].ToString();
                    }
                    else
                    {
                        SpecialPanelInfo.Description.text = Result["List"][0]["Description"].ToString();
                    }


                // The special panel is shown, titled and given its cover only when the episode
                // request for its AID and SID succeeds.
                yield return StartCoroutine(ComicServer.instance.GetEpisodeInfo(SpecialAID, PromotionInfoSID, (JsonData value) => { Result = value; }));
                    if (Result["Status"].ToString() == "Success")
                    {
                        ShowSpcial = true;

                        SpecialPanelInfo.gameObject.SetActive(true);
                        SpecialPanelInfo.Title.text = title;
                        SpecialPanelInfo.AID = SpecialAID;
                        SpecialPanelInfo.GetCover();
                        Debug.LogWarning("ShowEIDs:::" + Result.ToJson());
                    }
                }
            }
        }

        yield return StartCoroutine(ComicServer.instance.GetVariable("QuickReportSID_" + EditorCore.LanguageStringForServer(PrefData.GetString(SaveStringsOptions.User_Language)),
            (JsonData value) =>
            {
                Result = value;
            }));

        if (Result["Status"].ToString() == "Success")
        {
            // An empty value keeps the previous QuickReportSID, so the series request below then
            // uses the old SID, or an empty one on the first load.
            if (!string.IsNullOrEmpty(Result["Value"].ToString()))
            {
                QuickReportSID = Result["Value"].ToString();
                QuickReportPanel.SID = QuickReportSID;
            }
            yield return StartCoroutine(ComicServer.instance.GetSeriesInfo(ComicServer.s_UID, QuickReportSID, (JsonData value) => { Result = value; }));
            Debug.LogWarning("QuickReportSID_Result" + Result.ToJson());
            if (Result["Status"].ToString() == "Success" && Result["List"].Count > 0)
            {
                QuickReportAID = Result["List"][0]["AID"].ToString();
                QuickReportPanel.FileURL = Result["List"][0]["FileURL"].ToString();
                QuickReportPanel.AID = QuickReportAID;
                yield return StartCoroutine(ComicServer.instance.GetEpisodeInfo(QuickReportAID, QuickReportSID, (JsonData value) => { Result = value; }));
                if (Result["Status"].ToString() == "Success")
                {
                    int Count = Result["List"].Count;
                    if (Count > 0)
                    {
                        int TargetEID = 0;
                        // Scans from the last episode down to index 1 for the first one whose Hide
                        // is "0", and i = -1 ends the loop. Index 0 is never tested but is the
                        // default when none is found. Example: 4 episodes with Hide 0,1,0,1: index
                        // 3 is hidden, index 2 is visible, so TargetEID is 2.
                        for (int i = Count - 1; i > 0; i--)
                        {
                            if (Result["List"][i]["Hide"].ToString() == "0")
                            {
                                TargetEID = i;
                                i = -1;
                            }
                        }

                        ShowQuickReport = true;
                        QuickReportPanel.gameObject.SetActive(true);
                        // Remove(10) keeps only the first ten characters of the release date for
                        // the title.
                        QuickReportPanel.Title.text = Result["List"][TargetEID]["ReleaseDate"].ToString().Remove(10);

                        string DescriptionString = Result["List"][TargetEID]["Description"].ToString();
                        if (ComicServer.instance.IsJsonObject(DescriptionString))
                        {
                            JsonData JD = new JsonData();
                            JD = JsonMapper.ToObject(DescriptionString);
                            QuickReportPanel.Description.text = JD["Description"].ToString();
                        }
                        else
                        {
                            QuickReportPanel.Description.text = Result["List"][TargetEID]["Description"].ToString();
                        }
                        QuickReportPanel.GetCover();
                    }
                    Debug.LogWarning("QuickReportEIDs:::" + Result.ToJson());
                }
            }
        }


         
        Debug.Log("Run_GetAnnouncement_Start");
        // Same announcement request as in Run_GetAnnouncement_New; its News, Focus, Hot, New and
        // Rotate fields are read below.
        yield return StartCoroutine(ComicServer.instance.GetAnnouncement(10,18,
        (JsonData value) =>
        {
            Result = value;
        }));
        Debug.Log("Run_GetAnnouncement_1");

        Debug.Log("Run_GetAnnouncement_GetData"); 
        if (Result["Status"].ToString() == "Success")
        {
            Debug.LogWarning("Run_GetAnnouncement_News");
            NewsInfoDatas.Clear();
            if (Result["News"].Count > 0)
            {
                for (int i = 0; i < Result["News"].Count; i++)
                {
                    NewsInfoData nNID = new NewsInfoData();
                    nNID.Text = Result["News"][i]["Text"].ToString();
                    nNID.PictureURL = Result["News"][i]["Picture"].ToString();

                    // URL, AID and SID are optional in a news item; a missing key is logged and
                    // leaves that field at its default, while Text and Picture are required.
                    try
                    { nNID.URL = Result["News"][i]["URL"].ToString(); }
                    catch(System.Collections.Generic.KeyNotFoundException e)
                    {  Debug.Log(e); }

                    try
                    {  nNID.AID = Result["News"][i]["AID"].ToString();}
                    catch (System.Collections.Generic.KeyNotFoundException e)
                    { Debug.Log(e); }

                    try
                    { nNID.SID = Result["News"][i]["SID"].ToString();}
                    catch (System.Collections.Generic.KeyNotFoundException e)
                    { Debug.Log(e); }


                    if (nNID.GetClientUpdateInfo() != null)
                    {
                        ClientUpdateData CUD = nNID.GetClientUpdateInfo();
                        Debug.Log(CUD.UpdateVersion);
                        Debug.Log(AnnounceNews.Instance.CurBundleVersion);
                        // Versions become integers by replacing each dot with a zero. Example:
                        // "1.2.3" becomes 10203 and "1.2.2" becomes 10202, so 1.2.3 counts as
                        // newer.
                        int NumberizeVersion = int.Parse(CUD.UpdateVersion.Replace('.', '0'));
                        int NumberizeCurVersion = int.Parse(AnnounceNews.Instance.CurBundleVersion.Replace('.', '0'));
                        if (NumberizeVersion > NumberizeCurVersion)
                        { CUD.isUpdate = true; }
                        else
                        { CUD.isUpdate = false; }
                      

                        // An update item is kept only when it is newer than the running bundle and
                        // the options panel has ads on; an item that is not newer is dropped from
                        // the news list.
                        if (!CUD.isUpdate)
                        {
                            Debug.Log("This is LatestVersion");
                        }
                        else
                        {
                            Debug.Log("Has ClientUpdateData");
                            if (!PanelManager.Instance.EndOptionsPanel.ShowAds)
                            {
                                // Only the local variable is nulled; the item is simply not added.
                                CUD = null;
                                Debug.Log("Don't show update by noAds");
                            }
                            else
                            {
                                NewsInfoDatas.Add(nNID);
                            }
                        }
                    }
                    else
                    {
                        NewsInfoDatas.Add(nNID);
                    }

                    // Starts a picture download for every parsed item, including dropped ones; the
                    // sprite lands on the item later, possibly after the list has been handed to
                    // AnnounceNews.
                    StartCoroutine(RunGetNewsPicture(nNID));
                }
            }
            Debug.Log("Run_GetAnnouncement_Focus");
            FocusInfoPanel.AIDList.Clear();
            for (int i = 0; i < Result["Focus"].Count; i++)
            {
                FocusInfoPanel.AIDList.Add(Result["Focus"][i].ToString());
            }
            FocusInfoPanel.AssignFocusInfo();


            Debug.Log("Run_GetAnnouncement_Hot");
            HotList.Clear();
            for (int i = 0; i < Result["Hot"].Count; i++)
            {
                HotList.Add(Result["Hot"][i].ToString());
            }

            // Hot slots follow the same rule as offline: one visible slot per SID, the rest
            // hidden, extra SIDs ignored.
            for (int i = 0; i < HotSeriesInfos.Count; i++)
            {
                if (i > HotList.Count - 1)
                { HotSeriesInfos[i].gameObject.SetActive(false); }
                else
                { HotSeriesInfos[i].gameObject.SetActive(true); }
            }
            for (int i = 0; i < HotList.Count; i++)
            {
                if (i < HotSeriesInfos.Count)
                {
                    HotSeriesInfos[i].SID = HotList[i];
                    HotSeriesInfos[i].GetSeriesInfo_Self();
                }
            }


            Debug.Log("Run_GetAnnouncement_New");
            NewList.Clear();
            for (int i = 0; i < Result["New"].Count; i++)
            {
                NewList.Add(Result["New"][i].ToString());
            }


            if (Result["New"].Count > 0)
            {
                for (int i = 0; i < Result["New"].Count; i++)
                {
                    if (i < NewEpisodeInfos.Count)
                    {
                        NewEpisodeInfos[i].EID = NewList[i];
                        NewEpisodeInfos[i].GetEpisodeInfo_Self();
                    }
                }
            }
            for (int i = 0; i < NewEpisodeInfos.Count; i++)
            {
                if (i > NewList.Count - 1)
                { NewEpisodeInfos[i].gameObject.SetActive(false); }
                else
                { NewEpisodeInfos[i].gameObject.SetActive(true); }


            }
            if (NewsInfoDatas.Count > 0)
            { AnnounceNews.Instance.ApplyNewsInfoData(NewsInfoDatas); }
            else
            { AnnounceNews.Instance.ApplyNewsInfoData_Failed(); }


            //Rensai

            Debug.Log("Run_GetAnnouncement_Rotate");
            RotateList.Clear();

            Debug.Log(Result.ToJson());
            // A text search on the whole response, so any occurrence of the word counts, not only
            // the key.
            if (Result.ToJson().Contains("Rotate"))
            {
                // An empty Rotate object hides the rensai panel in the else branch below.
                if (Result["Rotate"].ToJson() != "{}")
                {
                    int dayOfWeek = (int)System.DateTime.Now.DayOfWeek;
                    Debug.Log("dayOfWeek : " + dayOfWeek);

                    Debug.LogWarning("HasRotate");
                    // Builds one RotateInfoData per Rotate member, by position, holding that
                    // member's SIDs; Day is left empty for the next loop.
                    for (int i = 0; i < Result["Rotate"].Count; i++)
                    {
                        Debug.LogWarning("Rotate : " + i.ToString());

                        RotateInfoData nRID = new RotateInfoData();
                        nRID.Index = i;
                        RotateList.Add(nRID);

                        for (int j = 0; j < Result["Rotate"][i].Count; j++)
                        {
                            RotateList[i].SIDs.Add(Result["Rotate"][i][j].ToString());
                        }
                    }

                    int index = 0;
                    for (int d = 0; d < 7; d++)
                    {
                        // A day number counts as present when it appears quoted in the Rotate
                        // JSON, and present days are handed out to entries in list order, so
                        // entries are assumed to follow ascending day keys. Example: keys "1",
                        // "3", "5" give entry 0 day 1, entry 1 day 3, entry 2 day 5.
                        if (Result["Rotate"].ToJson().Contains("\"" + d.ToString() + "\"") 
                            && string.IsNullOrEmpty(RotateList[index].Day))
                        {
                            if (d == dayOfWeek)
                            {
                                RensaiInfoPanel.SIDList = RotateList[index].SIDs;
                            }
                            RotateList[index].Day = d.ToString();
                            index++;
                        }

                    }

                    //check dayOfWeek is exist in RotateList[X].Day
                    bool hasDayOfWeekToday = false;
                    for (int i = 0; i < RotateList.Count; i++)
                    {
                        if (dayOfWeek.ToString() == RotateList[i].Day)
                        { hasDayOfWeekToday = true; }
                    }

                    // Falls back to another entry when today has none: Sunday takes the last
                    // entry; other days take the last entry whose day is earlier than today; if
                    // none is earlier, the last entry. Example with days 1, 3, 5: today 4 takes
                    // day 3; today 0 takes day 5; with days 2, 4 and today 1, it takes day 4.
                    if (!hasDayOfWeekToday)
                    {
                        int TargetIndex = 0;
                        Debug.LogWarning("Rotate no matches dayOfWeek : " + dayOfWeek);

                        if (dayOfWeek == 0)
                        {
                            dayOfWeek = int.Parse(RotateList[RotateList.Count - 1].Day);
                            hasDayOfWeekToday = true;
                            TargetIndex = RotateList.Count - 1;
                            Debug.LogWarning("Set dayOfWeek to :" + dayOfWeek);
                        }
                        else
                        {
                            Debug.LogWarning("123eds");
                            int today = dayOfWeek;
                            for (int i = 0; i < RotateList.Count; i++)
                            {
                                if (int.Parse(RotateList[i].Day) < today)
                                {
                                    dayOfWeek = int.Parse(RotateList[i].Day);
                                    TargetIndex = i;
                                    hasDayOfWeekToday = true;
                                    Debug.LogWarning("Set dayOfWeek to :" + RotateList[TargetIndex].Day);
                                }
                               
                            }
                        }
                        if (!hasDayOfWeekToday)
                        {
                            dayOfWeek = int.Parse(RotateList[RotateList.Count - 1].Day);
                            hasDayOfWeekToday = true;
                            TargetIndex = RotateList.Count - 1;
                            Debug.LogWarning("Set dayOfWeek to :" + RotateList[TargetIndex].Day);
                        }

                        RensaiInfoPanel.SIDList = RotateList[TargetIndex].SIDs;
                    }
             
                    // Puts the rensai panel back in second place after an earlier load removed it.
                    if (Contents.Count == 3)
                    { Contents.Insert(1, RensaiPanel); }
                    RensaiPanel.gameObject.SetActive(true);


                    // Layout is redone before the panel is filled, now that it is active again.
                    ResizeRect();


                    RensaiInfoPanel.SetDayOfWeek(dayOfWeek);


                    RensaiInfoPanel.AssignRensaiInfo();


                }
                else
                {
                    Contents.Remove(RensaiPanel);
                    RensaiPanel.gameObject.SetActive(false);
                    ResizeRect();
                }
            }
            else
            {
                Debug.LogWarning("Rotate");
                Contents.Remove(RensaiPanel);
                RensaiPanel.gameObject.SetActive(false);
                ResizeRect();
            }
        }
        else if (Result["Status"].ToString() == "Failed")
        {
            AnnounceNews.Instance.ApplyNewsInfoData_Failed();
        }

        MainScrollbar.value = 0;

        // A command built by an earlier CheckUrlScheme is followed here; the loading overlay is
        // then left to the navigation coroutine, and is closed here only when there is no command.
        if (SchemeCommand != null)
        {
            Debug.Log("SchemeCommand : " + SchemeCommand.OriginalString);
            Debug.Log("SchemeCommand_AID : " + SchemeCommand.AID);
            Debug.Log("SchemeCommand_SID : " + SchemeCommand.SID);
            Debug.Log("SchemeCommand_EID : " + SchemeCommand.EID);

            if (!string.IsNullOrEmpty(SchemeCommand.AID))
            {
                Debug.Log("goto aid " + SchemeCommand.AID);
                // ClearCommand runs before the ID is read for the coroutine argument.
                SchemeCommand.ClearCommand();
                StartCoroutine(RunGoto_AID(SchemeCommand.AID));
            }
            else if (!string.IsNullOrEmpty(SchemeCommand.SID))
            {
                Debug.Log("goto sid " + SchemeCommand.SID);
                SchemeCommand.ClearCommand();
                StartCoroutine(RunGoto_SID(SchemeCommand.SID));
            }
            else if (!string.IsNullOrEmpty(SchemeCommand.EID))
            {
                Debug.Log("goto eid " + SchemeCommand.EID);
                SchemeCommand.ClearCommand();
                StartCoroutine(RunGoto_eid(SchemeCommand.EID));
            }
        }
        else
        {
            PanelManager.Instance.EndLoading(1f);
        }


        // Runs after the load so a scheme stored while loading is handled too.
        CheckUrlScheme();

    }

    /// <summary>
    /// Shows the opening panel's email prompt when the server has no email stored, or when the
    /// stored one does not match the email pattern below.
    /// </summary>
    IEnumerator CheckEmail()
    {
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.GetRegistryData_Email(
            (JsonData value) =>
            {
                Result = value;
            }));
        Debug.LogWarning(Result.ToJson());
        if (Result["Status"].ToString() == "Failed" && Result["Message"].ToString() == "Error: Data not found")
        {

            SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(true);
            SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.InfoType = ExtraInfoType.Email;
            SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Show();
        }
        else if (Result["Status"].ToString() == "Success")
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(Result["Data"].ToString(),
          @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
          System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(true);
                SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.InfoType = ExtraInfoType.Email;
                SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Show();
            }
        }
    }
    /// <summary>
    /// Loads an author by AID and opens the author panel; on a failed status nothing is shown and
    /// the loading overlay is not closed here.
    /// </summary>
    public IEnumerator RunGoto_AID(string aid)
    {
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.GetSpecificAuthorInfo(aid,
         (JsonData value) =>
         {
             Result = value;
         }));
        Debug.LogWarning(Result.ToJson());
        if (Result["Status"].ToString() == "Success")
        {
            AuthorInfoData nAuthorInfo = new AuthorInfoData();
            // The Information field is a JSON string that maps onto AuthorInfoData.
            nAuthorInfo = JsonMapper.ToObject<AuthorInfoData>(Result["Information"].ToString());
            nAuthorInfo.InitDescriptionData();

            nAuthorInfo.AID = aid;
            nAuthorInfo.FileURL = Result["FileURL"].ToString();
            nAuthorInfo.Available = true;

            PanelManager.Instance.ShowPanel(PanelManager.Instance.AuthorInfoPanel.gameObject);
            PanelManager.Instance.AuthorInfoPanel.AssignAuthorInfoData(nAuthorInfo);
            PanelManager.Instance.EndLoading(1f);
        }
    }
    /// <summary>
    /// Does nothing until a quick report SID has been received.
    /// </summary>
    public void GoToACG_QuickReport()
    {
        if (string.IsNullOrEmpty(QuickReportSID))
        { return; }

        StartCoroutine(RunGoto_SID(QuickReportSID));
    }
    /// <summary>
    /// Loads one series and its episodes and opens the story panel, or shows a "Story not found"
    /// message when the series list is empty.
    /// </summary>
    public IEnumerator RunGoto_SID(string sid)
    {
        JsonData Result = new JsonData();

        yield return StartCoroutine(ComicServer.instance.GetSeriesInfo_Single(sid, (JsonData value) => { Result = value; }));

        Debug.LogWarning(Result.ToJson());
        JsonSeriesInfo mSeriesInfo = new JsonSeriesInfo();
        // The list length is checked before the status, so a non-empty list with a failed status
        // still goes on to request episodes with an empty series object.
        if (Result["List"].Count > 0)
        {
            if (Result["Status"].ToString() == "Success")
            {
                mSeriesInfo = JsonMapper.ToObject<JsonSeriesInfo>(Result["List"][0].ToJson());
                mSeriesInfo.Description = Result["List"][0]["Description"].ToString();
                mSeriesInfo.Description = WWW.UnEscapeURL(mSeriesInfo.Description);
                // Unescaping twice turns text that was percent-encoded twice back into plain text.
                mSeriesInfo.Description = WWW.UnEscapeURL(mSeriesInfo.Description);
                mSeriesInfo.UnURLString();

                Debug.Log(Result["List"][0]["Title"].ToString());
                Debug.Log(WWW.UnEscapeURL(Result["List"][0]["Title"].ToString()));
                // The title is stored as received; only the logged copy is unescaped.
                mSeriesInfo.Title = Result["List"][0]["Title"].ToString();
            }

            yield return StartCoroutine(
                ComicServer.instance.GetEpisodeInfo(ComicServer.s_UID, sid, (JsonData value) => { Result = value; }));
            Debug.Log(Result.ToJson());

            // Awaited before the story panel opens, whatever the episode status was.
            yield return StartCoroutine(ComicServer.instance.SetFlag_Open_SID(sid));
            if (Result["Status"].ToString() == "Success")
            {
                PanelManager.Instance.ShowPanel(PanelManager.Instance.StoryInfoPanel.gameObject);
                // A JSON-object description is split into the full and the short description, each
                // unescaped once more.
                if (ComicServer.instance.IsJsonObject(mSeriesInfo.Description))
                {
                    JsonData DescriptionData = JsonMapper.ToObject(mSeriesInfo.Description);
                    mSeriesInfo.Description = WWW.UnEscapeURL(DescriptionData["Description"].ToString());
                    mSeriesInfo.DescriptionShort = WWW.UnEscapeURL(DescriptionData["ShortDescription"].ToString());
                }
                PanelManager.Instance.StoryInfoPanel.SetStoryInfo(mSeriesInfo);
                PanelManager.Instance.StoryInfoPanel.ShowEpisodeInfos(Result["List"]);

                SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
            }
        }
        else
        {
            SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
            ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
            "Story not found");
        }
    }

    /// <summary>
    /// Finds the series an episode belongs to, then opens that series exactly as RunGoto_SID does.
    /// </summary>
    IEnumerator RunGoto_eid(string eid)
    {
        JsonData Result = new JsonData();
        string sid_Belong = string.Empty;

        yield return StartCoroutine(ComicServer.instance.GetEpisodeInfo_Single(eid, (JsonData value) => { Result = value; }));
        Debug.LogWarning(Result.ToJson());
        JsonSeriesInfo mSeriesInfo = new JsonSeriesInfo();
        if (Result["Status"].ToString() == "Success")
        {
            sid_Belong = Result["List"][0]["SID"].ToString();
        }

        // Runs even when the episode lookup failed, in which case sid_Belong is still empty.
        yield return StartCoroutine(ComicServer.instance.GetSeriesInfo_Single(sid_Belong, (JsonData value) => { Result = value; }));
        if (Result["Status"].ToString() == "Success")
        {
            mSeriesInfo = JsonMapper.ToObject<JsonSeriesInfo>(Result["List"][0].ToJson());
            mSeriesInfo.Description = Result["List"][0]["Description"].ToString();
            mSeriesInfo.Description = WWW.UnEscapeURL(mSeriesInfo.Description);
            mSeriesInfo.Description = WWW.UnEscapeURL(mSeriesInfo.Description);
            mSeriesInfo.UnURLString();

            Debug.Log(Result["List"][0]["Title"].ToString());
            Debug.Log(WWW.UnEscapeURL(Result["List"][0]["Title"].ToString()));
            mSeriesInfo.Title = Result["List"][0]["Title"].ToString();
        }

        yield return StartCoroutine(
            ComicServer.instance.GetEpisodeInfo(ComicServer.s_UID, sid_Belong, (JsonData value) => { Result = value; }));
        Debug.Log(Result.ToJson());

        yield return StartCoroutine(ComicServer.instance.SetFlag_Open_SID(sid_Belong));
        if (Result["Status"].ToString() == "Success")
        {
            PanelManager.Instance.ShowPanel(PanelManager.Instance.StoryInfoPanel.gameObject);
            if (ComicServer.instance.IsJsonObject(mSeriesInfo.Description))
            {
                JsonData DescriptionData = JsonMapper.ToObject(mSeriesInfo.Description);
                mSeriesInfo.Description = WWW.UnEscapeURL(DescriptionData["Description"].ToString());
                mSeriesInfo.DescriptionShort = WWW.UnEscapeURL(DescriptionData["ShortDescription"].ToString());
            }
            PanelManager.Instance.StoryInfoPanel.SetStoryInfo(mSeriesInfo);
            PanelManager.Instance.StoryInfoPanel.ShowEpisodeInfos(Result["List"]);

            SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
        }
    }

    /// <summary>
    /// Toggles the hot panel between 400 and 1040 wide over 0.3 seconds; ResizeRect runs on every
    /// tween update so the panels after it slide along with the change.
    /// </summary>
    public void ExtendHotSwitch()
    {
        if (Extend_Hot)
        {
            Extend_Hot = false;
            for (int i = 0; i < Contents.Count; i++)
            {
                Debug.Log(Contents[i].gameObject.name);
                // The hot panel is found by its GameObject name, not by the HotPanel field.
                if (Contents[i].gameObject.name == "HotPanel")
                {
                    RectTransform TargetRect = Contents[i];
                    DOTween.To(() => TargetRect.sizeDelta, x => TargetRect.sizeDelta = x, new Vector2(400, 640), 0.3f)
                   .OnUpdate(ResizeRect);
                }
            }

        }
        else
        {
            Extend_Hot = true;
            for (int i = 0; i < Contents.Count; i++)
            {
                if (Contents[i].gameObject.name == "HotPanel")
                {
                    RectTransform TargetRect = Contents[i];
                    DOTween.To(() => TargetRect.sizeDelta, x => TargetRect.sizeDelta = x, new Vector2(1040, 640), 0.3f)
                   .OnUpdate(ResizeRect);
                }
            }
        }
    }

    /// <summary>
    /// Places each active panel of Contents left to right at a fixed y of -640, each starting where
    /// the previous one ends, and sizes the scroll content to the total width plus the canvas right
    /// offset. Example: active widths 400 and 600 give x positions 0 and 400 and a content width of
    /// 1000 plus the offset; inactive panels take no space.
    /// </summary>
    public void ResizeRect()
    {
        float f = 0;
        for (int i = 0; i < Contents.Count; i++)
        {

            if (Contents[i].gameObject.activeSelf)
            {
                Contents[i].anchoredPosition = new Vector2(f, -640);
                f += Contents[i].sizeDelta.x;
            }
        }

        ScrollContent.sizeDelta = new Vector2(f + CanvasScalerVer2.Instance.ObjOnRightOffset, 640);
    }
    void LoadHotInfo()
    {

    }

    /// <summary>
    /// Opens the rensai panel with every rotation group, not only today's.
    /// </summary>
    public void ShowRensaiPanel()
    {
        PanelManager.Instance.ShowPanel(PanelManager.Instance.RensaiInfoPanel.gameObject);
        PanelManager.Instance.RensaiInfoPanel.SetRensaiInfo(RotateList);

    }

    /// <summary>
    /// Downloads a news picture and stores it on the given item as a sprite, or null when the
    /// request reports an error.
    /// </summary>
    IEnumerator RunGetNewsPicture(NewsInfoData NID)
    {
        WWW www = new WWW(NID.PictureURL);

        Debug.Log(www.url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            NID.Picture = null;
        }
        else
        {
            // LoadImageIntoTexture resizes the 1x1 placeholder to the image size, so the sprite
            // rect below covers the whole picture.
            Texture2D T = new Texture2D(1, 1);
            www.LoadImageIntoTexture(T);

            T.Compress(true);
            // The pivot is the centre of the sprite.
            NID.Picture = Sprite.Create(T, new Rect(0, 0, T.width, T.height), Vector2.one * 0.5f);
        }
    }

    public void ShowSpecial()
    {

        StartCoroutine(Run_ShowSpecial());

    }

    /// <summary>
    /// Searches by all promotion tags joined with " + ", gathers visible episode IDs from the
    /// matching series up to 30, then opens the special panel with them. Example: tags a, b, c give
    /// the search "a + b + c".
    /// </summary>
    IEnumerator Run_ShowSpecial()
    {
        JsonData Result = new JsonData();
        List<string> SIDs = new List<string>();
        string SearchString = string.Empty;
        for (int i = 0; i < PromotionTags.Count; i++)
        {
            if (i == 0)
            { SearchString += PromotionTags[i]; }
            else
            { SearchString = SearchString + " + " + PromotionTags[i]; }
        }
        Debug.Log(SearchString);
        yield return StartCoroutine(ComicServer.instance.Search_tag(SearchString,
        (JsonData value) =>
        {
            Result = value;
        }));

        if (Result["Status"].ToString() == "Success")
        {
            int SIDsCount = Result["SID"].Count;
            for (int i = 0; i < SIDsCount; i++)
            {
                SIDs.Add(Result["SID"][i].ToString());
            }
        }

        List<string> EIDs = new List<string>();
        JsonData SIDResult = new JsonData();
        for (int i = 0; i < SIDs.Count; i++)
        {
            yield return StartCoroutine(ComicServer.instance.GetSeriesInfo_Single(SIDs[i], (JsonData value) => { SIDResult = value; }));

            // Only the first series entry is read, for the AID that the episode request needs.
            string SidAID = SIDResult["List"][0]["AID"].ToString();


            yield return StartCoroutine(ComicServer.instance.GetEpisodeInfo(SidAID, SIDs[i], (JsonData value) => { Result = value; }));
            int EidCount = Result["List"].Count;
            for (int j = 0; j < EidCount; j++)
            {
                if (Result["List"][j]["Hide"].ToString() == "0")
                {
                    EIDs.Add(Result["List"][j]["ID"].ToString());
                    // At the 30th ID both loop counters are pushed to their ends, so no further
                    // episodes or series are requested.
                    if (EIDs.Count == 30)
                    {
                        j = EidCount;
                        i = SIDs.Count;
                    }
                }
            }
        }



        for (int i = 0; i < EIDs.Count; i++)
        {
            Debug.Log(EIDs[i].ToString());
        }

        // The panel is opened before its EIDs are set and loaded, and also opens with an empty
        // list when the search fails.
        PanelManager.Instance.ShowPanel(PanelManager.Instance.SpecialInfoPanel.gameObject);
        PanelManager.Instance.SpecialInfoPanel.EIDs = EIDs;
        PanelManager.Instance.SpecialInfoPanel.LoadSpecials();

    }

    /// <summary>
    /// Asks the user to confirm before quitting; the answer is passed to QuitQuestion.
    /// </summary>
    public void OnBack()
    { 
        ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
            "Exit aniComic?");
        ClientMessageManager.Instance.ShowConfirmMessage(QuitQuestion);
    }

    /// <summary>
    /// Quits only on a true answer; false leaves the app running.
    /// </summary>
    public void QuitQuestion(bool CloseTheApp)
    {
        if (CloseTheApp)
        { Application.Quit(); }
    }
    void Update()
    {
    }
}
