/*
 * Runs the end-of-episode panel, which fills its texts and buttons from
 * ComicBrowser.Instance.CurEpisodeEndInfo each time it is enabled and then loads view and like
 * counts and the author portrait in coroutines. Favorite and follow buttons flip between two
 * coroutines based on flags that CheckFavoriteOrLike rebuilds from the PrefData lists. Online,
 * each server call must report Status "Success" before the local list changes; offline, the list
 * changes at once. Share, comment, donate and link actions read the same episode info. The shared
 * CoverState field makes Update start at most one portrait load after each enable.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

public class EndOptions : PanelBase {
	public RectTransform SharingPanel_TW;
	public RectTransform SharingPanel;
	public RectTransform MessagingPanel;
	public DonatePanel DonatePanel;

	public Button BtnSharingCancle;

	public Image AuthorCover;
	public Text Text_AuthorSeriesCount;
	public Text Text_AuthorName;
	public Text Text_AuthorNote;
	public Text Text_AuthorNoteDate;
	public Text Text_SID_Title;
	public Text Text_EID_Title;
	public Text Text_EID_View;
	public Text Text_EID_Like;
	public Button Btn_PrevEID;
	public Button Btn_NextEID;
	public Button Btn_Favorite;
	/// <summary>
	/// Rebuilt by CheckFavoriteOrLike from PrefData.FavoriteSIDs; FavoriteThisStory_Switch reads it
	/// to choose between adding and removing the favorite.
	/// </summary>
	public bool IsFavorite;
	public Sprite Favorite;
	public Sprite CancleFavorite;
	public Button Btn_Like;
	public Button Btn_Follow;
	/// <summary>
	/// Rebuilt by CheckFavoriteOrLike from PrefData.FollowAIDs; FollowThisAuthor_Switch reads it to
	/// choose between following and unfollowing.
	/// </summary>
	public bool isFollow;
	public Sprite Follow;
	public Sprite CancleFollow;
	/// <summary>
	/// Set when the current EID is in PrefData.LikeEIDs, which also makes the like button
	/// non-interactable.
	/// </summary>
	public bool IsLike;
	public WebViewManager mWebViewManager;
	public bool ShowAds = true;
	public Scrollbar mScrollBar;
	/// <summary>
	/// Starts as DateTime.MinValue, so on the first enable the span since the last ad is far above
	/// 60 seconds and an interstitial is shown.
	/// </summary>
	public DateTime LastShowAdTime = default(DateTime);
	/// <summary>
	/// OnEnable resets this to NONE, and LoadAuthorCoverSprite moves it to LOADING and then LOADED.
	/// </summary>
	public EndOptionsAuthorCoverState CoverState = EndOptionsAuthorCoverState.NONE;
	public enum EndOptionsAuthorCoverState
	{
		NONE,
		LOADING,
		LOADED
	}
	public Button Btn_Donate;
	public Button Btn_ExternalLink;
	public Button Btn_PixoStyleLink;
	public Text ExternalLinkDescription;

	// Use this for initialization
	void Start () {

	}

	/// <summary>
	/// Polls CoverState each frame. LoadAuthorCoverSprite sets LOADING before its first yield, so
	/// this starts only one load after each reset to NONE. If OnEnable skipped the load because a
	/// sprite was already cached, this still starts one on the next frame.
	/// </summary>
	void Update ()
	{
		if (CoverState == EndOptionsAuthorCoverState.NONE)
		{
			StartCoroutine (LoadAuthorCoverSprite ());
		}
	}
	
	/// <summary>
	/// 前往Webview讀取評論頁面
	/// </summary>
	public void OpenMessagingWebView()
	{
		if (!ComicServer.instance.OfflineMode) {
			// A stored password of "TEMP" in feature mode counts as a non-formal account. Such
			// users get a message with login buttons and the action stops here; the favorite and
			// follow switches use the same check.
			if (PrefData.GetString (SaveStringsOptions.User_Password) == "TEMP" && ComicServer.instance.FeatureMode) {
				ClientMessageManager.Instance.
				SetTitleAndMessage (

					LanguageManager.Instance.GetLocalizedString_String ("ClientMessage_Title_Message"),
					LanguageManager.Instance.GetLocalizedString_String ("ClientMessage_Info_FormalAccount")
				).ShowLoginBtns ();
				
				ClientMessageManager.Instance.ShowMessage ();
				return;
			}
			// Builds the comment page address from the current web URL, the episode ID and the
			// user ID. For example, EID 42 and UID 7 give
			// "<CurWebURL>/Comment/index.php?eid=42&uid=7". In offline mode the method does
			// nothing.
			mWebViewManager.OpenWebview (

			ComicServer.instance.CurWebURL + "/Comment/index.php?eid="
			+ ComicBrowser.Instance.CurEpisodeEndInfo.EID + "&uid=" + ComicServer.s_UID
			);
		}
	}
	
	/// <summary>
	/// 打開捐贈面板
	/// </summary>
	public void ShowDonatePanel()
	{
		// The author name is stored URL-escaped, so it is unescaped before the donate panel shows
		// it. The panel recomputes its donate value before it is shown.
		DonatePanel.AuthorName = WWW.UnEscapeURL (ComicBrowser.Instance.CurEpisodeEndInfo.AuthorName);
		DonatePanel.AID = ComicBrowser.Instance.CurEpisodeEndInfo.AID;
		DonatePanel.OnDonateNumberValueChange ();
		DonatePanel.Show ();
	}
	
	/// <summary>
	/// 關閉捐贈面板
	/// </summary>
	public void HideDonatePanel()
	{
		DonatePanel.gameObject.SetActive (false);
	}
	
	/// <summary>
	/// 打開評論板
	/// </summary>
	public void ShowMessagingPanel()
	{
		MessagingPanel.gameObject.SetActive (true);
	}
	
	/// <summary>
	/// 關閉評論板
	/// </summary>
	public void HideMessagingPanel()
	{
		MessagingPanel.gameObject.SetActive (false);
	}
	
	/// <summary>
	/// 收藏此作品
	/// </summary>
	public void FavoriteThisStory_Switch()
	{
		if (PrefData.GetString (SaveStringsOptions.User_Password) == "TEMP" && ComicServer.instance.FeatureMode) {
			ClientMessageManager.Instance.
			SetTitleAndMessage (
			
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FormalAccount")
			).ShowLoginBtns ();
			
			ClientMessageManager.Instance.ShowMessage ();
			return;
		}
		// IsFavorite comes from the last CheckFavoriteOrLike, so the button acts as a toggle.
		if (!IsFavorite) {
			StartCoroutine (RunFavoriteThisStory ());
		} else {
			StartCoroutine (RunUnFavoriteThisStory ());
		}
	}
	
	/// <summary>
	/// 訂閱作者
	/// </summary>
	public void FollowThisAuthor_Switch()
	{
		if (PrefData.GetString (SaveStringsOptions.User_Password) == "TEMP" && ComicServer.instance.FeatureMode) {
			ClientMessageManager.Instance.
			SetTitleAndMessage (
			
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FormalAccount")
			).ShowLoginBtns ();
			
			ClientMessageManager.Instance.ShowMessage ();
			return;
		}
		if (!isFollow) {
			StartCoroutine (RunFollowThisAuthor ());
		} else {
			StartCoroutine (RunUnFollowThisAuthor ());
		}
	}
	
	/// <summary>
	/// 顯示分享面板-Facebook
	/// </summary>
	public void ShowFBShareDialog_EID()
	{
		// Clears the previous share IDs before setting the new EID and link. With EID 42 the link
		// is "<CurForwardURL>?eid=42".
		FacebookTwitterManager.ClearID ();
		FacebookTwitterManager.ShareEID = ComicBrowser.Instance.CurEpisodeEndInfo.EID;
		FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?eid=" + ComicBrowser.Instance.CurEpisodeEndInfo.EID;
		
		FBShareComposer FBShareSheet = new FBShareComposer();
		FBShareSheet.URL = FacebookTwitterManager.ShareLink;
		// The share text is the series title, "#", and the volume number, for example
		// "MySeries#3".
		FBShareSheet.Text = ComicBrowser.Instance.CurEpisodeEndInfo.SIDTitle + "#" + ComicBrowser.Instance.CurEpisodeEndInfo.Volume.ToString();
		NPBinding.Sharing.ShowView (FBShareSheet, OnFinishedSharing);
		// The forward flag is sent as soon as the sheet opens, without waiting for
		// OnFinishedSharing, so it is sent whatever the share result.
		StartCoroutine (ComicServer.instance.SetFlag_Episode_Forward(ComicBrowser.Instance.CurEpisodeEndInfo.EID));

	}
	
	/// <summary>
	/// 顯示分享面板-Twitter
	/// </summary>
	public void ShowTwitterShareDialog_EID()
	{
		FacebookTwitterManager.ClearID ();
		FacebookTwitterManager.ShareEID = ComicBrowser.Instance.CurEpisodeEndInfo.EID;
		FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?eid=" + ComicBrowser.Instance.CurEpisodeEndInfo.EID;
		TwitterShareComposer TwitterShareSheet = new TwitterShareComposer();
		TwitterShareSheet.URL = FacebookTwitterManager.ShareLink;
		// Unlike the Facebook and generic sheets, the Twitter sheet also carries the episode cover
		// texture.
		TwitterShareSheet.AttachImage (ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg);
		TwitterShareSheet.Text = ComicBrowser.Instance.CurEpisodeEndInfo.SIDTitle + "#" + ComicBrowser.Instance.CurEpisodeEndInfo.Volume.ToString();
		NPBinding.Sharing.ShowView (TwitterShareSheet, OnFinishedSharing);
		StartCoroutine (ComicServer.instance.SetFlag_Episode_Forward(ComicBrowser.Instance.CurEpisodeEndInfo.EID));
	}
	
	/// <summary>
	/// Builds a generic ShareSheet with the same link and text as the Facebook and Twitter
	/// versions. It sends the same forward flag right after opening the sheet.
	/// </summary>
	public void ShowShareDialog_EID()
	{
		FacebookTwitterManager.ClearID ();
		FacebookTwitterManager.ShareEID = ComicBrowser.Instance.CurEpisodeEndInfo.EID;
		FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?eid=" + ComicBrowser.Instance.CurEpisodeEndInfo.EID;

		ShareSheet SharingSheet = new ShareSheet ();
		SharingSheet.URL = FacebookTwitterManager.ShareLink;
		SharingSheet.Text = ComicBrowser.Instance.CurEpisodeEndInfo.SIDTitle + "#" + ComicBrowser.Instance.CurEpisodeEndInfo.Volume.ToString();
		NPBinding.Sharing.ShowView (SharingSheet, OnFinishedSharing);

		StartCoroutine (ComicServer.instance.SetFlag_Episode_Forward(ComicBrowser.Instance.CurEpisodeEndInfo.EID));
	}
	
	/// <summary>
	/// Lets other callers record a forward for the current EID without opening a share sheet.
	/// </summary>
	public void SetFlag_Episode_Forward()
	{
		StartCoroutine (ComicServer.instance.SetFlag_Episode_Forward (ComicBrowser.Instance.CurEpisodeEndInfo.EID));
	}

	/// <summary>
	/// 顯示分享選項面板
	/// </summary>
	public void ShowSharingSelection ()
	{
		SharingPanel.gameObject.SetActive (true);
		BtnSharingCancle.gameObject.SetActive (true);
	}

	/// <summary>
	/// Callback for all three share sheets. Every result, including a cancel, is logged and leads
	/// to HideSubPanel.
	/// </summary>
	private void OnFinishedSharing (eShareResult _result) {
		
		
		Debug.Log ("ShareResult:" + _result);
		
		
		HideSubPanel ();
		
	}

	/// <summary>
	/// 顯示社交平台個人發文面板-Twitter
	/// </summary>
	public void ShowSharingPanel_TW()
	{
		// Sets only ShareLink, not ShareEID, then opens the in-app Twitter sub panel. The sub
		// panel's option and title are set here so it posts to Twitter.
		if (!ComicServer.instance.OfflineMode) {
			FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?eid=" + ComicBrowser.Instance.CurEpisodeEndInfo.EID;
			SharingPanel_TW.gameObject.SetActive (true);
			BtnSharingCancle.gameObject.SetActive (true);
			SharingPanel_TW.GetComponent<SharingSubPanel> ().CurSharingOption = SharingOption.Twitter;
			SharingPanel_TW.GetComponent<SharingSubPanel> ().Text_Title.text = "Post to Twitter";
		}
	}
	
	/// <summary>
	/// 關閉分享面板
	/// </summary>
	public void HideSharingPanel()
	{
		SharingPanel.gameObject.SetActive (false);
		BtnSharingCancle.gameObject.SetActive (false);
	}
	
	/// <summary>
	/// When the episode has an EventID, the link is reported to the server in a coroutine that is
	/// not awaited. The URL then opens at once either way.
	/// </summary>
	public void OpenExternalLink() {
		
		if (!string.IsNullOrEmpty (ComicBrowser.Instance.CurEpisodeEndInfo.EventID))
		{
			StartCoroutine(LinkEvent (ComicBrowser.Instance.CurEpisodeEndInfo.EventID));
		}
		
		Application.OpenURL (ComicBrowser.Instance.CurEpisodeEndInfo.ExternalLinkURL);
	}

	/// <summary>
	/// Sends a log text such as "UID 7 Linked to EventID: E1" with the event ID. The server reply
	/// is stored in a local but not read.
	/// </summary>
	IEnumerator LinkEvent(string EventID) {
		LitJson.JsonData Result = new LitJson.JsonData();
		yield return StartCoroutine (ComicServer.instance.LinkEvent (EventID, "UID " + ComicServer.s_UID + " Linked to EventID: " + EventID, (value) => Result = value));
	}
	
	/// <summary>
	/// Asks the story info panel to check its cover when leaving this panel.
	/// </summary>
	public void OnBack()
	{
		PanelManager.Instance.StoryInfoPanel.CheckForMissingCover ();
	}
	
	/// <summary>
	/// Fills the whole panel from CurEpisodeEndInfo each time it becomes active. CoverState is
	/// reset first, so a portrait load follows even when ComicBrowser.Instance is null and the
	/// method returns early.
	/// </summary>
	public void OnEnable()
	{
		CoverState = EndOptionsAuthorCoverState.NONE;
		if (ComicBrowser.Instance == null) {
			return;
		} else {
			Text_AuthorName.text = WWW.UnEscapeURL (ComicBrowser.Instance.CurEpisodeEndInfo.AuthorName);
			Text_AuthorNote.text = ComicBrowser.Instance.CurEpisodeEndInfo.AuthorNote;

			// Btn_Donate may be unassigned, so it is null-checked; the other buttons are used
			// without a check.
			if ( Btn_Donate != null )
			{
				if( ComicBrowser.Instance.CurEpisodeEndInfo.ShowDonate )
				{
					Btn_Donate.gameObject.SetActive(true);
				}
				else
				{
					Btn_Donate.gameObject.SetActive(false);
				}
			}

			if (!string.IsNullOrEmpty (ComicBrowser.Instance.CurEpisodeEndInfo.PixoStyleURL)) {
				Btn_PixoStyleLink.gameObject.SetActive(true);
			} else {
				Btn_PixoStyleLink.gameObject.SetActive(false);
			}

			if (!string.IsNullOrEmpty (ComicBrowser.Instance.CurEpisodeEndInfo.ExternalLinkURL)) {
				Btn_ExternalLink.gameObject.SetActive(true);
				
				// The PixoStyle button is set first and may be hidden here. With an external link
				// and a visible donate button, the PixoStyle button stays hidden even if its URL
				// is set.
				if( Btn_Donate && Btn_Donate.gameObject.activeInHierarchy )
				{
					Btn_PixoStyleLink.gameObject.SetActive(false);
				}

				ExternalLinkDescription.text = ComicBrowser.Instance.CurEpisodeEndInfo.ExternalLinkDescription;

			} else {
				Btn_ExternalLink.gameObject.SetActive(false);
				ExternalLinkDescription.text = string.Empty;
			}
			
			// The series count text is written and then cleared, so it always shows empty.
			Text_AuthorSeriesCount.text = ComicBrowser.Instance.CurEpisodeEndInfo.MaxVolume.ToString ();
			Text_AuthorSeriesCount.text = string.Empty;

			Text_SID_Title.text = ComicBrowser.Instance.CurEpisodeEndInfo.SIDTitle;
			Text_EID_Title.text = "EP." + ComicBrowser.Instance.CurEpisodeEndInfo.Volume.ToString () + " " + ComicBrowser.Instance.CurEpisodeEndInfo.EpisodeTitle;

			Btn_NextEID.interactable = true;
			Btn_PrevEID.interactable = true;
			CheckFavoriteOrLike ();
			// Next is disabled on the last episode, for example Volume 5 of MaxVolume 5. Previous
			// is disabled on Volume 1 or 0.
			if (ComicBrowser.Instance.CurEpisodeEndInfo.Volume == ComicBrowser.Instance.CurEpisodeEndInfo.MaxVolume) {
				Btn_NextEID.interactable = false;
			}
			
			if (ComicBrowser.Instance.CurEpisodeEndInfo.Volume == 1 || ComicBrowser.Instance.CurEpisodeEndInfo.Volume == 0) {
				Btn_PrevEID.interactable = false;
			}

			// Starts the portrait load here only when no sprite is cached. It sets CoverState to
			// LOADING, so Update does not start a second load.
			if (ComicBrowser.Instance.CurEpisodeEndInfo.AuthorCoverSprite == null) {
				StartCoroutine (LoadAuthorCoverSprite ());
			}
			
			PanelManager.Instance.StoryInfoPanel.TopPanel.SetActive (false);
			
			if ( ShowAds )
			{
				// Interstitials are limited to one per 60 seconds. For example, an ad shown 45
				// seconds ago is skipped, and one shown 61 seconds ago allows another and resets
				// LastShowAdTime.
				TimeSpan span = DateTime.Now - LastShowAdTime;
				Debug.Log("TimeSpan : " + span.TotalSeconds.ToString());
				if ( span.TotalSeconds > 60)
				{
					AdsManager.Instance.ShowInterstitial();
					LastShowAdTime = DateTime.Now;
				}
			}

			StartCoroutine(LoadStatistics());

			// Scrolls the panel back to its start for the new episode.
			mScrollBar.value = 0;
		}
	}
	
	void OnDisable()
	{
	}
	
	public void OpenPixoStyleURL () {
		Application.OpenURL (ComicBrowser.Instance.CurEpisodeEndInfo.PixoStyleURL);
	}
	
	/// <summary>
	/// Shows view and like counts from the first row of "Data". An empty Data list, a Status other
	/// than "Success", or offline mode all show "0" for both counts.
	/// </summary>
	IEnumerator LoadStatistics()
	{
		if (!ComicServer.instance.OfflineMode) {
			LitJson.JsonData Result = new LitJson.JsonData();
			yield return StartCoroutine(ComicServer.instance.GetStatisticsData_Episode_Now(ComicBrowser.Instance.EpisodePID, (value)=>Result = value));
			
			Debug.Log ("GetStatisticsData_Episode_Now : " + Result.ToJson ());

			if (Result["Status"].ToString() == "Success")
			{
				if ( Result["Data"].Count != 0 )
				{
					Text_EID_View.text = Result["Data"][0]["Opens"].ToString();
					Text_EID_Like.text = Result["Data"][0]["Likes"].ToString();
				}
				else
				{
					Text_EID_View.text = "0";
					Text_EID_Like.text = "0";
				}
				
			} else {
				Text_EID_View.text = "0";
				Text_EID_Like.text = "0";
			}
		} else {
			Text_EID_View.text = "0";
			Text_EID_Like.text = "0";
		}
	}
	
	/// <summary>
	/// Resets all three flags, the like and favorite buttons, and both sprites to their defaults.
	/// It then scans the stored follow, favorite and like lists for the current AID, SID and EID. A
	/// match switches the sprite to its cancel version, or for likes disables the button. Callers
	/// run this after every change to a list so the buttons match the stored state.
	/// </summary>
	public void CheckFavoriteOrLike()
	{
		IsFavorite = false;
		IsLike = false;
		isFollow = false;
		Btn_Like.interactable = true;
		Btn_Favorite.interactable = true;
		Btn_Favorite.image.sprite = Favorite;
		Btn_Follow.image.sprite = Follow;
		
		for (int i = 0; i < PrefData.FollowAIDs.Count; i++) {
			if(PrefData.FollowAIDs[i] == ComicBrowser.Instance.CurEpisodeEndInfo.AID)
			{
				isFollow = true;
				Btn_Follow.image.sprite = CancleFollow;
				Btn_Follow.interactable = true;
			}
		}
		
		for (int i = 0; i < PrefData.FavoriteSIDs.Count; i++) {
			if(PrefData.FavoriteSIDs[i] == ComicBrowser.Instance.CurEpisodeEndInfo.SID)
			{
				IsFavorite = true;
				Btn_Favorite.image.sprite = CancleFavorite;
				Btn_Favorite.interactable = true;
			}
		}
		
		for (int i = 0; i < PrefData.LikeEIDs.Count; i++) {
			if(PrefData.LikeEIDs[i] == ComicBrowser.Instance.CurEpisodeEndInfo.EID)
			{
				IsLike = true;
				Btn_Like.interactable = false;
			}
		}
		
	}
	
	/// <summary>
	/// Starts with a 512x512 texture that the server or offline callback replaces. Builds a sprite
	/// over the whole texture with a centre pivot and caches it on CurEpisodeEndInfo so other code
	/// can reuse it. Unused assets are unloaded afterwards. The portrait is looked up by
	/// ComicBrowser.Instance.UserPID.
	/// </summary>
	IEnumerator LoadAuthorCoverSprite()
	{
		CoverState = EndOptionsAuthorCoverState.LOADING;
		Texture2D Result = new Texture2D(512, 512);

		if (!ComicServer.instance.OfflineMode) {
			yield return StartCoroutine (ComicServer.instance.GetAuthorPortrait (ComicBrowser.Instance.UserPID, (value) => Result = value));
		} else {
			yield return StartCoroutine (OfflineModeManager.Instance.GetAuthorPortrait (ComicBrowser.Instance.UserPID, (value) => Result = value));
		}

		ComicBrowser.Instance.CurEpisodeEndInfo.AuthorCoverSprite = Sprite.Create(Result, 
		                                   new Rect(0, 0, Result.width, Result.height), Vector2.one * 0.5f);
		AuthorCover.sprite = ComicBrowser.Instance.CurEpisodeEndInfo.AuthorCoverSprite;
		CoverState = EndOptionsAuthorCoverState.LOADED;
		Resources.UnloadUnusedAssets();
		
	}
	
	/// <summary>
	/// Online, the button is disabled during the request. Only a "Success" status adds the SID,
	/// saves the list and refreshes the buttons. On any other status the button stays disabled
	/// until CheckFavoriteOrLike runs again. Offline, the SID is added and saved at once.
	/// </summary>
	IEnumerator RunFavoriteThisStory()
	{
		if (!ComicServer.instance.OfflineMode) {
			LitJson.JsonData Result = new LitJson.JsonData ();
			Btn_Favorite.interactable = false;
			yield return StartCoroutine (ComicServer.instance.SetFlag_Series_Favorite (ComicBrowser.Instance.CurEpisodeEndInfo.SID, (value) => Result = value));
			if (Result ["Status"].ToString () == "Success") {
				Btn_Favorite.interactable = true;
				PrefData.FavoriteSIDs.Add (ComicBrowser.Instance.CurEpisodeEndInfo.SID);
				// The in-memory list is changed first and then written whole to stored
				// preferences, so both stay the same.
				PrefData.SetStringArray (SaveStringArrayOptions.User_FavoriteSIDs, PrefData.FavoriteSIDs);
				CheckFavoriteOrLike ();
				ClientMessageManager.Instance.SetTitleAndMessage (
					LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
					LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FavoriteDone"));
				Debug.Log ("Favorited SID : " + ComicBrowser.Instance.CurEpisodeEndInfo.SID);
			}
		} else {
			PrefData.FavoriteSIDs.Add (ComicBrowser.Instance.CurEpisodeEndInfo.SID);
			PrefData.SetStringArray (SaveStringArrayOptions.User_FavoriteSIDs, PrefData.FavoriteSIDs);
			CheckFavoriteOrLike ();
			ClientMessageManager.Instance.SetTitleAndMessage (
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FavoriteDone"));
			Debug.Log ("Favorited SID : " + ComicBrowser.Instance.CurEpisodeEndInfo.SID);
		}
	}
	
	/// <summary>
	/// Mirrors RunFavoriteThisStory but removes the SID and sets the cancel message. Offline it
	/// also re-enables the button directly.
	/// </summary>
	IEnumerator RunUnFavoriteThisStory()
	{
		if (!ComicServer.instance.OfflineMode) {
			LitJson.JsonData Result = new LitJson.JsonData ();
			Btn_Favorite.interactable = false;
			yield return StartCoroutine (ComicServer.instance.SetFlag_Series_UnFavorite (ComicBrowser.Instance.CurEpisodeEndInfo.SID, (value) => Result = value));
			if (Result ["Status"].ToString () == "Success") {
				Btn_Favorite.interactable = true;
				PrefData.FavoriteSIDs.Remove (ComicBrowser.Instance.CurEpisodeEndInfo.SID);
				PrefData.SetStringArray (SaveStringArrayOptions.User_FavoriteSIDs, PrefData.FavoriteSIDs);
				CheckFavoriteOrLike ();
				ClientMessageManager.Instance.SetTitleAndMessage (
				LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
				LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FavoriteCancle"));
				Debug.Log ("UnFavorited SID : " + ComicBrowser.Instance.CurEpisodeEndInfo.SID);
			}
		} else {
			Btn_Favorite.interactable = true;
			PrefData.FavoriteSIDs.Remove (ComicBrowser.Instance.CurEpisodeEndInfo.SID);
			PrefData.SetStringArray (SaveStringArrayOptions.User_FavoriteSIDs, PrefData.FavoriteSIDs);
			CheckFavoriteOrLike ();
			ClientMessageManager.Instance.SetTitleAndMessage (
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FavoriteCancle"));
			Debug.Log ("UnFavorited SID : " + ComicBrowser.Instance.CurEpisodeEndInfo.SID);
		}
	}
	
	/// <summary>
	/// Follows the author by AID with the same online and offline pattern as favoriting. The change
	/// is saved to the User_FollowAIDs list.
	/// </summary>
	IEnumerator RunFollowThisAuthor()
	{
		if (!ComicServer.instance.OfflineMode) {
			LitJson.JsonData Result = new LitJson.JsonData ();
			Btn_Follow.interactable = false;
			yield return StartCoroutine (ComicServer.instance.SetFlag_AID_Follow (ComicBrowser.Instance.CurEpisodeEndInfo.AID, (value) => Result = value));
			if (Result ["Status"].ToString () == "Success") {
				Btn_Follow.interactable = true;
				PrefData.FollowAIDs.Add (ComicBrowser.Instance.CurEpisodeEndInfo.AID);
				PrefData.SetStringArray (SaveStringArrayOptions.User_FollowAIDs, PrefData.FollowAIDs);
				CheckFavoriteOrLike ();
				ClientMessageManager.Instance.SetTitleAndMessage (
				LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
				LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FollowDone"));
				Debug.Log ("UnFavorited SID : " + ComicBrowser.Instance.CurEpisodeEndInfo.SID);
			}
		} else {
			Btn_Follow.interactable = true;
			PrefData.FollowAIDs.Add (ComicBrowser.Instance.CurEpisodeEndInfo.AID);
			PrefData.SetStringArray (SaveStringArrayOptions.User_FollowAIDs, PrefData.FollowAIDs);
			CheckFavoriteOrLike ();
			ClientMessageManager.Instance.SetTitleAndMessage (
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FollowDone"));
			Debug.Log ("UnFavorited SID : " + ComicBrowser.Instance.CurEpisodeEndInfo.SID);
		}
	}
	
	/// <summary>
	/// Removes the AID from the follow list after a successful server call, or at once offline. It
	/// then saves the list and refreshes the buttons.
	/// </summary>
	IEnumerator RunUnFollowThisAuthor()
	{
		if (!ComicServer.instance.OfflineMode) {
			LitJson.JsonData Result = new LitJson.JsonData ();
			Btn_Follow.interactable = false;
			yield return StartCoroutine (ComicServer.instance.SetFlag_AID_FollowCancle (ComicBrowser.Instance.CurEpisodeEndInfo.AID, (value) => Result = value));
			if (Result ["Status"].ToString () == "Success") {
				Btn_Follow.interactable = true;
				PrefData.FollowAIDs.Remove (ComicBrowser.Instance.CurEpisodeEndInfo.AID);
				PrefData.SetStringArray (SaveStringArrayOptions.User_FollowAIDs, PrefData.FollowAIDs);
				CheckFavoriteOrLike ();
				ClientMessageManager.Instance.SetTitleAndMessage (
				LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
				LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FollowCancle"));
				Debug.Log ("UnFollow AID : " + ComicBrowser.Instance.CurEpisodeEndInfo.SID);
			}
		} else {
			Btn_Follow.interactable = true;
			PrefData.FollowAIDs.Remove (ComicBrowser.Instance.CurEpisodeEndInfo.AID);
			PrefData.SetStringArray (SaveStringArrayOptions.User_FollowAIDs, PrefData.FollowAIDs);
			CheckFavoriteOrLike ();
			ClientMessageManager.Instance.SetTitleAndMessage (
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"),
			LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FollowCancle"));
			Debug.Log ("UnFollow SID : " + ComicBrowser.Instance.CurEpisodeEndInfo.SID);
		}
	}
	
	public void GotoAuthorPage()
	{
		StartCoroutine (RunGotoAuthorPage ());
	}
	
	/// <summary>
	/// Online, the "Information" field is a JSON string mapped to AuthorInfoData and given the AID,
	/// FileURL and an Available flag. Offline, the same fields come from
	/// OfflineModeManager.GetAuthor. The author panel is shown before the data is assigned to it.
	/// </summary>
	IEnumerator RunGotoAuthorPage()
	{
		if (!ComicServer.instance.OfflineMode) {
			LitJson.JsonData Result = new LitJson.JsonData ();
			Btn_Favorite.interactable = false;
			yield return StartCoroutine (ComicServer.instance.GetSpecificAuthorInfo (ComicBrowser.Instance.CurEpisodeEndInfo.AID, (value) => Result = value));
			if (Result ["Status"].ToString () == "Success") {
				AuthorInfoData nAuthorInfo = new AuthorInfoData ();
				nAuthorInfo = LitJson.JsonMapper.ToObject<AuthorInfoData> (Result ["Information"].ToString ());
				nAuthorInfo.InitDescriptionData ();
				nAuthorInfo.AID = ComicBrowser.Instance.CurEpisodeEndInfo.AID;
				nAuthorInfo.FileURL = Result ["FileURL"].ToString ();
				nAuthorInfo.Available = true;
				PanelManager.Instance.ShowPanel (PanelManager.Instance.AuthorInfoPanel.gameObject, true);
				PanelManager.Instance.AuthorInfoPanel.AssignAuthorInfoData (nAuthorInfo);
			}
		} else {
			Btn_Favorite.interactable = false;
			Offline_AID Data = OfflineModeManager.Instance.GetAuthor (ComicBrowser.Instance.CurEpisodeEndInfo.AID);
			AuthorInfoData nAuthorInfo = new AuthorInfoData ();
			nAuthorInfo = Data.Data;
			nAuthorInfo.AID = ComicBrowser.Instance.CurEpisodeEndInfo.AID;
			nAuthorInfo.FileURL = Data.Data.FileURL;
			nAuthorInfo.Available = true;
			PanelManager.Instance.ShowPanel (PanelManager.Instance.AuthorInfoPanel.gameObject, true);
			PanelManager.Instance.AuthorInfoPanel.AssignAuthorInfoData (nAuthorInfo);
		}
	}
}
