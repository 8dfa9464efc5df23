/*
 * Shows one author's profile and a horizontal strip of that author's series cards, plus buttons
 * that share the author's link. GetAuthorInfo fetches the profile and then the series.
 * AssignAuthorInfoData takes a profile already in hand and loads the series from the server or
 * from offline storage. The two coroutine loaders empty SeriesInfos, build cards from a pooled
 * prefab and move current-language cards to the front. They then load covers and statistics one
 * card at a time, and AssignLayout sizes the scroll area from the card count. Start must run
 * first, since the card pool is created there.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using System.Linq;

public class GetAuthorInfoPage : PanelBase
{
	/// <summary>
	/// View component that displays the profile; its AID is also the id placed in every share link.
	/// </summary>
	public AuthorInfo curAuthorInfo;
	/// <summary>
	/// Last profile loaded. A failed server request leaves it unchanged, so the previous author is
	/// shown again.
	/// </summary>
	public AuthorInfoData curAuthorInfoData;

	public SeriesInfo SeriesInfoPrefab;
	/// <summary>
	/// Cards currently under ResultPanel. Every load path empties it before adding new cards.
	/// </summary>
	public System.Collections.Generic.List<SeriesInfo> SeriesInfos;
	public System.Collections.Generic.List<Offline_SID> SeriesInfos_Offline;
	public RectTransform ResultPanel;
	/// <summary>
	/// Written by AssignLayout: the number of two-card columns.
	/// </summary>
	public int RowCount = 1;
	public RectTransform Container;
	public RectTransform ContentRect;
	public RectTransform StoryRect;
    public ScrollRect mScrollRect;
    public Scrollbar mScrollbar;

	public RectTransform SharingPanel;
	public Button BtnSharingCancle;
	public System.Collections.Generic.List<string> SharingStringCHT;
	public System.Collections.Generic.List<string> SharingStringENG;

    [SerializeField][HeaderAttribute("Share Sheet Properties")]
    private eShareOptions[] m_excludedOptions    = new eShareOptions[0];

	/// <summary>
	/// Created in Start; every FastInstantiate and FastDestroy call below depends on it.
	/// </summary>
	private FastPool FastPool_SeriesInfo;
	void Start ()
	{
		FastPool_SeriesInfo = FastPoolManager.GetPool(SeriesInfoPrefab, true);
	}
	
	#region  Function
	
	#region GetAuthorInfo
	public void GetAuthorInfo(string TargetAID)
	{
		StartCoroutine(Run_GetFocusAuthorInfo(TargetAID));
	}
	
	/// <summary>
	/// Waits for the server callback to fill Result. Only a Status of "Success" replaces
	/// curAuthorInfoData, with the Information JSON mapped into AuthorInfoData plus AID, FileURL
	/// and Available. The view refresh and series load run in either case.
	/// </summary>
	IEnumerator Run_GetFocusAuthorInfo(string TargetAID)
	{
		JsonData Result = new JsonData();
		yield return StartCoroutine(ComicServer.instance.GetSpecificAuthorInfo(TargetAID, (value) => {
			Result = value;
		}));
		
		if(Result["Status"].ToString() == "Success")
		{
            Debug.Log(Result.ToJson());
			AuthorInfoData nAuthorInfo = new AuthorInfoData();
			// The object created just above is replaced here by the mapped result.
			nAuthorInfo = JsonMapper.ToObject<AuthorInfoData>(Result["Information"].ToString());
			nAuthorInfo.InitDescriptionData();
			nAuthorInfo.AID = TargetAID;
			nAuthorInfo.FileURL = Result["FileURL"].ToString();
			nAuthorInfo.Available = true;
			
			curAuthorInfoData = nAuthorInfo;
		}
		
		TryAssignFocusInfo();
		// Uses curAuthorInfoData.AID rather than TargetAID. After a failed request, the previous
		// author's series are reloaded.
		StartCoroutine(Run_GetAuthorAllSeries(curAuthorInfoData.AID));
	}
	
	void TryAssignFocusInfo()
	{
		// AID is copied onto the view before AssignInfoData, and the portrait is fetched last.
		curAuthorInfo.AID = curAuthorInfoData.AID;
		curAuthorInfo.AssignInfoData(curAuthorInfoData);
		curAuthorInfo.GetThisAuthorPortrait();
	}

	/// <summary>
	/// Unlike the GetAuthorInfo path, this also sets the Follow flag, which is true only when the
	/// AID is in PrefData.FollowAIDs.
	/// </summary>
	public void AssignAuthorInfoData(AuthorInfoData nAuthorInfoData)
	{
		curAuthorInfoData = nAuthorInfoData;
		curAuthorInfo.AssignInfoData(curAuthorInfoData);

		if(PrefData.FollowAIDs.Contains(curAuthorInfoData.AID))
		{
			curAuthorInfo.Follow = true;
		}
		else
		{
			curAuthorInfo.Follow = false;
		}
		
		// Both branches fetch the portrait; only the source of the series list differs.
		if(!ComicServer.instance.OfflineMode)
		{
			StartCoroutine(Run_GetAuthorAllSeries(curAuthorInfoData.AID));
			curAuthorInfo.GetThisAuthorPortrait();
		}
		else
		{
			StartCoroutine(Run_GetAuthorAllSeries_Offline(curAuthorInfoData.AID));
			curAuthorInfo.GetThisAuthorPortrait();
		}
	}
	


	/// <summary>
	/// Reads series from OfflineModeManager using curAuthorInfoData.AID, while the AID argument is
	/// only stamped onto each card. The loading overlay shows during a half-second wait before old
	/// cards are replaced.
	/// </summary>
	IEnumerator Run_GetAuthorAllSeries_Offline(string AID)
	{
		LoadingObj_Client.Instance.StartLoading();
		SeriesInfos_Offline = OfflineModeManager.Instance.GetAuthorAllSeries(curAuthorInfoData.AID);
		
		yield return new WaitForSeconds(0.5f);
		
		// Old cards are removed with Destroy here, not returned to the pool.
		foreach(SeriesInfo oSI in SeriesInfos)
		{
			Destroy(oSI.gameObject);
		}
		SeriesInfos.Clear();
		
		for(int i = 0; i < SeriesInfos_Offline.Count; i++)
		{
			//Create new SereisInfos
			SeriesInfo nSI = FastPool_SeriesInfo.FastInstantiate<SeriesInfo>(ResultPanel);
			nSI.transform.SetAsLastSibling();
			nSI.LayoutID = i;
			nSI.AID			= AID;
			nSI.SID			= SeriesInfos_Offline[i].Data.SID;
			nSI.Language		= SeriesInfos_Offline[i].Data.Language;
			nSI.Title		= SeriesInfos_Offline[i].Data.Title;
			nSI.Text_Title.text = nSI.Title;
			
			nSI.Description	= SeriesInfos_Offline[i].Data.Description;

			// A description that is itself a JSON object holds both the full and short texts. Both
			// are unescaped and replace the raw string.
			if(ComicServer.instance.IsJsonObject(nSI.Description))
			{
				JsonData DescriptionData = JsonMapper.ToObject(nSI.Description);
				nSI.Description = ComicServer.JsonUnEscapeStringValue(DescriptionData["Description"].ToString());
				nSI.DescriptionShort = ComicServer.JsonUnEscapeStringValue(DescriptionData["ShortDescription"].ToString());
			}
			nSI.GetStatistics_Self();

			nSI.Tags		= SeriesInfos_Offline[i].Data.Tags;
			nSI.Price		= SeriesInfos_Offline[i].Data.Price.ToString();
			nSI.Hide		= SeriesInfos_Offline[i].Data.Hide;
			nSI.FileURL		= SeriesInfos_Offline[i].Data.FileURL;
			
			nSI.RectTran.localPosition = Vector3.zero;
			SeriesInfos.Add(nSI);
			
			nSI.RectTran.localScale		= Vector3.one;
			
			// Runs inside the loop, so it is called once per card and not at all when there are no
			// offline series.
			LoadingObj_Client.Instance.EndLoading(1.0f);
		}
		
		string curLanguage = EditorCore.LanguageStringForServer(EditorCore.Language);
		
		// Each match is moved to first sibling in turn, so matches end up in reverse list order.
		// For example, with en current, [A(en), B(zh), C(en)] becomes [A,B,C] and then [C,A,B].
		for(int i = 0; i < SeriesInfos.Count; i++)
		{
			if(SeriesInfos[i].Language == curLanguage)
				SeriesInfos[i].transform.SetAsFirstSibling();
		}
		
		// Here layout happens before covers load; the online loader lays out after them.
		AssignLayout();
		
		// Each cover and statistics request waits for the previous card's to finish.
		for(int i = 0; i < SeriesInfos.Count; i++)
		{
			Debug.Log(Time.time);
			yield return StartCoroutine(SeriesInfos[i].RunGetSereisCover());
			Debug.Log(Time.time);
			yield return StartCoroutine(SeriesInfos[i].RunGetStatistics_Self());
		}
		
		PanelManager.Instance.EndLoading(1.0f);
	}

	
	

	
	/// <summary>
	/// Cards are cleared before the request, so the strip stays empty while waiting. A non-Success
	/// result still reaches EndLoading and AssignLayout with an empty list.
	/// </summary>
	IEnumerator Run_GetAuthorAllSeries(string AID)
	{
		JsonData Result = new JsonData();
		
		foreach(SeriesInfo oSI in SeriesInfos)
		{
			Destroy(oSI.gameObject);
		}
		SeriesInfos.Clear();
		
		yield return StartCoroutine(ComicServer.instance.GetAuthorOwnSeriesInfo_All(AID, (value) => {
			Result = value;
		}));
		Debug.Log(Result.ToJson());
		string curLanguage = EditorCore.LanguageStringForServer(EditorCore.Language);
		
		if(Result["Status"].ToString() == "Success")
		{
			// Hidden series are shown only to an author viewing their own AID (matching s_UID) or
			// to an editor. Everyone else sees only items whose Hide is the text "0".
			bool ShowUnpublishContent = false;
			if(PrefData.IsAuthor && AID == ComicServer.s_UID)
			{
				ShowUnpublishContent = true;
			}
			else if(PrefData.IsEditor)
			{
				ShowUnpublishContent = true;
			}
			
			Debug.Log("CurLanguage : " + EditorCore.LanguageStringForServer(EditorCore.Language));
			Debug.Log("StoryCount : " + Result["List"].Count + "::::ShowUnpublishContent :" + ShowUnpublishContent);
			Debug.Log("PrefData.IsAuthor :" + PrefData.IsAuthor);
			for(int i = 0; i < Result["List"].Count; i++)
			{
				Debug.Log("StoryNo : " + i + " HIDE :" + Result["List"][i]["Hide"]);
				// This branch keeps the raw title (not URL-unescaped) and does not call
				// GetStatistics_Self before setting the remaining fields.
				if(ShowUnpublishContent)
				{
					SeriesInfo nSI = FastPool_SeriesInfo.FastInstantiate<SeriesInfo>(ResultPanel);
					nSI.transform.SetAsLastSibling();
					// LayoutID is the server index, so filtering can leave gaps; for example,
					// visible items 0 and 2 get LayoutIDs 0 and 2.
					nSI.LayoutID = i;
					nSI.AID			= AID;
					nSI.SID			= Result["List"][i]["ID"].ToString();
					nSI.Language	= Result["List"][i]["Language"].ToString();
					nSI.Title		= Result["List"][i]["Title"].ToString();
					nSI.Text_Title.text = nSI.Title;
					
					nSI.Description	= WWW.UnEscapeURL(Result["List"][i]["Description"].ToString());

					// The empty check keeps an empty description from being tested as JSON.
					if(string.IsNullOrEmpty(nSI.Description) == false && ComicServer.instance.IsJsonObject(nSI.Description))
					{
						JsonData DescriptionData = JsonMapper.ToObject(nSI.Description);
						nSI.Description = ComicServer.JsonUnEscapeStringValue(DescriptionData["Description"].ToString());
						nSI.DescriptionShort = ComicServer.JsonUnEscapeStringValue(DescriptionData["ShortDescription"].ToString());
					}
					nSI.Tags		= Result["List"][i]["Tags"].ToString();
					nSI.Price		= Result["List"][i]["Price"].ToString();
					nSI.Hide		= Result["List"][i]["Hide"].ToString();
					nSI.FileURL		= Result["List"][i]["FileURL"].ToString();
					
					nSI.RectTran.localPosition = Vector3.zero;
					SeriesInfos.Add(nSI);
					
					nSI.RectTran.localScale		= Vector3.one;
				}
				else if(!ShowUnpublishContent)
				{
					//ShowUnpublishContent == false
					if(Result["List"][i]["Hide"].ToString() == "0")
					{
						SeriesInfo nSI = FastPool_SeriesInfo.FastInstantiate<SeriesInfo>(ResultPanel);
						nSI.transform.SetAsLastSibling();
						nSI.LayoutID = i;
						nSI.AID			= AID;
						nSI.SID			= Result["List"][i]["ID"].ToString();
						nSI.Language	= Result["List"][i]["Language"].ToString();
						nSI.Title		= WWW.UnEscapeURL(Result["List"][i]["Title"].ToString());
						nSI.Text_Title.text = nSI.Title;
						
						nSI.Description	= WWW.UnEscapeURL(Result["List"][i]["Description"].ToString());

						if(ComicServer.instance.IsJsonObject(nSI.Description))
						{
							JsonData DescriptionData = JsonMapper.ToObject(nSI.Description);
							nSI.Description = ComicServer.JsonUnEscapeStringValue(DescriptionData["Description"].ToString());
							nSI.DescriptionShort = ComicServer.JsonUnEscapeStringValue(DescriptionData["ShortDescription"].ToString());
						}
						nSI.GetStatistics_Self();

						nSI.Tags		= Result["List"][i]["Tags"].ToString();
						nSI.Price		= Result["List"][i]["Price"].ToString();
						nSI.Hide		= Result["List"][i]["Hide"].ToString();
						nSI.FileURL		= Result["List"][i]["FileURL"].ToString();
						
						nSI.RectTran.localPosition = Vector3.zero;
						SeriesInfos.Add(nSI);
						
						nSI.RectTran.localScale		= Vector3.one;
					}
				}
			}
		}

		for(int i = 0; i < SeriesInfos.Count; i++)
		{
			if(SeriesInfos[i].Language == curLanguage)
				SeriesInfos[i].transform.SetAsFirstSibling();
		}

		for(int i = 0; i < SeriesInfos.Count; i++)
		{
			yield return StartCoroutine(SeriesInfos[i].RunGetSereisCover());
			yield return StartCoroutine(SeriesInfos[i].RunGetStatistics_Self());
		}

		// The overlay ends and layout runs only after every card's cover and statistics have
		// loaded.
		PanelManager.Instance.EndLoading(1.0f);
		AssignLayout();
	}
	
	/// <summary>
	/// Synchronous variant for JSON already fetched. It returns old cards to the pool and unloads
	/// unused assets, applies the same visibility rule and adds Volumes. It does not reorder by
	/// language, and cover loads are started without waiting.
	/// </summary>
	public void Parse_GetAuthorAllSeries(JsonData Result, string S_AID)
	{
		foreach(SeriesInfo oSI in SeriesInfos)
		{
			FastPool_SeriesInfo.FastDestroy(oSI);
		}
		Resources.UnloadUnusedAssets();
		SeriesInfos.Clear();

		bool ShowUnpublishContent = false;
		if(PrefData.IsAuthor && S_AID == ComicServer.s_UID)
		{
			ShowUnpublishContent = true;
		}
		else if(PrefData.IsEditor)
		{
			ShowUnpublishContent = true;
		}

		for(int i = 0; i < Result["List"].Count; i++)
		{
			if(ShowUnpublishContent)
			{
				SeriesInfo nSI = FastPool_SeriesInfo.FastInstantiate<SeriesInfo>(ResultPanel);
				nSI.transform.SetAsLastSibling();
				nSI.LayoutID = i;
				nSI.AID			= S_AID;
				nSI.SID			= Result["List"][i]["ID"].ToString();
				nSI.Language	= Result["List"][i]["Language"].ToString();
				nSI.Title		= WWW.UnEscapeURL(Result["List"][i]["Title"].ToString());
				nSI.Text_Title.text = nSI.Title;
				
				nSI.Description	= WWW.UnEscapeURL(Result["List"][i]["Description"].ToString());
				nSI.Tags		= Result["List"][i]["Tags"].ToString();
				nSI.Price		= Result["List"][i]["Price"].ToString();
				nSI.Hide		= Result["List"][i]["Hide"].ToString();
				nSI.FileURL		= Result["List"][i]["FileURL"].ToString();
				// int.Parse throws if Volumes is not integer text, leaving the list partly built.
				nSI.Volumes		= int.Parse(Result["List"][i]["Volumes"].ToString());
				nSI.Text_Volume.text = "Volumes : " + nSI.Volumes;
				
				nSI.RectTran.localPosition = Vector3.zero;
				nSI.GetSereisCover();
				SeriesInfos.Add(nSI);
			}
			else if(!ShowUnpublishContent && Result["List"][i]["Hide"].ToString() == "0")
			{
				SeriesInfo nSI = FastPool_SeriesInfo.FastInstantiate<SeriesInfo>(ResultPanel);
				nSI.transform.SetAsLastSibling();
				nSI.LayoutID = i;
				nSI.AID			= S_AID;
				nSI.SID			= Result["List"][i]["ID"].ToString();
				nSI.Language	= Result["List"][i]["Language"].ToString();
				nSI.Title		= WWW.UnEscapeURL(Result["List"][i]["Title"].ToString());
				nSI.Text_Title.text = nSI.Title;
				
				nSI.Description	= WWW.UnEscapeURL(Result["List"][i]["Description"].ToString());
				nSI.Tags		= Result["List"][i]["Tags"].ToString();
				nSI.Price		= Result["List"][i]["Price"].ToString();
				nSI.Hide		= Result["List"][i]["Hide"].ToString();
				nSI.FileURL		= Result["List"][i]["FileURL"].ToString();
				nSI.Volumes		= int.Parse(Result["List"][i]["Volumes"].ToString());
				nSI.Text_Volume.text = "Volumes : " + nSI.Volumes;
				
				nSI.RectTran.localPosition = Vector3.zero;
				nSI.GetSereisCover();
				SeriesInfos.Add(nSI);
			}
		}

		AssignLayout();
	}
	
	#endregion
	
	#region Sharing
	
	public void HideSharingPanel()
	{
	}
	


	/// <summary>
	/// Unlike ShareToTW, this keeps the previous share IDs and uses the author's displayed name as
	/// the text.
	/// </summary>
	public void ShowSharingPanel_TW()
	{
		FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL+"?aid="+curAuthorInfo.AID;
		TwitterShareComposer Twitterplugin		= new TwitterShareComposer();
		Twitterplugin.URL						= FacebookTwitterManager.ShareLink;
		Twitterplugin.Text						= curAuthorInfo.AuthorName.text;
		// The explicit cast throws if the cover texture is a Texture that is not a Texture2D.
		Twitterplugin.AttachImage((Texture2D)curAuthorInfo.AuthorCover.mainTexture );

		NPBinding.Sharing.ShowView(Twitterplugin, OnFinishedSharing);
		
		// The forward flag is sent when the view opens, whatever result OnFinishedSharing later
		// receives.
		StartCoroutine(ComicServer.instance.SetFlag_AID_Forward(curAuthorInfo.AID));
	}
	
	/// <summary>
	/// Posts only when the Twitter session is valid; otherwise it starts a login and the content is
	/// not posted.
	/// </summary>
	void ShareViaTW(string Content)
	{
		FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL+"?aid="+curAuthorInfo.AID;
		if(FacebookTwitterManager.isTwiiterValid())
		{
			FacebookTwitterManager.Instance.TwitterPost_AID(curAuthorInfoData.AID, curAuthorInfoData.Name, Content, curAuthorInfo.AuthorCover.mainTexture);
			Debug.Log("Post : "+Content);
		}
		else
		{
			FacebookTwitterManager.Instance.TwitterLogin();
			Debug.Log("Login");
		}
	}

	public void ShareToFB()
	{
		// Share IDs are cleared before ShareAID is set, so no earlier id carries over.
		FacebookTwitterManager.ClearID();
		FacebookTwitterManager.ShareAID = curAuthorInfo.AID;
		FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL+"?aid="+curAuthorInfo.AID;
		FBShareComposer FBplugin		= new FBShareComposer();
		FBplugin.URL					= FacebookTwitterManager.ShareLink;
		FBplugin.Text					= curAuthorInfoData.ShortDescription;
		
		NPBinding.Sharing.ShowView(FBplugin, OnFinishedSharing);
		
		StartCoroutine(ComicServer.instance.SetFlag_AID_Forward(curAuthorInfo.AID));
	}
	
	/// <summary>
	/// Only logs the result; no page state changes.
	/// </summary>
	void OnFinishedSharing(eShareResult _result)
	{
		Debug.Log("ShareResult:"+_result);
	}
	
	public void ShareToTW()
	{
		FacebookTwitterManager.ClearID();
		FacebookTwitterManager.ShareAID = curAuthorInfo.AID;
		FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL+"?aid="+curAuthorInfo.AID;
		TwitterShareComposer Twitterplugin		= new TwitterShareComposer();
		Twitterplugin.URL						= FacebookTwitterManager.ShareLink;
		Twitterplugin.Text						= curAuthorInfoData.ShortDescription;
		Twitterplugin.AttachImage((Texture2D)curAuthorInfo.AuthorCover.mainTexture );
		
		NPBinding.Sharing.ShowView(Twitterplugin, OnFinishedSharing);
		
		StartCoroutine(ComicServer.instance.SetFlag_AID_Forward(curAuthorInfo.AID));
	}

	#endregion
	
	#endregion
	#region AssignLayout
	/// <summary>
	/// Sizes the strip from the card count. With 5 cards: RowCount = ceil(2.5) = 3 and RowGap = 2.
	/// StoryRect is then 94+912+32 = 1038 wide, and ContentRect is 816+912+32+32 = 1792. For 1 or 2
	/// columns RowGap stays 0, and 0 cards give RowCount 0.
	/// </summary>
	void AssignLayout()
	{
		RowCount = Mathf.CeilToInt(SeriesInfos.Count / 2.0f);
		if(SeriesInfos.Count == 1)
		{
			RowCount = 1;
		}
		int RowGap = 0;
		if(RowCount > 2)
			RowGap = RowCount -1;
		
		Debug.Log("RowCount : " + RowCount);
		
		Container.sizeDelta = new Vector2( 0 - CanvasScalerVer2.Instance.ObjOnRightOffset, 0);
		StoryRect.sizeDelta = new Vector2(94 + RowCount * 304 + RowGap * 16 , 640);
		ContentRect.sizeDelta = new Vector2(816 + RowCount * 304 + RowGap * 16 + 16 + 16, 640);
		// Content narrower than the display resolution is widened to that width, with its height
		// set to 0. The anchored position is computed from the narrower width first.
		if(ContentRect.sizeDelta.x < Screen.currentResolution.width)
		{
			Container.sizeDelta = new Vector2(0 , 0);
			Container.anchoredPosition = new Vector2(CanvasScalerVer2.Instance.ObjOnRightOffset * -0.5f , 0);
			mScrollRect.enabled = true;
			ContentRect.anchoredPosition = new Vector2((ContentRect.sizeDelta.x - CanvasScalerVer2.Instance.ObjOnRightOffset) * 0.5f , 0);
			ContentRect.sizeDelta = new Vector2(Screen.currentResolution.width , 0);
		}
		else
		{
			Container.sizeDelta = new Vector2(0, 0);
			Container.anchoredPosition = new Vector2(CanvasScalerVer2.Instance.ObjOnRightOffset * -0.5f, 0);
			mScrollRect.enabled = true;
			ContentRect.anchoredPosition = new Vector2((ContentRect.sizeDelta.x - CanvasScalerVer2.Instance.ObjOnRightOffset) * 0.5f , 0);
		}
		// Every relayout puts the scrollbar back to value 0.
		mScrollbar.value = 0;
	}
	#endregion
	
	#region Sort
	private static int SortByLanguage(SeriesInfo s1, SeriesInfo s2)
	{
		return s1.Language.CompareTo(s2.Language);
	}
	
	/// <summary>
	/// Arguments are swapped to give a descending order. The comparison is on strings, so "9" comes
	/// before "10".
	/// </summary>
	private static int SortByID_Reverse(SeriesInfo s1, SeriesInfo s2)
	{
		return s2.SID.CompareTo(s1.SID);
	}

	/// <summary>
	/// Each card's cover, sprite and texts are reset before it goes back to the pool, so a reused
	/// card starts blank.
	/// </summary>
	private void OnBack()
	{	
		for(int i = 0; i < SeriesInfos.Count; i++)
		{
			SeriesInfos[i].Cover.color = new Color(0,0,0,0.2f);
			SeriesInfos[i].Cover.sprite = ComicServer.instance.LoadingImg;
			SeriesInfos[i].Text_Title.text = string.Empty;
			SeriesInfos[i].Text_Volume.text = string.Empty;
			FastPool_SeriesInfo.FastDestroy(SeriesInfos[i]);
		}
		Resources.UnloadUnusedAssets();
		SeriesInfos.Clear();
	}
	#endregion

    /// <summary>
	/// Shows the share plugin.
	/// </summary>
	public void Share()
	{
		// Uses whatever ShareLink the last share method stored.
		ShareSheet shareSheet    = new ShareSheet();
		
		// Add the text and link that you want to share
		shareSheet.Text    =  curAuthorInfoData.ShortDescription;
		shareSheet.URL = FacebookTwitterManager.ShareLink;
		
		NPBinding.Sharing.ShowView(shareSheet, OnFinishedSharing);
	}
}
