using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a job as the program does: a backend stand-in on a free loopback port with its seed data, the player's
/// settings and scene for the reader or the editor, and the frame loop. Each test gets fresh state.
/// </summary>
public class Harness : IDisposable
{
	public readonly string Dir;
	public readonly Backend Server;
	public readonly string Url;

	public Harness(string program = null)
	{
		Engine.Reset();
		Dir = Path.Combine(Path.GetTempPath(), "client-tests", Guid.NewGuid().ToString("N"));
		int port = FreePort();
		Directory.CreateDirectory(Path.Combine(Dir, "server"));
		Backend.WriteSettings(Path.Combine(Dir, "settings.json"), port);
		Server = new Backend(Path.Combine(Dir, "server"), Path.Combine(Dir, "settings.json"), port);
		Server.Prepare(true);
		new Thread(Server.Run) { IsBackground = true }.Start();
		Url = "http://127.0.0.1:" + port;
		SceneBuilder.Setup(Path.Combine(Dir, "client"), Url, Path.Combine(Dir, "settings.json"));
		if (program != null) SceneBuilder.Build(program);
	}

	/// <summary>Runs frames until done() holds (game time, at most maxSeconds); fails the test with the reason otherwise.</summary>
	public void Until(Func<bool> done, string what, float maxSeconds = 20f)
	{
		if (!Engine.RunUntil(done, maxSeconds)) throw new Xunit.Sdk.XunitException("Timed out waiting for: " + what);
	}

	/// <summary>Runs frames for the given game time.</summary>
	public void Frames(float seconds)
	{
		Engine.RunUntil(() => false, seconds);
	}

	/// <summary>One line of the player's command language (call, set, key, show...).</summary>
	public void Do(string line)
	{
		float wait = Commands.Run(line);
		if (wait > 0) Frames(wait);
	}

	public static T Find<T>() where T : Component
	{
		return (T)SceneBuilder.FindOne(typeof(T));
	}

	/// <summary>The other program on the same server, with its own data folder.</summary>
	public void SwitchTo(string program)
	{
		Engine.Reset();
		SceneBuilder.Setup(Path.Combine(Dir, program), Url, Path.Combine(Dir, "settings.json"));
		SceneBuilder.Build(program);
	}

	// ---- the server ----

	/// <summary>One request to the backend as another client would send it (the default key, or a session's key and UID).</summary>
	public JObject Ask(object request, string key = null, string iv = null, string uid = "")
	{
		var cc = ComicServer.instance.CC;
		string k = cc.StringShift(key ?? ComicServer.DefaultKey, 5), v = cc.StringShift(iv ?? ComicServer.DefaultIV, 5);
		var form = new Dictionary<string, string> { ["e"] = cc.Encrypt(JsonConvert.SerializeObject(request), k, v), ["p"] = "5", ["u"] = uid };
		using (var http = new HttpClient())
			return JObject.Parse(WebUtility.UrlDecode(cc.Decrypt(http.PostAsync(Url + "/socket", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result, k, v)));
	}

	/// <summary>A file of the server's state (db/NAME.json; an empty list while it is missing), read again when caught while the server rewrites it.</summary>
	public JToken Db(string name)
	{
		string file = Path.Combine(Dir, "server", "db", name + ".json");
		for (int i = 0; ; i++)
			try { return File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : new JArray(); }
			catch (Exception) when (i < 20) { Thread.Sleep(20); }
	}

	/// <summary>The backend's stored account of that user name (null when there is none).</summary>
	public JObject User(string name)
	{
		return Db("users").OfType<JObject>().SingleOrDefault(u => (string)u["Username"] == name);
	}

	// ---- the editor ----

	/// <summary>The editor's log-in form filled in and sent.</summary>
	public void EditorLogIn(string name, string password)
	{
		Do("set LoginSystem.Login_Username.text " + name);
		Do("set LoginSystem.Login_Password.text " + password);
		Do("call LoginSystem.Login");
	}

	/// <summary>The seeded author logged in, up to the editor past the log-in screen.</summary>
	public void EditorLogIn()
	{
		Frames(0.5f);
		EditorLogIn(Backend.SeedUser, Backend.SeedPassword);
		Until(() => !Find<LoginSystem>().gameObject.activeSelf, "the editor past the log-in");
	}

	/// <summary>Opens the finder, walks from the root drive button down the folder buttons, and loads the file's preview.</summary>
	public static void Pick(Harness h, Action open, string dir, string file)
	{
		if (open != null) open();
		h.Frames(0.1f);
		PictureFinder pf = EditorCore.EC.PF;
		if (pf.curPath != dir)
		{
			pf.RootDriveRect.GetComponentsInChildren<FolderBtn>().First(b => b.Path == "/").RootPress();
			foreach (string part in dir.Split('/', StringSplitOptions.RemoveEmptyEntries))
				pf.folderBtns.First(b => b.text.text == part).PathPress();
		}
		h.Until(() => pf.PreviewBtns.Count == pf.FileNames.Count && pf.PreviewBtns.Any(b => b.FileName.text == file), "the previews, with " + file);
		h.Frames(0.2f);
		pf.PreviewBtns.First(b => b.FileName.text == file).LoadToEditor();
		h.Frames(0.1f);
	}

	// ---- the reader ----

	/// <summary>The reader's home screen shown and filled from the server (the seeded series 1 among the hot ones).</summary>
	public GetAnnouceInfoPage ReaderHome(string what = "the home screen")
	{
		GetAnnouceInfoPage home = Find<GetAnnouceInfoPage>();
		Until(() => home.HotList.Contains("1") && !OpeningPanel.Instance.gameObject.activeSelf, what);
		return home;
	}

	/// <summary>The seeded account logging in from the first-use guide up to the home screen (a trial account may not favourite or follow).</summary>
	public GetAnnouceInfoPage ReaderLogIn()
	{
		Frames(1f);
		Do("call FirstUsingGuide.ShowLogin");
		Do("set FirstUsingGuide.Input_Login_Username.text " + Backend.SeedUser);
		Do("set FirstUsingGuide.Input_Login_Password.text " + Backend.SeedPassword);
		Do("call FirstUsingGuide.Login");
		return ReaderHome();
	}

	/// <summary>The trial account through the first-use guide ("Try it", then English) up to the home screen.</summary>
	public GetAnnouceInfoPage TrialAccount()
	{
		Frames(0.5f);
		FirstUsingGuide guide = Find<FirstUsingGuide>();
		Do("call FirstUsingGuide.NewUser");
		Until(() => guide.PageIndex == 3, "the trial account");
		Do("call FirstUsingGuide.SetLanguage FirstUsingGuide.LanguageBtns.0");
		Do("call FirstUsingGuide.SetUserInfo_Language");
		return ReaderHome();
	}

	/// <summary>The trial account straight from the guide, then the series page (as its link opens it) once its episode's cover shows.</summary>
	public StoryInfoPage TrialSeries(string sid)
	{
		Frames(1f);
		Do("call FirstUsingGuide.NewUser");
		Until(() => PrefData.GetString(SaveStringsOptions.User_Name) == "GUEST", "trial sign-in");
		Do("call GetAnnouceInfoPage.RunGoto_SID " + sid);
		StoryInfoPage story = PanelManager.Instance.StoryInfoPanel;
		Until(() => story.Episodes.Count == 1 && story.Episodes[0].Cover.sprite != null, "series page with the episode");
		return story;
	}

	static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	public void Dispose()
	{
		Engine.Reset();
	}
}
