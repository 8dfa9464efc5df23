// The start (player/): the scene tables — what each program's scenes hold, read from the code: the objects reached
// through Instance/FindObjectOfType/GameObject.Find (named and placed as the code looks them up), the screens the
// flows show, and the inspector values the jobs need (lists of slots, pages, prefab parts, strings, addresses).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Scene = SceneBuilder.Scene;

public static class Scenes
{
	/// <summary>Scene names by build index, for SceneManager.LoadScene(string).</summary>
	public static string[] Names(string program)
	{
		return program == "editor" ? new[] { "Editor", "Editor" } : new[] { "Reader" };
	}

	/// <summary>The table of scene n of the program, or null when the code's scene n has no known content.
	/// The reader loads 0 (its only scene; restarts and language changes reload it); the editor loads 0 (server
	/// switch in LoginSystem, ReloadClient) and 1 (EditorCore's Tab+Return restart): both are the editor's scene.</summary>
	public static Action<Scene> Get(string program, int index)
	{
		if (program == "reader") return index == 0 ? Reader : null;
		if (program == "editor") return index <= 1 ? Editor : (Action<Scene>)null;
		return null;
	}

	/// <summary>The localized strings LanguageManager parses (src/Resources/Language.json).</summary>
	public static string LanguageJson()
	{
		string file = Path.Combine(AppContext.BaseDirectory, "Language.json");
		for (string dir = Directory.GetCurrentDirectory(); !File.Exists(file) && dir != null; dir = Path.GetDirectoryName(dir))
			file = Path.Combine(dir, "src", "Resources", "Language.json");
		return File.Exists(file) ? File.ReadAllText(file) : "[]";
	}

	// ---- the small scenes (--scene Type[,Type...]): each root named after its type, plus what its code looks up ----
	public static void Small(Scene s, Type root)
	{
		switch (root.Name)
		{
			case "BrowserTester": // logs the server's replies through ComicServer
				Server(s);
				break;
			case "BlockTest": // BtnBlock loads the cover of the episode its inspector names (the seeded episode 1)
				Server(s);
				s.Obj("CanvasScalerVer2", typeof(CanvasScalerVer2));
				s.Obj("LoadingObj_Client", typeof(Canvas), typeof(LoadingObj_Client));
				s.Inactive("BlockTest.BtnB"); // shown by the user: its OnEnable loads the cover (call BlockTest.BtnB.gameObject.SetActive true)
				s.Set<BlockTest>(b =>
				{
					b.BtnB.Json_EpisodeInfo.EID = "1";
					b.BtnB.Json_EpisodeInfo.s_SID = b.BtnB.Json_EpisodeInfo.s_AID = "1";
					b.BtnB.Json_EpisodeInfo.FileURL = s.Server + "/Bookcase/1/1/1";
				});
				break;
			case "TestMain": // Awake finds its child "Notification"; its push-server address is this machine
				Server(s);
				s.Obj("TestMain/Notification", typeof(NotificationMgr), typeof(SimpleCellHttp));
				s.Set<SimpleCellHttp>(h => h.HttpServerIP = new Uri(s.Server).Authority);
				break;
			case "ConnectionTestScript": // the portal addresses it offers are this machine's portal
				s.Set<ConnectionTestScript>(c => c.PortalURL = c.ParadisePortalURL = s.Server + "/portal");
				break;
			case "ConnectionTesting": // the picture it times is a file of this machine (the seeded author's portrait)
				s.Set<ConnectionTesting>(c => c.PictureURL = s.Server + "/Bookcase/1/Cover.jpg");
				break;
			case "EvdatorServer": // reads ComicServer.PrintLogs; its portal addresses are this machine's portal (which names the gateway)
				Server(s);
				s.Set<EvdatorServer>(e => e.Portal_URL = e.Paradise_URL = s.Server + "/portal");
				break;
			case "ColorPickerDemo": // the picker opens on a click; its sliders run 0..255
				s.Inactive("ColorPickerDemo.picker");
				s.Set<ColorPickerDemo>(d => { foreach (Slider sl in d.picker.GetComponentsInChildren<Slider>(true)) sl.maxValue = 255; });
				break;
			case "SimpleModel": // the model files the scene holds: a stand-in moc, an empty setting and a short motion
				s.Set<SimpleModel>(m => { m.mocFile = new TextAsset("moc"); m.modelJson = new TextAsset("{}"); m.motionFile = new TextAsset("$fps=30\nPARAM_ANGLE_X=0,15,30"); });
				break;
			case "GetAuthorStoriesInfo": // lists the series of the author typed in; its Update sizes the list with CanvasScalerVer2
				Server(s);
				s.Obj("CanvasScalerVer2", typeof(CanvasScalerVer2));
				break;
			case "SpriteBase": // its viewer's Live2D model is loaded only with its files
				s.Inactive("Viewer.L2DModel");
				break;
		}
		s.Obj(root.Name, root); // after what it looks up, which is then awake
	}

