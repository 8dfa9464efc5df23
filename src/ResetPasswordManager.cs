/*
 * Lets the user set a new password from a two-field form. ResetPassword checks that both fields
 * match, then RunResetPassword sends OldPassword and the new password to ComicServer. On success
 * it hides the form and logs in again through the first-use guide with the new password; on
 * failure it shows the server's message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.UI;

public class ResetPasswordManager : MonoBehaviour {
    // Use this for initialization
    public CustomInputField Input_Password;
    public CustomInputField Input_Confirm;
    public Text Info;
    public string OldPassword;
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
    public void Show()
    {
        this.gameObject.SetActive(true);
        Input_Password.text = string.Empty;
        Input_Confirm.text = string.Empty;
        Info.text = string.Empty;
    }
    public void ResetPassword()
    {
        // The fields are compared as exact strings, so two empty fields count as a match and are
        // sent.
        if (Input_Password.text == Input_Confirm.text)
        {
            StartCoroutine(RunResetPassword());
        }
        else
        {
            Info.text = LanguageManager.Instance.GetLocalizedString_String("Register_PasswordNotMatch");
        }
    }

    IEnumerator RunResetPassword()
    {
        JsonData Result = new JsonData();
        // OldPassword is read here but never assigned in this class.
        yield return StartCoroutine(ComicServer.instance.SetUserInfo_ChangePassword(OldPassword, Input_Password.text, value => Result = value));
        Debug.Log(Result.ToJson());
        if (Result["Status"].ToString() == "Success")
        {
            this.gameObject.SetActive(false);
            // The login field gets the new password before Login runs, so the next sign-in uses
            // it.
            OpeningPanel.Instance.FirstUsingGuidePanel.Input_Login_Password.text = Input_Password.text;
            OpeningPanel.Instance.FirstUsingGuidePanel.Login();
        }
        else if(Result["Message"].ToString() == "Error: User not found")
        {
            Info.text = Result["Message"].ToString();
        }
        else
        {
            Info.text = Result["Message"].ToString();
        }

    }
}
