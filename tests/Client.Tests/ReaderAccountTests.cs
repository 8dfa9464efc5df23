/*
 * Runs the reader program's account flows end to end: each test builds the reader scene against a
 * fresh Harness backend, drives screens through the player's command language with Do and Fill,
 * and waits on game state with Until. Results are checked on both sides: the client's PrefData and
 * ComicServer values, and the backend's stored users read back with Harness.User. The static
 * helpers keep no state between tests. Guide brings the first-use guide to its third page,
 * Language confirms a language button, Fill sets text fields in pairs, and Mail reads the codes
 * the backend wrote to its mail log.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The reader's first use and accounts: the trial account, sign-up, log-in, email activation, a forgotten password,
/// the side panel's account buttons, and the messages for wrong entries. Server state is read from its files.
/// </summary>
public class ReaderAccountTests
{
	// The first-use guide from the start to its third page (sign up / log in / try it).
	static FirstUsingGuide Guide(Harness h)
	{
		// One second of game time runs before the NextPage calls so the scene's start-up frames
		// have passed; the guide is then two pages further on.
		h.Frames(1f);
		h.Do("call FirstUsingGuide.NextPage");
		h.Do("call FirstUsingGuide.NextPage");
		// The guide comes from the OpeningPanel rather than a search by type, so a later check can
		// compare it with the panel's current guide and detect a restart.
		return OpeningPanel.Instance.FirstUsingGuidePanel;
	}

	static void Home(Harness h, string after)
	{
		// ReaderHome waits until the seeded series 1 is among the hot ones and the opening panel
		// is hidden; the after text only names the wait in a timeout message.
		Assert.True(h.ReaderHome("the home screen after " + after).gameObject.activeInHierarchy);
	}

	// The language page's button i (0 en-us, 3 ja-jp), then its confirm.
	static void Language(Harness h, int i)
	{
		// The button is named by its index in the command path; SetUserInfo_Language then sends
		// the choice, which the tests read back from PrefData and from the stored user.
		h.Do("call FirstUsingGuide.SetLanguage FirstUsingGuide.LanguageBtns." + i);
		h.Do("call FirstUsingGuide.SetUserInfo_Language");
	}

	static void Fill(Harness h, params string[] fieldsAndValues)
	{
		// The arguments come in pairs of field path and value, so "A","x","B","y" runs set A.text
		// "x" and then set B.text "y". Values are quoted, as with the empty username and the
		// two-word name the tests fill in.
		for (int i = 0; i < fieldsAndValues.Length; i += 2) h.Do("set " + fieldsAndValues[i] + ".text \"" + fieldsAndValues[i + 1] + "\"");
	}

	// The codes and one-time passwords the backend mailed to a user, oldest first.
	static string[] Mail(Harness h, string user)
	{
		string log = Path.Combine(h.Dir, "server", "mail.log");
		// Keeps lines holding " for NAME " and takes the text after the last ": " as the code. A
		// missing log gives an empty array, so Until can poll before the first mail arrives.
		return File.Exists(log) ? File.ReadAllLines(log).Where(l => l.Contains(" for " + user + " ")).Select(l => l.Substring(l.LastIndexOf(": ") + 2)).ToArray() : new string[0];
	}

	[Fact]
	public void LogInOpensTheHomeScreen()
	{
		// A fresh backend on its own port and a newly built reader scene; disposing the harness
		// resets the engine.
		using (var h = new Harness("reader"))
		{
			FirstUsingGuide g = Guide(h);
			h.Do("call FirstUsingGuide.ShowLogin");
			Fill(h, "FirstUsingGuide.Input_Login_Username", "author01", "FirstUsingGuide.Input_Login_Password", "password01");
			h.Do("call FirstUsingGuide.Login");
			Home(h, "logging in");
			// The seeded author has UID "1", and a log-in stores the username and the author flag
			// in PrefData.
			Assert.Equal("1", ComicServer.s_UID);
			Assert.Equal("author01", PrefData.GetString(SaveStringsOptions.User_Username));
			Assert.True(PrefData.IsAuthor);
		}
	}

	[Fact]
	public void LogInPanelLogsInWithTheEnteredAccount()
	{
		using (var h = new Harness("reader"))
		{
			// The log-in panel is used directly, without walking the guide's pages.
			h.Frames(1f);
			Fill(h, "LoginInfoPage.Username", "author01", "LoginInfoPage.Password", "password01");
			h.Do("call LoginInfoPage.Login");
			Home(h, "the log-in panel");
			Assert.Equal("1", ComicServer.s_UID);
		}
	}

	[Fact]
	public void LogInPanelNewUserMakesATrialAccount()
	{
		using (var h = new Harness("reader"))
		{
			h.Frames(1f);
			h.Do("call LoginInfoPage.NewUser");
			Home(h, "the log-in panel's new user");
			string name = PrefData.GetString(SaveStringsOptions.User_Username);
			// The trial account's generated username is written back into the panel's field, and
			// the backend stores it under the UID the client holds.
			Assert.Equal(name, Harness.Find<LoginInfoPage>().Username.text);
			Assert.Equal(ComicServer.s_UID, (string)h.User(name)["UID"]);
		}
	}

	[Fact]
	public void SignUpWithEmailIsActivatedWithTheResentCode()
	{
		using (var h = new Harness("reader"))
		{
			FirstUsingGuide g = Guide(h);
			h.Do("call FirstUsingGuide.ShowSignUp");
			Fill(h, "FirstUsingGuide.Input_SignUp_Username", "reader0003", "FirstUsingGuide.Input_SignUp_Password", "secret999",
				"FirstUsingGuide.Input_SignUp_Name", "Reader", "FirstUsingGuide.Input_SignUp_Email", "reader3@example.com");
			h.Do("call FirstUsingGuide.SignUp");
			ExtraInfoManager x = OpeningPanel.Instance.ExtraInfoManager;
			h.Until(() => x.gameObject.activeSelf, "the activation page");
			Assert.Equal("An activation code has been sent to reader3@example.com", x.EmailInfo.text);
			// Before activation the account already exists on the backend, with Active false.
			Assert.False((bool)h.User("reader0003")["Active"]);

			// More than ten seconds of game time pass before the resend and again before the code
			// is entered.
			h.Frames(10.5f);
			h.Do("call ExtraInfoManager.ResendCAPCHA");
			h.Until(() => Mail(h, "reader0003").Length == 2, "the code sent again");
			h.Frames(10.5f);
			// Index 1 is the resent code, the second mail for this user, so activation succeeds
			// with the newer code.
			Fill(h, "ExtraInfoManager.AuthCode", Mail(h, "reader0003")[1]);
			h.Do("call ExtraInfoManager.Input");
			// Once activated, the guide moves on to page index 3, the language page.
			h.Until(() => !x.gameObject.activeSelf && g.PageIndex == 3, "the language page after activation");
			Assert.True((bool)h.User("reader0003")["Active"]);
			Assert.Equal("reader3@example.com", (string)h.User("reader0003")["Email"]);
			Assert.Equal(ComicServer.s_UID, (string)h.User("reader0003")["UID"]);
			Language(h, 3);
			Home(h, "signing up");
			// Button 3 leaves ja-jp both on the backend and in PrefData.
			Assert.Equal("ja-jp", (string)h.User("reader0003")["Language"]);
			Assert.Equal("ja-jp", PrefData.GetString(SaveStringsOptions.User_Language));
		}
	}

	[Fact]
	public void TrialAccountSignUpWithEmailIsConfirmedWithTheCode()
	{
		using (var h = new Harness("reader"))
		{
			FirstUsingGuide g = Guide(h);
			h.Do("call FirstUsingGuide.NewUser");
			h.Until(() => g.PageIndex == 3 && PrefData.GetString(SaveStringsOptions.User_Name) == "GUEST", "the trial account");
			string trial = PrefData.GetString(SaveStringsOptions.User_Username), uid = ComicServer.s_UID;
			// A trial account has the client name "GUEST", and the backend stores its password as
			// "TEMP".
			Assert.Equal("TEMP", (string)h.User(trial)["Password"]);
			Language(h, 0);
			Home(h, "the trial account");
			h.Do("call SidePanelManager.GotoSignUp");
			Assert.True(g.SignUpPage.activeInHierarchy);
			Fill(h, "FirstUsingGuide.Input_SignUp_Username", "reader0004", "FirstUsingGuide.Input_SignUp_Password", "secret999",
				"FirstUsingGuide.Input_SignUp_Name", "Reader", "FirstUsingGuide.Input_SignUp_Email", "reader4@example.com");
			h.Do("call FirstUsingGuide.SignUp");
			ExtraInfoManager x = OpeningPanel.Instance.ExtraInfoManager;
			// The code is mailed under the trial username and not under reader0004, and the
			// activation page is in its Register mode.
			h.Until(() => x.gameObject.activeSelf && Mail(h, trial).Length == 1, "the activation page");
			Assert.True(x.Register);
			h.Frames(10.5f);
			Fill(h, "ExtraInfoManager.AuthCode", Mail(h, trial)[0]);
			h.Do("call ExtraInfoManager.Input");
			h.Until(() => !OpeningPanel.Instance.gameObject.activeSelf && PrefData.GetString(SaveStringsOptions.User_Username) == "reader0004", "the confirmed account");
			JObject u = h.User("reader0004");
			Assert.Equal("reader4@example.com", (string)u["Email"]);
			Assert.Equal("secret999", (string)u["Password"]);
			Assert.Equal("Reader", (string)u["Fullname"]);
			Assert.Equal(uid, (string)u["UID"]);
			// The new account keeps the trial account's UID and the trial user is gone, so the
			// sign-up renames the account instead of adding a second one.
			Assert.Null(h.User(trial));
		}
	}

	[Fact]
	public void ForgottenPasswordIsMailedThenResetAtLogIn()
	{
		using (var h = new Harness("reader"))
		{
			FirstUsingGuide g = Guide(h);
			h.Do("call FirstUsingGuide.ShowLogin");
			h.Do("call FirstUsingGuide.GotoForgetPassword");
			ForgotPasswordManager f = OpeningPanel.Instance.ForgotPasswordManager;
			// The forgotten-password panel takes the log-in page's place.
			Assert.True(f.gameObject.activeSelf && !g.LoginPage.activeSelf);
			Fill(h, "ForgotPasswordManager.Input_Username", "author01", "ForgotPasswordManager.Input_Email", "someone@example.com");
			h.Do("call ForgotPasswordManager.SendNewPassword");
			// A username with an email that does not match gives the no-match text; the second try
			// with the matching email succeeds.
			h.Until(() => f.Info.text == "No account matches this username and email.", "the no-match message");
			Fill(h, "ForgotPasswordManager.Input_Email", "author01@example.com");
			h.Do("call ForgotPasswordManager.SendNewPassword");
			h.Until(() => g.LoginPage.activeSelf, "the log-in page again");
			Assert.Equal("A new password has been sent to author01@example.com", g.Info_Login.text);
			// Back on the log-in page, the message names the email and the username is already
			// filled in.
			Assert.Equal("author01", g.Input_Login_Username.text);

			// Single holds because the only mail for author01 in this test is the new password;
			// logging in with it opens the reset dialog instead of the home screen.
			Fill(h, "FirstUsingGuide.Input_Login_Password", Mail(h, "author01").Single());
			h.Do("call FirstUsingGuide.Login");
			ResetPasswordManager r = OpeningPanel.Instance.ResetPasswordManager;
			h.Until(() => r.gameObject.activeSelf, "the new password dialog");
			Fill(h, "ResetPasswordManager.Input_Password", "newpass01", "ResetPasswordManager.Input_Confirm", "newpass02");
			h.Do("call ResetPasswordManager.ResetPassword");
			// The mismatch message is asserted right after the call, with no Until.
			Assert.Equal("The passwords do not match.", r.Info.text);
			Fill(h, "ResetPasswordManager.Input_Confirm", "newpass01");
			h.Do("call ResetPasswordManager.ResetPassword");
			Home(h, "the new password");
			// The backend now stores the new password, and the log-in goes on to the home screen.
			Assert.Equal("newpass01", (string)h.User("author01")["Password"]);
		}
	}

	[Fact]
	public void SidePanelRegisterNamesTheTrialAccount()
	{
		using (var h = new Harness("reader"))
		{
			FirstUsingGuide g = Guide(h);
			h.Do("call FirstUsingGuide.NewUser");
			h.Until(() => g.PageIndex == 3 && PrefData.GetString(SaveStringsOptions.User_Name) == "GUEST", "the trial account");
			Language(h, 0);
			Home(h, "the trial account");
			Fill(h, "SidePanelManager.InputUsername", "reader0005", "SidePanelManager.InputPassword", "secret999", "SidePanelManager.InputName", "Side Reader");
			h.Do("call SidePanelManager.Register");
			// Register on the side panel names the trial account: the new username and password go
			// to PrefData, and the stored user keeps the same UID.
			h.Until(() => PrefData.GetString(SaveStringsOptions.User_Username) == "reader0005", "the registered account");
			Assert.Equal("secret999", PrefData.GetString(SaveStringsOptions.User_Password));
			Assert.Equal("Side Reader", (string)h.User("reader0005")["Fullname"]);
			Assert.Equal(ComicServer.s_UID, (string)h.User("reader0005")["UID"]);
		}
	}

	[Fact]
	public void SidePanelAccountButtonsOpenTheGuidesPages()
	{
		using (var h = new Harness("reader"))
		{
			FirstUsingGuide g = Guide(h);
			h.Do("call FirstUsingGuide.ShowLogin");
			Fill(h, "FirstUsingGuide.Input_Login_Username", "author01", "FirstUsingGuide.Input_Login_Password", "password01");
			h.Do("call FirstUsingGuide.Login");
			Home(h, "logging in");

			h.Do("call SidePanelManager.SignOut");
			// Signing out reopens the opening panel on the guide's third page, not on its log-in
			// page.
			Assert.True(OpeningPanel.Instance.gameObject.activeSelf && g.Pages[2].activeSelf && !g.LoginPage.activeSelf);
			h.Do("call SidePanelManager.GotoLogin"); // signs out as well (FeatureMode): the guide's third page stays
			Assert.True(g.Pages[2].activeSelf && !g.LoginPage.activeSelf);
			h.Do("call SidePanelManager.GotoSignUp");
			Assert.True(g.SignUpPage.activeSelf && !g.LoginPage.activeSelf);
			h.Do("call SidePanelManager.GotoLanguageSelect");
			// Language selection opens page index 3 and sets RestartAfterSwitchLanguage.
			Assert.True(g.Pages[3].activeSelf && !g.SignUpPage.activeSelf && g.RestartAfterSwitchLanguage);

			Language(h, 1);
			// A restart shows as the OpeningPanel holding a different guide from g; button 1
			// stores zh-tw.
			h.Until(() => (string)h.User("author01")["Language"] == "zh-tw" && OpeningPanel.Instance.FirstUsingGuidePanel != g, "the language kept and the reader restarted");
			Assert.Equal("zh-tw", PrefData.GetString(SaveStringsOptions.User_Language));
		}
	}

	[Fact]
	public void WrongEntriesShowTheirMessages()
	{
		using (var h = new Harness("reader"))
		{
			FirstUsingGuide g = Guide(h);
			h.Do("call FirstUsingGuide.ShowLogin");
			Fill(h, "FirstUsingGuide.Input_Login_Username", "author01", "FirstUsingGuide.Input_Login_Password", "wrongpass1");
			h.Do("call FirstUsingGuide.Login");
			// The wrong-password message waits for the backend, but the short-username message is
			// asserted at once.
			h.Until(() => g.Info_Login.text == "Error: Wrong password", "the wrong password message");
			Fill(h, "FirstUsingGuide.Input_Login_Username", "");
			h.Do("call FirstUsingGuide.Login");
			Assert.Equal("The username must have at least 8 characters.", g.Info_Login.text);

			h.Do("call FirstUsingGuide.ShowSignUp");
			Fill(h, "FirstUsingGuide.Input_SignUp_Username", "author01", "FirstUsingGuide.Input_SignUp_Password", "secret999",
				"FirstUsingGuide.Input_SignUp_Name", "Reader", "FirstUsingGuide.Input_SignUp_Email", "not-an-email");
			h.Do("call FirstUsingGuide.SignUp");
			// An invalid email is reported at once, while the taken username needs the backend's
			// reply.
			Assert.Equal("Please enter a valid email address.", g.Info_SignUp.text);
			Fill(h, "FirstUsingGuide.Input_SignUp_Email", "reader6@example.com");
			h.Do("call FirstUsingGuide.SignUp");
			h.Until(() => g.Info_SignUp.text == "This username is already registered.", "the taken name message");

			Fill(h, "FirstUsingGuide.Input_SignUp_Username", "reader0006");
			h.Do("call FirstUsingGuide.SignUp");
			ExtraInfoManager x = OpeningPanel.Instance.ExtraInfoManager;
			h.Until(() => x.gameObject.activeSelf, "the activation page");
			h.Frames(10.5f);
			// A code that was never mailed; Close then returns to the guide's third page, and the
			// account stays inactive.
			Fill(h, "ExtraInfoManager.AuthCode", "000000");
			h.Do("call ExtraInfoManager.Input");
			h.Until(() => x.EmailInfo.text == "The code or the email does not match.", "the wrong code message");
			h.Do("call ExtraInfoManager.Close");
			Assert.True(!x.gameObject.activeSelf && g.Pages[2].activeSelf);
			Assert.False((bool)h.User("reader0006")["Active"]);
		}
	}
}
