/*
 * Drives the editor as the seeded author, then checks what the server keeps and what the reader
 * shows. MakeEpisode builds a story and an episode with pictured frames and returns to the episode
 * list. Upload waits for the localized completion message, and Publish picks both covers and
 * confirms. SwitchTo("reader") with Read then opens the result from the trial account. The
 * statistics and comments tests first write the author's local ACProject folder with KeptStory, so
 * it must run before LogIn. Server state is read from the flags, mails and registry tables through
 * h.Db.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The editor's upload of an episode (UploadManager) that the reader then reads from the server, the statistics of the
/// author, a story and an episode, the readers' comments, and the author's mail — from the log-in of the seeded author.
/// </summary>
public class EditorUploadTests
{
	static string Message { get { return MessageSystem.Instance.Message.text; } }

	/// <summary>
	/// Messages are compared with their localized strings, so the tests follow the language table
	/// instead of fixed text.
	/// </summary>
	static string Localized(string id) { return LanguageManager.Instance.GetLocalizedString_String(id); }

	[Fact]
	public void UploadedEpisodeIsReadByTheReaderFromTheServer()
	{
		using (var h = new Harness("editor"))
		{
			string pictures = Pictures(h);
			LogIn(h);
			EpisodeData ep = MakeEpisode(h, pictures);
			Upload(h, ep);
			string served = Path.Combine(h.Dir, "server", "Bookcase", "1", ep.StoryBelongs.SID, ep.EID);
			// Ordinal order keeps the expected list independent of culture: digits sort before
			// uppercase, and "EpData" sorts before "EpisiodeData" because 'D' comes before 'i'.
			Assert.Equal(new[] { "0_0.png", "DIR.TXT", "EpData.xml", "EpisiodeData.xml" }, Directory.GetFiles(served).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
			// The frame data on the server has the same text as the local file.
			Assert.Equal(File.ReadAllText(Path.Combine(ep.DirInfo.FullName, "EpisiodeData.xml")), File.ReadAllText(Path.Combine(served, "EpisiodeData.xml")));
			Publish(h, ep, pictures);

			h.SwitchTo("reader");
			Viewer v = Read(h, ep.StoryBelongs.SID);
			Assert.Equal(1, ComicBrowser.Instance.FrameXmlNodes.Count);
			// The reader's single material has width 160, the width of a.png, so the uploaded
			// picture itself was loaded.
			Assert.Equal(160, Assert.Single(v.MatOnStage).textureData.tex.width);
		}
	}

	[Fact]
	public void EpisodeWithEffectsAtTheirStartValuesACameraColourAndADescribedBGMIsPreviewedUploadedAndPlayed()
	{
		using (var h = new Harness("editor"))
		{
			// TargetMaterial is static, so it is cleared to start this test with no material
			// targeted.
			EditorCore.TargetMaterial = null;
			string pictures = Pictures(h);
			// An upper-case copy of a.png that becomes each frame's picture.
			File.Copy(Path.Combine(pictures, "a.png"), Path.Combine(pictures, "WAVE.PNG"));
			File.WriteAllBytes(Path.Combine(pictures, "m.ogg"), AuthoringTests.Ogg(2));
			// An MP3 file of 32,000 bytes in all is put beside the Ogg clip, but only m.ogg is
			// picked as the BGM.
			File.WriteAllBytes(Path.Combine(pictures, "m.mp3"), new byte[] { 0xFF, 0xFB, 0x90 }.Concat(new byte[31997]).ToArray());
			LogIn(h);
			ProjectManager pm = ProjectManager.PM;
			MakeEpisode(h, pictures, 3, "WAVE.PNG").EditEpisode();
			EditorCore ec = EditorCore.EC;
			h.Until(() => ec.Frames.Count == 3 && ec.Frames[2].Mats.Count == 1, "the episode reopened");

			// Only the angle, the move's end and the fade's alpha typed; the other fields keep the values the panels start with.
			AuthoringTests.AddEffect(h, ec.Frames[0].Mats[0], fx => fx.SetOptions_Rotation(), () => FX_RotateEditor.RotateEdit.InputRotation.text = "90");
			AuthoringTests.AddEffect(h, ec.Frames[0].Mats[0], fx => fx.SetOptions_Rain(), () => { });
			AuthoringTests.AddEffect(h, ec.Frames[1].Mats[0], fx => fx.SetOptions_Move(), () => FX_MoveEditor.MoveEdit.destinationX.text = "100");
			AuthoringTests.AddEffect(h, ec.Frames[1].Mats[0], fx => fx.SetOptions_Fade(), () => FX_FadeEditor.FadeEdit.InputAlpha.text = "0.5");
			// One chained assignment turns on fade-in and fade-out for frame 1 and the camera
			// colour for frame 2.
			ec.Frames[1].FadeIn.isOn = ec.Frames[1].FadeOut.isOn = ec.Frames[2].SetCameraColor.isOn = true;
			ec.Frames[2].SetCameraBackgroundColor(new Color32(0, 255, 0, 255));
			ec.OpenBGM_System();
			Harness.Pick(h, ec.BGM_Editor.CallPictureFinder, pictures, "m.ogg");
			BGM_Object bgm = ec.BGM_Editor.GetComponentInChildren<BGM_Object>();
			bgm.Description.text = "storm theme";
			// RefreshData stores the typed description in the BGM data, which is checked after
			// reopening.
			bgm.RefreshData();
			ec.CloseBGM_System();
			ec.SaveProject();
			string saved = AuthoringTests.Snapshot(ec);
			// The saved project keeps untouched fields at their start values, such as a
			// SpeedOffset of 0.
			Assert.Contains("<Name>SpeedOffset</Name><Val>0</Val>", saved);
			ec.BackToEpisodeList();
			pm.Episodes.Last().EditEpisode();
			// The wait also needs frame 1's material to have both of its commands, the move and
			// the fade.
			h.Until(() => ec.Frames.Count == 3 && ec.Frames.All(f => f.Mats.Count == 1) && ec.Frames[1].Mats[0].Commands.Count == 2, "the episode reopened");
			// Reopening must give the same snapshot as before, so saving and loading keep every
			// effect and option.
			Assert.Equal(saved, AuthoringTests.Snapshot(ec));
			Assert.Equal("storm theme", ec.BGM_Editor._data[0].Description);

			// Frame 1 previewed to its fade-out, then frame 2 takes its camera colour.
			ec.Frames[1].PreviewThisFrame();
			AuthoringTests.Played(h);
			ec.PreviewNextPage();
			h.Until(() => ec.CurPreviewFrameID == 2, "the next frame previewed");
			// Color32(0, 255, 0, 255) becomes Color(0, 1, 0, 1) in float form, and that is what
			// frame 2's screen camera must show.
			Assert.Equal(new Color(0, 1, 0, 1), AuthoringTests.Played(h).CameraOnStage[0].camera.ScreenCamera.backgroundColor);
			ec.EndPreview();
			Assert.Empty(Engine.Exceptions);

			ec.BackToEpisodeList();
			EpisodeData ep = pm.Episodes.Last();
			Upload(h, ep);
			// The BGM is sent exactly once, under the name 0_0_BGM_0.ogg.
			Assert.Single(Harness.Find<UploadManager>().UploadList, u => u.Info.Name == "0_0_BGM_0.ogg");
			Publish(h, ep, pictures);
			h.SwitchTo("reader");
			Read(h, ep.StoryBelongs.SID);
			// The reader must actually play the described BGM, and no exception may be raised
			// along the way.
			h.Until(() => SoundSystem.Instance.BGM_AudioSourceWithVolume.Any(b => b.AudioSource.isPlaying), "the BGM playing");
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void UploadSendsOnlyChangedFramesCleansUpTheRestAndRefusesFilesOver5MB()
	{
		using (var h = new Harness("editor"))
		{
			string pictures = Pictures(h);
			LogIn(h);
			EpisodeData ep = MakeEpisode(h, pictures, 2);
			UploadManager um = Harness.Find<UploadManager>();
			string served = Path.Combine(h.Dir, "server", "Bookcase", "1", ep.StoryBelongs.SID, ep.EID);
			Upload(h, ep);
			// The first upload sends both frames' pictures.
			Assert.True(File.Exists(Path.Combine(served, "1_0.png")));

			// Frame 1 deleted: frame 0 is the same as the server's, so its picture is not sent again; the server drops 1_0.png.
			ep.EditEpisode();
			h.Until(() => EditorCore.EC.Frames.Count == 2 && EditorCore.EC.Frames[1].Mats.Count == 1, "the episode reopened");
			EditorCore.EC.Frames[1].DeleteFrame();
			EditorCore.EC.SaveProject();
			EditorCore.EC.BackToEpisodeList();
			h.Frames(0.2f);
			// Taken again from the list, which is rebuilt after returning from the editor.
			ep = ProjectManager.PM.Episodes[0];
			Upload(h, ep);
			// Frame pictures carry an underscore, as in 0_0.png, so no picture was sent on this
			// upload. The unchanged frame 0 was skipped.
			Assert.DoesNotContain(um.UploadList, u => u.Info.Name.Contains("_"));
			// After the upload the server folder has lost 1_0.png and matches the single remaining
			// frame.
			Assert.Equal(new[] { "0_0.png", "DIR.TXT", "EpData.xml", "EpisiodeData.xml" }, Directory.GetFiles(served).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));

			// One file over 5,000,000 bytes stops the whole upload before anything is sent.
			File.WriteAllBytes(Path.Combine(ep.DirInfo.FullName, "Extra.mp3"), new byte[5000001]);
			// Removed on the server so that its absence later proves nothing was sent.
			File.Delete(Path.Combine(served, "EpData.xml"));
			ep.UploadEpisode();
			h.Until(() => Message.StartsWith("Upload Error"), "the upload refused");
			Assert.Equal("Upload Error\nError when uploading : Extra.mp3 size > 5MB\n", Message);
			h.Frames(0.5f);
			// Half a second later EpData.xml is still missing, so the refusal came before any file
			// was uploaded.
			Assert.False(File.Exists(Path.Combine(served, "EpData.xml")));
		}
	}

	[Fact]
	public void StatisticsShowTheReadersOpensAndLikes()
	{
		// Starts as the reader to open series 1 and like its episode, then switches to the editor
		// to read the statistics.
		using (var h = new Harness("reader"))
		{
			Read(h, "1");
			h.Do("call ComicBrowser.LikeThisEpisode");
			h.Until(() => PrefData.LikeEIDs.Contains("1"), "the like sent");

			h.SwitchTo("editor");
			// Without covers, KeptStory writes the episode as already published.
			KeptStory(false);
			LogIn(h);
			ProjectManager pm = ProjectManager.PM;
			StoryData story = Assert.Single(pm.Stories);
			story.ShowStoryStatistics();
			pm.GoIntoStory(story);
			EpisodeData ep = Assert.Single(pm.Episodes);
			ep.ShowEpisodeStatistics();
			StoryStatistics ss = story._StoryStatistics;
			EpisodeStatistics es = ep._EpisodeStatistics;
			Text total = Label("Total");
			// Waits for the author, episode and rank labels to be filled, since each is fetched
			// separately.
			h.Until(() => total.text != "" && es.Text_Opens.text != "" && Label("Rank").text != "", "the statistics shown");
			h.Frames(1f); // the day before's figures, for the rank arrows

			// The series page and the episode were opened once each, and the episode liked once.
			Assert.Equal("Total : 2", ss.Text_Opens.text);
			Assert.Equal("Score : 4", ss.Text_Score.text);
			Assert.Equal("Rank : 1", ss.Text_Rank.text);
			Assert.Equal("Favorites : 0.00%", ss.Text_Favorites.text);
			Assert.Equal("Total : 1", es.Text_Opens.text);
			// One like from one open gives 100.00%.
			Assert.Equal("Likes : 100.00%", es.Text_Likes.text);
			Assert.Equal("Total : 2", total.text);
			Assert.Equal("Rank : 1", Label("Rank").text);
			Assert.Equal("Score : 4", Label("Score").text);
			Assert.Equal("Fans : 0", Label("Fans").text);
		}
	}

	[Fact]
	public void CommentsOfAPublishedEpisodeAreListed()
	{
		using (var h = new Harness("editor"))
		{
			// With covers, KeptStory writes the episode as not yet published, so it can be
			// published here.
			KeptStory(true);
			LogIn(h);
			ProjectManager pm = ProjectManager.PM;
			pm.GoIntoStory(pm.Stories[0]);
			EpisodeData ep = pm.Episodes[0];
			// Publishing posts the author's note as the episode's first comment.
			ep.PublishEID();
			MessageSystem.Instance.ClickConfimation(true);
			// Waits both for the published state and for exactly one Comment flag on the server.
			h.Until(() => ep.isPublished && Comments(h).Count == 1, "the episode published with its first comment");

			ep.ShowEpisodeStatistics();
			h.Until(() => ep.curCommentData.Comments.Count == 1, "the comments fetched");
			// The comment button shows its localized label followed by the fetched count in
			// parentheses.
			Assert.Equal(Localized("EpisodeData_Btn_ReadersMessage") + "(1)", ep.BtnComment.GetComponentInChildren<Text>().text);
			ep.OpenCommentViewer();
			CommentViewer viewer = pm._CommentViewer;
			h.Until(() => viewer.GetComponentsInChildren<CommentViewerCell>().Length == 1, "the comment listed");
			CommentViewerCell cell = viewer.GetComponentInChildren<CommentViewerCell>();
			Assert.Equal("Demo Author", cell.Text_Name.text);
			Assert.Equal("Thanks for reading!", cell.Text_Comment.text);
			// The count seen is kept on the server for the next visit.
			h.Until(() => Registry(h)?["UserData/1/1/1/CommentCount"]?.ToString() == "1", "the comment count stored");
		}
	}

	[Fact]
	public void MailIsSentListedReadAndDeleted()
	{
		using (var h = new Harness("editor"))
		{
			LogIn(h);
			Mail.MailSystem mail = ProjectManager.PM.MailSys;
			mail.OpenMailSystem();
			foreach (string subject in new[] { "First", "Second" })
			{
				mail.OpenMailSender();
				mail.Input_SendMail_Subject.text = subject;
				mail.Input_SendMail_Body.text = subject + " body";
				mail.SendMail();
				// Only outbox entries with a body are counted. The wait needs 1 after the first
				// mail and 2 after the second.
				h.Until(() => Message == "Success" && mail._data_Outbox.Count(m => m.Body != null) == (subject == "First" ? 1 : 2), "the mail sent and listed");
			}
			mail.CloseMailSender();
			mail.Toggle_ShowInbox.isOn = false;
			// Turning the toggle off and calling InOutBoxSwitch shows the outbox in the scroller.
			mail.InOutBoxSwitch();
			h.Frames(0.1f);
			Mail.MailObject[] rows = mail.scroller.GetComponentsInChildren<Mail.MailObject>();
			Assert.Equal(2, rows.Length);
			// A row's subject text is the subject, " -  " and the body, so the subject and body
			// can be checked on one line.
			Assert.Equal(new[] { "First -  First body", "Second -  Second body" }, rows.Select(r => r.Text_Subject.text).OrderBy(x => x));
			Assert.All(rows, r => Assert.Equal("Demo Author", r.Text_From.text));
			// Each row's data carries the same subject as the server row with its ID.
			Assert.All(rows, r => Assert.Equal((string)Mails(h).Single(m => (string)m["ID"] == r.Data.ID)["Subject"], r.Data.Subject));

			// Opening a row shows the mail and marks it read; the mail button counts the unread ones left.
			Mail.MailObject second = rows.First(r => r.Data.Subject == "Second");
			second.GetComponent<Button>().onClick.Invoke();
			Assert.Equal("Second body", mail.MailViewer_Body.text);
			h.Until(() => second.Data.Flags == "1", "the mail marked read");
			mail.CloseMailViewer();
			Assert.Equal(Localized("StoryHead_Btn_Mail") + " (1)", mail.Text_BtnMail.text);
			mail.ReplyMailWithSubject();
			// Replying prefixes "RE:" to the subject without a space.
			Assert.Equal("RE:Second", mail.Input_SendMail_Subject.text);
			mail.CloseMailSender();

			second.Delete();
			h.Until(() => Mails(h).Count == 1, "the mail deleted on the server");
			mail.OpenMailSystem();
			mail.Toggle_ShowInbox.isOn = false;
			// Reopening lists the outbox from the server again, and only the undeleted mail
			// "First" remains.
			h.Until(() => mail._data_Outbox.Count == 1 && mail._data_Outbox[0].Body != null, "the outbox listed again");
			Assert.Equal("First", mail._data_Outbox[0].Subject);
		}
	}

	[Fact]
	public void ADeletedMailLeavesTheListAtOnce()
	{
		using (var h = new Harness("editor"))
		{
			LogIn(h);
			Mail.MailSystem mail = ProjectManager.PM.MailSys;
			mail.OpenMailSystem();
			mail.OpenMailSender();
			mail.Input_SendMail_Subject.text = "Only";
			mail.Input_SendMail_Body.text = "Only body";
			mail.SendMail();
			h.Until(() => Message == "Success" && mail._data_Outbox.Count(m => m.Body != null) == 1, "the mail sent and listed");
			mail.CloseMailSender();
			mail.Toggle_ShowInbox.isOn = false;
			mail.InOutBoxSwitch();
			h.Frames(0.1f);
			// Deletes the only row. The list data and the scroller must both be empty once the
			// server has dropped the mail.
			Assert.Single(mail.scroller.GetComponentsInChildren<Mail.MailObject>()).Delete();
			h.Until(() => Mails(h).Count == 0, "the mail deleted on the server");
			h.Frames(0.1f);
			Assert.Empty(mail._data_Outbox);
			Assert.Empty(mail.scroller.GetComponentsInChildren<Mail.MailObject>());
		}
	}

	[Fact]
	public void TheInboxListsTheMailToTheAuthorAtLogIn()
	{
		using (var h = new Harness("editor"))
		{
			LogIn(h);
			h.Do("call MailSystem.OpenMailSystem");
			// The demo mail is stored on the server for the author and then fetched at the next
			// log-in.
			h.Do("call MailSystem.DemoSendMail");
			h.Until(() => Mails(h).Count == 1, "the demo mail stored");
			h.Do("call ProjectManager.LogOut");
			h.Frames(0.2f);
			LogIn(h);
			Mail.MailSystem mail = ProjectManager.PM.MailSys;
			h.Until(() => mail._data_Inbox.Count == 1, "the inbox listed");
			Assert.Equal("DemoSubject", mail._data_Inbox[0].Subject);
			// The demo mail shows the sender name "Administrator".
			Assert.Equal("Administrator", mail._data_Inbox[0].From.name);
		}
	}

	// ---- the author's steps ----

	static void LogIn(Harness h)
	{
		h.EditorLogIn();
		// Closes the message box after log-in so that later checks of Message start from the
		// test's own steps.
		MessageSystem.Instance.CloseMessage();
	}

	/// <summary>A new story and episode made on the server from the lists, frames with a picture each saved, back at the episode list.</summary>
	static EpisodeData MakeEpisode(Harness h, string pictures, int frames = 1, string picture = "a.png")
	{
		ProjectManager pm = ProjectManager.PM;
		pm.NewStory();
		StoryData story = pm.Stories.Last();
		story.Name.text = "Uploaded Story";
		story.Description.text = "A story sent from the editor.";
		story.DescriptionShort.text = "Sent";
		story.CreateOnWeb();
		h.Until(() => story.SID != "", "the story made on the server");
		pm.GoIntoStory(story);
		pm.NewEpisode();
		EpisodeData ep = pm.Episodes.Last();
		ep.Name.text = "Sent Episode";
		ep.AuthorMurmur.text = "Thanks for reading!";
		ep.CreateOnWeb();
		h.Until(() => ep.EID != "", "the episode made on the server");
		ep.EditEpisode();
		h.Frames(0.3f);
		EditorCore ec = EditorCore.EC;
		for (int i = 0; i < frames; i++)
		{
			// Frame 0 exists when the editor opens, so a frame is added only from the second one
			// on. For frames=2, the picture goes into Frames[0], then AddFrame runs and the
			// picture goes into Frames[1].
			if (i > 0) ec.AddFrame();
			Harness.Pick(h, ec.Frames[i].CallPictureFinder, pictures, picture);
		}
		ec.SaveProject();
		ec.BackToEpisodeList();
		h.Frames(0.2f);
		// Returns the row from the rebuilt list rather than ep, which belonged to the list before
		// editing.
		return pm.Episodes.Last();
	}

	static void Upload(Harness h, EpisodeData ep)
	{
		ep.UploadEpisode();
		h.Until(() => Message == Localized("Editor_Info_UploadCompleted"), "the upload completed");
	}

	/// <summary>The story's and the episode's covers from the finder, then Publish confirmed.</summary>
	static void Publish(Harness h, EpisodeData ep, string pictures)
	{
		ep.StoryBelongs.SelectCover();
		// SelectCover has already opened the finder, so Pick is given no action to run.
		Harness.Pick(h, null, pictures, "cover.jpg");
		h.Until(() => Message == Localized("StoryData_Info_StorySaved"), "the story cover uploaded");
		ep.SelectCover();
		Harness.Pick(h, null, pictures, "cover.jpg");
		h.Until(() => Message == Localized("Editor_Info_UploadCompleted"), "the episode cover uploaded");
		ep.PublishEID();
		MessageSystem.Instance.ClickConfimation(true);
		// Publishing is awaited through the story's isHide becoming "0".
		h.Until(() => ep.StoryBelongs.isHide == "0", "the episode published");
	}

	/// <summary>
	/// The seeded series 1 with its episode 1 as the author's earlier session left them in ACProject: saved, uploaded,
	/// covers chosen, and published or not yet.
	/// </summary>
	static void KeptStory(bool withCovers)
	{
		string story = Path.Combine(Application.dataPath, "ACProject", "1", "1"), episode = Path.Combine(story, "1");
		Directory.CreateDirectory(episode);
		string cover = Path.Combine(story, "StoryCover.jpg");
		if (withCovers)
		{
			// The cover holds PNG bytes under a .jpg name, and the same file serves as the episode
			// cover.
			File.WriteAllBytes(cover, new Texture2D(128, 128).EncodeToPNG());
			File.Copy(cover, Path.Combine(episode, "EpisodeCover.jpg"));
		}
		// Values are form-encoded, as the editor writes them ("Sample+Story", "%21"), and
		// CoverPath is URL-escaped only when covers exist.
		File.WriteAllText(Path.Combine(story, "StoryData.xml"), "<Story><StoryTitle>Sample+Story</StoryTitle><Description>A+sample</Description><DescriptionShort>Sample</DescriptionShort><CoverPath>"
			+ (withCovers ? WWW.EscapeURL(cover) : "") + "</CoverPath><Tag1>Comedy</Tag1><Tag2>Fantasy</Tag2><Language>en-us</Language><LastUpdate></LastUpdate><isHide>0</isHide><SID>1</SID></Story>");
		// Published is written as !withCovers: True without covers and False with them.
		// ReleaseDate is today's date.
		File.WriteAllText(Path.Combine(episode, "EpData.xml"), "<Episode><EpisodeName>Episode+1</EpisodeName><AuthorMurmur>Thanks+for+reading%21</AuthorMurmur><TextInfo></TextInfo><EID>1</EID><Volume>1</Volume>"
			+ "<Published>" + !withCovers + "</Published><EventID></EventID><ExternalLink_Enable>False</ExternalLink_Enable><Uploaded>True</Uploaded><ReleaseDate>"
			+ DateTime.Now.ToString("yyyy-MM-dd") + "</ReleaseDate><Donate>False</Donate><LastUpdate></LastUpdate></Episode>");
	}

	static string Pictures(Harness h)
	{
		string dir = Path.Combine(h.Dir, "pictures");
		Directory.CreateDirectory(dir);
		// a.png is 160 by 240, the width the reader test checks after loading.
		File.WriteAllBytes(Path.Combine(dir, "a.png"), new Texture2D(160, 240).EncodeToPNG());
		File.WriteAllBytes(Path.Combine(dir, "cover.jpg"), new Texture2D(128, 128).EncodeToPNG()); // PNG bytes, as the seeded covers hold
		return dir;
	}

	static Text Label(string name)
	{
		// Finds one of the author statistics labels by its full scene path, using the name after
		// "Text_".
		return GameObject.Find("EditorProjectFinder/Head/StoryUI/AuthorStatistics/Base/Text_" + name).GetComponent<Text>();
	}

	// ---- the reader's steps ----

	/// <summary>The trial account, the series page, then its first episode read until its first frame shows.</summary>
	static Viewer Read(Harness h, string sid)
	{
		h.TrialSeries(sid);
		h.Do("call StoryInfoPage.Episodes.0.ReadEpisode");
		Viewer v = ComicBrowser.Instance.V;
		// Waits for the viewer to finish loading and to stand on page 0.
		h.Until(() => v.Phase == ViewerPhase.LOADED && v.Page == 0, "frame 0 loaded");
		return v;
	}

	// ---- the server's state ----

	static System.Collections.Generic.List<JObject> Comments(Harness h)
	{
		// Comments are rows of the flags table whose Flag is "Comment".
		return h.Db("flags").OfType<JObject>().Where(f => (string)f["Flag"] == "Comment").ToList();
	}

	static System.Collections.Generic.List<JObject> Mails(Harness h) { return h.Db("mails").OfType<JObject>().ToList(); }

	/// <summary>
	/// The registry entry stored under the key "1".
	/// </summary>
	static JObject Registry(Harness h) { return (JObject)h.Db("registry")["1"]; }
}
