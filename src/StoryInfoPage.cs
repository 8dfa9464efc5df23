using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine.UI;
using LitJson;
using System;
using VoxelBusters.NativePlugins;
using DG.Tweening;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class StoryInfoPage : PanelBase
{
    #region Variables
    //Series Info
    public string AID;
    public string SID;
    public string Language;
    public string Title;
    public string Description;
    public string DescriptionShort;
    public string Tags;
    public string Price;
    public string Hide;
    public string FileURL;

    public Image Cover;//圖片
    public bool ExtendCoverMask;
    public Image CoverMask;
    public Image Arrow;
    public string CoverURL;
    public RectTransform RectTran;

    public int Volumes;

    public Texture2D After;

    public Text Text_Title;                 //Title文字
    public Text Text_AuthorName;            //AuthorName文字
    public Text Text_Description;           //Description文字
    public Text Text_Volume;                //Volume文字

    public EpisodeInfo EpsodeInfoPrefab;
    public int RowCount = 1;
    public RectTransform Container;
    public RectTransform ContentRect;

    public RectTransform EpisodeRect;
    public RectTransform EpisodeContainer;
    public List<EpisodeInfo> Episodes;
    public AuthorInfoData CurAuthorInfoData;
    public ScrollRect mScrollRect;
    public Scrollbar m_ScrollBar;

    //Sharing
    public RectTransform SharingPanel;

    //Favorite & Subscribe
    public ButtonBase BtnFavorite;
    public Sprite Favorite;
    public Sprite CancleFavorite;

    public ButtonBase BtnSubscribe;
    public Button BtnSharingCancle;

    public bool IsFavorite = false;
    public bool IsSubscribe = false;

    public List<LanInfo> LanTxt = new List<LanInfo>();
    #endregion

    public Scrollbar mScrollbar;

    public List<string> SharingStringCHT;
    public List<string> SharingStringENG;

    //Pool
    FastPool FastPool_EpisodeInfo;

    void Start()
    {
        FastPool_EpisodeInfo = FastPoolManager.CreatePoolC<EpisodeInfo>(EpsodeInfoPrefab, true, 10, 0);
    }

    void OnEnable()
    {
        CheckFavoriteOrSubscribe();
    }

    void AssignLayout()
    {
        RowCount = Mathf.CeilToInt(Episodes.Count / 2.0f);

        if (Episodes.Count == 1)
            RowCount = 1;

        int Bias = 0;

        if (RowCount > 2)
            Bias = RowCount - 1;

        Debug.Log("RowCount : " + RowCount.ToString());

        Container.sizeDelta = new Vector2(-CanvasScalerVer2.Instance.ObjOnRightOffset, 0f);

        EpisodeRect.sizeDelta = new Vector2(94 + (RowCount * 304) + (Bias * 16), 640f);
        ContentRect.sizeDelta = new Vector2(816 + (RowCount * 304) + (Bias * 16) + 16 + 16, 640f);

        if (ContentRect.sizeDelta.x < Screen.currentResolution.width)
        {
            Container.sizeDelta = new Vector2(0f, 0f);
            Container.anchoredPosition = new Vector2(CanvasScalerVer2.Instance.ObjOnRightOffset * -0.5f, 0f);

            mScrollRect.enabled = true;

            ContentRect.anchoredPosition = new Vector2((ContentRect.sizeDelta.x - CanvasScalerVer2.Instance.ObjOnRightOffset) * 0.5f, 0f);
            ContentRect.sizeDelta = new Vector2(Screen.currentResolution.width, 0f);
        }
        else
        {
            Container.sizeDelta = new Vector2(0f, 0f);
            Container.anchoredPosition = new Vector2(CanvasScalerVer2.Instance.ObjOnRightOffset * -0.5f, 0f);
            // Enable UI
            mScrollRect.enabled = true;

            ContentRect.anchoredPosition = new Vector2((ContentRect.sizeDelta.x - CanvasScalerVer2.Instance.ObjOnRightOffset) * 0.5f, 0f);
        }

        mScrollbar.value = 0f;
    }

    public void CleanViewerData()
    {

    }

    public void CreateEmptyEpisode()
    {
        EpisodeInfo EInfo = FastPool_EpisodeInfo.FastInstantiate<EpisodeInfo>(EpisodeContainer.transform);
        Episodes.Add(EInfo);
        EInfo.transform.SetAsLastSibling();
    }

    public void ShowEpisodeInfos(JsonData EpDatas)
    {
        ClearEpisodeContents();//先清空
        Debug.Log(EpDatas.ToJson());
        Debug.Log(EpDatas.Count);

        for (int i = EpDatas.Count - 1; i > -1; i--)
        {
            if (EpDatas[i]["Hide"].ToString() != "0")
            {
                if (ComicServer.s_UID == AID)//檢查是否有開隱藏 或是有隱藏仍然看得到
                {
                    EpisodeInfo Ep = FastPool_EpisodeInfo.FastInstantiate<EpisodeInfo>(EpisodeContainer.transform);

                    Ep.EpisodeEndInfo.ExternalLinkDescription = string.Empty;
                    Ep.EpisodeEndInfo.ExternalLinkURL = string.Empty;
                    Ep.EpisodeEndInfo.EventID = string.Empty;

                    Ep.AID = AID;
                    Ep.SID = EpDatas[i]["SID"].ToString();
                    Ep.EID = EpDatas[i]["ID"].ToString();
                    Ep.AuthorName = WWW.UnEscapeURL(Text_AuthorName.text);
                    Ep.SIDTitle = Title;
                    Ep.Volume = i + 1;
                    Ep.text_Volume.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Info_Vol_Prefix") + (i + 1).ToString() + LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Info_Vol_Suffix");//更新Vol.
                    Ep.ReleaseDate = EpDatas[i]["ReleaseDate"].ToString();
                    Ep.Price = EpDatas[i]["Price"].ToString();
                    Ep.Hide = EpDatas[i]["Hide"].ToString();

                    Ep.AuthorNote = EpDatas[i]["AuthorNote"].ToString();
                    Ep.AuthorNote = new JsonData(WWW.UnEscapeURL(Ep.AuthorNote)).ToJson();

                    string Fix = "{\n                \"Description\"  : " + Ep.AuthorNote + "\n              }";
                    JsonData SortedData = JsonMapper.ToObject(Fix);
                    Ep.AuthorNote = ComicServer.JsonUnEscapeStringValue(SortedData["Description"].ToString());

                    Ep.Description = EpDatas[i]["Description"].ToString();
                    Ep.Description = new JsonData(WWW.UnEscapeURL(Ep.Description)).ToJson();

                    string Fix2 = "{\n                \"Description\"  : " + Ep.Description + "\n              }";
                    JsonData SortedData2 = JsonMapper.ToObject(Fix2);
                    Ep.Description = ComicServer.JsonUnEscapeStringValue(SortedData2["Description"].ToString());

                    Ep.text_Description.text = Ep.Description;

                    //since we are using json in episode description, if it is json, parse it, otherwise ignores it
                    if (ComicServer.instance.IsJsonObject(Ep.text_Description.text)) {
                        JsonData partialJson = JsonMapper.ToObject(Ep.text_Description.text);
                        Ep.Description = partialJson["Description"].ToString();
                        Ep.text_Description.text = Ep.Description;
                        Ep.EpisodeEndInfo.ShowDonate = Boolean.Parse(partialJson["Donate"].ToString());
                        if (Boolean.Parse(partialJson["ExternalLink_Enable"].ToString())) {
                            Ep.EpisodeEndInfo.ExternalLinkDescription = partialJson["ExternalLinkDescription"].ToString();
                            Ep.EpisodeEndInfo.ExternalLinkURL = partialJson["ExternalLinkURL"].ToString();
                            Ep.EpisodeEndInfo.EventID = partialJson["EventID"].ToString();
                        }
                    }



                    Ep.FileURL = EpDatas[i]["FileURL"].ToString();

                    Episodes.Add(Ep);
                    Ep.transform.SetParent(EpisodeContainer.transform);
                    Ep.transform.SetAsLastSibling();
                    Ep.transform.localScale = Vector3.one * CanvasScalerVer2.Instance.CanvasScaleX;

                    Ep.EpisodeEndInfo.SIDTitle = Title;
                    Ep.EpisodeEndInfo.SID = SID;
                    Ep.EpisodeEndInfo.AID = AID;
                    Ep.EpisodeEndInfo.EID = Ep.EID;
                    Ep.EpisodeEndInfo.Volume = i + 1;
                    Ep.EpisodeEndInfo.AuthorNote = Ep.AuthorNote;
                    Ep.EpisodeEndInfo.EpisodeTitle = Ep.Description;
                    Ep.EpisodeEndInfo.MaxVolume = EpDatas.Count;




                    Ep.RectTran.localScale = Vector3.one;
                    Ep.RectTran.localPosition = Vector3.zero;
                }

            }
            else
            {

                Debug.Log("Volume : " + (i + 1).ToString());
                EpisodeInfo Ep = FastPool_EpisodeInfo.FastInstantiate<EpisodeInfo>(EpisodeContainer.transform);


                Ep.EpisodeEndInfo.ExternalLinkDescription = string.Empty;
                Ep.EpisodeEndInfo.ExternalLinkURL = string.Empty;
                Ep.EpisodeEndInfo.EventID = string.Empty;


                Ep.AID = EpDatas[i]["AID"].ToString();
                Ep.SID = EpDatas[i]["SID"].ToString();
                Ep.EID = EpDatas[i]["ID"].ToString();
                Ep.AuthorName = WWW.UnEscapeURL(Text_AuthorName.text);
                Ep.SIDTitle = Title;
                Ep.Volume = i + 1;
                Ep.text_Volume.text = "EP." + (i + 1).ToString();//更新Vol.
                Ep.ReleaseDate = EpDatas[i]["ReleaseDate"].ToString();
                Ep.Price = EpDatas[i]["Price"].ToString();
                Ep.Hide = EpDatas[i]["Hide"].ToString();

                Ep.AuthorNote = EpDatas[i]["AuthorNote"].ToString();
                Ep.AuthorNote = new JsonData(WWW.UnEscapeURL(Ep.AuthorNote)).ToJson();

                string Fix = "{\n                \"Description\"  : " + Ep.AuthorNote + "\n              }";
                JsonData SortedData = JsonMapper.ToObject(Fix);
                Ep.AuthorNote = SortedData["Description"].ToString();



                Ep.Description = EpDatas[i]["Description"].ToString();
                Ep.Description = new JsonData(WWW.UnEscapeURL(Ep.Description)).ToJson();

                string Fix2 = "{\n                \"Description\"  : " + Ep.Description + "\n              }";
                JsonData SortedData2 = JsonMapper.ToObject(Fix2);
                Ep.Description = SortedData2["Description"].ToString();

                Ep.Description = ComicServer.JsonUnEscapeStringValue(Ep.Description);
                Ep.text_Description.text = Ep.Description;

                if (ComicServer.instance.IsJsonObject(Ep.text_Description.text))
                {
                    JsonData partialJson = JsonMapper.ToObject(Ep.text_Description.text);
                    Ep.Description = partialJson["Description"].ToString();
                    Ep.text_Description.text = Ep.Description;
                    Ep.EpisodeEndInfo.ShowDonate = Boolean.Parse(partialJson["Donate"].ToString());

                    if (Boolean.Parse(partialJson["ExternalLink_Enable"].ToString()))
                    {
                        Ep.EpisodeEndInfo.ExternalLinkDescription = partialJson["ExternalLinkDescription"].ToString();
                        Ep.EpisodeEndInfo.ExternalLinkURL = partialJson["ExternalLinkURL"].ToString();
                        Ep.EpisodeEndInfo.EventID = partialJson["EventID"].ToString();
                    }
                }

                Ep.FileURL = EpDatas[i]["FileURL"].ToString();

                Episodes.Add(Ep);
                Ep.transform.SetParent(EpisodeContainer.transform);
                Ep.transform.SetAsLastSibling();
                Ep.transform.localScale = Vector3.one * CanvasScalerVer2.Instance.CanvasScaleX;
                Ep.EpisodeEndInfo.SIDTitle = Title;
                Ep.EpisodeEndInfo.SID = SID;
                Ep.EpisodeEndInfo.AID = AID;
                Ep.EpisodeEndInfo.EID = Ep.EID;
                Ep.EpisodeEndInfo.Volume = i + 1;
                Ep.EpisodeEndInfo.AuthorNote = Ep.AuthorNote;
                Ep.EpisodeEndInfo.EpisodeTitle = Ep.Description;

                int NowMaxVol = 0;

                for (int j = 0; j < EpDatas.Count; j++)
                {
                    if (EpDatas[j]["Hide"].ToString() == "0")
                        NowMaxVol += 1;
                }

                if (ComicServer.s_UID == AID)
                    NowMaxVol = EpDatas.Count;

                Ep.EpisodeEndInfo.MaxVolume = NowMaxVol;


                Ep.RectTran.localScale = Vector3.one;
                Ep.RectTran.localPosition = Vector3.zero;
            }
        }
        AssignLayout();//調整Layout

        StartCoroutine(RunGetEpisodesCoverGradually());
    }


    public void ShowEpisodeInfos_Offline(List<Offline_EID> Eps)
    {
        ClearEpisodeContents();//先清空
        for (int i = Eps.Count - 1; i > -1; i--)
        {
            if (Eps[i].Data.Hide.ToString() != "0")
            {
                if (ComicServer.s_UID == AID)//檢查是否有開隱藏 或是有隱藏仍然看得到
                {
                    EpisodeInfo Ep = FastPool_EpisodeInfo.FastInstantiate<EpisodeInfo>(EpisodeContainer.transform);

                    Ep.AID = AID;
                    Ep.SID = Eps[i].Data.s_SID;
                    Ep.EID = Eps[i].Data.EID;
                    Ep.AuthorName = WWW.UnEscapeURL(Text_AuthorName.text);
                    Ep.SIDTitle = Title;
                    Ep.Volume = i + 1;
                    Ep.text_Volume.text = "EP." + (i + 1).ToString();//更新Vol.
                    Ep.ReleaseDate = Eps[i].Data.ReleaseDate;
                    Ep.Price = Eps[i].Data.Price.ToString();
                    Ep.Hide = Eps[i].Data.Hide.ToString();

                    Ep.AuthorNote = Eps[i].Data.AuthorNote;
                    Ep.AuthorNote = WWW.UnEscapeURL(Ep.AuthorNote);


                    string Fix = "{\n                \"Description\"  : " + Ep.AuthorNote + "\n              }";
                    JsonData SortedData = JsonMapper.ToObject(Fix);
                    Ep.AuthorNote = SortedData["Description"].ToString();

                    Ep.Description = Eps[i].Data.Description;

                    Ep.Description = WWW.UnEscapeURL(Ep.Description);

                    string Fix2 = "{\n                \"Description\"  : " + Ep.Description + "\n              }";
                    JsonData SortedData2 = JsonMapper.ToObject(Fix2);
                    Ep.Description = ComicServer.JsonUnEscapeStringValue(SortedData2["Description"].ToString());

                    Ep.text_Description.text = Ep.Description;
                    Ep.FileURL = Eps[i].Data.FileURL;

                    Episodes.Add(Ep);
                    Ep.transform.SetParent(EpisodeContainer.transform);
                    Ep.transform.SetAsLastSibling();
                    Ep.transform.localScale = Vector3.one * CanvasScalerVer2.Instance.CanvasScaleX;
                    Ep.EpisodeEndInfo.SIDTitle = Title;
                    Ep.EpisodeEndInfo.SID = SID;
                    Ep.EpisodeEndInfo.AID = AID;
                    Ep.EpisodeEndInfo.EID = Ep.EID;
                    Ep.EpisodeEndInfo.MaxVolume = Eps.Count;
                    Ep.EpisodeEndInfo.Volume = i + 1;
                    Ep.EpisodeEndInfo.AuthorNote = Ep.AuthorNote;
                    Ep.EpisodeEndInfo.EpisodeTitle = Ep.Description;

                    Ep.RectTran.localScale = Vector3.one;
                    Ep.RectTran.localPosition = Vector3.zero;
                }

            }
            else
            {

                Debug.Log("Volume : " + (i + 1).ToString());
                EpisodeInfo Ep = FastPool_EpisodeInfo.FastInstantiate<EpisodeInfo>(EpisodeContainer.transform);



                Ep.AID = AID;
                Ep.SID = Eps[i].Data.s_SID;
                Ep.EID = Eps[i].Data.EID;
                Ep.AuthorName = WWW.UnEscapeURL(Text_AuthorName.text);
                Ep.SIDTitle = Title;
                Ep.Volume = i + 1;
                Ep.text_Volume.text = "EP."+(i + 1).ToString();//更新Vol.
                Ep.Description = Eps[i].Data.Description;
                Ep.ReleaseDate = Eps[i].Data.ReleaseDate;
                Ep.Price = Eps[i].Data.Price.ToString();
                Ep.Hide = Eps[i].Data.Hide.ToString();

                Ep.AuthorNote = Eps[i].Data.AuthorNote;
                Ep.AuthorNote = WWW.UnEscapeURL(Ep.AuthorNote);

                Ep.text_Description.text = Ep.Description;

                Ep.FileURL = Eps[i].Data.FileURL;

                Episodes.Add(Ep);
                Ep.transform.SetParent(EpisodeContainer.transform);
                Ep.transform.SetAsLastSibling();
                Ep.transform.localScale = Vector3.one * CanvasScalerVer2.Instance.CanvasScaleX;
                Ep.EpisodeEndInfo.SIDTitle = Title;
                Ep.EpisodeEndInfo.SID = SID;
                Ep.EpisodeEndInfo.AID = AID;
                Ep.EpisodeEndInfo.EID = Ep.EID;
                Ep.EpisodeEndInfo.Volume = i + 1;
                Ep.EpisodeEndInfo.AuthorNote = Ep.AuthorNote;
                Ep.EpisodeEndInfo.EpisodeTitle = Ep.Description;
                Ep.EpisodeEndInfo.AuthorName = Ep.AuthorName;

                int NowMaxVol = 0;

                for (int j = 0; j < Eps.Count; j++)
                {
                    if (Eps[j].Data.Hide.ToString() == "0")
                        NowMaxVol += 1;
                }

                Ep.EpisodeEndInfo.MaxVolume = NowMaxVol;

                Ep.RectTran.localScale = Vector3.one;
                Ep.RectTran.localPosition = Vector3.zero;
            }
        }
        AssignLayout();//調整Layout

        StartCoroutine(RunGetEpisodesCoverGradually());
    }

    public IEnumerator RunGetEpisodesCoverGradually(List<EpisodeInfo> ReGetEpsiodes)
    {
        for (int i = 0; i < ReGetEpsiodes.Count; i++)
        {
            yield return StartCoroutine(ReGetEpsiodes[i].RunGetEpisodeCover());
        }
    }

    public IEnumerator RunGetEpisodesCoverGradually()
    {
        for (int i = 0; i < Episodes.Count; i++)
        {
            yield return StartCoroutine(Episodes[i].RunGetEpisodeCover());
        }
    }

    public void CheckFavoriteOrSubscribe()
    {
        IsFavorite = false;
        IsSubscribe = false;
        BtnSubscribe.Btn.interactable = true;
        BtnFavorite.Btn.interactable = true;
        BtnFavorite.Btn.image.sprite = Favorite;

        for (int i = 0; i < PrefData.FavoriteSIDs.Count; i++)
        {
            if (PrefData.FavoriteSIDs[i] == this.SID)
            {
                IsFavorite = true;
                BtnFavorite.Btn.image.sprite = CancleFavorite;
            }
        }

        for (int i = 0; i < PrefData.SubscribeSIDs.Count; i++)
        {
            if (PrefData.SubscribeSIDs[i] == this.SID)
            {
                IsSubscribe = true;
                BtnSubscribe.Btn.interactable = false;
            }
        }

    }

    public void ClearEpisodeContents()
    {
        for (int i = 0; i < Episodes.Count; i++)
        {
            FastPool_EpisodeInfo.FastDestroy<EpisodeInfo>(Episodes[i]);
        }
        Resources.UnloadUnusedAssets();
        Episodes.Clear();
    }

    public void SetStoryInfo(SeriesInfo SI)
    {
        AID = SI.AID;
        SID = SI.SID;
        Title = SI.Title;
        Language = SI.Language;
        Description = SI.Description;
        Language = SI.Language;
        Tags = SI.Tags;
        Price = SI.Price;
        Hide = SI.Hide;
        FileURL = SI.FileURL;

        if (SI.gameObject.name.Contains("Rotate"))
        {
            Cover.color = Color.clear;
            GetSeriesCover();
        }

        else if (SI.Cover.sprite != null)
        {
            Cover.sprite = SI.Cover.sprite;

            if (SI.Cover.sprite.texture.width == 256)
                StartCoroutine(RunGetSeriesCover());

        }

        Volumes = SI.Volumes;
        Text_Title.text = Title;
        Text_Description.text = Description;
        Text_Volume.text = Volumes.ToString();
        StartCoroutine(GetCurSeriesAuthorInfo());

        CheckFavoriteOrSubscribe();


    }



    public void SetStoryInfo(JsonSeriesInfo SI)
    {
        AID = SI.AID.ToString();
        SID = SI.ID.ToString();
        Title = SI.Title;
        Language = SI.Language;
        Description = SI.Description;
        Language = SI.Language;
        Tags = SI.Tags;
        Price = SI.Price.ToString();
        Hide = SI.Hide.ToString();
        FileURL = SI.FileURL;
        Volumes = SI.Volumes;
        GetSeriesCover();

        Text_Title.text = Title;
        Text_Description.text = Description;
        Text_Volume.text = Volumes.ToString();
        StartCoroutine(GetCurSeriesAuthorInfo());
        CheckFavoriteOrSubscribe();
    }


    public void SetStoryInfo(string sid)
    {
        SID = sid;
        GetSeriesCover();
        CheckFavoriteOrSubscribe();
    }

    public void CheckForMissingCover()
    {
        gameObject.SetActive(true);
        List<EpisodeInfo> FixEpisodes = new List<EpisodeInfo>();

        for (int i = 0; i < Episodes.Count; i++)
        {
            if (Episodes[i].CoverBytes.Length <= 10)
            {
                FixEpisodes.Add(Episodes[i]);
            }
        }

        if (FixEpisodes.Count > 0)
            StartCoroutine(RunGetEpisodesCoverGradually(FixEpisodes));
    }



    IEnumerator GetCurSeriesInfo()
    {
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.GetSeriesInfo_Single(SID, (value) =>
        {
            Result = value;
        }));

        Debug.Log(Result.ToJson());

        if (Result["Status"].ToString() == "Success")
        {
            AID = Result["List"][0]["AID"].ToString();
            Title = Result["List"][0]["Title"].ToString();
            Language = Result["List"][0]["Language"].ToString();
            Description = Result["List"][0]["Description"].ToString();
            Language = Result["List"][0]["Language"].ToString();
            Tags = Result["List"][0]["Tags"].ToString();
            Price = Result["List"][0]["Price"].ToString();
            Hide = Result["List"][0]["Hide"].ToString();
            FileURL = Result["List"][0]["FileURL"].ToString();

            Volumes = int.Parse(Result["List"][0]["Volumes"].ToString());

            Text_Title.text = Title;
            Text_Description.text = Description;
            Text_Volume.text = Volumes.ToString();
        }

    }

    IEnumerator GetCurSeriesAuthorInfo()
    {
        if (ComicServer.instance.OfflineMode == false)
        {
            JsonData Result = new JsonData();
            Text_AuthorName.text = string.Empty;

            yield return StartCoroutine(ComicServer.instance.GetSpecificAuthorInfo(AID, (value) =>
            {
                Result = value;
            }));

            if (Result["Status"].ToString() == "Success")
            {
                CurAuthorInfoData = JsonMapper.ToObject<AuthorInfoData>(Result["Information"].ToString());
                CurAuthorInfoData.InitDescriptionData();
                CurAuthorInfoData.AID = AID;
                CurAuthorInfoData.Available = true;
                Text_AuthorName.text = CurAuthorInfoData.Name;
                foreach (EpisodeInfo EpInfo in Episodes)
                {
                    EpInfo.AuthorName = Text_AuthorName.text;
                    EpInfo.EpisodeEndInfo.AuthorName = CurAuthorInfoData.Name;
                    EpInfo.EpisodeEndInfo.PixoStyleURL = CurAuthorInfoData.PixoStyleURL;
                }

                CurAuthorInfoData.FileURL = Result["FileURL"].ToString();

            }
        }
        else
        {
            CurAuthorInfoData = OfflineModeManager.Instance.GetAuthor(AID).Data;

            CurAuthorInfoData.InitDescriptionData();
            CurAuthorInfoData.AID = AID;
            CurAuthorInfoData.Available = true;
            Text_AuthorName.text = CurAuthorInfoData.Name;
            foreach (EpisodeInfo EpInfo in Episodes)
            {
                EpInfo.AuthorName = Text_AuthorName.text;
                EpInfo.EpisodeEndInfo.AuthorName = CurAuthorInfoData.Name;
            }
        }

    }


    string UnicodeToString(string srcText)
    {
        string src = srcText.Replace("u", "/u");
        Debug.LogWarning(src);
        return src;
    }

    public void SearchAuthorAllSeries()
    {
        PanelManager.Instance.ShowPanel(PanelManager.Instance.AuthorInfoPanel.gameObject, true);

        PanelManager.Instance.AuthorInfoPanel.curAuthorInfoData.Portrait = null;

        PanelManager.Instance.AuthorInfoPanel.AssignAuthorInfoData(CurAuthorInfoData);
    }

    //AID可能會被更改
    string GetAIDInfoFromFileURL()
    {
        string[] Infos = FileURL.Split('/');
        return Infos[Infos.Length - 2];
    }

    #region ButtonEvents

    /// <summary>
    /// Subscribe 按鈕事件
    /// </summary>
    public void SubscribeThisStory_Switch()
    {

        if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP")
        {
            ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FormalAccount")).ShowLoginBtns();
            ClientMessageManager.Instance.ShowMessage();
        }
        else
        {
            if (IsSubscribe == false)
            {
                StartCoroutine(RunSubscribeThisStory());
            }
            else
            {
                StartCoroutine(RunDisSubscribeThisStory());
            }
        }
    }

    public void FavoriteThisStory_Switch()
    {
        if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP" && ComicServer.instance.FeatureMode == true)
        {
            ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FormalAccount")).ShowLoginBtns();
            ClientMessageManager.Instance.ShowMessage();
        }
        else
        {
            if (IsFavorite == false)
            {
                StartCoroutine(RunFavoriteThisStory());
            }
            else
            {
                StartCoroutine(RunUnFavoriteThisStory());
            }
        }
    }
    #endregion
    public void OnBack()
    {
        for (int i = 0; i < Episodes.Count; i++)
        {
            Episodes[i].Cover.color = new UnityEngine.Color(0, 0, 0, 0.2f);

            Episodes[i].Cover.sprite = ComicServer.instance.LoadingImg;

            Episodes[i].text_Description.text = string.Empty;
            Episodes[i].text_Volume.text = string.Empty;
            Episodes[i].ResetCover();
            FastPool_EpisodeInfo.FastDestroy<EpisodeInfo>(Episodes[i]);
        }

        mScrollbar.value = 0f;

        Episodes.Clear();
    }


    public void ShowFBShareDialog(string Content = "NONE")
    {
        if (ComicServer.instance.OfflineMode == false)
        {
            FacebookTwitterManager.ClearID();
            FacebookTwitterManager.ShareSID = SID;
            FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?sid=" + SID;
            FBShareComposer share = new FBShareComposer();
            share.URL = FacebookTwitterManager.ShareLink;
            share.Text = DescriptionShort;
            NPBinding.Sharing.ShowView(share, OnFinishedSharing);
        }
        StartCoroutine(ComicServer.instance.SetFlag_Series_Forward(SID));
    }


    void OnFinishedSharing(eShareResult _result)
    {
        Debug.Log("ShareResult:" + _result);
    }


    IEnumerator RunSubscribeThisStory()
    {
        JsonData Result = new JsonData();
        BtnSubscribe.Btn.interactable = false;

        yield return StartCoroutine(ComicServer.instance.SetFlag_Series_Subscribe(SID, (value) =>
        {
            Result = value;
        }));

        if (Result["Status"].ToString() == "Success")
        {

            BtnSubscribe.Btn.interactable = false;
            PrefData.SubscribeSIDs.Add(SID);
            PrefData.SetStringArray(SaveStringArrayOptions.User_SubscribedSIDs, PrefData.SubscribeSIDs);
            CheckFavoriteOrSubscribe();
            Debug.Log("Subscribed SID : " + SID);
        }
       
    }


    IEnumerator RunDisSubscribeThisStory()
    {
        JsonData Result = new JsonData();
        BtnSubscribe.Btn.interactable = false;
        yield return StartCoroutine(ComicServer.instance.SetFlag_Series_DisSubscribe(SID, (value) =>
        {
            Result = value;
        }));

        if (Result["Status"].ToString() == "Success")
        {

            BtnSubscribe.Btn.interactable = true;
            PrefData.SubscribeSIDs.Remove(SID);
            PrefData.SetStringArray(SaveStringArrayOptions.User_SubscribedSIDs, PrefData.SubscribeSIDs);
            CheckFavoriteOrSubscribe();
            Debug.Log("DisSubscribed SID : " + SID);
        }


    }

    IEnumerator RunFavoriteThisStory()
    {
        if (ComicServer.instance.OfflineMode == false)
        {
            JsonData Result = new JsonData();
            BtnFavorite.Btn.interactable = false;

            yield return StartCoroutine(ComicServer.instance.SetFlag_Series_Favorite(SID, (value) =>
            {
                Result = value;
            }));

            if (Result["Status"].ToString() == "Success")
            {

                BtnFavorite.Btn.interactable = true;
                PrefData.FavoriteSIDs.Add(SID);
                PrefData.SetStringArray(SaveStringArrayOptions.User_FavoriteSIDs, PrefData.FavoriteSIDs);
                CheckFavoriteOrSubscribe();
                Debug.Log("Favorited SID : " + SID);
                ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FavoriteDone"));
            }
        }
        else
        {
            PrefData.FavoriteSIDs.Add(SID);
            PrefData.SetStringArray(SaveStringArrayOptions.User_FavoriteSIDs, PrefData.FavoriteSIDs);
            CheckFavoriteOrSubscribe();
            Debug.Log("Favorited SID : " + SID);
            ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FavoriteDone"));
        }
       

         
    }


    IEnumerator RunUnFavoriteThisStory()
    {
        if (ComicServer.instance.OfflineMode == false)
        {
            JsonData Result = new JsonData();
            BtnFavorite.Btn.interactable = false;
            yield return StartCoroutine(ComicServer.instance.SetFlag_Series_UnFavorite(SID, (value) =>
            {
                Result = value;
            }));

            if (Result["Status"].ToString() == "Success")
            {

                BtnFavorite.Btn.interactable = true;
                PrefData.FavoriteSIDs.Remove(SID);
                PrefData.SetStringArray(SaveStringArrayOptions.User_FavoriteSIDs, PrefData.FavoriteSIDs);
                CheckFavoriteOrSubscribe();
                ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FavoriteCancle"));
            }
        }
        else
        {

            BtnFavorite.Btn.interactable = true;
            PrefData.FavoriteSIDs.Remove(SID);
            PrefData.SetStringArray(SaveStringArrayOptions.User_FavoriteSIDs, PrefData.FavoriteSIDs);
            CheckFavoriteOrSubscribe();
            ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FavoriteCancle"));
        }
    }
    public void ShowSharingPanel_FB()
    {
        SharingPanel.gameObject.SetActive(true);
        SharingPanel.GetComponent<SharingSubPanel>().CurSharingOption = SharingOption.Facebook;
        SharingPanel.GetComponent<SharingSubPanel>().Text_Title.text = "Post to Facebook";
        BtnSharingCancle.gameObject.SetActive(true);
    }

    public void ShowSharingPanel_TW()
    {
        FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?sid=" + SID;
        TwitterShareComposer share = new TwitterShareComposer();
        share.URL = FacebookTwitterManager.ShareLink;
        share.Text = Title;
        share.AttachImage((Texture2D)Cover.mainTexture);
        NPBinding.Sharing.ShowView(share, OnFinishedSharing);
        StartCoroutine(ComicServer.instance.SetFlag_Series_Forward(SID));
    }

    public void HideSharingPanel()
    {

    }

    public void ExtendCoverMaskSwitch()
    {
        if (ExtendCoverMask) {
            ExtendCoverMask = false;

            DOTween.To(()=> CoverMask.rectTransform.sizeDelta , x=> CoverMask.rectTransform.sizeDelta = x, new Vector2(624, 128), 0.5f).SetEase(Ease.OutExpo);
            DOTween.To(()=> Arrow.rectTransform.localRotation, x=> Arrow.rectTransform.localRotation = x, new Vector3(0, 0, 0), 1f).SetEase(Ease.OutExpo);
        }
        else {
            ExtendCoverMask = true;
            DOTween.To(()=> CoverMask.rectTransform.sizeDelta , x=> CoverMask.rectTransform.sizeDelta = x, new Vector2(624, 400), 0.5f).SetEase(Ease.OutExpo);
            DOTween.To(()=> Arrow.rectTransform.localRotation, x=> Arrow.rectTransform.localRotation = x, new Vector3(0, 0, 180), 1f).SetEase(Ease.OutExpo);
        }
    }

    public void GetSeriesCover()
    {
        StartCoroutine(RunGetSeriesCover());
    }

    IEnumerator RunGetSeriesCover()
    {
        string Location = FileURL + "/StoryCover.jpg";

        if (string.IsNullOrEmpty(ComicServer.instance.CurDownloadGateWay) || ComicServer.instance.OfflineMode)
        {
            Location = "/Bookcase/" + AID + "/" + SID + "/StoryCover.jpg?p=" + UnityEngine.Random.value.ToString();
            Debug.Log(Location);

            WWW www = new WWW(ComicServer.instance.OfflineMode ? FileURL + "/StoryCover.jpg" : ComicServer.instance.CurFileURL + Location);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Cover.sprite = null;
                StartCoroutine(RunGetEpisodeCover_PNG());
            }
            else
            {
                CoverURL = www.url;

                Texture2D T = new Texture2D(10, 10, TextureFormat.DXT1, false);
                www.LoadImageIntoTexture(T);
                TextureScaler.scale(T, 512, 512, FilterMode.Bilinear);
                After = T;
                Debug.Log("SIZE : " + T.GetRawTextureData().Length);
                Cover.sprite = Sprite.Create(T, new Rect(0, 0, T.width, T.height), Vector2.one * 0.5f, 20f);

                Cover.color = Color.white;

            }
            www.Dispose();
        }
        else
        {
            //取得gateway URL
            JsonData data = new JsonData();
            data["Location"] = Location;
            WWWForm form = new WWWForm();
            int P = ComicServer.instance.CC.GetNextP();
            string En = ComicServer.instance.CC.EncryptP_DefaultKey(data.ToJson(), P);
            form.AddField("e", En);
            form.AddField("p", P);
            WWW www = new WWW(ComicServer.instance.CurDownloadGateWay, form);
            Debug.Log(www.url);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Cover.sprite = null;
                StartCoroutine(RunGetEpisodeCover_PNG());
            }
            else
            {
                CoverURL = www.url;

                Texture2D T = new Texture2D(10, 10, TextureFormat.DXT1, false);
                www.LoadImageIntoTexture(T);
                TextureScaler.scale(T, 512, 512, FilterMode.Bilinear);
                After = T;
                Debug.Log("SIZE : " + T.GetRawTextureData().Length);
                Cover.sprite = Sprite.Create(T, new Rect(0, 0, T.width, T.height), Vector2.one * 0.5f, 20f);

                Cover.color = Color.white;

            }
            www.Dispose();
        }
    }

    IEnumerator RunGetEpisodeCover_PNG()
    {
        string Path = FileURL + "/StoryCover.png";

        WWW www = new WWW(Path);
        Cover.sprite = null;
        Debug.Log(www.url);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Cover.sprite = Sprite.Create(ComicServer.instance.LoadCoverFailed, new Rect(0, 0, ComicServer.instance.LoadCoverFailed.width, ComicServer.instance.LoadCoverFailed.height), Vector2.one * 0.5f);
            Cover.color = Color.white;
        }
        else
        {
            CoverURL = www.url;
            Texture2D T = www.texture;
            Cover.sprite = Sprite.Create(T, new Rect(0, 0, T.width, T.height), Vector2.one * 0.5f);

            Cover.color = Color.white;
        }

        www.Dispose();
    }
}
