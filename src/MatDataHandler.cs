using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;

using LitJson;

/// <summary>
/// A MonoBehaviour, so every download runs as a coroutine owned by this component; StopLoading or
/// disabling the object ends them all at once.
/// </summary>
public class MatDataHandler : MonoBehaviour
{
	/// <summary>
	/// Frame index parsed from the FrameIndex element by each SetXml overload; CleanData sets it
	/// back to 0.
	/// </summary>
	public int Page;
	/// <summary>
	/// Backing field for XMLString; the XmlNode overload stores OuterXml here, the string overload
	/// the given text, the XMLNode overload the matching entry of ComicBrowser.Instance.FrameXmls,
	/// and GetCountOf counts tags in it.
	/// </summary>
	public string mXMLString;
	/// <summary>
	/// Created fresh by the XMLNode and string overloads of SetXml; only the string overload
	/// actually parses with it.
	/// </summary>
	XMLParserd parser;
	/// <summary>
	/// Each GetImg overload appends its MatData synchronously, before its first yield, so right
	/// after a SetXml loop finishes the list holds one entry per started image in start order. The
	/// L2D loops rely on that: they index this list by the number in the file name, so the
	/// position, not MatData.ID, decides which material receives the L2D data.
	/// </summary>
	public List<MatData> MatToLoad = new List<MatData>();
	/// <summary>
	/// Life cycle: STANDBY after CleanData, LOADING once a SetXml overload or Retry has started its
	/// coroutines, then LOADED when Update sees everything finished, or FAILED when the shared
	/// failure count passes 3.
	/// </summary>
	public ViewerPhase Phase;
	/// <summary>
	/// BGM entries are added by GetBGM before their download completes and removed again if it
	/// errors; CleanData does not clear this list.
	/// </summary>
	public List<BGM_Source> BGMs = new List<BGM_Source>();
	/// <summary>
	/// One counter shared by every retry of every material, not per file; SetXml, Retry and
	/// CleanData reset it to 0.
	/// </summary>
	public int LoadMatFailedCount = 0;

	/// <summary>
	/// Both retry coroutines write a downloaded result into the MatData only when this is true;
	/// otherwise a successful retry leaves the entry untouched and not loaded.
	/// </summary>
	public bool isPreloader = false;


	// InGame//
	public XmlNode FrameNode;

	////////////////////////
	// XmlNode로 LoadList를 가져온다.
	////////////////////////


	#region public Method / Commands

	public string XMLString {
		get{ return mXMLString; }
		set{ mXMLString = value; }
	}


	// Use this for initialization
	void Start ()
	{
	}

	/// <summary>
	/// Returns the handler to STANDBY so the next SetXml is accepted; isPreloader and BGMs keep
	/// their values.
	/// </summary>
	public void CleanData()
	{
		Page = 0;
		LoadMatFailedCount = 0;

		XMLString = string.Empty;



		FrameNode = null;
		// A new list replaces the old one; coroutines still running keep writing into the MatData
		// objects they already hold, but those entries are no longer seen by CheckLoadingDone or
		// the L2D index lookups.
		MatToLoad = new List<MatData>();
		Phase = ViewerPhase.STANDBY;
	}
	// Update is called once per frame
	void Update ()
	{
		// Polling only happens in LOADING, so a handler in STANDBY, LOADED or FAILED never
		// re-evaluates completion.
		if (Phase == ViewerPhase.LOADING) {
			if (CheckLoadingDone ()) {
				OnMatsLoaded();
				// Runs after OnMatsLoaded so assets released while building the frame can be freed
				// before the phase flips to LOADED.
				Resources.UnloadUnusedAssets ();
				Phase = ViewerPhase.LOADED;
				Debug.Log ("Preload Ended");
			}
		}
	}

	void OnMatsLoaded()
	{

		if (Page == 1) {
		}
	}


	/// <summary>
	/// True only when every MatData is flagged loaded, every MatData's L2D reports loaded, and
	/// every BGM has a clip; with both lists empty it returns true at once. One missing item of any
	/// kind makes it return false, and Update simply asks again next frame.
	/// </summary>
	public bool CheckLoadingDone ()
	{
		foreach (MatData m in MatToLoad) {
			if (!m.isLoaded) {
				return false;
			}
			// Checked for every material, L2D or not, so MatData.textureData.L2D must never be
			// null here and its isLoaded must count a material with no L2D files as loaded for
			// plain images to finish.
			if (!m.textureData.L2D.isLoaded ()) {
				// Not Loaded
				return false;
			}
		}


		// A BGM whose download failed has already been removed from the list by GetBGM, so it does
		// not block completion; one whose name had neither .ogg nor .mp3 keeps a null Audio and
		// does.
		foreach (BGM_Source BGM in BGMs) {
			if (BGM.Data.Audio == null) {
				return false;
			}
		}

		return true;
	}
		

	public void StopLoading ()
	{
		// Every coroutine running on this handler is stopped, including those started with an
		// IEnumerator.
		StopAllCoroutines ();
	}
	#endregion
	/////////////////////////
	/// L2d의 경우 텍스쳐 & moc 등등의 정보가 서로 다른 mat보다 늦을 수 있다.
	/// 그래서 늦은 경우라면, 다시 불러온다.
	/////////////////////////
	public void RetryPreloadL2DDatas ()
	{
		// Walks every material and, for those carrying moc bytes, requests again each L2D file of
		// all six kinds whose entry is still not loaded; files already loaded are skipped, so
		// calling this repeatedly only re-fetches what is missing.
		for (int i = 0; i < MatToLoad.Count; i++) {
			// A non-empty L2D_MocBytes array marks a material as an L2D material; plain images and
			// audio are passed over.
			if (MatToLoad [i].textureData.L2D.L2D_MocBytes.Length > 0) {

				for (int ii = 0; ii < MatToLoad [i].textureData.L2D.PictureFilePath.Count; ii++) {
					// Picture entries expose isLoaded as a field, while the five text or byte
					// kinds below call isLoaded() as a method.
					if (!MatToLoad [i].textureData.L2D.PictureFilePath [ii].isLoaded) {
						string FileName = MatToLoad [i].textureData.L2D.PictureFilePath [ii].FileName;	

						// 로컬 파일서버에 여과없는 주소에 파일 이름만 바꿔서 로드한다.
						if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
						{
							// Without a gateway the file is read by plain GET from
							// ComicBrowser.Instance.URL followed by the user, story and episode
							// ids and the file name, all separated by '/'.
							StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" 
								+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
						}
						else
						{
							// With a gateway the same ids and name are sent through the POST
							// overload of GetL2DData, which builds the encrypted Location itself.
							StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
						}
					}
				}


				// Model, pose, motion, expression and physics lists below repeat the same
				// unloaded-only re-request with the same choice of route.
				for (int ii = 0; ii < MatToLoad [i].textureData.L2D.ModelFilePath.Count; ii++) {
					if (!MatToLoad [i].textureData.L2D.ModelFilePath [ii].isLoaded ()) {
						string FileName = MatToLoad [i].textureData.L2D.ModelFilePath [ii].FileName;
						// 로컬 파일서버에 여과없는 주소에 파일 이름만 바꿔서 로드한다.
						if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
						{
							StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" 
								+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
						}
						else
						{
							StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
						}
					}
				}

				for (int ii = 0; ii < MatToLoad [i].textureData.L2D.PoseFilePath.Count; ii++) {
					if (!MatToLoad [i].textureData.L2D.PoseFilePath [ii].isLoaded ()) {
						string FileName = MatToLoad [i].textureData.L2D.PoseFilePath [ii].FileName;

						// 로컬 파일서버에 여과없는 주소에 파일 이름만 바꿔서 로드한다.
						if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
						{
							StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" 
								+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
						}
						else
						{
							StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
						}
					}
				}

				for (int ii = 0; ii < MatToLoad [i].textureData.L2D.MotionFilePath.Count; ii++) {
					if (!MatToLoad [i].textureData.L2D.MotionFilePath [ii].isLoaded ()) {
						string FileName = MatToLoad [i].textureData.L2D.MotionFilePath [ii].FileName;	

						// 로컬 파일서버에 여과없는 주소에 파일 이름만 바꿔서 로드한다.
						if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
						{
							StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" 
								+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
						}
						else
						{
							StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
						}
					}
				}

				for (int ii = 0; ii < MatToLoad [i].textureData.L2D.ExpressionFilePath.Count; ii++) {
					if (!MatToLoad [i].textureData.L2D.ExpressionFilePath [ii].isLoaded ()) {
						string FileName = MatToLoad [i].textureData.L2D.ExpressionFilePath [ii].FileName;

						// 로컬 파일서버에 여과없는 주소에 파일 이름만 바꿔서 로드한다.
						if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
						{
							StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" 
								+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
						}
						else
						{
							StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
						}
					}
				}

				for (int ii = 0; ii < MatToLoad [i].textureData.L2D.PhysicsFilePath.Count; ii++) {
					if (!MatToLoad [i].textureData.L2D.PhysicsFilePath [ii].isLoaded ()) {
						string FileName = MatToLoad [i].textureData.L2D.PhysicsFilePath [ii].FileName;

						// 로컬 파일서버에 여과없는 주소에 파일 이름만 바꿔서 로드한다.
						if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
						{
							StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" 
								+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
						}
						else
						{
							StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
						}
					}
				}
			}
		}
	}

