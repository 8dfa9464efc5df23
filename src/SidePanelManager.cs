/*
 * Runs the side menu. SwitchMode shows the sub-panels in SPIs whose mode matches and hides the
 * rest. It then sets button visibility from the stored password, PrefData.IsAuthor and the
 * ComicServer flags, with the offline override applied last. The navigation handlers reopen
 * OpeningPanel on a chosen guide, login, sign-up or language page, then call
 * TopPanelManager.ShowMenuSwich. Other handlers toggle image quality (saved through PrefData),
 * toggle the Live2D model, register an account through a ComicServer coroutine and open the
 * favorite, follow or own-comics panels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;

public class SidePanelManager : MonoBehaviour
{
    public enum SidePanelMode
    {
        Top,
        Account_Register,
        Account_Normal,
        Account_Writer
    }
    /// <summary>
    /// Defaults to Top, the first enum value. Only the Mode setter writes it, so calling SwitchMode
    /// directly (as SetToTop and SetToAccountMode do) leaves Mode at its last assigned value, which
    /// is what OnEnable checks.
    /// </summary>
    SidePanelMode mMode;
    public SidePanelMode Mode
    {
        get
        {
            return mMode;
        }
        set
        {
            mMode = value;
            SwitchMode(value);
        }
    }

    public UIBase Btn_Login;
    public UIBase Btn_SignUp;
    public UIBase Btn_CreateComic;
    public UIBase Btn_MyFavorite;
    public UIBase Btn_MyFollow;
    public UIBase Btn_MyComics;
    public UIBase Btn_ClearCache;
    public UIBase BtnLogut;

    public InputField InputUsername;
    public InputField InputPassword;
    public InputField InputName;

    /// <summary>
    /// Pairs each panel object with a mode. Several entries may share a mode, and SwitchMode
    /// activates every entry that matches.
    /// </summary>
    public List<SidePanelIdentifier> SPIs = new List<SidePanelIdentifier>();

    public Text Text_Qulaity;
    public Text L2D_Lable;

    /// <summary>
    /// Assigned in Start, so it stays null until this component's first Start has run.
    /// </summary>
    public static SidePanelManager Instance;
	  void Start ()
    {
        Instance = GetComponent<SidePanelManager>();
        // Runs before the quality label is built, so the panel and buttons are in Top state on the
        // first frame.
        SetToTop();
        // The label is the localized "SideBar_Quality" prefix followed by the low or high suffix,
        // picked from the current ComicBrowser flag.
        if (ComicBrowser.Instance.LowQuality)
        {
            Text_Qulaity.text = LanguageManager.Instance.GetLocalizedString_String("SideBar_Quality") + LanguageManager.Instance.GetLocalizedString_String("SideBar_QualityLow");
        }
        else
        {
            Text_Qulaity.text = LanguageManager.Instance.GetLocalizedString_String("SideBar_Quality") + LanguageManager.Instance.GetLocalizedString_String("SideBar_QualityHigh");
        }
    }

    /// <summary>
    /// Rebuilds the quality label from the current localized strings, so calling this after a
    /// language change refreshes its text. The parameter is not read.
    /// </summary>
    public void SetLanguage(string nLanguage)
    {
        if (ComicBrowser.Instance.LowQuality)
        {
            Text_Qulaity.text = LanguageManager.Instance.GetLocalizedString_String("SideBar_Quality") + LanguageManager.Instance.GetLocalizedString_String("SideBar_QualityLow");
        }
        else
        {
            Text_Qulaity.text = LanguageManager.Instance.GetLocalizedString_String("SideBar_Quality") + LanguageManager.Instance.GetLocalizedString_String("SideBar_QualityHigh");
        }
    }
    /// <summary>
    /// Reapplies the Top-mode button visibility each time the menu is enabled, but only while Mode
    /// reads Top.
    /// </summary>
    void OnEnable()
    {
        if (Mode != SidePanelMode.Top)
        {
            return;
        }
        // A stored password equal to "TEMP" is handled as the not-yet-registered state: sign-up
        // and login show, create, own-comics and logout hide.
        if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP")
        {
            Btn_SignUp.gameObject.SetActive(true);
            Btn_Login.gameObject.SetActive(true);
            Btn_MyFavorite.gameObject.SetActive(true);
            Btn_MyFollow.gameObject.SetActive(true);
            Btn_CreateComic.gameObject.SetActive(false);
            Btn_MyComics.gameObject.SetActive(false);
            BtnLogut.gameObject.SetActive(false);
        }
        else if (PrefData.IsAuthor)
        {
            Btn_SignUp.gameObject.SetActive(false);
            Btn_Login.gameObject.SetActive(false);
            Btn_CreateComic.gameObject.SetActive(false);
            Btn_MyComics.gameObject.SetActive(true);
            Btn_MyFollow.gameObject.SetActive(true);
            Btn_MyFavorite.gameObject.SetActive(true);
            BtnLogut.gameObject.SetActive(true);
        }
        else
        {
            Btn_SignUp.gameObject.SetActive(false);
            Btn_Login.gameObject.SetActive(false);
            Btn_MyFollow.gameObject.SetActive(true);
            Btn_CreateComic.gameObject.SetActive(true);
            Btn_MyComics.gameObject.SetActive(false);
            BtnLogut.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Does nothing when no Live2D model is loaded. Otherwise it toggles the model and sets the
    /// label from the flag's new value.
    /// </summary>
    public void L2DSwitch()
    {
        if(ComicBrowser.Instance.V.L2DModel != null)
        {
            ComicBrowser.Instance.V.Live2DDemoSwitch();
            if (ComicBrowser.Instance.V.EnableL2DModel)
            {
                L2D_Lable.text = "Live2D Enabled";
            }
            else
            {
                L2D_Lable.text = "Live2D Disabled";
            }
        }
    }

    void Update()
    {
      
    }

    /// <summary>
    /// Only the "TEMP" case changes the panel, to Account_Register. Any other account leaves the
    /// current panels as they are.
    /// </summary>
    public void SetToAccountMode()
    {
        if ( PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP")
        {
            SwitchMode(SidePanelMode.Account_Register);
        }
        else if (PrefData.IsAuthor)
        {
        }
    }

    /// <summary>
    /// These lines run after SwitchMode and overwrite its choice for two buttons. For example, in
    /// offline mode with a non-author, SwitchMode hides Btn_CreateComic and then this method shows
    /// it again.
    /// </summary>
    public void SetToTop()
    {
        SwitchMode(SidePanelMode.Top);
        Debug.Log("PrefData.IsAuthor : " + PrefData.IsAuthor);
        if (PrefData.IsAuthor)
        {
            Btn_CreateComic.gameObject.SetActive(false);
            Btn_MyComics.gameObject.SetActive(true);
        }
        else
        {
            Btn_CreateComic.gameObject.SetActive(true);
            Btn_MyComics.gameObject.SetActive(false);
        }
    }

    public void SetToJoinNow()
    {
        // Application.OpenURL hands the address to the platform, which opens it outside the app.
        Application.OpenURL("http://site.example/");
    }

    /// <summary>
    /// Applies its steps in a fixed order: sub-panels, the clear-cache button, Top-mode buttons,
    /// then the offline override. Because the override comes last, it wins over the Top settings in
    /// every mode.
    /// </summary>
    public void SwitchMode(SidePanelMode targetMode)
    {
        foreach (SidePanelIdentifier SPI in SPIs)
        {
            if(SPI.Mode == targetMode)
            {
                SPI.PanelObj.SetActive(true);
            }
            else
            {
                SPI.PanelObj.SetActive(false);
            }
        }
        // The clear-cache button depends only on ForceToChina, whatever the target mode.
        if(ComicServer.instance.ForceToChina)
        {
            Btn_ClearCache.gameObject.SetActive(true);
        }
        else
        {
            Btn_ClearCache.gameObject.SetActive(false);
        }

        // Same three cases as OnEnable: "TEMP" password, author, then any other signed-in user.
        if (targetMode == SidePanelMode.Top)
        {
            if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP")
            {
                Btn_SignUp.gameObject.SetActive(true);
                Btn_Login.gameObject.SetActive(true);
                Btn_MyFavorite.gameObject.SetActive(true);
                Btn_MyFollow.gameObject.SetActive(true);
                Btn_CreateComic.gameObject.SetActive(false);
                Btn_MyComics.gameObject.SetActive(false);
                BtnLogut.gameObject.SetActive(false);
            }
            else if (PrefData.IsAuthor)
            {
                Btn_SignUp.gameObject.SetActive(false);
                Btn_Login.gameObject.SetActive(false);
                Btn_CreateComic.gameObject.SetActive(false);
                Btn_MyComics.gameObject.SetActive(true);
                Btn_MyFollow.gameObject.SetActive(true);
                Btn_MyFavorite.gameObject.SetActive(true);
                BtnLogut.gameObject.SetActive(true);
            }
            else
            {
                Btn_SignUp.gameObject.SetActive(false);
                Btn_Login.gameObject.SetActive(false);
                Btn_MyFollow.gameObject.SetActive(true);
                Btn_CreateComic.gameObject.SetActive(true);
                Btn_MyComics.gameObject.SetActive(false);
                BtnLogut.gameObject.SetActive(true);
            }
        }

        // Runs for every mode. Btn_MyFavorite is left as the earlier steps set it.
        if(ComicServer.instance.OfflineMode)
        {
            Btn_SignUp.gameObject.SetActive(false);
            Btn_Login.gameObject.SetActive(false);
            Btn_CreateComic.gameObject.SetActive(false);
            Btn_MyFollow.gameObject.SetActive(true);
            Btn_MyComics.gameObject.SetActive(false);
            BtnLogut.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Makes no server call. It shows the guide with only page index 2 active, so Pages needs at
    /// least three entries.
    /// </summary>
    public void SignOut()
    {
        OpeningPanel.Instance.gameObject.SetActive(true);
        OpeningPanel.Instance.FirstUsingGuidePanel.gameObject.SetActive(true);
        OpeningPanel.Instance.FirstUsingGuidePanel.LoginPage.SetActive(false);
        OpeningPanel.Instance.FirstUsingGuidePanel.SignUpPage.SetActive(false);
        for (int i = 0; i < OpeningPanel.Instance.FirstUsingGuidePanel.Pages.Count;i++)
        {
            OpeningPanel.Instance.FirstUsingGuidePanel.Pages[i].SetActive(false);
        }
        OpeningPanel.Instance.FirstUsingGuidePanel.Pages[2].SetActive(true);
        if(!ComicServer.instance.FeatureMode)
        {
            // GameObject.Find returns null when the absolute path is absent, and the ?. then skips
            // SetActive.
            GameObject.Find("/OpeningCanvas/OpeningPanel/FirstUsing/Page3/Btn_Facebook")?.SetActive(false);
            GameObject.Find("/OpeningCanvas/OpeningPanel/FirstUsing/Page3/Btn_Twitter")?.SetActive(false);
        }
        // Every navigation handler that opens the login, sign-up or guide pages sets this canvas
        // order to 4 before closing the menu.
        PanelManager.Instance.ClientLoadingObj.GetComponent<Canvas>().sortingOrder = 4;
        TopPanelManager.Instance.ShowMenuSwich();
    }

    /// <summary>
    /// Waits for the server sign-out coroutine. Result stays false unless the callback reports
    /// true. On success it hides every guide page, including index 2, unlike SignOut.
    /// </summary>
    IEnumerator RunSignOut()
    {
        bool Result = false;
        yield return StartCoroutine(ComicServer.instance.SignOut((bool value) => { Result = value; }));
        Debug.Log("SignOut : " + Result);
        if (Result)
        {
            OpeningPanel.Instance.gameObject.SetActive(true);
            OpeningPanel.Instance.FirstUsingGuidePanel.gameObject.SetActive(true);
            OpeningPanel.Instance.FirstUsingGuidePanel.LoginPage.SetActive(false);
            OpeningPanel.Instance.FirstUsingGuidePanel.SignUpPage.SetActive(false);
            for (int i = 0; i < OpeningPanel.Instance.FirstUsingGuidePanel.Pages.Count; i++)
            {
                OpeningPanel.Instance.FirstUsingGuidePanel.Pages[i].SetActive(false);
            }
            OpeningPanel.Instance.FirstUsingGuidePanel.Pages[2].SetActive(false);
            PanelManager.Instance.ClientLoadingObj.GetComponent<Canvas>().sortingOrder = 4;
            TopPanelManager.Instance.ShowMenuSwich();
        }
    }


    /// <summary>
    /// In feature mode this sends the user to SignOut's guide page. Otherwise it opens the login
    /// page and hides every guide page.
    /// </summary>
    public void GotoLogin()
    {
        if (ComicServer.instance.FeatureMode)
        {
            SignOut();
        }
        else
        {
            OpeningPanel.Instance.gameObject.SetActive(true);
            OpeningPanel.Instance.FirstUsingGuidePanel.gameObject.SetActive(true);
            OpeningPanel.Instance.FirstUsingGuidePanel.SignUpPage.SetActive(false);
            // ShowLogin runs before the loop. The loop then hides all guide pages, so whatever
            // ShowLogin shows must lie outside Pages to remain visible.
            OpeningPanel.Instance.FirstUsingGuidePanel.ShowLogin();
            for (int i = 0; i < OpeningPanel.Instance.FirstUsingGuidePanel.Pages.Count; i++)
            {
                OpeningPanel.Instance.FirstUsingGuidePanel.Pages[i].SetActive(false);
            }
            PanelManager.Instance.ClientLoadingObj.GetComponent<Canvas>().sortingOrder = 4;
            TopPanelManager.Instance.ShowMenuSwich();
        }
    }

    /// <summary>
    /// LoginPage is hidden after ShowSignUp, so it ends hidden even if ShowSignUp had shown it.
    /// </summary>
    public void GotoSignUp()
    {
        OpeningPanel.Instance.gameObject.SetActive(true);
        OpeningPanel.Instance.FirstUsingGuidePanel.gameObject.SetActive(true);
        OpeningPanel.Instance.FirstUsingGuidePanel.ShowSignUp();
        OpeningPanel.Instance.FirstUsingGuidePanel.LoginPage.SetActive(false);
        for (int i = 0; i < OpeningPanel.Instance.FirstUsingGuidePanel.Pages.Count; i++)
        {
            OpeningPanel.Instance.FirstUsingGuidePanel.Pages[i].SetActive(false);
        }
        PanelManager.Instance.ClientLoadingObj.GetComponent<Canvas>().sortingOrder = 4;
        TopPanelManager.Instance.ShowMenuSwich();
    }

    /// <summary>
    /// Shows only guide page index 3; if Pages has fewer than four entries, none shows. Unlike the
    /// other handlers, it leaves the loading canvas order unchanged.
    /// </summary>
    public void GotoLanguageSelect()
    {
        OpeningPanel.Instance.gameObject.SetActive(true);
        OpeningPanel.Instance.FirstUsingGuidePanel.gameObject.SetActive(true);
        OpeningPanel.Instance.FirstUsingGuidePanel.SignUpPage.SetActive(false);
        OpeningPanel.Instance.FirstUsingGuidePanel.LoginPage.SetActive(false);
        for (int i = 0; i < OpeningPanel.Instance.FirstUsingGuidePanel.Pages.Count; i++)
        {
            if (i == 3)
            {
                OpeningPanel.Instance.FirstUsingGuidePanel.Pages[i].SetActive(true);
            }
            else
            {
                OpeningPanel.Instance.FirstUsingGuidePanel.Pages[i].SetActive(false);
            }
        }
        OpeningPanel.Instance.FirstUsingGuidePanel.RestartAfterSwitchLanguage = true;
        TopPanelManager.Instance.ShowMenuSwich();
    }

    /// <summary>
    /// Returns silently unless the username and password have at least 8 characters and the name at
    /// least 1. For example, "abc1234" (7 characters) stops here, while "abc12345" passes.
    /// </summary>
    public void Register()
    {
        if (InputUsername.text.Length < 8)
        {
            return;
        }
        if (InputPassword.text.Length < 8)
        {
            return;
        }
        if (InputName.text.Length < 1)
        {
            return;
        }
        StartCoroutine(RunRegister());
    }

    /// <summary>
    /// The input fields are read again after the server call, so text edited while the request runs
    /// is what gets stored. Credentials are saved, and the menu returns to Top, only when Status is
    /// "Success".
    /// </summary>
    IEnumerator RunRegister()
    {
        JsonData Result = new JsonData();
        yield return StartCoroutine(ComicServer.instance.SetUserInfo_Register(
                          InputUsername.text,
                          InputPassword.text,
                          InputName.text, (JsonData value) => { Result = value; }));
        Debug.Log(Result["Status"].ToString());
        if (Result["Status"].ToString() == "Success")
        {
            PrefData.SetString(SaveStringsOptions.User_Username, InputUsername.text);
            PrefData.SetString(SaveStringsOptions.User_Password, InputPassword.text);
            PrefData.SetString(SaveStringsOptions.User_Name, InputName.text);
            SetToTop();
        }
    }

    /// <summary>
    /// For a "TEMP" account in feature mode, this shows a message with login buttons and stops.
    /// Otherwise it closes the side menu and loads author info for ComicServer.s_UID.
    /// GoToMyFavorite and GoToMyFollow use the same guard.
    /// </summary>
    public void GoToMyComic()
    {
        if(PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP" && ComicServer.instance.FeatureMode)
        {
            ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FormalAccount")).ShowLoginBtns();
            ClientMessageManager.Instance.ShowMessage();
            return;
        }
        TopPanelManager.Instance.HideSideMenu();
        PanelManager.Instance.ShowPanel(PanelManager.Instance.AuthorInfoPanel.gameObject, true);
        PanelManager.Instance.AuthorInfoPanel.GetAuthorInfo(ComicServer.s_UID);
    }

    /// <summary>
    /// Loads the favorite panel from the SIDs stored in PrefData.FavoriteSIDs.
    /// </summary>
    public void GoToMyFavorite()
    {
        if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP" && ComicServer.instance.FeatureMode)
        {
            ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FormalAccount")).ShowLoginBtns();
            ClientMessageManager.Instance.ShowMessage();
            return;
        }
        TopPanelManager.Instance.HideSideMenu();
        PanelManager.Instance.ShowPanel(PanelManager.Instance.MyFavoritePanel.gameObject, true);
        PanelManager.Instance.MyFavoritePanel.GetSIDs(PrefData.FavoriteSIDs);
    }

    /// <summary>
    /// Loads the follow panel from the AIDs stored in PrefData.FollowAIDs.
    /// </summary>
    public void GoToMyFollow()
    {
        if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP" && ComicServer.instance.FeatureMode)
        {
            ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message"), LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FormalAccount")).ShowLoginBtns();
            ClientMessageManager.Instance.ShowMessage();
            return;
        }
        TopPanelManager.Instance.HideSideMenu();
        PanelManager.Instance.ShowPanel(PanelManager.Instance.MyFollowPanel.gameObject, true);
        PanelManager.Instance.MyFollowPanel.GetAIDs(PrefData.FollowAIDs);
    }

    /// <summary>
    /// Loads the named scene in place of the current one.
    /// </summary>
    public void GoToFB()
    {
        Application.LoadLevel("FacebookCombo");
    }

    /// <summary>
    /// Sets the quality explicitly, refreshes the label and writes the new flag to PrefData under
    /// Client_LowQuality.
    /// </summary>
    public void SwitchQuality(bool LowQuality)
    {
        if (!LowQuality)
        {
            ComicBrowser.Instance.LowQuality = false;
            Text_Qulaity.text = LanguageManager.Instance.GetLocalizedString_String("SideBar_Quality") + LanguageManager.Instance.GetLocalizedString_String("SideBar_QualityHigh");
        }
        else
        {
            ComicBrowser.Instance.LowQuality = true;
            Text_Qulaity.text = LanguageManager.Instance.GetLocalizedString_String("SideBar_Quality") + LanguageManager.Instance.GetLocalizedString_String("SideBar_QualityLow");
        }
        PrefData.SetBool(SaveBoolOptions.Client_LowQuality, ComicBrowser.Instance.LowQuality);
    }

    /// <summary>
    /// Flips the current quality flag, then updates the label and PrefData in the same way as the
    /// overload above.
    /// </summary>
    public void SwitchQuality()
    {
        if (ComicBrowser.Instance.LowQuality)
        {
            ComicBrowser.Instance.LowQuality = false;
            Text_Qulaity.text = LanguageManager.Instance.GetLocalizedString_String("SideBar_Quality") + LanguageManager.Instance.GetLocalizedString_String("SideBar_QualityHigh");
        }
        else
        {
            ComicBrowser.Instance.LowQuality = true;
            Text_Qulaity.text = LanguageManager.Instance.GetLocalizedString_String("SideBar_Quality") + LanguageManager.Instance.GetLocalizedString_String("SideBar_QualityLow");
        }
        PrefData.SetBool(SaveBoolOptions.Client_LowQuality, ComicBrowser.Instance.LowQuality);
    }

}
