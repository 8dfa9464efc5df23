/*
 * A file browser panel that lists drives and folders and, for the selected material type, shows
 * preview buttons for matching files in the current folder. Start builds the drive buttons and
 * hides the panel. GotoRoot, GotoPath and LastDirBack all feed LoadDir, which destroys the old
 * buttons, records history in UsedDir, fills the parallel FileNames and PreviewPix lists and
 * starts one preview coroutine for the type. Each coroutine loads the file at LoadPreviewIndex,
 * makes a button, then advances the index and starts itself again. OnEnable rescans when the type
 * changed, and CancleFinder returns to the calling screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;


public class PictureFinder : SingletonMonoBehaviour<PictureFinder> {

	public MatType TargetMatType;
	/// <summary>
	/// Type used by the last loading pass; OnEnable compares it with TargetMatType to decide
	/// whether the folder must be rescanned.
	/// </summary>
	public MatType curMatType;
	/// <summary>
	/// When a story, episode or portrait target is set, image listing is limited to .jpg, and
	/// CancleFinder uses these targets to pick the screen to return to.
	/// </summary>
	public StoryData TargetStoryData;
	public EpisodeData TargetEpisodeData;
	public UnityEngine.UI.Image TargetPortrait;
	public EditorMaterial TargetReplaceMat;
	public List<string> RootsDrive;
	/// <summary>
	/// FileNames and PreviewPix are parallel lists: entry i of each describes the same file, and
	/// both are indexed by LoadPreviewIndex.
	/// </summary>
	public List<string> FileNames;
	public List<string> DirNames;
	/// <summary>
	/// Navigation history; its last element is the folder currently shown.
	/// </summary>
	public List<string> UsedDir;
	public string curPath;
	public List<PreviewData> PreviewPix;
	public List<LoaderPreviewBtn> PreviewBtns;

	public static PictureFinder PF;
	public List<FolderBtn> folderBtns = new List<FolderBtn>();
	string pathPrefix = "file://";
	public Texture2D AudioIcon;
	public Texture2D L2DCharaIcon;
	public Texture2D L2DPoseIcon;
	public Texture2D L2DExpressionIcon;
	public Texture2D L2DMotionIcon;
	public FolderBtn RootBtnPrefab;
	public FolderBtn folderBtnPrefab;
	public LoaderPreviewBtn previewBtn;
	public RectTransform RootDriveRect;
	public RectTransform PathRect;
	public RectTransform PixRect;
	public InputField PathField;
	DirectoryInfo directoryInfo;
	/// <summary>
	/// Index of the file the running preview coroutine is working on.
	/// </summary>
	int LoadPreviewIndex;
	void Start(){
		PF = gameObject.GetComponent<PictureFinder>();
		// Drives are listed only when none were set in the Inspector.
		if(RootsDrive.Count == 0){
			var DriveLetters = Directory.GetLogicalDrives();
			foreach (string str in DriveLetters){
				RootsDrive.Add(str);
			}
			for(int i = 0; i < RootsDrive.Count; i++){
				FolderBtn RDBtn = Instantiate(RootBtnPrefab);
				RDBtn.text.text = RootsDrive[i].ToString();
				RDBtn.Path = RootsDrive[i].ToString();
				RDBtn.transform.SetParent(RootDriveRect.transform);
				// Buttons stack downward 45 units apart, e.g. i = 2 sits at y = -100. From the
				// eighth drive (i = 7) on, the container grows: 320 + (7-6)*45 = 365.
				RDBtn.transform.localPosition = new Vector3(0,-10-(i*45),0);
				RDBtn.Btn.image.rectTransform.sizeDelta = new Vector2(100,30);
				if(i > 6){
					RootDriveRect.sizeDelta = new Vector2(160,320 + ((i-6)*45));
				}
			}
			SetLanguage();
		}
		// The panel starts hidden; showing it later runs OnEnable.
		gameObject.SetActive(false);
	}
	void SetLanguage(){
	}
	public void GotoRoot(string rootPath){
		Debug.Log("pressRoot : " + rootPath);
		curPath = rootPath;
		PathField.text = rootPath;
		// Clearing history makes the chosen root the first entry, so LastDirBack cannot go above
		// it.
		UsedDir.Clear();
		LoadDir(rootPath);
	}
	public void GotoPath(string dirPath){
		Debug.Log("pressPath : " + dirPath);
		PathField.text = dirPath;
		LoadDir(dirPath);
	}
	/// <summary>
	/// Needs at least two entries. It drops the current folder and loads the previous one, which
	/// LoadDir does not re-add because it already ends the history. E.g. [C:\, C:\a, C:\a\b]
	/// becomes [C:\, C:\a], and C:\a is loaded.
	/// </summary>
	public void LastDirBack(){
		if(UsedDir.Count < 2){return;}
		UsedDir.RemoveAt(UsedDir.Count - 1);
		GotoPath(UsedDir[UsedDir.Count - 1]);
	}
	public void LoadDir(string path){
		if(string.IsNullOrEmpty(path)) {return;}
		if(path == "//"){return;}
		Debug.Log("Load Path "+path);
		curPath = path;
		// Stops any preview chain from the previous folder before the lists it indexes are cleared
		// below.
		StopAllCoroutines();
		List<FolderBtn> DeleteFolderBtns = new List<FolderBtn>();

		foreach (FolderBtn F in folderBtns) {
			DeleteFolderBtns.Add(F);
		}
		folderBtns.Clear();
		
		foreach (LoaderPreviewBtn p in PreviewBtns) {
			Destroy(p.gameObject);
		}
		PreviewBtns.Clear();
		LoadPreviewIndex = 0;

		foreach(FolderBtn F in DeleteFolderBtns){
			Destroy(F.gameObject);
		}

		directoryInfo = new DirectoryInfo(curPath);

		// A folder is appended only when it differs from the last entry, so reloading the same
		// folder does not grow the history.
		if (UsedDir.Count > 0) {
			if (UsedDir[UsedDir.Count - 1] != curPath) {
				UsedDir.Add (curPath);
			}
		}
		else {
			UsedDir.Add (curPath);
		}

		FileInfo[] Files = directoryInfo.GetFiles();
		DirectoryInfo[] Directes = directoryInfo.GetDirectories();
		DirNames.Clear();
		FileNames.Clear();
		PreviewPix.Clear();

		for(int i = 0; i < Directes.Length; i++){
			DirectoryInfo _dir = Directes[i];
			// Hidden directories are skipped by testing the attribute flags' text for "Hidden".
			if(_dir.Attributes.ToString().Contains("Hidden") == false) {
				DirNames.Add (_dir.Name);
				FolderBtn FB = Instantiate(folderBtnPrefab);
				FB.text.text = _dir.Name;
				FB.transform.parent = PathRect.transform;
				FB.Path = _dir.FullName;
				folderBtns.Add(FB);
			}
		}

		// Folder buttons form a grid of 5 columns, 100 apart, with rows 45 apart. E.g. i = 7 gives
		// x = 200, layer 1, y = -90. From layer 3 the container grows 45 per row, so layer 4 gives
		// height 135 + 90 = 225.
		for(int i = 0; i < DirNames.Count; i++){
			int layer = 0;
			if(Directes.Length > 4){
				layer = i / 5;
			}
			Vector2 V = new Vector2((i % 5)*100,-45-(layer*45));
			folderBtns[i].Btn.image.rectTransform.anchoredPosition = V;
			folderBtns[i].Btn.image.rectTransform.sizeDelta = new Vector2(80,30);
			Debug.Log(i.ToString() + "::" + layer.ToString() + "::" + folderBtns[i].text.text);
			if(layer > 2){
				PathRect.sizeDelta = new Vector2(470,135 + ((layer-2)*45));
			}else{
				PathRect.anchoredPosition = new Vector2(-245,68);
				PathRect.sizeDelta = new Vector2(470,135);
			}
		}
		// For image types, .jpg files (any case) are always listed; .png only when no story,
		// episode or portrait target is set.
		if(TargetMatType == MatType.Image || TargetMatType == MatType.Portrait || TargetMatType == MatType.StoryCover || TargetMatType == MatType.EpisodeCover) {
			foreach (FileInfo file in Files) {
				if (file.Extension.ToLower() == ".jpg"){
					FileNames.Add (file.Name);
					PreviewData PD = new PreviewData();
					PD.FileSize = (int)file.Length;
					PreviewPix.Add (PD);
				}else if(file.Extension.ToLower() == ".png" && TargetStoryData == null && TargetEpisodeData == null && TargetPortrait == null){
					FileNames.Add (file.Name);
					PreviewData PD = new PreviewData();
					PD.FileSize = (int)file.Length;
					PreviewPix.Add (PD);
				}
			}
			LoadPreviewIndex = 0;
			if(PreviewPix.Count > 0){
				StartCoroutine(LoadPreviewImg());
			}
		} else if (TargetMatType == MatType.Audio || TargetMatType == MatType.BGM) {
			string divide = "//";
			foreach (FileInfo file in Files) {
				if(file.Extension.ToLower() == ".ogg" && (int)file.Length < 5000000){
					Debug.Log(file.FullName);
					Debug.Log(file.DirectoryName);
					string mp3Name = file.Name;
					mp3Name = mp3Name.Replace(file.Extension,".mp3");
					FileInfo mp3File = new FileInfo(file.DirectoryName + divide + mp3Name);
					if(mp3File.Exists && mp3File.Length < 5000000){
						FileNames.Add (file.Name);
						PreviewData PD = new PreviewData();
						PD.FileSize = (int)file.Length;
						PreviewPix.Add (PD);
					}else{
						mp3Name = mp3Name.Replace(file.Extension,".MP3");
						mp3File = new FileInfo(file.DirectoryName + divide + mp3Name);
						if(mp3File.Exists && mp3File.Length < 5000000){
							FileNames.Add (file.Name);
							PreviewData PD = new PreviewData();
							PreviewPix.Add (PD);
						}
					}
				}
			}
			LoadPreviewIndex = 0;
			if(PreviewPix.Count > 0){
				StartCoroutine(LoadPreviewAudio());
			}
		}else if (TargetMatType == MatType.L2D_Character) {
			string divide = "//";
			foreach (FileInfo file in Files) {
				if(file.Extension == ".moc"){
					Debug.Log (file.FullName);
					Debug.Log (file.DirectoryName);
					string nyanFlie = file.Name;
					if(File.Exists(file.DirectoryName + divide + nyanFlie)){
						FileNames.Add (file.Name);
						PreviewData PD = new PreviewData();
						PreviewPix.Add (PD);
					}
				}
			}
			LoadPreviewIndex = 0;
			if(PreviewPix.Count > 0){
				StartCoroutine(LoadPreviewL2DChara());
			}
		}
	}
	/// <summary>
	/// Reads the moc file's bytes through WWW and stores them on the entry's L2D_Data, using
	/// L2DCharaIcon as the thumbnail. It then scans the sibling subfolders: "expressions" and
	/// "motions" add entries of those kinds, and every other subfolder contributes its .png files
	/// as textures. Files in the moc's own folder whose names contain .model.json, .physics.json or
	/// .pose.json are added to the matching lists.
	/// </summary>
	IEnumerator LoadPreviewL2DChara(){
		Resources.UnloadUnusedAssets();
		curMatType = TargetMatType;
		string loadImgUrl = string.Empty;
		Debug.Log("LoadPreviewIndex : " + LoadPreviewIndex.ToString());
		loadImgUrl = pathPrefix;
		FileInfo Temp = new FileInfo(Path.Combine(curPath,FileNames[LoadPreviewIndex]));
		loadImgUrl += Temp;

		WWW www = new WWW(loadImgUrl);
		yield return www;

		PreviewPix[LoadPreviewIndex].Loaded = true;
		PreviewPix[LoadPreviewIndex].Tex = L2DCharaIcon;
		PreviewPix[LoadPreviewIndex].FilePath = loadImgUrl;
		PreviewPix[LoadPreviewIndex].FileName = FileNames[LoadPreviewIndex];

		float W = L2DCharaIcon.width;
		float H = L2DCharaIcon.height;

		Debug.Log ("Load : " + PreviewPix[LoadPreviewIndex].FileName);

		bool canCreatPreveiw = true;

		// Compares by reference. If a button already holds this PreviewData, nothing is created
		// and the chain stops here.
		for (int i = 0; i < PreviewBtns.Count; i++) {
			if (PreviewPix[LoadPreviewIndex] == PreviewBtns[i].previewData) {canCreatPreveiw = false;}
		}


		if(canCreatPreveiw){

			PreviewPix[LoadPreviewIndex].m_sprite = Sprite.Create(PreviewPix[LoadPreviewIndex].Tex, new Rect(0,0,W,H), Vector2.zero);

			LoaderPreviewBtn nPreviewBtn = Instantiate(previewBtn);
			nPreviewBtn.transform.parent = PixRect.transform;
			nPreviewBtn.btn.image.sprite = PreviewPix[LoadPreviewIndex].m_sprite;
			nPreviewBtn.btn.image.rectTransform.sizeDelta = new Vector2(80,80);
			nPreviewBtn.previewData = PreviewPix[LoadPreviewIndex];
			nPreviewBtn.text.text = string.Empty;
			nPreviewBtn.FileName.text = PreviewPix[LoadPreviewIndex].FileName;
            nPreviewBtn.previewData.L2D_Data.L2D_MocBytes = www.bytes;
			nPreviewBtn.MatType = curMatType;
			
			PreviewBtns.Add(nPreviewBtn);
			for(int i = 0 ; i < Temp.Directory.GetDirectories().Length ; i++){
				Debug.Log(Temp.Directory.GetDirectories()[i].Name);
				if(Temp.Directory.GetDirectories()[i].Name == "expressions"){
					DirectoryInfo ExpressionDir = Temp.Directory.GetDirectories()[i];
					for(int j = 0; j < ExpressionDir.GetFiles().Length ; j++){
						if(ExpressionDir.GetFiles()[j].Extension != ".DS_Store"){
							L2DTextFile nTF = new L2DTextFile(ExpressionDir.GetFiles()[j]);
							nPreviewBtn.previewData.L2D_Data.ExpressionFilePath.Add(nTF);
						}
					}
                }else if(Temp.Directory.GetDirectories()[i].Name == "motions"){
                    DirectoryInfo MotionDir = Temp.Directory.GetDirectories()[i];
                    for(int j = 0; j < MotionDir.GetFiles().Length ; j++){
                        if(MotionDir.GetFiles()[j].Extension != ".DS_Store"){
                            L2DTextFile nTF = new L2DTextFile(MotionDir.GetFiles()[j]);
                            nPreviewBtn.previewData.L2D_Data.MotionFilePath.Add(nTF);
                        }
                    }
				}else{
					DirectoryInfo PicturesDir = Temp.Directory.GetDirectories()[i];
					for(int j = 0; j < PicturesDir.GetFiles().Length ; j++){
						if(PicturesDir.GetFiles()[j].Extension == ".png"){
							Debug.Log("Add : " + PicturesDir.GetFiles()[j].Name);
							L2DTextureFile nTF = new L2DTextureFile(PicturesDir.GetFiles()[j]);
							// Textures are read from disk only when ComicServer.instance.isClient
							// is false; otherwise the entry is added without reading the file.
							// Each read yields, so the coroutine pauses once per texture.
							if(ComicServer.instance.isClient == false){
								www = new WWW("file://" + PicturesDir.GetFiles()[j].FullName);

								yield return www;

								nTF.Texture = www.texture;
								nTF.FileName = PicturesDir.GetFiles()[j].Name;
							}
							nPreviewBtn.previewData.L2D_Data.PictureFilePath.Add(nTF);
						}
					}
				}
			} 
			FileInfo[] TempFiles = Temp.Directory.GetFiles();
			for(int i = 0; i < TempFiles.Length ; i++)
			{
				Debug.Log (TempFiles[i].Name);
				if(TempFiles[i].Name.Contains(".model.json")){
					L2DTextFile nTF = new L2DTextFile(TempFiles[i]);
					nPreviewBtn.previewData.L2D_Data.ModelFilePath.Add(nTF);
				}else if(TempFiles[i].Name.Contains(".physics.json")){
					L2DTextFile nTF = new L2DTextFile(TempFiles[i]);
					nPreviewBtn.previewData.L2D_Data.PhysicsFilePath.Add(nTF);
				}
				else if(TempFiles[i].Name.Contains(".pose.json")){
					L2DTextFile nTF = new L2DTextFile(TempFiles[i]);
					nPreviewBtn.previewData.L2D_Data.PoseFilePath.Add(nTF);
				}
			} 
			// Previews use 4 columns 128 apart. E.g. index 5 of 6 files gives x = 128, layer 1, y
			// = -128.
			int Layer = 0;
			if(PreviewPix.Count > 4){
				Layer = LoadPreviewIndex / 4;
			}
			Vector2 V2 = new Vector2((float)(LoadPreviewIndex % 4) * 128,0 - (Layer*128));
			nPreviewBtn.btn.image.rectTransform.anchoredPosition = V2;
			
			// The next coroutine starts only if this was not the last file and the next entry's
			// FilePath differs from this one's.
			if(LoadPreviewIndex + 1 != FileNames.Count){
				LoadPreviewIndex ++;
				Debug.Log (LoadPreviewIndex.ToString() + ":" + FileNames.Count.ToString());
				if(PreviewPix[LoadPreviewIndex].FilePath != PreviewPix[LoadPreviewIndex - 1].FilePath){
					StartCoroutine(LoadPreviewL2DChara());
				}
			}
			// Height stays 390 for the first two rows and grows 128 per extra row, e.g. layer 3
			// gives 518.
			if(Layer < 2){
				PixRect.sizeDelta = new Vector2(0,390);
			}else{
				PixRect.sizeDelta = new Vector2(0,390 + ((Layer-2)*128));
			}
		}
	}
	/// <summary>
	/// Same flow as the L2D loader, with AudioIcon as the thumbnail. GetAudioClip(false, true)
	/// requests a non-3D, streamed clip.
	/// </summary>
	IEnumerator LoadPreviewAudio(){
		Resources.UnloadUnusedAssets();
		curMatType = TargetMatType;
		
		string loadImgUrl = string.Empty;
		Debug.Log("LoadPreviewIndex : " + LoadPreviewIndex.ToString());
		loadImgUrl = pathPrefix + Path.Combine(curPath, FileNames[LoadPreviewIndex]);
		
		WWW www = new WWW(loadImgUrl);
		Debug.Log(loadImgUrl);
		yield return www;
		PreviewPix[LoadPreviewIndex].Loaded = true;
		PreviewPix[LoadPreviewIndex].Tex = AudioIcon;
		PreviewPix[LoadPreviewIndex].Sound = www.GetAudioClip(false,true);
		PreviewPix[LoadPreviewIndex].FilePath = loadImgUrl;
		PreviewPix[LoadPreviewIndex].FileName = FileNames[LoadPreviewIndex];
		
		
		float W = AudioIcon.width;
		float H = AudioIcon.height;

		Debug.Log (PreviewPix[LoadPreviewIndex].FileName);

		bool canCreatPreveiw = true;
		
		for (int i = 0; i < PreviewBtns.Count; i++) {
			if (PreviewPix[LoadPreviewIndex] == PreviewBtns[i].previewData) {canCreatPreveiw = false;}
		}
		
		
		if(canCreatPreveiw){
			PreviewPix[LoadPreviewIndex].m_sprite = Sprite.Create(PreviewPix[LoadPreviewIndex].Tex, new Rect(0,0,W,H), Vector2.zero);
			
			LoaderPreviewBtn nPreviewBtn = Instantiate(previewBtn);
			nPreviewBtn.transform.parent = PixRect.transform;
			nPreviewBtn.btn.image.sprite = PreviewPix[LoadPreviewIndex].m_sprite;
			nPreviewBtn.btn.image.rectTransform.sizeDelta = new Vector2(80,80);
			nPreviewBtn.previewData = PreviewPix[LoadPreviewIndex];
			nPreviewBtn.text.text = string.Empty;
			nPreviewBtn.FileName.text = PreviewPix[LoadPreviewIndex].FileName;
			nPreviewBtn.MatType = curMatType;
			PreviewBtns.Add(nPreviewBtn);

			int Layer = 0;
			if(PreviewPix.Count > 4){
				Layer = LoadPreviewIndex / 4;
			}
			Vector2 V2 = new Vector2((float)(LoadPreviewIndex % 4) * 128,0 - (Layer*128));
			nPreviewBtn.btn.image.rectTransform.anchoredPosition = V2;
			
			if(LoadPreviewIndex + 1 != FileNames.Count){
				LoadPreviewIndex ++;
				Debug.Log (LoadPreviewIndex.ToString() + ":" + FileNames.Count.ToString());
				if(PreviewPix[LoadPreviewIndex].FilePath != PreviewPix[LoadPreviewIndex - 1].FilePath){
					StartCoroutine(LoadPreviewAudio());
				}
			}
			if(Layer < 2){
				PixRect.sizeDelta = new Vector2(0,390);
			}else{
				PixRect.sizeDelta = new Vector2(0,390 + ((Layer-2)*128));
			}
		}
	}
	IEnumerator LoadPreviewImg(){
		Resources.UnloadUnusedAssets();
		curMatType = TargetMatType;

		string loadImgUrl = string.Empty;
		Debug.Log("LoadPreviewIndex : " + LoadPreviewIndex.ToString());
		loadImgUrl = pathPrefix + Path.Combine(curPath, FileNames[LoadPreviewIndex]);
		Debug.Log(loadImgUrl);
		WWW www = new WWW(loadImgUrl);
		yield return www;
		Texture2D T = www.texture;
		PreviewPix[LoadPreviewIndex].FileSize = www.size;
		PreviewPix[LoadPreviewIndex].Loaded = true;
		PreviewPix[LoadPreviewIndex].Tex = T;
		PreviewPix[LoadPreviewIndex].FilePath = www.url;
		PreviewPix[LoadPreviewIndex].FileName = FileNames[LoadPreviewIndex];
		
		
		float W = www.texture.width;
		float H = www.texture.height;

		bool canCreatPreveiw = true;

		for (int i = 0; i < PreviewBtns.Count; i++) {
			if (PreviewPix[LoadPreviewIndex] == PreviewBtns[i].previewData) {canCreatPreveiw = false;}
		}


		if(canCreatPreveiw){
            PreviewPix[LoadPreviewIndex].m_sprite = Sprite.Create(PreviewPix[LoadPreviewIndex].Tex, new Rect(0,0,W,H), Vector2.zero);

			LoaderPreviewBtn nPreviewBtn = Instantiate(previewBtn);
			nPreviewBtn.transform.parent = PixRect.transform;
			nPreviewBtn.btn.image.sprite = PreviewPix[LoadPreviewIndex].m_sprite;
			nPreviewBtn.btn.image.rectTransform.sizeDelta = new Vector2(100,100);
		        // Fits the image into 100x100 while keeping its shape: 400x200 gives 100x50,
		        // 200x400 gives 50x100, and a square stays 100x100.
		        float aspect = 1.0f;
		        if(W > H)
		        {
		                aspect =  H /   W ;
		                nPreviewBtn.btn.image.rectTransform.sizeDelta = new Vector2(100,100*aspect);
		        }
		        else if(H > W)
		        {
		                aspect = W / H  ;
                        nPreviewBtn.btn.image.rectTransform.sizeDelta = new Vector2(100*aspect, 100);
		        }
			nPreviewBtn.previewData = PreviewPix[LoadPreviewIndex];
			nPreviewBtn.text.text = string.Empty;
			nPreviewBtn.FileName.text = PreviewPix[LoadPreviewIndex].FileName;
			nPreviewBtn.MatType = curMatType;
			PreviewBtns.Add(nPreviewBtn);
				
			int Layer = 0;
			if(PreviewPix.Count > 4){
				Layer = LoadPreviewIndex / 4;
			}
			Vector2 V2 = new Vector2((float)(LoadPreviewIndex % 4) * 128,0 - (Layer*128));
			nPreviewBtn.btn.image.rectTransform.anchoredPosition = V2;
			
			if(LoadPreviewIndex + 1 != FileNames.Count){
				LoadPreviewIndex ++;
				Debug.Log (LoadPreviewIndex.ToString() + "/" + FileNames.Count.ToString());
				StartCoroutine(LoadPreviewImg());
			}
			if(Layer < 2){
				PixRect.sizeDelta = new Vector2(0,390);
			}else{
				PixRect.sizeDelta = new Vector2(0,390 + ((Layer-2)*128));
			}
		}
	}

	/// <summary>
	/// Replaces every occurrence and is case-sensitive: "a.ogg" becomes "a.mp3", but "a.OGG" is
	/// unchanged.
	/// </summary>
	public static string oggToMp3(string oggName){
		oggName = oggName.Replace(".ogg",".mp3");
		return oggName;
	}

	public static string Mp3ToOgg(string mp3Name){
		mp3Name = mp3Name.Replace(".mp3",".ogg");
		return mp3Name;
	}

	/// <summary>
	/// Resets the editor's target IDs to -1, then returns to the project manager when an episode or
	/// story target is set, to the login screen for a portrait, and otherwise to the frame canvas.
	/// It then hides this panel and clears all targets so the next opening starts empty.
	/// </summary>
	public void CancleFinder(){
		EditorCore.TargetAniMatID = -1;
		EditorCore.TargetMatToAnimateID = -1;
		EditorCore.EC.BGM_Editor.IndexToReplace = -1;
		if(TargetEpisodeData != null) {
			ProjectManager.PM.gameObject.SetActive(true);
			EditorCore.EC.mFrameCanvas.SetActive(false);
		}else if(TargetStoryData != null){
			ProjectManager.PM.gameObject.SetActive(true);
			EditorCore.EC.mFrameCanvas.SetActive(false);
		}else if(TargetMatType == MatType.Portrait){
			LoginSystem.Instance.gameObject.SetActive(true);
		}else{
			EditorCore.EC.mFrameCanvas.SetActive(true);
		}
		EditorCore.Instance().PF.gameObject.SetActive(false);
		TargetReplaceMat = null;
		TargetPortrait = null;
		TargetStoryData = null;
		TargetEpisodeData = null;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	void OnEnable(){
		// Rescans only when the type changed. If curPath is still empty, LoadDir returns at once.
		if(curMatType != TargetMatType){
			curMatType = TargetMatType;
			LoadDir(curPath);
		}
		if(EditorCore.EC != null){
			EditorCore.EC.mFrameCanvas.SetActive(false);
		}
	}

	/// <summary>
	/// Returns true as soon as any character has a code of 128 or above; returns false for an empty
	/// string or pure ASCII. E.g. "abc" gives false, while "aé" gives true at index 1.
	/// </summary>
	public bool IsChina(string CString)
	{
		bool BoolValue = false;
		for (int i = 0; i < CString.Length; i++)
		{
			if (Convert.ToInt32(Convert.ToChar(CString.Substring(i, 1))) < Convert.ToInt32(Convert.ToChar(128)))
			{
				BoolValue = false;
			}
			else
			{
				return BoolValue = true;
			}
		}
		return BoolValue;
	}
}
