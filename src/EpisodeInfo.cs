/*
 * Drives one episode entry in the comic UI. It fetches the episode's metadata from the comic
 * server or, in offline mode, from OfflineModeManager, then fills its own labels and the shared
 * EpisodeEndInfo. It then loads the cover, the view/like/forward counts and the series info, in
 * that order. Downloaded cover bytes wait in CoverBytes, and CheckCulling turns them into a sprite
 * only while the image is not culled. Series data lands in mSeriesInfo and PreloadEpisodeList,
 * which GoToStory reuses once CanGotoStory is true; ReadEpisode hands AID, SID and EID to
 * ComicBrowser to open the episode.
 */
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.EventSystems;

using System.IO;
using LitJson;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.Networking;
using System;

using DG.Tweening;
public class EpisodeInfo : UIBehaviour {

	public int LayoutID;

	/// <summary>
	/// AID, SID and EID together address the episode. RunGetEpisodeInfo needs only EID set
	/// beforehand and fills AID and SID from the reply, while ReadEpisode returns early unless all
	/// three are non-empty.
	/// </summary>
	public string AID;

	public string SID;

	public string EID;



	/// <summary>
	/// AuthorName and SIDTitle are never assigned in this class but are copied into EpisodeEndInfo,
	/// so a caller has to set them before RunGetEpisodeInfo for the end info to carry them.
	/// </summary>
	public string AuthorName;

	public string SIDTitle;

	public string ReleaseDate;

	public string Price;

	public string Hide;

	public string AuthorNote;

	public string Description;

	/// <summary>
	/// In offline mode the cover is read from EpisodeCover.jpg inside this location.
	/// </summary>
	public string FileURL;

	/// <summary>
	/// Parsed with int.Parse and shown as "EP." plus the number, e.g. 3 becomes "EP.3".
	/// </summary>
	public int Volume;

	public Image Cover;

	public RectTransform RectTran;

	public Text text_Volume;

	public Text text_Description;

	public Text Text_View;

	public Text Text_Like;

	public Text Text_Forward;

	public LoadingObj LoadingObj;

	/// <summary>
	/// Collects the episode's title, note, volume, IDs and cover URL; ReadEpisode hands this object
	/// to ComicBrowser as the current end info.
	/// </summary>
	public EpisodeEndInfo EpisodeEndInfo;



	/// <summary>
	/// Online, RunGetSeriesInfo_Self replaces this with a freshly deserialized object; offline,
	/// GetSeriesInfo_Self writes into the existing one, so it must already exist there.
	/// </summary>
	public JsonSeriesInfo mSeriesInfo;

	/// <summary>
	/// Becomes true only after the series episode list has loaded online, or in the offline series
	/// paths; GoToStory falls back to GetSeriesInfo while it is false.
	/// </summary>
	public bool CanGotoStory;

	/// <summary>
	/// Episode list of the series fetched by RunGetSeriesInfo_Self, shown by GoToStory without a
	/// second request.
	/// </summary>
	JsonData PreloadEpisodeList = new JsonData();



	[HideInInspector]
	public byte [] CoverBytes = new byte [0];

	/// <summary>
	/// When true, a culled cover reverts to the loading image and its bytes are kept; when false,
	/// the bytes are dropped after the first decode so the sprite stays.
	/// </summary>
	public bool isHidableCover = true;

	private bool isCulled = true;

	void Start () {
		
	}

	/// <summary>
	/// The listener added here is removed in OnDisable, so enabling the object again does not stack
	/// duplicate callbacks.
	/// </summary>
	void OnEnable () {

		this.Cover.onCullStateChanged.AddListener (OnCullStateChanged);


		if (!string.IsNullOrEmpty (EID) && this.Cover.sprite == null) {

			GetEpisodeCover ();
		} else {
			
		}

	}


	/// <summary>
	/// Clears labels and IDs only; the cover sprite and CoverBytes are left for ResetCover.
	/// ReadEpisode then does nothing until the IDs are set again.
	/// </summary>
	public void ClearInfo()
	{
		text_Volume.text = string.Empty;
		text_Description.text = string.Empty;
		Text_View.text = string.Empty;
		Text_Like.text = string.Empty;
		Text_Forward.text = string.Empty;


		AID = string.Empty;
		SID = String.Empty;
		EID = string.Empty; 


	}

