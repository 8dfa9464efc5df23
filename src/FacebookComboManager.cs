/*
 * Starts Facebook and Twitter through the Prime31 combo plugins and, after a social login, passes
 * the user's id and name to FirstUsingGuide to create or convert an account. Facebook details come
 * from getMe in RequestInfo, which Update also calls when ShouldGetInfo is set. Twitter details
 * arrive through SetTwitterInfo_ScreenName and then SetTwitterInfo_Name, and this order is needed
 * because the second call uses the stored screen name. A stored password equal to "TEMP" selects
 * the trial conversion path in both flows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
public class FacebookComboManager : MonoBehaviour
{
    public FirstUsingGuide FUG;
    public static string screenshotFilename = "someScreenshot.png";
    private string _userId;
    private string tw_ScreenName;
    private string tw_Name;
    /// <summary>
    /// When set, Update calls RequestInfo once on the next frame.
    /// </summary>
    public bool ShouldGetInfo = false;

    void completionHandler(string error, object result)
    {
        if (error != null)
        {
            Debug.LogError(error);
        }
        else
        {
            Prime31.Utils.logObject(result);
        }
    }
    void Start()
    {
        FacebookManager.graphRequestCompletedEvent += (obj) => Utils.logObject(obj);
        Prime31.Facebook.instance.debugRequests = true;
        InitializeFacebook();
    }
    public void InitializeFacebook()
    {
        FacebookCombo.init();
        Debug.Log("Initialized Facebook");
        TwitterCombo.init("TWITTER_CONSUMER_KEY", "TWITTER_CONSUMER_SECRET");
        Debug.Log("Initialized Twitter");
    }
    public void GetFBInfo()
    {
        RequestInfo();
    }
    public void login()
    {
        FacebookCombo.login();
    }
    public void loginTwitter()
    {
        TwitterCombo.showLoginDialog();
    }
    public void LoginWithReadPermissions()
    {
        // Logs out first if an access token exists, so the new login asks again for email and
        // user_friends read permissions.
        if (!string.IsNullOrEmpty(FacebookCombo.getAccessToken()))
        {
            FacebookCombo.logout();
        }
        var permissionsArray = new string[] { "email", "user_friends" };
        FacebookCombo.loginWithReadPermissions(permissionsArray);
    }
    IEnumerator FB_LogoutAndRetry()
    {
        FacebookCombo.logout();
        // Waits half a second between logging out and logging in again.
        yield return new WaitForSeconds(0.5f);
        LoginWithReadPermissions();
    }
    public void RequestInfo()
    {
        Debug.Log("RequestInfo");
        Facebook.instance.getMe((error, result) =>
        {
            // On an error or a null result the request is only logged, and the panels stay as they
            // were.
            if (error != null)
            {
                Debug.Log("FB Error : " + error);
                return;
            }
            else if (result == null)
            {
                Debug.Log("FB Error : No result ");
                return;
            }
            _userId = result.id;
            Debug.Log("me Graph Request finished: ");
            Debug.Log(result);
            // Shows the opening panel and the guide before starting the account coroutine on the
            // guide.
            SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(true);
            FUG.gameObject.SetActive(true);
            if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP")
                StartCoroutine(FUG.RunTrialToSocial(result.id, result.name, "Facebook"));
            else
                StartCoroutine(FUG.RunNewUser_Social(result.id, result.name, "Facebook"));
        });
    }
    public void CancleFBLogin()
    {
        // Hides the opening panel but keeps the guide visible.
        SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(false);
        FUG.gameObject.SetActive(true);
    }
    void Update()
    {
        if (ShouldGetInfo)
        {
            // The flag is cleared before the call, so each setting triggers only one request.
            ShouldGetInfo = false;
            RequestInfo();
        }
    }
    public void SetTwitterInfo_ScreenName(string ScreenName)
    {
        // Stored for SetTwitterInfo_Name, which uses it as the Twitter user id.
        tw_ScreenName = ScreenName;
    }
    public void SetTwitterInfo_Name(string TW_Name)
    {
        tw_Name = TW_Name;
        SingletonMonoBehaviour<OpeningPanel>.Instance.gameObject.SetActive(true);
        FUG.gameObject.SetActive(true);
        if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP")
            StartCoroutine(FUG.RunTrialToSocial(tw_ScreenName, tw_Name, "Twitter"));
        else
        StartCoroutine(FUG.RunNewUser_Social(tw_ScreenName, tw_Name, "Twitter"));
    }
}
