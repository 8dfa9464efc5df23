/*
 * Builds a uGUI folder and image browser: Start makes a button per logical drive, and GotoRoot,
 * GotoPath and LastDirBack all route through LoadDir. LoadDir destroys the previous folder and
 * preview buttons, lays out visible subfolders as FolderBtn instances in a grid, and collects
 * .jpg/.png names. A coroutine chain then loads each image, turns it into a sprite and adds a
 * LoaderPreviewBtn to a four-column grid. FileNames and PreviewPix stay index-parallel, and
 * UsedDir holds the visited paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using UnityEngine.UI;


public class ProjectFinder : MonoBehaviour
{
    public List<string> RootsDrive;
    public List<PreviewData> PreviewPix;
    public List<LoaderPreviewBtn> PreviewBtns;


    public List<FolderBtn> folderBtns = new List<FolderBtn>();
    public FolderBtn RootBtnPrefab;
    public FolderBtn folderBtnPrefab;
    public LoaderPreviewBtn previewBtn;
    public RectTransform RootDriveRect;
    public RectTransform PathRect;
    public RectTransform PixRect;
    public InputField PathField;
    public List<string> FileNames;
    public List<string> DirNames;
    public List<string> UsedDir;

    private DirectoryInfo directoryInfo;
    private int LoadPreviewIndex;
    private string pathPrefix = "file://"; // windows use "file://"
    public string curPath;
    public static PictureFinder PF;
    void Start()
    {
        PF = this.gameObject.GetComponent<PictureFinder>();
        foreach (string s in Directory.GetLogicalDrives())
        {
            RootsDrive.Add(s);
        }

        for (int i = 0; i < RootsDrive.Count; i++)
        {
            FolderBtn pFolderBtn = Instantiate(RootBtnPrefab);
            pFolderBtn.text.text = RootsDrive[i].ToString();
            pFolderBtn.Path = RootsDrive[i].ToString();
            pFolderBtn.transform.parent = RootDriveRect.transform;
            // Drive buttons stack 45 px apart, starting at y = -10.
            pFolderBtn.transform.localPosition = new Vector3(0, -10 - i * 45, 0);
            pFolderBtn.Btn.image.rectTransform.sizeDelta = new Vector2(100, 30);
            // Height grows 45 px for each drive after the seventh: i = 7 gives 365 and i = 8 gives
            // 410.
            if (i > 6)
            {
                RootDriveRect.sizeDelta = new Vector2(160, 320 + (i - 6) * 45);
            }
        }
    }
    public void GotoRoot(string rootPath)
    {
        Debug.Log("pressRoot : " + rootPath);
        PathField.text = rootPath;
        LoadDir(rootPath);
    }
    public void GotoPath(string dirPath)
    {
        Debug.Log("pressRoot : " + dirPath);
        PathField.text = dirPath;
        LoadDir(dirPath);

    }
    public void LastDirBack()
    {
        // Example: [C:\, C:\A] drops C:\A and reloads C:\, and LoadDir sees C:\ already last so it
        // does not add it again. A single entry stays put.
        if (UsedDir.Count > 1)
        {
            UsedDir.RemoveAt(UsedDir.Count-1);
            GotoPath(UsedDir[UsedDir.Count-1]);
        }
    } 
    public void LoadDir(string path)
    {
        Debug.Log("Load Path " + path);
        // Stops the preview chain first, so it cannot add buttons for the folder being left.
        StopAllCoroutines();
        // Buttons are collected and the list cleared before destruction. Destroy only takes effect
        // at the end of the frame.
        List<FolderBtn> DestroyList = new List<FolderBtn>();
        foreach (FolderBtn d in folderBtns)
        {
            DestroyList.Add(d);
        }
        folderBtns.Clear();

        foreach(LoaderPreviewBtn lbtn in PreviewBtns)
        {
            Destroy(lbtn.gameObject);
        }
        PreviewBtns.Clear();
        LoadPreviewIndex = 0;

        foreach(FolderBtn f in DestroyList)
        {
            Destroy(f.gameObject);
        }

        directoryInfo = new DirectoryInfo(path);
        // Normalizes to exactly one trailing separator: "D:\Pics" and "D:\Pics\" both become
        // "D:\Pics\". The preview URL relies on this.
        curPath = directoryInfo.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // History skips an entry equal to the last one, comparing the raw path rather than
        // curPath. Reloading the same path, as LastDirBack does, therefore adds nothing.
        if (UsedDir.Count > 0)
        {
            if (UsedDir[(UsedDir.Count - 1)] != path)
            {
                UsedDir.Add(path);
            }
        }
        else
        {
            UsedDir.Add(path);
        }
        FileInfo[] finfo = directoryInfo.GetFiles();
        DirectoryInfo[] dinfo = directoryInfo.GetDirectories();

        DirNames.Clear();
        FileNames.Clear();
        PreviewPix.Clear();
        int i = 0;
        for(i = 0;i < dinfo.Length; i++)
        {
            DirectoryInfo d = dinfo[i];
            if (d.Attributes.ToString().Contains("Hidden") == false)
            {
                DirNames.Add(d.Name);

                FolderBtn FolderBtnPrefab = Instantiate(folderBtnPrefab);
                FolderBtnPrefab.text.text = d.Name;
                FolderBtnPrefab.transform.parent = PathRect.transform;
                FolderBtnPrefab.Path = d.FullName;
                folderBtns.Add(FolderBtnPrefab);
            }
        }
        for (i = 0; i < DirNames.Count; i++)
        {
            int Layer = 0;
            // Rows are five wide, 100 px apart, starting 45 px down: i = 7 gives Layer 1 at (200,
            // -90). Layer is only computed when the folder has more than four subfolders, hidden
            // ones included.
            if(dinfo.Length > 4)
            {
                Layer = i / 5;
            }
		    
            Vector2 V21 = new Vector2((i % 5) * 100, -45 - (Layer * 45));
            folderBtns[i].Btn.image.rectTransform.anchoredPosition = new Vector3(V21.x,V21.y);
            folderBtns[i].Btn.image.rectTransform.sizeDelta = new Vector2(80,30);
            Debug.Log(i.ToString() + "::" + Layer.ToString() + "::" + folderBtns[i].text.text);
            // PathRect holds three rows at 135 px and grows 45 px per extra row, so Layer 3 gives
            // 180. Otherwise its position and size are reset.
            if(Layer> 2)
            {
                PathRect.sizeDelta = new Vector2(470, 135 + (Layer - 2) * 45);
            }
            else
            {
                PathRect.anchoredPosition = new Vector2(-245, 68);
                PathRect.sizeDelta = new Vector2(470,135);
			}            
        }
        foreach (FileInfo f in finfo)
        {

            // Exact lowercase extension match. Each listed file gets a new PreviewData at the same
            // index.
            if (f.Extension == ".jpg")
            {
                FileNames.Add(f.Name);
                PreviewData PreData = new PreviewData();
                PreviewPix.Add(PreData);
            }
            if (f.Extension == ".png")
            {
                FileNames.Add(f.Name);
                PreviewData PreData = new PreviewData();
                PreviewPix.Add(PreData);
            }
        }
        if (FileNames.Count > 0)
        {
            StartCoroutine(LoadPreviewImg());
        }
    }
    IEnumerator LoadPreviewImg()
    {

        Resources.UnloadUnusedAssets();
        string loadImgUrl = string.Empty;
        // curPath holds the folder just loaded with a trailing separator, so the file name is
        // appended directly.
        loadImgUrl = pathPrefix + curPath + FileNames[LoadPreviewIndex];
        WWW www = new WWW(loadImgUrl);
        yield return www;

        Texture2D T = www.texture;
        PreviewPix[LoadPreviewIndex].Loaded = true;
        PreviewPix[LoadPreviewIndex].Tex = T;
        PreviewPix[LoadPreviewIndex].FilePath = loadImgUrl;
        PreviewPix[LoadPreviewIndex].FileName = FileNames[LoadPreviewIndex];

        float W = www.texture.width;
        float H = www.texture.height;
        Debug.Log(PreviewPix[LoadPreviewIndex].FileName);
        bool canCreatPreveiw = true;
        int PreBtnCheck = 0;
        // Skips making a second button for a PreviewData that already has one.
        for (PreBtnCheck = 0; PreBtnCheck < PreviewBtns.Count; PreBtnCheck++)
        {
            if (PreviewPix[LoadPreviewIndex] == PreviewBtns[PreBtnCheck].previewData)
            {
                canCreatPreveiw = false;
            }
        }
        if(canCreatPreveiw)
        {
            // The sprite covers the full texture, with its pivot at the bottom-left corner.
            PreviewPix[LoadPreviewIndex].m_sprite = Sprite.Create(PreviewPix[LoadPreviewIndex].Tex, new Rect(0, 0, W, H), new Vector2(0.0f, 0.0f));
            LoaderPreviewBtn nPreviewBtn = Instantiate(previewBtn);
            nPreviewBtn.transform.parent = PixRect.transform;
            nPreviewBtn.btn.image.sprite = PreviewPix[LoadPreviewIndex].m_sprite;
            nPreviewBtn.btn.image.rectTransform.sizeDelta = new Vector2(100, 100);
		    nPreviewBtn.previewData = PreviewPix[LoadPreviewIndex];
            nPreviewBtn.text.text = string.Empty;

            PreviewBtns.Add(nPreviewBtn);
            int Layer = 0;
            // Four previews per row, 128 px apart: index 9 goes to column 1, row 2, at (128,
            // -256).
            if(PreviewPix.Count > 4)
            {
                Layer = LoadPreviewIndex / 4;
            }
            Vector2 V2 = new Vector2((LoadPreviewIndex % 4) * 128, 0 - (Layer * 128));
            nPreviewBtn.btn.image.rectTransform.anchoredPosition = new Vector3(V2.x, V2.y);

            // The next load starts only from inside this branch, and only while the next entry's
            // FilePath differs from the one just loaded. The last index ends the chain, and there
            // is no wait between loads.
            if ((LoadPreviewIndex + 1) != FileNames.Count)
            {
                LoadPreviewIndex += 1;
                Debug.Log(LoadPreviewIndex.ToString()+":"+ FileNames.Count.ToString());
                if (PreviewPix[LoadPreviewIndex].FilePath != PreviewPix[LoadPreviewIndex - 1].FilePath)
                {
                    StartCoroutine(LoadPreviewImg());
                }
            }
            // PixRect stays at 390 px through Layer 2 and grows 128 px per row beyond it, so Layer
            // 3 gives 518.
            if (Layer < 2)
            {
                PixRect.sizeDelta = new Vector2(0, 390);
            }
            else
            {
                PixRect.sizeDelta = new Vector2(0, 390 + (Layer - 2) * 128);
            }
        }

    }
    // Update is called once per frame
    void Update()
    {

    }
}