	public void ReadEpisode()
	{
		if (string.IsNullOrEmpty (AID)) {
			return;
		}
		if (string.IsNullOrEmpty (SID)) {
			return;
		}
		if (string.IsNullOrEmpty (EID)) {
			return;
		}

		// Closes the end options panel if it is showing before a new story starts loading.
		if (PanelManager.Instance.EndOptionsPanel.gameObject.activeInHierarchy)
		{    
			PanelManager.Instance.EndOptionsPanel.gameObject.SetActive(false);
		}

		// The three IDs are set before StartLoadStory is called; the end info and its cover are
		// attached afterwards.
		ComicBrowser.Instance.UserPID = this.AID;
		ComicBrowser.Instance.StoryPID = this.SID;
		ComicBrowser.Instance.EpisodePID = this.EID;
		ComicBrowser.Instance.StartLoadStory ();

		ComicBrowser.Instance.CurEpisodeEndInfo = EpisodeEndInfo;

		// Cover.sprite may be null when the cover failed to load, so no texture is passed then.
		ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg = this.Cover.sprite != null ? this.Cover.sprite.texture : null;
		// The author portrait comes from the author data currently held by StoryInfoPanel, not
		// from this entry.
		ComicBrowser.Instance.CurEpisodeEndInfo.AuthorCoverSprite = PanelManager.Instance.StoryInfoPanel.CurAuthorInfoData.Portrait;
	}

	public void SetFlag_Open()
	{
		StartCoroutine (RunSetFlag_Open ());
	}

	/// <summary>
	/// The server callback stores its reply in Result, and only a "Success" status is logged; no
	/// other state changes.
	/// </summary>
	IEnumerator RunSetFlag_Open()
	{
		JsonData Result = new JsonData ();

		yield return StartCoroutine (ComicServer.instance.SetFlag_Open (EID, 
			(value) => {
				Result = value;
			}));

		if (Result ["Status"].ToString () == "Success") {
			Debug.Log ("Set EID " + EID + " Open");
		}
	}

	public void GetEpisodeCover()
	{

	}

	/// <summary>
	/// With the bytes cleared, CheckCulling can no longer rebuild or swap the sprite; the current
	/// sprite itself is left in place.
	/// </summary>
	public void ResetCover()
	{

		CoverBytes = new byte[0];
		isCulled = true;

	}

	/// <summary>
	/// Unity raises this when a mask culls or unculls the cover image.
	/// </summary>
	void OnCullStateChanged(bool state)
	{
		isCulled = state;

		CheckCulling ();

	}

	/// <summary>
	/// Runs two independent checks. A visible cover with bytes but showing the loading image or
	/// nothing is decoded into a texture: LoadImage replaces the 2x2 placeholder size, then the
	/// texture is scaled to 256x256, compressed and wrapped in a centre-pivot sprite. A culled,
	/// hidable cover with bytes is swapped back to the loading image.
	/// </summary>
	public void CheckCulling()
	{

		if (this.Cover.canvasRenderer.cull == false && CoverBytes.Length > 1) {
			if (Cover.sprite == ComicServer.instance.LoadingImg || Cover.sprite == null) {
				Texture2D CoverTex = new Texture2D(2,2, TextureFormat.DXT5,false);
				CoverTex.LoadImage(CoverBytes,false);
				TextureScaler.scale (CoverTex, 256, 256, FilterMode.Bilinear);
				CoverTex.Compress (true);


				Cover.sprite = Sprite.Create(CoverTex, new Rect(0f, 0f, CoverTex.width, CoverTex.height), Vector2.one * 0.5f);

				Cover.color = Color.white;

				// The end info gets no texture here; ReadEpisode supplies Cover.sprite.texture
				// when the episode is opened.
				this.EpisodeEndInfo.CoverImg = null;
				if (!isHidableCover) {

					// Dropping the bytes means neither branch runs again for this cover, since
					// both require CoverBytes.Length > 1.
					CoverBytes = new byte[0];



				}
			}

		}
		if (this.Cover.canvasRenderer.cull && this.isHidableCover && CoverBytes.Length > 1) {
		
			if (Cover.sprite != ComicServer.instance.LoadingImg || Cover.sprite == null) {

				Cover.sprite = ComicServer.instance.LoadingImg;

				// The counter is static, so swaps from every EpisodeInfo count together; each
				// twentieth swap anywhere triggers one UnloadUnusedAssets and resets it to zero.
				cleanResourceCount++;
				if (cleanResourceCount >= 20) {
					Resources.UnloadUnusedAssets ();
					cleanResourceCount = 0;
				}


			}
		}
	}
	static int cleanResourceCount = 0;
	void OnDisable()
	{
		this.Cover.onCullStateChanged.RemoveListener (OnCullStateChanged);
	}

