/*
 * Shows keyword search results as two horizontally scrolling grids, authors and then series, built
 * from pooled AuthorInfo and SeriesInfo tiles; SeriesInfo is the series tile itself. A search, or
 * a direct call to GetSIDs or GetAIDs, returns every tile in AIDs and SIDs to its pool and spawns
 * one tile per returned ID. It then calls ResizeAllRect, which sizes both grids and the scroll
 * content from the tile counts. Each new series tile fills itself through GetSeriesInfo_Self:
 * metadata from the server or OfflineModeManager, then cover, then view and favorite counts, then
 * author name. Selecting a tile through GetSeriesInfo opens StoryInfoPanel with that series and
 * its episode list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SearchPanel : PanelBase
{
	public CustomInputField KeywordInput;

	public AuthorInfo AuthorPrefab;

	public SeriesInfo SeriesPrefab;

	/// <summary>
	/// Tiles currently shown in the author grid. Every rebuild returns each entry to
	/// FastPool_AuthorPrefab before clearing, and ResizeAllRect takes its width from this count, so
	/// the list must match what is on screen.
	/// </summary>
	public List<AuthorInfo> AIDs;

	/// <summary>
	/// Tiles currently shown in the series grid. They are kept in step with FastPool_SeriesPrefab
	/// the same way AIDs is kept with the author pool.
	/// </summary>
	public List<SeriesInfo> SIDs;

	public RectTransform RectAID;

	public RectTransform RectSID;

	public RectTransform ContentRectAID;

	public RectTransform ContentRectSID;

	public RectTransform ScrollContentRect;

	public Scrollbar mScrollbar;

	private FastPool FastPool_AuthorPrefab;

	private FastPool FastPool_SeriesPrefab;

	private void Awake()
	{
	}

	private void Start()
	{
		// The pools are created here, so Search, GetSIDs and GetAIDs must not run before Start has
		// run.
		FastPool_AuthorPrefab = FastPoolManager.CreatePoolC<AuthorInfo>(AuthorPrefab, true, 10, 0);
		FastPool_SeriesPrefab = FastPoolManager.CreatePoolC<SeriesInfo>(SeriesPrefab, true, 10, 0);
		ResizeAllRect();
	}

	/// <summary>
	/// Re-activates TopPanel on every frame while this panel is active, so other code cannot keep
	/// it hidden while search is open.
	/// </summary>
	private void Update()
	{
		if (!TopPanel.activeInHierarchy)
		{
			TopPanel.SetActive(true);
		}
	}

	public void ResizeAllRect()
	{
		Resources.UnloadUnusedAssets();
		// Tiles sit in groups of three, and each group adds 197 units of width plus a 16-unit gap
		// between groups. For example, 7 authors give ceil(7/3) = 3 groups and 2 gaps, so the
		// width is 3*197 + 2*16 = 623.
		int rowCount = Mathf.CeilToInt((float)AIDs.Count / 3f);
		int spaceRowCount = rowCount - 1;
		Debug.Log("RowCount : " + rowCount);
		Debug.Log("SpaceRowCount : " + spaceRowCount);
		// With no authors the count is 0 and the gap count is -1, so the width comes out as -16.
		// In the next step that cancels the leading 16, which places the series grid at x = 16 +
		// (-16) + 16 = 16.
		ContentRectAID.sizeDelta = new Vector2(rowCount * 197 + spaceRowCount * 16, 624f);
		float spacing = 16f;
		if (AIDs.Count != 0)
		{
			spacing = 96f;
		}
		// The series grid starts just after the author grid. The gap is 96 when authors exist and
		// 16 when they do not.
		RectSID.anchoredPosition = new Vector2(16f + ContentRectAID.sizeDelta.x + spacing, 0f);
		rowCount = Mathf.CeilToInt((float)SIDs.Count / 3f);
		spaceRowCount = rowCount - 1;
		ContentRectSID.sizeDelta = new Vector2(rowCount * 197 + spaceRowCount * 16, 624f);
		// The 208 extra units (192 + 16) cover the outer margins and the gap. The result is used
		// only for width; the height delta stays 0.
		ScrollContentRect.sizeDelta = new Vector2(ContentRectAID.sizeDelta.x + ContentRectSID.sizeDelta.x + 192f + 16f, 0f);
		// Scrolls back to the start, so a fresh result set is not shown mid-way through.
		mScrollbar.value = 0f;
		if (!TopPanel.gameObject.activeInHierarchy)
		{
			TopPanel.gameObject.SetActive(true);
		}
	}

	public void Search()
	{
		// An empty keyword does nothing. In offline mode a message is shown instead of running a
		// search.
		if (!string.IsNullOrEmpty(KeywordInput.text))
		{
			if (ComicServer.instance.OfflineMode)
			{
				ClientMessageManager.Instance.SetTitleAndMessage("Error", "This function is not available for this mode");
			}
			else
			{
				PanelManager.Instance.SetTopPageToSearch();
				StartCoroutine(RunSearch());
			}
		}
	}

	private IEnumerator RunSearch()
	{
		string eventName = "SearchKeyword";
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("Keyword", KeywordInput.text);
		Analytics.CustomEvent(eventName, parameters);
		JsonData Result = new JsonData();
		SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading();
		// The server coroutine hands its reply to this callback, so Result holds the reply only
		// after this yield returns. Until then it is an empty JsonData.
		yield return StartCoroutine(ComicServer.instance.Search(KeywordInput.text, delegate(JsonData value)
		{
			Result = value;
		}));
		Debug.Log(Result.ToJson());
		if (Result["Status"].ToString() == "Success")
		{
			// The keyword box is cleared only on success, so after a failed search the user can
			// edit and retry the same text.
			KeywordInput.text = string.Empty;
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
			TopPanel.gameObject.SetActive(true);
			// Old author tiles go back to the pool before new ones are spawned. Otherwise they
			// would stay parented under ContentRectAID and be counted again.
			foreach (AuthorInfo aID in AIDs)
			{
				FastPool_AuthorPrefab.FastDestroy(aID);
			}
			AIDs.Clear();
			if (Result["AID"].Count > 0)
			{
				RectAID.gameObject.SetActive(true);
			}
			for (int i = 0; i < Result["AID"].Count; i++)
			{
				// SetAsLastSibling keeps tiles in the same order as the IDs in the reply. The
				// scale is reset to one because a pooled instance may carry a different scale from
				// its last parent.
				AuthorInfo nAI = FastPool_AuthorPrefab.FastInstantiate<AuthorInfo>(ContentRectAID);
				nAI.transform.SetAsLastSibling();
				nAI.transform.localScale = Vector3.one;
				nAI.AID = Result["AID"][i].ToString();
				nAI.GetAuthorInfo();
				AIDs.Add(nAI);
			}
			foreach (SeriesInfo sID in SIDs)
			{
				FastPool_SeriesPrefab.FastDestroy(sID.gameObject);
			}
			SIDs.Clear();
			Debug.Log(Result["SID"].Count);
			if (Result["SID"].Count > 0)
			{
				RectSID.gameObject.SetActive(true);
			}
			for (int i = 0; i < Result["SID"].Count; i++)
			{
				SeriesInfo nSI = FastPool_SeriesPrefab.FastInstantiate<SeriesInfo>(ContentRectSID);
				// The cover starts transparent. RunGetSereisCover later fades it to white with
				// DOColor once the image arrives.
				nSI.Cover.color = Color.clear;
				nSI.transform.SetAsLastSibling();
				nSI.transform.localScale = Vector3.one;
				nSI.SID = Result["SID"][i].ToString();
				nSI.GetSeriesInfo_Self();
				SIDs.Add(nSI);
			}
			// A section is hidden only when its list ended up empty, after both lists have been
			// rebuilt.
			if (AIDs.Count == 0)
			{
				RectAID.gameObject.SetActive(false);
			}
			if (SIDs.Count == 0)
			{
				RectSID.gameObject.SetActive(false);
			}
		}
		else
		{
			Debug.Log("Search Failed");
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
		}
		// Layout is recomputed on both success and failure. On failure the old tiles are left in
		// place.
		ResizeAllRect();
	}

	/// <summary>
	/// Shows only the given series IDs. Both grids are emptied first, so any previous author tiles
	/// are returned to the pool.
	/// </summary>
	public void GetSIDs(List<int> nSIDs)
	{
		RectSID.gameObject.SetActive(true);
		for (int i = 0; i < AIDs.Count; i++)
		{
			FastPool_AuthorPrefab.FastDestroy(AIDs[i].gameObject);
		}
		AIDs.Clear();
		foreach (SeriesInfo sID in SIDs)
		{
			FastPool_SeriesPrefab.FastDestroy(sID);
		}
		SIDs.Clear();
		Debug.Log(nSIDs.Count);
		for (int j = 0; j < nSIDs.Count; j++)
		{
			SeriesInfo value = FastPool_SeriesPrefab.FastInstantiate<SeriesInfo>(ContentRectSID);
			value.transform.localScale = Vector3.one;
			value.transform.SetParent(ContentRectSID);
			value.transform.SetAsLastSibling();
			value.Cover.color = Color.clear;
			value.transform.localScale = Vector3.one;
			value.SID = nSIDs[j].ToString();
			value.GetSeriesInfo_Self();
			SIDs.Add(value);
		}
		Resources.UnloadUnusedAssets();
		ResizeAllRect();
		TopPanel.gameObject.SetActive(true);
	}

	/// <summary>
	/// The saved favorites keep series IDs as text.
	/// </summary>
	public void GetSIDs(List<string> nSIDs)
	{
		// All strings are converted before anything is cleared. If an entry is not a number,
		// int.Parse throws and the panel keeps its current tiles.
		GetSIDs(nSIDs.ConvertAll(int.Parse));
	}

	/// <summary>
	/// Fills the author grid from a list of author IDs and removes all series tiles, so only authors
	/// are shown.
	/// </summary>
	public void GetAIDs(List<string> nAIDs)
	{
		RectAID.gameObject.SetActive(true);
		foreach (AuthorInfo aID in AIDs)
		{
			FastPool_AuthorPrefab.FastDestroy(aID);
		}
		AIDs.Clear();
		foreach (SeriesInfo sID in SIDs)
		{
			FastPool_SeriesPrefab.FastDestroy(sID);
		}
		SIDs.Clear();
		for (int i = 0; i < nAIDs.Count; i++)
		{
			AuthorInfo nAI = FastPool_AuthorPrefab.FastInstantiate<AuthorInfo>(ContentRectAID);
			nAI.transform.SetAsLastSibling();
			nAI.transform.localScale = Vector3.one;
			nAI.AID = nAIDs[i];
			nAI.GetAuthorInfo();
			AIDs.Add(nAI);
		}
		// RectSID is left in whatever active state it had; only the author section is switched on
		// here.
		ResizeAllRect();
	}

	/// <summary>
	/// Loads covers one tile at a time. Each yield waits for the previous cover's request to finish
	/// before the next one starts.
	/// </summary>
	private IEnumerator GetSIDsCover()
	{
		for (int i = 0; i < SIDs.Count; i++)
		{
			Debug.Log("i : " + i);
			yield return StartCoroutine(SIDs[i].RunGetSereisCover());
		}
	}

	private void OnEnable()
	{
		TopPanel.gameObject.SetActive(true);
	}
}
/// <summary>
/// One series tile. It holds that series' metadata, loads its cover, view and favorite counts, and
/// author name, and opens StoryInfoPanel when selected.
/// </summary>
public class SeriesInfo : MonoBehaviour
{
	public int LayoutID;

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

	public int Volumes;

	/// <summary>
	/// Cleared while a request for series or episode info is in flight. GetSeriesInfo starts
	/// nothing while it is false.
	/// </summary>
	public bool Available = true;

	public Image Cover;

	public RectTransform RectTran;

	public Text Text_Title;

	public Text Text_Volume;

	public Text Text_AuthorName;

	public Text Text_View;

	public Text Text_Mark;

	public LoadingObj LoadingObj;

	/// <summary>
	/// URL of the last cover image loaded; it is passed on to StoryInfoPanel.
	/// </summary>
	public string CoverURL;

	/// <summary>
	/// When set, each loaded cover sprite is also stored into it. AssignRensainData reads it to
	/// reuse a cached cover.
	/// </summary>
	public RensaiData RensaiData;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void GetSereisCover()
	{
		StartCoroutine(RunGetSereisCover());
	}

	public void GetRensaiCover()
	{
		StartCoroutine(RunGetRensaiCover());
	}

	public void ClearInfo()
	{
		Text_Title.text = string.Empty;
		Text_Title.text = string.Empty;
		Text_AuthorName.text = string.Empty;
		AID = string.Empty;
		SID = string.Empty;
	}

	public int SID_int()
	{
		// int.Parse throws on an empty or non-numeric SID.
		return int.Parse(SID);
	}

	/// <summary>
	/// Picks one of three sources: a direct download from CurFileURL when no gateway is set, a POST
	/// to CurDownloadGateWay when one is set, or the local FileURL in offline mode.
	/// </summary>
	public IEnumerator RunGetSereisCover()
	{
		Resources.UnloadUnusedAssets();
		Cover.sprite = null;
		if (!ComicServer.instance.OfflineMode)
		{
			string path = AID + "/" + SID + "/StoryCover.jpg";
			if (string.IsNullOrEmpty(ComicServer.instance.CurDownloadGateWay))
			{
				// The random query value makes each request URL different, so a cached copy of an
				// earlier response is not reused.
				path = "/Bookcase/" + AID + "/" + SID + "/StoryCover.jpg?p=" + UnityEngine.Random.value;
				WWW coverWww = new WWW(ComicServer.instance.CurFileURL + path);
				LoadingObj.StartLoading();
				yield return coverWww;
				if (!string.IsNullOrEmpty(coverWww.error))
				{
					Cover.sprite = null;
					// A failed JPG download falls back to a PNG under FileURL.
					StartCoroutine(RunGetSeriesCover_PNG());
				}
				else
				{
					CoverURL = coverWww.url;
					// The initial 10x10 size is replaced when the downloaded image is loaded. The
					// image is then scaled to 256x256 and compressed before a sprite with a
					// centred pivot is made from it.
					Texture2D coverTexture = new Texture2D(10, 10, TextureFormat.RGB24, mipmap: false);
					coverWww.LoadImageIntoTexture(coverTexture);
					TextureScaler.scale(coverTexture, 256, 256, FilterMode.Bilinear);
					coverTexture.Compress(highQuality: true);
					Cover.sprite = Sprite.Create(coverTexture, new Rect(0f, 0f, coverTexture.width, coverTexture.height), Vector2.one * 0.5f);
					Cover.DOColor(Color.white, 0.5f);
					LoadingObj.EndLoading();
					if (RensaiData != null)
					{
						RensaiData.Cover = Cover.sprite;
					}
				}
			}
			else
			{
				JsonData data = new JsonData();
				// The gateway receives the relative path as JSON. That JSON goes through
				// EncryptP_DefaultKey with the number from GetNextP, and both values are posted as
				// fields "e" and "p".
				data["Location"] = path;
				WWWForm form = new WWWForm();
				int nextP = ComicServer.instance.CC.GetNextP();
				string value = ComicServer.instance.CC.EncryptP_DefaultKey(data.ToJson(), nextP);
				form.AddField("e", value);
				form.AddField("p", nextP);
				WWW coverWww = new WWW(ComicServer.instance.CurDownloadGateWay, form);
				LoadingObj.StartLoading();
				yield return coverWww;
				// A reply under 100 bytes is treated as a failure as well as an error. In that
				// case this branch restarts the whole load as a new coroutine instead of trying
				// the PNG fallback.
				if (!string.IsNullOrEmpty(coverWww.error) || coverWww.bytesDownloaded < 100)
				{
					Cover.sprite = null;
					StartCoroutine(RunGetSereisCover());
				}
				else
				{
					CoverURL = coverWww.url;
					Texture2D coverTexture = new Texture2D(10, 10, TextureFormat.RGB24, mipmap: false);
					coverWww.LoadImageIntoTexture(coverTexture);
					TextureScaler.scale(coverTexture, 256, 256, FilterMode.Bilinear);
					coverTexture.Compress(highQuality: true);
					Cover.sprite = Sprite.Create(coverTexture, new Rect(0f, 0f, coverTexture.width, coverTexture.height), Vector2.one * 0.5f);
					Cover.DOColor(Color.white, 0.5f);
					LoadingObj.EndLoading();
					if (RensaiData != null)
					{
						RensaiData.Cover = Cover.sprite;
					}
				}
			}
			// Ends the coroutine, so the offline load below runs only in offline mode.
			yield break;
		}
		string Path = "CoverPath";
		// Offline covers are read from the series folder that FileURL points to.
		Path = System.IO.Path.Combine(FileURL, "StoryCover.jpg");
		WWW www = new WWW(Path);
		LoadingObj.StartLoading();
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Cover.sprite = null;
			StartCoroutine(RunGetSeriesCover_PNG());
		}
		else
		{
			CoverURL = www.url;
			Texture2D texture = new Texture2D(10, 10, TextureFormat.RGB24, mipmap: false);
			www.LoadImageIntoTexture(texture);
			TextureScaler.scale(texture, 256, 256, FilterMode.Bilinear);
			texture.Compress(highQuality: true);
			Cover.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.one * 0.5f);
			Cover.DOColor(Color.white, 0.5f);
			LoadingObj.EndLoading();
			if (RensaiData != null)
			{
				RensaiData.Cover = Cover.sprite;
			}
		}
	}

	private IEnumerator RunGetSeriesCover_PNG()
	{
		WWW www = new WWW(FileURL + "/StoryCover.png?p=" + UnityEngine.Random.value);
		LoadingObj.StartLoading();
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Cover.sprite = null;
			LoadingObj.Loading_Failed();
		}
		else
		{
			// The PNG is used at its downloaded size without scaling, and the cover colour is not
			// changed here.
			Texture2D tex = www.texture;
			tex.Compress(highQuality: true);
			Cover.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.one * 0.5f);
			CoverURL = www.url;
			LoadingObj.EndLoading();
		}
	}

	/// <summary>
	/// Loads RotateCover.jpg the same way RunGetSereisCover loads the cover, except that offline
	/// mode also goes through the direct branch, using FileURL. On any failure it restarts itself.
	/// </summary>
	private IEnumerator RunGetRensaiCover()
	{
		Resources.UnloadUnusedAssets();
		string path = AID + "/" + SID + "/RotateCover.jpg";
		if (string.IsNullOrEmpty(ComicServer.instance.CurDownloadGateWay) || ComicServer.instance.OfflineMode)
		{
			path = "/Bookcase/" + AID + "/" + SID + "/RotateCover.jpg?p=" + UnityEngine.Random.value;
			Debug.Log(path);
			WWW www = new WWW(ComicServer.instance.OfflineMode ? FileURL + "/RotateCover.jpg" : ComicServer.instance.CurFileURL + path);
			Debug.Log(www.url);
			LoadingObj.StartLoading();
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log(www.error);
				Cover.sprite = null;
				StartCoroutine(RunGetRensaiCover());
			}
			else
			{
				// The 2x2 size is replaced by the image's own size, and no 256x256 scaling is done
				// here. The colour is set to white at once instead of fading.
				Texture2D tex = new Texture2D(2, 2, TextureFormat.RGB24, mipmap: false);
				www.LoadImageIntoTexture(tex);
				tex.Compress(highQuality: true);
				Cover.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.one * 0.5f);
				Cover.color = Color.white;
				CoverURL = www.url;
				LoadingObj.EndLoading();
				if (RensaiData != null)
				{
					RensaiData.Cover = Cover.sprite;
				}
			}
			// Disposes the request on both success and failure once its result has been used.
			www.Dispose();
		}
		else
		{
			JsonData data = new JsonData();
			data["Location"] = path;
			WWWForm form = new WWWForm();
			int nextP = ComicServer.instance.CC.GetNextP();
			string value = ComicServer.instance.CC.EncryptP_DefaultKey(data.ToJson(), nextP);
			form.AddField("e", value);
			form.AddField("p", nextP);
			Debug.Log(path);
			WWW www = new WWW(ComicServer.instance.CurDownloadGateWay, form);
			Debug.Log(www.url);
			LoadingObj.StartLoading();
			yield return www;
			if (!string.IsNullOrEmpty(www.error) || www.bytesDownloaded < 100)
			{
				Debug.Log(www.error);
				Cover.sprite = null;
				StartCoroutine(RunGetRensaiCover());
			}
			else
			{
				Texture2D tex = new Texture2D(2, 2, TextureFormat.RGB24, mipmap: false);
				www.LoadImageIntoTexture(tex);
				tex.Compress(highQuality: true);
				Cover.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.one * 0.5f);
				Cover.color = Color.white;
				RensaiData.Texture = tex;
				CoverURL = www.url;
				LoadingObj.EndLoading();
				if (RensaiData != null)
				{
					RensaiData.Cover = Cover.sprite;
				}
			}
			www.Dispose();
		}
	}

	public void GetSeriesInfo()
	{
		// Available blocks a second open while the first is still loading.
		if (Available)
		{
			if (!ComicServer.instance.OfflineMode)
			{
				StartCoroutine(RunGetSeriesInfo());
			}
			else
			{
				StartCoroutine(RunGetSeriesInfo_Offline());
			}
		}
	}

	private IEnumerator RunGetSeriesInfo_Offline()
	{
		Available = false;
		SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading();
		// The short wait keeps the loading overlay visible before the panel appears.
		yield return new WaitForSeconds(0.5f);
		PanelManager.Instance.ShowPanel(PanelManager.Instance.StoryInfoPanel.gameObject, true);
		Available = true;
		PanelManager.Instance.StoryInfoPanel.SetStoryInfo(GetComponent<SeriesInfo>());
		PanelManager.Instance.StoryInfoPanel.Title = Title;
		PanelManager.Instance.StoryInfoPanel.Description = Description;
		PanelManager.Instance.StoryInfoPanel.DescriptionShort = DescriptionShort;
		// The episode list is shown only when the offline store has at least one episode for this
		// SID.
		if (SingletonMonoBehaviour<OfflineModeManager>.Instance.GetSeriesAllEpisode(SID).Count != 0)
		{
			PanelManager.Instance.StoryInfoPanel.ShowEpisodeInfos_Offline(SingletonMonoBehaviour<OfflineModeManager>.Instance.GetSeriesAllEpisode(SID));
		}
		PanelManager.Instance.StoryInfoPanel.CoverURL = CoverURL;
		GetStatistics_Self();
		SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
	}

	private IEnumerator RunGetSeriesInfo()
	{
		Available = false;
		SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading();
		JsonData Result = new JsonData();
		yield return StartCoroutine(ComicServer.instance.GetEpisodeInfo(AID, SID, delegate(JsonData value)
		{
			Result = value;
		}));
		Debug.Log(Result.ToJson());
		// The open flag is sent before Available is restored, so the tile stays locked until both
		// calls finish.
		yield return StartCoroutine(ComicServer.instance.SetFlag_Open_SID(SID));
		Available = true;
		// On failure the story panel is not shown, but the loading overlay below is still closed.
		if (Result["Status"].ToString() == "Success")
		{
			PanelManager.Instance.StoryInfoPanel.mScrollbar.value = 0f;
			PanelManager.Instance.ShowPanel(PanelManager.Instance.StoryInfoPanel.gameObject, true);
			PanelManager.Instance.StoryInfoPanel.SetStoryInfo(GetComponent<SeriesInfo>());
			PanelManager.Instance.StoryInfoPanel.Title = Title;
			PanelManager.Instance.StoryInfoPanel.Description = Description;
			PanelManager.Instance.StoryInfoPanel.DescriptionShort = DescriptionShort;
			PanelManager.Instance.StoryInfoPanel.ShowEpisodeInfos(Result["List"]);
			PanelManager.Instance.StoryInfoPanel.CoverURL = CoverURL;
			GetStatistics_Self();
		}
		SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
	}

	public IEnumerator GetSeriesInfo_Self_Offline()
	{
		Offline_SID Offline_SID = SingletonMonoBehaviour<OfflineModeManager>.Instance.GetSeriesInfo(SID);
		SID = Offline_SID.Data.SID;
		Title = Offline_SID.Data.Title;
		Language = Offline_SID.Data.Language;
		Description = Offline_SID.Data.Description;
		Text_Title.text = Title;
		Tags = Offline_SID.Data.Tags;
		Price = Offline_SID.Data.Price.ToString();
		Hide = Offline_SID.Data.Hide;
		FileURL = Offline_SID.Data.FileURL;
		// Offline, the volume count is the number of episode IDs stored for the series.
		Volumes = Offline_SID.GetEIDs().Count;
		// The checks on the Text fields use Unity's object truth test, so a tile prefab without
		// these labels just skips them.
		if (Text_Volume)
		{
			Text_Volume.text = "Volumes : " + Volumes;
		}
		AID = Offline_SID.Data.s_AID;
		// The cover and then the statistics finish before the description is parsed and the author
		// name is requested.
		yield return StartCoroutine(RunGetSereisCover());
		yield return StartCoroutine(RunGetStatistics_Self());
		// A description may be a JSON object holding "Description" and "ShortDescription".
		// Otherwise Description stays as raw text and DescriptionShort keeps its earlier value.
		if (ComicServer.instance.IsJsonObject(Description))
		{
			JsonData jsonData = JsonMapper.ToObject(Description);
			Description = ComicServer.JsonUnEscapeStringValue(jsonData["Description"].ToString());
			DescriptionShort = ComicServer.JsonUnEscapeStringValue(jsonData["ShortDescription"].ToString());
		}
		if (Text_AuthorName)
		{
			GetAuthorInfo();
		}
	}

	public void GetSeriesInfo_Self()
	{
		if (!ComicServer.instance.OfflineMode)
		{
			StartCoroutine(RunGetSeriesInfo_Self());
		}
		else
		{
			StartCoroutine(GetSeriesInfo_Self_Offline());
		}
	}

	public IEnumerator RunGetSeriesInfo_Self()
	{
		Available = false;
		JsonData Result = new JsonData();
		LoadingObj.StartLoading();
		yield return StartCoroutine(ComicServer.instance.GetSeriesInfo(ComicServer.s_UID, SID, delegate(JsonData value)
		{
			Result = value;
		}));
		Available = true;
		LoadingObj.EndLoading();
		if (Result["Status"].ToString() == "Success")
		{
			// Only the first entry of "List" is read. Volumes must be an integer string, or
			// int.Parse throws and the fields after it are left unset.
			SID = Result["List"][0]["ID"].ToString();
			Title = Result["List"][0]["Title"].ToString();
			Language = Result["List"][0]["Language"].ToString();
			Description = Result["List"][0]["Description"].ToString();
			Text_Title.text = Title;
			Tags = Result["List"][0]["Tags"].ToString();
			Price = Result["List"][0]["Price"].ToString();
			Hide = Result["List"][0]["Hide"].ToString();
			FileURL = Result["List"][0]["FileURL"].ToString();
			Volumes = int.Parse(Result["List"][0]["Volumes"].ToString());
			if (Text_Volume)
			{
				Text_Volume.text = "Volumes : " + Volumes;
			}
			AID = Result["List"][0]["AID"].ToString();
			yield return StartCoroutine(RunGetSereisCover());
			yield return StartCoroutine(RunGetStatistics_Self());
			if (ComicServer.instance.IsJsonObject(Description))
			{
				JsonData jsonData = JsonMapper.ToObject(Description);
				Description = ComicServer.JsonUnEscapeStringValue(jsonData["Description"].ToString());
				DescriptionShort = ComicServer.JsonUnEscapeStringValue(jsonData["ShortDescription"].ToString());
			}
			if (Text_AuthorName)
			{
				GetAuthorInfo();
			}
		}
	}

	public void GetAuthorInfo()
	{
		StartCoroutine(Run_GetAuthorInfo(AID));
	}

	private IEnumerator Run_GetAuthorInfo(string AID)
	{
		if (!ComicServer.instance.OfflineMode)
		{
			JsonData Result = new JsonData();
			yield return StartCoroutine(ComicServer.instance.GetSpecificAuthorInfo(AID, delegate(JsonData value)
			{
				Result = value;
			}));
			Debug.Log(Result.ToJson());
			if (Result["Status"].ToString() == "Success")
			{
				// "Information" is itself a JSON string, so it is parsed a second time to read the
				// name.
				JsonData jsonData = JsonMapper.ToObject(Result["Information"].ToString());
				Text_AuthorName.text = jsonData["Name"].ToString();
			}
		}
		else
		{
			Text_AuthorName.text = SingletonMonoBehaviour<OfflineModeManager>.Instance.GetAuthor(AID).Data.Name;
		}
	}

	public void GetStatistics_Self()
	{
		if (!ComicServer.instance.OfflineMode)
		{
			StartCoroutine(RunGetStatistics_Self());
		}
		else
		{
			if (Text_Mark)
			{
				Text_Mark.text = "N/A";
			}
			if (Text_View)
			{
				Text_View.text = "N/A";
			}
		}
	}

	public IEnumerator RunGetStatistics_Self()
	{
		if (!ComicServer.instance.OfflineMode)
		{
			JsonData Result = new JsonData();
			yield return StartCoroutine(ComicServer.instance.GetStatisticsData_Series_Now(SID, delegate(JsonData value_)
			{
				Result = value_;
			}));
			// Counts are shown only when "Data" has entries and Status is Success. Every other
			// case blanks both labels.
			if (Result["Data"].Count > 0)
			{
				if (Result["Status"].ToString() == "Success")
				{
					if (Result["Data"].Count != 0)
					{
						try
						{
							if (Text_View)
							{
								Text_View.text = Result["Data"][0]["Opens"].ToString();
							}
							if (Text_Mark)
							{
								Text_Mark.text = Result["Data"][0]["Favorites"].ToString();
							}
						}
						catch (InvalidOperationException ex)
						{
							Debug.Log(ex.Message);
							Text_Mark.text = string.Empty;
							Text_View.text = string.Empty;
						}
					}
					else
					{
						if (Text_Mark)
						{
							Text_Mark.text = string.Empty;
						}
						if (Text_View)
						{
							Text_View.text = string.Empty;
						}
					}
				}
				else
				{
					if (Text_Mark)
					{
						Text_Mark.text = string.Empty;
					}
					if (Text_View)
					{
						Text_View.text = string.Empty;
					}
				}
			}
			else
			{
				if (Text_Mark)
				{
					Text_Mark.text = string.Empty;
				}
				if (Text_View)
				{
					Text_View.text = string.Empty;
				}
			}
		}
		else
		{
			// Offline there are no statistics. After a short wait both labels show "N/A".
			yield return new WaitForSeconds(0.1f);
			if (Text_Mark)
			{
				Text_Mark.text = "N/A";
			}
			if (Text_View)
			{
				Text_View.text = "N/A";
			}
		}
	}

	/// <summary>
	/// When a tile that already has a SID is enabled again, for example after being reused from the
	/// pool, its cover is reloaded if it has none.
	/// </summary>
	private void OnEnable()
	{
		if (!string.IsNullOrEmpty(SID) && Cover.sprite == null)
		{
			GetSereisCover();
		}
	}

	public void AssignRensainData(RensaiData nRD)
	{
		RensaiData = nRD;
		Title = RensaiData.StoryInfo.Title;
		AID = RensaiData.StoryInfo.s_AID;
		FileURL = RensaiData.StoryInfo.FileURL;
		Language = RensaiData.StoryInfo.Language;
		Description = RensaiData.StoryInfo.Descriptions.Description;
		DescriptionShort = RensaiData.StoryInfo.Descriptions.ShortDescription;
		Text_Title.text = Title;
		// A cover cached in the data is reused. Otherwise the current sprite is left unchanged.
		if (RensaiData.Cover != null)
		{
			Cover.sprite = RensaiData.Cover;
		}
	}
}
