/*
 * Exercises the reader's secondary features with the same Harness. Offline tests write an
 * ACProject folder under Application.dataPath with WriteCatalogue, copying images from the
 * backend's seeded Bookcase folder, then StartOffline turns ComicServer.OfflineMode on and fills
 * the home screen by hand. Online tests sign in, open series 1 with OpenSeries and page through
 * episode 1 with ReadToTheEnd, whose end-of-episode options hold most of the buttons under test.
 * Effects on the backend are read back from its tables through h.Db (Flag scans the flags table),
 * and URLs the program would open are caught by capturing console output with Log. InRealTime
 * slows polling for code whose timeouts follow the clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The reader's smaller jobs: the offline catalogue, sharing, social log-in, the end-of-episode options,
/// the donate panel, the message dialogs and notifications.
/// </summary>
public class ReaderMiscTests
{
	// An ACProject folder named by the server's IDs (README): author 1 (AuthorData.json) with series 1 (StoryData.xml) holding
	// the backend's seeded episode twice; author 2 has no AuthorData.json, so the catalogue drops it.
	static void WriteCatalogue(Harness h)
	{
		// seeded is the backend's folder for author 1; its series 1 and that series' episode 1
		// supply the images copied below.
		string root = Path.Combine(Application.dataPath, "ACProject"), seeded = Path.Combine(h.Dir, "server", "Bookcase", "1");
		// One call creates root/1 (author 1) and root/1/1 (series 1) together.
		Directory.CreateDirectory(Path.Combine(root, "1", "1"));
		File.WriteAllText(Path.Combine(root, "1", "AuthorData.json"), "{\"Name\":\"Offline Author\",\"Description\":\"Draws at home\",\"ShortDescription\":\"Home\"}");
		File.Copy(Path.Combine(seeded, "Cover.jpg"), Path.Combine(root, "1", "Cover.jpg"));
		// Spaces are written as '+'; the tests expect them shown as spaces, e.g. "Local Story" and
		// "Kept on disk".
		File.WriteAllText(Path.Combine(root, "1", "1", "StoryData.xml"), "<Story><StoryTitle>Local+Story</StoryTitle><Description>Kept+on+disk</Description>"
			+ "<DescriptionShort>On+disk</DescriptionShort><Tag1>Comedy</Tag1><Tag2>Fantasy</Tag2><Language>en-us</Language><isHide>0</isHide><SID>1</SID></Story>");
		File.Copy(Path.Combine(seeded, "1", "StoryCover.jpg"), Path.Combine(root, "1", "1", "StoryCover.jpg"));
		File.Copy(Path.Combine(seeded, "1", "RotateCover.jpg"), Path.Combine(root, "1", "1", "RotateCover.jpg")); // a series of the week
		// Episode folders 1 and 2 each get a copy of every file of the seeded episode, plus an
		// EpData.xml naming "Chapter v" with volume v, published.
		for (int v = 1; v <= 2; v++)
		{
			string ep = Path.Combine(root, "1", "1", v.ToString());
			Directory.CreateDirectory(ep);
			foreach (string f in Directory.GetFiles(Path.Combine(seeded, "1", "1"))) File.Copy(f, Path.Combine(ep, Path.GetFileName(f)));
			File.WriteAllText(Path.Combine(ep, "EpData.xml"), "<Episode><EpisodeName>Chapter+" + v + "</EpisodeName><AuthorMurmur>Note+" + v
				+ "</AuthorMurmur><TextInfo></TextInfo><Volume>" + v + "</Volume><Published>True</Published></Episode>");
		}
		// Author 2 holds series 5 with an empty episode folder 9 but no AuthorData.json.
		Directory.CreateDirectory(Path.Combine(root, "2", "5", "9"));
		File.WriteAllText(Path.Combine(root, "2", "5", "StoryData.xml"), "<Story><StoryTitle>Orphan</StoryTitle><Tag1>Action</Tag1><Tag2>Action</Tag2></Story>");
	}

	// The reader in offline mode: the scene's OfflineModeManager reads the catalogue on its first frame, then the
	// home screen is shown and filled as a successful sign-in would do it.
	static void StartOffline(Harness h, Action change = null)
	{
		WriteCatalogue(h);
		// change runs after the catalogue is written and before offline mode is set, so its edits
		// are what the catalogue read sees.
		change?.Invoke();
		h.Do("set ComicServer.OfflineMode true");
		// The 0.2 s of frames covers the catalogue read before the home panel is shown.
		h.Frames(0.2f);
		h.Do("call PanelManager.ShowPanel AnnouceInfoPanel");
		h.Do("call GetAnnouceInfoPage.GetAnnouncement");
		// A non-empty HotList is taken as the sign that the offline home has been filled.
		h.Until(() => Harness.Find<GetAnnouceInfoPage>().HotList.Count > 0, "the offline home screen");
	}

	static string Texts(Component c)
	{
		// All texts under the component's GameObject joined by newlines, so Contains can check any
		// label on it.
		return string.Join("\n", Commands.Texts(c.gameObject));
	}

	// The reader's trial account (first-use guide: try it, pick a language) up to the filled home screen.
	static void SignInAsTrial(Harness h)
	{
		GetAnnouceInfoPage home = h.TrialAccount();
		h.Until(() => home.HotSeriesInfos[0].Text_Title.text == "Sample Story", "the hot series");
	}

	// The home screen's hot series (the seeded series 1) opened on the series page.
	static StoryInfoPage OpenSeries(Harness h)
	{
		StoryInfoPage story = Harness.Find<StoryInfoPage>();
		h.Do("call GetAnnouceInfoPage.HotSeriesInfos.0.GetSeriesInfo");
		// The episode's cover sprite is also waited for, so the page is fully loaded before
		// callers act on it.
		h.Until(() => story.gameObject.activeInHierarchy && story.Episodes.Count == 1 && story.Episodes[0].Cover.sprite != null, "the series page");
		return story;
	}

	// Episode 1 read from the series page to its end, where the end-of-episode options show.
	static EndOptions ReadToTheEnd(Harness h)
	{
		EndOptions end = Harness.Find<EndOptions>();
		h.Do("call StoryInfoPage.Episodes.0.ReadEpisode");
		h.Until(() => ComicBrowser.Instance.FrameXmls.Count == 3, "the episode");
		// Each poll that finds the end options still hidden turns one page, so the episode is
		// paged through until they appear.
		h.Until(() => { if (!end.gameObject.activeInHierarchy) h.Do("call ComicBrowser.GotoNextPage"); return end.gameObject.activeInHierarchy; }, "the end of the episode");
		return end;
	}

	// The seeded author gives episode 1 an external link tied to a new event and turns donations on, as the editor does.
	static string LinkEpisodeToAnEvent(Harness h)
	{
		JObject me = h.Ask(new { Command = "SignIn", Username = Backend.SeedUser, Password = Backend.SeedPassword });
		string uid = (string)me["UID"], key = (string)me["Key"], iv = (string)me["IV"];
		string eventId = (string)h.Ask(new { Command = "CreateEvent", UID = uid, Title = "Vote", Description = "Pick one" }, key, iv, uid)["EventID"];
		// The episode's Description carries a JSON object the end-of-episode options read: the
		// donate toggle, the link flag, its description, a URL on the harness's /vote, and the new
		// event's ID.
		string note = JsonConvert.SerializeObject(new { Note = "Episode 1", Toggle_Donate = true, ExteranalLink = true, ExternalLinkDescription = "Vote now", ExteranalLinkURL = h.Url + "/vote", EventID = eventId });
		Assert.Equal("Success", (string)h.Ask(new { Command = "SetEpisodeInfo", UID = uid, EID = "1", Description = note }, key, iv, uid)["Status"]);
		return eventId;
	}

	// Whether the backend holds the flag (Kind A/S/E, target id, flag name) of any user.
	static bool Flag(Harness h, string kind, int id, string flag)
	{
		// Kind is a letter for author, series or episode; ID is compared as an int.
		return h.Db("flags").Any(f => (string)f["Kind"] == kind && (int)f["ID"] == id && (string)f["Flag"] == flag);
	}

	// SimpleCellHttp times its request out by frame time, so these frames follow the clock (as the player's do).
	static void InRealTime(Harness h, Func<bool> done, string what)
	{
		// Each poll sleeps 30 ms, so real time passes between frames and clock-based timeouts can
		// expire.
		h.Until(() => { System.Threading.Thread.Sleep(30); return done(); }, what, 2f);
	}

	// What the program writes to its log (the stand-ins log the URLs they would open) while the action runs.
	static string Log(Action action)
	{
		TextWriter old = Console.Out;
		var log = new StringWriter();
		// The previous writer is restored in finally even when the action throws.
		Console.SetOut(TextWriter.Synchronized(log)); // the backend's thread writes too
		try { action(); }
		finally { Console.SetOut(old); }
		return log.ToString();
	}

	[Fact]
	public void OfflineCatalogueFillsTheHomeScreenSeriesPageAndReading()
	{
		using (var h = new Harness("reader"))
		{
			// The week's banner comes from the folder, with no request.
			GetAnnouceInfoPage home = Harness.Find<GetAnnouceInfoPage>();
			// Output of the whole offline start is kept so the asserts at the end can show no
			// image was fetched.
			string log = Log(() =>
			{
				StartOffline(h);
				h.Until(() => Harness.Find<RensaiInfoPanel>().Contents[0].RensaiBtn.Cover.sprite != null && home.NewEpisodeInfos[0].EpisodeEndInfo.SIDTitle == "Local Story", "the week's banner and a new episode");
			});
			Assert.Equal(new[] { "1" }, home.HotList);
			// The order of NewList is not fixed, so it is sorted before comparing.
			Assert.Equal(new[] { "1", "2" }, home.NewList.OrderBy(x => x));
			// Only one hot slot is active: author 2's series is left out with its author.
			Assert.Equal(1, home.HotSeriesInfos.Count(x => x.gameObject.activeSelf));
			h.Until(() => Texts(home.HotSeriesInfos[0]).Contains("Offline Author"), "the hot series' author");
			Assert.Contains("Local Story", Texts(home.HotSeriesInfos[0]));
			Assert.Contains("Chapter", Texts(home.NewEpisodeInfos[0]));
			Assert.Contains("Offline Author", Texts(home.FocusInfoPanel));
			// The categories are the series' two tags.
			Assert.Equal(new[] { "Comedy", "Fantasy" }, OfflineModeManager.Instance.CategoryInfos.Select(c => c.Text));

			h.Do("call GetAnnouceInfoPage.HotSeriesInfos.0.GetSeriesInfo");
			StoryInfoPage story = Harness.Find<StoryInfoPage>();
			h.Until(() => story.gameObject.activeInHierarchy && story.Episodes.Count == 2, "the offline series page");
			Assert.Contains("Kept on disk", Texts(story));
			h.Until(() => story.Episodes[0].Cover.sprite != null, "the episode's cover");
			EndOptions end = ReadToTheEnd(h);
			Assert.Equal("1", ComicBrowser.Instance.UserPID);
			Assert.Equal("EP.2 Chapter 2", end.Text_EID_Title.text);
			Assert.Equal("Offline Author", end.Text_AuthorName.text);

			h.Do("call StoryInfoPage.SearchAuthorAllSeries");
			GetAuthorInfoPage author = Harness.Find<GetAuthorInfoPage>();
			h.Until(() => author.gameObject.activeInHierarchy && Texts(author).Contains("Local Story"), "the offline author page");
			Assert.Contains("Offline Author", Texts(author));

			h.Do("call PanelManager.ShowPanel CategoryPanel");
			h.Frames(0.1f);
			// Each tag button shows the tag and its series count on a second line.
			Assert.Equal(new[] { "Comedy\n(1)", "Fantasy\n(1)" }, Harness.Find<CategoryPanel>().CategoryBtns.Select(b => b.Txt.text));
			h.Do("call CategoryPanel.SearchTag Fantasy");
			SearchPanel search = PanelManager.Instance.SearchPanel;
			h.Until(() => search.SIDs.Count == 1 && search.SIDs[0].Text_Title.text == "Local Story", "the series with the tag");
			h.Do("call PanelManager.SearchPanel.SIDs.0.GetSeriesInfo");
			h.Until(() => story.gameObject.activeInHierarchy && story.Episodes.Count == 2 && story.Episodes[0].Cover.sprite != null, "the series page again");

			// From a new episode on the home screen, the series page's big cover comes from the folder too.
			Texture2D cover = story.After;
			log += Log(() =>
			{
				PanelManager.Instance.ShowPanel(home.gameObject);
				h.Do("call GetAnnouceInfoPage.NewEpisodeInfos.0.GetSeriesInfo");
				h.Until(() => story.After != cover, "the series page's cover");
			});
			// Neither captured span logged a download or a file open, so the images came from the
			// catalogue folder.
			Assert.DoesNotContain("[download]", log);
			Assert.DoesNotContain("[file]", log);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void OfflineCatalogueTakesASeriesAndAnEpisodeSavedWithoutTheirTextsAndLeavesOutAHiddenEpisode()
	{
		using (var h = new Harness("reader"))
		{
			// StartOffline's change rewrites files it has just created: a StoryData.xml without
			// description, language or SID, an episode 1 without author note or text info, and an
			// episode 2 marked unpublished.
			string story = Path.Combine(Application.dataPath, "ACProject", "1", "1");
			StartOffline(h, () =>
			{
				File.WriteAllText(Path.Combine(story, "StoryData.xml"), "<Story><StoryTitle>Local+Story</StoryTitle><Tag1>Comedy</Tag1><Tag2>Fantasy</Tag2><isHide>0</isHide></Story>");
				File.WriteAllText(Path.Combine(story, "1", "EpData.xml"), "<Episode><EpisodeName>Chapter+1</EpisodeName><Volume>1</Volume><Published>True</Published></Episode>");
				File.WriteAllText(Path.Combine(story, "2", "EpData.xml"), "<Episode><EpisodeName>Chapter+2</EpisodeName><Volume>2</Volume><Published>False</Published></Episode>");
			});
			// Only episode 1 reaches the new list; the unpublished episode 2 is dropped.
			Assert.Equal(new[] { "1" }, Harness.Find<GetAnnouceInfoPage>().NewList);
		}
	}

	[Fact]
	public void OfflineWeekPanelWithoutWeeklySeriesOpensEmpty()
	{
		using (var h = new Harness("reader"))
		{
			// Without RotateCover.jpg the series is not a weekly one, so every day's entry stays
			// inactive.
			StartOffline(h, () => File.Delete(Path.Combine(Application.dataPath, "ACProject", "1", "1", "RotateCover.jpg")));
			h.Do("call GetAnnouceInfoPage.ShowRensaiPanel");
			RensaiInfoPanel week = Harness.Find<RensaiInfoPanel>();
			Assert.True(week.gameObject.activeInHierarchy && week.Contents.All(d => !d.gameObject.activeSelf));
			// The empty panel's content width is 1280 plus the scaler's right-side offset.
			Assert.Equal(1280 + CanvasScalerVer2.Instance.ObjOnRightOffset, week.ScrollContent.sizeDelta.x);
		}
	}

	[Fact]
	public void SharingRecordsForwardsOfTheSeriesTheEpisodeAndTheAuthor()
	{
		using (var h = new Harness("reader"))
		{
			SignInAsTrial(h);
			OpenSeries(h);
			string log = Log(() => h.Do("call StoryInfoPage.ShowFBShareDialog"));
			// Sharing the series logs the forward URL carrying sid=1, and the backend then records
			// a series forward.
			Assert.Contains(h.Url + "/forward?sid=1", log);
			h.Until(() => Flag(h, "S", 1, "Forward"), "the series forward");

			EndOptions end = ReadToTheEnd(h);
			h.Do("call EndOptions.ShowSharingPanel_TW");
			SharingSubPanel panel = end.SharingPanel_TW.GetComponent<SharingSubPanel>();
			Assert.Equal("Post to Twitter", panel.Text_Title.text);
			// SelectNumber is 1-based here: choosing 2 sends OptionsReady[1], as the next assert
			// shows.
			h.Do("call SharingSubPanel.SelectNumber 2");
			log = Log(() => h.Do("call SharingSubPanel.SendSelectedMessage"));
			Assert.Contains("Sample Story#1 - " + panel.OptionsReady[1], log);
			Assert.Equal(h.Url + "/forward?eid=1", FacebookTwitterManager.ShareLink);
			h.Until(() => Flag(h, "E", 1, "Forward"), "the episode forward");
			// Sending the post closes the sharing panel.
			Assert.False(panel.gameObject.activeSelf);

			h.Do("call EndOptions.GotoAuthorPage");
			h.Until(() => Harness.Find<GetAuthorInfoPage>().gameObject.activeInHierarchy, "the author page");
			h.Do("call GetAuthorInfoPage.ShareToTW");
			h.Until(() => Flag(h, "A", 1, "Forward"), "the author forward");
		}
	}

	[Fact]
	public void EndOptionsTogglesFavouriteAndFollowAndOpensTheLinksTheEpisodeCarries()
	{
		using (var h = new Harness("reader"))
		{
			// The episode is linked before the reader signs in, so the end-of-episode options see
			// the new description.
			string eventId = LinkEpisodeToAnEvent(h);
			GetAnnouceInfoPage home = h.ReaderLogIn();
			h.Until(() => home.HotSeriesInfos[0].Text_Title.text == "Sample Story", "the hot series");
			OpenSeries(h);
			EndOptions end = ReadToTheEnd(h);
			// The portrait's LOADED state is waited for so the end options are complete before
			// they are checked.
			h.Until(() => end.CoverState == EndOptions.EndOptionsAuthorCoverState.LOADED, "the author's portrait");
			Assert.Equal("Vote now", end.ExternalLinkDescription.text);
			Assert.True(end.Btn_Donate.gameObject.activeSelf);

			// Each switch call toggles: the first adds the favourite flag, the second removes it
			// from the backend.
			h.Do("call EndOptions.FavoriteThisStory_Switch");
			h.Until(() => Flag(h, "S", 1, "Favorite") && end.IsFavorite, "the favourite");
			Assert.Equal("Added to your favorites.", ClientMessageManager.Instance.Message.text);
			h.Do("call EndOptions.FavoriteThisStory_Switch");
			h.Until(() => !end.IsFavorite, "the favourite removed");
			Assert.False(Flag(h, "S", 1, "Favorite"));
			h.Do("call EndOptions.FollowThisAuthor_Switch");
			h.Until(() => Flag(h, "A", 1, "Follow") && end.isFollow, "the follow");
			// Following also stores the author's ID in PrefData.FollowAIDs.
			Assert.Equal(new[] { "1" }, PrefData.FollowAIDs);

			string log = Log(() => { h.Do("call EndOptions.OpenExternalLink"); h.Do("call EndOptions.OpenMessagingWebView"); });
			Assert.Contains("Application.OpenURL: " + h.Url + "/vote", log);
			Assert.Contains(h.Url + "/web/Comment/index.php?eid=1&uid=" + ComicServer.s_UID, log);
			// Opening the external link adds this reader's UID to the event's links.
			h.Until(() => h.Db("events").Any(e => (string)e["EventID"] == eventId && e["Links"].Any(l => (string)l["UID"] == ComicServer.s_UID)), "the event link");

			// Donations as written: the reader holds no tokens, so the second confirmation never opens.
			h.Do("call EndOptions.ShowDonatePanel");
			DonatePanel donate = end.DonatePanel;
			Assert.StartsWith("You don't have tokens", donate.DonateDescription.text);
			h.Do("call DonatePanel.FirstConfirmation");
			h.Frames(0.5f);
			// A vertical scale of 0 shows the second confirmation stayed closed.
			Assert.Equal(0f, donate.SencondConfirmationRect.localScale.y);
			h.Do("call EndOptions.HideDonatePanel");

			h.Do("call EndOptions.GotoAuthorPage");
			GetAuthorInfoPage author = Harness.Find<GetAuthorInfoPage>();
			h.Until(() => author.gameObject.activeInHierarchy && Texts(author).Contains("Sample Story"), "the author page");
			Assert.Contains("Demo Author", Texts(author));
		}
	}

	[Fact]
	public void SocialLogInNeverSignsInAndLeavesTheLogInPage()
	{
		using (var h = new Harness("reader"))
		{
			// Two NextPage calls bring the guide to page index 2, where the social log-in buttons
			// are.
			h.Frames(0.5f);
			FirstUsingGuide guide = Harness.Find<FirstUsingGuide>();
			h.Do("call FirstUsingGuide.NextPage");
			h.Do("call FirstUsingGuide.NextPage");
			// The users table is kept as a string so any change after the log-in attempts shows in
			// the final assert.
			string users = h.Db("users").ToString();
			string log = Log(() =>
			{
				h.Do("call FirstUsingGuide.LoginWithFB");
				h.Do("call FirstUsingGuide.LoginWithTwitter");
				h.Do("call FacebookComboManager.GetFBInfo");
				h.Frames(1f);
			});
			Assert.Contains("FB Error", log);
			Assert.True(guide.Pages[2].activeInHierarchy);
			Assert.Equal(2, guide.PageIndex);
			// No account was created by either attempt.
			Assert.Equal(users, h.Db("users").ToString());
		}
	}

	[Fact]
	public void DialogsTellOfflineLimitsAndAskBeforeQuitting()
	{
		using (var h = new Harness("reader"))
		{
			StartOffline(h);
			ClientMessageManager dialog = ClientMessageManager.Instance;
			// In offline mode a search shows an error dialog with none of its buttons.
			h.Do("set PanelManager.SearchPanel.KeywordInput.text Local");
			h.Do("call PanelManager.SearchPanel.Search");
			Assert.True(dialog.gameObject.activeSelf);
			Assert.Equal("Error", dialog.Title.text);
			Assert.Equal("This function is not available for this mode", dialog.Message.text);
			Assert.False(dialog.BtnOK.gameObject.activeSelf || dialog.LoginBtns.activeSelf || dialog.Btn1.gameObject.activeSelf);

			// Back from the home screen asks before quitting; answering false only closes the
			// dialog, and a second Back answered true requests the quit.
			h.Do("call PanelManager.Back");
			Assert.True(dialog.BtnOK.gameObject.activeSelf && dialog.BtnNO.gameObject.activeSelf);
			h.Do("call ClientMessageManager.ClickConfimation false");
			Assert.False(dialog.gameObject.activeSelf);
			Assert.False(Engine.QuitRequested);
			h.Do("call PanelManager.Back");
			h.Do("call ClientMessageManager.ClickConfimation true");
			Assert.True(Engine.QuitRequested);
		}
	}

	[Fact]
	public void TrialAccountIsAskedToSignUpAndASecondSignInElsewhereRestartsTheReader()
	{
		using (var h = new Harness("reader"))
		{
			SignInAsTrial(h);
			OpenSeries(h);
			ClientMessageManager dialog = ClientMessageManager.Instance;
			h.Do("call StoryInfoPage.SubscribeThisStory_Switch");
			Assert.Equal("Please sign up for an account to use this feature.", dialog.Message.text);
			Assert.True(dialog.LoginBtns.activeSelf);
			Assert.False(Flag(h, "S", 1, "Subscribe"));

			// The same account signs in on another device: this reader's session key is no longer the server's.
			Assert.Equal("Success", (string)h.Ask(new { Command = "SignIn", Username = PrefData.GetString(SaveStringsOptions.User_Username), Password = "TEMP" })["Status"]);
			PanelManager before = PanelManager.Instance;
			// A reply under another key fails to decrypt almost always; a rare one that does not is tried again.
			h.Do("set PanelManager.SearchPanel.KeywordInput.text Sample");
			// Up to three searches, each waiting up to five seconds for the Dual Login message.
			for (int i = 0; i < 3 && dialog.Message.text != "Dual Login"; i++)
			{
				h.Do("call PanelManager.SearchPanel.Search");
				Engine.RunUntil(() => dialog.Message.text == "Dual Login", 5f);
			}
			Assert.Equal("Dual Login", dialog.Message.text);
			Assert.True(dialog.BtnOK.gameObject.activeSelf);
			Assert.False(dialog.Btn1.gameObject.activeSelf || dialog.BtnNO.gameObject.activeSelf);

			h.Do("call ClientMessageManager.ClickConfimation true");
			h.Frames(0.5f);
			// Unity's == treats a destroyed object as null, so this shows the old PanelManager was
			// destroyed by the restart.
			Assert.True(before == null);
			Assert.True(Harness.Find<OpeningPanel>().gameObject.activeInHierarchy);
			// The new PanelManager starts with no panel history.
			Assert.Empty(Harness.Find<PanelManager>().PanelRecord);
		}
	}

	[Fact]
	public void NotificationsGoThroughThePushRelayOnThisMachine()
	{
		// No scene name is given; the scene is built from TestMain instead.
		using (var h = new Harness())
		{
			SceneBuilder.Build(typeof(TestMain));
			h.Frames(0.2f);
			Assert.Equal("Warrning Is Moblie can not use GCM", TestMain.MsgLog); // the device stand-in has no Play services
			h.Do("call NotificationMgr.OnRegisterPushSucceeded device-1"); // as the device plug-in reports a registration
			// The registration reaches the relay, which reports one registered device.
			InRealTime(h, () => TestMain.MsgServer == "Result: Registered 1 device(s)", "the registration at the relay");
			h.Do("set TestMain.stringTitle News");
			h.Do("set TestMain.stringMsg Hello");
			h.Do("call GUI.Click \"Android Send Server Msg\"");
			InRealTime(h, () => TestMain.MsgServer == "Result: Sent \"News: Hello\" to 1 device(s)", "the message sent through the relay");
			h.Do("call GUI.Click \"Android Send Local Msg\"");
			h.Frames(0.1f);
			// The local notification is logged with the title and message set above.
			Assert.Equal("title: News , Msg: Hello , ntime: 3", TestMain.MsgLog);
		}
	}
}
