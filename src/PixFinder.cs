/*
 * Runs an immediate-mode (OnGUI) image browser over the local drives. Start fills RootsDrive from
 * the logical drives, and OnGUI draws a drive window and a folder/file window whose clicks call
 * LoadDir. LoadDir lists subfolders and .jpg/.png files, records the folder in the UsedDir history
 * and starts a coroutine chain. That chain loads previews one file at a time into PreviewPix,
 * which runs index-parallel to FileNames. Clicking a loaded preview copies it into PixDatas
 * through ReadImg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Text;

public class PixFinder : MonoBehaviour
{
    Encoding U;
    public string DirectoryString = "C:\\Documents and Settings\\Administrator\\My Documents\\Corona Projects\\K - NoNet 00\\";
    public List<string> RootsDrive;
    public Rect windowRect;
    public Rect PreviewRect;
    public Rect FileDirRect;
    public GUISkin Skin;

    public Vector2 vSbarValueR;
    public Vector2 hSbarValue;
    public Vector2 hSbarValuePix;
    public Vector2 hSbarValuePre;

    DirectoryInfo DI;
    public List<string> FileNames;
    public List<string> DirNames;
    /// <summary>
    /// Navigation history, in which the last entry is the folder on screen.
    /// </summary>
    public List<string> UsedDir;
    /// <summary>
    /// Kept at the same length and order as FileNames, so index i refers to the same file in both
    /// lists.
    /// </summary>
    public List<PreviewData> PreviewPix;
    public List<string> ImportedFileNames;
    /// <summary>
    /// Joined directly with DirectoryString and a file name: "file:/" + "D:\Pics\" + "a.jpg" gives
    /// "file:/D:\Pics\a.jpg".
    /// </summary>
    private string pathPrefix = "file:/";// windows use this
    string fullURL;
    public List<PixData> PixDatas;
    [Serializable]
    public class PixData
    {
        public string FileName;
        public string FilePath;
        public string FileFormat = ".jpg";
        public Texture2D Tex;
        public int MatID;
        public int Block;
        public bool isVisible;
        public PixData(string FN, string PF, Texture2D T)
        {
            FileName = FN;
            FilePath = PF;
            Tex = T;
        }
    }
    [Serializable]
    public class PreviewData
    {
        public string FileName;
        public string FilePath;
        public Texture2D Tex;
        public bool Loaded;
        public bool ReadyToLoad;
        public PreviewData()
        {
        }
    }
    public bool ShowFinder = true;
    /// <summary>
    /// Index into FileNames of the preview the coroutine chain is loading.
    /// </summary>
    int LoadPreviewIndex;
    // Use this for initialization
    void Start()
    {
        // Entries are appended to the serialized RootsDrive list rather than replacing it.
        foreach (string s in Directory.GetLogicalDrives())
        {
            RootsDrive.Add(s);
            Debug.Log(s);
        }
    }
    void Update()
    {
        
    }

    private void OnGUI()
    {
        if (ShowFinder)
        {
            GUI.skin = Skin;
            // Both rects are rebuilt each frame from the screen width, so the file window sits to
            // the right of the drive window.
            windowRect = new Rect(Screen.width * 0.05f, 100, 125, 400);
            windowRect = GUI.Window(999, windowRect, RootWindow, string.Empty);

            FileDirRect = new Rect(windowRect.x + windowRect.width, windowRect.y, 610, 600);
            FileDirRect = GUI.Window(998, FileDirRect, FileDirWindow, string.Empty);
            GUI.BringWindowToFront(999);
            GUI.BringWindowToFront(998);
        }
    }
    private void RootWindow(int windowID)
    {
        // Content height grows 40 px per drive plus 50, matching the 40 px button spacing.
        vSbarValueR = GUI.BeginScrollView(new Rect(30, 40, 80, 300), vSbarValueR, new Rect(0, 0, 40, (RootsDrive.Count * 40) + 50));
        for (int i = 0; i < RootsDrive.Count; i++)
        {
            if (GUI.Button(new Rect(0, 40 * i, 40, 28), RootsDrive[i]))
            {
                // Choosing a drive restarts the history, so Back cannot return to folders visited
                // before it.
                UsedDir.Clear();
                LoadDir(RootsDrive[i]);
            }
        }
        GUI.EndScrollView();
        GUI.DragWindow();
    }
    private void FileDirWindow(int windowID)
    {
        GUI.SetNextControlName("DirText");
        DirectoryString = GUI.TextField(new Rect(20, 30, 300, 50), DirectoryString);
        if (GUI.Button(new Rect(400, 30, 60, 28), "Back"))
        {
            // Example: with history [C:\, C:\A\, C:\A\B\], LoadDir on C:\A\ appends it again,
            // giving four entries. The two removals then leave [C:\, C:\A\]. At least two entries
            // are needed.
            if (UsedDir.Count > 1)
            {
                LoadDir(UsedDir[(UsedDir.Count - 2)]);
                UsedDir.RemoveAt(UsedDir.Count - 1);
                UsedDir.RemoveAt(UsedDir.Count - 1);
            }
        }

        // Begin and End of this scroll view are guarded by the same test and must stay paired.
        if (DirNames.Count > 0)
        {
            hSbarValue = GUI.BeginScrollView(new Rect(25, 60, 562, 165), hSbarValue, new Rect(0, 0, 545,((DirNames.Count / 5) * 40) + 50));
        }
        int columni = 0;
        for (int i = 0; i < DirNames.Count; i++)
        {
            int Layer = 0;
            // Five buttons per row: i = 7 gives Layer 1 and column 2, so the button sits at (220,
            // 60).
            Layer = i / 5;
            columni = i - (Layer * 5);

            if (GUI.Button(new Rect(20 + (columni * 100), 20 + (Layer * 40), 90, 30), DirNames[i]))
            {
                // Moves into the clicked folder, keeping the trailing separator that preview paths
                // rely on.
                LoadDir(Path.Combine(DirectoryString, DirNames[i]) + Path.DirectorySeparatorChar);
            }
        }
        if (DirNames.Count > 0)
        {
            GUI.EndScrollView();
        }
        // (Count + 4) / 5 is the row count rounded up, at 140 px per row. Six files give two rows
        // and a content height of 330.
        hSbarValuePix = GUI.BeginScrollView(new Rect(25, 228, 562, 300), hSbarValuePix, new Rect(0, 0, 545, (((FileNames.Count + 4) / 5) * 140) + 50));
        columni = 0;
        for (int i = 0; i < FileNames.Count; i++)
        {
            int Layer = 0;
            Layer = i / 5;
            columni = i - (Layer * 5);

            // A file whose preview has not arrived shows a plain name button on a 100 px row step.
            // Loaded ones show the image on 140 px rows.
            if (PreviewPix[i].Loaded == false)
            {
                GUI.skin = Skin;
                if (GUI.Button(new Rect(20 + (columni * 100), 20 + (Layer * 100), 90, 30), FileNames[i]))
                {
                }
            }
            else if (PreviewPix[i].Loaded == true)
            {
                // Loaded previews draw with the default skin and a black caption. Skin is restored
                // before the Cancel button is drawn.
                GUI.skin = null;
                GUI.color = Color.black;
                GUI.Label(new Rect(20 + (columni * 100), 110 + (Layer * 140), 90, 25), PreviewPix[i].FileName);
                GUI.color = Color.white;
                if (GUI.Button(new Rect(20 + (columni * 100), 20 + (Layer * 140), 90, 90), PreviewPix[i].Tex))
                {
                    ReadImg(PreviewPix[i]);
                    PreviewPix[i].ReadyToLoad = false;
                    LoadImg2Frame();
                }
            }
        }
        GUI.EndScrollView();

        GUI.skin = Skin;
        if (GUI.Button(new Rect(500, 540, 90, 30), "Cancel"))
        {
            // Hides both windows, and OnGUI then draws nothing until ShowFinder is set again.
            ShowFinder = false;
        }
        GUI.DragWindow();
    }
    private void LoadDir(string direction)
    {
        DI = new DirectoryInfo(direction);
        FileInfo[] finfo;
        DirectoryInfo[] dinfo;
        // Listing is done before any state changes. An unreadable folder is logged and returns,
        // leaving the previous listing, path and history in place.
        try
        {
            finfo = DI.GetFiles();
            dinfo = DI.GetDirectories();
        }
        catch (IOException e)
        {
            Debug.Log(e.Message);
            return;
        }
        catch (UnauthorizedAccessException e)
        {
            Debug.Log(e.Message);
            return;
        }
        DirectoryString = direction;
        UsedDir.Add(DirectoryString);

        DirNames.Clear();
        FileNames.Clear();
        PreviewPix.Clear();
        foreach (DirectoryInfo d in dinfo)
        {
            // Folders whose attributes include Hidden are left out.
            if (d.Attributes.ToString().Contains("Hidden") == false)
            {
                DirNames.Add(d.Name);
            }
        }
        foreach (FileInfo f in finfo)
        {

            // Extensions are compared exactly, so only lowercase .jpg and .png files are listed,
            // each with an empty PreviewData at the same index.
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
        // Stopping the running chain before restarting at index 0 keeps an old coroutine from
        // writing into the rebuilt lists.
        StopAllCoroutines();
        LoadPreviewIndex = 0;
        if (FileNames.Count > 0)
        {
            StartCoroutine(LoadPreviewImg());
        }
    }
    IEnumerator LoadPreviewImg()
    {
        Resources.UnloadUnusedAssets();
        // Relies on DirectoryString ending with a separator, as the folder-click path in
        // FileDirWindow ensures.
        fullURL = pathPrefix + DirectoryString + FileNames[LoadPreviewIndex];
        WWW www = new WWW(fullURL);
        yield return www;

        Texture2D T = www.texture;
        PreviewPix[LoadPreviewIndex].Loaded = true;
        PreviewPix[LoadPreviewIndex].Tex = T;
        PreviewPix[LoadPreviewIndex].FilePath = fullURL;
        PreviewPix[LoadPreviewIndex].FileName = FileNames[LoadPreviewIndex];

        float W = www.texture.width;
        float H = www.texture.height;
        Debug.Log(W + "+" + H);

        // Each coroutine loads one file, then after 0.3 s starts a fresh coroutine for the next
        // index. Previews therefore arrive one by one until the last file.
        if ((LoadPreviewIndex + 1) < FileNames.Count)
        {
            LoadPreviewIndex += 1;
            yield return new WaitForSeconds(0.3f);
            StartCoroutine(LoadPreviewImg());
        }
    }
    public void ReadImg(PreviewData PreData)
    {
	    PixData pixData = new PixData(PreData.FileName, PreData.FilePath, PreData.Tex);
        Debug.Log(pixData.FileName);
        // FileFormat stays .jpg unless ".png" appears anywhere in the path.
        if (pixData.FilePath != null && pixData.FilePath.Contains(".png") == true)
        {
            pixData.FileFormat = ".png";
        }
        PixDatas.Add(pixData);

        float W = pixData.Tex.width;
        float H = pixData.Tex.height;
        Debug.Log(W + "+" + H);
    }
    public void LoadImg2Frame()
    {
    }
}
