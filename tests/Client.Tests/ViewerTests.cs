using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Reading the seeded episode (AID 1, SID 1, EID 1: three frames; frames 0 and 1 go on by themselves, frame 2 waits)
/// in the reader's Viewer, from the trial sign-in and the series page.
/// </summary>
public class ViewerTests
{
	// The trial account, the series page (as its link opens it), then the reader taps episode 1 once its cover shows.
	static Viewer Open(Harness h, bool waitForFrame = true)
	{
		h.TrialSeries("1");
		Engine.Exceptions.Clear();
		if (!waitForFrame) File.Delete(Path.Combine(h.Dir, "server", "Bookcase", "1", "1", "1", "EpisiodeData.xml"));
		h.Do("call StoryInfoPage.Episodes.0.ReadEpisode");
		Viewer v = ComicBrowser.Instance.V;
		if (waitForFrame) h.Until(() => v.Phase == ViewerPhase.LOADED && v.Page == 0, "frame 0 loaded");
		return v;
	}

	// Waits for frame n to be built, then lets its effects play out (the longest ends at 1.5 s; it goes on at 2.2 s).
	static void PlayFrame(Harness h, Viewer v, int n)
	{
		h.Until(() => ComicBrowser.Instance.curPage == n && v.Page == n && v.Phase == ViewerPhase.LOADED, "frame " + n + " loaded");
		h.Frames(1.9f);
	}

	static void Near(float expected, float actual) { Assert.InRange(actual, expected - 0.01f, expected + 0.01f); }

	// Material 1 of frame n: SetPosition (-2,0), then MoveTo (n+1,1), FadeTo (0.5 in frame 1, else 1), ScaleTo (1.5,1.5).
	static void AssertMaterialsAtEnd(Viewer v, int n)
	{
		Assert.Equal(2, v.MatOnStage.Count);
		Assert.Equal(Vector2.zero, v.MatOnStage[0].basePos);
		MatBase m = v.MatOnStage[1];
		Near(n + 1, m.transform.localPosition.x);
		Near(1, m.transform.localPosition.y);
		Near(1.5f, m.Scale.x);
		Near(1.5f, m.Scale.y);
		Near(n == 1 ? 0.5f : 1f, m.sprite.color.a);
		Assert.Equal(32, m.textureData.tex.width);
	}

