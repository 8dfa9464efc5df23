/*
 * Drives the editor's log-in scene through Harness text commands ("call", "set", "key" on object
 * paths) against the test server at h.Url. It checks LoginSystem's mode, its warning texts, the
 * stored preferences and the server's user record read back with h.User. FillSignUp and
 * SignUpAndActivate hold the sign-up steps that several tests share, the second carrying the first
 * on through activation. Form checks made on the client are asserted right after the call, while
 * answers from the server are waited for with h.Until.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The editor's log-in screen (LoginSystem): log-in, sign-up with e-mail activation, the author profile, the
/// forgotten password, the server choice and the dual-login prompt.
/// </summary>
public class EditorAccountTests
{
	/// <summary>
	/// Looked up on every use, because a LoginSystem kept in a local goes stale after a scene
	/// restart and then compares equal to null, as two tests assert.
	/// </summary>
	static LoginSystem LS { get { return Harness.Find<LoginSystem>(); } }

	static string Message { get { return MessageSystem.Instance.Message.text; } }

	// The sign-up form filled as an author does it (country and language through their pickers) and sent.
	static void FillSignUp(Harness h, string name, string email)
	{
		// Country and language are chosen through their pickers, each given a frame wait after
		// opening, before the text fields are set and Register is called.
		h.Do("call LoginSystem.Goto_Register");
		h.Do("call LoginSystem.OpenCountrySelect");
		h.Frames(0.1f);
		// Btn_TW gives the country that the server later stores as "TW".
		h.Do("call LoginSystem.CountrySelect.SelectButton LoginSystem.CountrySelect.ContainRect.Btn_TW");
		h.Do("call LoginSystem.OpenLanguageSelect");
		h.Frames(0.1f);
		h.Do("call LoginSystem.LanguageSelect.SelectButton LoginSystem.LanguageSelect.ContainRect.Btn_en-us");
		h.Do("set LoginSystem.Register_Username.text " + name);
		h.Do("set LoginSystem.Register_Password.text secret123");
		h.Do("set LoginSystem.Register_Email.text " + email);
		h.Do("call LoginSystem.Register");
	}

	// Sign-up up to the activation form, then the mailed code typed in: the profile form follows.
	static void SignUpAndActivate(Harness h, string name)
	{
		h.Frames(0.5f);
		FillSignUp(h, name, name + "@example.com");
		h.Until(() => LS.CurMode == LoginSystem.Mode.AUTH_INFO, "the activation form");
		// The code is read from the server's record for the user, standing in for reading the
		// mail.
		h.Do("set LoginSystem.Auth_Code.text " + (string)h.User(name)["Code"]);
		h.Do("call LoginSystem.ConfirmEmail");
		// The wait also requires the server record's country, so callers go on only once the
		// account's country is stored.
		h.Until(() => LS.CurMode == LoginSystem.Mode.AUTHOR_INFO && (string)h.User(name)["Country"] == "TW", "the author profile form");
	}

	[Fact]
	public void LogInShowsTheUpdateNotesSetsTheGatewaysAndListsTheStories()
	{
		using (var h = new Harness("editor"))
		{
			// A story folder is written before start-up; its title "Kept+Story" must be listed as
			// "Kept Story", so a '+' in a saved title reads as a space.
			string story = Path.Combine(Application.dataPath, "ACProject", "1", "1");
			Directory.CreateDirectory(story);
			File.WriteAllText(Path.Combine(story, "StoryData.xml"), "<Story><StoryTitle>Kept+Story</StoryTitle><Language>en-us</Language><isHide>1</isHide><SID>1</SID></Story>");
			h.Frames(0.5f);
			LoginSystem ls = LS;
			h.EditorLogIn(Backend.SeedUser, Backend.SeedPassword);
			h.Until(() => !ls.gameObject.activeSelf, "the editor past the log-in");

			// The seed account has UID 1, and both gateways are built from the test server's
			// address.
			Assert.Equal("1", ComicServer.s_UID);
			Assert.Equal(h.Url + "/download", ComicServer.instance.CurDownloadGateWay);
			Assert.Equal(h.Url + "/upload", ComicServer.instance.CurUploadGateWay);
			// The update notes appear in the message box with its close button shown.
			Assert.EndsWith("Local test server.", Message);
			Assert.True(MessageSystem.Instance.BtnClose.gameObject.activeSelf);
			Assert.Equal("Kept Story", Assert.Single(ProjectManager.PM.Stories).Name.text);
			Assert.Equal(Backend.SeedUser, PrefData.GetString(SaveStringsOptions.User_Username));
		}
	}

	[Fact]
	public void LogInAndSignUpFormsGiveTheirMessages()
	{
		using (var h = new Harness("editor"))
		{
			h.Frames(0.5f);
			// A six-letter name fails the client's eight-character check at once, with no wait for
			// the server.
			h.EditorLogIn("author", Backend.SeedPassword);
			Assert.Equal("Name must atleast has 8 characters.", LS.Login_Warning.text);
			h.EditorLogIn(Backend.SeedUser, "pass");
			Assert.Equal("Password must atleast has 8 characters.", LS.Login_Warning.text);
			// A password that is long enough but wrong goes to the server, so its message is
			// waited for, and the log-in screen stays.
			h.EditorLogIn(Backend.SeedUser, "password02");
			h.Until(() => Message == "Error: Wrong password", "the wrong password message");
			Assert.True(LS.gameObject.activeSelf);

			h.Do("call LoginSystem.Goto_Register");
			// Registering with nothing chosen reports the missing country and language before any
			// other field.
			h.Do("call LoginSystem.Register");
			Assert.Equal("Please select your country and language.", LS.Register_Warning.text);
			FillSignUp(h, "short", "short@example.com");
			// A five-letter name fails the eight-character rule.
			Assert.Equal("Username must atleast has 8 characters.", LS.Register_Warning.text);
			FillSignUp(h, "newauthor", "newauthor@nowhere");
			// This address, whose domain has no dot, is refused on the form.
			Assert.Equal("Please enter a valid email address.", LS.Register_Warning.text);
			// The seed user's name passes every form check, so only the server can refuse it as
			// taken.
			FillSignUp(h, Backend.SeedUser, "other@example.com");
			h.Until(() => LS.Register_Warning.text == "This username is already registered.", "the taken name message");
		}
	}

	[Fact]
	public void SignUpMailsACodeThatActivatesTheAccountWithItsCountryAndLanguage()
	{
		using (var h = new Harness("editor"))
		{
			h.Frames(0.5f);
			FillSignUp(h, "newauthor", "newauthor@example.com");
			h.Until(() => LS.CurMode == LoginSystem.Mode.AUTH_INFO, "the activation form");
			Assert.Equal("An activation code has been sent to newauthor@example.com", LS.Auth_Warning.text);
			JObject user = h.User("newauthor");
			// The new account stays inactive until its code is confirmed.
			Assert.False((bool)user["Active"]);
			// The server logs each mail to mail.log in its folder, and the logged line carries the
			// code.
			Assert.Contains("activation code for newauthor <newauthor@example.com>: " + (string)user["Code"], File.ReadAllText(Path.Combine(h.Dir, "server", "mail.log")));

			h.Do("set LoginSystem.Auth_Code.text " + (string)user["Code"]);
			h.Do("call LoginSystem.ConfirmEmail");
			h.Until(() => LS.CurMode == LoginSystem.Mode.AUTHOR_INFO && (string)h.User("newauthor")["Country"] == "TW", "the author profile form");
			user = h.User("newauthor");
			Assert.True((bool)user["Active"]);
			Assert.Equal("en-us", (string)user["Language"]);
			// The chosen en-us shows in the editor's language as "ENG".
			Assert.Equal("ENG", EditorCore.Language);
			Assert.True(LS.AuthorInfoObj.activeSelf);
		}
	}

	[Fact]
	public void AnAccountThatLogsInBeforeActivationGetsANewCodeAndActivates()
	{
		using (var h = new Harness("editor"))
		{
			h.Frames(0.5f);
			FillSignUp(h, "newauthor", "newauthor@example.com");
			h.Until(() => LS.CurMode == LoginSystem.Mode.AUTH_INFO, "the activation form");
			// Leaving the activation form and logging in with the inactive account brings the form
			// back with the user's name filled in.
			h.Do("call LoginSystem.CancleRegister");
			h.EditorLogIn("newauthor", "secret123");
			h.Until(() => LS.CurMode == LoginSystem.Mode.AUTH_INFO && LS.Auth_Username.text == "newauthor", "the activation form from the log-in");
			string first = (string)h.User("newauthor")["Code"];

			// A bad address is refused on the form and nothing is sent.
			h.Do("set LoginSystem.Auth_Email.text later@nowhere");
			// ResendCAPCHA checks the address on the client first; half a second later the
			// server's code is still the first one.
			h.Do("call LoginSystem.ResendCAPCHA");
			Assert.Equal("Please enter a valid email address.", LS.Auth_Warning.text);
			h.Frames(0.5f);
			Assert.Equal(first, (string)h.User("newauthor")["Code"]);
			h.Do("set LoginSystem.Auth_Email.text later@example.com");
			h.Do("call LoginSystem.ResendCAPCHA");
			h.Until(() => LS.Auth_Warning.text == "An activation code has been sent to later@example.com", "the resent code");
			h.Frames(0.5f);
			// After a successful resend the send button is locked, its countdown showing "(9)"
			// half a second on.
			Assert.Equal("(9)", LS.SendAuthCoolDownText.text);
			Assert.False(LS.SendAuthBtn.interactable);
			JObject user = h.User("newauthor");
			Assert.NotEqual(first, (string)user["Code"]);

			// Ten seconds pass before the codes are tried.
			h.Frames(10f);
			// The first code no longer matches once a new one has been sent.
			h.Do("set LoginSystem.Auth_Code.text " + first);
			h.Do("call LoginSystem.ConfirmEmail");
			h.Until(() => LS.Auth_Warning.text == "The code or the email does not match.", "the wrong code message");
			h.Do("set LoginSystem.Auth_Code.text " + (string)user["Code"]);
			h.Do("call LoginSystem.ConfirmEmail");
			// The right code returns to the log-in form with the name and password filled in,
			// rather than to the profile form a sign-up reaches.
			h.Until(() => LS.CurMode == LoginSystem.Mode.LOGIN, "the log-in form");
			Assert.Equal("newauthor", LS.Login_Username.text);
			Assert.Equal("secret123", LS.Login_Password.text);
			Assert.True((bool)h.User("newauthor")["Active"]);
			// The account's address becomes the one the code was resent to.
			Assert.Equal("later@example.com", (string)h.User("newauthor")["Email"]);
		}
	}

	[Fact]
	public void AuthorProfileUploadsThePortraitAndDescriptionsAndWritesTheAuthorXml()
	{
		using (var h = new Harness("editor"))
		{
			SignUpAndActivate(h, "newauthor");
			string uid = ComicServer.s_UID, pictures = Path.Combine(h.Dir, "pictures");
			Directory.CreateDirectory(pictures);
			// The cover stored on the server under UID 1 serves as the portrait picture.
			File.Copy(Path.Combine(h.Dir, "server", "Bookcase", "1", "Cover.jpg"), Path.Combine(pictures, "me.jpg"));

			h.Do("set LoginSystem.EndRegister_Name.text \"New Author\"");
			h.Do("set LoginSystem.Description.text \"I draw comics.\"");
			h.Do("set LoginSystem.DescriptionShort.text Drawer");
			h.Do("call LoginSystem.ShowDescriptionSub1");
			// A second description fragment is opened, and its language choice 1 is expected to be
			// stored as ja-jp.
			h.Do("set LoginSystem.AuthorDescriptionFragmentUIs.1.Language.value 1");
			h.Do("set LoginSystem.AuthorDescriptionFragmentUIs.1.Description.text \"Manga wo kaku.\"");
			h.Do("set LoginSystem.AuthorDescriptionFragmentUIs.1.ShortDescription.text Mangaka");
			h.Do("call LoginSystem.SelectCover");
			h.Do("call PictureFinder.GotoPath " + pictures);
			h.Until(() => PictureFinder.PF.PreviewBtns.Count == 1, "the portrait in the file picker");
			h.Do("call PictureFinder.PreviewBtns.0.LoadToEditor");
			h.Do("call LoginSystem.StartCompleteRegister");
			h.Until(() => Message == "Register complete", "the completed sign-up");

			// The uploaded portrait must equal the picked file byte for byte, stored as the new
			// UID's Cover.jpg.
			Assert.Equal(File.ReadAllBytes(Path.Combine(pictures, "me.jpg")), File.ReadAllBytes(Path.Combine(h.Dir, "server", "Bookcase", uid, "Cover.jpg")));
			JObject user = h.User("newauthor");
			Assert.Equal("New Author", (string)user["Fullname"]);
			// Information is a JSON string inside the user record and is parsed here.
			JObject info = JObject.Parse((string)user["Information"]);
			Assert.Equal("I draw comics.", (string)info["Description"]);
			Assert.Equal(new[] { "en-us:Drawer", "ja-jp:Mangaka" }, info["DescriptionFragments"].Select(f => (string)f["Language"] + ":" + (string)f["ShortDescription"]));
			// The author XML is written to ACProject/<uid>/newauthor and compared exactly, empty
			// link elements included.
			Assert.Equal("<AuthorData><Author><Name>New Author</Name><DescriptionShort>Drawer</DescriptionShort><Description>I draw comics.</Description>"
				+ "<FacebookURL></FacebookURL><TwiterURL></TwiterURL><deviantArtURL></deviantArtURL><PixivURL></PixivURL><PlurkURL></PlurkURL></Author></AuthorData>",
				File.ReadAllText(Path.Combine(Application.dataPath, "ACProject", uid, "newauthor")));
			// Completing the sign-up returns to the log-in form with the new name filled in.
			Assert.Equal(LoginSystem.Mode.LOGIN, LS.CurMode);
			Assert.Equal("newauthor", LS.Login_Username.text);
			Assert.Equal("New Author", PrefData.GetString(SaveStringsOptions.User_Name));
		}
	}

	[Fact]
	public void ANewAuthorLogsInEditsTheProfileFromTheProjectsAndMayPublish()
	{
		using (var h = new Harness("editor"))
		{
			SignUpAndActivate(h, "newauthor");
			h.Do("set LoginSystem.EndRegister_Name.text \"New Author\"");
			h.Do("set LoginSystem.Description.text \"I draw comics.\"");
			h.Do("set LoginSystem.DescriptionShort.text Drawer");
			h.Do("call LoginSystem.StartCompleteRegister");
			h.Until(() => LS.CurMode == LoginSystem.Mode.LOGIN, "the completed sign-up");
			// Publishing stays locked until the new author has logged in.
			Assert.True(ProjectManager.PM.PublishLock);
			LoginSystem ls = LS;
			// The log-in form is already filled after the sign-up, so Login sends it as it is.
			h.Do("call LoginSystem.Login");
			h.Until(() => !ls.gameObject.activeSelf, "the editor past the log-in");
			Assert.False(ProjectManager.PM.PublishLock);

			// The projects screen's Profile button: the profile form again, sent as an update.
			h.Do("call ProjectManager.ShowAuthorInfo");
			// The profile button reopens the log-in screen in RESET_AUTHOR_INFO mode, with the
			// end-of-registration button shown.
			Assert.Equal(LoginSystem.Mode.RESET_AUTHOR_INFO, LS.CurMode);
			Assert.True(ls.gameObject.activeSelf && ls.Btn_EndRegister.gameObject.activeSelf);
			h.Do("set LoginSystem.EndRegister_Name.text \"New Name\"");
			h.Do("set LoginSystem.Description.text \"I draw more.\"");
			h.Do("set LoginSystem.DescriptionShort.text Drawer");
			h.Do("call LoginSystem.StartCompleteRegister");
			// An update closes the screen and reports "Update complete" instead of returning to
			// the log-in form.
			h.Until(() => !ls.gameObject.activeSelf && Message == "Update complete", "the profile updated");
			Assert.Equal("New Name", (string)h.User("newauthor")["Fullname"]);
			Assert.Equal("I draw more.", (string)JObject.Parse((string)h.User("newauthor")["Information"])["Description"]);
		}
	}

	[Fact]
	public void ForgottenPasswordIsMailedAndItsOneTimeLogInAsksForANewPassword()
	{
		using (var h = new Harness("editor"))
		{
			h.Frames(0.5f);
			h.Do("call LoginSystem.Goto_ForgotPassword");
			h.Do("set LoginSystem.Forgot_Username.text " + Backend.SeedUser);
			h.Do("set LoginSystem.Forgot_Email.text other@example.com");
			h.Do("call LoginSystem.SendNewPassword");
			// Name and address must match one account; the seed user paired with another address
			// is refused by the server.
			h.Until(() => LS.Forgot_Info.text == "No account matches this username and email.", "the no-match message");
			h.Do("set LoginSystem.Forgot_Email.text author01@example.com");
			h.Do("call LoginSystem.SendNewPassword");
			h.Until(() => LS.CurMode == LoginSystem.Mode.LOGIN, "the log-in form");
			// A match returns to the log-in form with the name filled in and a note of where the
			// password was sent.
			Assert.Equal("A new password has been sent to author01@example.com", LS.Login_Warning.text);
			Assert.Equal(Backend.SeedUser, LS.Login_Username.text);
			// The one-time password is read from the server record and must appear in the mailed
			// line.
			string oneTime = (string)h.User(Backend.SeedUser)["OneTime"];
			Assert.Contains("one-time password for author01 <author01@example.com>: " + oneTime, File.ReadAllText(Path.Combine(h.Dir, "server", "mail.log")));

			h.EditorLogIn(Backend.SeedUser, oneTime);
			// Logging in with it leads to the new password form instead of the editor.
			h.Until(() => LS.CurMode == LoginSystem.Mode.RESET_PASSWORD, "the new password form");
			Assert.True(LS.ResetPasswordPanel.activeSelf);
			h.Do("set LoginSystem.Reset_NewPassword.text newpass99");
			h.Do("set LoginSystem.Reset_Confirm.text newpass98");
			h.Do("call LoginSystem.ResetPassword");
			// The confirmation is compared on the client, so the mismatch shows at once.
			Assert.Equal("The passwords do not match.", LS.Reset_Info.text);
			h.Do("set LoginSystem.Reset_Confirm.text newpass99");
			h.Do("call LoginSystem.ResetPassword");
			LoginSystem ls = LS;
			h.Until(() => !ls.gameObject.activeSelf, "the editor past the log-in");
			// The server stores the new password, and the editor keeps it in its preferences.
			Assert.Equal("newpass99", (string)h.User(Backend.SeedUser)["Password"]);
			Assert.Equal("newpass99", PrefData.GetString(SaveStringsOptions.User_Password));
		}
	}

	[Fact]
	public void ServerChoiceAndTabHotkeysSwitchTheServerAndRestart()
	{
		using (var h = new Harness("editor"))
		{
			h.Frames(0.5f);
			// The server choice replaces the logo with the two server buttons; HideServerSelection
			// true sets ParadiseMode and brings the logo back.
			h.Do("call LoginSystem.ShowServerSelection");
			Assert.True(LS.BtnServerTesting.gameObject.activeSelf && LS.BtnServerOfficial.gameObject.activeSelf);
			Assert.False(LS.BtnLogo.gameObject.activeSelf);
			h.Do("call LoginSystem.HideServerSelection true");
			Assert.True(ComicServer.instance.ParadiseMode);
			Assert.False(LS.BtnServerTesting.gameObject.activeSelf);
			Assert.True(LS.BtnLogo.gameObject.activeSelf);

			LoginSystem before = LS;
			// Tab, 1, 0 restarts the scene, destroying the earlier LoginSystem; the version text
			// and preferences then show the USA server, not the official one.
			h.Do("key Tab");
			h.Do("key Alpha1");
			h.Do("key Alpha0");
			h.Frames(0.5f);
			Assert.True(before == null);
			Assert.Equal("Version : 1.0 USA", LS.EditorVersionText.text);
			Assert.Equal("USA", PrefData.GetString(SaveStringsOptions.Editor_ServerLocation));
			Assert.Equal("False", PrefData.GetString(SaveStringsOptions.Editor_ServerSetToOffial));
			// Tab, 0, O switches the preference to the official server.
			h.Do("key Tab");
			h.Do("key Alpha0");
			h.Do("key O");
			h.Frames(0.5f);
			Assert.Equal("True", PrefData.GetString(SaveStringsOptions.Editor_ServerSetToOffial));
		}
	}

	[Fact]
	public void ALogInElsewherePromptsAndConfirmingRestartsAtTheLogIn()
	{
		using (var h = new Harness("editor"))
		{
			h.Frames(0.5f);
			LoginSystem ls = LS;
			h.EditorLogIn(Backend.SeedUser, Backend.SeedPassword);
			h.Until(() => !ls.gameObject.activeSelf, "the editor past the log-in");
			h.Frames(1f); // the statistics and the inbox that the log-in loads

			// The same author signs in on another machine: this editor's session key is no longer the server's.
			var cc = ComicServer.instance.CC;
			// The SignIn command is encrypted with the client's default-key method and sent as
			// form field e, with p set to "0", straight to the server's /socket.
			var form = new Dictionary<string, string> { ["e"] = cc.EncryptP_DefaultKey("{\"Command\":\"SignIn\",\"Username\":\"author01\",\"Password\":\"password01\"}", 0), ["p"] = "0" };
			using (var http = new HttpClient())
				Assert.True(http.PostAsync(h.Url + "/socket", new FormUrlEncodedContent(form)).Result.IsSuccessStatusCode);

			// Opening the mail system makes the editor call the server, and the answer brings up
			// the dual-login prompt with OK and NO.
			h.Do("call ProjectManager.MailSys.OpenMailSystem");
			h.Until(() => Message == "Dual Login" && MessageSystem.Instance.BtnOK.gameObject.activeSelf && MessageSystem.Instance.BtnNO.gameObject.activeSelf, "the dual-login prompt");
			// Confirming restarts the scene: the old LoginSystem is gone, the log-in form shows,
			// and the UID and saved password are cleared.
			h.Do("call MessageSystem.ClickConfimation true");
			h.Frames(0.5f);
			Assert.True(ls == null);
			Assert.True(LS.gameObject.activeSelf);
			Assert.Equal(LoginSystem.Mode.LOGIN, LS.CurMode);
			Assert.Equal("", ComicServer.s_UID);
			Assert.Equal("", PrefData.GetString(SaveStringsOptions.User_Password));
		}
	}
}