	// ComicServer alone: the reader's hubs it names are not in a small scene.
	static void Server(Scene s)
	{
		s.Obj("ComicServer", typeof(ComicServer));
		s.None("ComicServer.SPM");
		s.None("ComicServer.AccountManagerOnClient");
	}

	// ---- parts both programs hold ----
	static void Common(Scene s, bool isClient)
	{
		s.Obj("LanguageManager", typeof(LanguageManager));
		s.Obj("PrefData", typeof(PrefData));
		s.Obj("ComicServer", typeof(ComicServer));
		s.Obj("EditorCore", typeof(EditorCore));
		s.Obj("SoundSystem", typeof(SoundSystem));
		for (int i = 0; i < 4; i++) s.Obj("SoundSystem/SFX" + i, typeof(AudioSource)); // the effect sources PlaySFX takes an idle one of
		s.Obj("CanvasScalerVer2", typeof(CanvasScalerVer2));
		s.Obj("CommandWeaver", typeof(CommandWeaver));
		s.Obj("CommandReader", typeof(CommandReader));
		// MatBase (TopPlane, the material prefabs) draws with tk2d sprites on its own object (UIBase.sprite).
		s.Same("MatBase.Sprite");
		s.Same("MatBase.SpriteFromText");
		s.None("TextureData.CollectionData"); // built at run time ("Atlas - <name>"), as the viewer lays out a frame
		s.None("MatBase.MatBaseBelong"); // set on the copies a material makes
		s.Set<EditorCore>(e => e.topPlane.TopPlane = true); // its inspector flag: a fade to clear keeps it (MatBase.OnFadeEnd)
		s.Set<EditorCore>(e => e.AudioIcon = Icon()); // the picture a sound material shows
		// The viewer plays the frames (the editor previews with it): Comic finds it by the name "ViewerPrefab".
		s.Obj("Comic", typeof(Comic));
		s.Obj("ViewerPrefab", typeof(Viewer));
		s.Inactive("Viewer.L2DModel"); // a Live2D model is loaded only with its files
		s.Set<Viewer>(v => v.isClient = isClient);
		s.Set<LanguageManager>(l => l.JsonString = LanguageJson());
		s.Set<ComicServer>(c => c.isClient = isClient);
		s.Set<ComicServer>(c => c.LoadCoverFailed = new Texture2D(8, 8)); // the picture shown when a cover cannot be loaded
		s.Set<PrefData>(p => p.isClient = isClient);
		s.Set<EditorCore>(e => e.isClient = isClient);
	}