	////////////////////////
	////////////////////////
	public void Retry()
	{
		// Restarts every material not yet flagged loaded and puts the handler back in LOADING, so
		// Update will check for completion again; loaded materials are not fetched twice.
		LoadMatFailedCount = 0;
		Phase = ViewerPhase.LOADING;

		for (int i = 0; i < MatToLoad.Count; i++) {
			if (!MatToLoad [i].isLoaded) {

				// 레거시 호환성을 위해 넣어둔 처리, 원래 대상 + 설정값만 있는 쪽으로 연결하도록 해야 하나, 아직 SetXML에서 CurDownloadGateWay를 대체하는 방법을 몰라서 그대로 놔둔다
				if(string.IsNullOrEmpty (ComicServer.instance.C_DownloadGateWay))
				{
					// The route is picked by ComicServer.instance.C_DownloadGateWay, while
					// GetImg_Retry itself posts to CurDownloadGateWay; on failure the two retry
					// coroutines hand off to each other anyway.
					StartCoroutine (GetImg_Retry_Obselete (MatToLoad [i]));
				}
				else
				{
					StartCoroutine (GetImg_Retry (MatToLoad [i]));
				}
			}
		}
	}


	/// <summary>
	/// Returns 1 if any material URL contains ".jpg" or ".png" and 0 otherwise; the count stops at
	/// 1. Example: three png URLs and one mp3 URL give 1.
	/// </summary>
	public int GetPreloadedImgCount()
	{
		int count = 0;
		for(int i = 0; i < MatToLoad.Count; i++)
		{
			if (MatToLoad[i].URL.Contains(".jpg") || MatToLoad[i].URL.Contains(".png"))
			{
				if (count < 1)
				{
					count++;
				}
			}
		}
		return count;
	}

	#region Comic Block Loaders

