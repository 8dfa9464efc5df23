/*
 * Drives the reader client through a Harness against the seeded backend and checks what the home
 * screen shows and where its buttons and links lead. Most tests begin with SignIn, which runs the
 * trial account to the home screen and waits until the hot list, the weekly slot and the
 * new-episode list all name the seeded series. Tests that change backend data first sign in as the
 * seed user with h.Ask, then send each later command with the UID, Key and IV from that reply.
 * Actions go through h.Do command strings that call or set members by name, and h.Until polls
 * frames until its condition holds. Steps also share singletons such as AnnounceNews.Instance and
 * LoadingObj_Client.Instance.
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
/// The reader's home screen after sign-in, filled from the backend's seeded picks: the featured author, the hot series, the new
/// episodes, the quick report, the promoted series and the weekly series; the news pop-up with its update notices; the home's
/// buttons (quick report, wider hot list, the week, the promoted episodes) and the links that open a series or an author.
/// </summary>
public class ReaderHomeTests
{
	/// <summary>
	/// Indexed by (int)DayOfWeek, which runs from Sunday = 0 to Saturday = 6, so a Wednesday gives
	/// Days[3] = "Wednesday"; the week panel's labels are also compared to the whole array in this
	/// order.
	/// </summary>
	static readonly string[] Days = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

	// The trial account through the first-use guide, up to the home screen filled with the announcement.
	static GetAnnouceInfoPage SignIn(Harness h)
	{
		GetAnnouceInfoPage home = h.TrialAccount();
		// The three sections fill separately, so all three are waited on; the seeded series
		// appears both in the hot list and in today's weekly slot.
		h.Until(() => home.HotSeriesInfos[0].Text_Title.text == "Sample Story" && home.RensaiInfoPanel.RensaiBtn.Text_Title.text == "Sample Story"
			&& home.NewEpisodeInfos[0].text_Description.text == "Episode 1", "the home screen");
		return home;
	}

	/// <summary>
	/// The page is looked up before the wait, and the wait also requires exactly one episode, so
	/// callers only use it where series 1 holds a single visible episode.
	/// </summary>
	static StoryInfoPage SeriesPage(Harness h, string what)
	{
		StoryInfoPage story = Harness.Find<StoryInfoPage>();
		h.Until(() => story.gameObject.activeInHierarchy && story.Text_Title.text == "Sample Story" && story.Episodes.Count == 1, what);
		return story;
	}

	[Fact]
	public void HomeScreenShowsTheServersAuthorSeriesEpisodesAndPicks()
	{
		using (var h = new Harness("reader"))
		{
			GetAnnouceInfoPage home = SignIn(h);
			// The author's name and the two cover sprites arrive after the texts SignIn waited
			// for, so they get their own wait; a non-null sprite means the image has loaded.
			h.Until(() => home.FocusInfoPanel.FocusBtn1.AuthorName.text == "Demo Author" && home.QuickReportPanel.Img.sprite != null && home.SpecialPanelInfo.Img.sprite != null, "the author and the covers");
			Assert.Equal("Test author", home.FocusInfoPanel.FocusBtn1.AuthorDescription.text);
			// HotList holds series IDs; with one seeded series only the first hot slot is filled
			// and the second stays inactive.
			Assert.Equal(new[] { "1" }, home.HotList);
			Assert.False(home.HotSeriesInfos[1].gameObject.activeSelf);
			Assert.Equal("EP.1", home.NewEpisodeInfos[0].text_Volume.text);
			Assert.False(home.NewEpisodeInfos[1].gameObject.activeSelf);
			// The quick report: the series named by QuickReportSID_en-us, its latest episode's date and text.
			Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), home.QuickReportPanel.Title.text);
			Assert.Equal("Episode 1", home.QuickReportPanel.Description.text);
			// The promoted series (PromoTagInfo_en-us) for the promoted tags (PromoTag_en-us).
			Assert.Equal(new[] { "Comedy" }, home.PromotionTags);
			Assert.Equal("Sample Story", home.SpecialPanelInfo.Title.text);
			Assert.Equal("A short sample story with three frames.", home.SpecialPanelInfo.Description.text);
			// The weekly series of today, laid out second.
			Assert.Equal(Days[(int)DateTime.Now.DayOfWeek], home.RensaiInfoPanel.RensaiBtn.Text_Volume.text);
			// One entry per weekday, matching the seven names in Days.
			Assert.Equal(7, home.RotateList.Count);
			Assert.Equal(new Vector2(400, -640), home.RensaiPanel.anchoredPosition);
			// The news pop-up: the welcome item only (the update notice names the version this reader has).
			Assert.True(AnnounceNews.Instance.gameObject.activeSelf);
			Assert.Equal("Welcome to the test server.", AnnounceNews.Instance.CurNewsInfoDatas.Single().Text);
			h.Until(() => AnnounceNews.Instance.BtnPic.image.sprite != null, "the news picture");
		}
	}

	[Fact]
	public void TheWeeksSeriesWithASingleTagIsShown()
	{
		using (var h = new Harness("reader"))
		{
			// The tags are sent as a JSON array in a string; the test passes once SignIn's wait
			// succeeds, meaning the home still fills when the series carries a single tag.
			JObject me = h.Ask(new { Command = "SignIn", Username = Backend.SeedUser, Password = Backend.SeedPassword });
			string uid = (string)me["UID"], key = (string)me["Key"], iv = (string)me["IV"];
			Assert.Equal("Success", (string)h.Ask(new { Command = "SetSeriesInfo", UID = uid, SID = "1", Tags = "[\"Comedy\"]" }, key, iv, uid)["Status"]);
			SignIn(h);
		}
	}

	[Fact]
	public void ReturningHomeShowsAnEpisodePublishedMeanwhile()
	{
		using (var h = new Harness("reader"))
		{
			GetAnnouceInfoPage home = SignIn(h);
			JObject me = h.Ask(new { Command = "SignIn", Username = Backend.SeedUser, Password = Backend.SeedPassword });
			string uid = (string)me["UID"], key = (string)me["Key"], iv = (string)me["IV"];
			// Episode 2 is visible (Hide "0") and released today, so it should lead the
			// new-episode list once the home refreshes.
			Assert.Equal("Success", (string)h.Ask(new { Command = "SetEpisodeInfo", UID = uid, SID = "1", Description = "Episode 2", Hide = "0", ReleaseDate = DateTime.Now.ToString("yyyy-MM-dd") }, key, iv, uid)["Status"]);
			// The home's first enable after sign-in only arms the refresh: it is left and shown again twice.
			for (int i = 0; i < 2; i++)
			{
				h.Do("call GetAnnouceInfoPage.ShowRensaiPanel");
				h.Do("call PanelManager.Back");
			}
			// Newest first: the new episode takes slot 0 and pushes Episode 1 to slot 1.
			h.Until(() => home.NewEpisodeInfos[0].text_Description.text == "Episode 2" && home.NewEpisodeInfos[1].text_Description.text == "Episode 1", "the refreshed new episodes");
			Assert.Equal(new[] { "2", "1" }, home.NewList);
			// Exactly two slots are active for the two published episodes; slot 2 stays hidden.
			Assert.True(home.NewEpisodeInfos[1].gameObject.activeSelf && !home.NewEpisodeInfos[2].gameObject.activeSelf);
		}
	}

	[Fact]
	public void HomeListsAndCountsPublishedEpisodesOnly()
	{
		using (var h = new Harness("reader"))
		{
			// The author's new series with no episode yet, and a hidden episode in series 1.
			JObject me = h.Ask(new { Command = "SignIn", Username = Backend.SeedUser, Password = Backend.SeedPassword });
			string uid = (string)me["UID"], key = (string)me["Key"], iv = (string)me["IV"];
			// No SID is given, so this creates a further series, which has no episode yet.
			Assert.Equal("Success", (string)h.Ask(new { Command = "SetSeriesInfo", UID = uid, Title = "Not Yet", Hide = "0" }, key, iv, uid)["Status"]);
			// Hide "1" keeps this draft unpublished; the asserts below expect neither it nor the
			// empty series to count, leaving one hot series with one volume.
			Assert.Equal("Success", (string)h.Ask(new { Command = "SetEpisodeInfo", UID = uid, SID = "1", Description = "Draft", Hide = "1" }, key, iv, uid)["Status"]);
			GetAnnouceInfoPage home = SignIn(h);
			Assert.Equal(new[] { "1" }, home.HotList);
			Assert.Equal("Volumes : 1", home.HotSeriesInfos[0].Text_Volume.text);
		}
	}

	[Fact]
	public void AnEpisodeTextWithAnEscapedQuoteOrBackslashIsShownAtHomeAndOnTheSeriesPage()
	{
		using (var h = new Harness("reader"))
		{
			JObject me = h.Ask(new { Command = "SignIn", Username = Backend.SeedUser, Password = Backend.SeedPassword });
			string uid = (string)me["UID"], key = (string)me["Key"], iv = (string)me["IV"];
			// The texts arrive percent-encoded: %22 is a double quote and %5C a backslash, so the
			// reader should show Episode "1" and Thanks 100\.
			Assert.Equal("Success", (string)h.Ask(new { Command = "SetEpisodeInfo", UID = uid, EID = "1", Description = "Episode %221%22", AuthorNote = "Thanks 100%5C" }, key, iv, uid)["Status"]);
			// SignIn is not used because its wait expects the plain text "Episode 1", which this
			// test has just changed.
			GetAnnouceInfoPage home = h.TrialAccount();
			h.Until(() => home.NewEpisodeInfos[0].text_Description.text == "Episode \"1\"", "the new episode's title");
			Assert.Equal("Thanks 100\\", home.NewEpisodeInfos[0].AuthorNote);
			h.Do("call GetAnnouceInfoPage.GoToACG_QuickReport");
			StoryInfoPage story = SeriesPage(h, "the series page");
			Assert.Equal("Episode \"1\"", story.Episodes[0].text_Description.text);
			Assert.Equal("Thanks 100\\", story.Episodes[0].AuthorNote);
			// No exception was recorded while these escaped texts were parsed for the home screen
			// or the series page.
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void QuickReportOpensItsSeries()
	{
		using (var h = new Harness("reader"))
		{
			GetAnnouceInfoPage home = SignIn(h);
			h.Do("call GetAnnouceInfoPage.GoToACG_QuickReport");
			StoryInfoPage story = SeriesPage(h, "the quick report's series");
			Assert.Equal("A short sample story with three frames.", story.Text_Description.text);
			// Opening the series page hides the home screen.
			Assert.False(home.gameObject.activeSelf);
		}
	}

	[Fact]
	public void ExtendingTheHotListWidensItAndMovesTheSectionsAfterIt()
	{
		using (var h = new Harness("reader"))
		{
			GetAnnouceInfoPage home = SignIn(h);
			// The content width is saved so the two toggles can be checked against it.
			float width = home.ScrollContent.sizeDelta.x;
			h.Do("call GetAnnouceInfoPage.ExtendHotSwitch");
			// Half a second of frames runs before the sizes are read.
			h.Frames(0.5f);
			// The hot panel grows from 400 to 1040 wide, 640 more; the week panel moves to x 1040
			// and the new panel to 1440 (1040 + 400), and the scroll content grows by the same
			// 640.
			Assert.Equal(new Vector2(1040, 640), home.HotPanel.sizeDelta);
			Assert.Equal(1040f, home.RensaiPanel.anchoredPosition.x);
			Assert.Equal(1440f, home.NewPanel.anchoredPosition.x);
			Assert.Equal(width + 640f, home.ScrollContent.sizeDelta.x);
			// A second call toggles back to the 400-wide panel and the original content width.
			h.Do("call GetAnnouceInfoPage.ExtendHotSwitch");
			h.Frames(0.5f);
			Assert.Equal(new Vector2(400, 640), home.HotPanel.sizeDelta);
			Assert.Equal(width, home.ScrollContent.sizeDelta.x);
		}
	}

	[Fact]
	public void WeekPanelShowsTheSeriesOfEachDay()
	{
		using (var h = new Harness("reader"))
		{
			SignIn(h);
			h.Do("call GetAnnouceInfoPage.ShowRensaiPanel");
			RensaiInfoPanel week = Harness.Find<RensaiInfoPanel>();
			// Every day's entry must name the seeded series and have its banner loaded before the
			// labels are checked.
			h.Until(() => week.Contents.All(d => d.RensaiBtn.Text_Title.text == "Sample Story" && d.RensaiBtn.Cover.sprite != null), "the week's series and banners");
			Assert.True(week.gameObject.activeInHierarchy);
			Assert.Equal(Days, week.Contents.Select(d => d.RensaiBtn.Text_Volume.text));
			// The entries are spaced 416 apart: 0, 416, 832 for the first three.
			Assert.Equal(new[] { 0f, 416f, 832f }, week.Contents.Take(3).Select(d => d.GetComponent<RectTransform>().anchoredPosition.x));
		}
	}

	[Fact]
	public void SpecialPanelListsTheEpisodesOfThePromotedTags()
	{
		using (var h = new Harness("reader"))
		{
			SignIn(h);
			h.Do("call GetAnnouceInfoPage.ShowSpecial");
			SpecialInfoPanel special = Harness.Find<SpecialInfoPanel>();
			// LoadingDone is the panel's own flag that the promoted episodes are in.
			h.Until(() => special.LoadingDone, "the promoted episodes");
			Assert.True(special.gameObject.activeInHierarchy);
			Assert.Equal(new[] { "1" }, special.EIDs);
			EpisodeInfo ep = special.EpisodeInfos.Single();
			// The episode entry is placed under the panel's ContentRectEID.
			Assert.Equal(special.ContentRectEID, ep.transform.parent);
			Assert.Equal("EP.1", ep.text_Volume.text);
			Assert.Equal("Episode 1", ep.text_Description.text);
		}
	}

	[Fact]
	public void NewsPictureOpensTheSeriesItNames()
	{
		using (var h = new Harness("reader"))
		{
			SignIn(h);
			Assert.Equal("1", AnnounceNews.Instance.CurNewsInfoDatas[0].SID);
			h.Do("call AnnounceNews.GoToLink");
			Assert.Equal("A short sample story with three frames.", SeriesPage(h, "the news item's series").Text_Description.text);
			Assert.False(AnnounceNews.Instance.gameObject.activeSelf);
		}
	}

	[Fact]
	public void NewsNamingASeriesThatIsGoneEndsTheLoading()
	{
		using (var h = new Harness("reader"))
		{
			SignIn(h);
			// Series 99 does not exist on the server, so the link's lookup cannot succeed.
			h.Do("set AnnounceNews.CurNewsInfoDatas.0.SID 99");
			h.Do("call AnnounceNews.GoToLink");
			// Loading starts as soon as GoToLink runs; the wait then shows it also ends when the
			// series is missing.
			Assert.True(LoadingObj_Client.Instance.isLoading);
			h.Until(() => !LoadingObj_Client.Instance.isLoading, "the end of the loading");
		}
	}

	[Fact]
	public void SigningInAgainShowsTheNewsOnce()
	{
		using (var h = new Harness("reader"))
		{
			SignIn(h);
			h.Do("call SidePanelManager.GotoLogin"); // signs the trial account out
			h.ReaderLogIn();
			h.Frames(3f); // its announcement
			// Single() requires exactly one news item after the second sign-in, so the
			// announcement is not added twice.
			Assert.Equal("Welcome to the test server.", AnnounceNews.Instance.CurNewsInfoDatas.Single().Text);
		}
	}

	[Fact]
	public void AnOlderReaderIsToldOfTheUpdateAfterTheNews()
	{
		using (var h = new Harness("reader"))
		{
			// Set before sign-in, so the version check compares against 0.9 and the update notice
			// is kept as a second item.
			h.Do("set AnnounceNews.CurBundleVersion 0.9");
			SignIn(h);
			AnnounceNews news = AnnounceNews.Instance;
			Assert.Equal(2, news.CurNewsInfoDatas.Count);
			// The first item, the welcome, leaves InfoText empty; Close then moves to item 1,
			// whose text is the update notice.
			Assert.Equal("", news.InfoText.text);
			h.Do("call AnnounceNews.Close");
			Assert.Equal(1, news.CurNewsInfoDataNum);
			Assert.Equal("A new version is available. Please update.", news.InfoText.text);
			Assert.True(news.CurNewsInfoDatas[1].GetClientUpdateInfo().isUpdate);
			Assert.Equal("https://play.google.com/store/apps/details?id=com.example.comicreader", news.CurNewsInfoDatas[1].URL);
			// Closing the last item hides the pop-up, marks it loaded and clears the list.
			h.Do("call AnnounceNews.Close");
			Assert.False(news.gameObject.activeSelf);
			Assert.True(news.isLoaded);
			Assert.Empty(news.CurNewsInfoDatas);
		}
	}

	[Fact]
	public void LinksWhileRunningRestartToTheirAuthorOrEpisodeAndAMissingSeriesIsTold()
	{
		using (var h = new Harness("reader"))
		{
			SignIn(h);
			// A series the server does not have (as a news item's link is handed over).
			PrefData.SetString(SaveStringsOptions.URL_ConvertedUrlScheme, "anicomic://?sid=99");
			h.Do("call GetAnnouceInfoPage.CheckUrlScheme");
			h.Until(() => ClientMessageManager.Instance.Message.text == "Story not found", "the not-found message");

			// A link to an author while the reader runs: it restarts, and the saved account signs in again.
			h.Do("set CustomUrlSchemeAndroid.LaunchUrl anicomic://?aid=1");
			// With LaunchUrl set, regaining focus restarts the reader; Login then signs the saved
			// account in again so the linked page can open.
			h.Do("call ComicBrowser.OnApplicationFocus true");
			h.Frames(0.2f);
			h.Do("call LoginInfoPage.Login");
			GetAuthorInfoPage author = Harness.Find<GetAuthorInfoPage>();
			h.Until(() => author.gameObject.activeInHierarchy && author.curAuthorInfo.AuthorName.text == "Demo Author", "the linked author");

			// An episode's link opens its series.
			h.Do("set CustomUrlSchemeAndroid.LaunchUrl anicomic://?eid=1");
			h.Do("call ComicBrowser.OnApplicationFocus true");
			h.Frames(0.2f);
			h.Do("call LoginInfoPage.Login");
			SeriesPage(h, "the linked episode's series");
		}
	}
}
