/*
 * Runs a follow-up account page after sign-in, which can be email activation, a gender-and-age
 * step or a custom step, and InfoType chooses which one is shown. On the email page the user asks
 * for a code with ResendCAPCHA and then submits it with Input, which either turns a trial account
 * into an official one or activates an existing account through ComicServer coroutines. Server
 * replies are JsonData read through "Status" and "Message"; known messages become localized text
 * in EmailInfo, and any other message is shown as is. A ten-second cooldown counted down in Update
 * keeps the send button disabled between code requests.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Text.RegularExpressions;
using LitJson;
public class ExtraInfoManager : MonoBehaviour
{
    public GameObject EmailPage;
    public InputField Input_Username;
    public InputField Input_Password;
    public CustomInputField InputEmail;
    public CustomInputField AuthCode;
    public Text EmailInfo;
    /// <summary>
    /// When true, Input takes the trial-to-official path; Show resets it to false.
    /// </summary>
    public bool Register = false;
    public Button SendAuthBtn;
    /// <summary>
    /// Seconds left before another code may be requested; AuthBtnStartCoolDown sets it to 10 and
    /// Update counts it down.
    /// </summary>
    float SendAuthCoolDown = 0.0f;
    public Text SendAuthCoolDownText;
    /// <summary>
    /// A six-digit string made by ResendCAPCHA; this class does not send it or compare it.
    /// </summary>
    public string AuthNumber;
    public GameObject GenderAndAgePage;
    public GameObject CustomPage;
    public string RegisterName = string.Empty;
    public string ActivateUID = string.Empty;
    private ExtraInfoType m_ExtraInfoType;
    public ExtraInfoType InfoType
    {
        get
        {
            return m_ExtraInfoType;
        }
        set
        {
            // The setter activates exactly one page; any value other than EmailPage or
            // GenderAndAge shows CustomPage.
            m_ExtraInfoType = value;

            switch (value)
            {
                case ExtraInfoType.EmailPage:
                    EmailPage.gameObject.SetActive(true);
                    GenderAndAgePage.gameObject.SetActive(false);
                    CustomPage.gameObject.SetActive(false);
                    break;
                case ExtraInfoType.GenderAndAge:
                    EmailPage.gameObject.SetActive(false);
                    GenderAndAgePage.gameObject.SetActive(true);
                    CustomPage.gameObject.SetActive(false);
                    break;
                default:
                    EmailPage.gameObject.SetActive(false);
                    GenderAndAgePage.gameObject.SetActive(false);
                    CustomPage.gameObject.SetActive(true);
                    break;
            }
        }
    }
    void Start()
    {

    }
    void Update()
    {
        if (SendAuthCoolDown > 0.0f)
        {
            SendAuthCoolDown -= Time.deltaTime;
            SendAuthBtn.interactable = false;
            int i;
            // The countdown shows whole seconds truncated, so 9.7 remaining shows "(9)" and the
            // last fraction of a second shows "(0)".
            i = (int)SendAuthCoolDown;
            SendAuthCoolDownText.text = "(" + i.ToString() + ")";
        }
        else
        {
            // Once the cooldown reaches zero, the button is restored to opaque and clickable, and
            // this repeats every frame.
            SendAuthBtn.image.color = Color.white;
            SendAuthBtn.interactable = true;
            SendAuthCoolDownText.text = string.Empty;
        }
    }
    public void Show()
    {
        gameObject.SetActive(true);
        // Clears the registration flag and name each time the panel opens, so an earlier trial
        // conversion does not carry over.
        Register = false;
        RegisterName = string.Empty;
    }
    public void Input()
    {
        if (InfoType == ExtraInfoType.EmailPage)
        {
            bool isValidEmail = Regex.IsMatch(InputEmail.text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
            if (!isValidEmail)
                EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_EMailFormat");
            // No request starts while the cooldown runs; otherwise Register decides which
            // activation coroutine runs.
            if (SendAuthCoolDown > 0.0f) return;
            if (Register) StartCoroutine(RunTrialToOfficialActivateAccount());
            else StartCoroutine(RunActivateAccount());
        }
        else if (InfoType == ExtraInfoType.GenderAndAge)
            StartCoroutine(RunInputGenderAndAge());
        else
            StartCoroutine(RunInputCustom());
    }
    public void ResendCAPCHA()
    {
        bool isValidEmail = Regex.IsMatch(InputEmail.text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
        if (!isValidEmail)
            EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_EMailFormat");
        if (SendAuthCoolDown > 0.0f) return;
        // Integer Random.Range excludes its upper bound, giving 100000 to 999999, which is always
        // six digits.
        AuthNumber = Random.Range(100000, 1000000).ToString();
        StartCoroutine(RunInputEmail());
    }
    /// <summary>
    /// Accepts the string only if MailAddress parses it and its normalized Address equals the input
    /// exactly; any parse exception returns false.
    /// </summary>
    bool IsValidEmail(string email)
    {
        try
        {
            var addr = new System.Net.Mail.MailAddress(email);
            return addr.Address == email;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Confirms the code for the current UID, then signs in with the stored trial credentials and
    /// registers the new username, password and RegisterName. If that succeeds, it fetches user
    /// info, signs in with the new credentials, saves them to PrefData and AccountManager, and
    /// closes the panels. The SignIn_ForKey result is overwritten by SetUserInfo_Register before
    /// the status is checked.
    /// </summary>
    IEnumerator RunTrialToOfficialActivateAccount()
    {
        JsonData SetEmailResult = new JsonData();
        yield return StartCoroutine(ComicServer.instance.ConfirmEmail(ComicServer.s_UID, InputEmail.text, AuthCode.text, (value) => { SetEmailResult = value; }));
        // Any status other than Success falls through to matching the Message against two known
        // server strings.
        if (SetEmailResult["Status"].ToString() == "Success")
        {
            yield return StartCoroutine(ComicServer.instance.SignIn_ForKey(PrefData.GetString(SaveStringsOptions.User_Username), PrefData.GetString(SaveStringsOptions.User_Password), (value) => { SetEmailResult = value; }));
            yield return StartCoroutine(ComicServer.instance.SetUserInfo_Register(Input_Username.text, Input_Password.text, RegisterName, (value) => { SetEmailResult = value; }));
            if (SetEmailResult["Status"].ToString() == "Success")
            {
                Debug.Log("ChangeSuccess");
                yield return StartCoroutine(ComicServer.instance.GetUserInfo((value) => { SetEmailResult = value; }));
                Debug.Log(SetEmailResult.ToJson());
                yield return StartCoroutine(ComicServer.instance.SignIn(Input_Username.text, Input_Password.text, (value) => { SetEmailResult = value; }));
                gameObject.SetActive(false);
                SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(false);
                PrefData.SetString(SaveStringsOptions.User_Username, Input_Username.text);
                PrefData.SetString(SaveStringsOptions.User_Password, Input_Password.text);
                AccountManager.Username = Input_Username.text;
                AccountManager.Password = Input_Password.text;
                TopPanelManager.Instance.HideSideMenu();
                SidePanelManager.Instance.SwitchMode(SidePanelManager.SidePanelMode.Top);
                ClientMessageManager.Instance.HideMessage();
            }
            else if (SetEmailResult["Status"].ToString() == "Exists")
                EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Register_AlreadyRegister");
            else
                EmailInfo.text = SetEmailResult["Message"].ToString();
        }
        else if (SetEmailResult["Message"].ToString() == "Error: Code or Email Mismatch")
            EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_Code");
        else if(SetEmailResult["Message"].ToString() == "Info: Email always registered")
            EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
        else
            EmailInfo.text = SetEmailResult["Message"].ToString();
    }
    /// <summary>
    /// Activates an existing account by username, email and code, then saves the credentials, signs
    /// in and fetches user info; only the GetUserInfo result is checked, because each callback
    /// overwrites Data.
    /// </summary>
    IEnumerator RunActivateAccount()
    {
        JsonData SetEmailResult = new JsonData();
        yield return StartCoroutine(ComicServer.instance.ActivateExistedAccount(Input_Username.text, InputEmail.text, AuthCode.text, (value) => { SetEmailResult = value; }));
        Debug.Log(SetEmailResult.ToJson());
        if (SetEmailResult["Status"].ToString() == "Success")
        {
            PrefData.SetString(SaveStringsOptions.User_Username, Input_Username.text);
            PrefData.SetString(SaveStringsOptions.User_Password, Input_Password.text);
            JsonData Data = new JsonData();
            yield return StartCoroutine(ComicServer.instance.SignIn(Input_Username.text, Input_Password.text, (value) => { Data = value; }));
            yield return StartCoroutine(ComicServer.instance.GetUserInfo((value) => { Data = value; }));
            Debug.Log(Data.ToJson());
            if (Data["Status"].ToString() == "Success")
            {
                // A successful activation moves the first-use guide to page 3.
                SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.PageIndex = 3;
                SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.ShowPage();
                gameObject.SetActive(false);
            }
            else if (Data["Message"].ToString() == "Error: Account need activation with email authentication")
            {
                // This case is only logged; the panel stays open.
                Debug.Log("NeedAuth");
            }
        }
        else if (SetEmailResult["Message"].ToString() == "Error: Code or Email Mismatch")
            EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_Code");
        else if (SetEmailResult["Message"].ToString() == "Info: Email always registered")
            EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
        else
            EmailInfo.text = SetEmailResult["Message"].ToString();
    }
    /// <summary>
    /// Asks the server to email a code; only a successful send starts the cooldown, so after a
    /// failure the user can retry at once.
    /// </summary>
    IEnumerator RunInputEmail()
    {
        JsonData SetEmailResult = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SendEmailToExistedAccount(Input_Username.text, Input_Password.text, InputEmail.text, (value) => { SetEmailResult = value; }));
        Debug.Log(SetEmailResult.ToJson());
        if (SetEmailResult["Status"].ToString() == "Success")
        {
            EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Info") + InputEmail.text;
            AuthBtnStartCoolDown();
        }
        else if (SetEmailResult["Message"].ToString() == "Info: Email always registered")
            EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
        else if (SetEmailResult["Message"].ToString() == "Info: User always registered")
            EmailInfo.text = LanguageManager.Instance.GetLocalizedString_String("Register_AlreadyRegister");
        else
            EmailInfo.text = SetEmailResult["Message"].ToString();
    }
    /// <summary>
    /// Sends the email field to SetRegistryData_User_Email and closes this panel and the opening
    /// panel on success; on failure the panel stays open with no message.
    /// </summary>
    IEnumerator RunInputGenderAndAge()
    {
        JsonData SetEmailResult = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SetRegistryData_User_Email(InputEmail.text, (value) => { SetEmailResult = value; }));
        Debug.Log(SetEmailResult.ToJson());

        if (SetEmailResult["Status"].ToString() == "Success")
        {
            SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Makes the same request and follows the same close behavior as RunInputGenderAndAge.
    /// </summary>
    IEnumerator RunInputCustom()
    {
        JsonData SetEmailResult = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SetRegistryData_User_Email(InputEmail.text, (value) => { SetEmailResult = value; }));
        Debug.Log(SetEmailResult.ToJson());

        if (SetEmailResult["Status"].ToString() == "Success")
        {
            SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }
    public void Close()
    {
        gameObject.SetActive(false);

        // Closing sends the first-use guide back to page 2.
        SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.PageIndex = 2;
        SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.ShowPage();
    }
    public void AuthBtnStartCoolDown()
    {
        // Starts the 10-second cooldown and makes the button half transparent until Update
        // restores it.
        SendAuthCoolDown = 10;
        SendAuthBtn.image.color = new Color(1, 1, 1, 0.5f);
    }
}
