/*
 * Runs the reader's browsing flows against a fresh backend and checks the results both in the UI
 * and in the backend's db/flags.json. SignIn reaches the home screen as a trial account. Tests
 * that favourite, subscribe or follow log in with the seeded account instead. Search and Open wait
 * until the seeded "Sample Story" and its series page are filled, and Flags reads back what the
 * backend recorded for the current UID. Other tests follow PanelManager's PanelRecord stack as
 * panels open and close, tiles whose series was deleted meanwhile, the side menu's switches, and
 * the loading overlay's delayed end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The reader's browsing: keyword and tag search, the series page, the author page, favourites, subscriptions and
/// follows (kept both in PrefData and on the backend), the side menu and the panel flow through PanelManager.
/// </summary>
public class ReaderBrowseTests
{
	// The first-use guide from the start: a trial account ("Try it"), then English.
	static void SignIn(Harness h)
	{
		h.Frames(1f);
		FirstUsingGuide g = Harness.Find<FirstUsingGuide>();
		h.Do("call FirstUsingGuide.NextPage");
		h.Do("call FirstUsingGuide.NextPage");
		h.Do("call FirstUsingGuide.NewUser");
		// The wait needs both the page index and page 3 being active before the language button is
		// called.
		h.Until(() => g.PageIndex == 3 && g.Pages[3].activeSelf, "the language page");
		h.Do("call FirstUsingGuide.SetLanguage FirstUsingGuide.LanguageBtns.0");
		h.Do("call FirstUsingGuide.SetUserInfo_Language");
		h.ReaderHome();
	}

	// The keyword typed in the top bar's search box, then its search button.
	static SearchPanel Search(Harness h, string keyword)
	{
		SearchPanel search = PanelManager.Instance.SearchPanel;
		// The keyword is quoted so that it stays one value in the set command.
		h.Do("set PanelManager.SearchPanel.KeywordInput.text \"" + keyword + "\"");
		h.Do("call PanelManager.SearchPanel.Search");
		// Done only when there is exactly one result, titled "Sample Story" and with its cover
		// loaded, so any keyword used must find just the seeded series.
		h.Until(() => search.SIDs.Count == 1 && search.SIDs[0].Text_Title.text == "Sample Story" && search.SIDs[0].Cover.sprite != null, "the series found by " + keyword);
		return search;
	}

	// The series tile opened on the series page, with its episode.
	static StoryInfoPage Open(Harness h, string tile)
	{
		StoryInfoPage story = PanelManager.Instance.StoryInfoPanel;
		// The tile is a command path such as "PanelManager.SearchPanel.SIDs.0"; the page counts as
		// loaded once its one episode and the author's name are shown.
		h.Do("call " + tile + ".GetSeriesInfo");
		h.Until(() => story.gameObject.activeInHierarchy && story.Episodes.Count == 1 && story.Text_AuthorName.text == "Demo Author", "the series page");
		return story;
	}

	// The backend's flags of the signed-in reader ("S 1 Favorite", "A 1 Follow"...); the file may be caught half written.
	static string[] Flags(Harness h)
	{
		// Only JSON parse errors are retried, up to 50 times, 10 ms apart; a missing file or a
		// 51st failure throws.
		for (int i = 0; ; i++)
			try
			{
				// Each flag of the current UID becomes "Kind ID Flag" (Kind S, ID 1, Flag Favorite
				// gives "S 1 Favorite"). Entries ending in Open are dropped, and the rest are
				// sorted so the asserts can compare a fixed order.
				return JArray.Parse(File.ReadAllText(Path.Combine(h.Dir, "server", "db", "flags.json"))).Where(f => (string)f["UID"] == ComicServer.s_UID)
					.Select(f => f["Kind"] + " " + f["ID"] + " " + f["Flag"]).Where(f => !f.EndsWith("Open")).OrderBy(f => f).ToArray();
			}
			catch (Newtonsoft.Json.JsonReaderException) when (i < 50) { System.Threading.Thread.Sleep(10); }
	}

	[Fact]
	public void ReaderFindsASeriesByKeywordAndTagThenFavouritesSubscribesAndFollowsItsAuthor()
	{
		using (var h = new Harness("reader"))
		{
			h.ReaderLogIn();
			h.Do("call PanelManager.SearchPanel.Search"); // an empty keyword searches nothing
			// After the empty search the panel record still holds only the home panel.
			Assert.Equal(new PanelBase[] { PanelManager.Instance.AnnouceInfoPanel }, PanelManager.Instance.PanelRecord);
			SearchPanel search = Search(h, "Demo");
			h.Until(() => search.SIDs[0].Text_AuthorName.text == "Demo Author" && search.AIDs.Count == 1 && search.AIDs[0].AuthorName.text == "Demo Author", "the author found");

			// The tags with series, each a coloured button; the recommended keyword from the server's variable.
			h.Do("call PanelManager.ShowPanel CategoryPanel");
			CategoryPanel tags = PanelManager.Instance.CategoryPanel;
			// The wait includes the second button's colour matching RectColors[1], so the buttons
			// are coloured before their texts are checked.
			h.Until(() => tags.CategoryBtns.Count == 2 && tags.CategoryBtns[1].Btn.image.color.Equals(tags.RectColors[1]), "the tag list");
			Assert.Equal(new[] { "Comedy\n(1)", "Fantasy\n(1)" }, tags.CategoryBtns.Select(b => b.Txt.text));
			Assert.Equal("Try: Sample", tags.Text_Recommend.text);
			// Blanking the title keeps the next Until from being met by the keyword search's
			// earlier result.
			search.SIDs[0].Text_Title.text = ""; // the tag search fills the tile anew
			h.Do("call CategoryPanel.CategoryBtns.1.SearchCategory");
			h.Until(() => search.gameObject.activeInHierarchy && search.SIDs.Count == 1 && search.SIDs[0].Text_Title.text == "Sample Story" && search.AIDs.Count == 0, "the series with the tag");

			StoryInfoPage story = Open(h, "PanelManager.SearchPanel.SIDs.0");
			// The series cover has loaded at its full width of 512.
			h.Until(() => story.Cover.sprite != null && story.Cover.sprite.texture.width == 512 && story.Episodes[0].Cover.sprite != null, "the covers");
			Assert.Equal("A short sample story with three frames.", story.Text_Description.text);
			Assert.Equal("Episode 1", story.Episodes[0].text_Description.text);
			h.Do("call StoryInfoPage.FavoriteThisStory_Switch");
			h.Do("call StoryInfoPage.SubscribeThisStory_Switch");
			h.Until(() => story.IsFavorite && story.IsSubscribe, "the favourite and the subscription");
			// A favourited series shows the CancleFavorite sprite, and a subscribed one disables
			// its subscribe button.
			Assert.Same(story.CancleFavorite, story.BtnFavorite.Btn.image.sprite);
			Assert.False(story.BtnSubscribe.Btn.interactable);

			h.Do("call StoryInfoPage.SearchAuthorAllSeries");
			GetAuthorInfoPage author = PanelManager.Instance.AuthorInfoPanel;
			h.Until(() => author.gameObject.activeInHierarchy && author.SeriesInfos.Count == 1 && author.curAuthorInfo.AuthorCover.sprite != null, "the author page");
			Assert.Equal("Sample Story", author.SeriesInfos[0].Text_Title.text);
			Assert.Equal("Demo Author", author.curAuthorInfo.AuthorName.text);
			h.Do("call GetAuthorInfoPage.curAuthorInfo.FollowSwitch");
			h.Until(() => author.curAuthorInfo.Follow, "the follow");
			Assert.Equal("You now follow this author.", ClientMessageManager.Instance.Message.text);
			// All three choices reached the backend as flags of the logged-in reader.
			Assert.Equal(new[] { "A 1 Follow", "S 1 Favorite", "S 1 Subscribe" }, Flags(h));

			h.Do("call SidePanelManager.GoToMyFavorite");
			SearchPanel favourites = PanelManager.Instance.MyFavoritePanel;
			h.Until(() => favourites.gameObject.activeInHierarchy && favourites.SIDs.Count == 1 && favourites.SIDs[0].Text_Title.text == "Sample Story", "the favourites");
			h.Do("call SidePanelManager.GoToMyFollow");
			SearchPanel follows = PanelManager.Instance.MyFollowPanel;
			h.Until(() => follows.gameObject.activeInHierarchy && follows.AIDs.Count == 1 && follows.AIDs[0].AuthorName.text == "Demo Author", "the followed authors");
			// Opening the follows panel hides the favourites panel.
			Assert.False(favourites.gameObject.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void PanelFlowOpensASeriesPageAndGoesBackThroughPanelManager()
	{
		using (var h = new Harness("reader"))
		{
			SignIn(h);
			PanelManager pm = PanelManager.Instance;
			Assert.Equal(new PanelBase[] { pm.AnnouceInfoPanel }, pm.PanelRecord);
			Search(h, "Sample");
			StoryInfoPage story = Open(h, "PanelManager.SearchPanel.SIDs.0");
			// PanelRecord is the stack of opened panels, and only its top one is shown.
			Assert.Equal(new PanelBase[] { pm.AnnouceInfoPanel, pm.SearchPanel, story }, pm.PanelRecord);
			Assert.False(pm.SearchPanel.gameObject.activeSelf || pm.AnnouceInfoPanel.gameObject.activeSelf);

			h.Do("call PanelManager.Back");
			Assert.Equal(new PanelBase[] { pm.AnnouceInfoPanel, pm.SearchPanel }, pm.PanelRecord);
			Assert.True(pm.SearchPanel.gameObject.activeSelf);
			Assert.False(story.gameObject.activeSelf);
			// Back pops the series page, shows the search panel again and empties the series
			// page's episodes.
			Assert.Empty(story.Episodes);
			h.Do("call PanelManager.Back");
			Assert.Equal(new PanelBase[] { pm.AnnouceInfoPanel }, pm.PanelRecord);
			Assert.True(pm.AnnouceInfoPanel.gameObject.activeSelf);
		}
	}

	[Fact]
	public void ASeriesTileItsAuthorDeletedMeanwhileEndsTheLoadingAndStaysTappable()
	{
		using (var h = new Harness("reader"))
		{
			SignIn(h);
			SeriesInfo tile = Search(h, "Sample").SIDs[0];
			// A separate sign-in as the seeded author uses the default key; its returned Key, IV
			// and UID then authorise deleting series 1 while the reader still shows its tile.
			JObject me = h.Ask(new { Command = "SignIn", Username = Backend.SeedUser, Password = Backend.SeedPassword });
			Assert.Equal("Success", (string)h.Ask(new { Command = "DeleteSeries", UID = (string)me["UID"], SID = "1" }, (string)me["Key"], (string)me["IV"], (string)me["UID"])["Status"]);
			h.Do("call PanelManager.SearchPanel.SIDs.0.GetSeriesInfo");
			// Tapping the tile of the deleted series ends the loading overlay, leaves the tile
			// Available and does not open the series page.
			h.Until(() => tile.Available && !LoadingObj_Client.Instance.isLoading, "the tile tappable again");
			Assert.False(PanelManager.Instance.StoryInfoPanel.gameObject.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void NewEpisodeTileOpensItsSeriesPageAndTheEpisode()
	{
		using (var h = new Harness("reader"))
		{
			SignIn(h);
			EpisodeInfo tile = Harness.Find<GetAnnouceInfoPage>().NewEpisodeInfos[0];
			// The home screen's first new-episode tile can open its series once its cover is
			// loaded.
			h.Until(() => tile.CanGotoStory && tile.Cover.sprite != null, "the new episode's tile");
			Assert.Equal("EP.1", tile.text_Volume.text);
			Assert.Equal("Sample Story", tile.EpisodeEndInfo.SIDTitle);
			Assert.Equal("Thanks for reading!", tile.EpisodeEndInfo.AuthorNote);
			h.Do("call GetAnnouceInfoPage.NewEpisodeInfos.0.GoToStory");
			StoryInfoPage story = PanelManager.Instance.StoryInfoPanel;
			h.Until(() => story.gameObject.activeInHierarchy && story.Episodes.Count == 1 && story.Text_AuthorName.text == "Demo Author", "the series page");
			Assert.Equal("Sample Story", story.Text_Title.text);
			Assert.Equal("1", story.SID);
			h.Do("call GetAnnouceInfoPage.NewEpisodeInfos.0.ReadEpisode");
			// ReadEpisode sets the browser's user, series and episode PIDs to "1" and hands over
			// the tile's own EpisodeEndInfo; the seeded episode has three frames.
			Assert.Equal(new[] { "1", "1", "1" }, new[] { ComicBrowser.Instance.UserPID, ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.EpisodePID });
			Assert.Same(tile.EpisodeEndInfo, ComicBrowser.Instance.CurEpisodeEndInfo);
			h.Until(() => ComicBrowser.Instance.FrameXmls.Count == 3, "the episode");
		}
	}

	[Fact]
	public void AuthorStoriesPanelListsTheSeriesOfTheTypedAuthor()
	{
		using (var h = new Harness())
		{
			// Without a program name the harness builds no scene, so only this panel is built.
			SceneBuilder.Build(typeof(GetAuthorStoriesInfo));
			h.Frames(0.1f);
			GetAuthorStoriesInfo panel = Harness.Find<GetAuthorStoriesInfo>();
			h.Do("set GetAuthorStoriesInfo.AuthorAID.text 1");
			h.Do("call GetAuthorStoriesInfo.GetAuthorAllSeries");
			h.Until(() => panel.SeriesInfos.Count == 1 && panel.SeriesInfos[0].Cover.sprite != null, "the author's series");
			Assert.Equal("Sample Story", panel.SeriesInfos[0].Text_Title.text);
			// Each result tile is placed under the panel's ResultPanel.
			Assert.Same(panel.ResultPanel, panel.SeriesInfos[0].transform.parent);
		}
	}

	[Fact]
	public void SideMenuSlidesSwitchesQualityAndLive2DAndOpensTheAuthorsOwnPage()
	{
		using (var h = new Harness("reader"))
		{
			h.Frames(1f);
			h.Do("call FirstUsingGuide.NextPage");
			h.Do("call FirstUsingGuide.NextPage");
			h.Do("call FirstUsingGuide.ShowLogin");
			h.Do("set FirstUsingGuide.Input_Login_Username.text " + Backend.SeedUser);
			h.Do("set FirstUsingGuide.Input_Login_Password.text " + Backend.SeedPassword);
			h.Do("call FirstUsingGuide.Login");
			h.ReaderHome();
			SidePanelManager side = SidePanelManager.Instance;
			Assert.True(side.Btn_MyComics.gameObject.activeSelf);
			// The seeded author's side panel shows My Comics but not Create Comic.
			Assert.False(side.Btn_CreateComic.gameObject.activeSelf);

			TopPanelManager top = TopPanelManager.Instance;
			h.Do("call TopPanelManager.ShowMenuSwich");
			h.Frames(0.3f);
			Assert.True(top.ShowMenu && top.Menu.gameObject.activeSelf);
			// After 0.3 s the opened menu has slid to x = 0.
			Assert.Equal(0f, top.Menu.transform.localPosition.x);

			bool low = ComicBrowser.Instance.LowQuality;
			h.Do("call SidePanelManager.SwitchQuality");
			Assert.Equal(!low, ComicBrowser.Instance.LowQuality);
			// The label names the new setting: when low was false the switch makes it true, and
			// the label reads "Quality: Low". The stored value is read with the old value as its
			// default, so it can only pass if it was saved.
			Assert.Equal("Quality: " + (low ? "High" : "Low"), side.Text_Qulaity.text);
			Assert.Equal(!low, PrefData.GetBool(SaveBoolOptions.Client_LowQuality, low));
			bool l2d = ComicBrowser.Instance.V.EnableL2DModel;
			h.Do("call SidePanelManager.L2DSwitch");
			Assert.Equal(!l2d, ComicBrowser.Instance.V.EnableL2DModel);
			// The Live2D label follows the same rule and names the state after the switch.
			Assert.Equal(l2d ? "Live2D Disabled" : "Live2D Enabled", side.L2D_Lable.text);

			h.Do("call SidePanelManager.GoToMyComic");
			GetAuthorInfoPage author = PanelManager.Instance.AuthorInfoPanel;
			h.Until(() => author.gameObject.activeInHierarchy && author.SeriesInfos.Count == 1 && author.curAuthorInfo.AuthorName.text == "Demo Author", "the author's own page");
			h.Frames(0.3f);
			Assert.False(top.ShowMenu);
			// Opening the author's own page closes the menu, which slides back to x = 360.
			Assert.Equal(360f, top.Menu.transform.localPosition.x);
		}
	}

	[Fact]
	public void FlagsStayInStepWithTheServerAndComeBackOnANewInstall()
	{
		using (var h = new Harness("reader"))
		{
			h.ReaderLogIn();
			Search(h, "Sample");
			StoryInfoPage story = Open(h, "PanelManager.SearchPanel.SIDs.0");
			h.Do("call StoryInfoPage.FavoriteThisStory_Switch");
			h.Do("call StoryInfoPage.SubscribeThisStory_Switch");
			h.Until(() => story.IsFavorite && story.IsSubscribe, "the favourite and the subscription");
			h.Do("call StoryInfoPage.SearchAuthorAllSeries");
			AuthorInfo author = PanelManager.Instance.AuthorInfoPanel.curAuthorInfo;
			h.Do("call GetAuthorInfoPage.curAuthorInfo.FollowSwitch");
			h.Until(() => author.Follow, "the follow");
			h.Do("call GetAuthorInfoPage.curAuthorInfo.FollowSwitch");
			h.Until(() => !author.Follow, "the follow cancelled");
			Assert.Same(author.FollowImg, author.Btn_Follow.image.sprite);
			// Cancelling the follow restores the follow sprite and empties PrefData's follow list.
			Assert.Empty(PrefData.FollowAIDs);
			h.Do("call GetAuthorInfoPage.curAuthorInfo.FollowSwitch");
			h.Until(() => author.Follow, "the follow again");
			h.Do("call PanelManager.Back");
			h.Do("call StoryInfoPage.FavoriteThisStory_Switch");
			h.Until(() => !story.IsFavorite, "the favourite removed");
			Assert.Equal("Removed from your favorites.", ClientMessageManager.Instance.Message.text);
			Assert.Empty(PrefData.FavoriteSIDs);
			// The removed favourite is also gone from the backend, while the follow made again and
			// the subscription remain.
			Assert.Equal(new[] { "A 1 Follow", "S 1 Subscribe" }, Flags(h));
			h.Do("call StoryInfoPage.FavoriteThisStory_Switch");
			h.Until(() => story.IsFavorite, "the favourite again");

			// The same account on a fresh install: its lists come from the server when it logs in.
			string uid = ComicServer.s_UID;
			Engine.Reset();
			// The lists are emptied and the client gets a new data folder, so any values present
			// after log-in can only come from the server.
			PrefData.FavoriteSIDs = new List<string>();
			PrefData.SubscribeSIDs = new List<string>();
			PrefData.FollowAIDs = new List<string>();
			SceneBuilder.Setup(Path.Combine(h.Dir, "client2"), h.Url, Path.Combine(h.Dir, "settings.json"));
			SceneBuilder.Build("reader");
			h.ReaderLogIn();
			Assert.Equal(uid, ComicServer.s_UID);
			// Logging in again fills favourites, subscriptions and follows from the backend with
			// the seeded IDs.
			Assert.Equal(new[] { "1" }, PrefData.FavoriteSIDs);
			Assert.Equal(new[] { "1" }, PrefData.SubscribeSIDs);
			Assert.Equal(new[] { "1" }, PrefData.FollowAIDs);
			Search(h, "Sample");
			story = Open(h, "PanelManager.SearchPanel.SIDs.0");
			// The series page shows its favourite and subscription state from these restored
			// lists.
			Assert.True(story.IsFavorite && story.IsSubscribe);
		}
	}

	[Fact]
	public void LoadingStartedAgainBeforeTheLastEndIsShownUntilItEnds()
	{
		using (var h = new Harness("reader"))
		{
			SignIn(h);
			h.Frames(1.5f); // the home screen's own loading ended
			PanelManager pm = PanelManager.Instance;
			pm.ShowLoading();
			// The first end is delayed by 1 s; 0.5 s later a new ShowLoading starts before that
			// end arrives.
			pm.EndLoading(1f);
			h.Frames(0.5f);
			pm.ShowLoading();
			h.Frames(1f);
			// At 1.5 s the first delayed end has passed, and the overlay still shows because
			// loading started again.
			Assert.True(pm.ClientLoadingObj.isLoading && pm.ClientLoadingObj.gameObject.activeSelf);
			pm.EndLoading(1f);
			h.Frames(1.1f);
			// The second EndLoading at 1.5 s hides the overlay by 2.6 s.
			Assert.False(pm.ClientLoadingObj.isLoading || pm.ClientLoadingObj.gameObject.activeSelf);
		}
	}
}
