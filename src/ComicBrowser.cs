/*
 * Drives the reading of one comic episode. LoadXML builds the episode's data path from the server,
 * a local offline folder or the bundled sample, downloads the XML and splits it into Frame nodes
 * kept in FrameXmlNodes and FrameXmls, one per page, then hands the current page to the Viewer V.
 * Paging uses three MatDataHandlers as a sliding buffer: BackUpDataHandler for the page before
 * curPage, PreloadDataHandler1 for the next page and PreloadDataHandler2 for the one after.
 * GotoNextPage and GotoPrevPage either swap in a buffered handler or reload straight from the
 * node, and ResetPreloadData shifts or refills the buffer. Finishing the last page tears down the
 * stage, sound and buffers, shows EndOptions and reports the episode as done. The class also
 * handles likes, the VR camera toggle and launch URLs on regaining focus.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ComicBrowser : MonoBehaviour
{
    /// <summary>
    /// Set in Start; OnApplicationFocus reads V through it, so Start must have run before focus
    /// events are handled.
    /// </summary>
    public static ComicBrowser Instance;

    /// <summary>
    /// LoadXML overwrites this from ComicServer.instance.CurFileURL before each load, or with a
    /// local base path for the sample.
    /// </summary>
    public string URL = "http://www.comics-host.example/AnimComic/Bookcase/";
    public string baseicURL = "http://www.comics-host.example/AnimComic/Bookcase/";

    [HideInInspector]
    public string UserPID;
    [HideInInspector]
    public string StoryPID;
    [HideInInspector]
    public string EpisodePID;

    /// <summary>
    /// Episode ids for which LoadXML turns on V.EnableL2DModel; any other episode gets it turned
    /// off.
    /// </summary>
    public List<string> EIDs_WithL2D = new List<string>();

    /// <summary>
    /// Index into FrameXmlNodes of the page on screen. The handlers' Page values are compared
    /// against it to decide which buffer is valid.
    /// </summary>
    public int curPage = 0;              // 目前 Page

    public Viewer V;
    /// <summary>
    /// Parallel to FrameXmlNodes, same index per page. Both are filled by LoadXML and emptied by
    /// CleanViewerData, BackToStoryPage and the episode-switch methods.
    /// </summary>
    public List<string> FrameXmls = new List<string>();
    public List<XmlNode> FrameXmlNodes = new List<XmlNode>();

    /// <summary>
    /// Snapshot of the page before curPage, filled by BackUpCurPage when moving forward and used by
    /// GotoPrevPage.
    /// </summary>
    public MatDataHandler BackUpDataHandler;
    /// <summary>
    /// Buffer for page curPage + 1; GotoNextPage only swaps it in once its Phase is LOADED.
    /// </summary>
    public MatDataHandler PreloadDataHandler1;
    /// <summary>
    /// Buffer for page curPage + 2; ResetPreloadData moves it into PreloadDataHandler1 after a
    /// forward step.
    /// </summary>
    public MatDataHandler PreloadDataHandler2;
    public MatDataHandler LastMDH;

    public MatDataHandler MDHPrefab;
    public GameObject BarCallerObject;          // 開始觀看按鈕 , 文章介紹

    public GameObject EndOptions;

    public UnityEngine.UI.InputField Account;

    public UnityEngine.UI.Image LogoSprite;

    public tk2dCamera Kamera;

    public List<GameObject> ComicTopBotBlocks;

    public ButtonBase BtnLike;

    public EpisodeEndInfo CurEpisodeEndInfo;
    public bool CanReLogin;

    #region LowQuality switch

    /// <summary>
    /// Loaded in Start from PrefData, defaulting to true when nothing is saved.
    /// </summary>
    public bool LowQuality;

    #endregion LowQuality switch

    #region VR_Mod_NeededVars

    [Header("VR_Mod_NeededVars")]
    public GameObject VR_Camera;
    /// <summary>
    /// When true, LoadXML calls VR_ModeSwitch after a successful download. That call toggles, so VR
    /// ends up on only if the VR camera was inactive.
    /// </summary>
    public bool Default_VR;

    #endregion VR_Mod_NeededVars

    /// <summary>
    /// Unscaled time of the last accepted next or previous press. Rejected presses don't update it,
    /// so spamming can't push the window forward.
    /// </summary>
    private float LastNextBtnPressedTime;

    /// <summary>
    /// Runs once: stores the singleton, keeps the screen awake, caps at 30 fps, reads the quality
    /// setting and locks to landscape. It then checks for a launch URL with RestartApp false, so a
    /// URL is stored but the scene is not reloaded.
    /// </summary>
    private void Start()
    {
        Instance = GetComponent<ComicBrowser>();

        // Logs the aspect ratio as height over width, e.g. 1080 / 1920 = 0.5625 on a landscape
        // 16:9 screen.
        Debug.Log((float)Screen.height / (float)Screen.width);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 30;

        LowQuality = PrefData.GetBool(SaveBoolOptions.Client_LowQuality, true);

        Screen.orientation = ScreenOrientation.Landscape;

        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToLandscapeLeft = true;

        CheckUrlScheme();
    }

    /// <summary>
    /// Turns VR off only if the VR camera is active, restoring a white background. Culling mask 1
    /// &lt;&lt; 0 is 1, so the screen camera draws layer 0 only.
    /// </summary>
    public void HideVR_Camera()
    {
        if (VR_Camera != null)
        {
            var Kam = GetComponent<tk2dCamera>();

            if (VR_Camera.activeInHierarchy)
            {
                Input.gyro.enabled = false;
                VR_Camera.SetActive(false);
                Kam.ScreenCamera.backgroundColor = Color.white;
                Kam.ScreenCamera.cullingMask = 1 << 0;
            }
        }
    }

    /// <summary>
    /// StoryPID and EpisodePID (and UserPID) must be set before this call, because LoadXML builds
    /// its path from them.
    /// </summary>
    public void StartLoadStory()
    {
        BarCallerObject.SetActive(true);
        LoadingObj_Client.Instance.StartLoading();
        StartCoroutine(LoadXML());

        Camera.main.backgroundColor = Color.white;

        AdsManager.Instance.CacheInterstitial();
    }

    /// <summary>
    /// UserPID "Sample" makes LoadXML read the bundled sample from StreamingAssets instead of the
    /// server. Unlike StartLoadStory, no loading overlay is started.
    /// </summary>
    public void LoadSample()
    {
        UserPID = "Sample";
        BarCallerObject.SetActive(true);

        StartCoroutine(LoadXML());
    }

    public void ShowHideBar()
    {
    }

    /// <summary>
    /// Returns from reading to the story page by stopping and clearing everything the episode used.
    /// That covers the Live2D model, stage, BGM, frame lists, all three buffers, fade-out, VR and
    /// sound, so the next episode starts with no stale pages or audio.
    /// </summary>
    public void BackToStoryPage()
    {
        if (V.L2DModel != null)
        {
            V.L2DModel.Stop();
        }

        Application.targetFrameRate = 30;
        V.CleanStage();
        V.CleanStageAndBuildSprites_Part2();
        V.StopAllCoroutines();
        V.Page = 0;
        V.XMLString = string.Empty;

        #region BGM

        V.BGMs.Clear();
        curPage = 0;

        SoundSystem.Instance.StopAllBGM();

        // The loop below nulls clips on whatever entries the list holds after ResetBGMs has run.
        SoundSystem.Instance.BGM_AudioSourceWithVolume.Clear();

        SoundSystem.Instance.ResetBGMs();

        for (int a = 0; a < SoundSystem.Instance.BGM_AudioSourceWithVolume.Count; a++)
        {
            SoundSystem.Instance.BGM_AudioSourceWithVolume[a].AudioSource.clip = null;
        }

        #endregion BGM

        #region XmLNodeList

        FrameXmls.Clear();
        FrameXmlNodes.Clear();

        #endregion XmLNodeList

        #region MatDataHandlers

        // Clearing the buffers here keeps their Page values from matching pages of the next
        // episode loaded.
        V.RecycledMatData.Clear();

        BackUpDataHandler.CleanData();
        PreloadDataHandler1.CleanData();
        PreloadDataHandler2.CleanData();

        PreloadDataHandler1.BGMs.Clear();
        PreloadDataHandler2.BGMs.Clear();

        #endregion MatDataHandlers

        #region ComicFadeout

        V.planeFadeOutData.shouldWork = false;

        #endregion ComicFadeout

        #region VR

        if (VR_Camera != null)
        {
            var Kam = GetComponent<tk2dCamera>();

            if (VR_Camera.activeInHierarchy)
            {
                Input.gyro.enabled = false;
                VR_Camera.SetActive(false);
                Kam.ScreenCamera.backgroundColor = Color.white;
                Kam.ScreenCamera.cullingMask = 1 << 0;
            }
        }

        #endregion VR

        #region Sound

        SoundSystem.StopAllSound();

        #endregion Sound

        PanelManager.Instance.EndReadingPhase();

        #region StoryInfoPanel Show / Hide

        PanelManager.Instance.ShowPanel(PanelManager.Instance.StoryInfoPanel.gameObject, false);
        PanelManager.Instance.StoryInfoPanel.CheckForMissingCover();

        #endregion StoryInfoPanel Show / Hide

        BarCallerObject.SetActive(false);
        EndOptions.SetActive(false);

        #region Slider Style ViewerOptions Hide

        // If the options panel is open, its page slider is hidden and detached before the panel is
        // toggled closed.
        if (ViewerOptions.Instance.Show)
        {
            if (ViewerOptions.Instance.PageSlider != null)
            {
                ViewerOptions.Instance.PageSlider.gameObject.SetActive(false);
                ViewerOptions.Instance.PageSlider = null;
            }

            ViewerOptions.Instance.ShowHideControlPanel();
        }

        #endregion Slider Style ViewerOptions Hide

        foreach (GameObject a in ComicTopBotBlocks)
        {
            a.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Coroutine that chooses the XML location, downloads it and splits it into per-page Frame
    /// nodes. The sample path overrides both the offline and online paths.
    /// </summary>
    private IEnumerator LoadXML()
    {
        #region URL

        URL = ComicServer.instance.CurFileURL + "/Bookcase/";

        // The random value is appended as a "?t=" query so each request URL differs, e.g.
        // "...EpisiodeData.xml?t=0.42".
        string Path = URL +
                              UserPID + "/" +
                              StoryPID + "/" +
                              EpisodePID + "/" +
                              "EpisiodeData.xml" + "?t=" + UnityEngine.Random.value;

        #region OfflineMode

        // Offline builds a file URL under Application.dataPath/ACProject/<user>/<story>/<episode>.
        // Path.Combine inserts the platform's separator.
        if (ComicServer.instance.OfflineMode)
        {
            Path = "file://" + Application.dataPath;
            Path = System.IO.Path.Combine(Path, "ACProject");
            Path = System.IO.Path.Combine(Path, UserPID);
            Path = System.IO.Path.Combine(Path, StoryPID);
            Path = System.IO.Path.Combine(Path, EpisodePID);
            Path = System.IO.Path.Combine(Path, "EpisiodeData.xml");
        }

        #endregion OfflineMode

        // The sample always lives at Sample/0/0 no matter what StoryPID and EpisodePID are. URL is
        // also pointed at the local base.
        if (UserPID == "Sample")
        {
            URL = "file://" + Application.dataPath + "/StreamingAssets/";

            Path = "file://" + Application.dataPath + "/StreamingAssets/Sample/0/0/EpisiodeData.xml";

            #region Android

            if (Application.platform == RuntimePlatform.Android)
            {
                string dataPath = Application.streamingAssetsPath;
                URL = Application.streamingAssetsPath + "/";
                dataPath += "/Sample/0/0/EpisiodeData.xml";

                Path = dataPath;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                string dataPath = "file://" + Application.dataPath + "/Raw/";
                URL = dataPath;
                dataPath += "Sample/0/0/EpisiodeData.xml";

                Path = dataPath;
            }

            #endregion Android
        }

        #endregion URL

        // Resets curPage to 0 and empties both frame lists, so the list is rebuilt fresh and the
        // first page shown is index 0.
        CleanViewerData();

        #region WWW

        WWW www = new WWW(Path);
        yield return www;

        Debug.Log("Load xml from : " + www.url);

        // On a download error the story panel is shown again with a message and the loading
        // overlay is ended. The steps after this if/else still run.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            PanelManager.Instance.ShowPanel(PanelManager.Instance.StoryInfoPanel.gameObject, true);
            ClientMessageManager.Instance.SetTitleAndMessage("Error", "Something goes wrong.");
            LoadingObj_Client.Instance.EndLoading(0);
        }
        else
        {
            if (Default_VR)
            {
                VR_ModeSwitch();
            }

            PanelManager.Instance.GotoReadingPhase();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(www.text);
            // descendant::Frame selects Frame elements at any depth, in document order; each one
            // becomes one page.
            XmlNodeList FrameXmls = doc.SelectNodes("descendant::Frame");

            XMLParserd parser = new XMLParserd();
            for (int i = 0; i < FrameXmls.Count; i++)
            {
                // Each Frame node is cloned and stored, and its XML text goes into the field
                // FrameXmls (hidden here by the local of the same name) for Viewer and MatDataHandler.
                XmlNode node = FrameXmls[i].Clone();
                this.FrameXmlNodes.Add(node);
                this.FrameXmls.Add(node.OuterXml);
            }

            // curPage is 0 here after CleanViewerData, so this shows the first frame.
            V.SetXML(FrameXmlNodes[curPage]);

        }

        #endregion WWW
        // Runs after both the success and error branches: marks the episode opened, refreshes the
        // like button and shows the top/bottom blocks.
        SetFlagOpen();
        ResetLikeBtn();

        foreach (GameObject Blocks in ComicTopBotBlocks)
        {
            Blocks.gameObject.SetActive(true);
        }

        if (EIDs_WithL2D.Contains(EpisodePID))
        {
            V.EnableL2DModel = true;
        }
        else
        {
            V.EnableL2DModel = false;
        }
    }

    #region Flags

    /// <summary>
    /// Only reports to the server when online; offline it does nothing.
    /// </summary>
    private void SetFlagOpen()
    {
        if (!ComicServer.instance.OfflineMode)
        {
            StartCoroutine(RunSetFlagOpen());
        }
    }

    /// <summary>
    /// The server call writes its JSON reply into Result through the callback. Status is read only
    /// after the nested coroutine finishes.
    /// </summary>
    private IEnumerator RunSetFlagOpen()
    {
        #region Server Check

        JsonData Result = new JsonData();

        yield return StartCoroutine(ComicServer.instance.SetFlag_Open(EpisodePID, value =>
        {
            Result = value;
        }));

        if (Result["Status"].ToString() == "Success")
        {
            Debug.Log("SetFlag " + EpisodePID + " Open");
        }

        #endregion Server Check
    }

    #endregion Flags

    #region NextPage ,PrevPage

    /// <summary>
    /// Advances one page using PreloadDataHandler1 as the new stage content. On the last page it
    /// only logs.
    /// </summary>
    public void GotoNextPageViaPreloadData()
    {
        if (curPage < FrameXmlNodes.Count - 1)
        {
            curPage += 1;

            V.CleanStage();
            V.GetPreloadData(PreloadDataHandler1);
        }
        else
        {
            Debug.Log("EpisodeEnd");
        }
    }

    /// <summary>
    /// Like GotoNextPageViaPreloadData, but takes the stage from PreloadDataHandler2. With AutoNext
    /// on, it passes that handler's preloaded image count to CleanStage_Preserve instead of doing a
    /// full CleanStage.
    /// </summary>
    public void GotoNextTwoPageViaPreloadData()
    {
        if (curPage < FrameXmlNodes.Count - 1)
        {
            curPage += 1;

            if (V.AutoNext)
            {
                V.CleanStage_Preserve(PreloadDataHandler2.GetPreloadedImgCount());
            }
            else
            {
                V.CleanStage();
            }

            V.GetPreloadData(PreloadDataHandler2);
        }
        else
        {
            Debug.Log("EpisodeEnd");
        }
    }

    /// <summary>
    /// Steps back one page using the backup buffer. The two copies below shift the window back
    /// before curPage changes. For example, with curPage 5, backup 4, pre1 6 and pre2 7, pre2
    /// becomes 6, pre1 becomes 5 and page 4 is shown.
    /// </summary>
    public void GotoPrevPageViaBackUpData()
    {
        if (curPage > 0)
        {
            Debug.Log("Loading ViaBackUpData");
            Debug.Log("BackUpDataHandler xml : " + BackUpDataHandler.XMLString);

            #region Buffer

            // Must run before BackUpCurPageToPreload1, which overwrites PreloadDataHandler1.
            BackUpPreload1ToPreload2_BeforeGoToPrev();

            BackUpCurPageToPreload1();

            #endregion Buffer

            curPage -= 1;

            V.CleanStage();

            V.GetPreloadData(BackUpDataHandler);
        }
        else
        {
            Debug.Log("EpisodeTop");
        }
    }

    /// <summary>
    /// After the delay, advances one page by loading the node directly, not through a buffer, and
    /// closes the options panel if open.
    /// </summary>
    public IEnumerator PreviewNextPage(float delay)
    {
        yield return new WaitForSeconds(delay);

        curPage += 1;

        V.CleanStage();

        V.viaPreload = false;
        V.SetXML(FrameXmlNodes[curPage]);

        if (ViewerOptions.Instance.Show)
        {
            ViewerOptions.Instance.ShowHideControlPanel();
        }
    }

    #endregion NextPage ,PrevPage

    #region Buffer

    /// <summary>
    /// Snapshots the viewer's current page into BackUpDataHandler and marks it LOADED so
    /// GotoPrevPage can reuse it. GotoNextPage calls this before swapping in the next page.
    /// </summary>
    public void BackUpCurPage()
    {
        BackUpDataHandler.CleanData();

        BackUpDataHandler.Page = V.Page;
        for (int i = 0; i < V.MatToLoad.Count; i++)
        {
            BackUpDataHandler.MatToLoad.Add(V.MatToLoad[i]);
        }
        BackUpDataHandler.XMLString = V.XMLString;
        BackUpDataHandler.FrameNode = V.FrameNode;

        BackUpDataHandler.Phase = ViewerPhase.LOADED;
    }

    /// <summary>
    /// Copies the viewer's current page into PreloadDataHandler1. It is marked LOADING, unlike the
    /// LOADED mark in the other two copy methods.
    /// </summary>
    public void BackUpCurPageToPreload1()
    {
        PreloadDataHandler1.CleanData();

        PreloadDataHandler1.Page = V.Page;
        for (int i = 0; i < V.MatToLoad.Count; i++)
        {
            PreloadDataHandler1.MatToLoad.Add(V.MatToLoad[i]);
        }
        PreloadDataHandler1.XMLString = V.XMLString;
        PreloadDataHandler1.FrameNode = V.FrameNode;

        PreloadDataHandler1.Phase = ViewerPhase.LOADING;
    }

    /// <summary>
    /// Copies PreloadDataHandler1 into PreloadDataHandler2 and marks it LOADED.
    /// </summary>
    public void BackUpPreload1ToPreload2_BeforeGoToPrev()
    {
        PreloadDataHandler2.CleanData();

        PreloadDataHandler2.Page = PreloadDataHandler1.Page;
        for (int i = 0; i < PreloadDataHandler1.MatToLoad.Count; i++)
        {
            PreloadDataHandler2.MatToLoad.Add(PreloadDataHandler1.MatToLoad[i]);
        }
        PreloadDataHandler2.XMLString = PreloadDataHandler1.XMLString;
        PreloadDataHandler2.FrameNode = PreloadDataHandler1.FrameNode;

        PreloadDataHandler2.Phase = ViewerPhase.LOADED;
    }

    /// <summary>
    /// Realigns the two preload buffers with curPage in one of four cases: already aligned, both
    /// empty, just moved forward, or anything else.
    /// </summary>
    public void ResetPreloadData()
    {
        Debug.Log("Start Loading preload");
        Debug.LogWarning("ResetPreloadData");

        // PreloadDataHandler1 already holds the page after curPage, so nothing is reloaded.
        if (curPage + 1 == PreloadDataHandler1.Page)
        {
            Debug.Log("ResetPreloadData : Go to prev page");

            Debug.Log("ResetPreloadData : Do nothing");
        }
        else if (PreloadDataHandler1.MatToLoad.Count == 0 && PreloadDataHandler2.MatToLoad.Count == 0)
        {
            #region Init Case

            Debug.Log("ResetPreloadData : Start From Page 1");

            // Each buffer is filled only if its page exists. For example, with 10 pages and
            // curPage 8, page 9 is loaded into PreloadDataHandler1 and PreloadDataHandler2 stays
            // empty because 10 is out of range.
            if (PreloadDataHandler1.Page != curPage + 1 && curPage + 1 < FrameXmlNodes.Count)
            {
                PreloadDataHandler1.MatToLoad.Clear();

                PreloadDataHandler1.SetXml(FrameXmlNodes[curPage + 1]);
            }

            if (PreloadDataHandler2.Page != curPage + 2 && curPage + 2 < FrameXmlNodes.Count)
            {
                PreloadDataHandler2.MatToLoad.Clear();

                PreloadDataHandler2.SetXml(FrameXmlNodes[curPage + 2]);
            }

            #endregion Init Case
        }
        else if (curPage == PreloadDataHandler1.Page)
        {
            Debug.Log("ResetPreloadData : Go to next page");

            PreloadDataHandler1.MatToLoad.Clear();

            // PreloadDataHandler2's page, images and BGMs move into PreloadDataHandler1, which
            // becomes the next-page buffer.
            PreloadDataHandler1.Page = PreloadDataHandler2.Page;
            PreloadDataHandler1.XMLString = PreloadDataHandler2.XMLString;
            PreloadDataHandler1.FrameNode = PreloadDataHandler2.FrameNode;
            for (int i = 0; i < PreloadDataHandler2.MatToLoad.Count; i++)
            {
                PreloadDataHandler1.MatToLoad.Add(PreloadDataHandler2.MatToLoad[i]);
            }

            for (int BGMCounter = 0; BGMCounter < PreloadDataHandler2.BGMs.Count; BGMCounter++)
            {
                PreloadDataHandler1.BGMs.Add(PreloadDataHandler2.BGMs[BGMCounter]);
            }

            PreloadDataHandler1.RetryPreloadL2DDatas();

            PreloadDataHandler1.Phase = ViewerPhase.LOADING;

            // PreloadDataHandler2 is then refilled with curPage + 2 if that page exists.
            if (PreloadDataHandler2.Page != curPage + 2 && curPage + 2 < FrameXmlNodes.Count)
            {
                PreloadDataHandler2.CleanData();

                PreloadDataHandler2.BGMs = new List<BGM_Source>();

                PreloadDataHandler2.SetXml(FrameXmlNodes[curPage + 2]);
            }
        }
        else
        {
            // Any other mismatch, such as after a jump, drops both buffers and reloads curPage + 1
            // and curPage + 2 within range.
            Debug.Log("ResetPreloadData : Reset All");

            PreloadDataHandler1.CleanData();

            PreloadDataHandler2.CleanData();

            if (PreloadDataHandler1.Page != curPage + 1 && curPage + 1 < FrameXmlNodes.Count)
            {
                PreloadDataHandler1.MatToLoad.Clear();
                PreloadDataHandler1.BGMs.Clear();
                PreloadDataHandler1.SetXml(FrameXmlNodes[curPage + 1]);
            }

            if (PreloadDataHandler2.Page != curPage + 2 && curPage + 2 < FrameXmlNodes.Count)
            {
                PreloadDataHandler2.MatToLoad.Clear();
                PreloadDataHandler2.BGMs.Clear();
                PreloadDataHandler2.SetXml(FrameXmlNodes[curPage + 2]);
            }
        }
    }

    /// <summary>
    /// Debounces paging to one second. For example, last press at 12.0 and a new press at 12.6 is
    /// rejected: the hint plays, and the buffers are rebuilt if PreloadDataHandler1 isn't on V.Page
    /// + 1. A press at 13.1 passes.
    /// </summary>
    public bool PassedNextBtnPressedTime()
    {
        if (Time.unscaledTime < LastNextBtnPressedTime + 1.0f)
        {
            V.FrameEndedHintObject.PlayingSwitch(true);

            Debug.Log("Press too fast");

            if (PreloadDataHandler1.Page != V.Page + 1)
            {
                ResetPreloadData();
            }

            return false;
        }
        return true;
    }

    /// <summary>
    /// Handles the next action. Before the last page it either swaps in the loaded next page, waits
    /// or retries a preload in progress or failed, or forces the current frame to end. On the last
    /// page it runs the end-of-episode teardown once the frame has ended.
    /// </summary>
    public void GotoNextPage()
    {
        if (!PassedNextBtnPressedTime()) { return; }

        LastNextBtnPressedTime = Time.unscaledTime;

        if (curPage < FrameXmlNodes.Count - 1)
        {
            bool GoToNewData = false;

            // The swap is taken only when the next page is both the buffered page and fully
            // LOADED; the current page is backed up first so GotoPrevPage can return to it.
            if (PreloadDataHandler1.Page == curPage + 1 && PreloadDataHandler1.Phase == ViewerPhase.LOADED)
            {
                GoToNewData = true;
            }

            if (GoToNewData)
            {
                BackUpCurPage();

                GotoNextPageViaPreloadData();

                #region Slider Style ViewerOptions Hide

                if (ViewerOptions.Instance.Show)
                {
                    ViewerOptions.Instance.HideControlPanel();
                }

                #endregion Slider Style ViewerOptions Hide
            }
            else if (PreloadDataHandler1.Page == curPage + 1)
            {
                if (PreloadDataHandler1.Phase == ViewerPhase.LOADING)
                {
                    Debug.Log("Waiting for preload");

                    if (!V.AutoNext)
                    {
                        V.FrameEndedHintObject.PlayingSwitch(true);
                    }
                }
                else if (PreloadDataHandler1.Phase == ViewerPhase.FAILED)
                {
                    Debug.Log("Preload failed");

                    PreloadDataHandler1.Retry();

                    V.FrameEndedHintObject.PlayingSwitch(true);
                }
            }
            else if (PreloadDataHandler1.Page == curPage && PreloadDataHandler2.Phase == ViewerPhase.LOADED)
            {
                V.ForceEndFrame();

                #region Slider Style ViewerOptions Hide

                if (ViewerOptions.Instance.Show)
                {
                    ViewerOptions.Instance.HideControlPanel();
                }

                #endregion Slider Style ViewerOptions Hide
            }
        }
        else if (V.isFrameEnded)
        {
            Debug.Log("EpisodeEnd");

            if (V.L2DModel != null)
            {
                V.L2DModel.Stop();
            }

            #region EpID per song

            EndOptions.SetActive(true);

            #endregion EpID per song

            #region VR

            // Pushes the EndOptions panel only if it isn't already on top of the panel record, so
            // repeated presses don't show it twice.
            if (PanelManager.Instance.PanelRecord[PanelManager.Instance.PanelRecord.Count - 1] != EndOptions.GetComponent<PanelBase>())
            {
                PanelManager.Instance.ShowPanel(EndOptions, true);

                if (VR_Camera != null)
                {
                    var Kam = GetComponent<tk2dCamera>();

                    if (VR_Camera.activeInHierarchy)
                    {
                        Input.gyro.enabled = false;
                        VR_Camera.SetActive(false);
                        Kam.ScreenCamera.backgroundColor = Color.white;
                        Kam.ScreenCamera.cullingMask = 1 << 0;
                    }
                }
            }

            #endregion VR

            PanelManager.Instance.EndReadingPhase();

            V.FrameEndedHintObject.PlayingSwitch(false);

            #region Reset State

            V.CleanStage();
            V.CleanStageAndBuildSprites_Part2();

            #region BGM

            SoundSystem.Instance.StopAllBGM();

            SoundSystem.Instance.BGM_AudioSourceWithVolume.Clear();

            SoundSystem.Instance.ResetBGMs();

            #endregion BGM

            #region MatDataHandlers

            BackUpDataHandler.CleanData();
            PreloadDataHandler1.CleanData();
            PreloadDataHandler2.CleanData();

            #endregion MatDataHandlers

            #region Slider Style ViewerOptions_Show

            if (ViewerOptions.Instance.Show)
            {
                ViewerOptions.Instance.HideControlPanel();
            }

            #endregion Slider Style ViewerOptions_Show

            TopPlane.Topplane.SetColor(Color.white);
            TopPlane.Topplane.setAlpha(0);

            foreach (GameObject a in ComicTopBotBlocks)
            {
                a.gameObject.SetActive(false);
            }

            #endregion Reset State

            // Reports completion to the server and records the episode id locally.
            SetFlagDone();
        }
        else
        {
            V.ForceEndFrame();
        }
    }

    /// <summary>
    /// Jumps to any page. All three buffers are cleaned because none of them matches the new
    /// position, and the node is loaded directly.
    /// </summary>
    public void GoToPage(int pageIndex)
    {
        curPage = pageIndex;

        #region MatDataHandlers

        BackUpDataHandler.CleanData();
        PreloadDataHandler1.CleanData();
        PreloadDataHandler2.CleanData();

        #endregion MatDataHandlers

        V.CleanStage();

        V.viaPreload = false;
        V.SetXML(FrameXmlNodes[curPage]);
    }

    #endregion Buffer

    #region Flags

    private void SetFlagDone()
    {
        if (!ComicServer.instance.OfflineMode)
        {
            StartCoroutine(RunSetFlagDone());
        }
    }

    /// <summary>
    /// The local done list is updated after the server call whatever Status came back.
    /// </summary>
    private IEnumerator RunSetFlagDone()
    {
        #region Server Check

        JsonData Result = new JsonData();

        yield return StartCoroutine(ComicServer.instance.SetFlag_Done(EpisodePID, value =>
        {
            Result = value;
        }));

        if (Result["Status"].ToString() == "Success")
        {
            Debug.Log("SetFlag " + EpisodePID + " Done");
        }

        #endregion Server Check

        #region Local Check

        List<string> DoneEids = PrefData.GetStringArray(SaveStringArrayOptions.User_DoneEIDs);

        DoneEids.Add(EpisodePID);

        PrefData.SetStringArray(SaveStringArrayOptions.User_DoneEIDs, DoneEids);

        #endregion Local Check
    }

    #endregion Flags

    #region Replay , GoToPrev

    /// <summary>
    /// Restarts at frame 0 without downloading again, re-showing the reading UI. Only allowed once
    /// the viewer has finished loading.
    /// </summary>
    public void ReplayFromFirstPage()
    {
        if (V.Phase == ViewerPhase.LOADED)
        {
            List<string> TempXmls = FrameXmls;

            EndOptions.SetActive(false);

            PanelManager.Instance.TopPanel.gameObject.SetActive(false);

            BarCallerObject.SetActive(true);

            #region Slider Style ViewerOptions Show

            if (ViewerOptions.Instance.Show)
            {
                ViewerOptions.Instance.ShowHideControlPanel();
            }

            #endregion Slider Style ViewerOptions Show

            foreach (GameObject Blocks in ComicTopBotBlocks)
            {
                Blocks.gameObject.SetActive(true);
            }

            V.viaPreload = false;
            V.SetXML(FrameXmlNodes[0]);
            curPage = 0;

            FrameXmls = TempXmls;
        }
        else
        {
            Debug.Log("Can't replay , Wait for Loading phase over");
        }
    }

    /// <summary>
    /// Reloads the current page from its node once the viewer is LOADED, and closes the end
    /// options.
    /// </summary>
    public void ReplayCurPage()
    {
        if (V.Phase == ViewerPhase.LOADED)
        {
            V.CleanStage();
            V.viaPreload = false;
            V.SetXML(FrameXmlNodes[curPage]);
            EndOptions.SetActive(false);

            #region Slider Style ViewerOptions Show

            if (ViewerOptions.Instance.Show)
            {
                ViewerOptions.Instance.ShowHideControlPanel();
            }

            #endregion Slider Style ViewerOptions Show
        }
        else
        {
            Debug.Log("Can't replay , Wait for Loading phase over");
        }
    }

    /// <summary>
    /// Steps back one page, debounced like GotoNextPage. For example, with curPage 3 and backup on
    /// page 2, the buffer is swapped in. If the backup holds another page (e.g. after GoToPage),
    /// page 2 is loaded from its node.
    /// </summary>
    public void GotoPrevPage()
    {
        if (curPage > 0)
        {
            if (!PassedNextBtnPressedTime()) { return; }

            LastNextBtnPressedTime = Time.unscaledTime;

            Debug.Log("BackUpDataHandler.Page :" + BackUpDataHandler.Page);

            Debug.Log("curPage :" + curPage);

            int tempCurPage = curPage;
            tempCurPage -= 1;

            Debug.Log("tempCurPage : " + tempCurPage);

            if (BackUpDataHandler.Page == tempCurPage)
            {
                Debug.Log("GotoPrevPageViaBackUp Handler");

                GotoPrevPageViaBackUpData();

                #region Slider Style ViewerOptions Hide

                if (ViewerOptions.Instance.Show)
                {
                    ViewerOptions.Instance.HideControlPanel();
                }

                #endregion Slider Style ViewerOptions Hide
            }
            else
            {
                curPage = tempCurPage;

                V.CleanStage();

                V.viaPreload = false;
                V.SetXML(FrameXmlNodes[tempCurPage]);

                #region Slider Style ViewerOptions Hide

                if (ViewerOptions.Instance.Show)
                {
                    ViewerOptions.Instance.HideControlPanel();
                }

                #endregion Slider Style ViewerOptions Hide
            }
        }
        else
        {
            Debug.Log("Reach Top , Check previous episode");
        }
    }

    /// <summary>
    /// Finds the first episode whose Volume is one less than the current one (e.g. 3 gives 2),
    /// clears the viewer and frame lists, stops sound and opens it. With no match, nothing happens.
    /// </summary>
    public void GoToPrevEID()
    {
        Debug.Log("GoToPrevEID");

        {
            for (int i = 0; i < PanelManager.Instance.StoryInfoPanel.Episodes.Count; i++)
            {
                if (PanelManager.Instance.StoryInfoPanel.Episodes[i].EpisodeEndInfo.Volume == (CurEpisodeEndInfo.Volume - 1))
                {
                    Debug.Log("PrevVolume : " + PanelManager.Instance.StoryInfoPanel.Episodes[i].EpisodeEndInfo.Volume);

                    V.CleanStage();
                    V.StopAllCoroutines();
                    V.Page = 0;
                    V.XMLString = string.Empty;
                    curPage = 0;
                    FrameXmls.Clear();
                    FrameXmlNodes.Clear();
                    Debug.Log("GoToPrevEID : bug ");

                    #region Sound

                    SoundSystem.StopAllSound();

                    #endregion Sound

                    PanelManager.Instance.StoryInfoPanel.Episodes[i].ReadEpisode();

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same as GoToPrevEID, but it looks for Volume + 1.
    /// </summary>
    public void GoToNextEID()
    {
        {
            for (int i = 0; i < PanelManager.Instance.StoryInfoPanel.Episodes.Count; i++)
            {
                if (PanelManager.Instance.StoryInfoPanel.Episodes[i].EpisodeEndInfo.Volume == (CurEpisodeEndInfo.Volume + 1))
                {
                    V.CleanStage();
                    V.StopAllCoroutines();
                    V.Page = 0;
                    V.XMLString = string.Empty;
                    FrameXmls.Clear();
                    FrameXmlNodes.Clear();
                    Debug.Log("GoToNextEID : bug ");

                    curPage = 0;
                    FrameXmls.Clear();
                    FrameXmlNodes.Clear();

                    #region Sound

                    SoundSystem.StopAllSound();

                    #endregion Sound

                    PanelManager.Instance.StoryInfoPanel.Episodes[i].ReadEpisode();

                    break;
                }
            }
        }
    }

    #endregion Replay , GoToPrev

    #region CleanAllData

    /// <summary>
    /// Resets page counters and frame lists and makes the top overlay transparent white. The
    /// preload buffers are left untouched.
    /// </summary>
    public void CleanViewerData()
    {
        V.Page = 0;
        V.XMLString = string.Empty;
        curPage = 0;
        FrameXmls.Clear();
        FrameXmlNodes.Clear();

        TopPlane.Topplane.SetColor(Color.white);
        TopPlane.Topplane.setAlpha(0);
    }

    #endregion CleanAllData

    #region Like This Episode

    /// <summary>
    /// Toggles the like: if the episode id is in the liked list a removal starts, otherwise a like
    /// starts.
    /// </summary>
    public void LikeThisEpisode()
    {
        if (BtnLike)
        {
            bool Liked = false;

            for (int i = 0; i < PrefData.LikeEIDs.Count; i++)
            {
                if (PrefData.LikeEIDs[i] == EpisodePID)
                {
                    Liked = true;

                    StartCoroutine(RunRemoveLikeThisEpisode());
                }
            }

            if (Liked == false)
            {
                StartCoroutine(RunLikeThisEpisode());
            }
        }
    }

    public void ResetLikeBtn()
    {
        if (!BtnLike) { return; }

        Debug.Log("ResetLikeBtn");
        BtnLike.Btn.interactable = true;

        for (int i = 0; i < PrefData.LikeEIDs.Count; i++)
        {
            if (PrefData.LikeEIDs[i] == EpisodePID)
            {
                BtnLike.Btn.interactable = true;
            }
        }
    }

    /// <summary>
    /// Online, the local liked list and saved prefs change only after the server reports Success;
    /// offline they change at once. Both paths then refresh the end-options panel and show a
    /// message.
    /// </summary>
    private IEnumerator RunLikeThisEpisode()
    {
        #region Server Check

        if (!ComicServer.instance.OfflineMode)
        {
            JsonData Result = new JsonData();

            yield return StartCoroutine(ComicServer.instance.SetFlag_Like_EID(EpisodePID, value =>
            {
                Result = value;
            }));

            if (Result["Status"].ToString() == "Success")
            {
                PrefData.LikeEIDs.Add(EpisodePID);
                PrefData.SetStringArray(SaveStringArrayOptions.User_LikedEIDs, PrefData.LikeEIDs);

                ResetLikeBtn();

                Debug.Log("SetFlag " + EpisodePID + " Like");

                PanelManager.Instance.EndOptionsPanel.CheckFavoriteOrLike();

                ClientMessageManager.Instance.SetTitleAndMessage
                (
                LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
                LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_LikeDone")
                );
            }
        }
        else//in OfflineMode
        {
            PrefData.LikeEIDs.Add(EpisodePID);
            PrefData.SetStringArray(SaveStringArrayOptions.User_LikedEIDs, PrefData.LikeEIDs);

            ResetLikeBtn();

            Debug.Log("SetFlag " + EpisodePID + " Like");

            PanelManager.Instance.EndOptionsPanel.CheckFavoriteOrLike();

            ClientMessageManager.Instance.SetTitleAndMessage
            (
            LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
            LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_LikeDone")
            );
        }

        #endregion Server Check
    }

    /// <summary>
    /// Mirror of RunLikeThisEpisode that removes the episode id from the liked list.
    /// </summary>
    private IEnumerator RunRemoveLikeThisEpisode()
    {
        #region Server Check

        if (!ComicServer.instance.OfflineMode)
        {
            JsonData Result = new JsonData();

            yield return StartCoroutine(ComicServer.instance.SetFlag_RemoveLike_EID(EpisodePID, value =>
            {
                Result = value;
            }));

            if (Result["Status"].ToString() == "Success")
            {
                PrefData.LikeEIDs.Remove(EpisodePID);
                PrefData.SetStringArray(SaveStringArrayOptions.User_LikedEIDs, PrefData.LikeEIDs);

                ResetLikeBtn();

                Debug.Log("SetFlag " + EpisodePID + " Remove Like");

                PanelManager.Instance.EndOptionsPanel.CheckFavoriteOrLike();

                ClientMessageManager.Instance.SetTitleAndMessage
                (
                LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
                LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_LikeCancle")
                );
            }
        }
        else
        {
            PrefData.LikeEIDs.Remove(EpisodePID);
            PrefData.SetStringArray(SaveStringArrayOptions.User_LikedEIDs, PrefData.LikeEIDs);

            ResetLikeBtn();

            Debug.Log("SetFlag " + EpisodePID + " Remove Like");

            PanelManager.Instance.EndOptionsPanel.CheckFavoriteOrLike();

            ClientMessageManager.Instance.SetTitleAndMessage
            (
            LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
            LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_LikeCancle")
            );
        }

        #endregion Server Check
    }

    #endregion Like This Episode

    /// <summary>
    /// On regaining focus with a user id present, re-checks the launch URL with restart enabled. If
    /// a scheme command is pending, it is moved to the converted slot, cleared, and scene 0 is
    /// reloaded.
    /// </summary>
    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus && CanReLogin && !Instance.V.PlayingComic)
        {
            if ((string.IsNullOrEmpty(PrefData.GetString(SaveStringsOptions.User_Username)) &&
               !string.IsNullOrEmpty(PrefData.GetString(SaveStringsOptions.User_Password))))
            {
            }
        }

        if (focusStatus)
        {
            if (string.IsNullOrEmpty(ComicServer.s_UID)) { return; }

            CheckUrlScheme(true);

            if (!string.IsNullOrEmpty(PrefData.GetString(SaveStringsOptions.URL_SchemeCommand)))
            {
                PrefData.SetString(SaveStringsOptions.URL_ConvertedUrlScheme, PrefData.GetString(SaveStringsOptions.URL_SchemeCommand));
                PrefData.SetString(SaveStringsOptions.URL_SchemeCommand, string.Empty);

                UnityEngine.SceneManagement.SceneManager.LoadScene(0);

            }
        }
    }

    /// <summary>
    /// After the server accepts, the editor language is set from the device system language, not
    /// from SelectedLanguage. Any language without a branch falls back to "ENG". The choice is
    /// saved, localized texts and sprites are reapplied and scene 0 is reloaded.
    /// </summary>
    private IEnumerator RunSetUserInfo_Language(string SelectedLanguage)
    {
        #region Server Check

        JsonData result = new JsonData();
        PanelManager.Instance.ClientLoadingObj.StartLoading();

        yield return StartCoroutine(ComicServer.instance.SetUserInfo_Language(SelectedLanguage, value =>
        {
            result = value;
        }));

        if (result["Status"].ToString() == "Success")
        {
            #region Change Language in editor

            if (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
            {
                EditorCore.Language = "CHT";
            }
            else if (Application.systemLanguage == SystemLanguage.Japanese)
            {
                EditorCore.Language = "JPN";
            }
            else if (Application.systemLanguage == SystemLanguage.English)
            {
                EditorCore.Language = "ENG";
            }
            else if (Application.systemLanguage == SystemLanguage.Thai)
            {
                EditorCore.Language = "THA";
            }
            else if (Application.systemLanguage == SystemLanguage.Korean)
            {
                EditorCore.Language = "KOR";
            }
            else if (Application.systemLanguage == SystemLanguage.French)
            {
                EditorCore.Language = "FRA";
            }
            else
            {
                EditorCore.Language = "ENG";
            }

            #endregion Change Language in editor

            PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.Language);

            LocalizationText[] LTs = FindObjectsOfType<LocalizationText>();
            foreach (LocalizationText LT in LTs)
            {
                LT.ApplyLanguage();
            }

            LocalizationSprite[] LSs = FindObjectsOfType<LocalizationSprite>();
            foreach (LocalizationSprite LS in LSs)
            {
                LS.ApplyLanguage();
            }

            Application.LoadLevel(0);
        }

        #endregion Server Check
    }

    #region VR_Mod

    /// <summary>
    /// Toggles VR. Turning it on enables the gyro, shows the VR camera, blacks out the background
    /// and sets culling mask 0 &lt;&lt; 0, which is 0, so the screen camera draws no layers.
    /// Turning it off restores layer 0 only.
    /// </summary>
    public void VR_ModeSwitch()
    {
        if (VR_Camera != null)
        {
            tk2dCamera Kam = GetComponent<tk2dCamera>();

            if (VR_Camera.activeInHierarchy)
            {
                Input.gyro.enabled = false;
                VR_Camera.SetActive(false);
                Kam.ScreenCamera.backgroundColor = Color.white;
                Kam.ScreenCamera.cullingMask = 1 << 0;
            }
            else
            {
                Input.gyro.enabled = true;
                VR_Camera.SetActive(true);
                Kam.ScreenCamera.backgroundColor = Color.black;
                Kam.ScreenCamera.cullingMask = 0 << 0;
            }
        }
    }

    #endregion VR_Mod

    /// <summary>
    /// Signs in with the stored username and password. On any status other than Success it starts a
    /// new ReLogin, so it keeps retrying until the server reports Success.
    /// </summary>
    private IEnumerator ReLogin()
    {
        Debug.Log("Start Relogin");

        #region Server Check

        JsonData result = new JsonData();
        PanelManager.Instance.ClientLoadingObj.StartLoading();

        yield return StartCoroutine(ComicServer.instance.SignIn(PrefData.GetString(SaveStringsOptions.User_Username), PrefData.GetString(SaveStringsOptions.User_Password), value =>
        {
            result = value;
        }));

        if (result["Status"].ToString() == "Success")
        {
            LoadingObj_Client.Instance.EndLoading(1.0f);
        }
        else
        {
            LoadingObj_Client.Instance.StartLoading();
            StartCoroutine_Auto(ReLogin());
        }

        #endregion Server Check
    }

    /// <summary>
    /// Reads the launched URL. If it is non-empty but lacks "anicomic", the pending command is
    /// cleared and no restart happens. The URL is stored as the converted scheme either way, and
    /// with RestartApp true the active scene is reloaded.
    /// </summary>
    public void CheckUrlScheme(bool RestartApp = false)
    {
        Debug.Log("Start CheckUrlScheme");

        string URLScheme = string.Empty;

        Debug.Log(URLScheme = CustomUrlSchemeAndroid.GetLaunchedUrl(false));

        URLScheme = CustomUrlSchemeAndroid.GetLaunchedUrl(true);

        if (!string.IsNullOrEmpty(URLScheme))
        {
            Debug.Log("URL Scheme ::" + URLScheme);

            if (!URLScheme.Contains("anicomic"))
            {
                Debug.Log("URL Scheme not cotains string anicomic , won't restart app");
                PrefData.SetString(SaveStringsOptions.URL_SchemeCommand, string.Empty);
                RestartApp = false;
            }

            PrefData.SetString(SaveStringsOptions.URL_ConvertedUrlScheme, URLScheme);

            if (RestartApp)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene((UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex));
                Debug.Log("URL Scheme IN::" + URLScheme);
            }
            else
            {
                Debug.Log("URL Scheme OUT::" + URLScheme);
            }
        }
    }
}
