/*
 * Login page panel that switches between a welcome screen with new-user and login buttons and an
 * input panel for new-user, rename or login entry. NewUser and Login each start a coroutine that
 * calls ComicServer and waits for its JSON result. On a "Success" status, the credentials are
 * saved to PrefData and copied into AccountManager and the input fields. Login is then called on
 * ComicServer.instance.AccountManagerOnClient.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoginInfoPage : PanelBase {

	public RectTransform Panel;
	public RectTransform InputPanel;

	public InputField Username;
	public InputField Password;

	public InputField Name;

	public Text InputMode;
	public Button BtnNewUser;
	public Button BtnLogin;
	public Button Btn_InputLogin;
	public Button BtnBack;

	void Start () 
	{
		
	}

	/// <summary>
	/// Welcome state: both account buttons are visible and the input panel is hidden.
	/// </summary>
	public void Show_NoAccountBtns()
	{
		InputMode.text = "Welcome!!";
		BtnNewUser.gameObject.SetActive (true);	
		BtnLogin.gameObject.SetActive (true);	
		InputPanel.gameObject.SetActive (false);	
	}

	public void Hide_NoAccountBtns()
	{
		BtnNewUser.gameObject.SetActive (false);	
		BtnLogin.gameObject.SetActive (false);
	}

	public void Show_NewUserInput()
	{
		InputMode.text = "New User";
		InputPanel.gameObject.SetActive (true);	
		Username.gameObject.SetActive (true);	
		Password.gameObject.SetActive (true);	
		Name.gameObject.SetActive (true);
		Hide_NoAccountBtns ();
	}

	public void Hide_NewUserInput()
	{
		InputMode.text = "New User";
		InputPanel.gameObject.SetActive (false);	
		Username.gameObject.SetActive (false);	
		Password.gameObject.SetActive (false);	
		Name.gameObject.SetActive (false);
	}

	/// <summary>
	/// Rename needs only Name, so the username and password fields are hidden.
	/// </summary>
	public void Show_RenameInput()
	{
		InputMode.text = "Rename";
		InputPanel.gameObject.SetActive (true);	
		Name.gameObject.SetActive (true);	
		Username.gameObject.SetActive (false);	
		Password.gameObject.SetActive (false);	
	}

	public void Hide_InputPanel ()
	{
		InputPanel.gameObject.SetActive (false);
	}

	public void NewUser()
	{
		StartCoroutine (RunNewUser ());
	}

	public void Login()
	{
		StartCoroutine (RunLogin ());
	}

	IEnumerator RunNewUser()
	{
		// The new account gets a generated name and a fixed password string.
		string Acc = AccountManager.Instance.CreateRandomAcc ();
		string Pw = "TEMP";

		LitJson.JsonData Result = new LitJson.JsonData ();
		// Waits until SignUp finishes, so its callback has replaced Result before Status is read.
		yield return StartCoroutine (ComicServer.instance.SignUp (Acc, Pw, (value) =>
			{
				Result = value;
			}));

		if (Result ["Status"].ToString () == "Success") {
			// Saves the credentials first, then refills the fields from what PrefData returns.
			PrefData.SetString (SaveStringsOptions.User_Username, Acc);
			PrefData.SetString (SaveStringsOptions.User_Password, Pw);
			Username.text = PrefData.GetString (SaveStringsOptions.User_Username);
			Password.text = PrefData.GetString (SaveStringsOptions.User_Password);
			AccountManager.Username = Acc;
			AccountManager.Password = Pw;
			// Marks the account as present before the client login step runs.
			AccountManager.Instance.DontHaveAccount = false;
			ComicServer.instance.AccountManagerOnClient.Login ();
		} else if(Result["Status"].ToString() == "Exists")
		{
			
		}
	}

	IEnumerator RunLogin()
	{
		// The credentials are taken directly from the input fields.
		string Acc = Username.text;
		string Pw = Password.text;

		LitJson.JsonData Result = new LitJson.JsonData ();

		yield return StartCoroutine (ComicServer.instance.SignIn (Acc, Pw, (value) =>
			{
				Result = value;
			}));

		// Uses the same success handling as RunNewUser, applied to the typed credentials.
		if (Result ["Status"].ToString () == "Success") 
		{
			Debug.Log ("Login Success");
			PrefData.SetString (SaveStringsOptions.User_Username, Acc);
			PrefData.SetString (SaveStringsOptions.User_Password, Pw);
			Username.text = PrefData.GetString (SaveStringsOptions.User_Username);
			Password.text = PrefData.GetString (SaveStringsOptions.User_Password);
			AccountManager.Username = Acc;
			AccountManager.Password = Pw;
			AccountManager.Instance.DontHaveAccount = false;
			ComicServer.instance.AccountManagerOnClient.Login ();
		} else if(Result["Status"].ToString() == "Exists")
		{
			
		}
	}
	
	void Update () 
	{
		
	}

}