	// ---- the reader ----
	static void Reader(Scene s)
	{
		Common(s, true);
		s.Set<ComicServer>(c => c.FeatureMode = true); // the reader's e-mail sign-up, activation, password reset, social buttons and trial limits
		s.Obj("ComicBrowser", typeof(ComicBrowser));
		s.Set<ComicBrowser>(b => b.URL = b.baseicURL = s.Server + "/Bookcase/");
		s.Set<ComicBrowser>(b => b.EndOptions = s.Find("/ViewerCanvas/Panels/EndOptionsPanel")); // the end-of-episode panel
		// The preload buffers keep a retried picture; the viewer's frame-end hint watches the first one.
		s.Set<ComicBrowser>(b => b.PreloadDataHandler1.isPreloader = b.PreloadDataHandler2.isPreloader = true);
		s.Set<Viewer>(v => v.FrameEndedHintObject.Preload1 = s.Get<ComicBrowser>().PreloadDataHandler1);
		s.Same("ComicBrowser.Kamera"); // HideVR_Camera reads the tk2dCamera of ComicBrowser's own object
		s.Inactive("ComicBrowser.VR_Camera");
		// The reader's camera as the viewer's camera 0 (the frames' CameraCommand ToColor targets it).
		s.Obj("ComicBrowser", typeof(CameraBase));
		s.Set<CameraBase>(c => c.camera = c.GetComponent<tk2dCamera>());
		s.Set<Viewer>(v => v.CameraOnStage.Add(s.Get<CameraBase>()));

		// The panels, under the viewer canvas; only the top bar path is looked up by name (ComicServer.cs).
		s.Obj("/ViewerCanvas", typeof(Canvas), typeof(PanelManager));
		s.Obj("/ViewerCanvas/Panels/StoryInfoPanel", typeof(StoryInfoPage));
		s.Obj("/ViewerCanvas/Panels/AuthorInfoPanel", typeof(GetAuthorInfoPage));
		s.Obj("/ViewerCanvas/Panels/AnnouceInfoPanel", typeof(GetAnnouceInfoPage));
		s.Obj("/ViewerCanvas/Panels/LoginInfoPanel", typeof(LoginInfoPage));
		s.Obj("/ViewerCanvas/Panels/EndOptionsPanel", typeof(EndOptions));
		s.Obj("/ViewerCanvas/Panels/SearchPanel", typeof(SearchPanel));
		s.Obj("/ViewerCanvas/Panels/SpecialInfoPanel", typeof(SpecialInfoPanel));
		s.Obj("/ViewerCanvas/Panels/RensaiInfoPanel", typeof(RensaiInfoPanel));
		s.Obj("/ViewerCanvas/Panels/CategoryPanel", typeof(CategoryPanel));
		s.Own("PanelManager.MyFavoritePanel");
		s.Own("PanelManager.MyFollowPanel");
		s.Obj("/ViewerCanvas/TopPanel_Mask/Mask/Panel_Top/Button_Language");
		s.Obj("/ViewerCanvas/TopPanel_Mask/Mask/Panel_Top", typeof(TopPanelManager));
		s.Obj("/ViewerCanvas/SidePanel", typeof(SidePanelManager));
		s.Obj("/ViewerCanvas/AnnounceNews", typeof(Image), typeof(AnnounceNews)); // the pop-up's background takes the update colour
		s.Obj("/ViewerCanvas/ViewerOptions", typeof(ViewerOptions));
		// The viewer's page buttons (Viewer.Update presses Next for auto-next).
		s.Set<ViewerOptions>(o => { o.Btn_Next_Info.onClick.AddListener(s.Get<ComicBrowser>().GotoNextPage); o.Btn_Prev_Info.onClick.AddListener(s.Get<ComicBrowser>().GotoPrevPage); });
		s.Set<PanelManager>(p => p.TopPanel = s.Find("/ViewerCanvas/TopPanel_Mask"));
		// The panels start active, so their Start (pools) has run before a flow first shows one (AccountManager.RunLogin
		// fills StoryInfoPanel right after activating it); ShowPanel hides the others. CategoryPanel's OnEnable reads
		// what other objects' Start sets (EditorCore.EC, CanvasScalerVer2.Instance), so it is shown later.
		s.Inactive("/ViewerCanvas/Panels/CategoryPanel");
		s.Set<CategoryPanel>(c => { c.ContentRect.gameObject.AddComponent<GridLayoutGroup>(); c.RectColors.AddRange(new[] { Color.red, Color.white, Color.blue }); }); // the tag grid and its tile colours
		s.Inactive("/ViewerCanvas/Panels/EndOptionsPanel"); // the end of an episode: loads the author's cover when shown
		s.Inactive("/ViewerCanvas/TopPanel_Mask");

		// The home screen's slots: hot series, new episodes, and its sections in layout order.
		s.Set<GetAnnouceInfoPage>(h =>
		{
			for (int i = 0; i < 10; i++)
				h.HotSeriesInfos.Add(s.Obj("/ViewerCanvas/Panels/AnnouceInfoPanel/HotPanel/Hot" + i, typeof(SeriesInfo)).GetComponent<SeriesInfo>());
			for (int i = 0; i < 18; i++)
				h.NewEpisodeInfos.Add(s.Obj("/ViewerCanvas/Panels/AnnouceInfoPanel/NewPanel/New" + i, typeof(EpisodeInfo)).GetComponent<EpisodeInfo>());
			h.Contents.AddRange(new[] { h.HotPanel, h.RensaiPanel, h.NewPanel, h.SpecialPanel });
			h.HotPanel.sizeDelta = h.RensaiPanel.sizeDelta = h.SpecialPanel.sizeDelta = new Vector2(400, 640);
			h.NewPanel.sizeDelta = new Vector2(1040, 640);
		});
		// The week panel's day cards (Sunday to Saturday); the installed version that update notices compare with.
		s.Own("RensaiInfo.RensaiBtn");
		s.Set<RensaiInfoPanel>(r => { for (int i = 0; i < 7; i++) { GameObject d = s.Obj("/ViewerCanvas/Panels/RensaiInfoPanel/Day" + i, typeof(RensaiInfo)); d.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 640); r.Contents.Add(d.GetComponent<RensaiInfo>()); } });
		s.Set<AnnounceNews>(a => a.CurBundleVersion = s.Get<ComicServer>().Version);

