/*
 * Drives the editor scene through the same calls its buttons make (picking files into frames,
 * filling effect editors, saving, reopening and previewing) and checks what the editor, the saved
 * episode folder and the viewer hold afterwards. Each test opens a Harness with Editor(), makes a
 * fresh story and episode with EnterNewEpisode, and writes material files to disk with Pictures or
 * Live2D. AddEffect, Fields and the Set helpers type into effect editors by reflection on their
 * InputField members. Played waits on the current viewer, and Snapshot turns the editor's state
 * into text so that a save and a reopen compare as one string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The editor's frame editing: materials from the picture finder, the effect editors, saving, reopening and previewing.</summary>
public class AuthoringTests
{
	/// <summary>
	/// One episode goes the whole way: built in the editor, saved to ACProject/1/1/1, reopened and
	/// compared through Snapshot, previewed, and finally read from the server by the reader scene.
	/// </summary>
	[Fact]
	public void EpisodeBuiltInTheEditorIsSavedAndReopenedWithTheSameFramesAndCommands()
	{
		using (var h = Editor())
		{
			string pictures = Pictures(h);
			EditorCore ec = EnterNewEpisode(h);

			// Three frames with a picture each, an audio material and a BGM.
			Harness.Pick(h, ec.Frames[0].CallPictureFinder, pictures, "a.png");
			// The episode starts with one frame; three AddFrame calls make four, and deleting
			// Frames[3] leaves the three that the count assertion below expects.
			ec.AddFrame();
			ec.AddFrame();
			ec.AddFrame();
			ec.Frames[3].DeleteFrame();
			Harness.Pick(h, ec.Frames[1].CallPictureFinder, pictures, "b.png");
			Harness.Pick(h, ec.Frames[2].CallPictureFinder, pictures, "c.png");
			// c.png was picked first, so the sound picked through the audio finder becomes frame
			// 2's second material, Mats[1], as asserted below.
			Harness.Pick(h, ec.Frames[2].CallAudioFinder, pictures, "s.ogg");
			ec.OpenBGM_System();
			// The BGM editor takes its track through its own CallPictureFinder, from the same
			// pictures folder.
			Harness.Pick(h, ec.BGM_Editor.CallPictureFinder, pictures, "m.ogg");
			Assert.Equal(3, ec.Frames.Count);
			Assert.Equal(MatType.Audio, ec.Frames[2].Mats[1].MaterialType);

			// Effects, a fade-in colour from the colour picker, auto-next with a delay.
			AddEffect(h, ec.Frames[0].Mats[0], fx => fx.SetOptions_SetPos(), () => { FX_SetPosEditor.SetPosEdit.destinationX.text = "-100"; FX_SetPosEditor.SetPosEdit.destinationY.text = "50"; });
			// This move is the second effect on frame 0's picture, after the SetPos to (-100, 50);
			// the preview later ends at the move's (200, 30), so the commands play in the order
			// they were added.
			AddEffect(h, ec.Frames[0].Mats[0], fx => fx.SetOptions_Move(), () => SetMove(200, 30, 0.5f));
			AddEffect(h, ec.Frames[1].Mats[0], fx => fx.SetOptions_Fade(), () => SetFade(0.5f, 0.5f));
			AddEffect(h, ec.Frames[2].Mats[1], fx => fx.SetOptions_PlayAudio(), () => SetPlayAudio(0.8f));
			ec.Frames[1].FadeIn.isOn = true;
			// SelectFadeInColor opens the colour picker; the frame wait lets it come up before its
			// slider is set, and OKButtonPressed must close it, as asserted.
			ec.Frames[1].SelectFadeInColor();
			h.Frames(0.1f);
			ec.ColorPicker.redSlider.value = 255;
			// Only red is moved, to 255; the expected colour (1, 0, 0, 1) requires the slider's
			// 255 to become channel value 1 while green, blue and alpha stay as the picker started
			// them.
			ec.ColorPicker.sliderUp();
			ec.ColorPicker.OKButtonPressed();
			Assert.False(ec.ColorPicker.gameObject.activeSelf);
			Assert.Equal(new Color(1, 0, 0, 1), ec.Frames[1].FadeInColor.color);
			ec.Frames[2].AutoNextToggle.isOn = true;
			ec.Frames[2].AutoNextExtraDelay.text = "0.5";

			// The files are expected in ACProject/1/1/1, whose first part matches the CurAID "1"
			// that EnterNewEpisode sets.
			ec.SaveProject();
			string episode = Path.Combine(Application.dataPath, "ACProject", "1", "1", "1");
			// The names pair frame and material index: 2_1 is frame 2's sound, saved as .ogg with
			// an .mp3 beside it like its source, and 0_0_BGM_0 is the BGM.
			foreach (string file in new[] { "EpisiodeData.xml", "EpData.xml", "DIR.TXT", "0_0.png", "1_0.png", "2_0.png", "2_1.ogg", "2_1.mp3", "0_0_BGM_0.ogg", "0_0_BGM_0.mp3" })
				Assert.True(File.Exists(Path.Combine(episode, file)), file + " saved");
			// No Temp folder may be left beside the episode once saving has finished.
			Assert.False(Directory.Exists(Path.Combine(episode, "..", "Temp")));
			Assert.Contains("0_0.png", File.ReadAllText(Path.Combine(episode, "DIR.TXT")));
			// The state is captured before leaving, so the reopened episode must reproduce it line
			// for line, command XML included.
			string saved = Snapshot(ec);

			ec.BackToEpisodeList();
			Assert.True(ProjectManager.PM.EpisodeMainRect.gameObject.activeSelf);
			ProjectManager.PM.Episodes[0].EditEpisode();
			// The wait covers the sound's command and not just the frame count, because frames and
			// materials come back over several engine frames.
			h.Until(() => ec.Frames.Count == 3 && ec.Frames[2].Mats.Count == 2 && ec.Frames[2].Mats[1].Commands.Count == 1, "the episode reopened");
			Assert.Equal(saved, Snapshot(ec));

			// The first frame previewed through the viewer ends where its move ends; then the next page.
			ec.Frames[0].PreviewThisFrame();
			Viewer viewer = Played(h);
			// Previewing frame 0 alone plays both of its commands; the picture ends at the move's
			// destination, not at the SetPos point.
			Assert.Equal(new Vector3(200, 30, 0), viewer.MatOnStage[0].transform.localPosition);
			ec.PreviewNextPage();
			viewer = Played(h);
			// PreviewNextPage moves to frame 1, where the fade to 0.5 leaves the picture at alpha
			// 0.5, checked to three decimals.
			Assert.Equal(1, ec.CurPreviewFrameID);
			Assert.Equal(0.5f, viewer.MatOnStage[0].Alpha, 3);
			ec.EndPreview();
			// Ending the preview brings back the frame editing canvas.
			Assert.True(EditorCore.FrameCanvas.activeSelf);
			Assert.Empty(Engine.Exceptions);

			// The reader plays the saved episode from the server: the BGM starts in frame 0 and ends in frame 1, the sound plays in frame 2.
			foreach (string file in Directory.GetFiles(episode)) File.Copy(file, Path.Combine(h.Dir, "server", "Bookcase", "1", "1", "1", Path.GetFileName(file)), true);
			// The saved files were copied into the server's Bookcase under the same 1/1/1 path, so
			// the reader scene can fetch this episode from series 1.
			h.SwitchTo("reader");
			h.TrialSeries("1");
			h.Do("call StoryInfoPage.Episodes.0.ReadEpisode");
			viewer = ComicBrowser.Instance.V;
			// The viewer comes from ComicBrowser rather than Played, and frame 0 must be loaded
			// and showing before the one-second wait starts.
			h.Until(() => viewer.Phase == ViewerPhase.LOADED && viewer.Page == 0, "frame 0 read");
			// A full second outlasts the 0.5 s move, so the picture must already stand at its end
			// point.
			h.Frames(1f);
			Assert.Equal(new Vector3(200, 30, 0), viewer.MatOnStage[0].transform.localPosition);
			// Exactly one BGM source exists, and it must be playing in frame 0.
			BGM_Source bgm = Assert.Single(SoundSystem.Instance.BGM_AudioSourceWithVolume);
			Assert.True(bgm.AudioSource.isPlaying);
			h.Do("call ComicBrowser.GotoNextPage");
			h.Until(() => viewer.Page == 1 && viewer.Phase == ViewerPhase.LOADED && !bgm.AudioSource.isPlaying, "frame 1 ending the BGM");
			// The next page is asked for only after frame 1 has ended and the preload handler
			// holds frame 2.
			h.Until(() => viewer.isFrameEnded && ComicBrowser.Instance.PreloadDataHandler1.Phase == ViewerPhase.LOADED, "frame 2 preloaded");
			h.Do("call ComicBrowser.GotoNextPage");
			h.Until(() => SoundSystem.AudioSourceWithVolume.Any(s => s.isPlaying), "frame 2's sound playing");
			// The playing source carries the 0.8 volume typed into the PlayAudio editor.
			Assert.Equal(0.8f, SoundSystem.AudioSourceWithVolume.First(s => s.isPlaying).volume);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// One case per effect editor: its tab, the values typed into it, and what the viewer shows when the effect has played
	// (with how far the material got from the centre while it played).
	static readonly (string Name, Action<FXEditor> Tab, Action Type, Action<MatBase, float> Played)[] Effects =
	{
		("SetPos", fx => fx.SetOptions_SetPos(), () => { FX_SetPosEditor.SetPosEdit.destinationX.text = "120"; FX_SetPosEditor.SetPosEdit.destinationY.text = "-40"; },
			(m, far) => Assert.Equal(new Vector3(120, -40, 0), m.transform.localPosition)),
		("MoveTo", fx => fx.SetOptions_Move(), () => SetMove(-200, 80, 0.4f), (m, far) => Assert.Equal(new Vector3(-200, 80, 0), m.transform.localPosition)),
		("FadeTo", fx => fx.SetOptions_Fade(), () => SetFade(0.25f, 0.4f), (m, far) => Assert.Equal(0.25f, m.Alpha, 3)),
		("RotateTo", fx => fx.SetOptions_Rotation(), () => Fields(FX_RotateEditor.RotateEdit, ("InputRotation", "90"), ("InputLaps", "0"), ("InputTime", "0.4"), ("InputDelay", "0"), ("InputLoopTimes", "0")),
			(m, far) => Assert.Equal(270f, (m.Rotation + 360f) % 360f, 2)),
		("ScaleTo", fx => fx.SetOptions_Scale(), () => Fields(FX_ScaleEditor.ScaleEdit, ("ScaleX", "2"), ("ScaleY", "0.5"), ("InputTime", "0.4"), ("InputDelay", "0"), ("InputLoopTimes", "0")),
			(m, far) => Assert.Equal(new Vector3(2, 0.5f, 1), m.Scale)),
		("Shake", fx => fx.SetOptions_Shake(), () => Fields(FX_ShakeEditor.ShakeEdit, ("InputRangeX", "30"), ("InputRangeY", "0"), ("InputTimes", "5"), ("InputTime", "0.4"), ("InputDelay", "0")),
			(m, far) => { Assert.InRange(far, 1f, 30f); Assert.Equal(Vector3.zero, m.transform.localPosition); }),
		("Splash", fx => fx.SetOptions_Splash(), () => Fields(FX_SplashEditor.SplashEdit, ("InputAmount", "3"), ("InputTime", "0.3"), ("InputDelay", "0"), ("InputRangeX", "100"), ("InputRangeY", "100"), ("InputFadeTime", "0"), ("InputFadeDelay", "0"), ("InputLoopTimes", "0")),
			(m, far) => Assert.Equal(3, m.SplashCopies.Count)),
		("Rain", fx => fx.SetOptions_Rain(), () => Fields(FX_RainEditor.RainEdit, ("InputAmount", "4"), ("InputGeneX", "0"), ("InputGeneY", "300"), ("InputGeneRangeX", "100"), ("InputGeneRangeY", "0"), ("SpeedOffset", "0"),
			("InputTargetX", "0"), ("InputTargetY", "-300"), ("InputTargetRangeX", "100"), ("InputTargetRangeY", "0"), ("InputTime", "0.4"), ("InputDelay", "0"), ("InputLoopTimes", "0")),
			(m, far) => Assert.Equal(4, m.SplashCopies.Count)),
	};

	/// <summary>
	/// Runs every entry of Effects on one picture. Each pass removes the old commands, adds the one
	/// effect, checks its command type, previews the frame to its end and applies the entry's
	/// assertion to the played material. The frame also holds a sound and a Live2D model, which are
	/// tested afterwards.
	/// </summary>
	[Fact]
	public void EachEffectEditorWeavesACommandTheViewerPlays()
	{
		using (var h = Editor())
		{
			string pictures = Pictures(h);
			EditorCore ec = EnterNewEpisode(h, "S");
			Harness.Pick(h, ec.Frames[0].CallPictureFinder, pictures, "a.png");
			Harness.Pick(h, ec.Frames[0].CallAudioFinder, pictures, "s.ogg");
			Harness.Pick(h, ec.Frames[0].CallL2DCharaFinder, Live2D(h), "chara.moc");
			// Materials sit in pick order (picture 0, sound 1, model 2), and MatOnStage[2] below
			// relies on the viewer keeping the same order.
			MatNCommand picture = ec.Frames[0].Mats[0], sound = ec.Frames[0].Mats[1], model = ec.Frames[0].Mats[2];
			Assert.Equal(MatType.L2D_Character, model.MaterialType);

			foreach (var effect in Effects)
			{
				// Each effect is tested alone: every command button left from the previous pass is
				// deleted, over a ToArray copy so the deletions don't change the collection being
				// enumerated.
				foreach (CommandNodeBtn old in picture.EditorMat.CommandNodeBtns.ToArray()) old.DeleteCommand();
				AddEffect(h, picture, effect.Tab, effect.Type);
				Assert.Single(picture.Commands);
				// The SetPos tab alone makes a command named differently, "SetPosition"; for every
				// other entry the name is the command type.
				Assert.Equal(effect.Name == "SetPos" ? "SetPosition" : effect.Name, picture.Commands[0].CommandType);
				ec.Frames[0].PreviewThisFrame();
				float far = 0;
				// far keeps the largest distance from the origin reached by the first material on
				// stage while waiting, or 0 while the stage is empty; only Shake uses it,
				// requiring 1 to 30 for its range of 30.
				MatBase played = Played(h, v => far = Math.Max(far, v.MatOnStage.Count > 0 ? v.MatOnStage[0].transform.localPosition.magnitude : 0)).MatOnStage[0];
				// Failures are rethrown with the effect's name and any engine exceptions.
				// RotateTo's typed 90 is expected as 270 once brought into 0 to 360: a Rotation of
				// -90 gives (-90 + 360) % 360 = 270.
				try { effect.Played(played, far); }
				catch (Exception e) { throw new Xunit.Sdk.XunitException(effect.Name + ": " + e.Message + string.Join("\n", Engine.Exceptions)); }
				// Ending each preview returns to the editor before the next case.
				ec.EndPreview();
			}

			// The sound plays at its volume; the Live2D model takes the motion and expression chosen.
			AddEffect(h, sound, fx => fx.SetOptions_PlayAudio(), () => SetPlayAudio(0.5f));
			// Index 1 is the second of the two motions and the second of the two expressions that
			// Live2D(h) writes.
			AddEffect(h, model, fx => fx.SetOptions_L2D_ApplyMotion(), () => Fields(FX_L2D_ApplyData.L2D_ApplyData,
				("PoseInputIndex", "0"), ("MotionInputIndex", "1"), ("ExpressionInputIndex", "1"), ("PhysicsInputIndex", "0"), ("InputDelay", "0")));
			ec.Frames[0].PreviewThisFrame();
			// The sound is waited for while it plays, before Played waits for the frame's end.
			h.Until(() => SoundSystem.AudioSourceWithVolume.Any(s => s.isPlaying), "the audio material playing");
			Assert.Equal(0.5f, SoundSystem.AudioSourceWithVolume.First(s => s.isPlaying).volume);
			L2D_Object character = Played(h).MatOnStage[2].L2DObj;
			Assert.Equal(1, character.motionIndex);
			Assert.Equal(1, character.expressionIndex);
			ec.EndPreview();
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>
	/// With the motions folder deleted the character has no motion files, yet the preview must play
	/// with an empty motion path and no engine exceptions.
	/// </summary>
	[Fact]
	public void ALive2DCharacterWithoutMotionsIsPreviewed()
	{
		using (var h = Editor())
		{
			string live2D = Live2D(h);
			Directory.Delete(Path.Combine(live2D, "motions"), true);
			EditorCore ec = EnterNewEpisode(h, "S");
			Harness.Pick(h, ec.Frames[0].CallL2DCharaFinder, live2D, "chara.moc");
			ec.Frames[0].PreviewThisFrame();
			Assert.Empty(Played(h).MatOnStage[0].textureData.L2D.MotionFilePath);
			ec.EndPreview();
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EditorRefusesAPictureOver5MBAndAnEffectValueItCannotRead()
	{
		using (var h = Editor())
		{
			string pictures = Pictures(h);
			// A 64×64 PNG followed by 5,000,000 zero bytes gives a file the editor must refuse for
			// its size while it still starts as a PNG.
			byte[] big = new Texture2D(64, 64).EncodeToPNG();
			File.WriteAllBytes(Path.Combine(pictures, "big.png"), big.Concat(new byte[5000000]).ToArray());
			EditorCore ec = EnterNewEpisode(h);

			Harness.Pick(h, ec.Frames[0].CallPictureFinder, pictures, "big.png");
			// The refused picture adds no material and leaves the picture finder open, so a.png
			// can be loaded straight from its buttons.
			Assert.Empty(ec.Frames[0].Mats);
			Assert.Equal("Loading  failed, File size > 5MB", MessageSystem.Instance.Message.text);
			Assert.True(ec.PF.gameObject.activeSelf);
			ec.PF.PreviewBtns.First(b => b.FileName.text == "a.png").LoadToEditor();
			Assert.Single(ec.Frames[0].Mats);

			MatNCommand picture = ec.Frames[0].Mats[0];
			picture.EditorMat.CallFXEditor();
			h.Frames(0.1f);
			FXEditor.Instance.SetOptions_Move();
			h.Frames(0.1f);
			// SetMove first fills every field with valid numbers, so only destinationX is
			// unreadable once "ten" replaces it.
			SetMove(10, 10, 1);
			FX_MoveEditor.MoveEdit.destinationX.text = "ten";
			// SetFX is called directly, not through AddEffect, whose assertions expect the editor
			// to close and a command to appear; here the editor stays open and no command is made.
			FXEditor.Instance.SetFX();
			Assert.Equal("Error : Can't Parse destinationX", MessageSystem.Instance.Message.text);
			Assert.True(FXEditor.Instance.gameObject.activeSelf);
			Assert.Empty(picture.Commands);
		}
	}

	[Fact]
	public void SecondBGMWithAnEmptyStartFrameKeepsItsEdits()
	{
		using (var h = Editor())
		{
			string pictures = Pictures(h);
			EditorCore ec = EnterNewEpisode(h);
			ec.OpenBGM_System();
			Harness.Pick(h, ec.BGM_Editor.CallPictureFinder, pictures, "m.ogg");
			Harness.Pick(h, ec.BGM_Editor.CallPictureFinder, pictures, "s.ogg");
			// The second BGM's row is found by comparing its Data by reference with the editor's
			// second data entry.
			BGM_Object second = ec.BGM_Editor.GetComponentsInChildren<BGM_Object>().Single(b => b.Data == ec.BGM_Editor._data[1]);
			second.StartFrame.text = "";
			second.Description.text = "rain";
			// RefreshData must copy the description into the data even though the start frame was
			// left empty.
			second.RefreshData();
			Assert.Equal("rain", ec.BGM_Editor._data[1].Description);
		}
	}

	[Fact]
	public void APictureWithAnAmpersandInItsNameIsPreviewed()
	{
		using (var h = Editor())
		{
			string pictures = Pictures(h);
			// The copy gives a file name containing '&'; the preview must still put its one
			// material on stage.
			File.Copy(Path.Combine(pictures, "b.png"), Path.Combine(pictures, "b&w.png"));
			EditorCore ec = EnterNewEpisode(h);
			Harness.Pick(h, ec.Frames[0].CallPictureFinder, pictures, "b&w.png");
			ec.Frames[0].PreviewThisFrame();
			Assert.Single(Played(h).MatOnStage);
			ec.EndPreview();
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ZoomedMoveEditorMarksAnEarlierPositionWhereItsImageWouldBe()
	{
		using (var h = Editor())
		{
			string pictures = Pictures(h);
			EditorCore ec = EnterNewEpisode(h);
			Harness.Pick(h, ec.Frames[0].CallPictureFinder, pictures, "a.png");
			MatNCommand picture = ec.Frames[0].Mats[0];
			AddEffect(h, picture, fx => fx.SetOptions_SetPos(), () => { FX_SetPosEditor.SetPosEdit.destinationX.text = "-100"; FX_SetPosEditor.SetPosEdit.destinationY.text = "50"; });

			// The move editor zoomed in once, closed and opened again: its tag for the SetPosition.
			picture.EditorMat.CallFXEditor();
			h.Frames(0.1f);
			FXEditor.Instance.SetOptions_Move();
			h.Frames(0.1f);
			FX_MoveEditor move = FX_MoveEditor.MoveEdit;
			// One zoom step, then Cancle closes the effect editor with no command added; after
			// reopening, the test keeps using the move editor it captured before.
			move.PreviewScale_Add();
			FXEditor.Instance.Cancle();
			picture.EditorMat.CallFXEditor();
			h.Frames(0.1f);
			FXEditor.Instance.SetOptions_Move();
			h.Frames(0.1f);
			Fields(move, ("destinationX", "-100"), ("destinationY", "50"));
			// The X and Y edit handlers apply the typed (-100, 50), the SetPos destination, so the
			// drag image must lie exactly on the single footage marker.
			move.InputXToFloat_Edit();
			move.InputYToFloat_Edit();
			Assert.Equal(move.DragImg.rectTransform.anchoredPosition, move.Footages.Single().rectTransform.anchoredPosition);
		}
	}

	// ---- the author's steps ----

	/// <summary>The editor's scene; no material is being edited yet (EditorCore's static outlives a test's scene).</summary>
	static Harness Editor()
	{
		EditorCore.TargetMaterial = null;
		return new Harness("editor");
	}

	/// <summary>A story and an episode made as the episode list makes them, opened in the frame editor (CurAID as the log-in sets it).</summary>
	static EditorCore EnterNewEpisode(Harness h, string userClass = "B")
	{
		// A short wait lets the editor scene start before the project manager is used.
		h.Frames(0.3f);
		EditorCore.EC.CurAID = "1";
		ProjectManager.PM.SetUserClass(userClass);
		ProjectManager.PM.NewStory();
		ProjectManager.PM.GoIntoStory(ProjectManager.PM.Stories[0]);
		ProjectManager.PM.NewEpisode();
		ProjectManager.PM.Episodes[0].EditEpisode();
		h.Frames(0.2f);
		return EditorCore.EC;
	}

	/// <summary>The material's effect button, a tab of the effect editor, the values, then OK.</summary>
	internal static void AddEffect(Harness h, MatNCommand mat, Action<FXEditor> tab, Action type)
	{
		// The count taken first lets the helper demand exactly one new command.
		int before = mat.Commands.Count;
		mat.EditorMat.CallFXEditor();
		// Each frame wait lets the editor, and then the chosen tab, come up before the next step
		// touches it.
		h.Frames(0.1f);
		tab(FXEditor.Instance);
		h.Frames(0.1f);
		type();
		// SetFX must close the effect editor and add the command, so values it can't parse fail
		// here; the refusal test therefore does these steps by hand.
		FXEditor.Instance.SetFX();
		Assert.False(FXEditor.Instance.gameObject.activeSelf);
		Assert.Equal(before + 1, mat.Commands.Count);
		h.Frames(0.1f);
	}

	/// <summary>
	/// Delay and loop count are always typed as 0; only the destination and the time vary.
	/// </summary>
	static void SetMove(float x, float y, float time) =>
		Fields(FX_MoveEditor.MoveEdit, ("destinationX", x.ToString()), ("destinationY", y.ToString()), ("InputTime", time.ToString()), ("InputDelay", "0"), ("InputLoopTimes", "0"));

	static void SetFade(float alpha, float time) =>
		Fields(FX_FadeEditor.FadeEdit, ("InputAlpha", alpha.ToString()), ("InputTime", time.ToString()), ("InputDelay", "0"), ("InputLoopTimes", "0"));

	static void SetPlayAudio(float volume) =>
		Fields(FX_PlayAudioEditor.PlayAudioEdit, ("InputVolume", volume.ToString()), ("InputTimes", "0"), ("InputDelay", "0"));

	/// <summary>Types into the editor's input fields by their names.</summary>
	static void Fields(MonoBehaviour editor, params (string Field, string Text)[] values)
	{
		// Type.GetField finds public fields only and returns null for a wrong name, so the cast
		// and assignment throw; each named field must be an InputField.
		foreach (var v in values)
			((UnityEngine.UI.InputField)editor.GetType().GetField(v.Field).GetValue(editor)).text = v.Text;
	}

	/// <summary>Waits until the viewer has loaded the previewed frame and played it to its end, watching it each frame.</summary>
	internal static Viewer Played(Harness h, Action<Viewer> watch = null)
	{
		// The viewer is read once, before waiting, so the same object is watched throughout.
		Viewer viewer = Comic.comic.GetCurViewer();
		h.Frames(0.1f);
		// watch runs on every poll, letting a caller sample the stage while the frame plays; the
		// wait ends when the frame is loaded and no longer playing.
		h.Until(() => { watch?.Invoke(viewer); return viewer.Phase == ViewerPhase.LOADED && !viewer.PlayingComic; }, "the previewed frame played");
		return viewer;
	}

	/// <summary>What the editor holds: each frame's settings, materials and their commands, and the BGMs.</summary>
	internal static string Snapshot(EditorCore ec)
	{
		var lines = new List<string>();
		foreach (EditorFrame f in ec.Frames)
		{
			// Fade-in, its colour, auto-next and its delay text are the settings the saving test
			// changes, so all of them must survive a save and a reopen.
			lines.Add("frame " + f.FrameID + " fadeIn " + f.FadeIn.isOn + " " + f.FadeInColor.color + " autoNext " + f.AutoNextToggle.isOn + " " + f.AutoNextExtraDelay.text);
			foreach (MatNCommand m in f.Mats)
				lines.Add(" mat " + m.MatID + " " + m.MaterialType + " " + m.FilePath + " " + string.Join("", m.Commands.Select(c => c.OuterXml)));
		}
		// BGMs are compared by start and end frame only.
		foreach (BGM_Data b in ec.BGM_Editor._data) lines.Add("bgm " + b.StartFrame + "-" + b.EndFrame);
		// Joining the lines gives one string, so Assert.Equal reports any difference in a single
		// message.
		return string.Join("\n", lines);
	}

	/// <summary>The author's files: PNG pictures, and sounds as the finder lists them (an .ogg with its .mp3 beside it).</summary>
	static string Pictures(Harness h)
	{
		string dir = Path.Combine(h.Dir, "pictures");
		Directory.CreateDirectory(dir);
		// The three pictures differ in size: 160×240, 64×64 and 64×48.
		File.WriteAllBytes(Path.Combine(dir, "a.png"), new Texture2D(160, 240).EncodeToPNG());
		File.WriteAllBytes(Path.Combine(dir, "b.png"), new Texture2D(64, 64).EncodeToPNG());
		File.WriteAllBytes(Path.Combine(dir, "c.png"), new Texture2D(64, 48).EncodeToPNG());
		// Each sound, s and m, is written as both .ogg and .mp3, the pair that saving later writes
		// out as 2_1 and 0_0_BGM_0.
		foreach (string sound in new[] { "s", "m" })
		{
			File.WriteAllBytes(Path.Combine(dir, sound + ".ogg"), Ogg(2));
			File.WriteAllBytes(Path.Combine(dir, sound + ".mp3"), new byte[] { 0xFF, 0xFB, 0x90 }.Concat(new byte[31997]).ToArray()); // 2 s at 128 kbit/s
		}
		return dir;
	}

	/// <summary>A Live2D character as the finder lists it: the .moc with its model, physics and pose files, a texture folder,
	/// two motions and two expressions.</summary>
	static string Live2D(Harness h)
	{
		string dir = Path.Combine(h.Dir, "live2d");
		foreach (string sub in new[] { "chara.1024", "motions", "expressions" }) Directory.CreateDirectory(Path.Combine(dir, sub));
		File.WriteAllBytes(Path.Combine(dir, "chara.moc"), new byte[] { 1, 2, 3, 4 });
		// The model file points at chara.moc and at the one texture written below, inside the
		// chara.1024 folder made above.
		File.WriteAllText(Path.Combine(dir, "chara.model.json"), "{\"model\":\"chara.moc\",\"textures\":[\"chara.1024/texture_00.png\"]}");
		File.WriteAllText(Path.Combine(dir, "chara.physics.json"), "{}");
		File.WriteAllText(Path.Combine(dir, "chara.pose.json"), "{}");
		File.WriteAllBytes(Path.Combine(dir, "chara.1024", "texture_00.png"), new Texture2D(16, 16).EncodeToPNG());
		// Two of each give motion and expression indexes 0 and 1.
		for (int i = 0; i < 2; i++)
		{
			File.WriteAllText(Path.Combine(dir, "motions", "m" + i + ".mtn"), "# motion " + i);
			File.WriteAllText(Path.Combine(dir, "expressions", "f" + i + ".exp.json"), "{}");
		}
		return dir;
	}

	/// <summary>An OGG of the given seconds as far as its headers say: the Vorbis rate and the last page's sample position.</summary>
	internal static byte[] Ogg(int seconds)
	{
		var b = new List<byte>();
		// Two pages are sketched: the first carries the Vorbis identification header with the
		// rate, the second the sample position at the end.
		b.AddRange(System.Text.Encoding.ASCII.GetBytes("OggS"));
		b.AddRange(new byte[24]);
		b.AddRange(System.Text.Encoding.ASCII.GetBytes("\u0001vorbis"));
		b.AddRange(new byte[] { 0, 0, 0, 0, 1 });
		// BitConverter writes in the machine's byte order.
		b.AddRange(BitConverter.GetBytes(44100));
		b.AddRange(new byte[16]);
		b.AddRange(System.Text.Encoding.ASCII.GetBytes("OggS"));
		b.AddRange(new byte[2]);
		// Ogg(2) writes 88200, which over the 44100 rate gives the two seconds.
		b.AddRange(BitConverter.GetBytes(44100L * seconds));
		b.AddRange(new byte[16]);
		return b.ToArray();
	}
}