	[Fact]
	public void OpeningTheEpisodePlaysItsFirstFrame()
	{
		using (var h = new Harness("reader"))
		{
			Viewer v = Open(h);
			Assert.True(PanelManager.Instance.ReadingPhase);
			Assert.Equal(3, ComicBrowser.Instance.FrameXmlNodes.Count);
			h.Frames(1.9f);

			AssertMaterialsAtEnd(v, 0);
			Near(270f, v.MatOnStage[1].Rotation);	// RotateTo 90 turns clockwise
			Assert.Equal(160, v.MatOnStage[0].textureData.tex.width);
			Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1f), v.CameraOnStage[0].camera.ScreenCamera.backgroundColor);
			Assert.Equal(0f, TopPlane.Topplane.Alpha);
			Assert.Equal(0, ComicBrowser.Instance.curPage);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void PagesGoForwardAndBack()
	{
		using (var h = new Harness("reader"))
		{
			Viewer v = Open(h);
			// Frame 0 goes on by itself (the viewer presses Next); frame 1 plays to its end values.
			PlayFrame(h, v, 1);
			AssertMaterialsAtEnd(v, 1);

			// Back, a second after the last page turn: frame 0 again from the backup buffer.
			Harness.Find<ViewerOptions>().Btn_Prev_Info.onClick.Invoke();
			Assert.Equal(0, ComicBrowser.Instance.curPage);
			PlayFrame(h, v, 0);
			AssertMaterialsAtEnd(v, 0);
			Assert.Equal(2, v.ViewerAnchor.GetComponentsInChildren<MatBase>().Length);	// frame 1's sprites are gone

			// Forward again to frame 1, which the preload buffer kept.
			PlayFrame(h, v, 1);
			AssertMaterialsAtEnd(v, 1);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheEndShowsEndOptionsAndMarksTheEpisodeDone()
	{
		using (var h = new Harness("reader"))
		{
			Viewer v = Open(h);
			h.Until(() => ComicBrowser.Instance.curPage == 2 && v.isFrameEnded, "last frame played", 30f);
			AssertMaterialsAtEnd(v, 2);

			Harness.Find<ViewerOptions>().Btn_Next_Info.onClick.Invoke();

			EndOptions end = PanelManager.Instance.EndOptionsPanel;
			Assert.True(end.gameObject.activeInHierarchy);
			Assert.Same(end, PanelManager.Instance.PanelRecord.Last());
			Assert.False(PanelManager.Instance.ReadingPhase);
			Assert.Empty(v.MatOnStage);
			string flags = Path.Combine(h.Dir, "server", "db", "flags.json");
			h.Until(() => PrefData.GetStringArray(SaveStringArrayOptions.User_DoneEIDs).Contains("1"), "done flag answered");
			Assert.Contains(JArray.Parse(File.ReadAllText(flags)), f => (string)f["UID"] == ComicServer.s_UID && (string)f["Kind"] == "E" && (int)f["ID"] == 1 && (string)f["Flag"] == "Done");
			h.Frames(0.5f);
			Assert.Contains(end.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text == "Thanks for reading!");
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AnEpisodeWithAFadeInAndOutAndATinyPictureReachesItsEnd()
	{
		using (var h = new Harness("reader"))
		{
			// Frame 0 fades the top plane in and out; frame 2's second picture is a 69-byte PNG, so its preload asks again.
			string ep = Path.Combine(h.Dir, "server", "Bookcase", "1", "1", "1"), xml = Path.Combine(ep, "EpisiodeData.xml");
			File.WriteAllBytes(Path.Combine(ep, "2_1.png"), System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mP4z8AAAAMBAQD3A0FDAAAAAElFTkSuQmCC"));
			string fade = "<Command><TargetObjID>-1</TargetObjID><CommandType>FadeTopPlaneOn{0}</CommandType><Param><Class>Color</Class><Name>color</Name><Val>(0.000, 0.000, 0.000, 1.000)</Val></Param><Param><Class>float</Class><Name>Time</Name><Val>1</Val></Param></Command>";
			File.WriteAllText(xml, File.ReadAllText(xml).Replace("<FrameIndex>0</FrameIndex>", "<FrameIndex>0</FrameIndex>" + string.Format(fade, "In") + string.Format(fade, "Out")));
			Viewer v = Open(h);
			h.Until(() => ComicBrowser.Instance.curPage == 2 && v.isFrameEnded, "last frame played", 30f);
			Assert.Equal(1, v.MatOnStage[1].textureData.tex.width);
			Assert.True(TopPlane.Topplane != null);

			Harness.Find<ViewerOptions>().Btn_Next_Info.onClick.Invoke();
			Assert.True(PanelManager.Instance.EndOptionsPanel.gameObject.activeInHierarchy);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AnEpisodeWithoutItsFileGoesBackToTheSeriesPage()
	{
		using (var h = new Harness("reader"))
		{
			Viewer v = Open(h, false);
			h.Until(() => ClientMessageManager.Instance.Message.text == "Something goes wrong.", "error message");
			Assert.Same(PanelManager.Instance.StoryInfoPanel, PanelManager.Instance.PanelRecord.Last());
			Assert.True(PanelManager.Instance.StoryInfoPanel.gameObject.activeInHierarchy);
			Assert.False(PanelManager.Instance.ReadingPhase);
			Assert.Empty(ComicBrowser.Instance.FrameXmlNodes);
			Assert.Empty(v.MatOnStage);
		}
	}

	[Fact]
	public void AnEpisodeTappedBeforeItsCoverShowsOpens()
	{
		using (var h = new Harness("reader"))
		{
			h.Frames(1f);
			h.Do("call FirstUsingGuide.NewUser");
			h.Until(() => PrefData.GetString(SaveStringsOptions.User_Name) == "GUEST", "trial sign-in");
			h.Do("call GetAnnouceInfoPage.RunGoto_SID 1");
			StoryInfoPage story = PanelManager.Instance.StoryInfoPanel;
			h.Until(() => story.Episodes.Count == 1, "the series page's episode");
			EpisodeInfo ep = story.Episodes[0];
			Assert.Null(ep.Cover.sprite);
			ep.ReadEpisode();
			Assert.Same(ep.EpisodeEndInfo, ComicBrowser.Instance.CurEpisodeEndInfo);
			h.Until(() => ComicBrowser.Instance.FrameXmls.Count == 3, "the episode");
		}
	}
}
