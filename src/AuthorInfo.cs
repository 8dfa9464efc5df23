/*
 * Shows one author's card: name, short and full description, portrait, story count, follow state
 * and social-link buttons. Data arrives either ready-made through AssignInfoData or
 * AssignFocusData, or is loaded by AID through GetAuthorInfo. That method reads from ComicServer
 * or OfflineModeManager depending on OfflineMode, then fetches the portrait and story count. AID
 * and InfoData are the shared state every fetch, link and follow method reads, so AID must be set
 * before any of them runs. Follow mirrors PrefData.FollowAIDs through RefreshFollow and is toggled
 * by FollowSwitch. SwitchMask animates the card between a collapsed and an extended description
 * layout with DOTween.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System;
using LitJson;
using X;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class AuthorInfo : MonoBehaviour {

	/// <summary>
	/// Author id passed to every server or offline fetch and looked up in PrefData.FollowAIDs; the
	/// Assign methods copy it from InfoData, while GetAuthorInfo and the other fetchers expect it
	/// already set.
	/// </summary>
	public string AID;
	public RectTransform PanelBelong;

	/// <summary>
	/// Record shared by all methods; the online GetAuthorInfo writes fields into the existing
	/// instance, so it must already exist, while the offline path replaces it with the stored
	/// author data.
	/// </summary>
	public AuthorInfoData InfoData;

	public Image AuthorCover;
	/// <summary>
	/// Optional indicator that most coroutines null-check, but Run_GetAuthorAllSeries calls it
	/// directly, so that path needs it assigned.
	/// </summary>
	public LoadingObj LoadingObj;
	/// <summary>
	/// Set only by RefreshFollow from PrefData.FollowAIDs; RunFollowSwitch reads it to decide
	/// whether to follow or unfollow.
	/// </summary>
	public bool Follow;

	public Text TextStoryCount;
	public Image MaskBlack;
	public Text AuthorName;
	public Text AuthorDescription;

	/// <summary>
	/// Whether this is assigned decides whether the white-mask texts are filled and whether
	/// SwitchMask does anything at all.
	/// </summary>
	public Image MaskWhite;
	public Text AuthorNameW;
	public Text AuthorDescriptionW;

	public Button Link_FB;
	public Button Link_TW;
	public Button Link_Pixiv;
	public Button Link_Dev;
	public Button Link_Plurk;
	public Image Btn_Info;
	public Button Btn_Comment;
	public Button Btn_Follow;
	/// <summary>
	/// Hidden while the description is extended and shown again when it collapses.
	/// </summary>
	public List<Button> BtnsOnTop;

	public Sprite FollowImg;
	public Sprite CancleFollowImg;

	public Image Arrow;
	/// <summary>
	/// True while the black mask is at its short 128 height and AuthorDescription shows
	/// ShortDescription; SwitchMask flips it to false when it extends the mask to 400 and shows the
	/// full Description.
	/// </summary>
	public bool ExtendBlackMask = true;

	public Button BtnSharingCancle;
	public RectTransform SharingPanel;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	// Get method From NowReading Result.
	public void AssignInfoData(AuthorInfoData nInfoData){

		// Keeps a reference to the passed record rather than a copy, so the portrait fetched below
		// is written back into the caller's object as well.
		this.InfoData = nInfoData;

		AID = this.InfoData.AID;
		AuthorName.text = this.InfoData.Name;
		if (AuthorDescription != null)
			AuthorDescription.text = this.InfoData.ShortDescription;
		AuthorCover.sprite = this.InfoData.Portrait;

		// A missing portrait, or one whose sprite rect is exactly 256 wide (the size the download
		// path scales small covers to), is dropped and downloaded again; a 512-wide portrait, for
		// example, is kept as is.
		if (this.InfoData.Portrait == null || this.InfoData.Portrait.rect.width == 256)
		{
			this.InfoData.Portrait = null;
			GetThisAuthorPortrait();
		}

		if (MaskWhite)
		{
			AuthorNameW.text = this.InfoData.Name;
			AuthorDescriptionW.text = this.InfoData.Description;
		}
		// Overrides the text set a few lines above so that the description matches the current
		// mask state: short when collapsed, full when extended.
		if (AuthorDescription != null)
		{
			if (ExtendBlackMask)
				AuthorDescription.text = this.InfoData.ShortDescription;
            else
                AuthorDescription.text = this.InfoData.Description;
        }
		// Runs after AID is assigned so the follow button reflects this author rather than the
		// previous one.
		RefreshFollow();
	}

	// Get Method From Series.
	public void AssignFocusData(AuthorInfoData nInfoData)
	{

		// Same assignment as AssignInfoData, but it never refetches the portrait; a null portrait
		// is fetched later by OnEnable only if AID is set and the cover is empty.
		this.InfoData = nInfoData;

		AID = this.InfoData.AID;
		AuthorName.text = this.InfoData.Name;
		if (AuthorDescription != null)
			AuthorDescription.text = this.InfoData.ShortDescription;
		AuthorCover.sprite = this.InfoData.Portrait;

		if (MaskWhite)
		{
			AuthorNameW.text = this.InfoData.Name;
			AuthorDescriptionW.text = this.InfoData.Description;
		}
		if (AuthorDescription != null)
		{
			if (ExtendBlackMask)
				AuthorDescription.text = this.InfoData.ShortDescription;
			else
				AuthorDescription.text = this.InfoData.Description;
		}
        RefreshFollow();
	}

	public string GetAuthorCoverURL(){

		// Plain concatenation, so FileURL is expected without a trailing slash.
		return InfoData.FileURL + "/Cover.jpg";
	}

	void OnEnable()
	{
        // Re-syncs the follow button on each enable, since the follow list may have changed while
        // this card was inactive.
        RefreshFollow();
		if (!string.IsNullOrEmpty(AID) && AuthorCover.sprite == null)
		{
			GetThisAuthorPortrait();
		}
	}


	// Get From Feature.
		public void GetThisAuthorPortrait()
		{
			// The AID is captured when the coroutine starts, so a later change to the field does
			// not redirect a download already running.
			StartCoroutine(Run_GetThisAuthorPortrait(AID));
		}
		IEnumerator Run_GetThisAuthorPortrait(string AID)
		{

			// The online path always downloads, even when InfoData already holds a portrait; the
			// offline path below reuses a cached one.
			if (!ComicServer.instance.OfflineMode)
			{
				Debug.Log("Run_GetThisAuthorPortrait1");
				// Placeholder only; the callback replaces it with the downloaded texture.
				Texture2D Result = new Texture2D(16, 16);
				if (LoadingObj)
				{
					LoadingObj.StartLoading();
				}
				yield return StartCoroutine(ComicServer.instance.GetAuthorPortrait(AID, (value) => Result = value));
				if (LoadingObj)
				{
					LoadingObj.EndLoading();
				}

				// Covers drawn at 200 units wide or less are scaled to 256×256 and compressed to
				// save memory; a 180-wide cover, for example, gets a 256-pixel texture, while a
				// 300-wide cover keeps full resolution.
				if (AuthorCover.rectTransform.rect.width <= 200)
				{
					// Compress Stuff.
					TextureScaler.scale(Result, 256, 256, FilterMode.Bilinear);
					Result.Compress(true);
				}
				// Sprite spans the whole texture with a centred pivot.
				this.InfoData.Portrait = Sprite.Create(Result, new Rect(0, 0, Result.width, Result.height), Vector2.one * 0.5f);
				AuthorCover.sprite = this.InfoData.Portrait;
			}
			else
			{
				if (InfoData.Portrait == null)
				{
					Texture2D Result = new Texture2D(8, 8);
					if (LoadingObj)
					{
						LoadingObj.StartLoading();
					}
					yield return StartCoroutine(OfflineModeManager.Instance.GetAuthorPortrait(AID, (value) => Result = value));
					if (LoadingObj)
					{
						LoadingObj.EndLoading();
					}
					// Compress Stuff.
					TextureScaler.scale(Result, 256, 256, FilterMode.Bilinear);
					Result.Compress(true);
					InfoData.Portrait = Sprite.Create(Result, new Rect(0, 0, Result.width, Result.height), Vector2.one * 0.5f);
					InfoData.Portrait = Sprite.Create(Result, new Rect(0, 0, Result.width, Result.height), Vector2.one * 0.5f);
					AuthorCover.sprite = InfoData.Portrait;
				}
				else
				{
					AuthorCover.sprite = InfoData.Portrait;
				}
			}
		}
		public void GetThisAuthorAllSeries()
		{
			StartCoroutine(Run_GetAuthorAllSeries(AID));
		}
		/// <summary>
		/// Only the status is read here: the series list is logged, and the loading indicator is
		/// ended only on "Success".
		/// </summary>
		IEnumerator Run_GetAuthorAllSeries(string AID)
		{
			JsonData Result = new JsonData();
			LoadingObj.StartLoading();
			yield return StartCoroutine(ComicServer.instance.GetAuthorOwnSeriesInfo_All(AID, (value) => Result = value));
			Debug.Log(Result.ToJson());
			if (Result["Status"].ToString() == "Success")
			{
				LoadingObj.EndLoading();
			}
		}

		public void GetAuthorInfo()
		{
			if (!ComicServer.instance.OfflineMode)
			{
				StartCoroutine(Run_GetAuthorInfo(AID));
			}
			else
			{
				// Offline, the stored author's Data replaces InfoData outright, and the
				// description language is resolved below in the same way as online.
				Offline_AID OAI = OfflineModeManager.Instance.GetAuthor(AID);
				Debug.Log("GetAuthorInfo_Offline" + OAI.Data.AID);

				this.InfoData = OAI.Data;
                this.InfoData.AID = this.InfoData.AID;

				// Language choice runs in three passes: the current UI language, then "en-us",
				// then the fragment marked isMain. The loops do not break, so within a pass the
				// last match wins. For example, with fragments [ja, en-us] and a French UI, the
				// second pass picks en-us; with [zh marked main, ja] and a French UI, zh is used.
				if (InfoData.DescriptionFragments.Count > 0)
				{
					Debug.Log("Check Fragments");
					Debug.Log("Fragments Count : " + InfoData.DescriptionFragments.Count);
					for (int i = 0; i < InfoData.DescriptionFragments.Count; i++)
					{
						Debug.Log(InfoData.DescriptionFragments[i].Language);
					}

					bool haveCurLanguage = false;
					for (int i = 0; i < InfoData.DescriptionFragments.Count; i++)
					{
						if (InfoData.DescriptionFragments[i].Language == EditorCore.LanguageStringForServer(EditorCore.Language))
						{

							InfoData.Description = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].Description);
							InfoData.ShortDescription = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].ShortDescription);

							haveCurLanguage = true;
						}
					}
					if (!haveCurLanguage)
					{
						for (int i = 0; i < InfoData.DescriptionFragments.Count; i++)
						{
							if (InfoData.DescriptionFragments[i].Language == "en-us")
							{
								InfoData.Description = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].Description);
								InfoData.ShortDescription = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].ShortDescription);

								haveCurLanguage = true;
							}
						}
					}

					if (!haveCurLanguage)
					{
						for (int i = 0; i < InfoData.DescriptionFragments.Count; i++)
						{
							if (InfoData.DescriptionFragments[i].isMain)
							{
								InfoData.Description = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].Description);
								InfoData.ShortDescription = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].ShortDescription);
							}
						}
					}
				}

				// Marks the record as loaded before the portrait and story count are requested.
				InfoData.Available = true;

				AuthorName.text = InfoData.Name;
				GetThisAuthorPortrait();

				if (TextStoryCount)
				{
					GetAuthorStoryCount();
				}
			}
		}
		/// <summary>
		/// Online loader: copies name, descriptions and link URLs from the server reply into
		/// InfoData, then fetches the portrait and, if there is a count label, the story count.
		/// </summary>
		IEnumerator Run_GetAuthorInfo(string AID)
		{
			JsonData Result = new JsonData();
			yield return StartCoroutine(ComicServer.instance.GetSpecificAuthorInfo(AID, (value) => Result = value));
			Debug.Log(Result.ToJson());
			if (Result["Status"].ToString() == "Success")
			{
				// "Information" holds a JSON string that is parsed twice: once into a typed object
				// for the default descriptions, and once into raw JsonData for the name and URLs.
				AuthorInfoData Info = JsonMapper.ToObject<AuthorInfoData>(Result["Information"].ToString());
				Info.InitDescriptionData();
				Debug.Log(Info.Description);

				// Only the fields assigned below are copied from Info into InfoData.
				InfoData.AID = AID;
				InfoData.FileURL = Result["FileURL"].ToString();

				JsonData InformationResult = JsonMapper.ToObject(Result["Information"].ToString());
				InfoData.Name = ComicServer.JsonUnEscapeStringValue(InformationResult["Name"].ToString());

				// These defaults from InitDescriptionData stay unless a description fragment below
				// matches.
				InfoData.Description = Info.Description;
				InfoData.ShortDescription = Info.ShortDescription;

				if (InfoData.DescriptionFragments.Count > 0)
				{
					Debug.Log("Check Fragments");
					Debug.Log("Fragments Count : " + InfoData.DescriptionFragments.Count);
					for (int i = 0; i < InfoData.DescriptionFragments.Count; i++)
					{
						Debug.Log(InfoData.DescriptionFragments[i].Language);
					}

					bool haveCurLanguage = false;
					for (int i = 0; i < InfoData.DescriptionFragments.Count; i++)
					{
						if (InfoData.DescriptionFragments[i].Language == EditorCore.LanguageStringForServer(EditorCore.Language))
						{

							InfoData.Description = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].Description);
							InfoData.ShortDescription = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].ShortDescription);

							haveCurLanguage = true;
						}
					}

					if (!haveCurLanguage)
					{
						for (int i = 0; i < InfoData.DescriptionFragments.Count; i++)
						{
							if (InfoData.DescriptionFragments[i].Language == "en-us")
							{
								InfoData.Description = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].Description);
								InfoData.ShortDescription = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].ShortDescription);

								haveCurLanguage = true;
							}
						}
					}

					if (!haveCurLanguage)
					{
						for (int i = 0; i < InfoData.DescriptionFragments.Count; i++)
						{
							if (InfoData.DescriptionFragments[i].isMain)
							{
								InfoData.Description = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].Description);
								InfoData.ShortDescription = ComicServer.JsonUnEscapeStringValue(InfoData.DescriptionFragments[i].ShortDescription);
							}
						}
					}

				}


				// Each key is indexed directly, so the reply must contain all four; PixivURL is
				// not set by this loader.
				InfoData.FacebookURL = InformationResult["FacebookURL"].ToString();
				InfoData.TwitterURL = InformationResult["TwitterURL"].ToString();
				InfoData.PlurkURL = InformationResult["PlurkURL"].ToString();
				InfoData.deviantArtURL = InformationResult["deviantArtURL"].ToString();

				InfoData.Available = true;

				AuthorName.text = InfoData.Name;
				GetThisAuthorPortrait();

				if (TextStoryCount)
				{	
					GetAuthorStoryCount();
				}
			}
		}
		/// <summary>
		/// Label rule: 0 gives an empty label, 1 gives "1 Story", and 3 gives "3 Stories".
		/// </summary>
		public void GetAuthorStoryCount()
		{
			if (!ComicServer.instance.OfflineMode)
			{
				StartCoroutine(Run_GetAuthorStoryCount(AID));
			}
			else
			{
				int Count = OfflineModeManager.Instance.GetAuthorAllSeries(AID).Count;
				if (Count > 1)
				{
					TextStoryCount.text = Count.ToString() + " Stories";
				}
				else if (Count < 1)
				{
					TextStoryCount.text = string.Empty;
				}
				else
				{
					TextStoryCount.text = Count.ToString() + " Story";
				}
			}
		}
		/// <summary>
		/// Online variant: counts the entries of the reply's "List" and applies the same singular
		/// and plural rule as the offline branch.
		/// </summary>
		IEnumerator Run_GetAuthorStoryCount(string AID)
		{
			JsonData Result = new JsonData();
			if (LoadingObj)
			{
				LoadingObj.StartLoading();
			}
			yield return StartCoroutine(ComicServer.instance.GetAuthorOwnSeriesInfo_All(AID, (value) => Result = value));
			if (LoadingObj)
			{
				LoadingObj.EndLoading();
			}
			if (Result["Status"].ToString() == "Success")
			{
				if (Result["List"].Count > 1)
				{
					TextStoryCount.text = Result["List"].Count.ToString() + " Stories";
				}
				else if (Result["List"].Count < 1)
				{
					TextStoryCount.text = string.Empty;
				}
				else
				{
					TextStoryCount.text = Result["List"].Count.ToString() + " Story";
				}
			}
		}
	// Get Op10
		public void GetThisAuthorInfo()
		{
			StartCoroutine(Run_GetThisAuthorInfo(AID));
		}
		/// <summary>
		/// Loads the author's series list first; the info panel opens and receives InfoData only
		/// when the reply status is "Success".
		/// </summary>
		IEnumerator Run_GetThisAuthorInfo(string AID)
		{
			JsonData Result = new JsonData();
			if (LoadingObj)
			{
				LoadingObj.StartLoading();
			}
			yield return StartCoroutine(ComicServer.instance.GetAuthorOwnSeriesInfo_All(AID, (value) => Result = value));
			Debug.Log(Result.ToJson());
			if (Result["Status"].ToString() == "Success")
			{
				if (LoadingObj)
				{
					LoadingObj.EndLoading();
				}
				PanelManager.Instance.ShowPanel(PanelManager.Instance.AuthorInfoPanel.gameObject, true);
				PanelManager.Instance.AuthorInfoPanel.curAuthorInfoData = InfoData;
			}
		}

	// Panel.
		public void GoToAuthorInfo()
		{
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading();
			// With no author ID nothing opens, and the loading indicator started above is ended.
			if(string.IsNullOrEmpty(InfoData.AID))
			{
				SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading();
				return;
			}
			PanelManager.Instance.ShowPanel(PanelManager.Instance.AuthorInfoPanel.gameObject, true);
			PanelManager.Instance.AuthorInfoPanel.AssignAuthorInfoData(InfoData);
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);

		}
		/// <summary>
		/// Does nothing on cards without a white mask. Otherwise it toggles between the extended
		/// layout (tall mask, full description, link buttons) and the collapsed one (short mask,
		/// short description, top buttons).
		/// </summary>
		public void SwitchMask()
		{
			if (!MaskWhite)
				return;

			// Extending: the mask grows to 400 high over 0.5 s, top buttons hide, and the arrow
			// turns to 180° about z over 1 s.
			if (ExtendBlackMask)
			{
				ExtendBlackMask = false;
				AuthorDescription.text = InfoData.Description;

				foreach (Button Btn in BtnsOnTop)
				{
					Btn.gameObject.SetActive(false);
				}

				DOTween.To(() => MaskBlack.rectTransform.sizeDelta, x => MaskBlack.rectTransform.sizeDelta = x, new Vector2(0, 400), .5f).SetEase(Ease.OutCirc);
				// A link with an empty URL fades only to half alpha and keeps its current
				// interactable state; a link with a URL goes fully opaque and becomes clickable.
				if (string.IsNullOrEmpty(InfoData.FacebookURL))
				{
					DOTween.To(() => Link_FB.image.color, x => Link_FB.image.color = x, new Color(1, 1, 1, 0.5f), .5f);
				}
				else
				{
					DOTween.To(() => Link_FB.image.color, x => Link_FB.image.color = x, new Color(1, 1, 1, 1), .5f);
					Link_FB.interactable = true;
				}
				if (string.IsNullOrEmpty(InfoData.TwitterURL))
				{
					DOTween.To(() => Link_TW.image.color, x => Link_TW.image.color = x, new Color(1, 1, 1, 0.5f), .5f);
				}
				else
				{
					DOTween.To(() => Link_TW.image.color, x => Link_TW.image.color = x, new Color(1, 1, 1, 1), .5f);
					Link_TW.interactable = true;
				}
				if (string.IsNullOrEmpty(InfoData.deviantArtURL))
				{
					DOTween.To(() => Link_Dev.image.color, x => Link_Dev.image.color = x, new Color(1, 1, 1, 0.5f), .5f);
				}
				else
				{
					DOTween.To(() => Link_Dev.image.color, x => Link_Dev.image.color = x, new Color(1, 1, 1, 1), .5f);
					Link_Dev.interactable = true;
				}
				if (string.IsNullOrEmpty(InfoData.PixivURL))
				{
					DOTween.To(() => Link_Pixiv.image.color, x => Link_Pixiv.image.color = x, new Color(1, 1, 1, 0.5f), .5f);
				}
				else
				{
					DOTween.To(() => Link_Pixiv.image.color, x => Link_Pixiv.image.color = x, new Color(1, 1, 1, 1), .5f);
					Link_Pixiv.interactable = true;
				}
				if (string.IsNullOrEmpty(InfoData.PlurkURL))
				{
					DOTween.To(() => Link_Plurk.image.color, x => Link_Plurk.image.color = x, new Color(1, 1, 1, 0.5f), .5f);
				}
				else
				{
					DOTween.To(() => Link_Plurk.image.color, x => Link_Plurk.image.color = x, new Color(1, 1, 1, 1), .5f);
					Link_Plurk.interactable = true;
				}

				DOTween.To(() => Arrow.rectTransform.localRotation, x => Arrow.rectTransform.localRotation = x, new Vector3(0, 0, 180), 1f).SetEase(Ease.OutExpo);

			}
			else
			{
				// Collapsing: all link buttons are disabled and faded to alpha 0, the mask shrinks
				// back to 128, and the info, comment and follow buttons return to full alpha.
				foreach (Button Btn in BtnsOnTop)
				{
					Btn.gameObject.SetActive(true);
				}

				Link_FB.interactable = false;
				Link_TW.interactable = false;
				Link_Dev.interactable = false;
				Link_Pixiv.interactable = false;
				Link_Plurk.interactable = false;


                ExtendBlackMask = true;
				AuthorDescription.text = InfoData.ShortDescription;

				DOTween.To(() => Arrow.rectTransform.localRotation, x => Arrow.rectTransform.localRotation = x, new Vector3(0, 0, 0), 1f).SetEase(Ease.OutExpo);
				DOTween.To(() => MaskBlack.rectTransform.sizeDelta, x => MaskBlack.rectTransform.sizeDelta = x, new Vector2(0, 128), .5f).SetEase(Ease.OutCirc);
				DOTween.To(() => Link_FB.image.color, x => Link_FB.image.color = x, new Color(1, 1, 1, 0), .5f);
				DOTween.To(() => Link_TW.image.color, x => Link_TW.image.color = x, new Color(1, 1, 1, 0), .5f);
				DOTween.To(() => Link_Dev.image.color, x => Link_Dev.image.color = x, new Color(1, 1, 1, 0), .5f);
				DOTween.To(() => Link_Pixiv.image.color, x => Link_Pixiv.image.color = x, new Color(1, 1, 1, 0), .5f);
				DOTween.To(() => Link_Plurk.image.color, x => Link_Plurk.image.color = x, new Color(1, 1, 1, 0), .5f);
				DOTween.To(() => Btn_Info.color, x => Btn_Info.color = x, new Color(1, 1, 1, 1), 1);
				DOTween.To(() => Btn_Comment.image.color, x => Btn_Comment.image.color = x, new Color(1, 1, 1, 1), 1);
				Btn_Comment.interactable = true;
				if (Follow)
				{
					DOTween.To(() => Btn_Follow.image.color, x => Btn_Follow.image.color = x, new Color(1, 1, 1, 1), 1);
					Btn_Follow.interactable = true;
				}
				else
				{
					DOTween.To(() => Btn_Follow.image.color, x => Btn_Follow.image.color = x, new Color(1, 1, 1, 1), 1);
					Btn_Follow.interactable = true;
				}
			}
		}

        /// <summary>
        /// On cards without a follow button this returns before touching Follow, so Follow keeps
        /// its previous value there.
        /// </summary>
        public void RefreshFollow()
        {
            if (Btn_Follow == null)
            {
                return;
            }
			// A followed author shows the cancel image; otherwise the follow image is shown.
			if (PrefData.FollowAIDs.Contains(AID))
			{
				Follow = true;
				Btn_Follow.image.sprite = CancleFollowImg;
			}
			else
			{
				Follow = false;
				Btn_Follow.image.sprite = FollowImg;
			}
        }

	// Link
		public void LinkToFB()
		{
			Debug.Log("SSS");
			if (!string.IsNullOrEmpty(InfoData.FacebookURL))
			{
				// Surrounding whitespace is trimmed from the stored URL before it is opened.
				Application.OpenURL(InfoData.FacebookURL.Trim());
			}
		}
		public void LinkToTW()
		{
			if (!string.IsNullOrEmpty(InfoData.TwitterURL))
			{
				Application.OpenURL(InfoData.TwitterURL.Trim());
			}
		}
		public void LinkToDE()
		{
			if (!string.IsNullOrEmpty(InfoData.deviantArtURL))
			{
				Application.OpenURL(InfoData.deviantArtURL.Trim());
			}
		}
		public void LinkToPI()
		{
			if (!string.IsNullOrEmpty(InfoData.PixivURL))
			{
				Application.OpenURL(InfoData.PixivURL.Trim());
			}
		}
		public void LinkToPL()
		{
			if (!string.IsNullOrEmpty(InfoData.PlurkURL))
			{
				Application.OpenURL(InfoData.PlurkURL.Trim());
			}
		}
		
	// Share
		public void HideSharingPanel()
		{
			SharingPanel.gameObject.SetActive(false);
			BtnSharingCancle.gameObject.SetActive(false);
		}
		public void ShareToTwitter()
		{
			// Only opens and configures the sharing sub-panel for Twitter; posting is left to
			// SharingSubPanel.
			SharingPanel.gameObject.SetActive(true);
			SharingPanel.GetComponent<SharingSubPanel>().CurSharingOption = SharingOption.Twitter;
			SharingPanel.GetComponent<SharingSubPanel>().Text_Title.text = "Post to Twitter";
			BtnSharingCancle.gameObject.SetActive(true);
		}
		public void ShareToFB()
		{
			// The shared link is the current forward URL with this author's id as the "aid" query
			// parameter.
			FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?aid=" + AID;

			Dictionary<string, object> args = new Dictionary<string, object>(){
				{ "link",        ComicServer.instance.CurForwardURL + "?aid=" + AID},
				{ "name",        AuthorName},
				{ "picture",     GetAuthorCoverURL()},
				{ "caption",     "aniComic" },
				{ "description", AuthorDescription},
			};
		}

	// FollowSwitch.
	public void FollowSwitch()
	{
        // When the stored password equals the literal checked here and feature mode is on, a
        // message with login buttons is shown instead of changing the follow state.
        if(PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP" && ComicServer.instance.FeatureMode)
        {
            ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FormalAccount")).ShowLoginBtns();
            ClientMessageManager.Instance.ShowMessage();
            return;
        }
		StartCoroutine(RunFollowSwitch());
	}
	/// <summary>
	/// Online, the server flag is set first and the local list is changed only when the reply is
	/// "Success"; offline, only the local list changes. In both cases the list is saved through
	/// PrefData and RefreshFollow updates Follow and the button sprite.
	/// </summary>
	IEnumerator RunFollowSwitch()
	{
		if (!Follow)
		{
			if (!ComicServer.instance.OfflineMode)
			{
				JsonData Result = new JsonData();
				yield return StartCoroutine(ComicServer.instance.SetFlag_AID_Follow(AID, (value) => Result = value));
				if (Result["Status"].ToString() == "Success")
				{
					Debug.Log(Result.ToJson());

					PrefData.FollowAIDs.Add(AID);
					PrefData.SetStringArray(SaveStringArrayOptions.User_FollowAIDs, PrefData.FollowAIDs);
					RefreshFollow();

					ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FollowDone"));

				}
			}
			else
			{
				PrefData.FollowAIDs.Add(AID);
				PrefData.SetStringArray(SaveStringArrayOptions.User_FollowAIDs, PrefData.FollowAIDs);
				RefreshFollow();
				ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FollowDone"));
			}

			
		}
		else
		{
			if (!ComicServer.instance.OfflineMode)
			{
				JsonData Result = new JsonData();
				yield return StartCoroutine(ComicServer.instance.SetFlag_AID_FollowCancle(AID, (value) => Result = value));
				if (Result["Status"].ToString() == "Success")
				{
					Debug.Log(Result.ToJson());

					// Removes the first occurrence of AID before the updated list is saved.
					PrefData.FollowAIDs.Remove(AID);
					PrefData.SetStringArray(SaveStringArrayOptions.User_FollowAIDs, PrefData.FollowAIDs);
					RefreshFollow();
					ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FollowCancle"));


				}
			}
			else
			{
				PrefData.FollowAIDs.Remove(AID);
				PrefData.SetStringArray(SaveStringArrayOptions.User_FollowAIDs, PrefData.FollowAIDs);
				RefreshFollow();
				ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FollowCancle"));

			}
		}
	}
}