	/// <summary>
	/// Online, the cover path AID/SID/EID/EpisodeCover.jpg is wrapped in a {"Location": ...}
	/// object, passed through EncryptP_DefaultKey with P, and posted as form fields "e" and "p" to
	/// CurDownloadGateWay. Offline, the file under FileURL is decoded straight into the sprite, and
	/// CoverBytes stays empty, so culling swaps do not apply to it.
	/// </summary>
	public IEnumerator RunGetEpisodeCover()
	{

		Resources.UnloadUnusedAssets();

		if (!ComicServer.instance.OfflineMode) {
			string Location = AID + "/" + SID + "/" + EID + "/EpisodeCover.jpg";
			JsonData data = new JsonData ();
			data ["Location"] = Location;
			WWWForm form = new WWWForm();
			int P = ComicServer.instance.CC.GetNextP();
			string En = ComicServer.instance.CC.EncryptP_DefaultKey( data.ToJson(),P );
			form.AddField ("e", En);
			form.AddField ("p", P);
			LoadingObj.StartLoading();
			// Cleared before the request, so a failed download leaves no stale bytes from an
			// earlier cover.
			CoverBytes = new byte[0];
			UnityWebRequest request = UnityWebRequest.Post(ComicServer.instance.CurDownloadGateWay,form);
			yield return request.Send();


			if (!request.isError) {
				CoverBytes = request.downloadHandler.data;

				EpisodeEndInfo.CoverURL = ComicServer.instance.CurDownloadGateWay;

				// The bytes are only stored here; CheckCulling decides whether to decode them now
				// or once the image becomes visible.
				CheckCulling ();
				LoadingObj.EndLoading ();

			} else {

				Debug.LogWarning ("Load jpg:" + request.error);
				Cover.sprite = null;
				// The fallback is started, not awaited, so this coroutine finishes before the
				// fallback does.
				StartCoroutine (RunGetEpisodeCover_Obselete ());
			}
			request.Dispose ();
		} else {
			string Path = "CoverPath";

			Path = System.IO.Path.Combine (FileURL, "EpisodeCover.jpg");


			WWW www = new WWW(Path);
			 
			LoadingObj.StartLoading ();

			yield return www;
			if (!string.IsNullOrEmpty (www.error)) {

				Debug.Log (www.error);
				Cover.sprite = null;
				StartCoroutine (RunGetEpisodeCover_Obselete ());
			} else {
				EpisodeEndInfo.CoverURL = www.url;

				Texture2D T = new Texture2D (2, 2, TextureFormat.DXT5, false);
				www.LoadImageIntoTexture (T);
				TextureScaler.scale (T, 256, 256, FilterMode.Bilinear);
				T.Compress (true);

				Cover.sprite = Sprite.Create (T, new Rect (0f, 0f, T.width, T.height), Vector2.one * 0.5f, 20f);
				// DOTween fades the tint to white over half a second.
				Cover.DOColor (Color.white, 0.5f);


				EpisodeEndInfo.CoverImg = null;
				LoadingObj.EndLoading ();
			}
		}

	}

