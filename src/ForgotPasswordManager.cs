using System.Collections;
using UnityEngine;
using LitJson;
using UnityEngine.UI;

/// <summary>
/// Dialog that asks the server to mail a new password for a username and its email.
/// </summary>
public class ForgotPasswordManager : MonoBehaviour {
    public CustomInputField Input_Username;
    public CustomInputField Input_Email;
    public Text Info;

    /// <summary>
    /// Clears both inputs and any earlier message each time the dialog opens.
    /// </summary>
    public void Show()
    {
        this.gameObject.SetActive(true);
        Input_Username.text = string.Empty;
        Input_Email.text = string.Empty;
        Info.text = string.Empty;
    }
    public void SendNewPassword()
    {
        StartCoroutine(RunSendNewPassword());
    }
    IEnumerator RunSendNewPassword()
    {
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.Forget(Input_Username.text, Input_Email.text, value => Result = value));
        Debug.Log(Result.ToJson());
        // On success the login form comes back with the username filled in and a hint where the
        // new password went.
        if (Result["Status"].ToString() == "Success")
        {
            Close();
            OpeningPanel.Instance.FirstUsingGuidePanel.Input_Login_Username.text = Input_Username.text;
            OpeningPanel.Instance.FirstUsingGuidePanel.Info_Login.text = LanguageManager.Instance.GetLocalizedString_String("Register_CheckNewPasswordByEmail") + Input_Email.text;
        }
        else if (Result["Message"].ToString() == "Error: User not found")
        {
            Info.text = LanguageManager.Instance.GetLocalizedString_String("Register_ErrorNoMatchedInfo");
        }
        else
        {
            Info.text = Result["Message"].ToString();
        }
    }
    public void Close()
    {
        this.gameObject.SetActive(false);
        OpeningPanel.Instance.FirstUsingGuidePanel.LoginPage.SetActive(true);
    }
}
