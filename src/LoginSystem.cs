/*
 * Drives the editor's account screens on one canvas: sign-in, sign-up, email activation, forgotten
 * and changed passwords, and the author profile. The CurMode property is the only switch between
 * screens. Each assignment shows one panel and sets which buttons and labels are visible, so every
 * flow changes screen by assigning it. Button handlers check the input fields locally, then start
 * coroutines that call ComicServer, receive its JSON reply through a callback and branch on the
 * Status and Message strings. Successful sign-in and registration store the username and password
 * in PrefData, and registration ends by writing an XML author file under Application.dataPath and
 * returning to the login screen. Update polls held key combinations that rewrite the stored server
 * choice and reload scene 0, and it also runs the countdown that locks the send-code button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;
using Newtonsoft.Json;
using LitJson;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;
using DG.Tweening;
using System.Text;

/// <summary>
/// Holds references to every input, label and button of the login, register, activation, forgot and
/// reset panels. The methods read these fields directly rather than taking parameters, so a
/// coroutine uses whatever text the fields hold when it reaches each server call, not the text
/// present when the button was pressed.
/// </summary>
public class LoginSystem : SingletonMonoBehaviour<LoginSystem> {
    /// <summary>
    /// Screens the canvas can show. The CurMode setter reads them to switch panels, and
    /// CancleRegister and the author upload check RESET_AUTHOR_INFO to close the canvas instead of
    /// returning to the login screen.
    /// </summary>
    public enum Mode { LOGIN, REGISTER, AUTHOR_INFO, RESET_AUTHOR_INFO, AUTH_INFO, FORGOT_PASSWOD, RESET_PASSWORD}
    /// <summary>
    /// Backing field of CurMode. Writing it directly changes no panels, so code that switches
    /// screens goes through the property.
    /// </summary>
    public Mode m_Mode;
    public Canvas LoginCanvas;
    public GameObject LoginPanel;
    public GameObject RegisterPanel;
    public GameObject AuthInfoPanel;
    public GameObject SetUserInfoPanel;
    public GameObject ForgotPasswordPanel;
    public GameObject ResetPasswordPanel;

    public InputField Login_Username;
    public InputField Login_Password;
    public Text Login_Warning;
    public InputField Register_Username;
    public InputField Register_Password;
    public InputField Register_Email;
    public Text Register_Warning;

    public InputField Auth_Username;
    public InputField Auth_Password;
    public InputField Auth_Email;
    public InputField Auth_Code;
    public Text Auth_Warning;
    /// <summary>
    /// Chooses which coroutine ConfirmEmail starts. Run_Register sets it to true when a new account
    /// needs activation, and TryLogin sets it to false when an existing account does. No other code
    /// assigns it.
    /// </summary>
    bool AuthForRegister;

    /// <summary>
    /// Seconds left before another code request. Update lowers it by frame time, and ResendCAPCHA,
    /// ConfirmEmail and Register all return without a message while it is above zero.
    /// </summary>
    float SendAuthCoolDown;
    public Text SendAuthCoolDownText;
    public Button SendAuthBtn;

    public InputField Forgot_Username;
    public InputField Forgot_Email;
    public Text Forgot_Info;

    public InputField Reset_NewPassword;
    public InputField Reset_Confirm;
    public Text Reset_Info;

    public Sprite DefaultPortrait;

    /// <summary>
    /// Setting the mode rebuilds visibility branch by branch: each branch lists the panels and
    /// buttons it turns on or off. Anything a branch does not mention keeps the state left by the
    /// previous mode, so a new panel or button must be handled in every branch.
    /// </summary>
    public Mode CurMode
    {
        get
        {
            return m_Mode;
        }
        set
        {
            m_Mode = value;
            // Login screen. It also empties the author profile inputs and restores the default
            // portrait, so a previous registration's data does not reappear, and it hides every
            // other panel.
            if (m_Mode == Mode.LOGIN)
            {
                Btn_GotoRegister.gameObject.SetActive(true);
                Btn_Login.gameObject.SetActive(true);
                Btn_Cancle.gameObject.SetActive(false);
                Btn_Register.gameObject.SetActive(false);
                Btn_EndRegister.gameObject.SetActive(false);
                LableLanguage.gameObject.SetActive(false);
                LableCountry.gameObject.SetActive(false);
                AuthorInfoObj.SetActive(false);
                DescriptionShort.text = string.Empty;
                Description.text = string.Empty;
                FacebookURL.text = string.Empty;
                TwitterURL.text = string.Empty;
                deviantArtURL.text = string.Empty;
                PixivURL.text = string.Empty;
                PlurkURL.text = string.Empty;
                Portrait.sprite = DefaultPortrait;
                LoginPanel.SetActive(true);
                RegisterPanel.SetActive(false);
                SetUserInfoPanel.SetActive(false);
                AuthInfoPanel.SetActive(false);
                ForgotPasswordPanel.SetActive(false);
                ResetPasswordPanel.SetActive(false);
            }
            else if (m_Mode == Mode.REGISTER)
            {
                // Register screen. The register fields and profile inputs are emptied every time
                // this mode is entered, so switching away and back loses what was typed.
                Btn_Cancle.gameObject.SetActive(true);
                Btn_Register.gameObject.SetActive(true);
                Btn_GotoRegister.gameObject.SetActive(false);
                Btn_Login.gameObject.SetActive(false);
                Btn_EndRegister.gameObject.SetActive(false);
                LableLanguage.gameObject.SetActive(true);
                LableCountry.gameObject.SetActive(true);
                LoginPanel.SetActive(false);
                RegisterPanel.SetActive(true);
                SetUserInfoPanel.SetActive(false);
                AuthInfoPanel.SetActive(false);
                ResetPasswordPanel.SetActive(false);
                ForgotPasswordPanel.SetActive(false);
                Register_Username.text = string.Empty;
                Register_Password.text = string.Empty;
                Register_Email.text = string.Empty;
                EndRegister_Name.text = string.Empty;
                DescriptionShort.text = string.Empty;
                Description.text = string.Empty;
                FacebookURL.text = string.Empty;
                TwitterURL.text = string.Empty;
                deviantArtURL.text = string.Empty;
                PixivURL.text = string.Empty;
                PlurkURL.text = string.Empty;
                Portrait.sprite = DefaultPortrait;

                // When the server forces the China region, country and language are fixed to CN
                // and zh-cn and their selectors are disabled. Register applies the same two values
                // in code, so the result does not depend on these buttons.
                if (ComicServer.instance.ForceToChina)
                {
                    Btn_SelectCountry.Btn.interactable = false;
                    Btn_SelectCountry.Txt.text = "CN";
                    Btn_SelectLanguage.Btn.interactable = false;
                    Btn_SelectLanguage.Txt.text = "zh-cn";
                }
                // Locks the first description fragment's language dropdown. Its caption is the
                // editor language from PrefData, passed through
                // EditorCore.LanguageStringForClient_Editor.
                AuthorDescriptionFragmentUIs[0].Language.interactable = false;
                AuthorDescriptionFragmentUIs[0].Language.captionText.text = EditorCore.LanguageStringForClient_Editor(PrefData.GetString(SaveStringsOptions.Editor_Language));
            }
            else if(m_Mode == Mode.AUTHOR_INFO)
            {
                // Profile step reached after sign-up. It shows the profile panel with the finish
                // button but does not touch the Login, GotoRegister or Cancel buttons, so those
                // keep whatever state the earlier mode gave them.
                Btn_Register.gameObject.SetActive(false);
                Btn_EndRegister.gameObject.SetActive(true);
                AuthorInfoObj.SetActive(true);
                LableLanguage.gameObject.SetActive(false);
                LableCountry.gameObject.SetActive(false);
                LoginPanel.SetActive(false);
                RegisterPanel.SetActive(false);
                SetUserInfoPanel.SetActive(true);
                AuthInfoPanel.SetActive(false);
                ResetPasswordPanel.SetActive(false);
                ForgotPasswordPanel.SetActive(false);
                Debug.Log(EditorCore.LanguageStringForClient_Editor(PrefData.GetString(SaveStringsOptions.Editor_Language)));
                AuthorDescriptionFragmentUIs[0].Language.captionText.text = EditorCore.LanguageStringForClient_Editor(PrefData.GetString(SaveStringsOptions.Editor_Language));
                AuthorDescriptionFragmentUIs[0].Language.interactable = false;
                Debug.Log("m_Mode == Mode.AUTHOR_INFO");
            }
            else if (m_Mode == Mode.RESET_AUTHOR_INFO)
            {
                // Same profile panel, used to edit an existing author. Unlike REGISTER it does not
                // clear the profile inputs. It shows Cancel, which in this mode closes the whole
                // canvas.
                Btn_Cancle.gameObject.SetActive(true);
                Btn_Register.gameObject.SetActive(false);
                Btn_EndRegister.gameObject.SetActive(true);
                Btn_Login.gameObject.SetActive(false);
                Btn_GotoRegister.gameObject.SetActive(false);
                AuthorInfoObj.SetActive(true);
                LableLanguage.gameObject.SetActive(false);
                LableCountry.gameObject.SetActive(false);
                LoginPanel.SetActive(false);
                RegisterPanel.SetActive(false);
                SetUserInfoPanel.SetActive(true);
                AuthInfoPanel.SetActive(false);
                ResetPasswordPanel.SetActive(false);
                ForgotPasswordPanel.SetActive(false);
            }
            else if (m_Mode == Mode.AUTH_INFO)
            {
                // Activation screen. The password input is re-enabled here, so callers that
                // prefill and lock it must do so after setting this mode.
                Btn_Cancle.gameObject.SetActive(true);
                Btn_Register.gameObject.SetActive(false);
                Btn_EndRegister.gameObject.SetActive(true);
                Btn_Login.gameObject.SetActive(false);
                Btn_GotoRegister.gameObject.SetActive(false);
                AuthInfoPanel.SetActive(true);
                Auth_Password.interactable = true;
                LableLanguage.gameObject.SetActive(false);
                LableCountry.gameObject.SetActive(false);
                LoginPanel.SetActive(false);
                RegisterPanel.SetActive(false);
                SetUserInfoPanel.SetActive(false);
                AuthorInfoObj.SetActive(false);
                ResetPasswordPanel.SetActive(false);
                ForgotPasswordPanel.SetActive(false);
            }
            else if(m_Mode==Mode.RESET_PASSWORD)
            {
                // Shows only the reset panel. The new-password and confirm inputs keep any earlier
                // text.
                Btn_Cancle.gameObject.SetActive(true);
                Btn_Register.gameObject.SetActive(false);
                Btn_EndRegister.gameObject.SetActive(true);
                Btn_Login.gameObject.SetActive(false);
                Btn_GotoRegister.gameObject.SetActive(false);
                AuthInfoPanel.SetActive(false);
                Auth_Password.interactable = true;
                LableLanguage.gameObject.SetActive(false);
                LableCountry.gameObject.SetActive(false);
                LoginPanel.SetActive(false);
                RegisterPanel.SetActive(false);
                SetUserInfoPanel.SetActive(false);
                AuthorInfoObj.SetActive(false);
                ResetPasswordPanel.SetActive(true);
                ForgotPasswordPanel.SetActive(false);
            }
            else if(m_Mode==Mode.FORGOT_PASSWOD)
            {
                // Clears the username, email and info text of the forgot-password panel before
                // showing it, so a previous lookup's result is not left on screen.
                Btn_Cancle.gameObject.SetActive(true);
                Btn_Register.gameObject.SetActive(false);
                Btn_EndRegister.gameObject.SetActive(true);
                Btn_Login.gameObject.SetActive(false);
                Btn_GotoRegister.gameObject.SetActive(false);
                Forgot_Email.text = string.Empty;
                Forgot_Username.text = string.Empty;
                Forgot_Info.text = string.Empty;
                LableLanguage.gameObject.SetActive(false);
                LableCountry.gameObject.SetActive(false);
                AuthInfoPanel.SetActive(false);
                LoginPanel.SetActive(false);
                RegisterPanel.SetActive(false);
                SetUserInfoPanel.SetActive(false);
                AuthorInfoObj.SetActive(false);
                ResetPasswordPanel.SetActive(false);
                ForgotPasswordPanel.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Local checks before any network call. Username and password each need at least 8 characters,
    /// and the first failing check writes its text to Login_Warning and stops. Example: a
    /// 7-character username never reaches TryLogin, whatever the password.
    /// </summary>
    public void Login()
    {
        if (Login_Username.text.Length < 8){
            Login_Warning.text = "Name must atleast has 8 characters.";
            return;
        }
        if (Login_Password.text.Length < 8)
        {
            Login_Warning.text = "Password must atleast has 8 characters.";
            return;
        }
        // The old warning is cleared only after both checks pass.
        Login_Warning.text = string.Empty ;
        StartCoroutine(TryLogin());
    }

    public GameObject Sub1;
    public GameObject Sub2;
    public GameObject AuthorInfoObj;
    /// <summary>
    /// Indexed directly at 0, 1 and 2 by the ShowDescription methods and at 0 by CurMode and
    /// StartCompleteRegister, so the list needs at least three entries.
    /// </summary>
    public List<AuthorDescriptionFramgentUI> AuthorDescriptionFragmentUIs;


    public InputField DescriptionShort;
    public InputField Description;
    public InputField EndRegister_Name;
    /// <summary>
    /// Replaced by WriteAuthorXML with the profile values. This class only builds it and never
    /// reads it back.
    /// </summary>
    public JsonData AuthorData = new JsonData();
    public InputField FacebookURL;
    public InputField TwitterURL;
    public InputField deviantArtURL;
    public InputField PixivURL;
    public InputField PlurkURL;
    public InputField PixoStyleURL;



    public Image Portrait;
    /// <summary>
    /// Set from the chosen preview in GetCover. SavePortrait and the upload both drop its first
    /// seven characters before using it as a file path, and an empty value makes the upload skip
    /// the portrait step.
    /// </summary>
    public string PortraitPath;
    public PreviewData curPreviewData;


    public ButtonBase Btn_SelectLanguage;
    public ButtonBase Btn_SelectCountry;

    /// <summary>
    /// Filled by the selection callbacks at the end of the class, or forced to CN and zh-cn by
    /// Register in the China region.
    /// </summary>
    public string CurLanguage;
    public string CurCountry;
    public Text LableLanguage;
    public Text LableCountry;

    public EditorLanguageSelection LanguageSelect;
    public CountrySelection CountrySelect;

    /// <summary>
    /// Swaps the logo button for the two server buttons. HideServerSelection reverses the swap.
    /// </summary>
    public void ShowServerSelection()
    {
        BtnLogo.gameObject.SetActive(false);
        BtnServerTesting.gameObject.SetActive(true);
        BtnServerOfficial.gameObject.SetActive(true);
    }

    public Button BtnLogo;
    public Button BtnServerTesting;
    public Button BtnServerOfficial;

    /// <summary>
    /// Copies the flag into ComicServer.instance.P_ParadiseMode before restoring the logo button,
    /// so server calls made afterwards see the choice.
    /// </summary>
    public void HideServerSelection(bool TestingServer)
    {
        BtnLogo.gameObject.SetActive(true);
        ComicServer.instance.P_ParadiseMode = TestingServer;
        BtnServerTesting.gameObject.SetActive(false);
        BtnServerOfficial.gameObject.SetActive(false);
    }
    /// <summary>
    /// Shown in EditorVersionText by Start and by the key shortcuts in Update. TryLogin also sends
    /// EditorVersion to the server to fetch update information.
    /// </summary>
    public string EditorVersion, EditorDate;
    public Text EditorVersionText;
    /// <summary>
    /// Sign-in flow. It waits for ComicServer.SignIn, whose callback replaces result with the
    /// server reply. On Success it stores the credentials and UID, fetches the download and upload
    /// gateways, then requests editor update info. The stories load and the canvas closes only if
    /// that request also succeeds. The other branches handle an account that needs email
    /// activation, a used one-time password, and any other message.
    /// </summary>
    public IEnumerator TryLogin()
    {
        // Keeps the canvas object active while the coroutine runs; Unity stops a MonoBehaviour's
        // coroutines when its GameObject is deactivated.
        gameObject.SetActive(true);
        JsonData result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SignIn(Login_Username.text, Login_Password.text, (value) =>
        {
            result = value;
        }));

        if (result["Status"].ToString() == "Success")
        {
            Debug.Log("Set SaveStringsOptions.User_Name to : " + Login_Username.text);
            Debug.Log("Set SaveStringsOptions.User_Password");
            // Saved only after a successful sign-in, so a failed attempt leaves the stored
            // credentials unchanged.
            PrefData.SetString(SaveStringsOptions.User_Username, Login_Username.text);
            PrefData.SetString(SaveStringsOptions.User_Password, Login_Password.text);
           
            // The UID from the sign-in reply becomes EditorCore's current author id.
            EditorCore.EC.CurAID = result["UID"].ToString();

            JsonData UpdateData = new JsonData();

            // The two gateway requests run one after the other, and each yield waits for its
            // request to finish before the update check starts.
            yield return StartCoroutine(ComicServer.instance.GetGateway("DownloadData"));
            yield return StartCoroutine(ComicServer.instance.GetGateway("UploadData"));

            yield return StartCoroutine(ComicServer.instance.GetUpdateInfo_Editor(EditorVersion, (value) =>
            {
                UpdateData = value;
            }));
            // The update check decides whether the user enters the editor. If it fails, its
            // Message is shown and the login screen stays open even though sign-in succeeded and
            // the credentials are already saved.
            if (UpdateData["Status"].ToString() == "Success")
            {
                // The raw update JSON is shown to the user and logged before it is parsed into
                // UpdateInfo.
                MessageSystem.Instance.ShowMessage(UpdateData.ToJson(), true);
                Debug.Log(UpdateData.ToJson());
                // A parse failure does not block entry. The catch shows the exception, ensures the
                // ACProject folder exists, and writes the exception text to LoginErrorLog.txt in
                // that folder.
                try
                {
                    MessageSystem.Instance.curUpdateInfo = JsonConvert.DeserializeObject<UpdateInfo>(UpdateData.ToJson());
                    // The ACProject folder under Application.dataPath is ensured on the success
                    // path as well as in the catch.
                    string FilePath = Path.Combine(Application.dataPath, "ACProject");
                    DirectoryInfo Dir = new DirectoryInfo(FilePath);
                    if (!Dir.Exists)
                    {
                        Dir.Create();
                    }
                }
                catch (Exception e)
                {
                    MessageSystem.Instance.ShowMessage(e.ToString(),true);
                    string FilePath = Path.Combine(Application.dataPath, "ACProject");
                    DirectoryInfo Dir = new DirectoryInfo(FilePath);
                    if (!Dir.Exists)
                    {
                        Dir.Create();
                    }
                    FilePath = Path.Combine(FilePath, "LoginErrorLog.txt");
                    var JsonFile = new FileInfo(FilePath);
                    StreamWriter writer;
                    if (!JsonFile.Exists)
                    {
                        writer = JsonFile.CreateText();
                    }
                    else
                    {
                        // An existing log is deleted and recreated, so the file holds only the
                        // latest exception.
                        JsonFile.Delete();
                        writer = JsonFile.CreateText();
                    }
                    writer.Write(e.ToString());
                    writer.Close();
                }

                // Runs after either the try or the catch, so an update-info parse failure still
                // loads the stories and closes the login canvas.
                ProjectManager.PM.LoadStories();
                GoToProject();
            }
            else {
                MessageSystem.Instance.ShowMessage(UpdateData["Message"].ToString(), true);
                Debug.Log("Something goes wrong in try login");
            }
        }
        else if (result["Message"].ToString() == "Error: Account need activation with email authentication")
        {
            // Chosen by the server's exact message text. The activation screen opens with
            // AuthForRegister false, the login username and password copied in, and the cooldown
            // set to zero so a code can be requested at once.
            Debug.Log("Need Auth");
            AuthForRegister = false;
            // The mode is set before the fields are filled because the AUTH_INFO branch re-enables
            // the password input. Locking it afterwards keeps it locked.
            CurMode = Mode.AUTH_INFO;
            Auth_Username.text = Login_Username.text;
            Auth_Password.text = Login_Password.text;
            Auth_Password.interactable = false;
            Auth_Email.text = string.Empty;
            Auth_Code.text = string.Empty;
            Auth_Warning.text = string.Empty;
            SendAuthCoolDown = 0.0f;
        }
        else if (result["Message"].ToString() == "UsedOneTimePassword")
        {
            // Only logged: a used one-time password changes no screen and shows no message.
            Debug.Log("Need Reset");
        }
        else {
            MessageSystem.Instance.ShowMessage(result["Message"].ToString(), true);
            Debug.Log("Something goes wrong in try login");
        }
    }
    public string TempName;
    /// <summary>
    /// Each frame checks seven held-key combinations. Each of the first six stores the server as
    /// not official with a fixed location name, rewrites the version label and reloads scene 0.
    /// Each combination is a separate if, so several can run in one frame. LoadScene completes on
    /// the next frame, so the last block that ran decides the stored location. Example: holding
    /// Tab, 1, 2 and 0 together stores Paradise.
    /// </summary>
    public void Update()
    {
        if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.Alpha1) && Input.GetKey(KeyCode.Alpha0))
        {
            PrefData.SetString(SaveStringsOptions.Editor_ServerSetToOffial, "False");
            PrefData.SetString(SaveStringsOptions.Editor_ServerLocation, "USA");
            EditorVersionText.text = "Version : " + EditorVersion + " " + PrefData.GetString(SaveStringsOptions.Editor_ServerLocation) + " " + EditorDate;
            SceneManager.LoadScene(0);
        }
        if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.Alpha2) && Input.GetKey(KeyCode.Alpha0))
        {
            PrefData.SetString(SaveStringsOptions.Editor_ServerSetToOffial, "False");
            PrefData.SetString(SaveStringsOptions.Editor_ServerLocation, "Paradise");
            EditorVersionText.text = "Version : " + EditorVersion + " " + PrefData.GetString(SaveStringsOptions.Editor_ServerLocation) + " " + EditorDate;
            SceneManager.LoadScene(0);
        }
        if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.Alpha3) && Input.GetKey(KeyCode.Alpha0))
        {
            PrefData.SetString(SaveStringsOptions.Editor_ServerSetToOffial, "False");
            PrefData.SetString(SaveStringsOptions.Editor_ServerLocation, "Japan");
            EditorVersionText.text = "Version : " + EditorVersion + " " + PrefData.GetString(SaveStringsOptions.Editor_ServerLocation) + " " + EditorDate;
            SceneManager.LoadScene(0);
        }
        if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.Alpha4) && Input.GetKey(KeyCode.Alpha0))
        {
            PrefData.SetString(SaveStringsOptions.Editor_ServerSetToOffial, "False");
            PrefData.SetString(SaveStringsOptions.Editor_ServerLocation, "Taiwan");
            EditorVersionText.text = "Version : " + EditorVersion + " " + PrefData.GetString(SaveStringsOptions.Editor_ServerLocation) + " " + EditorDate;
            SceneManager.LoadScene(0);
        }
        if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.Alpha5) && Input.GetKey(KeyCode.Alpha0))
        {
            PrefData.SetString(SaveStringsOptions.Editor_ServerSetToOffial, "False");
            PrefData.SetString(SaveStringsOptions.Editor_ServerLocation, "Canada");
            EditorVersionText.text = "Version : " + EditorVersion + " " + PrefData.GetString(SaveStringsOptions.Editor_ServerLocation) + " " + EditorDate;
            SceneManager.LoadScene(0);
        }
        if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.Alpha6) && Input.GetKey(KeyCode.Alpha0))
        {
            PrefData.SetString(SaveStringsOptions.Editor_ServerSetToOffial, "False");
            PrefData.SetString(SaveStringsOptions.Editor_ServerLocation, "China");
            EditorVersionText.text = "Version : " + EditorVersion + " " + PrefData.GetString(SaveStringsOptions.Editor_ServerLocation) + " " + EditorDate;
            SceneManager.LoadScene(0);
        }
        // Tab with 0 and O returns to the official server. The setting ends as "True", and the
        // version label drops the location.
        if (Input.GetKey(KeyCode.Tab) && Input.GetKey(KeyCode.Alpha0) && Input.GetKey(KeyCode.O))
        {
            PrefData.SetString(SaveStringsOptions.Editor_ServerSetToOffial, "False");
            PrefData.SetString(SaveStringsOptions.Editor_ServerSetToOffial, "True");
            EditorVersionText.text = "Version : " + EditorVersion + " " + EditorDate;
            SceneManager.LoadScene(0);
        }

        // Cooldown display. While time remains, the button is disabled and shows the whole seconds
        // left, truncated by the int cast: 9.7 s shows (9) and 0.4 s shows (0). At zero or below,
        // the else branch runs every frame, making the button interactable and fully opaque and
        // clearing the label.
        if (SendAuthCoolDown > 0.0f)
        {
            SendAuthCoolDown -= Time.deltaTime;
            SendAuthBtn.interactable = false;
            int t_Number = (int)SendAuthCoolDown;
            SendAuthCoolDownText.text = "(" + t_Number.ToString() + ")";
        }
        else {
            SendAuthBtn.image.color = Color.white;
            SendAuthBtn.interactable = true;
            SendAuthCoolDownText.text = string.Empty;
        }
    }
    public void GetUploadGateway() {
        StartCoroutine(RunGetUploadGateway());
    }
    /// <summary>
    /// Stores the reply's URL as ComicServer.CurUploadGateWay only on Success. The URL is read for
    /// the log line before Status is checked.
    /// </summary>
    public IEnumerator RunGetUploadGateway()
    {
        JsonData result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.GetUploadGateway((value) =>
        {
            result = value;
        }));
        Debug.Log("UploadGateway : " + result["URL"].ToString());
        if (result["Status"].ToString() == "Success")
        {
            ComicServer.instance.CurUploadGateWay = result["URL"].ToString();
        }
        else
        {
            Debug.Log("Something goes wrong in try login");
        }
    }

    public Button Btn_Cancle;
    public Button Btn_Register;
    public Button Btn_GotoRegister;
    public Button Btn_Login;
    public Button Btn_EndRegister;
    /// <summary>
    /// Reopens the canvas without changing CurMode, so it shows the screen that was last set, with
    /// the finish button hidden.
    /// </summary>
    public void ShowLoginSystem() {
        gameObject.SetActive(true);
        Btn_EndRegister.gameObject.SetActive(false);
    }
    // Use this for initialization
    public void Start () {
        
        // A sorting order of 1 draws this canvas above canvases with lower order, and the login
        // screen is set first. The saved username is prefilled only when the stored username and
        // password both have at least 8 characters, the same length rule Login applies. The
        // password field itself is never prefilled.
        LoginCanvas.sortingOrder = 1;
        CurMode = Mode.LOGIN;
        Debug.Log(PrefData.Password.Length);
        Debug.Log(PrefData.Username.Length);
        if (PrefData.Password.Length >= 8 && PrefData.Username.Length >= 8)
        {
            Debug.Log("CurUsername: " + PrefData.Username);
            Login_Username.text = PrefData.Username;
        }
        EditorVersionText.text = "Version : " + EditorVersion + " " + PrefData.GetString(SaveStringsOptions.Editor_ServerLocation);   

    }
    /// <summary>
    /// Requests a new activation code for the address in Auth_Email. The format check comes before
    /// the cooldown check, so a malformed address gets a warning even during the cooldown, while a
    /// valid one during the cooldown is ignored without a message.
    /// </summary>
    public void ResendCAPCHA()
    {

        bool emailRegexSuccess = Regex.IsMatch(Auth_Email.text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
        if (!emailRegexSuccess) {
            Auth_Warning.text =LanguageManager.Instance.GetLocalizedString_String ("Auth_ActivateAccount_Error_EMailFormat");
            return;
        }
        if (SendAuthCoolDown > 0.0f)
        {
            return;
        }
        StartCoroutine(RunInputEmail() );
    }
    /// <summary>
    /// Sends the code to an existing account using the username and password on the activation
    /// panel. The cooldown starts only on Success. The two known Info messages map to localized
    /// warnings, and any other message is shown as received.
    /// </summary>
    IEnumerator RunInputEmail()
    {
        JsonData SetEmailResult = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SendEmailToExistedAccount(Auth_Username.text, Auth_Password.text, Auth_Email.text, (value) =>
        {
            SetEmailResult = value;
        }));
        Debug.Log(SetEmailResult.ToJson());
        if (SetEmailResult["Status"].ToString() == "Success")
        {
            Auth_Warning.text =LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Info")+ Auth_Email.text;
            AuthBtnStartCoolDown();
        }
        else if (SetEmailResult["Message"].ToString() == "Info: Email always registered")
        {
            Auth_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
        }
        else if (SetEmailResult["Message"].ToString() == "Info: User always registered")
        {
            Auth_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Register_AlreadyRegister");
        }
        else
        {
            Auth_Warning.text = SetEmailResult["Message"].ToString();
        }
    }

    /// <summary>
    /// Starts a 10-second lock and makes the button half transparent. Update counts the lock down
    /// and restores the full colour when it reaches zero.
    /// </summary>
    public void AuthBtnStartCoolDown() {
        SendAuthCoolDown = 10.0f;
        SendAuthBtn.image.color =new Color(1.0f,1.0f,1.0f,0.5f);
    }
    /// <summary>
    /// Checks run in order: username length, password length, email format, then cooldown. The two
    /// length failures write to Register_Warning, the email failure writes to Auth_Warning, and
    /// AuthForRegister then picks which activation coroutine runs.
    /// </summary>
    public void ConfirmEmail() {
        if (Auth_Username.text.Length < 8)
        {
            Register_Warning.text = "Username must atleast has 8 characters.";
            return;
        }
        if (Auth_Password.text.Length < 8)
        {
            Register_Warning.text = "Password must atleast has 8 characters.";
            return;
        }

        bool emailRegexSuccess = Regex.IsMatch(Auth_Email.text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
        if (!emailRegexSuccess) {
            Auth_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_EMailFormat");
            return;
        }
        // An active cooldown also blocks confirming the code, not only resending it.
        if (SendAuthCoolDown > 0.0f) {
            return;
        }
        Register_Warning.text = string.Empty;
        if (AuthForRegister)
        {
            StartCoroutine(RunActivateAccountForRegister());
        }
        else {
            StartCoroutine(RunActivateAccount());
        }

    }
    /// <summary>
    /// Activation after sign-up. On Success it saves the credentials, signs in, sends the country
    /// and language chosen on the register screen, applies that language to the editor and opens
    /// the profile step. The sign-in reply in Data is overwritten by GetUserInfo before it is read,
    /// so only the user-info result reaches the final branch.
    /// </summary>
    IEnumerator RunActivateAccountForRegister() {
        JsonData SetEmailResult = new JsonData();
        yield return StartCoroutine(ComicServer.instance.ActivateExistedAccount(Auth_Username.text, Auth_Email.text, Auth_Code.text, (value) =>
        {
            SetEmailResult = value;
        }));
        Debug.Log(SetEmailResult.ToJson());
        if (SetEmailResult["Status"].ToString() == "Success")
        {
            PrefData.SetString(SaveStringsOptions.User_Username, Auth_Username.text);
            PrefData.SetString(SaveStringsOptions.User_Password, Auth_Password.text);
            JsonData Data = new JsonData();
            yield return StartCoroutine(ComicServer.instance.SignIn(Auth_Username.text, Auth_Password.text, (value) =>
            {
                Data = value;
            }));

            // Register_Username is sent here rather than Auth_Username. On this path Run_Register
            // copied the same name into the activation field.
            yield return StartCoroutine(ComicServer.instance.SetUserInfo(Register_Username.text, string.Empty, CurCountry, CurLanguage));
            EditorCore.Language = CurLanguage;

            PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.LanguageStringForClient_Editor(CurLanguage));
            ProjectManager.PM.SetLanguage(PrefData.GetString(SaveStringsOptions.Editor_Language), true);
            // The profile step opens before GetUserInfo returns. A Success reply only sets the
            // same mode again, and the need-activation reply is only logged.
            Goto_AuthorInfo();
            yield return StartCoroutine(ComicServer.instance.GetUserInfo((value) =>
            {
                Data = value;
            }));
            Debug.Log(Data.ToJson());
            if (Data["Status"].ToString() == "Success")
            {
                CurMode = Mode.AUTHOR_INFO;
            }
            else if (Data["Message"].ToString() == "Error: Account need activation with email authentication") {
                Debug.Log("NeedAuth");
            }

        }
        else if (SetEmailResult["Message"].ToString() == "Error: Code or Email Mismatch")
        {
            Auth_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_Code");
        }
        else if (SetEmailResult["Message"].ToString() == "Info: Email always registered")
        {
            Auth_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
        }
        else
        {
            Auth_Warning.text = SetEmailResult["Message"].ToString();
        }
    }
    /// <summary>
    /// Activation for an account found at login. It makes the same sign-in and user-info calls, and
    /// on Success copies the credentials into the login fields and returns to the login screen, so
    /// the user presses Login again to enter.
    /// </summary>
    IEnumerator RunActivateAccount()
    {
        JsonData SetEmailResult = new JsonData();
        yield return StartCoroutine(ComicServer.instance.ActivateExistedAccount(Auth_Username.text, Auth_Email.text, Auth_Code.text, (value) =>
        {
            SetEmailResult = value;
        }));
        Debug.Log(SetEmailResult.ToJson());
        if (SetEmailResult["Status"].ToString() == "Success")
        {
            PrefData.SetString(SaveStringsOptions.User_Username, Auth_Username.text);
            PrefData.SetString(SaveStringsOptions.User_Password, Auth_Password.text);

            JsonData Data = new JsonData();
            yield return StartCoroutine(ComicServer.instance.SignIn(Auth_Username.text, Auth_Password.text, (value) =>
            {
                Data = value;
            }));
            yield return StartCoroutine(ComicServer.instance.GetUserInfo((value) =>
            {
                Data = value;
            }));
            Debug.Log(Data.ToJson());
            if (Data["Status"].ToString() == "Success")
            {
                Login_Username.text = Auth_Username.text;
                Login_Password.text = Auth_Password.text;
                CurMode = Mode.LOGIN;
            }
            else if (Data["Message"].ToString() == "Error: Account need activation with email authentication") {
                Debug.Log("NeedAuth");
            }

        }
        else if (SetEmailResult["Message"].ToString() == "Error: Code or Email Mismatch")
        {
            Auth_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_Code");
        }
        else if (SetEmailResult["Message"].ToString() == "Info: Email always registered")
        {
            Auth_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
        }
        else
        {
            Auth_Warning.text = SetEmailResult["Message"].ToString();
        }
    }
    /// <summary>
    /// Validation runs in order: the forced China values, non-empty country and language,
    /// 8-character username and password, email format, then the cooldown.
    /// </summary>
    public void Register()
    {
        if (ComicServer.instance.ForceToChina) {
            CurLanguage = "zh-cn";
            CurCountry = "CN";
        }

        // The check compares with string.Empty, so a null value is not caught here.
        if (CurLanguage == string.Empty||CurCountry == string.Empty) {
            Register_Warning.text ="Please select your country and language.";
            return;
        }
        if (Register_Username.text.Length < 8)
        {
            Register_Warning.text = "Username must atleast has 8 characters.";
            return;
        }
        if (Register_Password.text.Length < 8)
        {
            Register_Warning.text = "Password must atleast has 8 characters.";
            return;
        }
        bool emailRegexSuccess = Regex.IsMatch(Register_Email.text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
        if (!emailRegexSuccess)
        {
            Register_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Error_EMailFormat");
            return;
        }
        if (SendAuthCoolDown > 0.0f)
        {
            return;
        }
        Register_Warning.text = string.Empty;
        // Credentials are stored in PrefData by key and through the Username and Password
        // properties before the server is contacted, so they are kept even if sign-up then fails.
        PrefData.SetString(SaveStringsOptions.User_Username, Register_Username.text);
        PrefData.SetString(SaveStringsOptions.User_Password, Register_Password.text);
        PrefData.Username = Register_Username.text;
        PrefData.Password = Register_Password.text;

        StartCoroutine(Run_Register());
    }

    /// <summary>
    /// Looks up the scene object named ComicServer again before signing up, so that object must
    /// exist. After SignUp succeeds it signs in at once: success sends country and language and
    /// opens the profile step, while a need-activation reply fills the activation screen from the
    /// register fields. A SignUp failure with a message other than the two Info cases leaves the
    /// warning unchanged.
    /// </summary>
    public IEnumerator Run_Register() {
        JsonData result = new JsonData();
        JsonData result2 = new JsonData();
        ComicServer.instance = GameObject.Find("ComicServer").GetComponent<ComicServer>();
        yield return StartCoroutine(ComicServer.instance.SignUp(Register_Username.text, Register_Password.text, Register_Email.text, (value) =>
        {
            result = value;
        }));

        if (result["Status"].ToString() == "Success")
        {
            yield return StartCoroutine(ComicServer.instance.SignIn(Register_Username.text, Register_Password.text, (value) => { result2 = value; }));
            if (result2["Status"].ToString() == "Success")
            {
                Debug.Log("Log in Success");
                yield return StartCoroutine(ComicServer.instance.SetUserInfo(Register_Username.text, string.Empty, CurCountry, CurLanguage));
                EditorCore.Language = CurLanguage;

                PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.LanguageStringForClient_Editor(CurLanguage));
                ProjectManager.PM.SetLanguage(PrefData.GetString(SaveStringsOptions.Editor_Language), true);
                Goto_AuthorInfo();

            }
            else if (result2["Message"].ToString() == "Error: Account need activation with email authentication") {
                Debug.Log("NeedAuth");
                // The mode is set before the fields are filled, as in TryLogin, because the
                // AUTH_INFO branch re-enables the password input. The input is locked again below,
                // and AuthForRegister is set to true so that ConfirmEmail runs the registration
                // variant.
                CurMode = Mode.AUTH_INFO;
                Auth_Username.text = Register_Username.text;
                Auth_Password.text = Register_Password.text;
                Auth_Password.interactable = false;
                Auth_Email.text = Register_Email.text;
                Auth_Code.text = string.Empty;
                Auth_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_Info")+Register_Email.text;
                AuthForRegister = true;
            }
            else {

                Register_Warning.text = result2["Message"].ToString();
            }
        }
        else if (result["Message"].ToString() == "Info: User always registered")
        {
            Register_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Register_AlreadyRegister");
        }
        else if (result["Message"].ToString() == "Info: Email always registered")
        {
            Register_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Auth_ActivateAccount_EmailAlreadyUsed");
        }
    }
    /// <summary>
    /// Prepares the update message in MessageSystem, then hides the canvas and the profile object
    /// and re-shows the register button for the next time the canvas opens.
    /// </summary>
    public void GoToProject() {

        MessageSystem.Instance.InitUpdateMessage();
        gameObject.SetActive(false);
        AuthorInfoObj.gameObject.SetActive(false);
        Btn_GotoRegister.gameObject.SetActive(true);
    }
    public void Goto_ForgotPassword() {
        CurMode = Mode.FORGOT_PASSWOD;
    }
    public void Goto_ResetPassword() {
        CurMode = Mode.RESET_PASSWORD;
    }
    public void Goto_AuthorInfo()
    {
        CurMode = Mode.AUTHOR_INFO;
    }
    public void Goto_Register()
    {
        CurMode = Mode.REGISTER;
        AuthorInfoObj.gameObject.SetActive(false);
    }
    /// <summary>
    /// In RESET_AUTHOR_INFO, cancelling closes the canvas and leaves the mode unchanged. From any
    /// other mode it returns to the login screen and hides the profile controls.
    /// </summary>
    public void CancleRegister()
    {
        if (CurMode == Mode.RESET_AUTHOR_INFO)
        {
            gameObject.SetActive(false);
            return;
        }
        CurMode = Mode.LOGIN;
        AuthorInfoObj.gameObject.SetActive(false);
        Btn_EndRegister.gameObject.SetActive(false);
    }

    /// <summary>
    /// Required before upload: a display name, the long and short introductions, a portrait other
    /// than the loading-failure sprite, and a language on the first description fragment. The first
    /// missing item is reported and nothing is sent. The default portrait passes the portrait
    /// check.
    /// </summary>
    public void StartCompleteRegister()
    {
        if (string.IsNullOrEmpty(EndRegister_Name.text))
        {
            MessageSystem.Instance.ShowMessage("Please fill up the Name to continue.", true);
            return;
        }
        if (string.IsNullOrEmpty(Description.text))
        {

            MessageSystem.Instance.ShowMessage("Please fill up the Self-Introdution to continue.", true);
            return;
        }
        if (string.IsNullOrEmpty(DescriptionShort.text))
        {

            MessageSystem.Instance.ShowMessage("Please fill up the Short Introdution to continue.", true);
            return;
        }
        if (Portrait.sprite == Loading.Sprite_Failed)
        {

            MessageSystem.Instance.ShowMessage("Please upload a 512x512 jpg file as portrait.", true);
            return;
        }
        if (string.IsNullOrEmpty(AuthorDescriptionFragmentUIs[0].GetLanguage()))
        {

            MessageSystem.Instance.ShowMessage("Please select a language.", true);
            return;
        }
        StartCoroutine(UploaAuthorInfo());
    }
    /// <summary>
    /// Fetches the upload gateway first. If a portrait path is set, the portrait is uploaded first
    /// and the flow stops if that fails. Both paths then send the display name with SetUserInfo and
    /// the profile with SetAuthorInfo, showing 1/3 and 2/3 as progress.
    /// </summary>
    private IEnumerator UploaAuthorInfo() {
        JsonData result = new JsonData();
        JsonData result2 = new JsonData();
        JsonData UploadGatewayResult = new JsonData();
        MessageSystem.Instance.ShowMessage("Registering...", false);
        yield return StartCoroutine(ComicServer.instance.GetGateway("UploadData"));

        // Converts the current upload gateway string into a JsonData through LitJson's string
        // conversion.
        UploadGatewayResult = (JsonData)ComicServer.instance.CurUploadGateWay;
        if (!string.IsNullOrEmpty(PortraitPath))
        {
           
            // Drops the first seven characters of PortraitPath, as SavePortrait does, to get the
            // path of the file to upload.
            yield return StartCoroutine(ComicServer.instance.UploadAuthorPortrait(PortraitPath.Remove(0, 7), (value) =>
            {
                result2 = value;
            }));
            if (result2["Status"].ToString() == "Success")
            {
                MessageSystem.Instance.ShowMessage("1/3", false);
                // Unlike the calls in Run_Register and RunActivateAccountForRegister, country and
                // language are passed as empty strings here.
                yield return StartCoroutine(ComicServer.instance.SetUserInfo(EndRegister_Name.text, string.Empty, string.Empty, string.Empty));
                MessageSystem.Instance.ShowMessage("2/3", false);
                yield return StartCoroutine(ComicServer.instance.SetAuthorInfo((value) =>
                {
                    result = value;
                }));
                if (result["Status"].ToString() == "Success")
                {

                    if (CurMode != Mode.RESET_AUTHOR_INFO)
                    {
                        MessageSystem.Instance.ShowMessage("Update complete", true);
                    }
                    else {
                        gameObject.SetActive(false);
                        MessageSystem.Instance.ShowMessage("Update complete", true);
                    }

                    AuthorInfoObj.gameObject.SetActive(false);
                    Btn_EndRegister.gameObject.SetActive(false);
                    // The mode is checked again after the profile controls are hidden. In
                    // RESET_AUTHOR_INFO the flow ends with the canvas closed, and in any other
                    // mode CompleteRegister finishes the registration.
                    if (CurMode == Mode.RESET_AUTHOR_INFO)
                    {
                        MessageSystem.Instance.ShowMessage("Update complete", true);
                        gameObject.SetActive(false);
                    }
                    else {
                        MessageSystem.Instance.ShowMessage("Update complete", true);
                        CompleteRegister();
                    }
                    
                }
                else {
                    MessageSystem.Instance.ShowMessage("Update Failed", true);
                }
            }
            else {
                MessageSystem.Instance.ShowMessage("Failed On Upload Portrait", true);
            }
        }
        else
        {
           
            // Same sequence without a portrait upload. The result check below follows the same
            // branches.
            MessageSystem.Instance.ShowMessage("1/3", false);
            yield return StartCoroutine(ComicServer.instance.SetUserInfo(EndRegister_Name.text, string.Empty, string.Empty, string.Empty));
            MessageSystem.Instance.ShowMessage("2/3", false);
            yield return StartCoroutine(ComicServer.instance.SetAuthorInfo((value) =>
            {
                result = value;
            }));
            if (result["Status"].ToString() == "Success")
            {
                if (CurMode == Mode.RESET_AUTHOR_INFO)
                {
                    MessageSystem.Instance.ShowMessage("Update complete", true);
                    gameObject.SetActive(false);
                }

                AuthorInfoObj.gameObject.SetActive(false);
                Btn_EndRegister.gameObject.SetActive(false);
                if (CurMode == Mode.RESET_AUTHOR_INFO)
                {
                    gameObject.SetActive(false);
                    MessageSystem.Instance.ShowMessage("Update complete", true);
                }
                else {
                    CompleteRegister();
                    MessageSystem.Instance.ShowMessage("Update complete", true);
                }
            }
            else
            {
                MessageSystem.Instance.ShowMessage("Update Failed", true);
            }
        }
    }

    public void SendNewPassword() {
        StartCoroutine(RunSendNewPassword());
    }
    /// <summary>
    /// Asks the server to email a new password for the given username and address. On Success the
    /// login screen opens with the username filled in and a localized note that ends with the
    /// address. Only the User-not-found message is reported on the forgot panel; other failures
    /// leave it unchanged.
    /// </summary>
    IEnumerator RunSendNewPassword() {
        JsonData result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.Forget(Forgot_Username.text, Forgot_Email.text, (value) => {
            result = value;
        }));
        Debug.Log(result.ToJson());
        if (result["Status"].ToString() == "Success")
        {
            CurMode = Mode.LOGIN;
            Login_Username.text = Forgot_Username.text;
            Login_Warning.text = LanguageManager.Instance.GetLocalizedString_String("Register_CheckNewPasswordByEmail") + Forgot_Email.text;
        }
        else if (result["Message"].ToString() == "Error: User not found") {
            Forgot_Info.text = LanguageManager.Instance.GetLocalizedString_String("Register_ErrorNoMatchedInfo");
        }
    }
    /// <summary>
    /// Current password sent with the change request. This class never assigns it.
    /// </summary>
    public string OldPassword;
    /// <summary>
    /// Only checks that the two new-password fields are exactly equal, with no length rule. Login,
    /// which runs after a successful change, still rejects a password shorter than 8 characters.
    /// </summary>
    public void ResetPassword() {
        if (Reset_NewPassword.text == Reset_Confirm.text)
        {
            StartCoroutine(RunResetPassword());
        }
        else {
            Reset_Info.text = LanguageManager.Instance.GetLocalizedString_String("Register_PasswordNotMatch");
        }
    }
    IEnumerator RunResetPassword() {
        JsonData result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SetUserInfo_ChangePassword(OldPassword, Reset_NewPassword.text, (value) =>
        {
            result = value;
        }));
        Debug.Log(result.ToJson());
        // On Success the new password goes into the login field and Login runs at once, using
        // whatever Login_Username already holds.
        if (result["Status"].ToString() == "Success")
        {
            CurMode = Mode.LOGIN;
            Login_Password.text = Reset_NewPassword.text;
            Login();
        }
        else if (result["Message"].ToString() == "Error: User not found")
        {
            Reset_Info.text = result["Message"].ToString();
        }
    }
    /// <summary>
    /// Writes the local author file, returns to the login screen with the register credentials
    /// prefilled, stores the display name under User_Name and applies CurLanguage as the project
    /// language.
    /// </summary>
    public void CompleteRegister() {
        WriteAuthorXML();
        CurMode = Mode.LOGIN;
        AuthorInfoObj.gameObject.SetActive(false);
        Btn_EndRegister.gameObject.SetActive(false);
        Login_Username.text = Register_Username.text;
        Login_Password.text = Register_Password.text;
        PrefData.SetString(SaveStringsOptions.User_Name, EndRegister_Name.text);
        ProjectManager.PM.SetLanguage(CurLanguage, false);
        MessageSystem.Instance.ShowMessage("Register complete", true);
        Debug.Log("CompleteRegister");
    }
    /// <summary>
    /// Writes the profile as an XML string to ACProject/UID/username under Application.dataPath,
    /// replacing any existing file, and rebuilds AuthorData from the same fields. Field text is
    /// concatenated into the XML as typed.
    /// </summary>
    public void WriteAuthorXML()
    {
        StreamWriter writer;
        DirectoryInfo Dir = new DirectoryInfo(Application.dataPath + "/Authors");
        // The file name is the register username with no extension, and parent folders are created
        // if missing. Example: UID 42 with username authorname1 gives ACProject/42/authorname1.
        FileInfo JsonFile = new FileInfo(Application.dataPath + "/ACProject/" + ComicServer.s_UID + "/" + Register_Username.text);
        JsonFile.Directory.Create();

        if (!JsonFile.Exists)
        {
            writer = JsonFile.CreateText();
        }
        else
        {
            JsonFile.Delete();
            writer = JsonFile.CreateText();
        }
        string FullXML = "<AuthorData>" +
                                "<Author>" +
                                    "<Name>" + EndRegister_Name.text + "</Name>" +
                                    "<DescriptionShort>" + DescriptionShort.text + "</DescriptionShort>" +
                                    "<Description>" + Description.text + "</Description>" +
                                    "<FacebookURL>" + FacebookURL.text + "</FacebookURL>" +
                                    "<TwiterURL>" + TwitterURL.text + "</TwiterURL>" +
                                    "<deviantArtURL>" + deviantArtURL.text + "</deviantArtURL>" +
                                    "<PixivURL>" + PixivURL.text + "</PixivURL>" +
                                    "<PlurkURL>" + PlurkURL.text + "</PlurkURL>" +
                                "</Author>" +
                            "</AuthorData>";
        AuthorData = new JsonData();
        AuthorData["Name"] = EndRegister_Name.text;
        AuthorData["DescriptionShort"] = WWW.EscapeURL(DescriptionShort.text);
        AuthorData["Description"] = WWW.EscapeURL(Description.text);
        AuthorData["FacebookURL"] = FacebookURL.text;
        AuthorData["TwiterURL"] = TwitterURL.text;
        AuthorData["deviantArtURL"] = deviantArtURL.text;
        AuthorData["PixivURL"] = PixivURL.text;
        AuthorData["PlurkURL"] = PlurkURL.text;

        if (string.IsNullOrEmpty(EndRegister_Name.text)) { AuthorData["Name"] =null; }
        if (string.IsNullOrEmpty(DescriptionShort.text)) { AuthorData["DescriptionShort"] = null; } 
        if (string.IsNullOrEmpty(Description.text)) { AuthorData["Description"] = null; } 
        if (string.IsNullOrEmpty(FacebookURL.text)) { AuthorData["FacebookURL"] = null; } 
        if (string.IsNullOrEmpty(FacebookURL.text)) { AuthorData["FacebookURL"] = null; } 
        if (string.IsNullOrEmpty(TwitterURL.text)) { AuthorData["TwiterURL"] = null; } 
        if (string.IsNullOrEmpty(deviantArtURL.text)) { AuthorData["deviantArtURL"] = null; } 
        if (string.IsNullOrEmpty(PixivURL.text)) { AuthorData["PixivURL"] = null; } 
        if (string.IsNullOrEmpty(PlurkURL.text)) { AuthorData["PlurkURL"] = null; } 
        if (string.IsNullOrEmpty(Description.text)) { AuthorData["Description"] = null; } 

        writer.Write(FullXML);
        writer.Close();
    }
    
    public void SelectCover()
    {
        Debug.Log("Select Cover");
        // Sets the editor's picker to portrait mode and targets this Portrait image before
        // activating the picker.
        EditorCore.Instance().PF.TargetMatType = MatType.Portrait;
        EditorCore.Instance().PF.TargetPortrait = Portrait;
        EditorCore.Instance().PF.gameObject.SetActive(true);
    }
    /// <summary>
    /// Takes a chosen preview, shows its sprite, records its path and data, clears the picker's
    /// target and copies the file locally through SavePortrait. It also reactivates this canvas and
    /// the ProjectManager object.
    /// </summary>
    public void GetCover(PreviewData PD)
    {
        gameObject.SetActive(true);

        EditorCore.Instance().PF.TargetPortrait = null;
        Portrait.sprite = PD.m_sprite;
        ProjectManager.PM.gameObject.SetActive(true);
        PortraitPath = PD.FilePath;
        curPreviewData = PD;
        SavePortrait();
    }
    /// <summary>
    /// Copies the image to ACProject/UID/username_Portrait plus the source extension, overwriting
    /// any earlier copy. Example: a .jpg source for authorname1 gives authorname1_Portrait.jpg.
    /// Remove(0, 7) needs PortraitPath to be at least seven characters long, or it throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void SavePortrait()
    {
        string SourceFilePath = PortraitPath.Remove(0, 7);
        FileInfo sourceFile = new FileInfo(SourceFilePath);
        Debug.Log(sourceFile.Name);
        Debug.Log(sourceFile.Extension);
        Debug.Log(sourceFile.FullName);
        FileInfo desFile = new FileInfo(Application.dataPath + "/ACProject/" + ComicServer.s_UID + "/" + Register_Username.text + "_Portrait" + sourceFile.Extension);
        desFile.Directory.Create();
        File.Copy(SourceFilePath, desFile.FullName, true);
    }
    public void OpenCountrySelect()
    {
        // Registers this object as the receiver before opening the selector.
        // GetCountryFromSelection stores the value and updates the button label.
        CountrySelect.CountryReciever = gameObject;
        CountrySelect.gameObject.SetActive(true);
    }
    public void OpenLanguageSelect()
    {
        LanguageSelect.LanguageReciever = gameObject;
        LanguageSelect.gameObject.SetActive(true);
    }
    public void GetLanguageFromSelection(string nLanguage)
    {
        // The chosen code is stored and shown on the button as given. Register and the activation
        // flows read CurLanguage.
        CurLanguage = nLanguage;
        Btn_SelectLanguage.Txt.text = nLanguage;
    }
    public void GetCountryFromSelection(string nCountry)
    {
        CurCountry = nCountry;
        Btn_SelectCountry.Txt.text = nCountry;
    }
    public LoadingObj Loading;

    public void RestartEditorConfimation(bool b)
    {
        // Only a true answer logs out through ProjectManager; false does nothing.
        if (b) {
            ProjectManager.PM.LogOut();
        }
    }

    public void ShowDescriptionMain()
    {
        // Shows exactly one of the three description fragments. ShowDescriptionSub1 and
        // ShowDescriptionSub2 do the same for indexes 1 and 2.
        AuthorDescriptionFragmentUIs[0].gameObject.SetActive(true);
        AuthorDescriptionFragmentUIs[1].gameObject.SetActive(false);
        AuthorDescriptionFragmentUIs[2].gameObject.SetActive(false);
    }
    public void ShowDescriptionSub1()
    {
        AuthorDescriptionFragmentUIs[0].gameObject.SetActive(false);
        AuthorDescriptionFragmentUIs[1].gameObject.SetActive(true);
        AuthorDescriptionFragmentUIs[2].gameObject.SetActive(false);
    }
    public void ShowDescriptionSub2()
    {
        AuthorDescriptionFragmentUIs[0].gameObject.SetActive(false);
        AuthorDescriptionFragmentUIs[1].gameObject.SetActive(false);
        AuthorDescriptionFragmentUIs[2].gameObject.SetActive(true);
    }
}