	////////////////////////
	////////////////////////
	public void SetXml(XmlNode node)
	{
		// FrameNode is replaced even when the handler is already LOADED and the method returns
		// right after.
		FrameNode = node;

		// Only a handler that is not LOADED starts new downloads; its failure count is cleared so
		// earlier retries do not count against this frame.
		if (Phase != ViewerPhase.LOADED) {
			LoadMatFailedCount = 0;
		} else {
			return;
		}

		XMLString = node.OuterXml;
		// Throws if FrameIndex is missing (SelectSingleNode returns null) or its text is not an
		// integer.
		Page = int.Parse (node.SelectSingleNode ("child::FrameIndex").InnerText);
		// Counts MaterialPath children only; it is used as the first MatID for animated materials,
		// not as the loop bound for FileName children.
		int MatCount = node.SelectNodes ("child::MaterialPath").Count;
		string LowLevelMatCacheAddress = string.Empty;
		if (ComicServer.instance.OfflineMode) {
			LowLevelMatCacheAddress = Path.Combine ("file://"+Application.dataPath, "ACProject");
			LowLevelMatCacheAddress = Path.Combine (LowLevelMatCacheAddress, ComicBrowser.Instance.UserPID);
			LowLevelMatCacheAddress = Path.Combine (LowLevelMatCacheAddress, ComicBrowser.Instance.StoryPID);
			LowLevelMatCacheAddress = Path.Combine (LowLevelMatCacheAddress, ComicBrowser.Instance.EpisodePID);
		}

		// Every FileName child is either a material or a BGM; BGMs are counted so material IDs
		// stay gapless. Example: children a.png, x_BGM_y.mp3, b.png get MatIDs 0, none (BGM) and
		// 1, and BGMCount ends at 1.
		XmlNodeList MainMatNodes = node.SelectNodes ("child::FileName");
		int BGMCount = 0;
		for (int i = 0; i < MainMatNodes.Count; i++) {
			string matName = MainMatNodes [i].InnerText;
			string RecyledMat = string.Empty;
			// PreservedMatData is read only when it is the element directly after FileName.
			// NextSibling is null for the last child, and then no preserved data is read.
			if (MainMatNodes [i].NextSibling != null && MainMatNodes [i].NextSibling.LocalName == "PreservedMatData") {
				// The preserved text is passed on only through the gateway branch; the other two
				// routes send an empty string and never recycle.
				RecyledMat = MainMatNodes [i].NextSibling.InnerText;
			}
			// A name containing _BGM_ goes to GetBGM and never becomes a MatData, so it gets no
			// place in MatToLoad.
			if (!matName.Contains ("_BGM_")) {
				// 주의!!! ogg를 mp3로 바꿔야 한다.
				matName = matName.Replace ("ogg", "mp3");
				if (!ComicServer.instance.OfflineMode) {
					if(string.IsNullOrEmpty (ComicServer.instance.C_DownloadGateWay))
					{
						// This branch reads from CurFileURL under /Bookcase/, whereas the
						// animated-material and L2D loops below use ComicBrowser.Instance.URL when
						// there is no gateway.
						StartCoroutine (GetImg (ComicServer.instance.CurFileURL + "/Bookcase/" + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" 
							+ ComicBrowser.Instance.EpisodePID + "/" + matName, i - BGMCount, false, string.Empty));
					}
					else
					{
						// The MatID is i minus the BGMs seen so far, which equals the list
						// position this image will take in MatToLoad.
						StartCoroutine (GetImg (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, matName, i - BGMCount, false, RecyledMat));
					}
				} else {
					StartCoroutine (GetImg (Path.Combine (LowLevelMatCacheAddress, matName), i - BGMCount, false, string.Empty));
				}
			} else {
				// 주의!!! ogg를 mp3로 바꿔야 한다.
				matName = matName.Replace ("ogg", "mp3");
				// BGM downloads always go through the gateway POST, whatever the offline or
				// gateway settings are.
				StartCoroutine (GetBGM (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, matName));
				BGMCount++;
			}
		}

		// Animated materials take MatIDs after the MaterialPath count and are flagged as animated
		// (the true argument) when their texture is stored.
		MainMatNodes = node.SelectNodes ("child::AniMat");
		int AniMatCount = MainMatNodes.Count;
		for (int i = 0; i < AniMatCount; i++) {
			if (!ComicServer.instance.OfflineMode) {
				if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {
					// The file name comes from each AniMat's FileName child; a missing child would
					// throw before the download starts.
					StartCoroutine (GetImg (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
						+ ComicBrowser.Instance.EpisodePID + "/" + MainMatNodes [i].SelectSingleNode ("child::FileName").InnerText, MatCount + i, true, string.Empty));
				} else {
					StartCoroutine (GetImg (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, MainMatNodes [i].SelectSingleNode ("child::FileName").InnerText, MatCount + i, true, string.Empty));
				}
			} else {
				StartCoroutine (GetImg (Path.Combine (LowLevelMatCacheAddress, MainMatNodes [i].SelectSingleNode ("child::FileName").InnerText), MatCount + i, true, string.Empty));
			}

		}


		// L2D files must be handled after every GetImg above has started, because each one looks
		// up its target in MatToLoad, which GetImg fills synchronously.
		MainMatNodes = node.SelectNodes ("child::L2D_Tex");
		int L2DTextureCount = MainMatNodes.Count;

		for (int i = 0; i < L2DTextureCount; i++) {
			// The name is split on '_': field 1 is parsed as the MatToLoad index and field 3 is
			// the key used to avoid duplicates. Example: a name with fields A_2_B_C targets
			// MatToLoad[2] with key C; fewer than four fields, a non-numeric field 1 or an index
			// past the list throws.
			string FileName = MainMatNodes [i].SelectSingleNode ("child::FileName").InnerText;

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			// Every entry already in that material's picture list is compared on field 3; one
			// equal key is enough to skip this file, so a second file with the same key is neither
			// listed nor fetched.
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					// Online, the entry is added before its fetch starts so CheckLoadingDone sees
					// an unloaded file at once; GetL2DData marks it loaded later.
					MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath.Add (new L2DTextureFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					// Offline, no entry is added to the list; the file is fetched straight from
					// the element's Path text.
					StartCoroutine (GetL2DData (MainMatNodes [i].SelectSingleNode ("child::Path").InnerText, FileName));
				}
			}
		}
		// Model elements take FileName and Path as descendants rather than direct children, so
		// they may sit one level deeper than the other L2D kinds.
		MainMatNodes = node.SelectNodes ("child::L2D_Model");
		L2DTextureCount = MainMatNodes.Count;
		for (int i = 0; i < L2DTextureCount; i++) {
			string FileName = MainMatNodes [i].SelectSingleNode ("descendant::FileName").InnerText;

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					isDataAdded = false;
				}
			}

			if (isDataAdded == true) {
				// The second isDataAdded test always holds inside this block, so the else branch
				// is reached only in offline mode.
				if (!ComicServer.instance.OfflineMode && isDataAdded == true) {
					MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath.Add (new L2DTextFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (MainMatNodes [i].SelectSingleNode ("descendant::Path").InnerText, FileName));
				}
			}
		}

		MainMatNodes = node.SelectNodes ("child::L2D_Pose");
		// The loop bound is the number of <L2D_Pose> tags found by GetCountOf in the stored XML
		// string, while the items are read from the child node list; the two must agree for the
		// indexing below to stay in range.
		L2DTextureCount = GetCountOf(XMLString, "L2D_Pose");
		for (int i = 0; i < L2DTextureCount; i++) {
			string FileName = MainMatNodes [i].SelectSingleNode ("child::FileName").InnerText;
			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					isDataAdded = false;
				}
			}

			if (isDataAdded == true) {
				if (!ComicServer.instance.OfflineMode && isDataAdded == true) {
					MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath.Add (new L2DTextFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (MainMatNodes [i].SelectSingleNode ("child::Path").InnerText, FileName));
				}
			}
		}

		// Motion files follow the same rules as poses: a count from the XML string, a target from
		// field 1 and de-duplication on field 3 against MotionFilePath.
		MainMatNodes = node.SelectNodes ("child::L2D_Motion");
		L2DTextureCount = GetCountOf(XMLString, "L2D_Motion");
		for (int i = 0; i < L2DTextureCount; i++) {
			string FileName = MainMatNodes [i].SelectSingleNode ("child::FileName").InnerText;

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath.Add (new L2DTextFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (MainMatNodes [i].SelectSingleNode ("child::Path").InnerText, FileName));
				}
			}
		}
		// Expression files use the same count, target and de-duplication rules against
		// ExpressionFilePath.
		MainMatNodes = node.SelectNodes ("child::L2D_Expression");
		L2DTextureCount = GetCountOf(XMLString, "L2D_Expression");
		for (int i = 0; i < L2DTextureCount; i++) {
			string FileName = MainMatNodes [i].SelectSingleNode ("child::FileName").InnerText;
			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath.Add (new L2DTextFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (MainMatNodes [i].SelectSingleNode ("child::Path").InnerText, FileName));
				}
			}
		}

		// Physics files use the same count, target and de-duplication rules against
		// PhysicsFilePath.
		MainMatNodes = node.SelectNodes ("child::L2D_Physics");
		L2DTextureCount = GetCountOf(XMLString, "L2D_Physics");
		for (int i = 0; i < L2DTextureCount; i++) {
			string FileName = MainMatNodes [i].SelectSingleNode ("child::FileName").InnerText;
			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath.Add (new L2DTextFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}


				} else {
					StartCoroutine (GetL2DData (MainMatNodes [i].SelectSingleNode ("child::Path").InnerText, FileName));
				}
			}
		}
		// Set last, after every coroutine has been started, so Update does not test completion
		// while the lists are still being filled.
		Phase = ViewerPhase.LOADING;
	}

	/// <summary>
	/// Same loading plan as the XmlNode overload, but values are read through XMLNode.GetValue
	/// paths of the form Frame&gt;0&gt;Element&gt;index&gt;_text, counts come from GetCountOf on
	/// the stored string, and BGM names get no special handling.
	/// </summary>
	public void SetXml(XMLNode Node)
	{
		// A LOADED handler returns before touching any state, so the frame it already holds stays
		// intact.
		if (Phase == ViewerPhase.LOADED) {
			return;
		}

		LoadMatFailedCount = 0;

		parser = new XMLParserd ();
		// The frame index read from the node also selects which entry of
		// ComicBrowser.Instance.FrameXmls becomes XMLString, so the two must describe the same
		// frame.
		Page = int.Parse (Node.GetValue ("Frame>0>FrameIndex>0>_text"));
		XMLString = ComicBrowser.Instance.FrameXmls [Page];

		// The MaterialPath tag count bounds the FileName loop here; every index up to it is
		// expected to have a FileName value.
		int MatCount = GetCountOf(XMLString, "MaterialPath");

		string LowLevelMatCacheAddress = string.Empty;
		if (ComicServer.instance.OfflineMode) {
			LowLevelMatCacheAddress = Path.Combine ("file://"+Application.dataPath, "ACProject");
			LowLevelMatCacheAddress = Path.Combine (LowLevelMatCacheAddress, ComicBrowser.Instance.UserPID);
			LowLevelMatCacheAddress = Path.Combine (LowLevelMatCacheAddress, ComicBrowser.Instance.StoryPID);
			LowLevelMatCacheAddress = Path.Combine (LowLevelMatCacheAddress, ComicBrowser.Instance.EpisodePID);
		}


		for (int i = 0; i < MatCount; i++) {
			// MatIDs here are simply i, since this overload has no BGM split.
			string matName = Node.GetValue ("Frame>0>FileName>" + i.ToString () + ">_text");
			string RecyledMat = String.Empty;
			// A preserved value at the same index is used if GetValue returns non-null; it pairs
			// PreservedMatData[i] with FileName[i] by position.
			if (Node.GetValue ("Frame>0>PreservedMatData>" + i.ToString () + ">_text") != null) {
				RecyledMat = Node.GetValue ("Frame>0>PreservedMatData>" + i.ToString () + ">_text");
			}
			// 주의!!! ogg를 mp3로 바꿔야 한다.
			matName = matName.Replace ("ogg", "mp3");
			// Gateway, plain URL and offline routes are chosen exactly as in the XmlNode overload,
			// except that the no-gateway URL starts with ComicBrowser.Instance.URL.
			if (!ComicServer.instance.OfflineMode) {
				if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
				{
				StartCoroutine (GetImg (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" 
					+ ComicBrowser.Instance.EpisodePID + "/" + matName, i, false, string.Empty));
				}
				else
				{
					StartCoroutine (GetImg (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, matName, i, false, RecyledMat));
				}
			} else {
				StartCoroutine (GetImg (Path.Combine (LowLevelMatCacheAddress, matName), i, false, string.Empty));
			}
		}

		// Animated materials are numbered after the MaterialPath count, so MatCount + i continues
		// right after the last plain material.
		int AniMatCount = GetCountOf(XMLString, "AniMat");

		for (int i = 0; i < AniMatCount; i++) {
			Debug.Log (Node.GetValue(ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
				 + ComicBrowser.Instance.EpisodePID + "/" + Node.GetValue("Frame>0>AniMat>"+i.ToString()+">FileName>0>_text")));
			if (!ComicServer.instance.OfflineMode) {
				if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
				{
					StartCoroutine (GetImg (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
						+ ComicBrowser.Instance.EpisodePID + "/" + Node.GetValue("Frame>0>AniMat>" + i.ToString() + ">FileName>0>_text"), MatCount + i, true, string.Empty));
				}
				else
				{
					StartCoroutine (GetImg (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, Node.GetValue("Frame>0>AniMat>" + i.ToString() + ">FileName>0>_text"), MatCount + i, true, string.Empty));
				}
			} else {
				StartCoroutine (GetImg (Path.Combine (LowLevelMatCacheAddress, Node.GetValue("Frame>0>AniMat>" + i.ToString() + ">FileName>0>_text")), MatCount + i, true, string.Empty));
			}

		}



		// From here the six L2D kinds are processed the same way as in the XmlNode overload and
		// depend on MatToLoad already being filled by the loops above.
		int L2DTextureCount = GetCountOf(XMLString, "L2D_Tex");

		Debug.Log ("L2DTextureOnPage " + Page.ToString () + " Count : " + L2DTextureCount.ToString ());
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue("Frame>0>L2D_Tex>" + i.ToString() + ">Path>0>_text"));
			// The FileName value carries the target index in field 1 and the de-duplication key in
			// field 3.
			string FileName = Node.GetValue("Frame>0>L2D_Tex>" + i.ToString() + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			// The log line names both the skipped file and the already listed file that blocked
			// it.
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath.Add (new L2DTextureFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue("Frame>0>L2D_Tex>" + i.ToString() + ">Path>0>_text"), FileName));
				}
			}
		}
		// Model, pose, motion, expression and physics loops below repeat this pattern against
		// their own path lists.
		L2DTextureCount = GetCountOf(XMLString, "L2D_Model");
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue("Frame>0>L2D_Model>" + i.ToString() + ">Path>0>_text"));
			string FileName = Node.GetValue("Frame>0>L2D_Model>" + i.ToString() + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath [ii].FileName);
					isDataAdded = false;
				}
			}
			if (isDataAdded == true) {
				if (!ComicServer.instance.OfflineMode && isDataAdded == true) {
						MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath.Add (new L2DTextFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue("Frame>0>L2D_Model>" + i.ToString() + ">Path>0>_text"), FileName));
				}
			}
		}
		L2DTextureCount = GetCountOf(XMLString, "L2D_Pose");
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue("Frame>0>L2D_Pose>" + i.ToString() + ">Path>0>_text"));
			string FileName = Node.GetValue("Frame>0>L2D_Pose>" + i.ToString() + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded == true) {
				if (!ComicServer.instance.OfflineMode && isDataAdded == true) {
						MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath.Add (new L2DTextFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue("Frame>0>L2D_Pose>" + i.ToString() + ">Path>0>_text"), FileName));
				}
			}
		}
		L2DTextureCount = GetCountOf(XMLString, "L2D_Motion");
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue("Frame>0>L2D_Motion>" + i.ToString() + ">Path>0>_text"));
			string FileName = Node.GetValue("Frame>0>L2D_Motion>" + i.ToString() + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath.Add (new L2DTextFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue("Frame>0>L2D_Motion>" + i.ToString() + ">Path>0>_text"), FileName));
				}
			}
		}
		L2DTextureCount = GetCountOf(XMLString, "L2D_Expression");
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue("Frame>0>L2D_Expression>" + i.ToString() + ">Path>0>_text"));
			string FileName = Node.GetValue("Frame>0>L2D_Expression>" + i.ToString() + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath.Add (new L2DTextFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue("Frame>0>L2D_Expression>" + i.ToString() + ">Path>0>_text"), FileName));
				}
			}
		}

		L2DTextureCount = GetCountOf(XMLString, "L2D_Physics");
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue("Frame>0>L2D_Physics>" + i.ToString() + ">Path>0>_text"));
			string FileName = Node.GetValue("Frame>0>L2D_Physics>" + i.ToString() + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath.Add (new L2DTextFile (FileName));
					if(string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay))
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					}
					else
					{
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue("Frame>0>L2D_Physics>" + i.ToString() + ">Path>0>_text"), FileName));
				}
			}
		}

		// The phase changes only after all downloads have been started.
		Phase = ViewerPhase.LOADING;
	}

	/// <summary>
	/// Parses the raw frame XML with XMLParserd and then follows the same plan as the XMLNode
	/// overload, reading values through GetValue paths and counts through GetCountOf.
	/// </summary>
	public void SetXml(string xmlString)
	{
		Debug.Log (name + " StartPreload");
		if (Phase == ViewerPhase.LOADED) {
			return;
		}

		LoadMatFailedCount = 0;
		XMLString = xmlString;

		parser = new XMLParserd ();
		// Throws from int.Parse below if the parsed tree has no Frame>0>FrameIndex>0>_text value
		// or it is not numeric.
		XMLNode Node = parser.Parse (XMLString);
		Debug.Log (Node.GetValue ("Frame>0>FrameIndex>0>_text"));
		Page = int.Parse (Node.GetValue ("Frame>0>FrameIndex>0>_text"));

		// Counting <MaterialPath> tags in the raw string bounds the FileName loop, so each index
		// must also have a FileName value.
		int MatCount = GetCountOf(XMLString, "MaterialPath");

		string LowLevelMatCacheAddress = string.Empty;
		if (ComicServer.instance.OfflineMode) {
			LowLevelMatCacheAddress = Path.Combine ("file://"+Application.dataPath, "ACProject");
			LowLevelMatCacheAddress = Path.Combine (LowLevelMatCacheAddress, ComicBrowser.Instance.UserPID);
			LowLevelMatCacheAddress = Path.Combine (LowLevelMatCacheAddress, ComicBrowser.Instance.StoryPID);
			LowLevelMatCacheAddress = Path.Combine (LowLevelMatCacheAddress, ComicBrowser.Instance.EpisodePID);
		}

		for (int i = 0; i < MatCount; i++) {
			string matPath = "Frame>0>FileName>" + i.ToString () + ">_text";
			string preservedPath = "Frame>0>PreservedMatData>" + i.ToString () + ">_text";
			Debug.Log (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
				+ ComicBrowser.Instance.EpisodePID + "/" + Node.GetValue (matPath));
			string matName = Node.GetValue (matPath);
			string RecyledMat = String.Empty;
			// Only the gateway route passes the preserved value on; it must have three
			// ':'-separated parts, as GetImg splits it.
			if (Node.GetValue (preservedPath) != null) {
				RecyledMat = Node.GetValue (preservedPath);
				Debug.Log ("HavePreserveMatID : " + Node.GetValue (preservedPath));
			}
			// 주의!!! ogg를 mp3로 바꿔야 한다.
			matName = matName.Replace ("ogg", "mp3");
			if (!ComicServer.instance.OfflineMode) {
				if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {
					StartCoroutine (GetImg (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
						+ ComicBrowser.Instance.EpisodePID + "/" + matName, i, false, string.Empty));
				} else {
					StartCoroutine (GetImg (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, matName, i, false, RecyledMat));
				}
			} else {
				StartCoroutine (GetImg (Path.Combine (LowLevelMatCacheAddress, matName), i, false, string.Empty));
			}
		}

		// Animated materials get MatIDs MatCount + i. Example: 3 MaterialPath tags and 2 AniMat
		// tags give animated IDs 3 and 4.
		int AniMatCount = GetCountOf(XMLString, "AniMat");
		for (int i = 0; i < AniMatCount; i++) {
			string aniMatName = Node.GetValue ("Frame>0>AniMat>" + i.ToString () + ">FileName>0>_text");
			Debug.Log (Node.GetValue (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
				+ ComicBrowser.Instance.EpisodePID + "/" + aniMatName));
			if (!ComicServer.instance.OfflineMode) {
				if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {
					StartCoroutine (GetImg (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
						+ ComicBrowser.Instance.EpisodePID + "/" + aniMatName, MatCount + i, true, string.Empty));
				} else {
					StartCoroutine (GetImg (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, aniMatName, MatCount + i, true, string.Empty));
				}
			} else {
				StartCoroutine (GetImg (Path.Combine (LowLevelMatCacheAddress, aniMatName), MatCount + i, true, string.Empty));
			}
		}

		// L2D loops start only after every GetImg above has added its entry to MatToLoad.
		int L2DTextureCount = GetCountOf(XMLString, "L2D_Tex");
		Debug.Log ("L2DTextureOnPage " + Page.ToString () + " Count : " + L2DTextureCount.ToString ());
		for (int i = 0; i < L2DTextureCount; i++) {
			string PathValue = Node.GetValue ("Frame>0>L2D_Tex>" + i.ToString () + ">Path>0>_text");
			Debug.Log (PathValue);
			string FileName = Node.GetValue ("Frame>0>L2D_Tex>" + i.ToString () + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.PictureFilePath.Add (new L2DTextureFile (FileName));
					if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					} else {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue ("Frame>0>L2D_Tex>" + i.ToString () + ">Path>0>_text"), FileName));
				}
			}
		}

		// Model, pose, motion, expression and physics loops below follow the picture loop's rules
		// with their own lists.
		L2DTextureCount = GetCountOf(XMLString, "L2D_Model");
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue ("Frame>0>L2D_Model>" + i.ToString () + ">Path>0>_text"));
			string FileName = Node.GetValue ("Frame>0>L2D_Model>" + i.ToString () + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded == true) {
				if (!ComicServer.instance.OfflineMode && isDataAdded == true) {
					MatToLoad [TargetMatToApply].textureData.L2D.ModelFilePath.Add (new L2DTextFile (FileName));
					if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					} else {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue ("Frame>0>L2D_Model>" + i.ToString () + ">Path>0>_text"), FileName));
				}
			}
		}

		L2DTextureCount = GetCountOf(XMLString, "L2D_Pose");
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue ("Frame>0>L2D_Pose>" + i.ToString () + ">Path>0>_text"));
			string FileName = Node.GetValue ("Frame>0>L2D_Pose>" + i.ToString () + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded == true) {
				if (!ComicServer.instance.OfflineMode && isDataAdded == true) {
					MatToLoad [TargetMatToApply].textureData.L2D.PoseFilePath.Add (new L2DTextFile (FileName));
					if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					} else {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue ("Frame>0>L2D_Pose>" + i.ToString () + ">Path>0>_text"), FileName));
				}
			}
		}

		L2DTextureCount = GetCountOf(XMLString, "L2D_Motion");
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue ("Frame>0>L2D_Motion>" + i.ToString () + ">Path>0>_text"));
			string FileName = Node.GetValue ("Frame>0>L2D_Motion>" + i.ToString () + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.MotionFilePath.Add (new L2DTextFile (FileName));
					if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					} else {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue ("Frame>0>L2D_Motion>" + i.ToString () + ">Path>0>_text"), FileName));
				}
			}
		}

		L2DTextureCount = GetCountOf(XMLString, "L2D_Expression");
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue ("Frame>0>L2D_Expression>" + i.ToString () + ">Path>0>_text"));
			string FileName = Node.GetValue ("Frame>0>L2D_Expression>" + i.ToString () + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.ExpressionFilePath.Add (new L2DTextFile (FileName));
					if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					} else {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue ("Frame>0>L2D_Expression>" + i.ToString () + ">Path>0>_text"), FileName));
				}
			}
		}

		L2DTextureCount = GetCountOf(XMLString, "L2D_Physics");
		for (int i = 0; i < L2DTextureCount; i++) {
			Debug.Log (Node.GetValue ("Frame>0>L2D_Physics>" + i.ToString () + ">Path>0>_text"));
			string FileName = Node.GetValue ("Frame>0>L2D_Physics>" + i.ToString () + ">FileName>0>_text");

			// Mat데이터에서 같은(비슷한) L2D Construct가 없는 경우에만 한다.
			int TargetMatToApply = int.Parse (FileName.Split ('_') [1]);
			bool isDataAdded = true;

			string FilePrefix = FileName.Split ('_') [3];
			for (int ii = 0; ii < MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath.Count; ii++) {
				if (MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath [ii].FileName.Split ('_') [3] == FilePrefix) {
					Debug.Log ("Don't add " + FileName + " because of " + MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath [ii].FileName);
					isDataAdded = false;
				}
			}

			if (isDataAdded) {
				if (!ComicServer.instance.OfflineMode) {
					MatToLoad [TargetMatToApply].textureData.L2D.PhysicsFilePath.Add (new L2DTextFile (FileName));
					if (string.IsNullOrEmpty (ComicServer.instance.CurDownloadGateWay)) {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.URL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
							+ ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
					} else {
						StartCoroutine (GetL2DData (ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
					}
				} else {
					StartCoroutine (GetL2DData (Node.GetValue ("Frame>0>L2D_Physics>" + i.ToString () + ">Path>0>_text"), FileName));
				}
			}
		}

		// Switching to LOADING last lets Update start polling only once the full set of downloads
		// is in flight.
		Phase = ViewerPhase.LOADING;
	}
	#endregion

	#region Data Downloaders

	/// <summary>
	/// Gateway download for one material: posts an encrypted Location, reuses a preserved material
	/// when one matches, and otherwise stores the result by extension (.ogg, .mp3, .moc, else
	/// image). Failed or short replies hand the MatData to GetImg_Retry.
	/// </summary>
	IEnumerator GetImg (string AID, string SID, string EID, string FileName, int MatID, bool isAnimateMat = false, string RecycleMatRawData = "")
	{
		// This URL is never requested; it only identifies the MatData, and RetryPreloadL2DDatas
		// and GetPreloadedImgCount read it back.
		string URL = ComicBrowser.Instance.URL + AID + "/" + SID + "/" + EID + "/" + FileName;
		string Location = AID + "/" + SID + "/" + EID + "/" + FileName;
		JsonData data = new JsonData ();
		data ["Location"] = Location;
		WWWForm form = new WWWForm ();
		// Each request takes a new P from ComicServer.instance.CC, and the Location JSON is passed
		// through EncryptP_DefaultKey with it; both go into form fields e and p.
		int P = ComicServer.instance.CC.GetNextP ();
		string En = ComicServer.instance.CC.EncryptP_DefaultKey (data.ToJson (), P);
		form.AddField ("e", En);
		form.AddField ("p", P);

		MatData newImg = new MatData (URL);
		newImg.ID = MatID;
		newImg.textureData.name = FileName; // the file GetImg_Retry asks for; SetProperties renames it once loaded

		// Load MatData RecycleMatData and link to existing Mat -> It's All About DataFlow! from disk/web
		RecycleMatData nRecycleMatData = new RecycleMatData ();
		// The raw value is expected as three ':'-separated parts, stored in order as
		// OriginalFileName, UsePreservedID and PreservedID. Example: "a.png:7:3" asks to reuse the
		// material whose PreservedID is 7 and gives this one PreservedID 3.
		if (!string.IsNullOrEmpty (RecycleMatRawData)) {
			string[] SplitedRecycleMatRawData = RecycleMatRawData.Split (':');
			newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData [0];
			newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData [1];
			newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData [2];
			nRecycleMatData.OriginalFileName = SplitedRecycleMatRawData [0];
			nRecycleMatData.UsePreservedID = SplitedRecycleMatRawData [1];
			nRecycleMatData.PreservedID = SplitedRecycleMatRawData [2];
		}

		bool CanUseRecycleMat = false;
		int RecycleMatIndex = 0;
		MatData MatDataAvailable = new MatData ("EmptyURL");

		// Searches this handler's materials first, before newImg is added, so an entry never
		// matches itself; the loop runs to the end, so the last match wins, and an empty
		// UsePreservedID never matches.
		for (int i = 0; i < MatToLoad.Count; i++) {
			if (nRecycleMatData.UsePreservedID == MatToLoad [i].textureData.RecycleMatData.PreservedID && !string.IsNullOrEmpty (nRecycleMatData.UsePreservedID)) {
				CanUseRecycleMat = true;
				MatDataAvailable = MatToLoad [i];
			}
		}

		// Only when nothing matched locally is the viewer's RecycledMatData list searched, under
		// the same rule.
		if (!CanUseRecycleMat) {
			for (int i = 0; i < ComicBrowser.Instance.V.RecycledMatData.Count; i++) {
				if (nRecycleMatData.UsePreservedID == ComicBrowser.Instance.V.RecycledMatData [i].textureData.RecycleMatData.PreservedID && !string.IsNullOrEmpty (nRecycleMatData.UsePreservedID)) {
					CanUseRecycleMat = true;
					MatDataAvailable = ComicBrowser.Instance.V.RecycledMatData [i];
				}
			}
		}

		// Added before the first yield, so the calling SetXml sees this entry at once and later
		// L2D lookups can index it.
		MatToLoad.Add (newImg);

		// Activate when recycle mat
		if (CanUseRecycleMat) {

			// A recycled material waits for its source to finish loading, so a source that never
			// loads leaves this coroutine waiting and this entry unloaded.
			while (!MatDataAvailable.isLoaded) {
				yield return null;
			}
			// Copies the source's texture, MatID and animated flag into a new TextureData, then
			// renames it for this MatID and takes the source's L2D value.
			newImg.textureData = new TextureData (MatDataAvailable.textureData.tex, MatDataAvailable.textureData.MatID, MatDataAvailable.textureData.isAnimateMat);
			newImg.textureData.name = "Mat" + MatID.ToString ();
			newImg.textureData.L2D = MatDataAvailable.textureData.L2D;

			// The new TextureData lost the recycle values set above, so they are parsed again from
			// the same raw string.
			string[] SplitedRecycleMatRawData = RecycleMatRawData.Split (':');
			newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData [0];
			newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData [1];
			newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData [2];


			newImg.isLoaded = true;
		} else if (FileName.Contains (".ogg")) {
			// The WWW download begins here; the waits below only delay when its result is taken,
			// until the viewer reports the frame has ended.
			WWW www = new WWW (ComicServer.instance.CurDownloadGateWay, form);

			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}

			yield return www;

			// Waiting again after the download keeps all result handling inside an ended frame.
			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}

			// An error, or a reply under 100 bytes, is treated as a failed download and passed to
			// GetImg_Retry with this same MatData.
			if (!string.IsNullOrEmpty (www.error)) {
				Debug.Log (www.error);
				StartCoroutine (GetImg_Retry (newImg));
			} else if (www.bytes.Length < 100) {
				Debug.Log (www.error);
				Debug.Log (www.text);
				StartCoroutine (GetImg_Retry (newImg));
			} else {
				newImg.isLoaded			  = true;
				Debug.Log ("Load Audio Ogg : " + MatID.ToString () + "Done");
				// Audio materials carry EditorCore.EC.AudioIcon as their texture, with the
				// animated flag set.
				newImg.textureData		   = new TextureData (EditorCore.EC.AudioIcon, MatID, true);
				// The clip is named after the MatID, so it can be matched back to its material.
				newImg.textureData.audioClip = www.GetAudioClip (false, false, AudioType.OGGVORBIS);
				newImg.textureData.audioClip.name = MatID.ToString ();
			}
		} else if (FileName.Contains (".mp3")) {

			WWW www = new WWW (ComicServer.instance.CurDownloadGateWay, form);

			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}

			yield return www;

			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}

			if (!string.IsNullOrEmpty (www.error)) {
				Debug.Log (www.error);
				StartCoroutine (GetImg_Retry (newImg));
			} else if (www.bytes.Length < 100) {
				Debug.Log (www.error);
				Debug.Log (www.text);
				StartCoroutine (GetImg_Retry (newImg));
			} else {
				newImg.isLoaded           = true;
				Debug.Log ("Load Audio MP3 : " + MatID.ToString () + "Done");
				newImg.textureData = new TextureData (EditorCore.EC.AudioIcon, MatID, true);
				newImg.textureData.audioClip = www.GetAudioClip (false, false, AudioType.MPEG);
				newImg.textureData.audioClip.name = MatID.ToString ();
			}
		} else if (FileName.Contains (".moc")) {

			// moc files use the same gateway post, waits and under-100-byte failure rule as the
			// audio branches.
			WWW www = new WWW (ComicServer.instance.CurDownloadGateWay, form);

			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}

			yield return www;

			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}

			if (!string.IsNullOrEmpty (www.error)) {
				Debug.Log (www.error);
				StartCoroutine (GetImg_Retry (newImg));
			} else if (www.bytes.Length < 100) {
				Debug.Log (www.error);
				Debug.Log (www.text);
				StartCoroutine (GetImg_Retry (newImg));
			} else {
				// Unlike audio, the existing TextureData (with its recycle values and L2D) is kept
				// and only its fields are set.
				newImg.isLoaded           = true;

				// moc는 앨범 커버 아이콘 등이 따로 없다. 그래서 새로 만들어 준다.
				newImg.textureData.tex     = EditorCore.EC.AudioIcon;
				newImg.textureData.MatID   = MatID;
				newImg.textureData.name    = "Mat" + MatID.ToString ();
				newImg.textureData.isAnimateMat = true;
				// These bytes are what RetryPreloadL2DDatas checks to treat the material as L2D.
				newImg.textureData.L2D.L2D_MocBytes = www.bytes;
			}
		} else {
			UnityWebRequest request = UnityWebRequest.Post (ComicServer.instance.CurDownloadGateWay, form);

			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}

			// Send starts the request and the yield resumes when it completes; the frame-end waits
			// surround it as in the other branches.
			yield return request.Send ();

			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}

			// A request error and a reply of fewer than 100 bytes both go to GetImg_Retry; neither
			// sets isLoaded, so CheckLoadingDone keeps waiting for the retry.
			if (request.isError) {
				Debug.Log (request.isError);
				StartCoroutine (GetImg_Retry (newImg));
			} else {

				if (request.downloadedBytes < 100) {
					StartCoroutine (GetImg_Retry (newImg));
				} else {
					// LoadImage resizes the texture to the decoded image, so the 8x8 size only
					// serves as a starting value.
					Texture2D T = new Texture2D (8, 8, TextureFormat.PVRTC_RGBA4, false);
					T.LoadImage (request.downloadHandler.data, false);
					if (ComicBrowser.Instance.LowQuality) {
						// Compression runs only in low-quality mode, with the high-quality flag
						// passed as true.
						T.Compress (true);
					}
					newImg.isLoaded       = true;
					newImg.textureData.tex = T;
					newImg.textureData.SetProperties (MatID, isAnimateMat);
				}
			}
			// The request is disposed on success and failure alike, after its data has been copied
			// into the texture.
			request.Dispose ();

		}

	}


	/// <summary>
	/// Downloads one BGM through the gateway post and stores it as a clip in a BGM_Source added to
	/// BGMs; on error the entry is removed again, so CheckLoadingDone stops waiting for it.
	/// </summary>
	IEnumerator GetBGM (string AID, string SID, string EID, string FileName)
	{
		string Location = AID + "/" + SID + "/" + EID + "/" + FileName;
		JsonData data = new JsonData ();
		data ["Location"] = Location;
		WWWForm form = new WWWForm ();
		int P = ComicServer.instance.CC.GetNextP ();
		string En = ComicServer.instance.CC.EncryptP_DefaultKey (data.ToJson (), P);
		form.AddField ("e", En);
		form.AddField ("p", P);
		Debug.Log ("StartGetBGM :: " + FileName);


		// The WWW starts here, before the entry is registered, and is awaited only after the
		// frame-end wait below.
		WWW www = new WWW (ComicServer.instance.CurDownloadGateWay, form);

		BGM_Source nBGM = new BGM_Source ();
		// Data.FileName keeps only the text before the first '_'. Example: a name with fields
		// Song_BGM_x.mp3 stores Song.
		nBGM.Data.FileName = FileName.Split ('_') [0];
		// Added before the download completes, so CheckLoadingDone sees a null Audio and keeps
		// waiting until this coroutine fills it.
		BGMs.Add (nBGM);

		int index = BGMs.Count - 1;

		while (!ComicBrowser.Instance.V.isFrameEnded) {
			yield return null;
		}

		yield return www;

		while (!ComicBrowser.Instance.V.isFrameEnded) {
			yield return null;
		}

		Debug.Log ("GotBGM :: " + FileName);
		Debug.Log ("GotBGM :: " + ComicBrowser.Instance.V.isFrameEnded);
		if (!ComicBrowser.Instance.V.isFrameEnded)
			Debug.Break ();

		// On error the entry is removed and the coroutine ends, leaving no trace of this BGM for
		// the completion check.
		if (!string.IsNullOrEmpty (www.error)) {
			Debug.Log (www.error);
			BGMs.Remove (nBGM);
			yield break;
		}

		nBGM.AudioSource = new AudioSource ();
		// Use this to get ogg BGM
		if (FileName.Contains (".ogg")) {
			nBGM.Data.Audio = www.GetAudioClip (false, false, AudioType.OGGVORBIS);
			// Use this to get mp3 BGM
		} else if (FileName.Contains (".mp3")) {
			nBGM.Data.Audio = www.GetAudioClip (false, false, AudioType.MPEG);
		}
	}

	/// <summary>
	/// Plain GET download for one material, used without a gateway and for offline file paths;
	/// recycle handling and entry registration match the gateway overload, but results are stored
	/// without a size check.
	/// </summary>
	IEnumerator GetImg (string URL, int MatID, bool isAnimateMat = false, string RecycleMatRawData = "")
	{

		// Asks Unity to free unreferenced assets before another texture is allocated.
		Resources.UnloadUnusedAssets ();
		Debug.Log (URL);
		// The GET request begins here, before the recycle search runs.
		WWW www = new WWW (URL);

		MatData newImg = new MatData (URL);
		newImg.ID = MatID;

		// Load MatData RecycleMatData and link to existing Mat -> It's All About DataFlow! from disk/web
		RecycleMatData nRecycleMatData = new RecycleMatData ();
		if (!string.IsNullOrEmpty (RecycleMatRawData)) {
			string[] SplitedRecycleMatRawData = RecycleMatRawData.Split (':');
			newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData [0];
			newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData [1];
			newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData [2];
			nRecycleMatData.OriginalFileName = SplitedRecycleMatRawData [0];
			nRecycleMatData.UsePreservedID = SplitedRecycleMatRawData [1];
			nRecycleMatData.PreservedID = SplitedRecycleMatRawData [2];
		}

		bool CanUseRecycleMat = false;
		int RecycleMatIndex = 0;
		MatData MatDataAvailable = new MatData ("EmptyURL");
		// Same recycle search as the gateway overload: this handler's list first, then the
		// viewer's RecycledMatData, last match wins, empty IDs never match.
		for (int i = 0; i < MatToLoad.Count; i++) {
			if (nRecycleMatData.UsePreservedID == MatToLoad [i].textureData.RecycleMatData.PreservedID && !string.IsNullOrEmpty (nRecycleMatData.UsePreservedID)) {
				CanUseRecycleMat = true;
				MatDataAvailable = MatToLoad [i];
			}
		}

		if (!CanUseRecycleMat) {
			for (int i = 0; i < ComicBrowser.Instance.V.RecycledMatData.Count; i++) {
				if (nRecycleMatData.UsePreservedID == ComicBrowser.Instance.V.RecycledMatData [i].textureData.RecycleMatData.PreservedID && !string.IsNullOrEmpty (nRecycleMatData.UsePreservedID)) {
					CanUseRecycleMat = true;
					MatDataAvailable = ComicBrowser.Instance.V.RecycledMatData [i];
				}
			}
		}



		// Registered before the first yield so the caller's L2D loops can index it by position.
		MatToLoad.Add (newImg);

		// Activate when recycle mat
		if (CanUseRecycleMat) {

			// While wait until preserved data is loaded
			while (!MatDataAvailable.isLoaded) {
				yield return null;
			}
			newImg.textureData = new TextureData (MatDataAvailable.textureData.tex, MatDataAvailable.textureData.MatID, MatDataAvailable.textureData.isAnimateMat);
			newImg.textureData.name = "Mat" + MatID.ToString ();
			newImg.textureData.L2D = MatDataAvailable.textureData.L2D;

			string[] SplitedRecycleMatRawData = RecycleMatRawData.Split (':');
			newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData [0];
			newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData [1];
			newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData [2];


			newImg.isLoaded = true;
		} else {
			// Only the wait before the download is applied here; the result is handled as soon as
			// the request completes.
			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}

			yield return www;
			// If www Error WithURL
			if (!string.IsNullOrEmpty (www.error)) {
				// Errors go to GetImg_Retry with this MatData; it rebuilds the request from
				// textureData.name.
				Debug.Log (www.error);
				StartCoroutine (GetImg_Retry (newImg));
			} else {
				Debug.Log ("GetImg Result" + www.text);
				// The flag is set before the type branches, so any reply without an error counts
				// as loaded whatever it contains.
				newImg.isLoaded = true;
				if (URL.Contains (".ogg")) {
					Debug.Log ("Load Audio Ogg : " + MatID.ToString () + "Done");
					newImg.textureData = new TextureData (EditorCore.EC.AudioIcon, MatID, true);
					newImg.textureData.audioClip = www.GetAudioClip (false, false);
					newImg.textureData.audioClip.name = MatID.ToString ();
				} else if (URL.Contains (".mp3")) {
					Debug.Log ("Load Audio Mp3 : " + MatID.ToString () + " Done");
					newImg.textureData = new TextureData (EditorCore.EC.AudioIcon, MatID, true);
					newImg.textureData.audioClip = www.GetAudioClip (false, false);
				} else if (URL.Contains (".moc")) {
					newImg.textureData.tex = EditorCore.EC.AudioIcon;
					newImg.textureData.MatID = MatID;
					newImg.textureData.name = "Mat" + MatID.ToString ();
					newImg.textureData.isAnimateMat = true;

					newImg.textureData.L2D.L2D_MocBytes = www.bytes;
				} else {

					if (ComicServer.instance.isClient) {
						if (ComicBrowser.Instance.LowQuality) {
							// The .jpg and other branches below run identical code;
							// LoadImageIntoTexture replaces the 2x2 size with the image size.
							Texture2D T = new Texture2D (2, 2, TextureFormat.DXT5, false);

							if (URL.Contains (".jpg")) {
								www.LoadImageIntoTexture (T);
								newImg.textureData.tex = T;
								newImg.textureData.SetProperties (MatID, isAnimateMat);
							} else {
								www.LoadImageIntoTexture (T);
								newImg.textureData.tex = T;
								newImg.textureData.SetProperties (MatID, isAnimateMat);
							}
						} else {
							// A new TextureData replaces the one holding the recycle values, which
							// is why they are applied again below.
							newImg.textureData = new TextureData (www.texture, MatID, isAnimateMat);
						}

					} else {

						newImg.textureData = new TextureData (www.texture, MatID, isAnimateMat);
					}

					// Add RecycleMatData To TextureData
					if (!string.IsNullOrEmpty (RecycleMatRawData)) {
						// Re-applies the three ':'-separated recycle values so this image can
						// itself be reused by a later material.
						string[] SplitedRecycleMatRawData = RecycleMatRawData.Split (':');
						newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData [0];
						newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData [1];
						newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData [2];
					}
				}
			}
		}
	}


	/// <summary>
	/// Gateway download of one L2D file; the result is handed to every MatData of both preload
	/// handlers through the matching L2D Add method, chosen by substrings of the file's URL.
	/// </summary>
	IEnumerator GetL2DData (string AID, string SID, string EID, string FileName)
	{
		Resources.UnloadUnusedAssets ();

		// Field 1 of the file name must parse as an integer; the MatData built from it is never
		// stored.
		int MatID = int.Parse (FileName.Split ('_') [1]);

		string pathPrefix;

		pathPrefix = "file://";

		string URL = ComicBrowser.Instance.URL + AID + "/" + SID + "/" + EID + "/" + FileName;
		string Location = AID + "/" + SID + "/" + EID + "/" + FileName;
		JsonData data = new JsonData ();
		data ["Location"] = Location;
		WWWForm form = new WWWForm ();
		int P = ComicServer.instance.CC.GetNextP ();
		string En = ComicServer.instance.CC.EncryptP_DefaultKey (data.ToJson (), P);
		form.AddField ("e", En);
		form.AddField ("p", P);
		// Same encrypted Location post as GetImg, with a new P for each file.
		WWW www = new WWW (ComicServer.instance.CurDownloadGateWay, form);

		MatData newImg = new MatData (URL);
		newImg.ID = MatID;

		yield return www;
		
		// An error or an empty reply ends the coroutine silently; the file stays unloaded until
		// RetryPreloadL2DDatas asks for it again.
		if (!string.IsNullOrEmpty (www.error) || www.bytes.Length == 0) {
			Debug.Log (www.error);
			yield break;
		}

		// Since && binds tighter than ||, the DS_Store test only qualifies the model.json check;
		// any URL containing _Model takes this branch. The same holds for each branch below.
		if (URL.Contains ("_Model") || URL.Contains ("model.json") && !URL.Contains("DS_Store")) {
			// The file is offered to every material of both ComicBrowser.Instance preload
			// handlers, not only this one, so whichever handler fetches it fills both.
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddModelFile (FileName, www.text);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddModelFile (FileName, www.text);
			}
		} else if (URL.Contains ("_Pose") || URL.Contains ("pose.json") && !URL.Contains("DS_Store")) {
			// Pose, motion, expression and physics files are passed as raw bytes, while model
			// files above are passed as text.
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPoseFile (FileName, www.bytes);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPoseFile (FileName, www.bytes);
			}
		} else if (URL.Contains ("_Motion") || URL.Contains("mtn") && !URL.Contains("DS_Store")) {

			// Motion files are recognised by _Motion or by mtn anywhere in the URL.
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddMotionFile (FileName, www.bytes);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddMotionFile (FileName, www.bytes);
			}
		} else if (URL.Contains ("_Expression") || URL.Contains ("exp.json") && !URL.Contains("DS_Store")) {
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddExpressionFile (FileName, www.bytes);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddExpressionFile (FileName, www.bytes);
			}
		} else if (URL.Contains ("_Physics") || URL.Contains ("physics.json") && !URL.Contains("DS_Store")) {
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPhysicsFile (FileName, www.bytes);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPhysicsFile (FileName, www.bytes);
			}
		} else {
			// Any URL that matches no other kind is decoded as an image and given to
			// AddPictureFile.
			Texture2D T = new Texture2D (8, 8, TextureFormat.DXT5, false);
			if (ComicServer.instance.isClient) {
				// Low quality decodes into DXT5 and compresses; otherwise ARGB32 is used. The
				// client and non-client branches do the same thing.
				if (ComicBrowser.Instance.LowQuality) {
					T = new Texture2D (8, 8, TextureFormat.DXT5, false);
					www.LoadImageIntoTexture (T);
					// Compress is called with the high-quality flag set.
					T.Compress (true);
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
				} else {
					T = new Texture2D (8, 8, TextureFormat.ARGB32, false);
					www.LoadImageIntoTexture (T);
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
				}

			} else {
				if (ComicBrowser.Instance.LowQuality) {
					T = new Texture2D (8, 8, TextureFormat.DXT5, false);
					www.LoadImageIntoTexture (T);
					T.Compress (true);
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
				} else {
					T = new Texture2D (8, 8, TextureFormat.ARGB32, false);
					www.LoadImageIntoTexture (T);
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
				}
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
			}
		}
	}

