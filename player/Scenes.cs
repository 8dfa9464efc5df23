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

	// ---- parts both programs hold ----
	static void Common(Scene s, bool isClient)
	{
		s.Obj("LanguageManager", typeof(LanguageManager));
		s.Obj("PrefData", typeof(PrefData));
		s.Obj("ComicServer", typeof(ComicServer));
		s.Obj("EditorCore", typeof(EditorCore), typeof(FXEditor));
		s.Obj("SoundSystem", typeof(SoundSystem));
		s.Obj("CanvasScalerVer2", typeof(CanvasScalerVer2));
		s.Obj("CommandWeaver", typeof(CommandWeaver));
		s.Obj("CommandReader", typeof(CommandReader));
		s.Set<LanguageManager>(l => l.JsonString = LanguageJson());
		s.Set<ComicServer>(c => c.isClient = isClient);
		s.Set<PrefData>(p => p.isClient = isClient);
		s.Set<EditorCore>(e => e.isClient = isClient);
	}

	// ---- the reader ----
	static void Reader(Scene s)
	{
		Common(s, true);
		s.Obj("ComicBrowser", typeof(ComicBrowser));
		s.Obj("Comic", typeof(Comic));
		s.Obj("ViewerPrefab", typeof(Viewer));
		s.Set<Viewer>(v => v.isClient = true);
		s.Set<ComicBrowser>(b => b.URL = b.baseicURL = s.Server + "/Bookcase/");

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
		s.Obj("/ViewerCanvas/AnnounceNews", typeof(AnnounceNews));
		s.Obj("/ViewerCanvas/ViewerOptions", typeof(ViewerOptions));
		s.Set<PanelManager>(p => p.TopPanel = s.Find("/ViewerCanvas/TopPanel_Mask"));
		foreach (string panel in new[] { "StoryInfoPanel", "AuthorInfoPanel", "LoginInfoPanel", "EndOptionsPanel", "SearchPanel", "SpecialInfoPanel", "RensaiInfoPanel", "CategoryPanel" })
			s.Inactive("/ViewerCanvas/Panels/" + panel);
		s.Inactive("/ViewerCanvas/TopPanel_Mask");
		s.Inactive("PanelManager.MyFavoritePanel");
		s.Inactive("PanelManager.MyFollowPanel");

		// The home screen's slots: hot series, new episodes, and its sections in layout order.
		s.Set<GetAnnouceInfoPage>(h =>
		{
			for (int i = 0; i < 10; i++)
				h.HotSeriesInfos.Add(s.Obj("/ViewerCanvas/Panels/AnnouceInfoPanel/HotPanel/Hot" + i, typeof(SeriesInfo)).GetComponent<SeriesInfo>());
			for (int i = 0; i < 18; i++)
				h.NewEpisodeInfos.Add(s.Obj("/ViewerCanvas/Panels/AnnouceInfoPanel/NewPanel/New" + i, typeof(EpisodeInfo)).GetComponent<EpisodeInfo>());
			h.Contents.AddRange(new[] { h.HotPanel, h.RensaiPanel, h.NewPanel, h.SpecialPanel });
		});

		s.Obj("AccountManager", typeof(AccountManager));
		s.Obj("ClientMessageManager", typeof(ClientMessageManager));
		s.Obj("LoadingObj_Client", typeof(Canvas), typeof(LoadingObj_Client));
		s.Obj("OfflineModeManager", typeof(OfflineModeManager));
		s.Obj("FacebookEventListener", typeof(FacebookComboManager));
		s.Obj("FacebookTwitterManager", typeof(FacebookTwitterManager));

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
		s.Obj("Comic", typeof(Comic));
		s.Obj("ViewerPrefab", typeof(Viewer));
		s.Prefab("ProjectManager.StoryPrefab");
		s.Prefab("ProjectManager.EpisodePrefab");
	}
}
