/*
 * Drives the editor scene through a Harness, logged in, to create, edit, cover, publish, import
 * and delete stories and episodes. Each test checks three things: the ProjectManager lists, the
 * local ACProject folder under Application.dataPath, and the backend's series, episodes, flags and
 * events tables read through h.Db. NewStory and NewEpisode fill the list's last row and wait until
 * the server has given it an ID. Pick drives the shared PictureFinder, and Series and Episode look
 * up server rows by ID. Log-in comes first, and a story must be opened before NewEpisode adds rows
 * to its episode list.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>The editor's stories and episodes after log-in: created, edited, covered, published, imported and deleted,
/// with the author's project folder and the backend's series and episodes following.</summary>
public class EditorStoryTests
{
	/// <summary>
	/// Reads ProjectManager.PM on every access rather than caching it, so each use sees whatever
	/// instance the singleton holds at that moment.
	/// </summary>
	static ProjectManager PM { get { return ProjectManager.PM; } }

	/// <summary>
	/// The message box text, compared after each action to tell a refusal, a confirmation prompt or
	/// a completion apart.
	/// </summary>
	static string Message { get { return MessageSystem.Instance.Message.text; } }

	[Fact]
	public void StoryGetsLanguageTagsAndCoverIsListedAgainAndIsDeletedOnTheServerOrOnlyHere()
	{
		// Every test here runs inside its own Harness for the editor scene and disposes it at the
		// end.
		using (var h = new Harness("editor"))
		{
			string pictures = Pictures(h);
			h.EditorLogIn();
			StoryData story = NewStory(h, "My First Story");
			Assert.Equal("My First Story", (string)Series(h, story.SID)["Title"]);

			story.OpenLanguageSelect();
			h.Frames(0.1f);
			// h.Do names the button by its object name, so "Btn_ja-jp" picks the ja-jp language
			// entry.
			h.Do("call ProjectManager.LanguageSelection.SelectButton Btn_ja-jp");
			story.OpenTag1Select();
			// The first tag list offers four tags. The second offers three, so the tag already
			// chosen is left out of it.
			h.Until(() => PM.TagSelection.Btns.Count == 4, "the tag list");
			h.Do("call ProjectManager.TagSelection.SelectButton Tag_Comedy");
			story.OpenTag2Select();
			h.Until(() => PM.TagSelection.Btns.Count == 3, "the tag list without the first tag");
			h.Do("call ProjectManager.TagSelection.SelectButton Tag_Action");
			Pick(h, story.SelectCover, pictures, "cover.jpg");
			// The cover is uploaded into the server's Bookcase folder under the story's SID as
			// soon as it is picked, before the story is created on the web again.
			h.Until(() => File.Exists(Path.Combine(h.Dir, "server", "Bookcase", "1", story.SID, "StoryCover.jpg")), "the uploaded story cover");
			story.CreateOnWeb();
			string xml = Path.Combine(Application.dataPath, "ACProject", "1", "1", "StoryData.xml");
			h.Until(() => File.ReadAllText(xml).Contains("<Tag2>Action</Tag2>"), "the story saved with its tags");
			JObject series = Series(h, story.SID);
			// The server keeps Tags as a JSON array string and Description as a JSON object that
			// holds both the long and the short description.
			Assert.Equal(new[] { "ja-jp", "[\"Comedy\",\"Action\"]", "{\"Description\":\"About My First Story\",\"ShortDescription\":\"Short\"}" },
				new[] { (string)series["Language"], (string)series["Tags"], (string)series["Description"] });

			// Read back from StoryData.xml.
			PM.LoadStories();
			// LoadStories rebuilds the list from the folder on disk, so exactly one story row must
			// come back with every field restored.
			StoryData listed = Assert.Single(PM.Stories);
			Assert.Equal(new[] { "My First Story", "ja-jp", "Comedy", "Action", story.SID }, new[] { listed.Name.text, listed.BtnLanguage.Txt.text, listed.BtnTag1.Txt.text, listed.BtnTag2.Txt.text, listed.SID });
			// A sprite other than the default proves that the cover was loaded from the copied
			// StoryCover.jpg.
			Assert.NotSame(listed.DefaultCover, listed.Cover.sprite);
			Assert.True(File.Exists(Path.Combine(Application.dataPath, "ACProject", "1", "1", "StoryCover.jpg")));

			StoryData second = NewStory(h, "Second Story");
			// Deleting on the web drops the server row and the list row, which is awaited through
			// the list count.
			second.DeleteOnWeb();
			h.Until(() => PM.Stories.Count == 1, "the story deleted");
			Assert.Null(Series(h, second.SID));
			StoryData third = NewStory(h, "Local Story");
			string thirdSID = third.SID;
			// Deleting locally asks for confirmation first. After it is accepted, only the list
			// row and the local folder go, and the server series stays.
			third.DeleteOnLocal();
			MessageSystem.Instance.ClickConfimation(true);
			Assert.Equal(new[] { listed }, PM.Stories);
			Assert.NotNull(Series(h, thirdSID));
			// Only the first story's folder is left, so both deletions removed their local
			// folders.
			Assert.Equal(new[] { "1" }, Directory.GetDirectories(Path.Combine(Application.dataPath, "ACProject", "1")).Select(Path.GetFileName));

			// Opening a story shows the episode panel and makes that row the current story.
			listed.GotoThisStory();
			Assert.True(PM.EpisodeMainRect.gameObject.activeSelf);
			Assert.Same(listed, PM.CurStoryData);
		}
	}

	[Fact]
	public void EpisodesAreCreatedCoveredPublishedSavedHiddenDeletedAndListedAgain()
	{
		using (var h = new Harness("editor"))
		{
			// Episodes need a story with a cover, and the first episode needs a frame picture
			// before it can be uploaded.
			string pictures = Pictures(h);
			h.EditorLogIn();
			StoryData story = NewStory(h, "Story");
			Pick(h, story.SelectCover, pictures, "cover.jpg");
			h.Until(() => story.CoverPath.EndsWith("StoryCover.jpg"), "the story cover");
			story.GotoThisStory();
			NewEpisode(h, "Chapter 1", "Thanks for reading!");
			NewEpisode(h, "Chapter 2", "");
			// The first gets a picture in the frame editor and is saved (what an upload sends); the list is made again on the way back.
			PM.Episodes[0].EditEpisode();
			h.Frames(0.2f);
			Pick(h, EditorCore.EC.Frames[0].CallPictureFinder, pictures, "cover.jpg");
			EditorCore.EC.SaveProject();
			EditorCore.EC.BackToEpisodeList();
			// Taken after BackToEpisodeList, so these references are the rows of the rebuilt list
			// and not the ones created above.
			EpisodeData first = PM.Episodes[0], second = PM.Episodes[1];
			// Volumes follow creation order: Chapter 1 is volume 1 and Chapter 2 is volume 2.
			Assert.Equal(new[] { 1, 2 }, new[] { first.EID, second.EID }.Select(e => (int)Episode(h, e)["Volume"]));

			Pick(h, first.SelectCover, pictures, "cover.jpg");
			string cover = Path.Combine(h.Dir, "server", "Bookcase", "1", story.SID, first.EID, "EpisodeCover.jpg");
			h.Until(() => File.Exists(cover), "the uploaded episode cover");
			first.UploadEpisode();
			bool cleaning = false;
			// The |= latches once "Cleaning Up" has been seen, so the wait passes only if the
			// upload went through its clean-up stage before it showed "Upload completed.".
			h.Until(() => (cleaning |= Message == "Cleaning Up") && Message == "Upload completed.", "the upload");
			first.PublishEID();
			Assert.Equal("Once published, the episode can be read by everyone. Publish now?", Message);
			MessageSystem.Instance.ClickConfimation(true);
			// Publishing sets the story's LastUpdate label and stores the author's note among the
			// server's flags, and the test waits for both.
			h.Until(() => story.LastUpdate.text == "Published" && h.Db("flags").ToString().Contains("Thanks for reading!"), "the episode and its story published");
			Assert.Equal(0, (int)Series(h, story.SID)["Hide"]);
			JObject published = Episode(h, first.EID);
			Assert.Equal(new object[] { 0, first.ReleaseDate, "Chapter 1" }, new object[] { (int)published["Hide"], (string)published["ReleaseDate"], (string)published["Description"] });
			// Publishing also creates an event whose title is the episode's EID wrapped as
			// EID_<eid>_ExLinkCounter.
			Assert.Contains(h.Db("events"), e => (string)e["Title"] == "EID_" + first.EID + "_ExLinkCounter");
			Assert.False(first.BtnPublish.interactable);
			// A story that holds a published episode refuses deletion on the web.
			story.DeleteOnWeb();
			Assert.Equal("Can't delete a story which has published episode", Message);

			// An unpublished episode is saved hidden, and deleted on the server and here; a published one stays.
			second.Name.text = "Chapter Two";
			// Saving an unpublished episode again updates its description on the server and keeps
			// Hide at 1.
			second.CreateOnWeb();
			h.Until(() => (string)Episode(h, second.EID)["Description"] == "Chapter Two", "the renamed episode");
			Assert.Equal(1, (int)Episode(h, second.EID)["Hide"]);
			first.DeleteOnWeb();
			Assert.Equal("This episode cannot be deleted.", Message);
			// Kept before deletion so that the server row can still be looked up afterwards.
			string secondEID = second.EID;
			second.DeleteOnWeb();
			h.Until(() => PM.Episodes.Count == 1, "the episode deleted");
			Assert.Null(Episode(h, secondEID));

			// Read back from EpData.xml, then opened in the frame editor.
			PM.GoIntoStory(story);
			EpisodeData listed = Assert.Single(PM.Episodes);
			Assert.Equal(new[] { "Chapter 1", "Thanks for reading!", first.EID, "ReleaseDate : " + published["ReleaseDate"] },
				new[] { listed.Name.text, listed.AuthorMurmur.text, listed.EID, listed.Text_ReleaseDate.text });
			Assert.True(listed.isPublished && listed.isUploaded);
			Assert.NotSame(listed.DefaultCover, listed.Cover.sprite);
			listed.EditEpisode();
			Assert.Same(listed, PM.CurEpisodeData);
			Assert.True(EditorCore.FrameCanvas.activeSelf);
			Assert.Equal("1", EditorCore.EC.CurProjectName);
		}
	}

	[Fact]
	public void ImporterCopiesTheChosenEpisodeIntoTheOneBeingEdited()
	{
		using (var h = new Harness("editor"))
		{
			string pictures = Pictures(h);
			h.EditorLogIn();
			// The first episode gets a frame picture and is saved, and the second is left open in
			// the frame editor as the import target.
			NewStory(h, "Story").GotoThisStory();
			NewEpisode(h, "Chapter 1", "").EditEpisode();
			h.Frames(0.2f);
			Pick(h, EditorCore.EC.Frames[0].CallPictureFinder, pictures, "cover.jpg");
			EditorCore.EC.SaveProject();
			EditorCore.EC.BackToEpisodeList();
			NewEpisode(h, "Chapter 2", "").EditEpisode();
			h.Frames(0.2f);

			EpisodeImporter importer = PM.EpisodeImporter;
			importer.ShowImporter();
			Assert.Equal("Story", Assert.Single(importer.Stories).StoryName.text);
			importer.Stories[0].OnSelected();
			// The importer lists the episodes of the selected story; they are sorted here because
			// the test does not rely on their order.
			Assert.Equal(new[] { "Chapter 1", "Chapter 2" }, importer.Episodes.Select(e => e.EpisodeName.text).OrderBy(n => n));
			importer.Episodes.First(e => e.EpisodeName.text == "Chapter 1").OnSelected();
			importer.ImportEpisode();
			Assert.False(importer.gameObject.activeSelf);
			Assert.True(PM.EpisodeMainRect.gameObject.activeSelf);
			string into = Path.Combine(Application.dataPath, "ACProject", "1", "1", "2");
			// Importing copies the source's frame data and picture into the target's folder, while
			// EpData.xml keeps the target's own name in form-encoded text, where a space becomes
			// "+".
			Assert.True(File.Exists(Path.Combine(into, "EpisiodeData.xml")) && File.Exists(Path.Combine(into, "0_0.jpg")));
			Assert.Contains("Chapter+2", File.ReadAllText(Path.Combine(into, "EpData.xml")));

			PM.Episodes[1].EditEpisode();
			// Reopening the imported episode must show the copied single frame with its one
			// material.
			h.Until(() => EditorCore.EC.Frames.Count == 1 && EditorCore.EC.Frames[0].Mats.Count == 1, "the imported frame");
		}
	}

	[Fact]
	public void StoryAndEpisodeButtonsRefuseWhatTheyCannotDoYet()
	{
		using (var h = new Harness("editor"))
		{
			h.EditorLogIn();
			// The new story has a title and a description but no short description, so opening it
			// is refused and the episode panel stays hidden.
			h.Do("call ProjectManager.NewStory");
			StoryData story = PM.Stories[0];
			story.Name.text = "Story";
			story.Description.text = "About it";
			story.GotoThisStory();
			Assert.Equal("Please fill up the form to continue.", Message);
			Assert.False(PM.EpisodeMainRect.gameObject.activeSelf);
			story.DeleteOnWeb();
			Assert.Equal("Not created online yet", Message);

			story.DescriptionShort.text = "Short";
			story.GotoThisStory();
			PM.NewEpisode();
			EpisodeData episode = PM.Episodes[0];
			episode.Name.text = "Chapter 1";
			episode.CreateOnWeb();
			// An episode cannot be created while its story has no SID.
			Assert.Equal("Story not created yet\nplease create story first", Message);
			story.CreateOnWeb();
			h.Until(() => story.SID != "", "the story created");
			// 30 and 20000 are each refused with their own localized message, so the check
			// compares against LanguageManager rather than literal text.
			foreach (var (price, id) in new[] { ("30", "EpisodeData_Info_PriceLower50"), ("20000", "EpisodeData_Info_PriceHigher100") })
			{
				episode.Price.text = price;
				episode.CreateOnWeb();
				Assert.Equal(LanguageManager.Instance.GetLocalizedString_String(id), Message);
			}
			episode.PublishEID();
			Assert.Equal("This episode don't have cover yet", Message);
			episode.DeleteOnWeb();
			Assert.Equal("Not created online yet", Message);

			// A price of 0 passes the check, and the episode is created.
			episode.Price.text = "0";
			episode.CreateOnWeb();
			h.Until(() => episode.EID != "", "the episode created");
			story.DeleteOnWeb();
			// A story that still has an episode, even an unpublished one, refuses deletion, and
			// both server rows stay.
			Assert.Equal("To Delete this story please delete all episodes under this story. ", Message);
			Assert.NotNull(Series(h, story.SID));
			Assert.Single(h.Db("episodes"), e => (string)e["SID"] == story.SID);
		}
	}

	// ---- the steps the jobs share ----

	// The story list's new row, filled in and created on the server.
	static StoryData NewStory(Harness h, string title)
	{
		h.Do("call ProjectManager.NewStory");
		StoryData story = PM.Stories.Last();
		story.Name.text = title;
		story.Description.text = "About " + title;
		story.DescriptionShort.text = "Short";
		story.CreateOnWeb();
		h.Until(() => story.SID != "", "the story " + title + " created");
		return story;
	}

	// The episode list's new row, filled in and created on the server.
	static EpisodeData NewEpisode(Harness h, string title, string note)
	{
		h.Do("call ProjectManager.NewEpisode");
		EpisodeData episode = PM.Episodes.Last();
		episode.Name.text = title;
		episode.AuthorMurmur.text = note;
		episode.CreateOnWeb();
		h.Until(() => episode.EID != "", "the episode " + title + " created");
		return episode;
	}

	// Opens the finder, goes to the folder and loads the file's preview.
	static void Pick(Harness h, Action open, string dir, string file)
	{
		// open is called directly here, so callers must pass the action that shows the finder.
		open();
		h.Frames(0.1f);
		PictureFinder pf = EditorCore.EC.PF;
		pf.GotoPath(dir);
		// Waits until every file name has its preview button and the wanted file is among them, so
		// the button clicked has finished loading.
		h.Until(() => pf.PreviewBtns.Count == pf.FileNames.Count && pf.PreviewBtns.Any(b => b.FileName.text == file), "the preview of " + file);
		pf.PreviewBtns.First(b => b.FileName.text == file).LoadToEditor();
		h.Frames(0.1f);
	}

	// A cover picture (the finder offers covers as .jpg only; the picture is a PNG, which the loader reads too).
	static string Pictures(Harness h)
	{
		// The folder lives under the harness's own directory, so each test gets a fresh one.
		string dir = Path.Combine(h.Dir, "pictures");
		Directory.CreateDirectory(dir);
		File.WriteAllBytes(Path.Combine(dir, "cover.jpg"), new Texture2D(96, 128).EncodeToPNG());
		return dir;
	}

	/// <summary>
	/// Returns null when no series row has this ID, which the tests use to prove a deletion on the
	/// server.
	/// </summary>
	static JObject Series(Harness h, string sid) { return h.Db("series").OfType<JObject>().FirstOrDefault(s => (string)s["ID"] == sid); }

	/// <summary>
	/// Same lookup for episodes. A null result means the episode row is gone.
	/// </summary>
	static JObject Episode(Harness h, string eid) { return h.Db("episodes").OfType<JObject>().FirstOrDefault(e => (string)e["ID"] == eid); }
}
