/*
 * Keeps the signed-in user's credentials, role flags and id lists in static fields, and moves them
 * to and from PlayerPrefs. Keys are enum options turned into strings by CommonFunc.GetStringValue.
 * Arrays go through PlayerPrefsElite, while single strings and bools go through PlayerPrefs.
 * InitClientPrefs reloads the four id lists. Start reads the stored account and, outside the
 * client, asks ProjectManager to show login when no username is saved.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections.Generic;

public class PrefData : MonoBehaviour
{
    public static PrefData instance;

    // 全端連線資料
    public static string Username;
    public static string Password;
    public static string Name;
    public static string Language;

    // var
    public bool isClient = true;

    // Author / Editor
    public static List<string> FollowAIDs = new List<string>();

    // User
    public static List<string> FavoriteSIDs = new List<string>();
    public static List<string> SubscribeSIDs = new List<string>();
    public static List<string> LikeEIDs = new List<string>();

    // Check
    public static bool IsAuthor = false;
    public static bool IsEditor = false;

    void Awake() { }

    public static void InitClientPrefs()
    {
        // Each list is replaced by a new one, so references held elsewhere keep the old contents.
        FavoriteSIDs = GetStringArray(SaveStringArrayOptions.User_FavoriteSIDs);
        SubscribeSIDs = GetStringArray(SaveStringArrayOptions.User_SubscribedSIDs);
        LikeEIDs = GetStringArray(SaveStringArrayOptions.User_LikedEIDs);
        FollowAIDs = GetStringArray(SaveStringArrayOptions.User_FollowAIDs);
    }

    #region StringArray

    public static List<string> GetStringArray(SaveStringArrayOptions SSAO)
    {
        string[] targetStringArray = PlayerPrefsElite.GetStringArray(CommonFunc.GetStringValue(SSAO));

        List<string> Datas = new List<string>();
        for (int i = 0; i < targetStringArray.Length; i++)
        {
            Datas.Add(targetStringArray[i]);
        }

        return Datas;
    }

    /// <summary>
    /// Appends the stored items to DefaultList and returns that same list. The caller's list is
    /// changed, and items already in it are kept, duplicates included.
    /// </summary>
    public static List<string> GetStringArray(SaveStringArrayOptions SSAO, List<string> DefaultList)
    {
        string[] targetStringArray = PlayerPrefsElite.GetStringArray(CommonFunc.GetStringValue(SSAO));
        for (int i = 0; i < targetStringArray.Length; i++)
        {
            DefaultList.Add(targetStringArray[i]);
        }

        return DefaultList;
    }

    public static void SetStringArray(SaveStringArrayOptions SSAO, List<string> Value)
    {
        PlayerPrefsElite.SetStringArray(CommonFunc.GetStringValue(SSAO), Value.ToArray());
    }

    #endregion

    #region IntArray

    public static List<int> GetIntArray(SaveIntArrayOptions SIAO)
    {
        int[] targetStringArray = PlayerPrefsElite.GetIntArray(CommonFunc.GetStringValue(SIAO));

        List<int> Datas = new List<int>();
        for (int i = 0; i < targetStringArray.Length; i++)
        {
            Datas.Add(targetStringArray[i]);
        }

        return Datas;
    }

    public static void SetIntArray(SaveIntArrayOptions SIAO, List<int> Value)
    {
        PlayerPrefsElite.SetIntArray(CommonFunc.GetStringValue(SIAO), Value.ToArray());
    }

    #endregion

    public static void SetString(SaveStringsOptions SSO, string Value)
    {
        PlayerPrefs.SetString(CommonFunc.GetStringValue(SSO), Value);
    }

    public static string GetString(SaveStringsOptions SSO)
    {
        return PlayerPrefs.GetString(CommonFunc.GetStringValue(SSO), string.Empty);
    }

    /// <summary>
    /// Bools are stored as the text "True" or "False".
    /// </summary>
    public static void SetBool(SaveBoolOptions SBO, bool Value)
    {
        PlayerPrefs.SetString(CommonFunc.GetStringValue(SBO), Value.ToString());
    }

    public static bool GetBool(SaveBoolOptions SBO, bool Value)
    {
        // The default goes in as text and is parsed like a stored value. bool.Parse ignores case
        // but throws on any other text.
        return bool.Parse(PlayerPrefs.GetString(CommonFunc.GetStringValue(SBO), Value.ToString()));
    }

    /// <summary>
    /// Reads the done list from prefs on every call, so later writes are seen without
    /// reinitializing.
    /// </summary>
    public static bool isAlreadyReadEID(string EID)
    {
        bool isAlready = false;
        if (GetStringArray(SaveStringArrayOptions.User_DoneEIDs).Contains(EID))
        {
            isAlready = true;
        }

        return isAlready;
    }

    private void Start()
    {
        // skip on mobile platforms
        if (Application.isMobilePlatform)
            return;

        // GetString yields an empty string when a key is missing, so Username is never null here.
        Username = GetString(SaveStringsOptions.User_Username);
        Password = GetString(SaveStringsOptions.User_Password);
        Name = GetString(SaveStringsOptions.User_Name);

        Debug.Log("Username : "+GetString(SaveStringsOptions.User_Username));

        // A length of 0 or 1 counts as no saved user. Only the non-client side opens the login
        // system; the client just logs.
        if (Username.Length <= 1 && !isClient)
        {
            Debug.Log("Show login ");
            ProjectManager.PM.ShowLoginSystem();
        }
        else if (Username.Length <= 1 && isClient)
        {

            Debug.Log("Show login in Client");
        }
    }

    void Update() { }
}
