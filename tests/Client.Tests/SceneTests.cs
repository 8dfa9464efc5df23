/*
 * Runs each small tester or demo scene in the test harness. A scene is built from its root
 * component types, then driven through harness commands: "call" and "set" on members, "key"
 * presses and GUI.Click on button labels. Results that arrive later, such as server replies,
 * sprites and textures, are awaited with Until, whose label names what was awaited. Expected URLs
 * and files come from the harness's Url and Dir, and each harness is disposed at the end of its
 * using block.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The small scenes that ship in src/ (testers and demos), each started as the player's --scene start builds it.
/// </summary>
public class SceneTests
{
	/// <summary>
	/// Creates the harness before building the roots, then advances 0.1 s of frames so start-up
	/// code has run before the first test step. The caller owns the returned harness and disposes
	/// it.
	/// </summary>
	static Harness Scene(params System.Type[] roots)
	{
		var h = new Harness();
		SceneBuilder.Build(roots);
		h.Frames(0.1f);
		return h;
	}

	[Fact]
	public void ConnectionTestScriptListsThePortalsLocationsAndQueriesOne()
	{
		using (var h = Scene(typeof(ConnectionTestScript)))
		{
			ConnectionTestScript t = Harness.Find<ConnectionTestScript>();
			Assert.Equal(h.Url + "/portal", t.Input_PortalUrl.text);
			// Querying the location before any portal list exists must give the guard message, not
			// a request.
			h.Do("call ConnectionTestScript.QueryLocationServer");
			Assert.Equal("Query portal server first", t.Result.text);
			h.Do("call ConnectionTestScript.GetAvailableLocationsFromPortalServer");
			h.Until(() => t.LocationDD.options.Count > 0, "the portal's locations");
			Assert.Equal(new[] { "Local" }, t.LocationDD.options.Select(o => o.text));
			h.Do("call ConnectionTestScript.QueryLocationServer");
			h.Until(() => t.Result.text.Contains("/socket"), "the location's gateway");
			Assert.Contains("<Gateway>" + h.Url + "/socket</Gateway>", t.Result.text);
		}
	}

	[Fact]
	public void EvdatorServerChecksAccountsAtTheGatewayThePortalNames()
	{
		using (var h = Scene(typeof(EvdatorServer)))
		{
			h.Do("call EvdatorServer.QueryServer");
			// Before a log-in, the account check answers with a Player element whose status is
			// Failed; the author01 credentials then lead to Success.
			h.Until(() => EvdatorServer.DLString.Contains("<Player>"), "the device's account check");
			Assert.Equal(h.Url + "/gateway", Harness.Find<EvdatorServer>().GetGatewayURL());
			Assert.Contains("<Status>Failed</Status>", EvdatorServer.DLString);
			h.Do("set EvdatorServer.Username author01");
			h.Do("set EvdatorServer.Password password01");
			h.Do("call EvdatorServer.Login");
			h.Until(() => EvdatorServer.DLString.Contains("<Status>Success</Status>"), "the author's log-in");
		}
	}

	[Fact]
	public void ConnectionTestingLoadsAndScalesThePictureAndShowsTheFrameTime()
	{
		using (var h = Scene(typeof(ConnectionTesting)))
		{
			ConnectionTesting t = Harness.Find<ConnectionTesting>();
			// With argument 1, the loaded picture is expected to come out 256 pixels wide.
			h.Do("call ConnectionTesting.WebRequest 1");
			h.Until(() => t.Cover.sprite != null, "the picture");
			Assert.Equal(256, t.Cover.sprite.texture.width);
			// The display reads, for example, "16.7 ms (60 fps)": one decimal for milliseconds and
			// a whole number of frames per second.
			Assert.Matches(@"^\d+\.\d ms \(\d+ fps\)$", t.FPS_Display.text);
		}
	}

	[Fact]
	public void BlockTestShowsTheEpisodeCoverAndSwitchesModes()
	{
		using (var h = Scene(typeof(BlockTest)))
		{
			BtnBlock b = Harness.Find<BlockTest>().BtnB;
			h.Do("call BlockTest.BtnB.gameObject.SetActive true");
			h.Until(() => b.Cover.sprite != null, "the episode cover");
			Assert.StartsWith(h.Url + "/Bookcase/1/1/1/EpisodeCover.jpg", b.EpisodeEndInfo.CoverURL);
			// Each Switch toggles the mode: the first goes to EID_StoryPanel and hides the
			// statistics, and the second returns to SID_AuthorPanel.
			h.Do("call BlockTest.Switch");
			Assert.Equal(BlockMode.EID_StoryPanel, b.BlockMode);
			Assert.False(b.StatisticsContainer.gameObject.activeSelf);
			h.Do("call BlockTest.Switch");
			Assert.Equal(BlockMode.SID_AuthorPanel, b.BlockMode);
		}
	}

	[Fact]
	public void OfflineTestPutsTheStreamingAssetOnThePlane()
	{
		using (var h = Scene(typeof(OfflineTest)))
		{
			// Copies the 64-pixel seeded cover to StreamingAssets/AID/1, so the input "1" finds it
			// without a server.
			Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "AID"));
			File.Copy(Path.Combine(h.Dir, "server", "Bookcase", "1", "Cover.jpg"), Path.Combine(Application.streamingAssetsPath, "AID", "1"));
			h.Do("set OfflineTest.Input.text 1");
			h.Do("call OfflineTest.GetAIDCover");
			OfflineTest t = Harness.Find<OfflineTest>();
			h.Until(() => t.plane.material.mainTexture != null, "the cover");
			Assert.Equal(64, t.plane.material.mainTexture.width);
		}
	}

	[Fact]
	public void TestMainReportsRegistrationAndTheLocalMessage()
	{
		using (var h = Scene(typeof(TestMain)))
		{
			Assert.Equal("Warrning Is Moblie can not use GCM", TestMain.MsgLog);
			h.Do("set TestMain.stringTitle Hello");
			h.Do("set TestMain.stringMsg \"See you\"");
			h.Do("call GUI.Click \"Android Send Local Msg\"");
			// A tenth of a second of frames lets the clicked button's handler run before the log
			// is read.
			h.Frames(0.1f);
			Assert.Equal("title: Hello , Msg: See you , ntime: 3", TestMain.MsgLog);
		}
	}

	[Fact]
	public void PixFinderListsTheClickedFolderFromItsWindowAndCancels()
	{
		using (var h = Scene(typeof(PixFinder)))
		{
			PixFinder f = Harness.Find<PixFinder>();
			h.Do("call GUI.Click /");
			h.Frames(0.1f);
			Assert.Equal(new[] { "/" }, f.UsedDir);
			// Splitting on '/' with empty entries removed drops the leading slash. For example,
			// "/tmp/x/server/Bookcase/1" gives the clicks tmp, x, server, Bookcase and 1 after the
			// root "/".
			foreach (string part in Path.Combine(h.Dir, "server", "Bookcase", "1").Split('/', System.StringSplitOptions.RemoveEmptyEntries))
			{
				h.Do("call GUI.Click \"" + part + "\""); // a folder button opens that folder
				h.Frames(0.1f);
			}
			h.Until(() => f.PreviewPix.Count == 1 && f.PreviewPix[0].Loaded, "the folder's picture");
			Assert.Equal(new[] { "Cover.jpg" }, f.FileNames);
			h.Do("call GUI.Click Cancel");
			h.Frames(0.1f);
			Assert.False(f.ShowFinder);
		}
	}

	[Fact]
	public void ColorPickerDemoPaintsTheBackgroundWithThePickedColour()
	{
		using (var h = Scene(typeof(ColorPickerDemo)))
		{
			ColorPicker picker = Harness.Find<ColorPickerDemo>().picker;
			h.Do("key Mouse0");
			h.Frames(0.1f);
			Assert.True(picker.gameObject.activeSelf);
			h.Do("set ColorPicker.redSlider.value 255");
			h.Do("set ColorPicker.greenSlider.value 128");
			h.Do("set ColorPicker.blueSlider.value 0");
			h.Do("call ColorPicker.sliderUp");
			// Red 255, green 128 and blue 0 give FF8000, which follows an FF alpha byte in the
			// shown hex.
			Assert.Equal("Hex: #FFFF8000", picker.hexText.text);
			h.Do("call ColorPicker.OKButtonPressed");
			// Casting Color32 to Color scales each channel by 1/255, so green 128 becomes about
			// 0.502.
			Assert.Equal((Color)new Color32(255, 128, 0, 255), Camera.main.backgroundColor);
			Assert.False(picker.gameObject.activeSelf);
		}
	}
}