	/// <summary>
	/// Fetches CurFileURL + "/Bookcase/" + AID/SID/EID + "/EpisodeCover.jpg"; with AID "7", SID
	/// "12" and EID "30" the path ends in "/Bookcase/7/12/30/EpisodeCover.jpg". Unlike the other
	/// paths it passes the texture to EpisodeEndInfo.CoverImg, and on failure it calls
	/// Loading_Failed.
	/// </summary>
	IEnumerator RunGetEpisodeCover_Obselete()
	{
		
		WWW www = new WWW (ComicServer.instance.CurFileURL + "/Bookcase/" + AID + "/" + SID + "/" + EID + "/EpisodeCover.jpg");
		yield return www;
		Debug.Log (www.url);

		if (!string.IsNullOrEmpty (www.error))
		 {
			Debug.Log ("Load jpg:" + www.error);
			Cover.sprite = null;
			LoadingObj.Loading_Failed();
		} else {
			Texture2D T = new Texture2D (2, 2, TextureFormat.DXT5, false);
			www.LoadImageIntoTexture (T);
			TextureScaler.scale (T, 256, 256, FilterMode.Bilinear);
			T.Compress (true);

			EpisodeEndInfo.CoverURL = www.url;
			EpisodeEndInfo.CoverImg = T;
			Cover.sprite = Sprite.Create (T, new Rect (0f, 0f, T.width, T.height), Vector2.one * 0.5f);
			Cover.DOColor (Color.white, 0.5f);
			LoadingObj.EndLoading();
		}
		www.Dispose ();
       
	}

	public void GetEpisodeInfo_Self()
	{
		StartCoroutine (RunGetEpisodeInfo ());
	}



	/// <summary>
	/// Online, it proceeds only on a "Success" status with a non-empty List and reads the first
	/// entry. Offline, the same fields come from the offline record and are URL-unescaped once
	/// without the JSON round trip.
	/// </summary>
	public IEnumerator RunGetEpisodeInfo()
	{
		if (!ComicServer.instance.OfflineMode) {
			JsonData Result = new JsonData ();

			yield return StartCoroutine (ComicServer.instance.GetEpisodeInfo_Single (EID, (value) => {
				Result = value;
			}));

			if (Result ["Status"].ToString () == "Success" && Result ["List"].Count > 0) {


				AID = Result ["List"] [0] ["AID"].ToString ();
				SID = Result ["List"] [0] ["SID"].ToString ();
				ReleaseDate = Result ["List"] [0] ["ReleaseDate"].ToString ();
				Price = Result ["List"] [0] ["Price"].ToString ();
				Hide = Result ["List"] [0] ["Hide"].ToString ();

				// The value is URL-unescaped first and then written as a quoted JSON string, so an
				// unescaped quote or backslash stays escaped in the one-key object that LitJSON
				// reads back.
				AuthorNote = Result ["List"] [0] ["AuthorNote"].ToString ();
				AuthorNote = new JsonData (WWW.UnEscapeURL (AuthorNote)).ToJson ();
				string AuthorNoteDataString = "{\n	            	\"Description\"  : " + AuthorNote + "\n	          	}";
				JsonData JAuthorNote = JsonMapper.ToObject (AuthorNoteDataString);
				AuthorNote = JAuthorNote ["Description"].ToString ();

				Description = Result ["List"] [0] ["Description"].ToString ();
				Description = new JsonData (WWW.UnEscapeURL (Description)).ToJson ();
				string DescriptionDataString = "{\n	            	\"Description\"  : " + Description + "\n	          	}";
				JsonData JDescription = JsonMapper.ToObject (DescriptionDataString);
				Description = JDescription ["Description"].ToString ();
				// A Description holding a JSON object carries the title plus donate and link
				// settings. For example, {"Description":"Ep
				// title","Donate":"true","ExternalLink_Enable":"false"} shows "Ep title", sets
				// ShowDonate to true and leaves the link fields untouched. bool.Parse throws on
				// values other than true or false.
				if (ComicServer.instance.IsJsonObject (Description)) {
					JsonData EpisodeDescription = JsonMapper.ToObject (Description);

					Description = EpisodeDescription ["Description"].ToString ();


					EpisodeEndInfo.ShowDonate = bool.Parse (EpisodeDescription ["Donate"].ToString ());
					if (bool.Parse (EpisodeDescription ["ExternalLink_Enable"].ToString ())) {

						EpisodeEndInfo.ExternalLinkDescription = EpisodeDescription ["ExternalLinkDescription"].ToString ();
						EpisodeEndInfo.ExternalLinkURL = EpisodeDescription ["ExternalLinkURL"].ToString ();
						EpisodeEndInfo.EventID = EpisodeDescription ["EventID"].ToString ();
					}
				}


				Volume = int.Parse (Result ["List"] [0] ["Volume"].ToString ());
				FileURL = Result ["List"] [0] ["FileURL"].ToString ();

				text_Volume.text = "EP." + Volume.ToString ();


				text_Description.text = Description;

				EpisodeEndInfo.AuthorNote = AuthorNote;
				EpisodeEndInfo.EpisodeTitle = ComicServer.JsonUnEscapeStringValue (Description);

				EpisodeEndInfo.Volume = Volume;
				EpisodeEndInfo.SIDTitle = SIDTitle;

				EpisodeEndInfo.AuthorName = AuthorName;
				EpisodeEndInfo.AuthorNote = AuthorNote;
				EpisodeEndInfo.EID = EID;

				EpisodeEndInfo.Volume = Volume;
				EpisodeEndInfo.SIDTitle = SIDTitle;
				EpisodeEndInfo.EpisodeTitle = ComicServer.JsonUnEscapeStringValue (Description);

				// An empty gateway selects the Bookcase fallback URL. The cover, statistics and
				// series steps then run in order, each waiting for the previous one, except
				// GetSeriesInfo_Self, which starts its own coroutine without waiting.
				if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {

					yield return StartCoroutine (RunGetEpisodeCover_Obselete ());
				} else {

					yield return StartCoroutine (RunGetEpisodeCover ());
				}

				yield return StartCoroutine (RunGetStatistics_EID ());

				GetSeriesInfo_Self ();
			}

		} else {
			Json_EpisodeInfo Data = SingletonMonoBehaviour<OfflineModeManager>.Instance.GetEpisodeInfo (this.EID).Data;


			AID = Data.s_AID;
			SID = Data.s_SID;
			ReleaseDate = Data.ReleaseDate;
			Price = Data.Price.ToString();
			Hide = Data.Hide.ToString();

			AuthorNote = Data.AuthorNote;
				AuthorNote = WWW.UnEscapeURL (AuthorNote);


			Description = Data.Description;
				Description = WWW.UnEscapeURL (Description);

				Volume = Data.Volume;
				FileURL = Data.FileURL;

			text_Volume.text = "EP." + Volume.ToString ();


				text_Description.text = Description;

				EpisodeEndInfo.AuthorNote = AuthorNote;
				EpisodeEndInfo.EpisodeTitle = ComicServer.JsonUnEscapeStringValue (Description);

				EpisodeEndInfo.Volume = Volume;
				EpisodeEndInfo.SIDTitle = SIDTitle;

				EpisodeEndInfo.AuthorName = AuthorName;
				EpisodeEndInfo.AuthorNote = AuthorNote;
				EpisodeEndInfo.EID = EID;

				EpisodeEndInfo.Volume = Volume;
				EpisodeEndInfo.SIDTitle = SIDTitle;
				EpisodeEndInfo.EpisodeTitle = ComicServer.JsonUnEscapeStringValue (Description);

				if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {

					yield return StartCoroutine (RunGetEpisodeCover_Obselete ());
				} else {

					yield return StartCoroutine (RunGetEpisodeCover ());
				}

				yield return StartCoroutine (RunGetStatistics_EID ());
			yield return StartCoroutine (RunGetStatistics_EID ());
			GetSeriesInfo_Self ();



		}

	}

