/*
 * Signs the player in through ComicServer, using either the credentials saved in PrefData or, when
 * DontHaveAccount and CreatNewAccount are both set, a generated account name and digit password.
 * Login starts the RunLogin coroutine. RunLogin waits on each server coroutine in turn, and each
 * one returns its JSON reply through a callback that overwrites the local Result. A successful
 * sign-in opens the announcement panel, stores the reply's Key and IV, loads the user's language,
 * and registers a city when none is stored. An activation error opens the extra-info form, and any
 * other reply returns to the login panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System.Security.Cryptography;

public class AccountManager : MonoBehaviour
{
    /// <summary>
    /// Static handle to this component, assigned in Start.
    /// </summary>
    public static AccountManager Instance;
    /// <summary>
    /// Username and Password are shared statics holding the credentials last read from PrefData or
    /// generated for a new account; both Start and RunLogin overwrite them.
    /// </summary>
    public static string Username;
    public static string Password;
    /// <summary>
    /// When set, RunLogin drops the saved credentials: with CreatNewAccount also set it signs in
    /// with a generated account, otherwise it sends empty strings.
    /// </summary>
    public bool DontHaveAccount;
    public bool CreatNewAccount;
    public bool InitFBTW;
    // Use this for initialization
    void Start()
    {

        Instance = GetComponent<AccountManager>();
        // Copies the saved credentials into the login panel's fields so the form opens already
        // filled in.
        Username = PrefData.GetString(SaveStringsOptions.User_Username);
        Password = PrefData.GetString(SaveStringsOptions.User_Password);
        PanelManager.Instance.LoginInfoPanel.Username.text = Username;
        PanelManager.Instance.LoginInfoPanel.Password.text = Password;
        if (string.IsNullOrEmpty(Username))
        {
        }
        if (string.IsNullOrEmpty(Password))
        {
        }
        if (DontHaveAccount)
        {
        }
    }
    /// <summary>
    /// Holds the most recently generated account name; CreateRandomAcc also uses it as its working
    /// string while building the name.
    /// </summary>
    public static string OpenTime;
    /// <summary>
    /// Builds a 17-character name from three random uppercase letters followed by the 14 digits of
    /// the current local time (year through seconds), reversed so the fastest-changing digits come
    /// first; for example, letters XYZ and time digits d1…d14 give XYZd14…d1.
    /// </summary>
    public string CreateRandomAcc()
    {
        System.DateTime time = System.DateTime.Now;
        OpenTime = time.ToString("yyyyMMddHHmmss");
        Debug.Log(OpenTime);
        char[] charArray = OpenTime.ToCharArray();
        System.Array.Reverse(charArray);
        OpenTime = new string(charArray);
        var glyphs = "ABCDEFGHIJKLMNOPQRSTUVWXYZ"; //add the characters you want
        // Random.Range with int arguments excludes the upper bound, so each index runs 0 to 25 and
        // any of the 26 letters can be picked.
        string number1 = glyphs[Random.Range(0, glyphs.Length)].ToString();
        string number2 = glyphs[Random.Range(0, glyphs.Length)].ToString();
        string number3 = glyphs[Random.Range(0, glyphs.Length)].ToString();
        OpenTime = number1 + number2 + number3 + OpenTime;
        Debug.Log(OpenTime);
        return OpenTime;
    }
    public void Login()
    {
        StartCoroutine(RunLogin());
    }

    IEnumerator RunLogin()
    {
        PanelManager.Instance.FirstPageLoadingPanel.Scale(25, 0.5f, 0);
        JsonData Result = new JsonData();
        Username = PrefData.GetString(SaveStringsOptions.User_Username);
        Password = PrefData.GetString(SaveStringsOptions.User_Password);
        PanelManager.Instance.StoryInfoPanel.gameObject.SetActive(true);
        PanelManager.Instance.StoryInfoPanel.CreateEmptyEpisode();
        if (DontHaveAccount)
        {
            Username = string.Empty;
            Password = string.Empty;
            if (CreatNewAccount)
            {
                // The generated name has 3 letters plus 14 digits, 17 characters in all, so the
                // password gets 17 − 8 = 9 digits.
                Username = CreateRandomAcc();
                // Password is random digits, as long as the name from index 8 on.
                Password = CreateRandomPassword(Username.Length - 8);
            }
        }
        // The callback replaces Result with the server's reply, so every status check below reads
        // the sign-in response.
        yield return StartCoroutine(ComicServer.instance.SignIn(Username, Password, value => Result = value));

        if (Result["Status"].ToString() == "Success")
        {
            ComicBrowser.Instance.HideVR_Camera();
            PanelManager.Instance.ShowPanel(PanelManager.Instance.AnnouceInfoPanel.gameObject);
            PanelManager.Instance.AnnouceInfoPanel.GetAnnouncement();
            PanelManager.Instance.TopPanel.gameObject.SetActive(true);
            PanelManager.Instance.FirstPageLoadingPanel.HideAndDisactive(0.5f);
            ComicBrowser.Instance.CanReLogin = true;
            SidePanelManager.Instance.SwitchMode(SidePanelManager.SidePanelMode.Top);
            // Key and IV from the sign-in reply are stored on ComicServer's CC object before any
            // of the later requests in this method run.
            ComicServer.instance.CC.Key = Result["Key"].ToString();
            ComicServer.instance.CC.IV = Result["IV"].ToString();

            yield return StartCoroutine(ComicServer.instance.GetUserInfo(value => Result = value));

            Debug.Log(Result.ToJson());
            if (Result["Status"].ToString() == "Success")
            {
                // The server's language is written both to the editor core and to PrefData, so it
                // is still there at the next launch.
                EditorCore.EC.UserLanguage = Result["Language"].ToString();
                PrefData.SetString(SaveStringsOptions.User_Language, Result["Language"].ToString());
            }

            yield return StartCoroutine(ComicServer.instance.GetRegistryData_City(value => Result = value));
            Debug.Log(Result.ToJson());
            // Contains searches the whole serialized reply, so the text "Failed" anywhere in it,
            // not only in Status, triggers the city lookup; a successful reply with empty Data
            // takes the same path below.
            if (Result.ToJson().Contains("Failed"))
            {
                string nCity = string.Empty;
                // GetCityOfChina supplies a city name through its callback, and
                // SetRegistryData_User_City then saves that name for the user.
                yield return StartCoroutine(ComicServer.instance.GetCityOfChina(value => nCity = value));
                yield return StartCoroutine(ComicServer.instance.SetRegistryData_User_City(nCity, value => Result = value));
            }
            else if (Result["Status"].ToString() == "Success" && string.IsNullOrEmpty(Result["Data"].ToString()))
            {
                string nCity = string.Empty;
                yield return StartCoroutine(ComicServer.instance.GetCityOfChina(value => nCity = value));
                yield return StartCoroutine(ComicServer.instance.SetRegistryData_User_City(nCity, value => Result = value));
            }
        }
        else if (Result["Status"].ToString() == "Failed" && Result["Message"].ToString() == "Error: Account need activation with email authentication")
        {
            // Only this exact message selects this branch; the extra-info form is prefilled with
            // the credentials that were just sent.
            OpeningPanel.Instance.ExtraInfoManager.Input_Username.text = Username;
            OpeningPanel.Instance.ExtraInfoManager.Input_Password.text = Password;
            OpeningPanel.Instance.ExtraInfoManager.Show();
        }
        else
        {
            // Any other reply, including a failure with a different message, goes back to the
            // login panel and restarts the first-use guide at page 0.
            PanelManager.Instance.ShowPanel(PanelManager.Instance.LoginInfoPanel.gameObject);
            PanelManager.Instance.FirstPageLoadingPanel.Active();
            OpeningPanel.Instance.FirstUsingGuidePanel.PageIndex = 0;
            OpeningPanel.Instance.FirstUsingGuidePanel.BtnFirstPageNext.gameObject.SetActive(true);
            OpeningPanel.Instance.FirstUsingGuidePanel.ShowPage();
            LoadingObj_Client.Instance.EndLoading(1);
        }
        // Logs whichever reply was stored in Result last, which may come from a later request
        // rather than the sign-in.
        Debug.Log(Result.ToJson());
    }
    /// <summary>
    /// Fills length bytes from the cryptographic generator and maps each byte to a digit with byte
    /// % 10 (e.g. 237 becomes '7'); a length of 0 returns an empty string, and length must not be
    /// negative.
    /// </summary>
    private static string CreateRandomPassword(int length)
    {
        byte[] bytes = new byte[length];
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(bytes);
        }
        char[] chars = new char[length];
        for (int i = 0; i < length; i++)
        {
            chars[i] = (char)('0' + bytes[i] % 10);
        }
        return new string(chars);
    }
    IEnumerator CheckEmail()
    {
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.GetRegistryData_Email(value => Result = value));
        // Only a "Data not found" failure opens the form in Email mode; a successful reply or any
        // other error leaves the screen as it is.
        if (Result["Status"].ToString() == "Failed" && Result["Message"].ToString() == "Error: Data not found")
        {
            OpeningPanel.Instance.ExtraInfoManager.InfoType = ExtraInfoType.Email;
            OpeningPanel.Instance.ExtraInfoManager.Show();
        }
    }
    // Update is called once per frame
    void Update()
    {

    }
}
