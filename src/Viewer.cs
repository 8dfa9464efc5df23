/*
 * Viewer drives one comic frame through loading, playback and teardown. SetXML, or GetPreloadData
 * when a handler has already fetched the frame, reads a frame XML node. It starts coroutines that
 * download images, audio, BGM and Live2D files into MatToLoad and BGMs, queues the frame's
 * commands in CommandReader, and sets Phase to LOADING. Update polls CheckLoadingDone each frame;
 * once everything is present it builds a MatBase sprite for each entry, runs the queued commands,
 * and schedules AutoNextAfterSecs after the longest reported effect time. That coroutine either
 * advances to the next page or marks the frame ended, and the CleanStage methods stop coroutines
 * and tweens and destroy or keep the sprites before the next frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using DG.Tweening;
using LitJson;
using UnityEngine;

/// <summary>
/// Each instance registers itself in Comic.Pages on Start, and each keeps its own material lists,
/// BGM list and phase.
/// </summary>
public class Viewer : MonoBehaviour
{
    /// <summary>
    /// When true, the frame moves on by itself after the effect delay. An AutoNext command in the
    /// frame's XML overrides it in Update, and the CleanStage methods reset it to false.
    /// </summary>
    public bool AutoNext = true;
    /// <summary>
    /// Longest effect time reported through SetLongestFXTime for the current frame, in seconds.
    /// Update resets it to 0 before building sprites and running commands.
    /// </summary>
    public float AllFXEndTime;
    /// <summary>
    /// Extra wait added to AllFXEndTime. It comes from the second parameter of an AutoNext command
    /// and is reset to 0 each time loading completes.
    /// </summary>
    public float ExtraAllFXEndTime;
    /// <summary>
    /// Materials of the current frame, appended by GetImg coroutines in the order they start. Other
    /// code indexes it by material ID (MatToLoad[MatID]), so list positions must match the IDs
    /// handed to GetImg. GetMat and the collection lookups search it linearly.
    /// </summary>
    public List<MatData> MatToLoad = new List<MatData>();
    /// <summary>
    /// Sprites currently shown. Every CreateSprite method sorts this list by textureData.MatID
    /// after adding to it.
    /// </summary>
    public List<MatBase> MatOnStage = new List<MatBase> ();
    /// <summary>
    /// Sprites of the previous frame waiting for CleanStageAndBuildSprites_Part2 to destroy them,
    /// so the old picture stays on screen until the new sprites exist.
    /// </summary>
    public List<MatBase> MatOnStageToClear = new List<MatBase>();
    /// <summary>
    /// Sprites kept by CleanStage_Preserve at scale 0. The CreateSprite methods take them from
    /// index 0 before making any new instance.
    /// </summary>
    public List<MatBase> PreservedMat = new List<MatBase> ();
    /// <summary>
    /// Material data that later frames will reuse by preserved ID. OnLoadingComplete rebuilds it
    /// after each client frame loads.
    /// </summary>
    public List<MatData> RecycledMatData = new List<MatData>();
    
	/// <summary>
	/// Cameras that CleanStage_Preserve and CleanStageAndBuildSprites_Part2 reset to their default
	/// state.
	/// </summary>
	public List<CameraBase> CameraOnStage = new List<CameraBase>();
	
	/// <summary>
	/// Background music entries. Any entry whose Data.Audio is still null keeps CheckLoadingDone
	/// returning false.
	/// </summary>
	public List<BGM_Source> BGMs = new List<BGM_Source>();
	
    public float Progress;
	public MatBase MatPrefab;
    /// <summary>
    /// Frame index, taken from the FrameIndex node or from the preload handler. OnLoadingComplete
    /// scans the frames after it, and SoundSystem.CheckBGMRange receives it once loading is done.
    /// </summary>
    public int Page = 0;
    /// <summary>
    /// Outer XML of the frame being shown. Every CleanStage method clears it to empty.
    /// </summary>
    public string XMLString = string.Empty;
    /// <summary>
    /// When shouldWork is true, the end of the frame calls FadeInOnOut, which clears the flag, so
    /// each setting of the flag produces one fade.
    /// </summary>
    public PlaneFadeOutData planeFadeOutData = new PlaneFadeOutData();

    /// <summary>
    /// In LOADING, Update polls CheckLoadingDone; in LOADED, it runs the client auto-advance check.
    /// SetXML and the CleanStageAndBuildSprites methods set it to LOADING.
    /// </summary>
    public ViewerPhase Phase { get { return m_Phase; } set { m_Phase = value; } }
    public ViewerPhase m_Phase;
    private XMLParserd parser;
    public bool isPreview;
    /// <summary>
    /// Selects the reader paths in SetXML, GetImg, AutoNextAfterSecs and OnLoadingComplete. Update
    /// and CreateSpriteFromRecycledMat test ComicServer.instance.isClient instead of this field.
    /// </summary>
    public bool isClient;
    /// <summary>
    /// Set by GetPreloadData when the materials came from a preload handler. The next
    /// CheckLoadingDone call marks every MatToLoad entry loaded and clears this flag.
    /// </summary>
    public bool viaPreload;
    public bool _playingComic = false;

    /// <summary>
    /// True while a frame is loading or playing. SetXML and GetPreloadData set it; it is cleared
    /// when the frame ends or the stage is cleaned.
    /// </summary>
    public bool PlayingComic
    {
        get { return _playingComic; }
        set
        {
            _playingComic = value;
        }
    }

    /// <summary>
    /// Set once the frame's end step has run or ForceEndFrame was called. On the client, Update
    /// auto-advances only while it is true, and SetXML and GetPreloadData reset it.
    /// </summary>
    public bool isFrameEnded = false;

    /// <summary>
    /// Hint object switched on when a frame ends and off when the stage is cleaned.
    /// </summary>
    public FrameEndedHint FrameEndedHintObject;

    /// <summary>
    /// Parent for created sprites. When it is unset, CreateSprite and CreateSpriteFromRecycledMat
    /// leave the sprites unparented.
    /// </summary>
    public Transform ViewerAnchor;

    public bool Compressing;

    /// <summary>
    /// XML node of the current frame. GetPreloadData takes it from the handler and rebuilds the
    /// frame's commands from it.
    /// </summary>
    public XmlNode FrameNode;

    void Start()
    {
        // Adds this viewer to the static page list so other code can reach it as a page.
        Comic.Pages.Add(this.gameObject.GetComponent<Viewer>());
        Debug.Log("Comic.Pages.Count = " + Comic.Pages.Count);

    }

    /// <summary>
    /// Turns one Command element into a CommandNode and queues it in CommandReader. The first child
    /// must hold an integer object ID and the second the command type, because both are read by
    /// position; int.Parse throws if the first child is not numeric. Param children become the
    /// parameters in document order.
    /// </summary>
    public void CommandXMLToCommandNode(XmlNode node)
        {
            XmlNodeList XMLData = node.ChildNodes;
            int ObjectID = int.Parse(XMLData[0].InnerText);
            string CommandType = XMLData[1].InnerText;

            CommandNode C = new CommandNode();
            C.TargetObjectID = ObjectID;
            C.CommandType = CommandType;
            XmlNodeList ParamsNodes = node.SelectNodes("child::Param");
            C.CreateParamStruct(ParamsNodes);
            CommandReader.AddCommand(C);
        }

        /// <summary>
        /// Works like CommandXMLToCommandNode, but builds a CameraCommandNode and stores the first
        /// child as the target camera index.
        /// </summary>
        public void CommandXMLToCameraCommandNode(XmlNode node) 
        {
            XmlNodeList XMLData = node.ChildNodes;
            int ObjectID = int.Parse(XMLData[0].InnerText);
            string CommandType = XMLData[1].InnerText;

            CameraCommandNode C = new CameraCommandNode();
            C.TargetCameraIndex = ObjectID;
            C.CommandType = CommandType;
            XmlNodeList ParamsNodes = node.SelectNodes("child::Param");
            C.CreateParamStruct(ParamsNodes);
            CommandReader.AddCommand(C);
        }

        
        /// <summary>
        /// Starts loading one frame from its XML node. Every download starts as a coroutine and
        /// none is awaited here, so the method returns at once and Update detects completion later.
        /// The frame's commands are queued after all loads have started, and setting Phase to
        /// LOADING at the end hands control to Update.
        /// </summary>
        public void SetXML(XmlNode node) 
        {
            PlayingComic = true;
            // Keeps the screen awake for up to 3600 seconds of idle time while the frame plays.
            // The CleanStage methods set -2, which returns the timeout to the system setting.
            Screen.sleepTimeout = 3600;
            Application.targetFrameRate = 45;
	        Resources.UnloadUnusedAssets ();
			// The command queue is emptied now, and this frame's commands are added at the end of
			// the method.
			CommandReader.ComNodes.Clear();
            XMLString = node.OuterXml;
            FrameNode = node;
            // FrameIndex must contain an integer, or int.Parse throws.
            Page = int.Parse(node.SelectSingleNode("child::FrameIndex").InnerText);
            
            // Number of MaterialPath nodes. In both branches, animated materials get IDs that
            // start from this number.
            int Count = node.SelectNodes("child::MaterialPath").Count;
            
            string PathPrefix = string.Empty;
            
            if (ComicServer.instance.OfflineMode)
            {
                PathPrefix = Path.Combine("file://" + Application.dataPath, "ACProject");
                PathPrefix = Path.Combine(PathPrefix, ComicBrowser.Instance.UserPID);
                PathPrefix = Path.Combine(PathPrefix, ComicBrowser.Instance.StoryPID);
                PathPrefix = Path.Combine(PathPrefix, ComicBrowser.Instance.EpisodePID);
            }
            
            // Reader path: materials are listed as FileName nodes and fetched from the server or
            // from the local project folder.
            if (isClient == true) 
            {
                isFrameEnded = false;
                XmlNodeList MaterialNodes = node.SelectNodes("child::FileName");
                // BGM entries share the FileName list but get no material ID, so each image is
                // numbered i - BGMCount. For FileName nodes [a.png, x_BGM_.mp3, b.png], the two
                // images get IDs 0 and 1.
                int BGMCount = 0;

                for (int i = 0; i < MaterialNodes.Count; i++)
                {

                    string imgPath = MaterialNodes[i].InnerText;
                    string RecycleMatPath = string.Empty;
                    // A FileName node followed directly by a PreservedMatData sibling carries the
                    // recycle descriptor for that material; NextSibling is null for the last
                    // child, which then has no descriptor.
                    if(MaterialNodes[i].NextSibling != null && MaterialNodes[i].NextSibling.LocalName == "PreservedMatData")
                    {
                        RecycleMatPath = MaterialNodes[i].NextSibling.InnerText;
                    }
                    // Names that contain _BGM_ go to GetBGM; every other name is a material.
                    if (!imgPath.Contains("_BGM_"))
                    {

                        // Every occurrence of ogg in the name is replaced with mp3 before the
                        // request, so a name listed as x.ogg is requested as x.mp3.
                        imgPath = imgPath.Replace("ogg", "mp3");
                        
                        // There are three sources. With no download gateway, the file is requested
                        // directly under CurFileURL/Bookcase/...; with a gateway, it goes through
                        // the four-ID GetImg overload; offline, it is read under PathPrefix. Only
                        // the gateway route receives the recycle descriptor.
                        if(!ComicServer.instance.OfflineMode)
                        {
                            if(string.IsNullOrEmpty(ComicServer.instance.C_DownloadGateWay))
                            {
                                StartCoroutine(GetImg(ComicServer.instance.CurFileURL + "/Bookcase/" + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" + ComicBrowser.Instance.EpisodePID + "/" + imgPath, i - BGMCount, false, string.Empty, 0));
                            }
                            else
                            {
                                
                                StartCoroutine(GetImg(ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, imgPath, i - BGMCount, false, RecycleMatPath, 0));
                            }
                        }
                        else
                        {
                            StartCoroutine(GetImg(Path.Combine(PathPrefix, imgPath), i - BGMCount, false, string.Empty, 0));
                        }
                    }
                    else
                    {
                        imgPath = imgPath.Replace("ogg", "mp3");
                        // BGM always goes through the gateway overload of GetBGM, whatever the
                        // offline flag or gateway setting.
                        StartCoroutine(GetBGM(ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, imgPath));
                        BGMCount++;
                        
                    }
                }

                MaterialNodes = node.SelectNodes("child::AniMat");
                
                // Each AniMat element names its file in a FileName child, and GetImg is told the
                // material is animated.
                int AniMatCount = MaterialNodes.Count;
                for (int i = 0; i < AniMatCount; i++)
                {
                    if (!ComicServer.instance.OfflineMode)
                    {
                        if (string.IsNullOrEmpty(ComicServer.instance.C_DownloadGateWay))
                        {
                            // Animated materials take IDs after the plain ones (Count + i), where
                            // Count is the number of MaterialPath nodes.
                            StartCoroutine(GetImg(ComicServer.instance.CurFileURL + "/Bookcase/" + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" + ComicBrowser.Instance.EpisodePID + "/" + MaterialNodes[i].SelectSingleNode("child::FileName").InnerText, Count + i, true, string.Empty, 0));
                        }
                        else
                        {
                            StartCoroutine(GetImg(ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, MaterialNodes[i].SelectSingleNode("child::FileName").InnerText, Count + i, true, string.Empty, 0));
                        }
                    }
                    else
                    {
                        StartCoroutine(GetImg(Path.Combine(PathPrefix, MaterialNodes[i].SelectSingleNode("child::FileName").InnerText), Count + i, true, string.Empty, 0));
                    }
                }


                // Live2D parts attach to an existing material. The number after the first
                // underscore of the file name is the material ID, so a name like A_2_B belongs to
                // MatToLoad[2]. The name needs an integer after its first underscore, or Split or
                // int.Parse throws.
                MaterialNodes = node.SelectNodes("child::L2D_Tex");
                int L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    Debug.Log (MaterialNodes[i].SelectSingleNode("child::Path").InnerText);
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        // The expected picture is recorded on the material's L2D data before its
                        // download starts. MatToLoad[MatID] is valid here because each GetImg
                        // coroutine appends its entry before its first yield, and StartCoroutine
                        // runs a coroutine up to that yield at once.
                        MatToLoad[MatID].textureData.L2D.PictureFilePath.Add(new L2DTextureFile(FileName));
						
                        if(string.IsNullOrEmpty(ComicServer.instance.C_DownloadGateWay))
                        {
                            StartCoroutine(GetL2DData(ComicServer.instance.CurFileURL + "/Bookcase/" + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" + ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
                        }
                        else
                        {
                            StartCoroutine(GetL2DData(ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
                        }
                    }
                    else
                    {
                        // Offline, the Path child gives the file location directly, and nothing is
                        // recorded in the L2D lists before the download.
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }

                // Model, pose, motion, expression and physics files follow the same pattern as the
                // textures above, each recorded in its own list on the material's L2D data.
                MaterialNodes = node.SelectNodes("child::L2D_Model");
                L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.ModelFilePath.Add(new L2DTextFile(FileName));
                        if(string.IsNullOrEmpty(ComicServer.instance.C_DownloadGateWay))
                        {
                            StartCoroutine(GetL2DData(ComicServer.instance.CurFileURL + "/Bookcase/" + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" + ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
                        }
                        else
                        {
                            StartCoroutine(GetL2DData(ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
                        }
                    }
                    else
                    {
                      StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));  
                    }
                }

                MaterialNodes = node.SelectNodes("child::L2D_Pose");
                L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.PoseFilePath.Add(new L2DTextFile(FileName));
                        if(string.IsNullOrEmpty(ComicServer.instance.C_DownloadGateWay))
                        {
                            StartCoroutine(GetL2DData(ComicServer.instance.CurFileURL + "/Bookcase/" + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" + ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
                        }
                        else
                        {
                            StartCoroutine(GetL2DData(ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
                        }
                    }
                    else
                    {
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }

                // Motion nodes are searched among all descendants here. The other Live2D kinds,
                // and the editor branch, use direct children only.
                MaterialNodes = node.SelectNodes("descendant::L2D_Motion");
                L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.MotionFilePath.Add(new L2DTextFile(FileName));
                        if(string.IsNullOrEmpty(ComicServer.instance.C_DownloadGateWay))
                        {
                            StartCoroutine(GetL2DData(ComicServer.instance.CurFileURL + "/Bookcase/" + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" + ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
                        }
                        else
                        {
                            StartCoroutine(GetL2DData(ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
                        }
                    }
                    else
                    {
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }

                MaterialNodes = node.SelectNodes("child::L2D_Expression");
                L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.ExpressionFilePath.Add(new L2DTextFile(FileName));
                        if(string.IsNullOrEmpty(ComicServer.instance.C_DownloadGateWay))
                        {
                            StartCoroutine(GetL2DData(ComicServer.instance.CurFileURL + "/Bookcase/" + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" + ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
                        }
                        else
                        {
                            StartCoroutine(GetL2DData(ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
                        }
                    }
                    else
                    {
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }

                MaterialNodes = node.SelectNodes("child::L2D_Physics");
                L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.PhysicsFilePath.Add(new L2DTextFile(FileName));
                        if(string.IsNullOrEmpty(ComicServer.instance.C_DownloadGateWay))
                        {
                            StartCoroutine(GetL2DData(ComicServer.instance.CurFileURL + "/Bookcase/" + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" + ComicBrowser.Instance.EpisodePID + "/" + FileName, FileName));
                        }
                        else
                        {
                            StartCoroutine(GetL2DData(ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID, FileName));
                        }
                    }
                    else
                    {
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }
            }
            else
            {
                // Editor and preview path: MaterialPath nodes hold complete paths or URLs, and
                // material i gets ID i.
                XmlNodeList MaterialNodes = node.SelectNodes("child::MaterialPath");

                for (int i = 0; i < Count; i++)
                {
                    StartCoroutine(GetImg(MaterialNodes[i].InnerText, i, false, string.Empty, 0));
                }


                // Each BGM_MaterialPath holds a path and a BGM index joined by ':'. A path may
                // itself contain ':', so every piece except the last is joined back together. For
                // C:/music/a.mp3:2 the pieces are C, /music/a.mp3 and 2, which gives path
                // C:/music/a.mp3 and index 2.
                MaterialNodes = node.SelectNodes("child::BGM_MaterialPath");
                
                if (MaterialNodes.Count > 0)
                {
                    for (int i = 0; i < MaterialNodes.Count; i++)
                    {
                        string[] splitedRawData = MaterialNodes[i].InnerText.Split(':');
                        string Path = string.Empty;
                        for (int k = 0; k < splitedRawData.Length; k++)
                        {
                            if(k == 0)
                            {
                                Path = splitedRawData[0];
                            }
                            else if(k > 0 && k != splitedRawData.Length-1)
                            {
                                Path = Path + ":" + splitedRawData[k];
                            }
                            
                        }
                        // The last piece must parse as an integer. With no ':' at all, the whole
                        // text serves both as the path and as the text parsed for the index.
                        StartCoroutine(GetBGM(Path, int.Parse(splitedRawData[splitedRawData.Length - 1])));
                    }
                }

                // Here animated materials are read from a Path child instead of FileName, and
                // offline they are resolved under PathPrefix.
                MaterialNodes = node.SelectNodes("child::AniMat");
                
                int AniMatCount = MaterialNodes.Count;
                for (int i = 0; i < AniMatCount; i++)
                {
                    if (!ComicServer.instance.OfflineMode)
                    {
                        StartCoroutine(GetImg(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, Count + i, true, string.Empty, 0));
                    }
                    else
                    {
                        StartCoroutine(GetImg(Path.Combine(PathPrefix, MaterialNodes[i].SelectSingleNode("child::Path").InnerText), Count + i, true, string.Empty, 0));
                    }
                }


                // Online in the editor, Live2D parts are read from the project's Temp folder
                // through GetL2DData_Editor, using EditorCore.EC.CurAID, CurStoryName and
                // CurProjectName. Offline, they come from the Path child.
                MaterialNodes = node.SelectNodes("child::L2D_Tex");
                int L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.PictureFilePath.Add(new L2DTextureFile(FileName));
                        StartCoroutine(GetL2DData_Editor(EditorCore.EC.CurAID, EditorCore.EC.CurStoryName, EditorCore.EC.CurProjectName, FileName));
                    }
                    else
                    {
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }

                MaterialNodes = node.SelectNodes("child::L2D_Model");
                L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.ModelFilePath.Add(new L2DTextFile(FileName));
                        StartCoroutine(GetL2DData_Editor(EditorCore.EC.CurAID, EditorCore.EC.CurStoryName, EditorCore.EC.CurProjectName, FileName));
                    }
                    else
                    {
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }

                MaterialNodes = node.SelectNodes("child::L2D_Pose");
                L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.PoseFilePath.Add(new L2DTextFile(FileName));
                        StartCoroutine(GetL2DData_Editor(EditorCore.EC.CurAID, EditorCore.EC.CurStoryName, EditorCore.EC.CurProjectName, FileName));
                    }
                    else
                    {
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }

                // Unlike the reader branch, motion nodes here are direct children only.
                MaterialNodes = node.SelectNodes("child::L2D_Motion");
                L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.MotionFilePath.Add(new L2DTextFile(FileName));
                        StartCoroutine(GetL2DData_Editor(EditorCore.EC.CurAID, EditorCore.EC.CurStoryName, EditorCore.EC.CurProjectName, FileName));
                    }
                    else
                    {
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }

                MaterialNodes = node.SelectNodes("child::L2D_Expression");
                L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.ExpressionFilePath.Add(new L2DTextFile(FileName));
                        StartCoroutine(GetL2DData_Editor(EditorCore.EC.CurAID, EditorCore.EC.CurStoryName, EditorCore.EC.CurProjectName, FileName));
                    }
                    else
                    {
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }

                MaterialNodes = node.SelectNodes("child::L2D_Physics");
                L2DTexCount = MaterialNodes.Count;
                for (int i = 0; i < L2DTexCount; i++)
                {
                    string FileName = MaterialNodes[i].SelectSingleNode("child::FileName").InnerText;
                    int MatID = int.Parse(FileName.Split('_')[1]);
                    if(!ComicServer.instance.OfflineMode)
                    {
                        MatToLoad[MatID].textureData.L2D.PhysicsFilePath.Add(new L2DTextFile(FileName));
                        StartCoroutine(GetL2DData_Editor(EditorCore.EC.CurAID, EditorCore.EC.CurStoryName, EditorCore.EC.CurProjectName, FileName));
                    }
                    else
                    {
                        StartCoroutine(GetL2DData(MaterialNodes[i].SelectSingleNode("child::Path").InnerText, FileName));
                    }
                }
            }

            // CommandReader holds these nodes until Update calls DoCommands after loading is done.
            XmlNodeList CommandNodes = node.SelectNodes("child::Command");
            for (int c = 0; c < CommandNodes.Count; c++)
            {
                CommandXMLToCommandNode(CommandNodes[c]);
            }

            CommandNodes = node.SelectNodes("child::CameraCommand");
            for (int c = 0; c < CommandNodes.Count; c++)
            {
                CommandXMLToCameraCommandNode(CommandNodes[c]);
            }
            
            // From the next frame on, Update polls for load completion.
            Phase = ViewerPhase.LOADING;
        }

        void BuildSprtes()
        {
        }
        
        public bool EnableL2DModel = false;
        public SimpleModel L2DModel;
        public L2D_Object L2DPrefab;
        /// <summary>
        /// Per-frame driver. In LOADING it waits for CheckLoadingDone, then builds the sprites,
        /// runs the commands and schedules the frame end in a single pass before switching to
        /// LOADED. In LOADED, the client checks whether to auto-advance.
        /// </summary>
        void Update()
        {
            if (Phase == ViewerPhase.LOADING)
            {
                if (CheckLoadingDone() == true)
                {
                    // Hides the client loading overlay if it is still showing.
                    if(SingletonMonoBehaviour<LoadingObj_Client>.Instance.isLoading)
                    {
                        SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading();
                    }
                    // Effect times are reset before the sprites and commands run, so only times
                    // reported after this point feed AutoNextAfter below.
                    AllFXEndTime = 0;
                    ExtraAllFXEndTime = 0;
                    for (int i = 0; i < MatToLoad.Count; i++)
                    {
                        // An entry that has a PreservedID but no UsePreservedID goes through
                        // CreateSprite. Every other entry, including plain ones with both IDs
                        // empty, goes through CreateSpriteFromRecycledMat with its list position
                        // as the material ID.
                        if(string.IsNullOrEmpty(MatToLoad[i].textureData.RecycleMatData.UsePreservedID) && !string.IsNullOrEmpty(MatToLoad[i].textureData.RecycleMatData.PreservedID))
                        {
                            CreateSprite(MatToLoad[i].textureData);
                        }
                        else
                        {
                            CreateSpriteFromRecycledMat(MatToLoad[i].textureData, MatToLoad[i].textureData.RecycleMatData, i);
                        }
                    }
                    
                    // Live2D objects are initialised only after every sprite of the frame exists.
                    for (int i = 0; i < MatOnStage.Count; i++)
                    {
                        MatOnStage[i].InitL2DObj();
                    }
                    
                    // On the client, the previous frame's sprites are destroyed only now, after
                    // the new ones have been built.
                    if(ComicServer.instance.isClient == true)
                    {
                        CleanStageAndBuildSprites_Part2();
                    }
                  
                    // Commands run against the sprites that were just created.
                    CommandReader.DoCommands();
                    
                    SoundSystem.Instance.CheckBGMRange(Page);
                    
                    // Unless a FadeTopPlaneOnIn command is queued, the top plane is made fully
                    // transparent. An AutoNext command replaces AutoNext with its first parameter
                    // and ExtraAllFXEndTime with its second; when there are several, the last one
                    // wins.
                    bool isTopPlaneOff = true;
                    for (int i = 0; i < CommandReader.ComNodes.Count; i++)
                    {
                        if(CommandReader.ComNodes[i].CommandType == "FadeTopPlaneOnIn")
                        {
                            isTopPlaneOff = false;
                        }
                        if(CommandReader.ComNodes[i].CommandType == "AutoNext")
                        {
                            AutoNext = CommandReader.ComNodes[i].Params[0].ToBool();
                            ExtraAllFXEndTime = CommandReader.ComNodes[i].Params[1].ToFloat();
                        }
                    }

                    if (isTopPlaneOff == true)
                    {
                        TopPlane.Topplane.setAlpha(0f);
                    }
                    
                    // For example, AllFXEndTime 3.5 and ExtraAllFXEndTime 1 schedule the end step
                    // 4.5 seconds from now.
                    AutoNextAfter(AllFXEndTime + ExtraAllFXEndTime);
                    // The queue is cleared after the end step is scheduled, and Phase moves to
                    // LOADED so this block runs once per load.
                    CommandReader.ClearCommand();
					OnLoadingComplete();
					Phase = ViewerPhase.LOADED;
                }
            }
            else if (Phase == ViewerPhase.LOADED)
            {
                // Client auto-advance: when AutoNext is on, the frame has ended, the preloaded
                // next frame is loaded and ComicBrowser reports that enough time has passed since
                // the last next press, the next button's click handler is invoked. The test
                // repeats every frame while these conditions hold.
                if (ComicServer.instance.isClient == true)
                {
                    if (AutoNext == true && isFrameEnded == true && ComicBrowser.Instance.PreloadDataHandler1.Phase == ViewerPhase.LOADED)
                    {
                        if(ComicBrowser.Instance.PassedNextBtnPressedTime())
                        {
                            ViewerOptions.Instance.Btn_Next_Info.onClick.Invoke();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Schedules the end-of-frame step. ForceEndFrame and CleanStage cancel it when they stop
        /// this viewer's coroutines.
        /// </summary>
        public void AutoNextAfter(float time)
        {
            StartCoroutine(AutoNextAfterSecs(time));
        }

        /// <summary>
        /// Runs after the delay. With AutoNext on and a fade pending, it fades, waits one more
        /// second, marks the frame ended, and then asks for the next page (editor) or resets
        /// preload data (client). With AutoNext on and no fade, the client resets preload data and
        /// goes to the next page directly. With AutoNext off, it shows the end hint, fades if one
        /// is pending and marks the frame ended, leaving the next step to the user.
        /// </summary>
        IEnumerator AutoNextAfterSecs(float time)
        {
            yield return new WaitForSeconds(time);
            if (AutoNext == true)
            {
                // The fade settings are read from the viewer that Comic reports as current, which
                // is not necessarily this one.
                if (Comic.comic.GetCurViewer().planeFadeOutData.shouldWork == true)
                {
                    Comic.comic.GetCurViewer().FadeInOnOut();
                    // Waits one second after starting the fade before the frame is marked ended.
                    yield return new WaitForSeconds(1f);
                    isFrameEnded = true;
                    if (isClient == false)
                    {
                        EditorCore.EC.PreviewNextPage();
                    }
                    else
                    {
                        ComicBrowser.Instance.ResetPreloadData();
                    }
                }
                else
                {
                    if (isClient == true)
                    {
                        PlayingComic = false;
                        isFrameEnded = true;
                        ComicBrowser.Instance.ResetPreloadData();
                        ComicBrowser.Instance.GotoNextPage();  
                    }
                    else
                    {
                        EditorCore.EC.PreviewNextPage();
                    }
                }
            }
            else
            {
                FrameEndedHintObject.PlayingSwitch(true);
                PlayingComic = false;
                Screen.sleepTimeout = 3600;
                Debug.LogWarningFormat("Frame {0} Ended", Page);
                if (Comic.comic.GetCurViewer().planeFadeOutData.shouldWork == true)
                {
                    Comic.comic.GetCurViewer().FadeInOnOut();
                }
                if(isClient == true)
                {
                   ComicBrowser.Instance.ResetPreloadData();
                }
                isFrameEnded = true;
            }
        }

        /// <summary>
        /// Ends the frame at once. It pauses the Live2D model, stops every coroutine of this viewer
        /// (pending loads and the scheduled end step included), shows the end hint and, on the
        /// client, resets preload data. DOTween.CompleteAll jumps running tweens to their end
        /// values rather than leaving them half done.
        /// </summary>
        public void ForceEndFrame()
        {
            Debug.Log("ForceEndFrame");
            if(L2DModel != null)
            {
                L2DModel.Pause();
            }
            StopAllCoroutines();
            FrameEndedHintObject.PlayingSwitch(true);
            isFrameEnded = true;

            PlayingComic = false;
            Screen.sleepTimeout = 3600;
            
            if (isClient == true)
            {
                Debug.Log("Start Loading preload");
                ComicBrowser.Instance.ResetPreloadData();
            }
            SoundSystem.StopAllSound();
            DOTween.CompleteAll();
        }

        /// <summary>
        /// Keeps the largest time reported since the last reset: reports of 2, 5 and 3 leave 5.
        /// </summary>
        public void SetLongestFXTime(float fxTime)
        {
            if (fxTime > AllFXEndTime)
            {
                AllFXEndTime = fxTime;
            }
        }
        /// <summary>
        /// Returns true only when every MatToLoad entry and its Live2D data are loaded and every
        /// BGM has an audio clip; with empty lists it returns true at once. After a preload, the
        /// first call marks all entries loaded and clears viaPreload, so only the Live2D and BGM
        /// tests can still hold loading back.
        /// </summary>
        public bool CheckLoadingDone()
        {
            if (viaPreload == true)
            {
                for (int i = 0; i < MatToLoad.Count; i++)
                {
                    MatToLoad[i].isLoaded = true;
                }
                viaPreload = false;

            }
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.isLoaded == false)
                {
                    return false;
                }
                if(nMat.textureData.L2D.isLoaded() == false)
                {
                    return false;
                }
            }

            foreach (BGM_Source nB in BGMs)
            {
                if (nB.Data.Audio == null)
                {
                    return false;
                }
            }

            return true;
        }

        public void BtnPress()
        {
            Debug.Log("BtnPressed");
        }


        /// <summary>
        /// Clears shouldWork first so the fade is not started again. It then applies the configured
        /// colour to the top plane, starts it from alpha 0 and fades it with FadeParam(1, 1, 0,
        /// Linear).
        /// </summary>
        public void FadeInOnOut()
        {
            Debug.Log("FadeInOnOut : " + planeFadeOutData.color.ToString());
            planeFadeOutData.shouldWork = false;
            TopPlane.Topplane.SetColor(planeFadeOutData.color);
            TopPlane.Topplane.Alpha = 0f;
            FadeParam param = new FadeParam(1f, 1f, 0f, Ease.Linear);
            TopPlane.Topplane.FadeTo(param);
        }

        /// <summary>
        /// Downloads one Live2D file through the download gateway. The AID/SID/EID location is
        /// wrapped in JSON as Location, passed through EncryptP_DefaultKey with a value from
        /// GetNextP, and posted as fields e and p to CurDownloadGateWay. The URL built from
        /// ComicBrowser.Instance.URL is never requested; it is used only to classify the file and
        /// in logs.
        /// </summary>
        IEnumerator GetL2DData(string AID, string SID, string EID, string FileName)
        {
            int MatID = int.Parse(FileName.Split('_')[1]);
            string pathPrefix = "file://";
            string URL = ComicBrowser.Instance.URL + AID + "/" + SID + "/" + EID + "/" + FileName;
            Debug.Log(URL);
            string Location = AID + "/" + SID + "/" + EID + "/" + FileName;

            JsonData data = new JsonData();
            data["Location"] = Location;

            WWWForm form = new WWWForm();
            int P = ComicServer.instance.CC.GetNextP();
            string En = ComicServer.instance.CC.EncryptP_DefaultKey(data.ToJson(), P);
            form.AddField("e", En);
            form.AddField("p", P);

            WWW www = new WWW(ComicServer.instance.CurDownloadGateWay, form);
            MatData newImg = new MatData(URL);
            newImg.ID = MatID;
            Debug.Log("StartLoadingL2D File : " + www.url);

            yield return www;

            // The file kind is chosen by the first matching test, in this order: model, pose,
            // motion, expression, physics; anything else is loaded as a picture texture. A name
            // that matches several tests goes to the first, so one containing both _Model and
            // _Motion_ is treated as a model. Model data is passed on as text and the other kinds
            // as raw bytes.
            if (URL.Contains("_Model") || (URL.Contains("model.json") && !URL.Contains("DS_Store")))
            {
                Debug.Log("Load L2D Model : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url + " FileName : " + FileName);
                MatToLoad[MatID].textureData.L2D.AddModelFile(FileName, www.text);
            }
            else if (URL.Contains("_Pose_") || (URL.Contains("pose.json") && !URL.Contains("DS_Store")))
            {
                Debug.Log("Load L2D Pose : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddPoseFile(FileName, www.bytes);
            }
            else if (URL.Contains("_Motion_") || (URL.Contains("mtn") && !URL.Contains("DS_Store")))
            {
                Debug.Log("Load L2D Motion : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddMotionFile(FileName, www.bytes);
            }
            else if (URL.Contains("_Expression_") || (URL.Contains("exp.json") && !URL.Contains("DS_Store")))
            {
                Debug.Log("Load L2D Expression : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddExpressionFile(FileName, www.bytes);
            }
            else if (URL.Contains("_Physics_") || (URL.Contains("physics.json") && !URL.Contains("DS_Store")))
            {
                Debug.Log("Load L2D Phisics : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddPhysicsFile(FileName, www.bytes);
            }
            else
            {
                // LoadImageIntoTexture replaces the 2x2 placeholder with the downloaded image, and
                // in low quality mode the texture is then compressed.
                Texture2D T = new Texture2D(2, 2, TextureFormat.DXT5, false);
                www.LoadImageIntoTexture(T);
                Debug.Log("L2D Data Target MatID : " + MatID + " File:: " + www.url);
                if (ComicBrowser.Instance.LowQuality == true)
                {
                    T.Compress(true);
                }
                MatToLoad[MatID].textureData.L2D.AddPictureFile(FileName, T);
            }

        }

        /// <summary>
        /// Editor variant: reads the file from ACProject/AID/SID/Temp under the application data
        /// path; EID is not part of the path. Files are classified as in GetL2DData, and pictures
        /// are always compressed.
        /// </summary>
        IEnumerator GetL2DData_Editor(string AID, string SID, string EID, string FileName)
        {
            string OfflinePath = string.Empty;
            OfflinePath = Path.Combine("file://" + Application.dataPath, "ACProject");
            OfflinePath = Path.Combine(OfflinePath, AID);
            OfflinePath = Path.Combine(OfflinePath, SID);
            OfflinePath = Path.Combine(OfflinePath, "Temp");

            int MatID = int.Parse(FileName.Split('_')[1]);
            string URL = Path.Combine(OfflinePath, FileName);

            Debug.Log(URL);
            WWW www = new WWW(URL);

            MatData newImg = new MatData(URL);
            newImg.ID = MatID;
            Debug.Log("StartLoadingL2D File : " + www.url);
            yield return www;

            if (URL.Contains("_Model") || (URL.Contains("model.json") && !URL.Contains("DS_Store")))
            {
                Debug.Log("Load L2D Model : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url + " FileName : " + FileName);
                MatToLoad[MatID].textureData.L2D.AddModelFile(FileName, www.text);
            }
            else if (URL.Contains("_Pose_") || (URL.Contains("pose.json") && !URL.Contains("DS_Store")))
            {
                Debug.Log("Load L2D Pose : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddPoseFile(FileName, www.bytes);
            }
            else if (URL.Contains("_Motion_") || (URL.Contains("mtn") && !URL.Contains("DS_Store")))
            {
                Debug.Log("Load L2D Motion : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddMotionFile(FileName, www.bytes);
            }
            else if (URL.Contains("_Expression_") || (URL.Contains("exp.json") && !URL.Contains("DS_Store")))
            {
                Debug.Log("Load L2D Expression : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddExpressionFile(FileName, www.bytes);
            }
            else if (URL.Contains("_Physics_") || (URL.Contains("physics.json") && !URL.Contains("DS_Store")))
            {
                Debug.Log("Load L2D Phisics : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddPhysicsFile(FileName, www.bytes);
            }
            else
            {
                Texture2D T = new Texture2D(8, 8, TextureFormat.DXT5, false);
                www.LoadImageIntoTexture(T);
                Debug.Log("L2D Data Target MatID : " + MatID + " File:: " + www.url);
                T.Compress(true);
                MatToLoad[MatID].textureData.L2D.AddPictureFile(FileName, T);
            }
        }

        /// <summary>
        /// Loads a Live2D file from a complete URL or file path, then classifies and stores it as
        /// the gateway overload does.
        /// </summary>
        IEnumerator GetL2DData(string URL, string FileName)
        {
            int MatID = int.Parse(FileName.Split('_')[1]);
            Debug.Log(URL);
            WWW www = new WWW(URL);

            MatData newImg = new MatData(URL);
            newImg.ID = MatID;
            Debug.Log("StartLoadingL2D File : " + www.url);
            yield return www;

            if (URL.Contains("_Model") == true || (URL.Contains("model.json") && URL.Contains("DS_Store") == false))
            {
                Debug.Log("Load L2D Model : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url + " FileName : " + FileName);
                MatToLoad[MatID].textureData.L2D.AddModelFile(FileName, www.text);
            }
            else if (URL.Contains("_Pose_") == true || (URL.Contains("pose.json") && URL.Contains("DS_Store") == false))
            {
                Debug.Log("Load L2D Pose : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddPoseFile(FileName, www.bytes);
            }
            else if (URL.Contains("_Motion_") == true || (URL.Contains("mtn") && URL.Contains("DS_Store") == false))
            {
                Debug.Log("Load L2D Motion : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddMotionFile(FileName, www.bytes);
            }
            else if (URL.Contains("_Expression_") == true || (URL.Contains("exp.json") && URL.Contains("DS_Store") == false))
            {
                Debug.Log("Load L2D Expression : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddExpressionFile(FileName, www.bytes);
            }
            else if (URL.Contains("_Physics_") == true || (URL.Contains("physics.json") && URL.Contains("DS_Store") == false))
            {
                Debug.Log("Load L2D Phisics : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded + " File:: " + www.url);
                MatToLoad[MatID].textureData.L2D.AddPhysicsFile(FileName, www.bytes);
            }
            else
            {
                Debug.Log("L2D Data Target MatID : " + MatID + " File:: " + www.url);
                Texture2D T = new Texture2D(8, 8, TextureFormat.DXT5, false);
                www.LoadImageIntoTexture(T);
                if(ComicBrowser.Instance.LowQuality == true)
                {
                    T.Compress(true);
                }
                MatToLoad[MatID].textureData.L2D.AddPictureFile(FileName, T);
            }

            
        }

        /// <summary>
        /// Downloads one material through the gateway and stores it as a MatData with the given ID,
        /// building the request as GetL2DData does. The entry is appended to MatToLoad before the
        /// first yield, so list order follows the order in which loads start. A recycle descriptor
        /// can make it reuse an already loaded material instead of using the download.
        /// </summary>
        IEnumerator GetImg(string AID, string SID, string EID, string FileName, int MatID, bool isAnimateMat = false, string RecycleMatRawData = "",int CameraIndex = 0)
        {
            string pathPrefix = "file://";
            string URL = ComicBrowser.Instance.URL + AID + "/" + SID + "/" + EID + "/" + FileName;
            Debug.Log(URL);
            string Location = AID + "/" + SID + "/" + EID + "/" + FileName;

            JsonData data = new JsonData();
            data["Location"] = Location;

            WWWForm form = new WWWForm();
            int P = ComicServer.instance.CC.GetNextP();
            string En = ComicServer.instance.CC.EncryptP_DefaultKey(data.ToJson(), P);
            form.AddField("e", En);
            form.AddField("p", P);

            WWW www = new WWW(ComicServer.instance.CurDownloadGateWay, form);
            MatData newImg = new MatData(URL);
            newImg.ID = MatID;

            RecycleMatData nRecycleMatData = new RecycleMatData();

            // The descriptor has three ':'-separated parts: the original file name, the preserved
            // ID to reuse, and the ID under which this material is itself preserved. For a:b:c
            // these are a, b and c. Fewer than three parts throws IndexOutOfRangeException.
            if (string.IsNullOrEmpty(RecycleMatRawData) == false)
            {
                string[] SplitedRecycleMatRawData = RecycleMatRawData.Split(':');
                newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData[0];
                newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData[1];
                newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData[2];

                nRecycleMatData.OriginalFileName = SplitedRecycleMatRawData[0];
                nRecycleMatData.UsePreservedID = SplitedRecycleMatRawData[1];
                nRecycleMatData.PreservedID = SplitedRecycleMatRawData[2];
            }

            Debug.LogWarning(RecycleMatRawData);

            // Looks for the first earlier entry whose PreservedID equals this UsePreservedID; an
            // empty UsePreservedID never matches. Setting i to the count ends the loop after the
            // first hit.
            bool CanUseRecycleMat = false;
            int RecycleMatIndex = 0;
            for (int i = 0; i < MatToLoad.Count; i++)
            {
                if (nRecycleMatData.UsePreservedID == MatToLoad[i].textureData.RecycleMatData.PreservedID && string.IsNullOrEmpty(nRecycleMatData.UsePreservedID) == false)
                {
                    Debug.LogWarning("CanUseRecycleMat : " + MatToLoad[i].textureData.RecycleMatData.PreservedID + " as " + nRecycleMatData.OriginalFileName);

                    RecycleMatIndex = i;
                    CanUseRecycleMat = true;
                    i = MatToLoad.Count;
                    
                    Debug.LogWarning("RecycleMatIndex : " + RecycleMatIndex);
                }
            }

			// Appended before any yield, so SetXML's Live2D loops can index it as soon as
			// StartCoroutine returns.
			MatToLoad.Add(newImg);

            if (CanUseRecycleMat == true)
            {
                // Waits frame by frame until the source entry is loaded. Its texture, animation
                // flag and Live2D data are then shared with the new entry under the new ID, and
                // the request is never waited on.
                while (MatToLoad[RecycleMatIndex].isLoaded == false)
                {

                    yield return null;
                }

                newImg.textureData = new TextureData(MatToLoad[RecycleMatIndex].textureData.tex, MatID, MatToLoad[RecycleMatIndex].textureData.isAnimateMat);
                newImg.textureData.name = "Mat" + MatID;
                newImg.textureData.L2D = MatToLoad[RecycleMatIndex].textureData.L2D;

                // The new TextureData replaced the fields set earlier, so the descriptor is
                // applied again.
                string[] SplitedRecycleMatRawData = RecycleMatRawData.Split(':');

                newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData[0];
                newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData[1];
                newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData[2];

                newImg.isLoaded = true;
                Debug.LogWarning(newImg.textureData.RecycleMatData.OriginalFileName + " CreatedFromPreservedMat : " + newImg.textureData.RecycleMatData.UsePreservedID);
            }
            else
            {
                Debug.Log("StartLoading : " + www.url);
                yield return www;
                // isLoaded is set before textureData is filled, but nothing yields in between, so
                // Update never sees a half-built entry.
                newImg.isLoaded = true;
                // The kind is chosen from the URL. .ogg and .mp3 become audio materials that use
                // EditorCore.EC.AudioIcon as their texture, .moc stores Live2D model bytes on the
                // existing texture data, and anything else is treated as an image.
                if (URL.Contains(".ogg") == true)
                {
                    Debug.Log("Load Audio Ogg : " + MatID.ToString() + "Done");
                    newImg.textureData = new TextureData(EditorCore.EC.AudioIcon, MatID, true);
                    newImg.textureData.audioClip = www.GetAudioClip(false, false, AudioType.OGGVORBIS);
                    newImg.textureData.audioClip.name = MatID.ToString();
                }
                else if (URL.Contains(".mp3") == true)
                {
                    Debug.Log("Load Audio Mp3 : " + MatID.ToString() + "Done");
                    newImg.textureData = new TextureData(EditorCore.EC.AudioIcon, MatID, true);
                    newImg.textureData.audioClip = www.GetAudioClip(false, false, AudioType.MPEG);
                }
                else if (URL.Contains(".moc") == true)
                {
                    Debug.Log("Load L2D Data : " + MatID + " Done ::: Bytes = " + www.bytesDownloaded);
                    newImg.textureData.tex = EditorCore.EC.AudioIcon;
                    newImg.textureData.MatID = MatID;
                    newImg.textureData.name = "Mat" + MatID;
                    newImg.textureData.isAnimateMat = true;
                    newImg.textureData.L2D.L2D_MocBytes = www.bytes;
                }
                else
                {
                    if (isClient == true)
                    {
                        // Reader in low quality mode: the image is loaded into a DXT5 texture,
                        // compressed and set as the material's texture; the .jpg test leads to the
                        // same steps either way.
                        if (ComicBrowser.Instance.LowQuality == true)
                        {
                            Texture2D T = new Texture2D(8, 8, TextureFormat.DXT5, false);
                            if (URL.Contains(".jpg"))
                            {
                                www.LoadImageIntoTexture(T);
                                T.Compress(true);
                                newImg.textureData.tex = T;
                                newImg.textureData.SetProperties(MatID, isAnimateMat);
                            }
                            else
                            {
                                www.LoadImageIntoTexture(T);
                                T.Compress(true);
                                newImg.textureData.tex = T;
                                newImg.textureData.SetProperties(MatID, isAnimateMat);
                            }
                        }
                        else
                        {
                            // Otherwise the texture decoded by WWW is wrapped as it is.
                            newImg.textureData = new TextureData(www.texture, MatID, isAnimateMat);
                        }
                    }
                    else
                    {
                        newImg.textureData = new TextureData(www.texture, MatID, isAnimateMat);
                    }



                    // The image branches replace textureData, so the recycle descriptor is set
                    // again here.
                    if (string.IsNullOrEmpty(RecycleMatRawData) == false)
                    {
                        string[] SplitedRecycleMatRawData = RecycleMatRawData.Split(':');
                        newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData[0];
                        newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData[1];
                        newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData[2];
                    }

                }
            }
        }

		/// <summary>
		/// Scans every entry, so with duplicate names the last match is returned; returns null when
		/// none matches.
		/// </summary>
		public BGM_Source GetSpecificBGM(string FileName)
		{
			BGM_Source target = null;
			for(int i = 0;i < BGMs.Count;i++)
			{
				if(BGMs[i].Data.FileName == FileName)
				{
					target = BGMs[i];
				}
			}
			
			return target;
		}
        /// <summary>
        /// Loads a BGM file from a path or URL, and names the entry with the index written as a
        /// string.
        /// </summary>
        IEnumerator GetBGM(string URL, int BGM_Index)
        {
			Debug.Log("Start GetBGM :: " + URL);
            string pathPrefix = "file://";
            URL = URL.Replace(pathPrefix+pathPrefix,pathPrefix);
            Debug.Log(URL);
            WWW www = new WWW(URL);
			
			BGM_Source nBGM = new BGM_Source();
            nBGM.Data.FileName = BGM_Index + "";
            // An existing entry with the same name blocks this one. The new entry is still added
            // at once and removed only after the download finishes; while it is present with null
            // audio, CheckLoadingDone stays false.
            bool CanAdd = true;
			for(int i = 0;i < BGMs.Count;i++)
			{
				if(BGMs[i].Data.FileName == nBGM.Data.FileName)
				{
					CanAdd = false;
				}
			}
            BGMs.Add(nBGM);
            int index = BGMs.Count - 1;
			

            yield return www;
			Debug.Log("GetBGM :: " + URL);
            if (CanAdd == true)
            {
                nBGM.AudioSource = new AudioSource();
                // The clip type follows the extension in the URL; any other extension leaves Audio
                // null.
                if (URL.Contains(".ogg") == true)
                {
                    nBGM.Data.Audio = www.GetAudioClip(false, false, AudioType.OGGVORBIS);
                }
                else if (URL.Contains(".mp3") == true)
                {
                    nBGM.Data.Audio = www.GetAudioClip(false, false, AudioType.MPEG);
                }
            }
            else
            {
                BGMs.Remove(nBGM);
            }
        }

        /// <summary>
        /// Works like the URL overload but fetches through the gateway form and names the entry
        /// with the part of FileName before the first underscore: 3_BGM_x.mp3 gives 3.
        /// </summary>
        IEnumerator GetBGM(string AID, string SID, string EID, string FileName)
        {
			Debug.Log("Start GetBGM :: " + FileName);
            string Location = AID + "/" + SID + "/" + EID + "/" + FileName;

            JsonData data = new JsonData();
            data["Location"] = Location;

            WWWForm form = new WWWForm();
            int P = ComicServer.instance.CC.GetNextP();
            string En = ComicServer.instance.CC.EncryptP_DefaultKey(data.ToJson(), P);
            form.AddField("e", En);
            form.AddField("p", P);

            WWW www = new WWW(ComicServer.instance.CurDownloadGateWay, form);
           
            BGM_Source nBGM = new BGM_Source();
            nBGM.Data.FileName = FileName.Split('_')[0];
            Debug.Log("GetBGM : " + nBGM.Data.FileName);
            bool CanAdd = true;
			for(int i = 0;i < BGMs.Count;i++)
			{
				if(BGMs[i].Data.FileName == nBGM.Data.FileName)
				{
					CanAdd = false;
				}
			}
            BGMs.Add(nBGM);
            int index = BGMs.Count - 1;
			

            yield return www;
			Debug.Log("GetBGM :: " + FileName);
            if (CanAdd == true)
            {
                nBGM.AudioSource = new AudioSource();
                if (FileName.Contains(".ogg") == true)
                {
                    nBGM.Data.Audio = www.GetAudioClip(false, false, AudioType.OGGVORBIS);
                }
                else if (FileName.Contains(".mp3") == true)
                {
                    nBGM.Data.Audio = www.GetAudioClip(false, false, AudioType.MPEG);
                }
            }
            else
            {
                BGMs.Remove(nBGM);
            }
        }
        /// <summary>
        /// Loads a material from a complete URL or file path. It follows the gateway overload step
        /// for step, recycle reuse included, except that audio clip types are not passed explicitly
        /// and low quality images are not compressed.
        /// </summary>
        IEnumerator GetImg(string URL, int MatID, bool isAnimateMat = false, string RecycleMatRawData = "",int CameraIndex = 0)
        {

            
            string pathPrefix = "file://";

            //Image Loading Process
            Debug.Log(URL);
            
            {
                WWW www = new WWW(URL);
                
                //Parse Phase
                MatData newImg = new MatData(URL);
                newImg.ID = MatID;

                RecycleMatData nRecycleMatData = new RecycleMatData();

                if(string.IsNullOrEmpty(RecycleMatRawData) == false)
                {
                    string[] SplitedRecycleMatRawData = RecycleMatRawData.Split(':');
                    newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData[0];
                    newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData[1];
                    newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData[2];

                    nRecycleMatData.OriginalFileName = SplitedRecycleMatRawData[0];
                    nRecycleMatData.UsePreservedID = SplitedRecycleMatRawData[1];
                    nRecycleMatData.PreservedID = SplitedRecycleMatRawData[2];
                }
                
               
                bool CanUseRecycleMat = false;
                int RecycleMatIndex = 0;
                for (int i = 0; i < MatToLoad.Count; i++)
                {
                    if (nRecycleMatData.UsePreservedID == MatToLoad[i].textureData.RecycleMatData.PreservedID && string.IsNullOrEmpty(nRecycleMatData.UsePreservedID) == false)
                    {
                        RecycleMatIndex = i;
                        CanUseRecycleMat = true;
                        i = MatToLoad.Count;
                    }
                }
                
                MatToLoad.Add(newImg);
                
                if(CanUseRecycleMat == true)
                {
                    while (MatToLoad[RecycleMatIndex].isLoaded == false)
                    {

                        yield return null;
                    }

                    newImg.textureData = new TextureData(MatToLoad[RecycleMatIndex].textureData.tex, MatID, MatToLoad[RecycleMatIndex].textureData.isAnimateMat);
                    newImg.textureData.name = "Mat" + MatID;
                    newImg.textureData.L2D = MatToLoad[RecycleMatIndex].textureData.L2D;

                    string[] SplitedRecycleMatRawData = RecycleMatRawData.Split(':');

                    newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData[0];
                    newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData[1];
                    newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData[2];
                    
                    newImg.isLoaded = true;
                }
                else
                {
                    // Direct load: waits for the request, then handles the file by its extension.
                    yield return www;
                    newImg.isLoaded = true;
                    if (URL.Contains(".ogg") == true)
                    {
                        newImg.textureData = new TextureData(EditorCore.EC.AudioIcon, MatID, true);
                        newImg.textureData.audioClip = www.GetAudioClip(false, false);
                        newImg.textureData.audioClip.name = MatID.ToString();
                    }
                    else if (URL.Contains(".mp3") == true)
                    {
                        newImg.textureData = new TextureData(EditorCore.EC.AudioIcon, MatID, true);
                        newImg.textureData.audioClip = www.GetAudioClip(false, false);
                        
                    }
                    else if (URL.Contains(".moc") == true)
                    {
                        newImg.textureData.tex = EditorCore.EC.AudioIcon;
                        newImg.textureData.MatID = MatID;
                        newImg.textureData.name = "Mat" + MatID;
                        newImg.textureData.isAnimateMat = true;
                        newImg.textureData.L2D.L2D_MocBytes = www.bytes;
                    }
                    else
                    {

                        if (isClient == true)
                        {
                            if (ComicBrowser.Instance.LowQuality == true)
                            {
                                Texture2D T = new Texture2D(8, 8, TextureFormat.DXT5, false);
                                if (URL.Contains(".jpg"))
                                {
                                    www.LoadImageIntoTexture(T);
                                    newImg.textureData.tex = T;
                                    newImg.textureData.SetProperties(MatID, isAnimateMat);
                                }
                                else
                                {
                                    www.LoadImageIntoTexture(T);
                                    newImg.textureData.tex = T;
                                    newImg.textureData.SetProperties(MatID, isAnimateMat);
                                }
                            }
                            else
                            {
                                newImg.textureData = new TextureData(www.texture, MatID, isAnimateMat);
                            }
                        }
                        else
                        {
                            newImg.textureData = new TextureData(www.texture, MatID, isAnimateMat);
                        }



                        if (string.IsNullOrEmpty(RecycleMatRawData) == false)
                        {
                            string[] SplitedRecycleMatRawData = RecycleMatRawData.Split(':');
                            newImg.textureData.RecycleMatData.OriginalFileName = SplitedRecycleMatRawData[0];
                            newImg.textureData.RecycleMatData.UsePreservedID = SplitedRecycleMatRawData[1];
                            newImg.textureData.RecycleMatData.PreservedID = SplitedRecycleMatRawData[2];
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Creates or reuses a sprite for the MatToLoad entry named MatName. A sprite from
        /// PreservedMat is reset and reused first; otherwise MatPrefab is instantiated. The sprite
        /// is then parented, layered, given its collection and, when model bytes exist, a Live2D
        /// child, and finally added to MatOnStage.
        /// </summary>
        public MatBase CreateSprite(string MatName)
        {
            MatBase NewMat = null;
            if (PreservedMat.Count > 0)
            {
                // ResetParameters runs before the reused sprite receives its new data.
                PreservedMat[0].ResetParameters();
                NewMat = PreservedMat[0];
                NewMat.textureData = GetMat(MatName);
                PreservedMat.RemoveAt(0);
                NewMat.ViewerBelongs = this.gameObject.GetComponent<Viewer>();
                NewMat.textureData = GetMat(MatName);
                // On reuse, the material's Live2D data is replaced with a fresh, empty L2DData.
                NewMat.textureData.L2D = new L2DData();

                // The new texture data goes first in AnimateSpriteMatData, followed by whatever
                // the reused sprite already held: [old1, old2] becomes [new, old1, old2].
                if (NewMat.AnimateSpriteMatData.Count == 0)
                {
                    NewMat.AnimateSpriteMatData.Add(NewMat.textureData);
                }
                else
                {
                    List<TextureData> MatDatas = new List<TextureData>();

                    for (int i = 0; i < NewMat.AnimateSpriteMatData.Count; i++)
                    {
                        MatDatas.Add(NewMat.AnimateSpriteMatData[i]);
                    }

                    NewMat.AnimateSpriteMatData.Clear();
                    NewMat.AnimateSpriteMatData.Add(NewMat.textureData);

                    for (int i = 0; i < MatDatas.Count; i++)
                    {
                        NewMat.AnimateSpriteMatData.Add(MatDatas[i]);
                    }
                }


                Debug.Log("Created " + MatName + " with preserved mat");
            }
            else
            {
                GameObject newMat = Instantiate(MatPrefab.gameObject) as GameObject;
                NewMat = newMat.GetComponent<MatBase>();
                NewMat.ViewerBelongs = this.gameObject.GetComponent<Viewer>();
                NewMat.textureData = GetMat(MatName);
            }


            // SetParent with true keeps the world position; localPosition is set to zero below
            // when MatToLoad is not empty.
            if (ViewerAnchor)
            {
                NewMat.transform.SetParent(ViewerAnchor, true);
                NewMat.Scale = Vector3.one;
            }
            Debug.Log("LAYER ::" + NewMat.textureData.MatID);
            // The sprite's layer follows its material ID.
            NewMat.SetLayer(NewMat.textureData.MatID);
            if (NewMat.textureData.isAnimateMat == true)
            {
                // Animated materials start invisible.
                NewMat.setAlpha(0f);
            }
			
			// The collection is looked up by the scene object named "Atlas - Mat" followed by the
			// ID, for example "Atlas - Mat4".
			if(NewMat.textureData.CollectionData == null)
			{
				NewMat.textureData.CollectionData = GameObject.Find("Atlas - Mat" + NewMat.textureData.MatID).GetComponent<tk2dSpriteCollectionData>();
			}
			
            if (MatToLoad.Count != 0)
            {
                NewMat.transform.localPosition = new Vector3(0, 0, 0);
            }

            // A Live2D object is created under the sprite only when model bytes were loaded,
            // scaled to 225 times unit size.
            if(NewMat.textureData.L2D.L2D_MocBytes.Length > 0)
            {
                L2D_Object go = Instantiate (L2DPrefab) as L2D_Object;
                go.transform.SetParent(NewMat.transform);
                go.transform.localScale = Vector3.one*225f;
                NewMat.L2DObj = go;
            }

            MatOnStage.Add(NewMat);

            // The list is sorted by ascending MatID after each addition.
            MatOnStage.Sort ((MatBase s1, MatBase s2) => s1.textureData.MatID.CompareTo (s2.textureData.MatID));


            return NewMat;
        }

        /// <summary>
        /// Same flow as the name overload, but it takes the texture data directly, keeps that
        /// data's Live2D content, and sets the owner to ComicBrowser.Instance.V rather than this
        /// viewer.
        /// </summary>
        public MatBase CreateSprite(TextureData TexData)
        {
            MatBase NewMat = null;

            if (PreservedMat.Count > 0)
            {
                PreservedMat[0].ResetParameters();
                NewMat = PreservedMat[0];
                NewMat.textureData = TexData;
                PreservedMat.RemoveAt(0);
                NewMat.ViewerBelongs = ComicBrowser.Instance.V;
                NewMat.textureData = TexData;

                if (NewMat.AnimateSpriteMatData.Count == 0)
                {
                    NewMat.AnimateSpriteMatData.Add(NewMat.textureData);
                }
                else
                {
                    List<TextureData> MatDatas = new List<TextureData>();

                    for (int i = 0; i < NewMat.AnimateSpriteMatData.Count; i++)
                    {
                        MatDatas.Add(NewMat.AnimateSpriteMatData[i]);
                    }

                    NewMat.AnimateSpriteMatData.Clear();
                    NewMat.AnimateSpriteMatData.Add(NewMat.textureData);

                    for (int i = 0; i < MatDatas.Count; i++)
                    {
                        NewMat.AnimateSpriteMatData.Add(MatDatas[i]);
                    }
                }
            }
            else
            {
                GameObject newMat = Instantiate(MatPrefab.gameObject) as GameObject;
                NewMat = newMat.GetComponent<MatBase>();
                NewMat.ViewerBelongs = ComicBrowser.Instance.V;
                NewMat.textureData = TexData;
            }


            if (ViewerAnchor)
            {
                NewMat.transform.SetParent(ViewerAnchor, true);
                NewMat.Scale = Vector3.one;
            }
            NewMat.SetLayer(NewMat.textureData.MatID);
            if (NewMat.textureData.isAnimateMat == true)
            {
                NewMat.setAlpha(0f);
            }
			
				if(NewMat.textureData.CollectionData == null)
				{
					NewMat.textureData.CollectionData = GameObject.Find("Atlas - Mat" + NewMat.textureData.MatID).GetComponent<tk2dSpriteCollectionData>();
				}

            if (MatToLoad.Count != 0)
            {
                NewMat.transform.localPosition = new Vector3(0, 0, 0);
            }

            if(NewMat.textureData.L2D.L2D_MocBytes.Length > 0)
            {
                L2D_Object go = Instantiate (L2DPrefab) as L2D_Object;
                go.transform.SetParent(NewMat.transform);
                go.transform.localScale = Vector3.one * 225f;
                NewMat.L2DObj = go;
            }

            MatOnStage.Add(NewMat);
            MatOnStage.Sort((MatBase s1, MatBase s2) => s1.textureData.MatID.CompareTo(s2.textureData.MatID));
            return NewMat;
        }

        /// <summary>
        /// Update uses this for most entries. After picking a preserved or new sprite, it
        /// overwrites the texture data's recycle descriptor and MatID with the given values; Update
        /// passes the entry's MatToLoad position as MatID.
        /// </summary>
        public MatBase CreateSpriteFromRecycledMat(TextureData TexData, RecycleMatData RMD, int MatID)
        {
            MatBase NewMat = null;

            if (PreservedMat.Count > 0)
            {
                PreservedMat[0].ResetParameters();
                NewMat = PreservedMat[0];
                NewMat.textureData = TexData;
                PreservedMat.RemoveAt(0);
                NewMat.ViewerBelongs = ComicBrowser.Instance.V;
                NewMat.textureData = TexData;

                if (NewMat.AnimateSpriteMatData.Count == 0)
                {
                    NewMat.AnimateSpriteMatData.Add(NewMat.textureData);
                }
                else
                {
                    List<TextureData> MatDatas = new List<TextureData>();

                    for (int i = 0; i < NewMat.AnimateSpriteMatData.Count; i++)
                    {
                        MatDatas.Add(NewMat.AnimateSpriteMatData[i]);

                    }

                    NewMat.AnimateSpriteMatData.Clear();
                    NewMat.AnimateSpriteMatData.Add(NewMat.textureData);

                    for (int i = 0; i < MatDatas.Count; i++)
                    {
                        NewMat.AnimateSpriteMatData.Add(MatDatas[i]);
                    }
                }
            }
            else
            {

                // A new sprite's owner is ComicBrowser.Instance.V on the client and
                // Comic.comic.ViewerPrefab in the editor.
                MatBase newMat = Instantiate(MatPrefab) as MatBase;
                NewMat = newMat;
                
                if(ComicServer.instance.isClient == true)
                {
                    NewMat.ViewerBelongs = ComicBrowser.Instance.V;
                }
                else
                {
                    NewMat.ViewerBelongs = Comic.comic.ViewerPrefab;
                }
                NewMat.textureData = TexData;
            }

            // The descriptor and ID are assigned before SetLayer, so the layer uses the MatID
            // passed in.
            NewMat.textureData.RecycleMatData = RMD;
            NewMat.textureData.MatID = MatID;
            NewMat.SetLayer(NewMat.textureData.MatID);
			
				// Here the found collection is assigned to the sprite itself, and
				// textureData.CollectionData stays null.
				if(NewMat.textureData.CollectionData == null)
				{
					NewMat.sprite.Collection = GameObject.Find("Atlas - Mat" + NewMat.textureData.MatID).GetComponent<tk2dSpriteCollectionData>();
				}

            if (ViewerAnchor)
            {
                NewMat.transform.SetParent(ViewerAnchor, true);
                NewMat.Scale = Vector3.one;
            }
            NewMat.SetLayer(NewMat.textureData.MatID);
            if (NewMat.textureData.isAnimateMat == true)
            {
                NewMat.setAlpha(0f);
            }

            if (MatToLoad.Count != 0)
            {
                NewMat.transform.localPosition = new Vector3(0, 0, 0);
            }

            if(NewMat.textureData.L2D.L2D_MocBytes.Length > 0)
            {
                L2D_Object go = Instantiate (L2DPrefab) as L2D_Object;
                go.transform.SetParent(NewMat.transform);
                go.transform.localScale = Vector3.one * 225f;
                NewMat.L2DObj = go;
            }

            MatOnStage.Add(NewMat);
            MatOnStage.Sort((MatBase s1, MatBase s2) => s1.textureData.MatID.CompareTo(s2.textureData.MatID));
            return NewMat;
        }


        /// <summary>
        /// Makes a separate copy of a material's sprite for another page. The copy is named MatName
        /// plus the page index, owned by that page's viewer, parented under ViewerAnchor at the
        /// local origin, and never added to MatOnStage, so the CleanStage methods here do not
        /// destroy it.
        /// </summary>
        public MatBase CreateSpriteDuplicate(string MatName, int PageIndex)
        {
            GameObject newMat = Instantiate(MatPrefab.gameObject) as GameObject;
            newMat.name = MatName + " " + PageIndex;
            MatBase NewMat = newMat.GetComponent<MatBase>();
            NewMat.ViewerBelongs = Comic.comic.GetViewer(PageIndex);
            NewMat.textureData = GetMat(MatName);
            NewMat.SetLayer(NewMat.textureData.MatID, true);
            NewMat.sprite.Collection = GameObject.Find("Atlas - Mat" + NewMat.textureData.MatID).GetComponent<tk2dSpriteCollectionData>();
            
            NewMat.transform.SetParent(ViewerAnchor);
            NewMat.transform.localPosition = new Vector3(0, 0, 0);
			
				if(NewMat.textureData.CollectionData == null)
				{
					NewMat.textureData.CollectionData = GameObject.Find("Atlas - Mat" + NewMat.textureData.MatID).GetComponent<tk2dSpriteCollectionData>();
				}
				
			// Only logs the first sprite definition name of every collection found in the scene.
			tk2dSpriteCollectionData[] PageCollections = GameObject.FindObjectsOfType<tk2dSpriteCollectionData>();
			
			for(int i = 0;i < PageCollections.Length;i++)
			{
				Debug.Log(PageCollections[i].spriteDefinitions[0].name);
			}
			
            return NewMat;
        }

        /// <summary>
        /// Duplicate built from texture data. It is not parented, and SpriteFromText is rebuilt
        /// only when the texture data has no collection yet.
        /// </summary>
        public MatBase CreateSpriteDuplicate(TextureData textureData, int PageIndex)
        {
            GameObject newMat = Instantiate(MatPrefab.gameObject) as GameObject;
            
            MatBase NewMat = newMat.GetComponent<MatBase>();
            
            NewMat.ViewerBelongs = Comic.comic.GetViewer(PageIndex);
            NewMat.textureData = textureData;
            NewMat.SetLayer(NewMat.textureData.MatID, true);
            
            NewMat.sprite.Collection = GameObject.Find("Atlas - Mat" + NewMat.textureData.MatID).GetComponent<tk2dSpriteCollectionData>();

            
            if(NewMat.textureData.CollectionData == null)
            {
                NewMat.SpriteFromText.ForceBuild();
                NewMat.textureData.CollectionData = GameObject.Find("Atlas - Mat" + NewMat.textureData.MatID).GetComponent<tk2dSpriteCollectionData>();
            }

            tk2dSpriteCollectionData[] PageCollections = GameObject.FindObjectsOfType<tk2dSpriteCollectionData>();
            
            for(int i = 0;i < PageCollections.Length;i++)
            {
                Debug.Log(PageCollections[i].spriteDefinitions[0].name);
            }

            return NewMat;
        }
        
        /// <summary>
        /// Like the texture data overload, but it always rebuilds SpriteFromText before the
        /// collection lookup.
        /// </summary>
        public MatBase CreateSpriteDuplicateForceBuild(TextureData textureData, int PageIndex)
        {
            GameObject newMat = Instantiate(MatPrefab.gameObject) as GameObject;
            MatBase NewMat = newMat.GetComponent<MatBase>();
            NewMat.ViewerBelongs = Comic.comic.GetViewer(PageIndex);
            NewMat.textureData = textureData;
            NewMat.SetLayer(NewMat.textureData.MatID, true);
            NewMat.sprite.Collection = GameObject.Find("Atlas - Mat" + NewMat.textureData.MatID).GetComponent<tk2dSpriteCollectionData>();
			NewMat.SpriteFromText.ForceBuild();
            
				if(NewMat.textureData.CollectionData == null)
				{
					NewMat.textureData.CollectionData = GameObject.Find("Atlas - Mat" + NewMat.textureData.MatID).GetComponent<tk2dSpriteCollectionData>();
				}

			tk2dSpriteCollectionData[] PageCollections = GameObject.FindObjectsOfType<tk2dSpriteCollectionData>();
			
			for(int i = 0;i < PageCollections.Length;i++)
			{
				Debug.Log(PageCollections[i].spriteDefinitions[0].name);
			}

            return NewMat;
        }

        /// <summary>
        /// Assigns the collection of the scene object "Atlas - " plus MatName to every MatToLoad
        /// entry with that name.
        /// </summary>
        public void SetCollectionData(string MatName)
        {
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.textureData.name == MatName)
                {
                    nMat.textureData.CollectionData = GameObject.Find("Atlas - " + MatName).GetComponent<tk2dSpriteCollectionData>();
                }
            }
        }

        /// <summary>
        /// Stops the current frame without destroying sprites; they move to MatOnStageToClear for
        /// CleanStageAndBuildSprites_Part2. Tweens are killed without being completed, MatToLoad is
        /// emptied, sound stops, AutoNext turns off and the top plane becomes transparent. Passing
        /// false keeps this viewer's coroutines running.
        /// </summary>
        public void CleanStage(bool ShouldStopAllCoroutines = true)
        {
            XMLString = string.Empty;
            if (ShouldStopAllCoroutines == true)
            {
                StopAllCoroutines();
            }
            FrameEndedHintObject.PlayingSwitch(false);
            PlayingComic = false;
            // -2 returns the sleep timeout to the system setting.
            Screen.sleepTimeout = -2;
            foreach (MatBase nMat in MatOnStage)
            {
                nMat.StopAllCoroutines();
            }

            DOTween.KillAll(false);
			MatToLoad.Clear();
            
            foreach(MatBase nMat in MatOnStage)
            {
                MatOnStageToClear.Add(nMat);
            }
            SoundSystem.StopAllSound();
            MatOnStage.Clear();
            AutoNext = false;
            TopPlane.Instance().Alpha = 0f;
        }



        /// <summary>
        /// Like CleanStage, except that sprites are destroyed at once. The only survivors are those
        /// among the first PreserveCount sprites in MatOnStage order whose anchor is MiddleCenter;
        /// they go to PreservedMat with their Live2D object disabled and scale 0, ready for the
        /// next CreateSprite calls. For PreserveCount 2 and anchors [MiddleCenter, LowerLeft,
        /// MiddleCenter], only the first sprite is kept.
        /// </summary>
        public void CleanStage_Preserve(int PreserveCount, bool ShouldStopAllCoroutines = true)
        {
            Debug.Log("CleanStage_Preserve:"+PreserveCount);
            XMLString = string.Empty;
            if (ShouldStopAllCoroutines == true)
            {
                StopAllCoroutines();
            }
            FrameEndedHintObject.PlayingSwitch(false);
            PlayingComic = false;
            Screen.sleepTimeout = -2;
            foreach (MatBase nMat in MatOnStage)
            {
                nMat.StopAllCoroutines();
            }

            DOTween.KillAll(false);

            MatToLoad.Clear();

            for (int i = 0; i < MatOnStage.Count; i++)
            {
                // Copies are cleared on every sprite, whether it is kept or destroyed.
                MatOnStage[i].ClearCopies();
                if (i <= PreserveCount - 1)
                {
					if(MatOnStage[i].Anchor == tk2dBaseSprite.Anchor.MiddleCenter)
					{
						MatOnStage[i].DisableL2DObj();
						PreservedMat.Add(MatOnStage[i]);
						MatOnStage[i].setScale(0f);
					}
					else
					{
						Destroy(MatOnStage[i].gameObject);	
					}
                }
                else
                {
                    Destroy(MatOnStage[i].gameObject);
                }
            }
            Debug.Log("SetCameraToDefault ");

            // Cameras go back to their defaults before the next frame's commands run.
            foreach (CameraBase nCam in CameraOnStage)
            {
                nCam.SetToDefault();
            }
			
            SoundSystem.StopAllSound();
            MatOnStage.Clear();
            AutoNext = false;
            Debug.Log("Cleaned");
        }

        /// <summary>
        /// Editor path: completes all tweens (jumping them to their end values) before killing
        /// them, destroys the sprites on stage at once, and sets Phase to LOADING.
        /// </summary>
        public void CleanStageAndBuildSprites()
        {
            XMLString = string.Empty;
            DOTween.CompleteAll();
            DOTween.KillAll(false);
            MatToLoad.Clear();
            foreach (MatBase nMat in MatOnStage)
            {
                nMat.ClearCopies();
                Destroy(nMat.gameObject);
            }
            MatOnStage.Clear();

            Phase = ViewerPhase.LOADING;
        }

        /// <summary>
        /// Client first half: the old sprites wait in MatOnStageToClear, still visible, until
        /// Update calls Part2 after the new sprites are built.
        /// </summary>
        public void CleanStageAndBuildSprites_Part1()
        {
            XMLString = string.Empty;
            DOTween.CompleteAll();
            DOTween.KillAll(false);
            MatToLoad.Clear();
            foreach (MatBase nMat in MatOnStage)
            {
                MatOnStageToClear.Add(nMat);
            }
            MatOnStage.Clear();

            Phase = ViewerPhase.LOADING;
        }

        /// <summary>
        /// Destroys the sprites collected by Part1 or CleanStage and resets every camera to its
        /// default.
        /// </summary>
        public void CleanStageAndBuildSprites_Part2()
        {
            foreach (MatBase nMat in MatOnStageToClear)
            {
                nMat.ClearCopies();
                Destroy(nMat.gameObject);
            }

            foreach (CameraBase nCAM in CameraOnStage )
            {
                nCAM.SetToDefault();
            }

            MatOnStageToClear.Clear();
        }

        /// <summary>
        /// Returns the collection of the first MatToLoad entry that uses this exact texture object
        /// (compared by reference) and already has a collection; returns null otherwise.
        /// </summary>
        public tk2dSpriteCollectionData GetCollection(Texture2D tex)
        {
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.textureData.tex == tex)
                {
                    if (nMat.textureData.CollectionData != null)
                    {
                        return nMat.textureData.CollectionData;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The same lookup, matched by texture data name.
        /// </summary>
        public tk2dSpriteCollectionData GetCollection(string texName)
        {
			Debug.Log("TryGetCollection :: " + texName);
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.textureData.name == texName)
                {
                    if (nMat.textureData.CollectionData != null)
                    {
						Debug.Log("GetCollection :: " + texName);
                        return nMat.textureData.CollectionData;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True when an entry using this texture object already has a collection.
        /// </summary>
        public bool IsCollectionBuilded(Texture2D tex)
        {
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.textureData.tex == tex)
                {
                    if (nMat.textureData.CollectionData != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsCollectionBuilded(string texName)
        {
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.textureData.name == texName)
                {
                    if (nMat.textureData.CollectionData != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only when an entry with a collection matches both the name and the texture object.
        /// </summary>
        public bool IsCollectionBuilded(string texName,Texture2D t)
        {
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.textureData.name == texName)
                {
                    if (nMat.textureData.CollectionData != null)
                    {
                        if(nMat.textureData.tex == t)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when any MatToLoad entry uses this texture object, whether or not it has a
        /// collection.
        /// </summary>
        public bool IsMatRepeat(Texture2D tex)
        {
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.textureData.tex == tex)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsMatRepeat(string texName)
        {
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.textureData.name == texName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first entry with that name, or null.
        /// </summary>
        public TextureData GetMat(string MatName)
        {
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.textureData.name == MatName)
                {
                    return nMat.textureData;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry whose texture data has that MatID, scanning the list instead of
        /// indexing MatToLoad.
        /// </summary>
        public TextureData GetMat(int MatID)
        {
            foreach (MatData nMat in MatToLoad)
            {
                if (nMat.textureData.MatID == MatID)
                {
                    return nMat.textureData;
                }
            }
            return null;
        }

        /// <summary>
        /// Switches to a frame whose materials a MatDataHandler has already loaded. It cleans the
        /// stage (fully in the editor, deferring destruction on the client), copies each entry with
        /// the handler's texture data, and moves over BGMs not yet present before emptying the
        /// handler's BGM list. It then rebuilds the commands from the handler's frame node and sets
        /// viaPreload, so the next CheckLoadingDone marks everything loaded.
        /// </summary>
        public void GetPreloadData(MatDataHandler MDH)
        {
            if (ComicServer.instance.isClient == false)
            {
                CleanStageAndBuildSprites();
            }
            else
            {
                CleanStageAndBuildSprites_Part1();
            }
            for (int i = 0; i < MDH.MatToLoad.Count; i++)
            {
                MatData newMat = new MatData(MDH.MatToLoad[i].URL);
                newMat.isLoaded = false;
                newMat.textureData = MDH.MatToLoad[i].textureData;
                newMat.ID = MDH.MatToLoad[i].ID;
                MatToLoad.Add(newMat);
            }

            for (int i = 0; i < MDH.BGMs.Count; i++)
            {
                if (BGMs.Contains(MDH.BGMs[i]) == false)
                {
                    BGMs.Add(MDH.BGMs[i]);
                }
            }

            MDH.BGMs.Clear();
            // Entries are first marked not loaded; viaPreload flips them back inside
            // CheckLoadingDone.
            foreach (MatData nMat in MatToLoad)
            {
                nMat.isLoaded = false;
            }
			isFrameEnded = false;
            XMLString = MDH.XMLString;
            CommandReader.ClearCommand();
            FrameNode = MDH.FrameNode;
            Page = MDH.Page;
            
            XmlNodeList CommandNodes = FrameNode.SelectNodes("child::Command");
            for (int i = 0; i < CommandNodes.Count; i++)
            {
                CommandXMLToCommandNode(CommandNodes[i]);
            }

            CommandNodes = FrameNode.SelectNodes("child::CameraCommand");
            for (int i = 0; i < CommandNodes.Count; i++)
            {
                CommandXMLToCameraCommandNode(CommandNodes[i]);
            }
            
            // If any material is animated, viaPreload is set only after the end of the current
            // frame, through delay(); otherwise it is set immediately.
            bool hasAniMat = false;
            for (int i = 0; i < MatToLoad.Count; i++)
            {
                if(MatToLoad[i].textureData.isAnimateMat == true)
                {
                    hasAniMat = true;
                }
            }

            if (hasAniMat == true)
            {
                StartCoroutine(delay());
            }
            else
            {
                viaPreload = true;
            }

            PlayingComic = true;
        }

        private IEnumerator delay()
        {
            yield return new WaitForEndOfFrame();
            viaPreload = true;
        }

        /// <summary>
        /// Flips EnableL2DModel, which OnLoadingComplete checks before starting the Live2D model on
        /// page 1.
        /// </summary>
        public void Live2DDemoSwitch()
        {
            if (EnableL2DModel == true)
            {
                EnableL2DModel = false;
            }
            else
            {
                EnableL2DModel = true;
            }
        }

        /// <summary>
        /// On the client, collects the materials that frames after the current page will reuse. For
        /// each MaterialPath in a later frame whose next sibling is PreservedMatData, it takes
        /// entries from MatToLoad and from the previous RecycledMatData whose PreservedID occurs in
        /// that descriptor, copies them as loaded MatData, and skips any whose URL is already
        /// collected. The collected list then replaces RecycledMatData.
        /// </summary>
        public void OnLoadingComplete()
        {
            if (isClient == true)
            {
                Resources.UnloadUnusedAssets();
                List<MatData> newRecycleDatas = new List<MatData>();
                // Runs from the frame after Page up to the count of
                // ComicBrowser.Instance.FrameXmls.
                for (int TargetViewerIndex = Page + 1; TargetViewerIndex < ComicBrowser.Instance.FrameXmls.Count; TargetViewerIndex++)
                {
                    parser = new XMLParserd();
                    XmlNode targetFrameXML = ComicBrowser.Instance.FrameXmlNodes[TargetViewerIndex];
                    XmlNodeList materials = targetFrameXML.SelectNodes("descendant::MaterialPath");
                    int Count = materials.Count;

                    for (int i = 0; i < Count; i++)
                    {
                        if(materials[i].NextSibling != null && materials[i].NextSibling.LocalName == "PreservedMatData")
                        {
                            string RecycleMatPath = materials[i].NextSibling.InnerText;
                            Debug.LogWarning(RecycleMatPath);
                            foreach (MatData nMat in MatToLoad)
                            {
                                Debug.Log("Checking: " + nMat.textureData.RecycleMatData.PreservedID);
                                if (string.IsNullOrEmpty(nMat.textureData.RecycleMatData.PreservedID) == false)
                                {
                                    // Matching is by substring, so ID 1 also matches a descriptor
                                    // that contains 12.
                                    if (RecycleMatPath.Contains(nMat.textureData.RecycleMatData.PreservedID))
                                    {
                                        Debug.Log("Recyceled Mat : " + nMat.textureData.RecycleMatData.PreservedID + " For page " + TargetViewerIndex);
                                        MatData newMat = new MatData(nMat.URL);
                                        newMat.textureData = nMat.textureData;
                                        newMat.isLoaded = true;
                                        // isDup stays true only when no collected entry has the
                                        // same URL, and true means the entry is added.
                                        bool isDup = true;
                                        for (int k = 0; k < newRecycleDatas.Count; k++)
                                        {
                                            if (newRecycleDatas[k].URL == newMat.URL)
                                            {
                                                isDup = false;
                                            }
                                        }

                                        if (isDup == true && RecycledMatData.Contains(newMat) == false)
                                        {
                                            Debug.Log("Recyceled Mat : " + nMat.textureData.RecycleMatData.PreservedID + " For page " + TargetViewerIndex);
                                            newRecycleDatas.Add(newMat);
                                        }
                                    }
                                }

                            }

                            // Entries recycled for earlier frames are carried over again when a
                            // later frame still refers to them; the rest drop out when
                            // RecycledMatData is replaced.
                            foreach (MatData nMat in RecycledMatData)
                            {
                                Debug.Log("Checking: " + nMat.textureData.RecycleMatData.PreservedID);
                                if (string.IsNullOrEmpty(nMat.textureData.RecycleMatData.PreservedID) == false)
                                {
                                    if (RecycleMatPath.Contains(nMat.textureData.RecycleMatData.PreservedID))
                                    {
                                        MatData newMat = new MatData(nMat.URL);
                                        newMat.textureData = nMat.textureData;
                                        newMat.isLoaded = true;
                                        bool isDup = true;
                                        for (int k = 0; k < newRecycleDatas.Count; k++)
                                        {
                                            if (newRecycleDatas[k].URL == newMat.URL)
                                            {
                                                isDup = false;
                                            }
                                        }

                                        if (isDup == true && RecycledMatData.Contains(newMat) == false)
                                        {
                                            Debug.Log("Recyceled Mat : " + nMat.textureData.RecycleMatData.PreservedID + " For page " + TargetViewerIndex);
                                            newRecycleDatas.Add(newMat);
                                        }
                                    }
                                }

                            }

                        }

                    }
                }

                RecycledMatData = newRecycleDatas;
            }

            // Starts the Live2D model only on page 1, and only when the demo switch is on.
            if (L2DModel != null && Page == 1 && EnableL2DModel == true)
            {
                L2DModel.StartPlaying();
            }
        }

        /// <summary>
        /// Counts occurrences of the opening tag &lt;key&gt; in block. For
        /// &lt;A&gt;x&lt;/A&gt;&lt;A&gt;y&lt;/A&gt; with key A the result is 2, since &lt;/A&gt;
        /// does not match. The key is used as a regex pattern, so any regex special characters in
        /// it take effect.
        /// </summary>
        public static int GetCountOf(string block, string key)
        {
            key = "<" + key + ">";
            MatchCollection m = null;
            Regex r = new Regex(key);
            m = r.Matches(block);
            return m.Count;
        }

    }