	/// <summary>
	/// The offline branch fills the existing mSeriesInfo, and int.Parse throws if SID, s_AID or
	/// Hide is not numeric. The description is unescaped twice to undo double URL encoding: for
	/// example, "%2520" becomes "%20" and then a space.
	/// </summary>
	public void GetSeriesInfo_Self()
	{
		if (!ComicServer.instance.OfflineMode) {
			this.StartCoroutine (RunGetSeriesInfo_Self ());
		} else {
			Json_StoryInfo Data = SingletonMonoBehaviour<OfflineModeManager>.Instance.GetSeriesInfo (SID).Data;

				mSeriesInfo.ID = int.Parse (Data.SID);
				mSeriesInfo.AID = int.Parse (Data.s_AID);
				mSeriesInfo.Language = Data.Language;
				mSeriesInfo.Tags = mSeriesInfo.Tags;
				mSeriesInfo.Price = Data.Price;
				mSeriesInfo.Hide = int.Parse (Data.Hide);
				mSeriesInfo.FileURL = Data.FileURL ;


				mSeriesInfo.Description = Data.Description ;
				mSeriesInfo.Description = WWW.UnEscapeURL (mSeriesInfo.Description);
				mSeriesInfo.Description = WWW.UnEscapeURL (mSeriesInfo.Description);
				mSeriesInfo.UnURLString ();



				mSeriesInfo.Title = Data.Title;

				this.EpisodeEndInfo.MaxVolume = Data.Volumes;
				this.EpisodeEndInfo.SID = Data.SID;
				this.EpisodeEndInfo.SIDTitle = Data.Title;
				this.EpisodeEndInfo.AID = Data.s_AID;
		
		}
	}
	/// <summary>
	/// mSeriesInfo is deserialized from the first list entry, then Description and Title are
	/// overwritten from the raw fields. The series episode list is requested whether or not the
	/// first call succeeded, and Result is reused for it.
	/// </summary>
	IEnumerator RunGetSeriesInfo_Self()
	{
		JsonData Result = new JsonData ();

		yield return StartCoroutine (ComicServer.instance.GetSeriesInfo_Single (SID,(value)=> {
			Result = value;
		}));

		if (Result ["Status"].ToString () == "Success") {

			mSeriesInfo = JsonMapper.ToObject<JsonSeriesInfo>(Result ["List"] [0].ToJson());


			mSeriesInfo.Description = Result ["List"] [0] ["Description"].ToString ();
			mSeriesInfo.Description = WWW.UnEscapeURL (mSeriesInfo.Description);
			mSeriesInfo.Description = WWW.UnEscapeURL (mSeriesInfo.Description);
			mSeriesInfo.UnURLString ();



			mSeriesInfo.Title = Result ["List"] [0] ["Title"].ToString ();

			this.EpisodeEndInfo.MaxVolume = mSeriesInfo.Volumes;
			this.EpisodeEndInfo.SID = mSeriesInfo.ID.ToString();
			this.EpisodeEndInfo.SIDTitle = mSeriesInfo.Title;
			this.EpisodeEndInfo.AID = mSeriesInfo.AID.ToString();
		
		}

		yield return StartCoroutine (ComicServer.instance.GetEpisodeInfo (AID,SID,(value)=>{
			Result = value;
		}));

		if (Result ["Status"].ToString () == "Success") {
			this.PreloadEpisodeList = Result ["List"];

			this.CanGotoStory = true;
		
		}




	}