		s.Obj("AccountManager", typeof(AccountManager));
		s.Obj("ClientMessageManager", typeof(ClientMessageManager));
		s.Obj("LoadingObj_Client", typeof(Canvas), typeof(LoadingObj_Client));
		s.Obj("OfflineModeManager", typeof(OfflineModeManager));
		s.Obj("FacebookEventListener", typeof(FacebookComboManager));
		s.Obj("FacebookTwitterManager", typeof(FacebookTwitterManager));
		// The share panels the series page and the end of an episode open (SharingSubPanel, the item each shares).
		s.None("StoryInfoPage.SharingPanel");
		s.None("EndOptions.SharingPanel_TW");
		s.Set<StoryInfoPage>(p => p.SharingPanel = SharePanel(s, "/ViewerCanvas/Panels/StoryInfoPanel/SharingPanel", SharingItem.SID));
		s.Set<EndOptions>(e => e.SharingPanel_TW = SharePanel(s, "/ViewerCanvas/Panels/EndOptionsPanel/SharingPanel_TW", SharingItem.EID));

		// The opening screen: the first-use guide's pages and the login and sign-up forms (paths from FirstUsingGuide).
		const string Guide = "/OpeningCanvas/OpeningPanel/FirstUsing";
		s.Obj("/OpeningCanvas", typeof(Canvas));
		s.Obj("/OpeningCanvas/OpeningPanel", typeof(OpeningPanel));
		s.Obj(Guide, typeof(FirstUsingGuide));
		s.Obj("/OpeningCanvas/OpeningPanel/ExtraInfo", typeof(ExtraInfoManager));
		s.Obj("/OpeningCanvas/OpeningPanel/ResetPassword", typeof(ResetPasswordManager));
		s.Obj("/OpeningCanvas/OpeningPanel/ForgotPassword", typeof(ForgotPasswordManager));
		s.Inactive("/OpeningCanvas/OpeningPanel/ExtraInfo");
		s.Inactive("/OpeningCanvas/OpeningPanel/ResetPassword");
		s.Inactive("/OpeningCanvas/OpeningPanel/ForgotPassword");
		s.Obj(Guide + "/Page3/Btn_Facebook");
		s.Obj(Guide + "/Page3/Btn_Twitter");
		s.Obj(Guide + "/Login/LoginInput/Btn_ForgotPassword");
		foreach (string f in new[] { "Input_Login_Username", "Input_Login_Password", "Info_Login" })
			s.Place("FirstUsingGuide." + f, "Login/LoginInput");
		foreach (string f in new[] { "Input_SignUp_Username", "Input_SignUp_Password", "Input_SignUp_Name", "Info_SignUp" })
			s.Place("FirstUsingGuide." + f, "SignUp/SignUpInput");
		s.Place("FirstUsingGuide.Input_SignUp_Email", "SignUp/SignUpInput/Email");
		s.Place("FirstUsingGuide.BtnFirstPageNext", "Page1");
		s.None("FirstUsingGuide.LanguageText"); // a debug label: Update writes it only when set
		foreach (string f in new[] { "Page3_Btn_SignUp", "Page3_Btn_Login", "Page3_Btn_Trial" })
			s.Place("FirstUsingGuide." + f, "Page3");
		s.Set<FirstUsingGuide>(g =>
		{
			g.LoginPage = s.Find(Guide + "/Login");
			g.SignUpPage = s.Obj(Guide + "/SignUp");
			for (int i = 1; i <= 4; i++) g.Pages.Add(s.Obj(Guide + "/Page" + i));
			// The language page's buttons: BtnString is the language the server keeps.
			foreach (string lan in new[] { "en-us", "zh-tw", "zh-cn", "ja-jp", "ko-kr", "fr-fr", "th-th" })
			{
				ButtonBase b = s.Obj(Guide + "/Page4/Btn_" + lan, typeof(ButtonBase), typeof(Button)).GetComponent<ButtonBase>();
				b.BtnString = lan;
				b.Btn = b.GetComponent<Button>();
				g.LanguageBtns.Add(b);
			}
			g.LoginPage.SetActive(false);
			g.SignUpPage.SetActive(false);
			for (int i = 1; i < g.Pages.Count; i++) g.Pages[i].SetActive(false);
		});
	}

	// A share panel: the item it shares and its four phrase buttons; hidden until a share button shows it.
	static RectTransform SharePanel(Scene s, string path, SharingItem item)
	{
		s.Inactive(path);
		SharingSubPanel p = s.Obj(path, typeof(SharingSubPanel)).GetComponent<SharingSubPanel>();
		p.mSharingItem = item;
		for (int i = 1; i <= 4; i++) p.Btns.Add(s.Obj(path + "/Btn" + i, typeof(ButtonBase)).GetComponent<ButtonBase>());
		return p.GetComponent<RectTransform>();
	}

	// ---- the editor ----
	static void Editor(Scene s)
	{
		Common(s, false);
		s.Obj("ProjectManager", typeof(ProjectManager));
		s.Obj("MessageSystem", typeof(MessageSystem));
		s.Obj("/LoginCanvas", typeof(Canvas));
		s.Obj("/LoginCanvas/LoginSystem", typeof(LoginSystem));
		s.Obj("PictureFinder", typeof(PictureFinder));
		s.Obj("UploadManager", typeof(UploadManager));
		s.Obj("EpisodeImporter", typeof(EpisodeImporter));
		// The reader's hubs that ComicServer names are not in the editor's scene.
		s.None("ComicServer.SPM");
		s.None("ComicServer.AccountManagerOnClient");
		s.Inactive("ProjectManager.MailSys"); // the mail panel lists mail when the author opens it
		// The editor's camera as the viewer's camera 0 (a previewed frame's CameraCommand ToColor targets it).
		s.Set<Viewer>(v => { tk2dCamera k = s.Get<CanvasScalerVer2>().Camera; CameraBase c = k.gameObject.AddComponent<CameraBase>(); c.camera = k; v.CameraOnStage.Add(c); });
		s.Set<LoginSystem>(l => l.EditorVersion = "1.0"); // the version the editor reports (GetUpdateInfo_Editor, its label)
		LoginForms(s);
		Authoring(s);
		Stories(s);
	}

	// ---- the editor's story and episode lists: the pickers the story rows share, the episode importer (popups) ----
	static void Stories(Scene s)
	{
		// ProjectManager hands each story row its pickers; a picker's receiver is set when a row opens it.
		foreach (string f in new[] { "StoryData.LanguageSelection", "StoryData.TagSelection", "TagSelection.TagReciever", "EditorLanguageSelection.LanguageReciever" })
			s.None(f);
		foreach (string p in new[] { "ProjectManager.LanguageSelection", "ProjectManager.TagSelection", "EpisodeImporter" })
			s.Inactive(p);
		s.Set<ProjectManager>(pm =>
		{
			foreach (string n in pm.LanguageSelection.LanguageName) // one button per language, labelled by the picker's Start
			{
				GameObject b = Child(pm.LanguageSelection.ContainRect.gameObject, "Btn_" + n.Split(':')[1]);
				Child(b, "Text").AddComponent<Text>();
				b.AddComponent<Button>();
				b.AddComponent<ButtonBase>();
			}
		});
		// The statistics header (AuthorStatistics finds its labels by path), the episode row's comment button label,
		// the comment and mail lists' cells; the comment list, the mail viewer and sender open on a click.
		const string Head = "/EditorProjectFinder/Head/StoryUI/AuthorStatistics";
		s.Obj(Head, typeof(AuthorStatistics));
		string[] labels = { "Fullname", "Rank", "Score", "Fans", "Total" };
		foreach (string l in labels) s.Obj(Head + "/Base/Text_" + l);
		s.Set(() => { foreach (string l in labels) s.Find(Head + "/Base/Text_" + l).AddComponent<Text>(); });
		s.Set<ProjectManager>(pm => Child(pm.EpisodePrefab.BtnComment.gameObject, "Text").AddComponent<Text>());
		s.Prefab("CommentViewer.cellViewPrefab", typeof(CommentViewerCell));
		s.Prefab("MailSystem.cellViewPrefab", typeof(Mail.MailObject), typeof(Image), typeof(Button));
		foreach (string p in new[] { "ProjectManager._CommentViewer", "MailSystem.MailViewer", "MailSystem.MailSender" })
			s.Inactive(p);
	}

	// ---- the editor's frames: frame and material rows, the effect editors, the finder, BGM, colours ----
	static readonly string[] FXNames = { "SetPos", "MoveTo", "FadeTo", "RotateTo", "ScaleTo", "Shake", "Splash", "Rain", "PlayAudio", "L2D_ApplyData" };
	static readonly Type[] FXTypes = { typeof(FX_SetPosEditor), typeof(FX_MoveEditor), typeof(FX_FadeEditor), typeof(FX_RotateEditor), typeof(FX_ScaleEditor),
		typeof(FX_ShakeEditor), typeof(FX_SplashEditor), typeof(FX_RainEditor), typeof(FX_PlayAudioEditor), typeof(FX_L2D_ApplyData) };

	static void Authoring(Scene s)
	{
		// The effect editor: its panels in the order of its tabs (CommandNodeBtn takes Splash and Rain as panels 6 and 7).
		// All are active at load, as their Awake/Start set the statics that re-editing a command goes through.
		s.Obj("FXEditor", typeof(FXEditor));
		for (int i = 0; i < FXNames.Length; i++) s.Obj("FXEditor/" + FXNames[i], FXTypes[i]);
		s.Prefab("EditorCore.FramePrefab");
		s.Prefab("EditorFrame.MaterialPrefab", typeof(EditorMaterial));
		s.Prefab("PictureFinder.previewBtn");
		s.Prefab("BGM_Editor.cellViewPrefab", typeof(BGM_Object));
		// Set by the code when a command, a cover or a material is being edited; empty in the scene.
		foreach (string f in new[] { "EditorCore.EdittingCmdBtn", "PictureFinder.TargetStoryData", "PictureFinder.TargetEpisodeData", "PictureFinder.TargetPortrait", "PictureFinder.TargetReplaceMat" })
			s.None(f);
		s.Inactive("EditorCore.ColorPicker");
		s.Inactive("EditorCore.BGM_Editor");
		s.Inactive("EditorCore.PreviewCanvas");
		s.Set<FXEditor>(fx =>
		{
			LanInfo[] labels = { CommandWeaver.SetPosLI, CommandWeaver.MoveToLI, CommandWeaver.FadeToLI, CommandWeaver.RotateToLI, CommandWeaver.ScaleToLI,
				CommandWeaver.ShakeLI, CommandWeaver.SplashLI, CommandWeaver.RainLI, CommandWeaver.PlayAudioLI, CommandWeaver.L2DApplyDataLI };
			for (int i = 0; i < FXNames.Length; i++)
			{
				Component panel = s.Find("FXEditor/" + FXNames[i]).GetComponent(FXTypes[i]);
				fx.CanvasList.Add(new CanvasObj { Name = FXNames[i], rectTrans = (RectTransform)panel.transform });
				fx.Btns.Add(Child(fx.gameObject, "Tab_" + FXNames[i]).AddComponent<Button>());
				FXTypes[i].GetField("LI").SetValue(panel, labels[i]); // the command's label, as the weaver names it
			}
			fx.AudioIcon = Icon();
			fx.gameObject.AddComponent<Canvas>(); // the drag marks below move on it
		});
		s.Set<FX_MoveEditor>(m => Child(m.FootageTag.gameObject, "Text").AddComponent<Text>()); // a footage tag shows its number
		// The previews' drag marks write the fields they stand for: positions (DragMe) and sizes (DragHanldle's corner handle).
		s.Set<FX_SetPosEditor>(e => e.DragImg.gameObject.AddComponent<DragMe>().m_DragOption = DragMe.DragOption.SetPos);
		s.Set<FX_MoveEditor>(e => e.DragImg.gameObject.AddComponent<DragMe>().m_DragOption = DragMe.DragOption.Move);
		s.Set<FX_RainEditor>(e =>
		{
			e.EditableRangeImg.gameObject.AddComponent<DragMe>().m_DragOption = DragMe.DragOption.SetPosRainStart;
			e.EditableTargetRangeImg.gameObject.AddComponent<DragMe>().m_DragOption = DragMe.DragOption.SetPosRainTarget;
		});
		s.Set<FX_ScaleEditor>(e => { DragHanldle d = Handle(e.DragImg); d.Width = e.ScaleX; d.Height = e.ScaleY; });
		s.Set<FX_ShakeEditor>(e => { DragHanldle d = Handle(e.EditableRangeImg); d.BasicImage = e.EditableImg; d.AmptiX = e.InputRangeX; d.AmptiY = e.InputRangeY; });
		s.Set<FX_SplashEditor>(e => { DragHanldle d = Handle(e.EditableRangeImg); d.Width = e.InputRangeX; d.Height = e.InputRangeY; });
		// The panels' fields start at their default values (their ApplyDefaultParameters runs only when a command of another
		// material is opened); Rain's Start sizes its areas from them.
		s.Set<FX_RainEditor>(r =>
		{
			r.InputGeneX.text = "0"; r.InputGeneY.text = "720"; r.InputGeneRangeX.text = "1280"; r.InputGeneRangeY.text = "360";
			r.InputTargetX.text = "0"; r.InputTargetY.text = "-360"; r.InputTargetRangeX.text = "1280"; r.InputTargetRangeY.text = "128";
			r.InputTime.text = "1"; r.InputAmount.text = "40"; r.InputDelay.text = "0"; r.SpeedOffset.text = "0"; r.InputLoopTimes.text = "0";
		});
		s.Set<FX_FadeEditor>(f => { f.InputAlpha.text = "1"; f.InputTime.text = "1"; f.InputDelay.text = "0"; f.InputLoopTimes.text = "0"; });
		s.Set<FX_RotateEditor>(r => { r.InputTime.text = "1"; r.InputDelay.text = "0"; r.InputLaps.text = "0"; r.InputLoopTimes.text = "0"; });
		s.Set<PictureFinder>(p => { p.AudioIcon = Icon(); p.L2DCharaIcon = Icon(); });
		s.Set<ProjectManager>(pm => Child(pm.EpisodePrefab.BtnPublish.gameObject, "Text").AddComponent<Text>()); // the episode row's Publish label
		s.Set<EditorCore>(e =>
		{
			// The colour picker: 0..255 sliders and, in its first child, the row of saved colour boxes.
			ColorPicker c = e.ColorPicker;
			foreach (Slider slider in new[] { c.redSlider, c.greenSlider, c.blueSlider, c.bwSlider }) slider.maxValue = 255;
			GameObject boxes = Child(Child(c.gameObject, "Panel"), "ColorBox");
			boxes.transform.parent.SetAsFirstSibling();
			for (int i = 0; i < 8; i++) Child(boxes, "Box" + i).AddComponent<Image>();
			EditorFrame frame = e.FramePrefab;
			frame.RectTrans = (RectTransform)frame.transform;
			frame.AutoNextExtraDelay.text = "0";
			EditorMaterial mat = frame.MaterialPrefab.GetComponent<EditorMaterial>();
			mat.ThisRect = (RectTransform)mat.transform;
			mat.AniTime.text = "1";
			mat.AniTimes.text = "1";
			mat.AniDelay.text = "0";
			Child(mat.CommandNodeBtnPrefab.btn.gameObject, "Text").AddComponent<Text>(); // the effect's label
			// EditorCore.Update lays out its frames and needs one: the scene holds the first frame.
			EditorFrame first = UnityEngine.Object.Instantiate(frame);
			first.name = "Frame0";
			first.RectTrans.SetParent(e.ScrollRect, false);
			first.FrameID = 0;
			first.CanBeArranged = true;
			e.Frames.Add(first);
		});
	}

	// ---- the editor's log-in screen: the sign-up pickers, the profile's description tabs, the portrait's sprites ----
	static void LoginForms(Scene s)
	{
		s.Inactive("LoginSystem.CountrySelect"); // the pickers open on a click and close on a choice
		s.Inactive("LoginSystem.LanguageSelect");
		s.Set<LoginSystem>(l =>
		{
			// One button per entry of each picker's list (their Start labels the container's children in order).
			foreach (var (rect, names) in new[] { (l.CountrySelect.ContainRect, l.CountrySelect.CountryName), (l.LanguageSelect.ContainRect, l.LanguageSelect.LanguageName) })
				foreach (string n in names)
				{
					GameObject b = Child(rect.gameObject, "Btn_" + n.Split(':')[1].Trim());
					Child(b, "Text").AddComponent<Text>();
					b.AddComponent<Button>();
					b.AddComponent<ButtonBase>();
				}
			// The description tabs (main, 2nd, 3rd language), each with a language dropdown of the captions GetLanguage reads.
			for (int i = 0; i < 3; i++)
			{
				var f = s.Obj("/LoginCanvas/LoginSystem/AuthorInfoObj/Description" + i, typeof(AuthorDescriptionFramgentUI), typeof(Dropdown)).GetComponent<AuthorDescriptionFramgentUI>();
				f.Language = f.GetComponent<Dropdown>();
				f.Language.AddOptions(new List<string> { "ENG", "JPN", "CHT", "CHS", "FRA", "THA", "KOR" });
				l.AuthorDescriptionFragmentUIs.Add(f);
			}
			l.DefaultPortrait = Sprite.Create(Icon(), new Rect(0, 0, 64, 64), Vector2.zero);
			l.Loading.Sprite_Failed = Sprite.Create(Icon(), new Rect(0, 0, 64, 64), Vector2.zero);
		});
	}

	static DragHanldle Handle(Image image)
	{
		DragHanldle d = Child(image.gameObject, "Handle").AddComponent<DragHanldle>();
		d.ImageToEdit = image;
		return d;
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// The finder's and editor's icons for sounds and Live2D models (textures of the scene).
	static Texture2D Icon() { return new Texture2D(64, 64, TextureFormat.RGBA32, false); }
}
