/*
 * Runs the first-use onboarding screens and the account flows behind them: a row of guide pages
 * shown one at a time by PageIndex, a login panel, a sign-up panel, and coroutines that call
 * ComicServer to create trial, typed or social accounts and sign them in. Every server step hands
 * its JsonData reply to a callback that fills a local variable, and the coroutine reads that
 * variable only after the yielded server call has finished. It then compares "Status" with
 * "Success" and uses "Message" to choose between branches. When a login completes, the credentials
 * are written to PrefData and AccountManager, and GetFlagRecord reloads the user's follow,
 * subscribe, favorite and like lists. The flow then either moves the guide to page index 3 or
 * hides the opening panel. A language is picked with SetLanguage and sent to the server by
 * SetUserInfo_Language, which then reapplies the scene's localization components and either
 * reloads scene 0 or logs in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class FirstUsingGuide : MonoBehaviour
{
	/// <summary>
	/// Guide pages. ShowPage keeps only the entry at PageIndex active. Index 2 may have its social
	/// buttons hidden, and index 3 may be skipped in China mode.
	/// </summary>
	public List<GameObject> Pages;

	/// <summary>
	/// Zero-based index into Pages. NextPage raises it with no upper bound, so an index at or past
	/// Pages.Count matches no entry and ShowPage hides every page.
	/// </summary>
	public int PageIndex;

	public GameObject LoginPage;

	public GameObject SignUpPage;

	public GameObject Inputs;

	public CustomInputField Input_Login_Username;

	public CustomInputField Input_Login_Password;

	public UnityEngine.UI.Text Info_Login;

	public CustomInputField Input_SignUp_Username;

	public CustomInputField Input_SignUp_Password;

	public CustomInputField Input_SignUp_Name;

	public CustomInputField Input_SignUp_Email;

	public UnityEngine.UI.Text Info_SignUp;

	/// <summary>
	/// Holds the BtnString of the button last chosen in SetLanguage. While it is null or empty,
	/// SetUserInfo_Language does nothing.
	/// </summary>
	public string SelectedLanguage;

	/// <summary>
	/// Hidden in Start whenever a username is already saved in PrefData.
	/// </summary>
	public Button BtnFirstPageNext;

	public UnityEngine.UI.Text Page3_Btn_SignUp;

	public UnityEngine.UI.Text Page3_Btn_Login;

	public UnityEngine.UI.Text Page3_Btn_Trial;

	/// <summary>
	/// Buttons compared by reference in SetLanguage. Entry 0 is also used by ShowPage to force the
	/// simplified-Chinese choice.
	/// </summary>
	public List<ButtonBase> LanguageBtns;

	/// <summary>
	/// Checked at the end of RunSetUserInfo_Language. When true, scene 0 is reloaded instead of
	/// logging in directly.
	/// </summary>
	public bool RestartAfterSwitchLanguage;

	/// <summary>
	/// Optional. Update writes to it only when it has been assigned.
	/// </summary>
	public UnityEngine.UI.Text LanguageText;

	/// <summary>
	/// Sets EditorCore.Language from the device language and relabels the three page-3 buttons
	/// (sign up, log in, trial) from the localized string table.
	/// </summary>
	private void Start()
	{
		// A saved username means an account already exists on this device, so the first page's
		// Next button is removed.
		if (!string.IsNullOrEmpty(PrefData.GetString(SaveStringsOptions.User_Username)))
		{
			BtnFirstPageNext.gameObject.SetActive(value: false);
		}
		// Traditional Chinese, Taiwanese and generic Chinese all map to the same "CHT" code. Every
		// branch sets the same three texts, and only the Thai branch switches them to Font_Thai.
		if (Application.systemLanguage == SystemLanguage.ChineseTraditional || Application.systemLanguage == SystemLanguage.Taiwanese || Application.systemLanguage == SystemLanguage.Chinese)
		{
			EditorCore.Language = "CHT";
			Page3_Btn_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_SignUp");
			Page3_Btn_SignUp.font = LanguageManager.Instance.Font_Normal;
			Page3_Btn_Login.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Login");
			Page3_Btn_Login.font = LanguageManager.Instance.Font_Normal;
			Page3_Btn_Trial.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Trial");
			Page3_Btn_Trial.font = LanguageManager.Instance.Font_Normal;
		}
		else if (Application.systemLanguage == SystemLanguage.Japanese)
		{
			EditorCore.Language = "JPN";
			Page3_Btn_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_SignUp");
			Page3_Btn_SignUp.font = LanguageManager.Instance.Font_Normal;
			Page3_Btn_Login.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Login");
			Page3_Btn_Login.font = LanguageManager.Instance.Font_Normal;
			Page3_Btn_Trial.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Trial");
			Page3_Btn_Trial.font = LanguageManager.Instance.Font_Normal;
		}
		else if (Application.systemLanguage == SystemLanguage.English)
		{
			EditorCore.Language = "ENG";
			Page3_Btn_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_SignUp");
			Page3_Btn_SignUp.font = LanguageManager.Instance.Font_Normal;
			Page3_Btn_Login.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Login");
			Page3_Btn_Login.font = LanguageManager.Instance.Font_Normal;
			Page3_Btn_Trial.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Trial");
			Page3_Btn_Trial.font = LanguageManager.Instance.Font_Normal;
		}
		else if (Application.systemLanguage == SystemLanguage.Thai)
		{
			EditorCore.Language = "THA";
			Page3_Btn_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_SignUp");
			Page3_Btn_SignUp.font = LanguageManager.Instance.Font_Thai;
			Page3_Btn_Login.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Login");
			Page3_Btn_Login.font = LanguageManager.Instance.Font_Thai;
			Page3_Btn_Trial.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Trial");
			Page3_Btn_Trial.font = LanguageManager.Instance.Font_Thai;
		}
		else if (Application.systemLanguage == SystemLanguage.Korean)
		{
			EditorCore.Language = "KOR";
			Page3_Btn_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_SignUp");
			Page3_Btn_SignUp.font = LanguageManager.Instance.Font_Normal;
			Page3_Btn_Login.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Login");
			Page3_Btn_Login.font = LanguageManager.Instance.Font_Normal;
			Page3_Btn_Trial.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Trial");
			Page3_Btn_Trial.font = LanguageManager.Instance.Font_Normal;
		}
		else
		{
			// Any device language that is not listed returns here. EditorCore.Language, the button
			// texts and the fonts keep whatever values they already had.
			if (Application.systemLanguage != SystemLanguage.French)
			{
				return;
			}
			EditorCore.Language = "FRA";
			Page3_Btn_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_SignUp");
			Page3_Btn_SignUp.font = LanguageManager.Instance.Font_Normal;
			Page3_Btn_Login.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Login");
			Page3_Btn_Login.font = LanguageManager.Instance.Font_Normal;
			Page3_Btn_Trial.text = LanguageManager.Instance.GetLocalizedString_String("Login_Btn_Trial");
			Page3_Btn_Trial.font = LanguageManager.Instance.Font_Normal;
		}
	}

	/// <summary>
	/// Rebuilds the label every frame as the system language name, "::", and the string
	/// EditorCore.LanguageStringForServer returns for that name.
	/// </summary>
	private void Update()
	{
		if (LanguageText != null)
		{
			LanguageText.text = Application.systemLanguage.ToString() + "::" + EditorCore.LanguageStringForServer(Application.systemLanguage.ToString());
		}
	}

	/// <summary>
	/// Activates Pages[PageIndex] and deactivates every other page. The special handling for
	/// indices 3 and 2 runs only on the page being shown.
	/// </summary>
	public void ShowPage()
	{
		for (int i = 0; i < Pages.Count; i++)
		{
			if (i == PageIndex)
			{
				Pages[i].gameObject.SetActive(value: true);
				// In China mode page 3 is switched off again right away. Entry 0 of the language
				// buttons is rewritten to "zh-cn", selected, and sent to the server, so the
				// language-choice step is bypassed.
				if (i == 3 && ComicServer.instance.ForceToChina)
				{
					Pages[i].gameObject.SetActive(value: false);
					// This overwrites the button's own BtnString. Any later selection of that
					// button also yields "zh-cn".
					LanguageBtns[0].BtnString = "zh-cn";
					SetLanguage(LanguageBtns[0]);
					SetUserInfo_Language();
				}
				// Outside FeatureMode the two social-login buttons on page 3 are hidden. They are
				// found by absolute hierarchy path, and the null-conditional call skips any button
				// that is missing.
				if (i == 2 && !ComicServer.instance.FeatureMode)
				{
					GameObject.Find("/OpeningCanvas/OpeningPanel/FirstUsing/Page3/Btn_Facebook")?.SetActive(value: false);
					GameObject.Find("/OpeningCanvas/OpeningPanel/FirstUsing/Page3/Btn_Twitter")?.SetActive(value: false);
				}
			}
			else
			{
				Pages[i].gameObject.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// Deactivates every guide page. ShowLogin and ShowSignUp call it so that only their own panel
	/// remains visible.
	/// </summary>
	public void HideAllPages()
	{
		for (int i = 0; i < Pages.Count; i++)
		{
			Pages[i].gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Moves forward one page. For example, index 1 becomes 2, and the social-button check in
	/// ShowPage then runs.
	/// </summary>
	public void NextPage()
	{
		PageIndex++;
		ShowPage();
	}

	/// <summary>
	/// With a stored password, the user is treated as already set up, and the whole opening panel
	/// plus this guide are closed. Otherwise the guide returns to index 2, the third page, and both
	/// forms are hidden.
	/// </summary>
	public void BackToThirdPage()
	{
		if (!string.IsNullOrEmpty(PrefData.Password))
		{
			SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(value: false);
			base.gameObject.SetActive(value: false);
			LoginPage.SetActive(value: false);
			SignUpPage.SetActive(value: false);
		}
		else
		{
			PageIndex = 2;
			ShowPage();
			LoginPage.SetActive(value: false);
			SignUpPage.SetActive(value: false);
		}
	}

	/// <summary>
	/// Shows the login form with a cleared message. Outside FeatureMode the forgot-password button
	/// is removed by hierarchy path, and then the guide pages are hidden.
	/// </summary>
	public void ShowLogin()
	{
		LoginPage.SetActive(value: true);
		SignUpPage.SetActive(value: false);
		Info_Login.text = string.Empty;
		if (!ComicServer.instance.FeatureMode)
		{
			GameObject.Find("/OpeningCanvas/OpeningPanel/FirstUsing/Login/LoginInput/Btn_ForgotPassword")?.SetActive(value: false);
		}
		HideAllPages();
	}

	/// <summary>
	/// Hands the login to the FacebookComboManager on the object named FacebookEventListener.
	/// GameObject.Find's result is used without a null check, so that object must exist in the
	/// scene.
	/// </summary>
	public void LoginWithFB()
	{
		UnityEngine.Debug.Log("Start LoginWithFB ");
		GameObject.Find("FacebookEventListener").GetComponent<FacebookComboManager>().LoginWithReadPermissions();
	}

	/// <summary>
	/// Uses the same FacebookEventListener object as LoginWithFB, but calls its Twitter login.
	/// </summary>
	public void LoginWithTwitter()
	{
		UnityEngine.Debug.Log("Start LoginWithTwitter ");
		GameObject.Find("FacebookEventListener").GetComponent<FacebookComboManager>().loginTwitter();
	}

	/// <summary>
	/// Shows the sign-up form. Outside FeatureMode the email field's parent row is hidden, and
	/// SignUp then skips all email checks because the field is no longer active in the hierarchy.
	/// </summary>
	public void ShowSignUp()
	{
		SignUpPage.SetActive(value: true);
		Info_SignUp.text = string.Empty;
		LoginPage.SetActive(value: false);
		if (!ComicServer.instance.FeatureMode)
		{
			Input_SignUp_Email.transform.parent.gameObject.SetActive(value: false);
		}
		HideAllPages();
	}

	/// <summary>
	/// When the saved password is "TEMP" and ComicServer has a UID, the trial account written by
	/// RunNewUser is reused and the opening panel is closed. Any other state starts the creation of
	/// a new trial account.
	/// </summary>
	public void NewUser()
	{
		if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP" && !string.IsNullOrEmpty(ComicServer.s_UID))
		{
			SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(value: false);
		}
		else
		{
			StartCoroutine(RunNewUser());
		}
	}

	/// <summary>
	/// Creates a trial account in sequence: random account name, country lookup, SignUp, SignIn,
	/// then registration of the display name "GUEST", all with the password "TEMP". Each failing
	/// step ends the loading indicator and shows that step's Message in Info_SignUp. Success
	/// persists the credentials, loads flag records and moves to page index 3.
	/// </summary>
	public IEnumerator RunNewUser()
	{
		JsonData result = new JsonData();
		JsonData result2 = new JsonData();
		string Acc = ComicServer.instance.AccountManagerOnClient.CreateRandomAcc();
		string CountryCode = string.Empty;
		PanelManager.Instance.ClientLoadingObj.StartLoading();
		if (!ComicServer.instance.ForceToChina)
		{
			// Country lookup is skipped in China mode, leaving CountryCode empty. GetCountry's
			// reply is upper-cased, so a lowercase code such as "jp" is stored as "JP".
			yield return StartCoroutine(ComicServer.instance.GetCountry(delegate(string value)
			{
				CountryCode = value;
			}));
			CountryCode = CountryCode.ToUpper();
		}
		// Stored even when empty. RunSetUserInfo_Language later reads this value to send the
		// country to the server.
		PrefData.SetString(SaveStringsOptions.User_CountryCode, CountryCode);
		// The generated name is also the username, the fixed literal goes in the email position,
		// and the password is "TEMP".
		yield return StartCoroutine(ComicServer.instance.SignUp(Acc, "TEMP", "aniComic@Trial", delegate(JsonData value)
		{
			result = value;
		}));
		if (result["Status"].ToString() == "Success")
		{
			Info_SignUp.text = string.Empty;
			yield return StartCoroutine(ComicServer.instance.SignIn(Acc, "TEMP", delegate(JsonData value)
			{
				result2 = value;
			}));
			if (result2["Status"].ToString() == "Success")
			{
				yield return StartCoroutine(ComicServer.instance.SetUserInfo_Register(Acc, "TEMP", "GUEST", delegate(JsonData value)
				{
					result2 = value;
				}));
				// result2 has been overwritten by the registration reply, so this checks the name
				// registration and no longer the sign-in.
				if (result2["Status"].ToString() == "Success")
				{
					// Saved to PrefData, mirrored into the sign-up fields and copied into
					// AccountManager, so later code and NewUser can find the trial credentials.
					PrefData.SetString(SaveStringsOptions.User_Username, Acc);
					PrefData.SetString(SaveStringsOptions.User_Password, "TEMP");
					PrefData.SetString(SaveStringsOptions.User_Name, "GUEST");
					Input_SignUp_Username.text = PrefData.GetString(SaveStringsOptions.User_Username);
					Input_SignUp_Password.text = "TEMP";
					AccountManager.Username = Acc;
					AccountManager.Password = "TEMP";
					AccountManager.Instance.DontHaveAccount = false;
					yield return StartCoroutine(GetFlagRecord());
					// In China mode the city comes from an IP lookup and is sent to the server. It
					// is then saved locally whatever the server replies.
					if (ComicServer.instance.ForceToChina)
					{
						string ChinaCity = string.Empty;
						CountryCode = "CN";
						yield return StartCoroutine(ComicServer.AddressTool.GetAddressFromIP(delegate(string value)
						{
							ChinaCity = value;
						}));
						UnityEngine.Debug.Log("Got City : " + ChinaCity);
						JsonData SetCityResult = new JsonData();
						yield return StartCoroutine(ComicServer.instance.SetRegistryData_User_City(ChinaCity, delegate(JsonData value)
						{
							SetCityResult = value;
						}));
						PrefData.SetString(SaveStringsOptions.User_City, ChinaCity);
					}
					// Page index 3 is the step after the account exists. In China mode ShowPage
					// hides it again and sends the forced language.
					PageIndex = 3;
					ShowPage();
					PageIndex = 3;
					ShowPage();
					PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
				}
				else
				{
					PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
					Info_SignUp.text = result2["Message"].ToString();
				}
			}
			else
			{
				PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
				Info_SignUp.text = result2["Message"].ToString();
			}
		}
		else
		{
			PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
			Info_SignUp.text = result["Message"].ToString();
		}
	}

	/// <summary>
	/// Signs up or signs in a social-network account. The account name becomes "social_" + Social +
	/// "_" + Acc, for example Social "tw" and Acc "42" give "social_tw_42", and the same string
	/// serves as the password. A new account gets its display name registered and moves to page 3.
	/// The two recognised "Failed" messages sign in to the existing account, take its language from
	/// the server and close the opening panel.
	/// </summary>
	public IEnumerator RunNewUser_Social(string Acc, string Name, string Social)
	{
		JsonData result = new JsonData();
		JsonData result2 = new JsonData();
		Acc = "social_" + Social + "_" + Acc;
		string CountryCode = string.Empty;
		PanelManager.Instance.ClientLoadingObj.StartLoading();
		if (!ComicServer.instance.ForceToChina)
		{
			yield return StartCoroutine(ComicServer.instance.GetCountry(delegate(string value)
			{
				CountryCode = value;
			}));
			CountryCode = CountryCode.ToUpper();
		}
		PrefData.SetString(SaveStringsOptions.User_CountryCode, CountryCode);
		// The email argument is a fixed prefix joined with Social, so each social network gets its
		// own value.
		yield return StartCoroutine(ComicServer.instance.SignUp(Acc, Acc, "aniComic@" + Social, delegate(JsonData value)
		{
			result = value;
		}));
		if (result["Status"].ToString() == "Success")
		{
			Info_SignUp.text = string.Empty;
			yield return StartCoroutine(ComicServer.instance.SignIn(Acc, Acc, delegate(JsonData value)
			{
				result2 = value;
			}));
			if (result2["Status"].ToString() == "Success")
			{
				// The display name from the social network is registered in place of the "GUEST"
				// name used for trials.
				yield return StartCoroutine(ComicServer.instance.SetUserInfo_Register_Social(Acc, Name, delegate(JsonData value)
				{
					result2 = value;
				}));
				if (result2["Status"].ToString() == "Success")
				{
					PrefData.SetString(SaveStringsOptions.User_Username, Acc);
					PrefData.SetString(SaveStringsOptions.User_Password, Acc);
					PrefData.SetString(SaveStringsOptions.User_Name, Name);
					Input_SignUp_Username.text = PrefData.GetString(SaveStringsOptions.User_Username);
					Input_SignUp_Password.text = Acc;
					AccountManager.Username = Acc;
					AccountManager.Password = Acc;
					AccountManager.Instance.DontHaveAccount = false;
					yield return StartCoroutine(GetFlagRecord());
					if (ComicServer.instance.ForceToChina)
					{
						string ChinaCity = string.Empty;
						CountryCode = "CN";
						yield return StartCoroutine(ComicServer.AddressTool.GetAddressFromIP(delegate(string value)
						{
							ChinaCity = value;
						}));
						UnityEngine.Debug.Log("Got City : " + ChinaCity);
						JsonData SetCityResult = new JsonData();
						yield return StartCoroutine(ComicServer.instance.SetRegistryData_User_City(ChinaCity, delegate(JsonData value)
						{
							SetCityResult = value;
						}));
						PrefData.SetString(SaveStringsOptions.User_City, ChinaCity);
					}
					PageIndex = 3;
					ShowPage();
					PageIndex = 3;
					ShowPage();
					// The client message overlay is hidden before the loading indicator ends, so a
					// prompt that opened for the social login does not stay on screen over page 3.
					ClientMessageManager.Instance.gameObject.SetActive(value: false);
					PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
				}
			}
			else if (result2["Message"].ToString() == string.Empty)
			{
				yield return StartCoroutine(ComicServer.instance.SignIn(Acc, Acc, delegate(JsonData value)
				{
					result2 = value;
				}));
			}
		}
		else if (result["Status"].ToString() == "Failed" && result["Message"].ToString() == "Info: User always registered")
		{
			UnityEngine.Debug.Log("Start Socail SignIn");
			yield return StartCoroutine(ComicServer.instance.SignIn(Acc, Acc, delegate(JsonData value)
			{
				result2 = value;
			}));
			if (result2["Status"].ToString() == "Success")
			{
				UnityEngine.Debug.Log("Socail SignIn Success");
				if (result2["Status"].ToString() == "Success")
				{
					PrefData.SetString(SaveStringsOptions.User_Username, Acc);
					PrefData.SetString(SaveStringsOptions.User_Password, Acc);
					PrefData.SetString(SaveStringsOptions.User_Name, Name);
					AccountManager.Username = Acc;
					AccountManager.Password = Acc;
					AccountManager.Instance.DontHaveAccount = false;
					yield return StartCoroutine(GetFlagRecord());
					// After sign-in the stored user language is fetched. The editor code and the
					// side panel are set from it, so an existing account keeps its earlier choice.
					yield return StartCoroutine(ComicServer.instance.GetUserInfo(delegate(JsonData value)
					{
						result2 = value;
					}));
					UnityEngine.Debug.Log(result2["Language"].ToString());
					// The server's language string is converted to the editor's code and written
					// to EditorCore, the editor instance and PrefData before ResetEditorLanguage
					// runs. The side panel is updated only in client builds.
					EditorCore.Language = EditorCore.LanguageStringForClient_Editor(result2["Language"].ToString());
					EditorCore.EC.UserLanguage = EditorCore.Language;
					PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.Language);
					EditorCore.ResetEditorLanguage();
					if (ComicServer.instance.isClient)
					{
						SidePanelManager.Instance.SetLanguage(result2["Language"].ToString());
					}
					LoginPage.gameObject.SetActive(value: false);
					AccountManager.Instance.DontHaveAccount = false;
					ComicServer.instance.AccountManagerOnClient.Login();
					SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(value: false);
					PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
				}
			}
		}
		else if (result["Status"].ToString() == "Failed" && result["Message"].ToString() == "Error: SocialNetwork account doesn't need activate")
		{
			UnityEngine.Debug.Log("Start Socail SignIn");
			yield return StartCoroutine(ComicServer.instance.SignIn(Acc, Acc, delegate(JsonData value)
			{
				result2 = value;
			}));
			if (result2["Status"].ToString() == "Success")
			{
				UnityEngine.Debug.Log("Socail SignIn Success");
				if (result2["Status"].ToString() == "Success")
				{
					PrefData.SetString(SaveStringsOptions.User_Username, Acc);
					PrefData.SetString(SaveStringsOptions.User_Password, Acc);
					PrefData.SetString(SaveStringsOptions.User_Name, Name);
					AccountManager.Username = Acc;
					AccountManager.Password = Acc;
					AccountManager.Instance.DontHaveAccount = false;
					yield return StartCoroutine(GetFlagRecord());
					yield return StartCoroutine(ComicServer.instance.GetUserInfo(delegate(JsonData value)
					{
						result2 = value;
					}));
					UnityEngine.Debug.Log(result2["Language"].ToString());
					EditorCore.Language = EditorCore.LanguageStringForClient_Editor(result2["Language"].ToString());
					EditorCore.EC.UserLanguage = EditorCore.Language;
					PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.Language);
					EditorCore.ResetEditorLanguage();
					if (ComicServer.instance.isClient)
					{
						SidePanelManager.Instance.SetLanguage(result2["Language"].ToString());
					}
					LoginPage.gameObject.SetActive(value: false);
					AccountManager.Instance.DontHaveAccount = false;
					ComicServer.instance.AccountManagerOnClient.Login();
					SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(value: false);
					PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
				}
			}
		}
	}

	/// <summary>
	/// Turns the current trial into a social account. It first tries to attach the social name and
	/// email to the account, and on success goes to page 3. Otherwise it signs in as the social
	/// account. If that fails with the email-activation message, it runs SignUp and SignIn and then
	/// logs in. Any other failure ends loading and shows the Message in Info_Login.
	/// </summary>
	public IEnumerator RunTrialToSocial(string Acc, string Name, string Social)
	{
		JsonData result = new JsonData();
		JsonData result2 = new JsonData();
		Acc = "social_" + Social + "_" + Acc;
		UnityEngine.Debug.Log("RunTrialToSocial");
		string CountryCode = string.Empty;
		PanelManager.Instance.ClientLoadingObj.StartLoading();
		if (!ComicServer.instance.ForceToChina)
		{
			yield return StartCoroutine(ComicServer.instance.GetCountry(delegate(string value)
			{
				CountryCode = value;
			}));
			CountryCode = CountryCode.ToUpper();
		}
		Info_SignUp.text = string.Empty;
		// Username and password are both the prefixed social account string, the display name is
		// Name, and the email is the fixed prefix joined with Social.
		yield return StartCoroutine(ComicServer.instance.SetUserInfo_Register_Email(Acc, Acc, Name, "aniComic@" + Social, delegate(JsonData value)
		{
			result2 = value;
		}));
		UnityEngine.Debug.Log(result2.ToJson());
		if (result2["Status"].ToString() == "Success")
		{
			PrefData.SetString(SaveStringsOptions.User_Username, Acc);
			PrefData.SetString(SaveStringsOptions.User_Password, Acc);
			PrefData.SetString(SaveStringsOptions.User_Name, Name);
			Input_SignUp_Username.text = PrefData.GetString(SaveStringsOptions.User_Username);
			Input_SignUp_Password.text = Acc;
			AccountManager.Username = Acc;
			AccountManager.Password = Acc;
			AccountManager.Instance.DontHaveAccount = false;
			yield return StartCoroutine(GetFlagRecord());
			if (ComicServer.instance.ForceToChina)
			{
				string ChinaCity = string.Empty;
				CountryCode = "CN";
				yield return StartCoroutine(ComicServer.AddressTool.GetAddressFromIP(delegate(string value)
				{
					ChinaCity = value;
				}));
				UnityEngine.Debug.Log("Got City : " + ChinaCity);
				JsonData SetCityResult = new JsonData();
				yield return StartCoroutine(ComicServer.instance.SetRegistryData_User_City(ChinaCity, delegate(JsonData value)
				{
					SetCityResult = value;
				}));
				PrefData.SetString(SaveStringsOptions.User_City, ChinaCity);
			}
			// The side menu is closed, the side panel is set to Top mode and the client message is
			// hidden, so the guide's page 3 is the visible screen.
			PageIndex = 3;
			ShowPage();
			PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
			TopPanelManager.Instance.HideSideMenu();
			SidePanelManager.Instance.SwitchMode(SidePanelManager.SidePanelMode.Top);
			ClientMessageManager.Instance.HideMessage();
			// Stops here so that the successful attach never falls through into the sign-in
			// attempt below.
			yield break;
		}
		// The attach failed, which is treated as the social account already existing on the
		// server, so it is signed into directly.
		UnityEngine.Debug.Log("Start Socail SignIn");
		yield return StartCoroutine(ComicServer.instance.SignIn(Acc, Acc, delegate(JsonData value)
		{
			result2 = value;
		}));
		UnityEngine.Debug.Log(result2.ToJson());
		if (result2["Status"].ToString() == "Success")
		{
			UnityEngine.Debug.Log("Socail SignIn Success");
			PrefData.SetString(SaveStringsOptions.User_Username, Acc);
			PrefData.SetString(SaveStringsOptions.User_Password, Acc);
			PrefData.SetString(SaveStringsOptions.User_Name, Name);
			AccountManager.Username = Acc;
			AccountManager.Password = Acc;
			AccountManager.Instance.DontHaveAccount = false;
			yield return StartCoroutine(GetFlagRecord());
			yield return StartCoroutine(ComicServer.instance.GetUserInfo(delegate(JsonData value)
			{
				result2 = value;
			}));
			UnityEngine.Debug.Log(result2["Language"].ToString());
			EditorCore.Language = EditorCore.LanguageStringForClient_Editor(result2["Language"].ToString());
			EditorCore.EC.UserLanguage = EditorCore.Language;
			PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.Language);
			EditorCore.ResetEditorLanguage();
			if (ComicServer.instance.isClient)
			{
				SidePanelManager.Instance.SetLanguage(result2["Language"].ToString());
			}
			LoginPage.gameObject.SetActive(value: false);
			AccountManager.Instance.DontHaveAccount = false;
			ComicServer.instance.AccountManagerOnClient.Login();
			SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(value: false);
			PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
			TopPanelManager.Instance.HideSideMenu();
			SidePanelManager.Instance.SwitchMode(SidePanelManager.SidePanelMode.Top);
			ClientMessageManager.Instance.HideMessage();
		}
		else if (result2["Status"].ToString() == "Failed" && result2["Message"].ToString() == "Error: Account need activation with email authentication")
		{
			UnityEngine.Debug.Log("Run Socail SignUp  aniComic@" + Social);
			yield return StartCoroutine(ComicServer.instance.SignUp(Acc, Acc, "aniComic@" + Social, delegate(JsonData value)
			{
				result2 = value;
			}));
			UnityEngine.Debug.Log(result2.ToJson());
			if (result2["Status"].ToString() == "Success")
			{
				yield return StartCoroutine(ComicServer.instance.SignIn(Acc, Acc, delegate(JsonData value)
				{
					result2 = value;
				}));
				UnityEngine.Debug.Log(result2.ToJson());
				if (result2["Status"].ToString() == "Success")
				{
					UnityEngine.Debug.Log("Socail SignIn Success222");
					PrefData.SetString(SaveStringsOptions.User_Username, Acc);
					PrefData.SetString(SaveStringsOptions.User_Password, Acc);
					PrefData.SetString(SaveStringsOptions.User_Name, Name);
					AccountManager.Username = Acc;
					AccountManager.Password = Acc;
					AccountManager.Instance.DontHaveAccount = false;
					yield return StartCoroutine(GetFlagRecord());
					yield return StartCoroutine(ComicServer.instance.GetUserInfo(delegate(JsonData value)
					{
						result2 = value;
					}));
					UnityEngine.Debug.Log(result2["Language"].ToString());
					EditorCore.Language = EditorCore.LanguageStringForClient_Editor(result2["Language"].ToString());
					EditorCore.EC.UserLanguage = EditorCore.Language;
					PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.Language);
					EditorCore.ResetEditorLanguage();
					if (ComicServer.instance.isClient)
					{
						SidePanelManager.Instance.SetLanguage(result2["Language"].ToString());
					}
					LoginPage.gameObject.SetActive(value: false);
					AccountManager.Instance.DontHaveAccount = false;
					ComicServer.instance.AccountManagerOnClient.Login();
					SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(value: false);
					PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
					TopPanelManager.Instance.HideSideMenu();
					SidePanelManager.Instance.SwitchMode(SidePanelManager.SidePanelMode.Top);
					ClientMessageManager.Instance.HideMessage();
				}
				else
				{
					PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
					Info_Login.text = result2["Message"].ToString();
				}
			}
			else
			{
				PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
				Info_Login.text = result2["Message"].ToString();
			}
		}
		else
		{
			PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
			Info_Login.text = result2["Message"].ToString();
		}
	}

	/// <summary>
	/// Both typed values must be at least 8 characters, and the username is checked first, so only
	/// one message appears. For example, a 7-character username with a valid password shows the
	/// name message.
	/// </summary>
	public void Login()
	{
		if (Input_Login_Username.text.Length < 8)
		{
			Info_Login.text = LanguageManager.Instance.GetLocalizedString_String("Register_NameCharacters");
		}
		else if (Input_Login_Password.text.Length < 8)
		{
			Info_Login.text = LanguageManager.Instance.GetLocalizedString_String("Register_PasswordCharacters");
		}
		else
		{
			StartCoroutine(RunLogin());
		}
	}

	/// <summary>
	/// Signs in with the typed values. On success it stores them, fetches the city once in China
	/// mode, reloads flag records, applies the server-side language, logs in and closes the opening
	/// panel. Failure shows the server message, and an account that still needs activation is sent
	/// to the email-activation panel instead.
	/// </summary>
	public IEnumerator RunLogin()
	{
		JsonData result = new JsonData();
		JsonData result2 = new JsonData();
		SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading();
		yield return StartCoroutine(ComicServer.instance.SignIn(Input_Login_Username.text, Input_Login_Password.text, delegate(JsonData value)
		{
			result = value;
		}));
		if (result["Status"].ToString() == "Success")
		{
			Info_Login.text = string.Empty;
			// The credentials are saved and then read back into the fields, so AccountManager
			// receives exactly what PrefData holds.
			PrefData.SetString(SaveStringsOptions.User_Username, Input_Login_Username.text);
			PrefData.SetString(SaveStringsOptions.User_Password, Input_Login_Password.text);
			Input_Login_Username.text = PrefData.GetString(SaveStringsOptions.User_Username);
			Input_Login_Password.text = PrefData.GetString(SaveStringsOptions.User_Password);
			AccountManager.Username = Input_Login_Username.text;
			AccountManager.Password = Input_Login_Password.text;
			AccountManager.Instance.DontHaveAccount = false;
			// The city is fetched only while none is saved and China mode is on. Once it is
			// stored, later logins skip the lookup.
			if (string.IsNullOrEmpty(PrefData.GetString(SaveStringsOptions.User_City)) && ComicServer.instance.ForceToChina)
			{
				string ChinaCity = string.Empty;
				yield return StartCoroutine(ComicServer.AddressTool.GetAddressFromIP(delegate(string value)
				{
					ChinaCity = value;
				}));
				UnityEngine.Debug.Log("Got City : " + ChinaCity);
				JsonData SetCityResult = new JsonData();
				yield return StartCoroutine(ComicServer.instance.SetRegistryData_User_City(ChinaCity, delegate(JsonData value)
				{
					SetCityResult = value;
				}));
				PrefData.SetString(SaveStringsOptions.User_City, ChinaCity);
			}
			yield return StartCoroutine(GetFlagRecord());
			yield return StartCoroutine(ComicServer.instance.GetUserInfo(delegate(JsonData value)
			{
				result2 = value;
			}));
			UnityEngine.Debug.Log(result2["Language"].ToString());
			EditorCore.Language = EditorCore.LanguageStringForClient_Editor(result2["Language"].ToString());
			EditorCore.EC.UserLanguage = EditorCore.Language;
			PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.Language);
			EditorCore.ResetEditorLanguage();
			if (ComicServer.instance.isClient)
			{
				SidePanelManager.Instance.SetLanguage(result2["Language"].ToString());
			}
			LoginPage.gameObject.SetActive(value: false);
			AccountManager.Instance.DontHaveAccount = false;
			ComicServer.instance.AccountManagerOnClient.Login();
			SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(value: false);
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
		}
		else
		{
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
			Info_Login.text = result["Message"].ToString();
			// For an account that still needs activation, the typed username and password are
			// copied into ExtraInfoManager, its email, code and info text are cleared, and it is
			// shown in place of the login form.
			if (result["Message"].ToString() == "Error: Account need activation with email authentication")
			{
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Input_Username.text = Input_Login_Username.text;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Input_Password.text = Input_Login_Password.text;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.InputEmail.text = string.Empty;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.AuthCode.text = string.Empty;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.EmailInfo.text = string.Empty;
				Info_Login.text = string.Empty;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Show();
				LoginPage.gameObject.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// Validates the sign-up form in order: username and password of at least 8 characters, a
	/// non-empty name, then, only while the email field is active in the hierarchy, a non-empty
	/// email that matches the pattern. The first failing check writes its message and stops. A
	/// saved password of "TEMP" then upgrades the trial account; any other value signs up a new
	/// account.
	/// </summary>
	public void SignUp()
	{
		if (Input_SignUp_Username.text.Length < 8)
		{
			Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Register_NameCharacters");
			return;
		}
		if (Input_SignUp_Password.text.Length < 8)
		{
			Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Register_PasswordCharacters");
			return;
		}
		if (Input_SignUp_Name.text.Length < 1)
		{
			Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Register_NameCharacters");
			return;
		}
		if (Input_SignUp_Email.gameObject.activeInHierarchy)
		{
			if (Input_SignUp_Email.text.Length < 1)
			{
				Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_EMailFormat");
				return;
			}
			Regex regex = new Regex("\\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z", RegexOptions.IgnoreCase);
			if (!regex.IsMatch(Input_SignUp_Email.text))
			{
				Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_EMailFormat");
				return;
			}
		}
		if (PrefData.Password == "TEMP")
		{
			StartCoroutine(RunRegister_AndLogin());
		}
		else
		{
			StartCoroutine(RunSignUp());
		}
	}

	/// <summary>
	/// Creates an account from the typed username, password and email. In FeatureMode success leads
	/// to the email-activation panel. Otherwise the new account is signed in and the guide moves to
	/// page 3. Duplicate username or duplicate email replies get localized messages.
	/// </summary>
	public IEnumerator RunSignUp()
	{
		JsonData result = new JsonData();
		JsonData result2 = new JsonData();
		string CountryCode = string.Empty;
		yield return StartCoroutine(ComicServer.instance.SignUp(Input_SignUp_Username.text, Input_SignUp_Password.text, Input_SignUp_Email.text, delegate(JsonData value)
		{
			result = value;
		}));
		if (result["Status"].ToString() == "Success")
		{
			// FeatureMode requires email activation: ExtraInfoManager is filled with the new
			// credentials, its resend cooldown is started, and it replaces the sign-up form.
			if (ComicServer.instance.FeatureMode)
			{
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Info") + Input_SignUp_Email.text;
				UnityEngine.Debug.Log("Need AUTH");
				UnityEngine.Debug.Log(SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.EmailInfo.text);
				UnityEngine.Debug.Log(SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.EmailInfo.text);
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Input_Username.text = Input_SignUp_Username.text;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Input_Password.text = Input_SignUp_Password.text;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.InputEmail.text = Input_SignUp_Email.text;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.AuthCode.text = string.Empty;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.AuthBtnStartCoolDown();
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Show();
				SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
				SignUpPage.gameObject.SetActive(value: false);
				yield break;
			}
			yield return StartCoroutine(ComicServer.instance.SignIn(Input_SignUp_Username.text, Input_SignUp_Password.text, delegate(JsonData value)
			{
				result2 = value;
			}));
			// GetUserInfo overwrites result2, so the Status checked below is that of the user-info
			// reply, not the sign-in.
			yield return StartCoroutine(ComicServer.instance.GetUserInfo(delegate(JsonData value)
			{
				result2 = value;
			}));
			UnityEngine.Debug.Log(result2.ToJson());
			if (result2["Status"].ToString() == "Success")
			{
				// Page changes go through the guide reference held by OpeningPanel, not through
				// this instance's own fields.
				SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.PageIndex = 3;
				SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.ShowPage();
				SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.SignUpPage.gameObject.SetActive(value: false);
			}
			else if (result2["Message"].ToString() == "Error: Account need activation with email authentication")
			{
				UnityEngine.Debug.Log("NeedAuth");
			}
		}
		else if (result["Message"].ToString() == "Info: User always registered")
		{
			Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Register_AlreadyRegister");
		}
		else if (result["Message"].ToString() == "Info: Email always registered")
		{
			Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
		}
	}

	/// <summary>
	/// Registers the typed name for the typed account and then signs in. On success it persists the
	/// credentials and name and clears DontHaveAccount, without changing pages or showing a loading
	/// indicator.
	/// </summary>
	public IEnumerator RunRegister()
	{
		JsonData result = new JsonData();
		JsonData result2 = new JsonData();
		yield return StartCoroutine(ComicServer.instance.SetUserInfo_Register(Input_SignUp_Username.text, Input_SignUp_Password.text, Input_SignUp_Name.text, delegate(JsonData value)
		{
			result = value;
		}));
		if (result["Status"].ToString() == "Success")
		{
			Info_SignUp.text = string.Empty;
			yield return StartCoroutine(ComicServer.instance.SignIn(Input_SignUp_Username.text, Input_SignUp_Password.text, delegate(JsonData value)
			{
				result2 = value;
			}));
			if (result2["Status"].ToString() == "Success")
			{
				PrefData.SetString(SaveStringsOptions.User_Username, Input_SignUp_Username.text);
				PrefData.SetString(SaveStringsOptions.User_Password, Input_SignUp_Password.text);
				Input_SignUp_Username.text = PrefData.GetString(SaveStringsOptions.User_Username);
				Input_SignUp_Password.text = PrefData.GetString(SaveStringsOptions.User_Password);
				AccountManager.Username = Input_SignUp_Username.text;
				AccountManager.Password = Input_SignUp_Password.text;
				PrefData.SetString(SaveStringsOptions.User_Name, Input_SignUp_Name.text);
				AccountManager.Instance.DontHaveAccount = false;
			}
		}
		else
		{
			Info_SignUp.text = result["Message"].ToString();
		}
	}

	/// <summary>
	/// Upgrades a trial account with the typed details. In FeatureMode only the email is sent, and
	/// success hands over to ExtraInfoManager with Register set and the name kept for after
	/// activation. Otherwise the name is registered directly, the user is logged in with the
	/// server-side language, and the panels close.
	/// </summary>
	public IEnumerator RunRegister_AndLogin()
	{
		JsonData result = new JsonData();
		JsonData result2 = new JsonData();
		PanelManager.Instance.ClientLoadingObj.StartLoading();
		if (ComicServer.instance.FeatureMode)
		{
			yield return StartCoroutine(ComicServer.instance.SetUserInfo_TrailSetEmail(Input_SignUp_Email.text, delegate(JsonData value)
			{
				result = value;
			}));
			if (result["Status"].ToString() == "Success")
			{
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Input_Username.text = Input_SignUp_Username.text;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Input_Password.text = Input_SignUp_Password.text;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.InputEmail.text = Input_SignUp_Email.text;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.AuthCode.text = string.Empty;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.AuthBtnStartCoolDown();
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Show();
				// Register and RegisterName are set on ExtraInfoManager, and the name is kept
				// there for the step that follows activation.
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.Register = true;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.RegisterName = Input_SignUp_Name.text;
				SingletonMonoBehaviour<OpeningPanel>.Instance.ExtraInfoManager.EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Info") + Input_SignUp_Email.text;
				SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
				SignUpPage.gameObject.SetActive(value: false);
				yield break;
			}
			if (result["Message"].ToString() == "Error: Code or Email Mismatch")
			{
				Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_Code");
			}
			else if (result["Message"].ToString() == "Info: Email always registered")
			{
				Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
			}
			else
			{
				Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
			}
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
			yield break;
		}
		// Outside FeatureMode the typed username, password and name are registered on the account
		// right away, with no email step.
		yield return StartCoroutine(ComicServer.instance.SetUserInfo_Register(Input_SignUp_Username.text, Input_SignUp_Password.text, Input_SignUp_Name.text, delegate(JsonData value)
		{
			result = value;
		}));
		if (result["Status"].ToString() == "Success")
		{
			PrefData.SetString(SaveStringsOptions.User_Username, Input_SignUp_Username.text);
			PrefData.SetString(SaveStringsOptions.User_Password, Input_SignUp_Password.text);
			PrefData.SetString(SaveStringsOptions.User_Name, Input_SignUp_Name.text);
			AccountManager.Username = Input_SignUp_Username.text;
			AccountManager.Password = Input_SignUp_Password.text;
			AccountManager.Instance.DontHaveAccount = false;
			yield return StartCoroutine(GetFlagRecord());
			yield return StartCoroutine(ComicServer.instance.GetUserInfo(delegate(JsonData value)
			{
				result2 = value;
			}));
			UnityEngine.Debug.Log(result2["Language"].ToString());
			EditorCore.Language = EditorCore.LanguageStringForClient_Editor(result2["Language"].ToString());
			EditorCore.EC.UserLanguage = EditorCore.Language;
			PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.Language);
			EditorCore.ResetEditorLanguage();
			LoginPage.gameObject.SetActive(value: false);
			SignUpPage.gameObject.SetActive(value: false);
			AccountManager.Instance.DontHaveAccount = false;
			ComicServer.instance.AccountManagerOnClient.Login();
			SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(value: false);
			PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
			TopPanelManager.Instance.HideSideMenu();
			SidePanelManager.Instance.SwitchMode(SidePanelManager.SidePanelMode.Top);
			ClientMessageManager.Instance.HideMessage();
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
		}
		else
		{
			if (result["Message"].ToString() == "Error: Code or Email Mismatch")
			{
				Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_Code");
			}
			else if (result["Message"].ToString() == "Info: Email always registered")
			{
				Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
			}
			else
			{
				Info_SignUp.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
			}
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
		}
	}

	/// <summary>
	/// Rebuilds the user's flag lists from three server calls run in order: author, series,
	/// episode. The four in-memory lists are cleared first. Each later call runs only when the
	/// earlier one returned Success, so a failure leaves the remaining lists empty in memory while
	/// their saved PrefData arrays keep their earlier contents.
	/// </summary>
	public IEnumerator GetFlagRecord()
	{
		JsonData result = new JsonData();
		PrefData.FavoriteSIDs.Clear();
		PrefData.SubscribeSIDs.Clear();
		PrefData.FollowAIDs.Clear();
		PrefData.LikeEIDs.Clear();
		yield return StartCoroutine(ComicServer.instance.GetFlagType_Author(delegate(JsonData value)
		{
			result = value;
		}));
		UnityEngine.Debug.Log(result.ToJson());
		if (!(result["Status"].ToString() != "Success"))
		{
			UnityEngine.Debug.Log(result["Forward"].Count);
			UnityEngine.Debug.Log(result["Follow"].Count);
			// Only the author reply's "Follow" entries are kept. "Forward" is only logged.
			for (int j = 0; j < result["Follow"].Count; j++)
			{
				PrefData.FollowAIDs.Add(result["Follow"][j].ToString());
			}
			PrefData.SetStringArray(SaveStringArrayOptions.User_FollowAIDs, PrefData.FollowAIDs);
			yield return StartCoroutine(ComicServer.instance.GetFlagType_Series(delegate(JsonData value)
			{
				result = value;
			}));
			UnityEngine.Debug.Log(result.ToJson());
			if (!(result["Status"].ToString() != "Success"))
			{
				// The series reply fills both SubscribeSIDs and FavoriteSIDs, and each is saved as
				// soon as it is complete.
				for (int j = 0; j < result["Subscribe"].Count; j++)
				{
					PrefData.SubscribeSIDs.Add(result["Subscribe"][j].ToString());
				}
				PrefData.SetStringArray(SaveStringArrayOptions.User_SubscribedSIDs, PrefData.SubscribeSIDs);
				for (int j = 0; j < result["Favorite"].Count; j++)
				{
					PrefData.FavoriteSIDs.Add(result["Favorite"][j].ToString());
				}
				PrefData.SetStringArray(SaveStringArrayOptions.User_FavoriteSIDs, PrefData.FavoriteSIDs);
				yield return StartCoroutine(ComicServer.instance.GetFlagType_Episode(delegate(JsonData value)
				{
					result = value;
				}));
				UnityEngine.Debug.Log(result.ToJson());
				if (!(result["Status"].ToString() != "Success"))
				{
					UnityEngine.Debug.Log(result["Open"].Count);
					UnityEngine.Debug.Log(result["Done"].Count);
					UnityEngine.Debug.Log(result["Like"].Count);
					UnityEngine.Debug.Log(result["Comment"].Count);
					// Only "Like" is stored from the episode reply. The "Open", "Done" and
					// "Comment" counts are only logged.
					for (int j = 0; j < result["Like"].Count; j++)
					{
						PrefData.LikeEIDs.Add(result["Like"][j].ToString());
					}
					PrefData.SetStringArray(SaveStringArrayOptions.User_LikedEIDs, PrefData.LikeEIDs);
				}
			}
		}
	}

	/// <summary>
	/// Records the chosen button's BtnString. The chosen button is tweened to 0.9 scale and all
	/// others to 0.6 over 0.2 seconds with an OutBack ease. A button not in the list leaves
	/// SelectedLanguage unchanged and shrinks every button.
	/// </summary>
	public void SetLanguage(ButtonBase Btn)
	{
		for (int i = 0; i < LanguageBtns.Count; i++)
		{
			if (LanguageBtns[i] == Btn)
			{
				SelectedLanguage = LanguageBtns[i].BtnString;
				LanguageBtns[i].Btn.transform.DOScale(Vector3.one * 0.9f, 0.2f).SetEase(Ease.OutBack);
			}
			else
			{
				LanguageBtns[i].Btn.transform.DOScale(Vector3.one * 0.6f, 0.2f).SetEase(Ease.OutBack);
			}
		}
	}

	public void SetUserInfo_Language()
	{
		if (!string.IsNullOrEmpty(SelectedLanguage))
		{
			StartCoroutine(RunSetUserInfo_Language());
		}
	}

	/// <summary>
	/// Sends SelectedLanguage to the server. On success it saves the language, sets the editor
	/// language, reapplies every localization component in the scene and uploads the country. It
	/// then reloads scene 0 or logs in, depending on RestartAfterSwitchLanguage. A failed reply
	/// only ends the loading indicator.
	/// </summary>
	private IEnumerator RunSetUserInfo_Language()
	{
		JsonData result = new JsonData();
		yield return StartCoroutine(ComicServer.instance.GetUserInfo(delegate(JsonData value)
		{
			result = value;
		}));
		PanelManager.Instance.ClientLoadingObj.StartLoading();
		UnityEngine.Debug.Log("GetUserInfo1 : " + result.ToString());
		yield return StartCoroutine(ComicServer.instance.SetUserInfo_Language(SelectedLanguage, delegate(JsonData value)
		{
			result = value;
		}));
		// Assigned before the status check, so the editor instance takes the selected language
		// even when the server rejects it.
		EditorCore.EC.UserLanguage = SelectedLanguage;
		if (result["Status"].ToString() != "Success")
		{
			PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
			yield break;
		}
		PrefData.SetString(SaveStringsOptions.User_Language, SelectedLanguage);
		// The editor language follows the device language, not SelectedLanguage, with "ENG" for
		// any language not listed. For example, a Japanese device gives "JPN" whatever button was
		// chosen.
		if (Application.systemLanguage == SystemLanguage.ChineseTraditional || Application.systemLanguage == SystemLanguage.Taiwanese || Application.systemLanguage == SystemLanguage.Chinese)
		{
			EditorCore.Language = "CHT";
		}
		else if (Application.systemLanguage == SystemLanguage.Japanese)
		{
			EditorCore.Language = "JPN";
		}
		else if (Application.systemLanguage == SystemLanguage.English)
		{
			EditorCore.Language = "ENG";
		}
		else if (Application.systemLanguage == SystemLanguage.Thai)
		{
			EditorCore.Language = "THA";
		}
		else if (Application.systemLanguage == SystemLanguage.Korean)
		{
			EditorCore.Language = "KOR";
		}
		else if (Application.systemLanguage == SystemLanguage.French)
		{
			EditorCore.Language = "FRA";
		}
		else
		{
			EditorCore.Language = "ENG";
		}
		// China mode overrides every branch above with "CHS".
		if (ComicServer.instance.ForceToChina)
		{
			EditorCore.Language = "CHS";
		}
		PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.Language);
		// The localization components are found by searching all active objects, so text and
		// sprites already on screen switch language without a reload.
		LocalizationText[] LTs = UnityEngine.Object.FindObjectsOfType<LocalizationText>();
		foreach (LocalizationText LT in LTs)
		{
			LT.ApplyLanguage();
		}
		LocalizationSprite[] LSs = UnityEngine.Object.FindObjectsOfType<LocalizationSprite>();
		foreach (LocalizationSprite LS in LSs)
		{
			LS.ApplyLanguage();
		}
		yield return StartCoroutine(ComicServer.instance.GetUserInfo(delegate(JsonData value)
		{
			result = value;
		}));
		UnityEngine.Debug.Log("GetUserInfo2 : " + result.ToString());
		// The country code comes from PrefData, as stored at sign-up. In China mode it may be
		// empty.
		yield return StartCoroutine(RunSetUserInfo_Country(PrefData.GetString(SaveStringsOptions.User_CountryCode)));
		yield return StartCoroutine(ComicServer.instance.GetUserInfo(delegate(JsonData value)
		{
			result = value;
		}));
		UnityEngine.Debug.Log("GetUserInfo3 : " + result.ToString());
		PanelManager.Instance.ClientLoadingObj.EndLoading(1f);
		if (RestartAfterSwitchLanguage)
		{
			// Restarting reloads the scene at build index 0, so every screen is rebuilt in the new
			// language.
			Application.LoadLevel(0);
		}
		else
		{
			AccountManager.Instance.DontHaveAccount = false;
			ComicServer.instance.AccountManagerOnClient.Login();
			SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Public entry that runs the country upload as a coroutine on this component.
	/// </summary>
	public void SetUserInfo_Country(string countryCode)
	{
		StartCoroutine(RunSetUserInfo_Country(countryCode));
	}

	/// <summary>
	/// Starts the loading indicator and waits for ComicServer's country call. The call takes no
	/// reply callback, so nothing is checked here.
	/// </summary>
	private IEnumerator RunSetUserInfo_Country(string countryCode)
	{
		JsonData result = new JsonData();
		PanelManager.Instance.ClientLoadingObj.StartLoading();
		yield return StartCoroutine(ComicServer.instance.SetUserInfo_Country(countryCode));
	}

	/// <summary>
	/// Every time the guide becomes active, all six form fields are emptied, so values typed before
	/// it was last hidden do not reappear.
	/// </summary>
	private void OnEnable()
	{
		Input_Login_Username.text = string.Empty;
		Input_Login_Password.text = string.Empty;
		Input_SignUp_Username.text = string.Empty;
		Input_SignUp_Password.text = string.Empty;
		Input_SignUp_Name.text = string.Empty;
		Input_SignUp_Email.text = string.Empty;
	}

	/// <summary>
	/// Uses the guide reference held by OpeningPanel to hide the login form and then shows the
	/// forgot-password panel.
	/// </summary>
	public void GotoForgetPassword()
	{
		SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.LoginPage.SetActive(value: false);
		SingletonMonoBehaviour<OpeningPanel>.Instance.ForgotPasswordManager.Show();
	}

	/// <summary>
	/// Deactivates the guide that OpeningPanel references, which also triggers OnEnable's field
	/// reset the next time it is shown.
	/// </summary>
	public void GotoResetPassword()
	{
		SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.gameObject.SetActive(value: false);
	}
}