	/// <summary>
	/// Online, a "Success" reply with data shows the first row's Opens, Like and Forward, and an
	/// empty list clears the labels; any other status leaves them unchanged. Offline, every label
	/// shows "N/A". Each label is skipped when unassigned.
	/// </summary>
	IEnumerator RunGetStatistics_EID()
	{
		if (!ComicServer.instance.OfflineMode) {
			JsonData Result = new JsonData ();

			yield return StartCoroutine (ComicServer.instance.GetStatisticsData_Episode_Now (EID,
				(value) => {
					Result = value;
				}));

		

			if (Result ["Status"].ToString () == "Success") {

				if (Result ["Status"].ToString () == "Success") {
					if (Result ["Data"].Count != 0) {

						if (Text_View) {
							Text_View.text = Result ["Data"] [0] ["Opens"].ToString ();
						}
						if (Text_Like) {
							Text_Like.text = Result ["Data"] [0] ["Like"].ToString ();
						}
						if (Text_Forward) {
							Text_Forward.text = Result ["Data"] [0] ["Forward"].ToString ();
						}

					} else {

						if (Text_View) {
							Text_View.text = string.Empty;
						}
						if (Text_Like) {
							Text_Like.text = string.Empty;
						}
						if (Text_Forward) {
							Text_Forward.text = string.Empty;
						}


					}
				} else {
					if (Text_View) {
						Text_View.text = string.Empty;
					}
					if (Text_Like) {
						Text_Like.text = string.Empty;
					}
					if (Text_Forward) {
						Text_Forward.text = string.Empty;
					}

				}
			}
		} else {
			if (Text_View) {
				Text_View.text = "N/A";
			}
			if (Text_Like) {
				Text_Like.text = "N/A";
			}
			if (Text_Forward) {
				Text_Forward.text = "N/A";
			}

		}
	}

