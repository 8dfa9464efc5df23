/*
 * Drives a comic-episode editor scene. It holds the ordered list of EditorFrame panels, keeps each
 * FrameID equal to its list index, and every Update lays the frames out and hides the ones
 * scrolled out of view. Preview mode swaps the frame canvas for a preview canvas and hands one
 * frame's XML to Comic's current viewer; replay, previous and next step through Frames from
 * CurPreviewFrameID. Saving joins every frame's command XML, writes it and the episode metadata
 * into a Temp folder, writes a DIR.TXT file list there, and then moves Temp into place as the
 * episode folder. The static fields (EC, FrameCanvas, the Target indices and TargetMaterial) are
 * read here to decide which frame and material receive new materials and commands.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.Linq;


public class EditorCore : MonoBehaviour {

	/// <summary>
	/// Chooses the Update branch: when true, Tab+Return reloads scene 0 and the frame layout and
	/// culling code is skipped.
	/// </summary>
	public bool isClient = false;
	/// <summary>
	/// Static target indices. AddAniMaterialToMaterial reads TargetMatToAnimateID and sets it back
	/// to -1 after use, so -1 is the no-target value.
	/// </summary>
	static public int TargetAniMatID = -1;
	static public int TargetMatToAnimateID = -1;
	
	static public int TargetL2DMatID = -1;
	static public int TargetMatToL2DID = -1;
	
	
	/// <summary>
	/// Index into Frames that AddMaterialToFrame and AddAniMaterialToMaterial write into;
	/// AddMaterialToFrame adds frames until this index exists.
	/// </summary>
	static public int TargetFrame;
	/// <summary>
	/// Material that SetFX appends commands to; it must be assigned before SetFX is called.
	/// </summary>
	static public MatNCommand TargetMaterial;

    static public int MatHeight = 160;

	/// <summary>
	/// Ordered editor frames. ArrangeFrames keeps Frames[i].FrameID == i. Update indexes the last
	/// element every frame and BackToEpisodeList indexes Frames[0], so DeleteFrame keeps the list
	/// non-empty.
	/// </summary>
	public List<EditorFrame> Frames;
	public EditorFrame FramePrefab;
	public RectTransform ScrollRect;
	public CommandNodeBtn EdittingCmdBtn;

	/// <summary>
	/// Set in Start. Static code and other classes reach the editor through it, so it is null
	/// before Start runs.
	/// </summary>
	static public EditorCore EC;
	public FXEditor FXeditor;
	public PictureFinder PF;

	/// <summary>
	/// Static copy of mFrameCanvas, made in Start so static-context code can toggle the frame
	/// canvas.
	/// </summary>
	static public GameObject FrameCanvas;
	public GameObject mFrameCanvas;
	public GameObject PreviewCanvas;
    public Image PreviewBar;
	public Text TitleText;
	public Button AddFrameBtn;

	public bool InPreview = false;
	/// <summary>
	/// Index into Frames of the frame being previewed. Only StartPreview assigns it in this class,
	/// and replay, previous and next step from it.
	/// </summary>
	public int CurPreviewFrameID;

    public TopPlane topPlane;

    public Texture2D AudioIcon;

	public Scrollbar FrameScrollBar;

    public ColorPicker ColorPicker;

    public BGM_Editor BGM_Editor;

    /// <summary>
    /// Editor language code, in the three-letter form that LanguageStringForClient_Editor returns.
    /// </summary>
    static public string Language = "ENG";
    public string UserLanguage = string.Empty;

    /// <summary>
    /// Gates the extra logging in AddMaterialToFrame.
    /// </summary>
    static public bool DebugMode = true;
    /// <summary>
    /// CurAID, CurStoryName and CurProjectName build the on-disk layout
    /// Application.dataPath/ACProject/CurAID/CurStoryName/CurProjectName. During a save, a Temp
    /// folder sits beside the project folder.
    /// </summary>
    public string CurAID = string.Empty;
    public string CurStoryName = "newStory";
    public string CurProjectName = "newProject";

    /// <summary>
    /// When true, Update deactivates frames scrolled out of view; when false, it reactivates all of
    /// them.
    /// </summary>
    public bool DrawcallSavingMode = true;

    void Start()
    {
        // EC and FrameCanvas must be set here before any static caller uses them.
        EC = gameObject.GetComponent<EditorCore>();
        FrameCanvas = mFrameCanvas;
        // DOTween is set to recycle tweens, with room for 500 tweeners and 10 sequences.
        // AddFrame's scrollbar tween uses the Linear default set next.
        DG.Tweening.DOTween.Init(recycleAllByDefault: true, useSafeMode: true, logBehaviour: DG.Tweening.LogBehaviour.Verbose).SetCapacity(500, 10);
        DG.Tweening.DOTween.defaultEaseType = DG.Tweening.Ease.Linear;
    }
	static public EditorCore Instance()
	{
		return EC;	
	}
    public void OpenBGM_System()
    {
        BGM_Editor.gameObject.SetActive(true);
    }
    public void CloseBGM_System()
    {
        BGM_Editor.gameObject.SetActive(false);
    }

    static public void ResetEditorLanguage()
    {
        // FindObjectsOfType returns only active objects. Texts and sprites on inactive GameObjects
        // keep their old language until they are applied again.
        LocalizationText[] texts = GameObject.FindObjectsOfType<LocalizationText>();
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].ApplyLanguage();
        }
        LocalizationSprite[] sprites = GameObject.FindObjectsOfType<LocalizationSprite>();
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].ApplyLanguage();
        }
    }
    /// <summary>
    /// Maps an editor code, locale or language name to the server's locale string; anything not
    /// recognised becomes en-us. Branches are tested in order, so "Chinese" matches the zh-tw
    /// branch first and returns zh-tw. zh-cn is returned only for "CHS" or "zh-cn".
    /// </summary>
    static public string LanguageStringForServer(string input)
    {
        Debug.Log(input);
        if (input == "ENG" || input == "en-us" || input == "English")
        {
            return "en-us";
        }
        else if (input == "JPN" || input == "ja-jp" || input == "Japanese")
        {
            return "ja-jp";
        }
        else if (input == "CHT" || input == "zh-tw" || input == "Chinese" || input == "ChineseTraditional")
        {
            return "zh-tw";
        }
        else if (input == "FRA" || input == "fr-fr" || input == "French")
        {
            return "fr-fr";
        }
        else if (input == "THA" || input == "th-th" || input == "Thai")
        {
            return "th-th";
        }
        else if (input == "KOR" || input == "ko-kr" || input == "Korean")
        {
            return "ko-kr";
        }
        else if (input == "CHS" || input == "zh-cn" || input == "Chinese")
        {
            return "zh-cn";
        }
        else
        {
            return "en-us";
        }
    }

    /// <summary>
    /// Maps to the three-letter editor codes. Only codes and locales are recognised, not language
    /// names, so "Japanese" falls through to ENG, as does any unknown input.
    /// </summary>
    static public string LanguageStringForClient_Editor(string input)
    {
        if (input == "ENG" || input == "en-us")
        {
            return "ENG";
        }
        else if (input == "JPN" || input == "ja-jp")
        {
            return "JPN";
        }
        else if (input == "CHT" || input == "zh-tw")
        {
            return "CHT";
        }
        else if (input == "FRA" || input == "fr-fr")
        {
            return "FRA";
        }
        else if (input == "THA" || input == "th-th")
        {
            return "THA";
        }
        else if (input == "KOR" || input == "ko-kr")
        {
            return "KOR";
        }
        else if (input == "CHS" || input == "zh-cn")
        {
            return "CHS";
        }
        else
        {
            return "ENG";
        }

    }


	/// <summary>
	/// Enters preview: hides the frame canvas, shows the top plane and the preview canvas, clears
	/// the viewer stage and gives the viewer the frame's XML. The XML root must be a Frame element,
	/// because child::Frame is selected from the document node.
	/// </summary>
	public void StartPreview(string XMLString,int FrameID)
    {
        Debug.Log("StartPreview");
		InPreview = true;
        topPlane.gameObject.SetActive(true);
		PreviewCanvas.SetActive(true);
		FrameCanvas.SetActive(false);
		
        Comic.comic.GetCurViewer().CleanStage(true);
		
		XmlDocument MyDoc = new XmlDocument();
		// With no resolver, the parser does not load external DTDs or entities that the XML refers
		// to.
		MyDoc.XmlResolver = null;
		MyDoc.LoadXml(XMLString);
		
        Comic.comic.GetCurViewer().SetXML(MyDoc.SelectSingleNode("child::Frame"));
        Comic.comic.GetCurViewer().isPreview = true;
        CurPreviewFrameID = FrameID;
    }
	/// <summary>
	/// Previews Frames[CurPreviewFrameID] again; previous and next make the same call on a
	/// neighbouring index.
	/// </summary>
	public void PreviewReplay()
    {
		Frames[CurPreviewFrameID].PreviewThisFrame();
	}
    public void PreviewPrevPage()
    {
		// At index 0 there is no previous frame, so the call does nothing.
		if(CurPreviewFrameID > 0)
		{
			Frames[CurPreviewFrameID -1].PreviewThisFrame();
		}
	}
    public void PreviewNextPage()
    {
		// Does nothing on the last frame or outside preview mode.
		if(CurPreviewFrameID < Frames.Count - 1 && InPreview)
		{
            // When the viewer has a fade-out pending, the fade starts and the page turn waits one
            // second through the coroutine overload, so the next frame begins after the fade.
            // Otherwise the page turns at once.
            if (Comic.comic.GetCurViewer().planeFadeOutData.shouldWork)
            {
                Comic.comic.GetCurViewer().FadeInOnOut();
                Debug.LogWarning("ShouldFadeOut");
                StartCoroutine(PreviewNextPage(1f));
            }
            else
            {
                Frames[CurPreviewFrameID + 1].PreviewThisFrame();
                SoundSystem.StopAllSound();
            }
		}
	}
    public void ChangeAutoNextValue(bool val)
    {
        Comic.comic.GetCurViewer().AutoNext = val;
    }
    /// <summary>
    /// Delayed page turn. It reads CurPreviewFrameID after the wait, and StopAllCoroutines in
    /// EndPreview cancels it if preview ends first.
    /// </summary>
    public IEnumerator PreviewNextPage(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
		SoundSystem.StopAllSound();
		
        Frames[CurPreviewFrameID + 1].PreviewThisFrame();
    }
    public void PreviewFromFirstPage()
    {
		Frames[0].PreviewThisFrame();
    }
    /// <summary>
    /// Makes the preview bar fully visible. Children are matched by component. A Button child has
    /// its Image and its first child's Text recoloured. A Toggle child has its own image, plus the
    /// Image and Text at grandchild indices 0 and 1, recoloured. Other children are left alone, and
    /// a Button or Toggle child without that layout throws.
    /// </summary>
    public void ShowPreviewBar()
    {
        PreviewBar.color = new Color(0, 0, 0, 0.8f);
        for (int i = 0; i < PreviewBar.transform.childCount; i++)
        {
            if (PreviewBar.transform.GetChild(i).GetComponent<Button>())
            {
                PreviewBar.transform.GetChild(i).GetComponent<Image>().color = Color.white;
                PreviewBar.transform.GetChild(i).GetChild(0).GetComponent<Text>().color = Color.black;
            }
            else if (PreviewBar.transform.GetChild(i).GetComponent<Toggle>())
            {
                PreviewBar.transform.GetChild(i).GetComponent<Toggle>().image.color = Color.white;
                PreviewBar.transform.GetChild(i).GetChild(0).GetChild(0).GetComponent<Image>().color = Color.white;
                PreviewBar.transform.GetChild(i).GetChild(0).GetChild(1).GetComponent<Text>().color = Color.white;
            }
        }
    }
    public void HidePreviewBar()
    {
        // Same child walk as ShowPreviewBar, but the background drops to 20% opacity and every
        // control graphic becomes fully transparent.
        PreviewBar.color = new Color(0, 0, 0, 0.2f);
        for (int i = 0; i < PreviewBar.transform.childCount; i++)
        {
            if (PreviewBar.transform.GetChild(i).GetComponent<Button>())
            {
                PreviewBar.transform.GetChild(i).GetComponent<Image>().color = Color.clear;
                PreviewBar.transform.GetChild(i).GetChild(0).GetComponent<Text>().color = Color.clear;
            }
            else if (PreviewBar.transform.GetChild(i).GetComponent<Toggle>())
            {
                PreviewBar.transform.GetChild(i).GetComponent<Toggle>().image.color = Color.clear;
                PreviewBar.transform.GetChild(i).GetChild(0).GetChild(0).GetComponent<Image>().color = Color.clear;
                PreviewBar.transform.GetChild(i).GetChild(0).GetChild(1).GetComponent<Text>().color = Color.clear;
            }
        }
    }
    /// <summary>
    /// Leaves preview and resets audio. StopAllCoroutines at the end also cancels a pending delayed
    /// PreviewNextPage.
    /// </summary>
    public void EndPreview()
    {
		InPreview = false;
        Comic.comic.GetCurViewer().CleanStage(true);
        Comic.comic.GetCurViewer().BGMs.Clear();

		PreviewCanvas.SetActive(false);
		FrameCanvas.SetActive(true);
        SoundSystem.StopAllSound();

        // Together with clearing the viewer's BGM list above, this resets the BGM state so the
        // next preview starts with no music carried over.
        SoundSystem.Instance.StopAllBGM();
        SoundSystem.Instance.BGM_AudioSourceWithVolume.Clear();
        SoundSystem.Instance.ResetBGMs();

        StopAllCoroutines();
    }
    /// <summary>
    /// Trades FrameID values with the frame above, then ArrangeFrames sorts by FrameID to reorder
    /// the list. Example: moving index 2 sets Frames[1].FrameID to 2 and Frames[2].FrameID to 1,
    /// and the sort swaps their places. This relies on FrameID equalling the list index on entry.
    /// </summary>
    public void MoveFrameUp(int FrameID)
    {
        if (FrameID == 0)
        {
            return;
        }
		EditorFrame temp = Frames[FrameID];
        Frames[FrameID - 1].FrameID++;
        temp.FrameID--;
        Frames[FrameID] = temp;
        ArrangeFrames();
    }
    /// <summary>
    /// Mirror of MoveFrameUp. The last frame cannot move down; otherwise the frame below trades
    /// FrameID with this one before the re-sort.
    /// </summary>
    public void MoveFrameDown(int FrameID)
    {
        if (FrameID >= Frames.Count - 1)
        {
            return;
        }
		EditorFrame temp = Frames[FrameID];
        Frames[FrameID + 1].FrameID--;
        temp.FrameID++;
        Frames[FrameID] = temp;
        ArrangeFrames();
    }
	/// <summary>
	/// Appends a new frame at the end of Frames, with FrameID equal to its new index. The scrollbar
	/// is nudged to 0.05 and then tweened to 0 over 0.3 seconds.
	/// </summary>
	public void AddFrame()
    {
		EditorFrame NewFrame = Instantiate(FramePrefab) as EditorFrame;
		NewFrame.RectTrans.SetParent(ScrollRect.transform);
		// Width 0 and height 125 in sizeDelta. Update reads this height to place the add button
		// and size the scroll content.
		NewFrame.RectTrans.sizeDelta = new Vector2(0,125);
        FrameScrollBar.value = 0.05f;

		Frames.Add(NewFrame);
        NewFrame.FrameID = Frames.Count-1;
        NewFrame.CanBeArranged = true;
		NewFrame.RectTrans.anchoredPosition = new Vector2(0,0);

		DG.Tweening.DOTween.To(
			()=> FrameScrollBar.value,x=> FrameScrollBar.value = x,0,0.3f);
    }
    /// <summary>
    /// Removes the frame whose FrameID matches, then renumbers; the FrameID must belong to a frame
    /// in the list. If that was the last frame a fresh one is added, so Frames never stays empty,
    /// which Update depends on.
    /// </summary>
    public void DeleteFrame(int FrameID)
    {
		EditorFrame TargetFrame = null;
		for(int i=0;i<Frames.Count;i++)
		{
            if (Frames[i].FrameID == FrameID)
            {
                TargetFrame = Frames[i];
            }
		}
		Frames.Remove(TargetFrame);
		Destroy(TargetFrame.gameObject);
		ArrangeFrames();

        if (Frames.Count == 0)
        {
			AddFrame();
        }
		
		ArrangeFrames();
    }
	/// <summary>
	/// Sorts by FrameID and renumbers to 0..Count-1, pushing each new index into the frame's
	/// materials. Example: IDs 0, 2, 1 sort to 0, 1, 2; after ID 1 is deleted from 0, 1, 2, the
	/// remaining 0, 2 become 0, 1. Every frame is reactivated, and only the first frame's position
	/// is reset here.
	/// </summary>
	void ArrangeFrames()
	{
        Frames.Sort(delegate(EditorFrame s1, EditorFrame s2) { return s1.FrameID.CompareTo(s2.FrameID); });
		for(int i=0;i<Frames.Count;i++)
		{
			Frames[i].FrameID = i;
            Frames[i].SetMatsNewFrameID(i);
            Frames[i].gameObject.SetActive(true); 

            if (i == 0)
            {
                Frames[i].RectTrans.anchoredPosition = Vector2.zero;
            }
		}
	}
    /// <summary>
    /// Save pipeline: build the EpisodeData XML, write it and the metadata into Temp, then move
    /// Temp in as the episode folder. Order matters: CreateXML needs all frame commands built, and
    /// ReplaceEpisodeFolderWithTemp lists the files that CreateXML wrote.
    /// </summary>
    public void SaveProject()
    {
        string ProjectString = "<EpisodeData>";
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Saving Episode", false, 2);

        // FR is the Temp folder checked at the end of the save; OMG is the file that receives
        // errors from frame command building.
        DirectoryInfo FR = new DirectoryInfo(Application.dataPath + "/ACProject/" + CurAID + "/" + EditorCore.EC.CurStoryName + "/Temp/");
        FileInfo OMG = new FileInfo(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/BetterExist.txt");

        // An exception from any frame's command building is written to BetterExist.txt, and saving
        // goes on with the frames built so far.
        try
        {
            for (int i = 0; i < Frames.Count; i++)
            {
                SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Weaving command :" + i.ToString() + "/" + Frames.Count, false, 2);
                string InputString = Frames[i].CreateFrameCommand(true);
                ProjectString += InputString;
            }
        }
        catch (Exception lo)
        {
            StreamWriter writer = OMG.CreateText();
            writer.Write(lo.ToString());
            writer.Close();
        }
        ProjectString += "</EpisodeData>";
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("XML created", false, 2);
        CreateXML(ProjectString);
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Start Replaceing", false, 2);
        ReplaceEpisodeFolderWithTemp();
        // After a successful move Temp no longer exists. If it is still here the move did not take
        // place, and Temp is deleted so the next save starts from an empty folder.
        if (FR.Exists == false)
        {
            Debug.Log("Temp don't exist");
        }
        else
        {
            Debug.Log("Temp exist");
            DeleteDirectory(FR.FullName);
        }
    }
    /// <summary>
    /// Writes the episode XML to Temp/EpisiodeData.xml and the metadata to Temp/EpData.xml,
    /// replacing existing files. FileInfo.CreateText does not create directories, so the Temp
    /// folder must already exist.
    /// </summary>
    void CreateXML(string ProjectString)
    {
        Debug.Log(Application.streamingAssetsPath);
        
        // EpisiodeData.xml is the name ReadCurXML reads back from the project folder once Temp has
        // been moved there.
        FileInfo CMD = new FileInfo(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/Temp/EpisiodeData.xml");
        StreamWriter CW;
        FileInfo EpData = new FileInfo(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/Temp/EpData.xml");
        StreamWriter EW;
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Creating TempFolder", false, 2);
        if (CMD.Exists == false)
        {
            CW = CMD.CreateText();
        }
        else
        {
            CMD.Delete();
            CW = CMD.CreateText();
        }
        CW.Write(ProjectString);
        CW.Close();
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Apply Recycling Data", false, 2);
        
        // Runs after EpisiodeData.xml is written, so its path rewrite of in-memory materials is
        // not in the file written by this call.
        ApplyRecyclingData(ProjectString);
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Creating EpDataString", false, 2);
        // Default metadata. User text is URL-escaped so that characters such as < and & cannot
        // break the XML. This variant stamps ModifiedTime.
        string EpDataString = "<Episode>" +
                                    "<EpisodeName>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.Name.text) + "</EpisodeName>" +
                                    "<AuthorMurmur>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.AuthorMurmur.text) + "</AuthorMurmur>" +
                                    "<TextInfo>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.TextInfo.text) + "</TextInfo>" +
                                    "<Published>" + ProjectManager.PM.CurEpisodeData.isPublished.ToString() + "</Published>" +
                                    "<Uploaded>" + ProjectManager.PM.CurEpisodeData.isUploaded.ToString() + "</Uploaded>" +
                                    "<EID>" + ProjectManager.PM.CurEpisodeData.EID + "</EID>" +
                                    "<Donate>" + ProjectManager.PM.CurEpisodeData.ExteranalLink_Enable.isOn.ToString() + "</Donate>" +
                                    "<ModifiedTime>" + System.DateTime.Now.ToString() + "</ModifiedTime>" +
                               "</Episode>";
        // User classes B, A and S get the external-link fields, ReleaseDate as yyyy-MM-dd, and a
        // LastUpdate stamp in place of ModifiedTime.
        if (ProjectManager.PM.UserClass == "B" || ProjectManager.PM.UserClass == "A" || ProjectManager.PM.UserClass == "S")
        {
            EpDataString = "<Episode>" +
                                    "<EpisodeName>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.Name.text) + "</EpisodeName>" +
                                    "<AuthorMurmur>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.AuthorMurmur.text) + "</AuthorMurmur>" +
                                    "<TextInfo>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.TextInfo.text) + "</TextInfo>" +
                                    "<Published>" + ProjectManager.PM.CurEpisodeData.isPublished.ToString() + "</Published>" +
                                    "<Uploaded>" + ProjectManager.PM.CurEpisodeData.isUploaded.ToString() + "</Uploaded>" +
                                    "<EID>" + ProjectManager.PM.CurEpisodeData.EID + "</EID>" +
                                    "<Donate>" + ProjectManager.PM.CurEpisodeData.ExteranalLink_Enable.isOn.ToString() + "</Donate>" +
                                    "<ExternalLink>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.ExternalLinkURL.text) + "</ExternalLink>" +
                                    "<ExternalLinkDescription>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.ExternalLinkDescription.text) + "</ExternalLinkDescription>" +
                                    "<ExternalLink_Enable>" + ProjectManager.PM.CurEpisodeData.ExteranalLink_Enable.isOn.ToString() + "</ExternalLink_Enable>" +
                                    "<ReleaseDate>" + string.Format("{0:yyyy-MM-dd}", ProjectManager.PM.CurEpisodeData.ReleaseDate) + "</ReleaseDate>" +
                                    "<LastUpdate>" + "LastUpdate : " + System.DateTime.Now.ToString() + "</LastUpdate>" +
                                "</Episode>";
        }
        // For published episodes the string is rebuilt with ReleaseDate and LastUpdate. It
        // overrides the class-based string above, so the nested check adds the external-link
        // fields again for B, A and S.
        if (ProjectManager.PM.CurEpisodeData.isPublished == true)
        {
            EpDataString = "<Episode>" +
                                    "<EpisodeName>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.Name.text) + "</EpisodeName>" +
                                    "<AuthorMurmur>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.AuthorMurmur.text) + "</AuthorMurmur>" +
                                    "<TextInfo>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.TextInfo.text) + "</TextInfo>" +
                                    "<Published>" + ProjectManager.PM.CurEpisodeData.isPublished.ToString() + "</Published>" +
                                    "<Uploaded>" + ProjectManager.PM.CurEpisodeData.isUploaded.ToString() + "</Uploaded>" +
                                    "<EID>" + ProjectManager.PM.CurEpisodeData.EID + "</EID>" +
                                    "<Donate>" + ProjectManager.PM.CurEpisodeData.ExteranalLink_Enable.isOn.ToString() + "</Donate>" +
                                   "<ReleaseDate>" + string.Format("{0:yyyy-MM-dd}", ProjectManager.PM.CurEpisodeData.ReleaseDate) + "</ReleaseDate>" +
                                   "<LastUpdate>" + "LastUpdate : " + System.DateTime.Now.ToString() + "</LastUpdate>" +
                                   "</Episode>";
            if (ProjectManager.PM.UserClass == "B" || ProjectManager.PM.UserClass == "A" || ProjectManager.PM.UserClass == "S")
            {
                EpDataString = "<Episode>" +
                                        "<EpisodeName>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.Name.text) + "</EpisodeName>" +
                                        "<AuthorMurmur>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.AuthorMurmur.text) + "</AuthorMurmur>" +
                                        "<TextInfo>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.TextInfo.text) + "</TextInfo>" +
                                        "<Published>" + ProjectManager.PM.CurEpisodeData.isPublished.ToString() + "</Published>" +
                                        "<Uploaded>" + ProjectManager.PM.CurEpisodeData.isUploaded.ToString() + "</Uploaded>" +
                                        "<EID>" + ProjectManager.PM.CurEpisodeData.EID + "</EID>" +
                                        "<Donate>" + ProjectManager.PM.CurEpisodeData.ExteranalLink_Enable.isOn.ToString() + "</Donate>" +
                                        "<ExternalLink>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.ExternalLinkURL.text) + "</ExternalLink>" +
                                        "<ExternalLinkDescription>" + WWW.EscapeURL(ProjectManager.PM.CurEpisodeData.ExternalLinkDescription.text) + "</ExternalLinkDescription>" +
                                        "<ExternalLink_Enable>" + ProjectManager.PM.CurEpisodeData.ExteranalLink_Enable.isOn.ToString() + "</ExternalLink_Enable>" +
                                        "<ReleaseDate>" + string.Format("{0:yyyy-MM-dd}", ProjectManager.PM.CurEpisodeData.ReleaseDate) + "</ReleaseDate>" +
                                        "<LastUpdate>" + "LastUpdate : " + System.DateTime.Now.ToString() + "</LastUpdate>" +
                                       "</Episode>";
            }
        }
        if (EpData.Exists == false)
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("T2 Exists", false, 2);
            EW = EpData.CreateText();
        }
        else
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("T2 not Exists", false, 2);
            EpData.Delete();
            EW = EpData.CreateText();
        }
        EW.Write(EpDataString);
        EW.Close();
        Debug.Log("File written.");
    }
    /// <summary>
    /// Each PreservedMatData text has the form old:new, where old starts with a frame index and
    /// '_'. Example: 2_a.png:2_b.png makes every material in Frames[2] whose FilePath ends with
    /// 2_a.png point to 2_b.png. Entries with an empty new part are skipped. The text must contain
    /// ':' and the index must lie within Frames.
    /// </summary>
    void ApplyRecyclingData(string RawEpisodeString)
    {
        XmlDocument Xd = new XmlDocument();
        Xd.XmlResolver = null;
        Xd.LoadXml(RawEpisodeString);
        XmlNode doc = Xd.DocumentElement;
        XmlNodeList PreservedMatDataList = doc.SelectNodes("descendant::PreservedMatData");
        if (PreservedMatDataList.Count > 0)
        {
            for (int i = 0; i < PreservedMatDataList.Count; i++)
            {
                string[] DataSet = PreservedMatDataList[i].InnerText.Split(':');
                if (!string.IsNullOrEmpty(DataSet[1]))
                {
                    Debug.Log(PreservedMatDataList[i].InnerText);
                    int targetFrameID = int.Parse(DataSet[0].Split('_')[0]);
                    for (int n = 0; n < EditorCore.EC.Frames[targetFrameID].Mats.Count; n++)
                    {
                        if (EditorCore.EC.Frames[targetFrameID].Mats[n].FilePath.EndsWith(DataSet[0]))
                        {
                            // String.Replace swaps every occurrence of the old name in the path,
                            // not only the ending matched above.
                            EditorCore.EC.Frames[targetFrameID].Mats[n].FilePath = EditorCore.EC.Frames[targetFrameID].Mats[n].FilePath.Replace(DataSet[0], DataSet[1]);
                            Debug.Log("Replace " + DataSet[0] + " to " + DataSet[1]);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Finishes a save by moving Temp over the episode folder. The episode folder itself must
    /// already exist, since GetFiles is called on it and this method never creates it.
    /// </summary>
    void ReplaceEpisodeFolderWithTemp()
    {
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("ReplaceEpisodeFolderWithTemp0", false, 2);
        // Creates any missing level of the parent chain ACProject/CurAID/CurStoryName.
        if (Directory.Exists(Application.dataPath + "/ACProject") == false)
        {
            Directory.CreateDirectory(Application.dataPath + "/ACProject");
        }
        if (Directory.Exists(Application.dataPath + "/ACProject/" + CurAID) == false)
        {
            Directory.CreateDirectory(Application.dataPath + "/ACProject/" + CurAID);
        }
        if (Directory.Exists(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName) == false)
        {
            Directory.CreateDirectory(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName);
        }
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("ReplaceEpisodeFolderWithTemp1", false, 2);
        string TempPath = Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/Temp";
        string episodePath = Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/" +CurProjectName;
        DirectoryInfo Episode = new DirectoryInfo(episodePath);
        DirectoryInfo TempEpisode = new DirectoryInfo(TempPath);
        FileInfo[] TempEpisodeFiles;

        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("ReplaceEpisodeFolderWithTemp2", false, 2);
        FileInfo[] EpisodeFiles = Episode.GetFiles();

        List<FileInfo> FilesInXML = ProjectManager.PM.GetFilesInEpisodeXML_SaveProject(TempPath);

        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("ReplaceEpisodeFolderWithTemp3", false, 2);
        // A cover image in the old episode folder is copied into Temp, since Temp is about to
        // replace that folder. CopyTo does not overwrite, so a cover with the same name already in
        // Temp throws here.
        for (int i = 0; i < Episode.GetFiles().Length; i++)
        {
            if (Episode.GetFiles()[i].Name == "EpisodeCover.jpg" || Episode.GetFiles()[i].Name == "EpisodeCover.png" || Episode.GetFiles()[i].Name == "EpisodeCover.jpeg")
            {
                Debug.Log("hasCover");
                Episode.GetFiles()[i].CopyTo(TempPath + "/" + Episode.GetFiles()[i].Name);
            }
        }

        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("ReplaceEpisodeFolderWithTemp4", false, 2);
        // Only logs whether the cover reached Temp.
        for (int i = 0; i < TempEpisode.GetFiles().Length; i++)
        {
            if (TempEpisode.GetFiles()[i].Name == "EpisodeCover.jpg" || TempEpisode.GetFiles()[i].Name == "EpisodeCover.png" || TempEpisode.GetFiles()[i].Name == "EpisodeCover.jpeg")
            {
                Debug.Log("CopyDone");
            }
        }
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("ReplaceEpisodeFolderWithTemp5", false, 2);
        FileInfo DirFile = new FileInfo(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/Temp/DIR.TXT");
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("ReplaceEpisodeFolderWithTemp6", false, 2);
        Debug.Log(EpisodeFiles.Length);
        Debug.Log(FilesInXML.Count);
        // Collects files in the old episode folder whose names are not among the files referenced
        // by the new XML. They are only reported, and they go away when the folder is replaced.
        List<FileInfo> DiffFiles = new List<FileInfo>();
        for (int i = 0; i < EpisodeFiles.Length; i++)
        {
            bool shouldAdd = true;
            for (int j = 0; j < FilesInXML.Count; j++)
            {
                if (EpisodeFiles[i].Name == FilesInXML[j].Name)
                {
                    shouldAdd = false;
                }
            }
            if (shouldAdd)
            {
                DiffFiles.Add(EpisodeFiles[i]);
            }
        }
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("ReplaceEpisodeFolderWithTemp7", false, 2);
        for (int i = 0; i < DiffFiles.Count; i++)
        {
            Debug.Log("DiffFiles : " + DiffFiles[i].Name);
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("DiffFiles : " + DiffFiles[i].Name, false, 2);
        }

        // The local named DirectoryInfo is an UploadInfo, not System.IO.DirectoryInfo.
        UploadInfo DirectoryInfo = new UploadInfo();
        DirectoryInfo.ModifiedTime = System.DateTime.Now.ToString();
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Creating DIRTXT", false, 2);
        // Writing DIR.TXT once before Temp is listed makes the file exist, so it appears in
        // TempEpisodeFiles.
        StreamWriter DirSteamWriter = DirFile.CreateText();
        DirSteamWriter.Write(JsonMapper.ToJson(DirectoryInfo));
        DirSteamWriter.Close();
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("DIRTXT Exist", false, 2);
        TempEpisodeFiles = TempEpisode.GetFiles().ToList().ToArray();
        // CreateText truncates the file. The final JSON with every file entry is written through
        // this writer after the loop.
        StreamWriter DIRWriter = DirFile.CreateText();
        for (int i = 0; i < TempEpisodeFiles.Length; i++)
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Adding " + TempEpisodeFiles[i].FullName, false, 2);
            try
            {
                // A failure on any file is shown, written to OMG.TXT in the story folder, and ends
                // the save.
                DirectoryInfo.AddNewUploadedFileData(TempEpisodeFiles[i]);
            }
            catch (Exception OMG)
            {
                SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(TempEpisodeFiles[i].Name + "::" + OMG.ToString(), false, 2);

                FileInfo One = new FileInfo(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/OMG.TXT");
                StreamWriter Writer = One.CreateText();
                Writer.Write(TempEpisodeFiles[i].Name + "::" + OMG.ToString());
                Writer.Close();
                // Returning here leaves DIRWriter open and the temp folder unmoved; the episode
                // folder still holds the previous save.
                return;
            }
        }
        try
        {
            // DIR.TXT itself is added to the list as well.
            DirectoryInfo.AddNewUploadedFileData(DirFile);
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Writing Json", false, 2);
            DIRWriter.Write(JsonMapper.ToJson(DirectoryInfo));
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Writing Done", false, 2);
            DIRWriter.Close();
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Writing Close", false, 2);
            Debug.Log(JsonMapper.ToJson(DirectoryInfo));
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(JsonMapper.ToJson(DirectoryInfo), false, 2);
            // The move runs only after DIR.TXT has been closed, so the file list inside the temp
            // folder is complete by the time that folder becomes the episode folder. Any exception
            // from here on is written to OMG.TXT and the move is skipped.
            // The episode folder is deleted only now, because Directory.Move requires that the
            // destination does not exist.
            if (Directory.Exists(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/"+CurProjectName) == true)
            {
                DeleteDirectory(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/" + CurProjectName);
            }
            Directory.Move(TempPath, episodePath);
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Episode Saved", true, 2);
        }
        catch (Exception OMG)
        {
            FileInfo One = new FileInfo(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/OMG.TXT");
            StreamWriter Writer = One.CreateText();
            Writer.Write(OMG.ToString());
            Writer.Close();
        }
    }
    /// <summary>
    /// Shows the picture finder and hides the frames. AddMaterialToFrame and
    /// AddAniMaterialToMaterial show the frame canvas again.
    /// </summary>
    public void OpenPictureFinder()
    {
        PF.gameObject.SetActive(true);
        FrameCanvas.SetActive(false);
    }
	//creat material
	public void AddMaterialToFrame(PreviewData newPreviewData,bool DetectEmptyFrame=true)
	{
		FrameCanvas.SetActive(true);
		ScrollRect.gameObject.SetActive(true);
		if(DebugMode) Debug.Log("Add mat " + newPreviewData.FileName + " to frame : " + TargetFrame.ToString() + "\nTarget : " + TargetFrame.ToString() + " FrameCount : " + Frames.Count);

        // With empty-frame detection on, the leading number of the file name (before '_') is the
        // last frame index that must exist. Example: Frames.Count 2 and file 3_x.png run i = 1 and
        // 2, adding frames for indices 2 and 3. The start value is read once, so AddFrame growing
        // the list does not shift it.
        if (DetectEmptyFrame == true && TargetFrame != Frames.Count + 1)
        {
            if (DebugMode) Debug.Log("Detect Empty frame.");
            int LastFrameToCreate = int.Parse(newPreviewData.FileName.Split('_')[0]);
            for (int i = Frames.Count - 1; i < LastFrameToCreate; i++)
            {
                Debug.Log("Create Frame : " + Frames.Count);
                AddFrame();
            }
        }


        // Then makes sure TargetFrame is a valid index. Example: Count 1 and TargetFrame 2 add two
        // frames.
        for (int i = Frames.Count - 1; i < TargetFrame; i++)
        {
            Debug.Log("Create Frame : " + Frames.Count);
            AddFrame();
        }

        Frames[TargetFrame].CreateNewMaterial( newPreviewData );
    }

	/// <summary>
	/// Adds an animation material to the material at TargetMatToAnimateID in Frames[TargetFrame].
	/// Both must be set first, and the material index goes back to -1 afterwards, so each call
	/// needs a fresh target.
	/// </summary>
	public void AddAniMaterialToMaterial(PreviewData newPreviewData)
	{
		FrameCanvas.SetActive(true);
		ScrollRect.gameObject.SetActive(true);
        Debug.Log("TargetMatToAnimateID::" + TargetMatToAnimateID);
        Debug.Log("TargetFrame::" + TargetFrame);
        Frames[TargetFrame].Mats[TargetMatToAnimateID].EditorMat.CreatAniMat( newPreviewData );
        TargetMatToAnimateID = -1;
    }
    /// <summary>
    /// Discards unsaved work: deletes Temp at both ACProject/CurStoryName and
    /// ACProject/CurAID/CurStoryName, removes the frames, and returns to the project manager's
    /// story view.
    /// </summary>
    public void BackToEpisodeList()
    {
        if(Directory.Exists(Application.dataPath + "/ACProject/" + CurStoryName + "/Temp"))
        {
            DeleteDirectory(Application.dataPath + "/ACProject/" + CurStoryName + "/Temp");
        }
        if (Directory.Exists(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/Temp"))
        {
            DeleteDirectory(Application.dataPath + "/ACProject/" + CurAID + "/" + CurStoryName + "/Temp");
        }
        // Deletes from the front until one frame is left, then deletes that one separately.
        while (Frames.Count >= 2)
        {
            Frames[0].DeleteFrame();
        }
        Frames[0].DeleteFrame();
        ProjectManager.PM.EpisodeMainRect.gameObject.SetActive(true);
        ProjectManager.PM.gameObject.SetActive(true);
        ProjectManager.PM.GoIntoStory(ProjectManager.PM.CurStoryData);
        FrameCanvas.SetActive(false);
    }

    /// <summary>
    /// Coroutine variant that deletes one frame per rendered frame by starting itself again, and
    /// stops when a single frame remains.
    /// </summary>
    IEnumerator DelAllFrame()
    {
        if (Frames.Count >= 2)
        {
            Frames[0].DeleteFrame();
            yield return null;
            StartCoroutine_Auto(DelAllFrame());
        }
    }
    /// <summary>
    /// Loads EpisiodeData.xml from the current episode folder and hands every Frame element to the
    /// callback. When the file is missing, a document with no Frame elements gives an empty list
    /// instead, so the callback runs once either way and never receives null.
    /// </summary>
    public IEnumerator ReadCurXML(System.Action<XmlNodeList> frameXml)
    {
        FileInfo CurXMLFile = new FileInfo(Application.dataPath + "/ACProject/"+ CurAID + "/" + EditorCore.EC.CurStoryName + "/" + EditorCore.EC.CurProjectName + "/EpisiodeData.xml");
        if (CurXMLFile.Exists)
        {
            WWW load = new WWW("file://" + CurXMLFile.FullName);
            Debug.Log(load.url);
            yield return load;
            Debug.Log(load.text);
            XmlDocument MyDoc = new XmlDocument();
            MyDoc.XmlResolver = null;
            MyDoc.LoadXml(load.text);
            Debug.Log(MyDoc.OuterXml);
            XmlNodeList FramesXML = MyDoc.SelectNodes("descendant::Frame");
            frameXml(FramesXML);
        }
        else
        {
            XmlDocument MyDoc = new XmlDocument();
            MyDoc.LoadXml("<Empty>0</Empty>");
            XmlNodeList FramesXML = MyDoc.SelectNodes("descendant::Frame");
            frameXml(FramesXML);
        }
    }
	/// <summary>
	/// Adds a command to TargetMaterial. For a SetPosition command on a material that already has
	/// one, ReplaceSetPositionCommand runs first; the Add below runs in either case.
	/// </summary>
	public void SetFX(CommandNode CN)
    {
		if(TargetMaterial.hasSetPos() && CN.CommandType == "SetPosition")
		{
			TargetMaterial.ReplaceSetPositionCommand(CN);
		}
        TargetMaterial.Commands.Add(CN);
	}

    /// <summary>
    /// Recursive delete. Files are set to Normal so read-only ones can be removed, subfolders are
    /// emptied depth-first, and then the empty folder is deleted non-recursively. The folder must
    /// exist, which is why callers check Directory.Exists first.
    /// </summary>
    static public void DeleteDirectory(string target_dir)
    {
        Debug.Log("DeleteDirectory : " + target_dir);
        string[] files = System.IO.Directory.GetFiles(target_dir);
        string[] dirs = System.IO.Directory.GetDirectories(target_dir);

        foreach (string file in files)
        {
            System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
            System.IO.File.Delete(file);
        }

        foreach (string dir in dirs)
        {
            DeleteDirectory(dir);
        }

        System.IO.Directory.Delete(target_dir, false);
    }

    /// <summary>
    /// Handles the scene-switch shortcuts, lays out the frame list, culls off-screen frames and
    /// ends preview on Escape. GetKey is true while a key is held, so a shortcut fires on every
    /// frame the keys stay down.
    /// </summary>
    void Update()
    {
        if (isClient)
        {
            if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.Return))
            {
                Application.LoadLevel(0);
            }
        }
        else
        {
            if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.Return))
            {
                // When P_ParadiseMode is on, the preference is set to False before scene 1 loads;
                // Tab+0+C below stores True instead.
                if (ComicServer.instance.P_ParadiseMode == true)
                {
                    PrefData.SetString(SaveStringsOptions.Editor_ServerSetToOffial, "False");
                }
                Application.LoadLevel(1);
            }
            if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.Alpha0) && Input.GetKey(KeyCode.C))
            {
                PrefData.SetString(SaveStringsOptions.Editor_ServerSetToOffial, "True");
                Application.LoadLevel(1);
            }
            if (DrawcallSavingMode == true)
            {
                // The add button sits at the bottom edge of the last frame. Example: a last frame
                // at y -500 with height 125 puts the button at y -625 and sizes the content to 115
                // + 500 + 125 = 740. Content shorter than 600 is scrolled back to the top.
                float yOfEnding = Frames[Frames.Count - 1].RectTrans.anchoredPosition.y;
                yOfEnding = yOfEnding - Frames[Frames.Count - 1].RectTrans.sizeDelta.y;
                AddFrameBtn.image.rectTransform.anchoredPosition = new Vector2(0, yOfEnding);
                ScrollRect.sizeDelta = new Vector2(0, 115 - Frames[Frames.Count - 1].RectTrans.anchoredPosition.y + Frames[Frames.Count - 1].RectTrans.sizeDelta.y);
                if (ScrollRect.sizeDelta.y < 600)
                {
                    ScrollRect.anchoredPosition = Vector2.zero;
                }
                // y1 is the frame's bottom edge and y2 its top edge, both measured downward from
                // the content top. A frame is hidden if the scroll offset is past its bottom, or
                // if offset + 750 has not reached its top. Example: y -1000 and height 125 give y1
                // 1125 and y2 1000; the frame is hidden at offset 0 and shown at offset 400.
                for (int i = 0; i < Frames.Count; i++)
                {
                    float y1 = Frames[i].RectTrans.sizeDelta.y - Frames[i].RectTrans.anchoredPosition.y;
                    float y2 = -Frames[i].RectTrans.anchoredPosition.y;
                    if (ScrollRect.anchoredPosition.y > y1)
                    {
                        Frames[i].gameObject.SetActive(false);
                    }
                    else if (ScrollRect.anchoredPosition.y + 750 < y2)
                    {
                        Frames[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        Frames[i].gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                // Without culling, every frame is reactivated and the same layout as above is
                // applied.
                for (int i = 0; i < Frames.Count; i++)
                {
                    if (!Frames[i].gameObject.activeSelf)
                    {
                        Frames[i].gameObject.SetActive(true);
                    }
                }
                float yOfEnding = Frames[Frames.Count - 1].RectTrans.anchoredPosition.y;
                yOfEnding = yOfEnding - Frames[Frames.Count - 1].RectTrans.sizeDelta.y;
                AddFrameBtn.image.rectTransform.anchoredPosition = new Vector2(0, yOfEnding);
                ScrollRect.sizeDelta = new Vector2(0, 115 - Frames[Frames.Count - 1].RectTrans.anchoredPosition.y + Frames[Frames.Count - 1].RectTrans.sizeDelta.y);
                if (ScrollRect.sizeDelta.y < 600)
                {
                    ScrollRect.anchoredPosition = Vector2.zero;
                }
            }
        }
        // Escape leaves preview in both client and editor mode.
        if (InPreview && Input.GetKeyDown(KeyCode.Escape))
        {
            EndPreview();
        }
    }
    public void ReloadClient()
    {
        Application.LoadLevel(0);
    }
    /// <summary>
    /// Removes the unsaved Temp folder when the application quits.
    /// </summary>
    void OnApplicationQuit()
    {
        if (Directory.Exists(Application.dataPath + "//ACProject//" + CurAID + "//" + CurStoryName + "//Temp"))
        {
            DeleteDirectory(Application.dataPath + "//ACProject//" + CurAID + "//" + CurStoryName + "//Temp");
        }
    }
}