#pragma warning disable
	/// <summary>
	/// Plain GET variant of GetL2DData, used without a gateway and for offline paths; only a
	/// request error stops it, and the same URL-substring classification and distribution to both
	/// preload handlers follow.
	/// </summary>
	IEnumerator GetL2DData (string URL, string FileName)
	{
		Resources.UnloadUnusedAssets ();
		
		int MatID = int.Parse (FileName.Split ('_') [1]);
		
		Debug.Log (URL);
		// Field 1 of the name must parse as an integer before this point, or the coroutine throws
		// before any request.
		WWW www = new WWW (URL);

		MatData newImg = new MatData (URL);
		newImg.ID = MatID;

		yield return www;

		// Unlike the gateway overload, an empty reply is not rejected here.
		if (!string.IsNullOrEmpty (www.error)) {
			Debug.Log (www.error);
			yield break;
		}

		// The DS_Store test again binds only to the second substring check of each branch.
		if (URL.Contains ("_Model") || URL.Contains ("model.json") && !URL.Contains("DS_Store")) {
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddModelFile (FileName, www.text);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddModelFile (FileName, www.text);
			}
		} else if (URL.Contains ("_Pose") || URL.Contains ("pose.json") && !URL.Contains("DS_Store")) {
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPoseFile (FileName, www.bytes);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPoseFile (FileName, www.bytes);
			}
		} else if (URL.Contains ("_Motion") || URL.Contains("mtn") && !URL.Contains("DS_Store")) {
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddMotionFile (FileName, www.bytes);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddMotionFile (FileName, www.bytes);
			}
		} else if (URL.Contains ("_Expression") || URL.Contains ("exp.json") && !URL.Contains("DS_Store")) {
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddExpressionFile (FileName, www.bytes);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddExpressionFile (FileName, www.bytes);
			}
		} else if (URL.Contains ("_Physics") || URL.Contains ("physics.json") && !URL.Contains("DS_Store")) {
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPhysicsFile (FileName, www.bytes);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPhysicsFile (FileName, www.bytes);
			}
		} else {
			Texture2D T = new Texture2D (8, 8, TextureFormat.DXT5, false);
			if (ComicServer.instance.isClient) {
				if (ComicBrowser.Instance.LowQuality) {
					T = new Texture2D (8, 8, TextureFormat.DXT5, false);
					www.LoadImageIntoTexture (T);
					T.Compress (true);
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
				} else {
					T = new Texture2D (8, 8, TextureFormat.ARGB32, false);
					www.LoadImageIntoTexture (T);
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
				}

			} else {
				if (ComicBrowser.Instance.LowQuality) {
					T = new Texture2D (8, 8, TextureFormat.DXT5, false);
					www.LoadImageIntoTexture (T);
					T.Compress (true);
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
				} else {
					T = new Texture2D (8, 8, TextureFormat.ARGB32, false);
					www.LoadImageIntoTexture (T);
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
					for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
						ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
					}
				}
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler1.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler1.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
			}
			for (int i = 0; i < ComicBrowser.Instance.PreloadDataHandler2.MatToLoad.Count; i++) {
				ComicBrowser.Instance.PreloadDataHandler2.MatToLoad [i].textureData.L2D.AddPictureFile (FileName, T);
			}
		}
	}

	// If Normal Download is error try a re-procedure
	IEnumerator GetImg_Retry_Obselete (MatData retryMat)
	{
		// GET retry from CurFileURL under /Bookcase/, alternating with GetImg_Retry: each failure
		// raises the shared LoadMatFailedCount and hands the material to the other route until the
		// count passes 3.
		Resources.UnloadUnusedAssets ();

		// The file name comes from textureData.name, so it must still hold the downloaded file's
		// name when the retry runs.
		string Location = "/Bookcase/" + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
		                  + ComicBrowser.Instance.EpisodePID + "/" + retryMat.textureData.name;

		WWW www = new WWW (ComicServer.instance.CurFileURL + Location);
		yield return www;


		// Example with the count at 0: failures make it 1, 2 and 3, each starting the other retry;
		// the fourth makes it 4, sets FAILED and stops retrying. Failures of other materials add
		// to the same count.
		if (!string.IsNullOrEmpty (www.error)) {
			LoadMatFailedCount++;
			if (LoadMatFailedCount > 3) {
				Debug.Log ("show Failed Message");
				Phase = ViewerPhase.FAILED;
			} else {
				StartCoroutine_Auto (GetImg_Retry (retryMat));
			}
		} else if (isPreloader) {
			// The result is written only for a preloader, and only once the viewer reports the
			// frame has ended.
			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}

			retryMat.isLoaded = true;
			if (retryMat.URL.Contains (".ogg")) {
				retryMat.textureData.audioClip = www.GetAudioClip (false, false);
				retryMat.textureData.audioClip.name = retryMat.ID.ToString ();
			} else if (retryMat.URL.Contains (".mp3")) {
				retryMat.textureData.audioClip = www.GetAudioClip (false, false);
			} else {
				// On iPhone a fresh 16x16 PVRTC_RGB4 texture receives the image; elsewhere the
				// MatData's existing texture is loaded in place.
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					retryMat.textureData.tex = new Texture2D (16, 16, TextureFormat.PVRTC_RGB4, false);
				}
				www.LoadImageIntoTexture (retryMat.textureData.tex);
				// This route always compresses, while GetImg_Retry compresses only in low-quality
				// mode.
				retryMat.textureData.tex.Compress (true);
				retryMat.textureData.SetProperties (retryMat.ID, retryMat.textureData.isAnimateMat);
			}
		}
	}

	/// <summary>
	/// Gateway retry for one material: posts the encrypted Location built from textureData.name
	/// and, for a preloader, stores audio or a texture into the same MatData; errors raise the
	/// shared count and hand over to GetImg_Retry_Obselete.
	/// </summary>
	IEnumerator GetImg_Retry (MatData retryMat)
	{
		Resources.UnloadUnusedAssets ();
		Debug.Log ("StartReLoading : " + retryMat.textureData.name);

		// The path is built from textureData.name, which GetImg sets to the file name.
		string Location = ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/"
		                              + ComicBrowser.Instance.EpisodePID + "/" + retryMat.textureData.name;
		JsonData data = new JsonData ();
		data ["Location"] = Location;
		WWWForm form = new WWWForm ();
		int P = ComicServer.instance.CC.GetNextP ();
		string En = ComicServer.instance.CC.EncryptP_DefaultKey (data.ToJson (), P);
		form.AddField ("e", En);
		form.AddField ("p", P);

		// The request goes to CurDownloadGateWay with a new P, like the first attempt in GetImg.
		WWW www = new WWW (ComicServer.instance.CurDownloadGateWay, form);
		yield return www;


		// Shares the failure rule with GetImg_Retry_Obselete: more than 3 failures in total set
		// FAILED.
		if (!string.IsNullOrEmpty (www.error)) {
			LoadMatFailedCount++;
			if (LoadMatFailedCount > 3) {
				Debug.Log ("show Failed Message");
				Phase = ViewerPhase.FAILED;
			} else {
				// The other route is tried next, so the two retry coroutines alternate until one
				// succeeds or the limit is reached.
				StartCoroutine_Auto (GetImg_Retry_Obselete (retryMat));
			}
		} else if (isPreloader) {
			// Nothing is written unless this handler is a preloader; without that flag a
			// successful retry leaves the MatData not loaded.
			while (!ComicBrowser.Instance.V.isFrameEnded) {
				yield return null;
			}
			Debug.Log ("GetImg Result" + www.text);
			retryMat.isLoaded = true;
			// Audio is chosen by the MatData's stored URL, not by the reply, and both audio kinds
			// use GetAudioClip without an explicit type.
			if (retryMat.URL.Contains (".ogg")) {
				retryMat.textureData.audioClip = www.GetAudioClip (false, false);
				retryMat.textureData.audioClip.name = retryMat.ID.ToString ();
			} else if (retryMat.URL.Contains (".mp3")) {
				retryMat.textureData.audioClip = www.GetAudioClip (false, false);
			} else {
				//300픽셀 이하의 데이터 - 오류다.다시요청.
				if (www.texture.GetRawTextureData().Length != 192) {
					// On iPhone the image is loaded into a new 16x16 PVRTC_RGB4 texture; elsewhere
					// into the existing one.
					if (Application.platform == RuntimePlatform.IPhonePlayer) {
						retryMat.textureData.tex = new Texture2D (16, 16, TextureFormat.PVRTC_RGB4, false);
					}
					www.LoadImageIntoTexture (retryMat.textureData.tex);
					if (ComicBrowser.Instance.LowQuality) {
						retryMat.textureData.tex.Compress (true);
					}
					retryMat.textureData.SetProperties (retryMat.ID, retryMat.textureData.isAnimateMat);
				} else {
					// Reached when the decoded raw data is exactly 192 bytes; it is counted like a
					// network error and the same route is retried rather than the other one.
					LoadMatFailedCount++;
					if (LoadMatFailedCount > 3) {
						Debug.Log ("show Failed Message");
						Phase = ViewerPhase.FAILED;
					} else {
						StartCoroutine_Auto (GetImg_Retry (retryMat));
					}
				}
			}
		}
	}
	#endregion


	#region Utils

	/// <summary>
	/// Counts exact opening tags of the given name anywhere in the block, nested ones included.
	/// Example: "&lt;AniMat&gt;..&lt;/AniMat&gt;&lt;AniMat&gt;..&lt;/AniMat&gt;" gives 2, since
	/// closing tags do not match and a tag with attributes such as &lt;AniMat id="1"&gt; is not
	/// counted.
	/// </summary>
	public int GetCountOf (string block, string key)
	{
		// The key goes into the pattern unescaped, which works because the tag names used here are
		// plain letters and underscores.
		key = "<" + key + ">";
		MatchCollection mc = null;
		Regex r = new Regex (key);
		mc = r.Matches (block);
		// A block with no such tag gives 0, so the caller's loop does not run.
		return mc.Count;
	}

	#endregion
}