	/// <summary>
	/// Offline, StoryInfoPanel is filled at once from OfflineModeManager's data; online, the
	/// episode list is requested first.
	/// </summary>
	public void GetSeriesInfo()
	{
		if (!ComicServer.instance.OfflineMode) {
			this.StartCoroutine (RunGetSeriesInfo ());
		} else {
			PanelManager.Instance.ShowPanel (PanelManager.Instance.StoryInfoPanel.gameObject, true);
			PanelManager.Instance.StoryInfoPanel.AID = mSeriesInfo.AID.ToString ();
			PanelManager.Instance.StoryInfoPanel.SID = mSeriesInfo.ID.ToString ();

			PanelManager.Instance.StoryInfoPanel.Title = mSeriesInfo.Title;

			PanelManager.Instance.StoryInfoPanel.Volumes = this.EpisodeEndInfo.MaxVolume;
			PanelManager.Instance.StoryInfoPanel.ShowEpisodeInfos_Offline (SingletonMonoBehaviour<OfflineModeManager>.Instance.GetSeriesAllEpisode (SID));
			CanGotoStory = true;

			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading (0.5f);

			PanelManager.Instance.StoryInfoPanel.SetStoryInfo (mSeriesInfo);

		}
	}

	/// <summary>
	/// The loading overlay is ended only on success, while SetStoryInfo runs in either case.
	/// </summary>
	IEnumerator RunGetSeriesInfo()
	{
		Resources.UnloadUnusedAssets();

		SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading ();
		JsonData Result = new JsonData ();

		yield return StartCoroutine (ComicServer.instance.GetEpisodeInfo (AID,SID,(value)=>{
			Result = value;
		}));
		Debug.Log(Result.ToJson());
		if (Result ["Status"].ToString () == "Success") {
			PanelManager.Instance.ShowPanel (PanelManager.Instance.StoryInfoPanel.gameObject, true);
			PanelManager.Instance.StoryInfoPanel.AID = mSeriesInfo.AID.ToString ();

			PanelManager.Instance.StoryInfoPanel.Title = mSeriesInfo.Title;

			PanelManager.Instance.StoryInfoPanel.Volumes = this.EpisodeEndInfo.MaxVolume;
			PanelManager.Instance.StoryInfoPanel.ShowEpisodeInfos (Result ["List"]);
			CanGotoStory = true;


			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading (0.5f);




		}

		PanelManager.Instance.StoryInfoPanel.SetStoryInfo (mSeriesInfo);

	}



	/// <summary>
	/// The online branch shows the cached PreloadEpisodeList, so opening the series makes no
	/// network request.
	/// </summary>
	public void GoToStory()
	{
		if (CanGotoStory) {

			if (!ComicServer.instance.OfflineMode) {

				SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading ();
				PanelManager.Instance.StoryInfoPanel.AID = mSeriesInfo.AID.ToString ();
				PanelManager.Instance.StoryInfoPanel.SID = mSeriesInfo.ID.ToString();

				PanelManager.Instance.StoryInfoPanel.Title = mSeriesInfo.Title;

				PanelManager.Instance.StoryInfoPanel.Volumes = this.EpisodeEndInfo.MaxVolume;

				PanelManager.Instance.ShowPanel (PanelManager.Instance.StoryInfoPanel.gameObject, true);
				PanelManager.Instance.StoryInfoPanel.ShowEpisodeInfos (PreloadEpisodeList);

				PanelManager.Instance.StoryInfoPanel.SetStoryInfo (mSeriesInfo);


				SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading (0.5f);
			} else {

				PanelManager.Instance.ShowPanel (PanelManager.Instance.StoryInfoPanel.gameObject, true);
				PanelManager.Instance.StoryInfoPanel.AID = mSeriesInfo.AID.ToString ();

				PanelManager.Instance.StoryInfoPanel.Title = mSeriesInfo.Title;

				PanelManager.Instance.StoryInfoPanel.Volumes = this.EpisodeEndInfo.MaxVolume;
				PanelManager.Instance.StoryInfoPanel.ShowEpisodeInfos_Offline (SingletonMonoBehaviour<OfflineModeManager>.Instance.GetSeriesAllEpisode (SID));
				CanGotoStory = true;


				SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading (0.5f);
				PanelManager.Instance.StoryInfoPanel.SetStoryInfo (mSeriesInfo);
			}
		} else {

			GetSeriesInfo ();
		}


	}


}

/// <summary>
/// Serializable pairing of a name and a RectTransform, so both can be edited together in the
/// Inspector.
/// </summary>
[System.Serializable]
public class CanvasObj
{
	public string Name;

	public RectTransform rectTrans;
}
