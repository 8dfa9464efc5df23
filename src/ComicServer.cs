/*
 * Talks to a remote game server from inside Unity coroutines. Version checks post an escaped XML
 * document to CurPortalURL and read fields back by path. Echo and log clearing post plain JSON to
 * CurSocketURL. Sign-in, reconnect and sign-up build a JSON command, send it as "e" together with
 * the number P from CC.GetNextP, and decode the reply with CC.DecryptP and that same P. Results go
 * back through callbacks, the shared CurErrorData and ErrorJson fields, and global state such as
 * s_UID, EditorCore, PrefData and CC.Key/CC.IV. A successful sign-in can then start author and
 * user-info lookups and OnLogin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.Text;
using System.Security.Cryptography;

public partial class ComicServer : MonoBehaviour
{
    /// <summary>
    /// Reports through BoolResult whether the server accepts this client's Version. It must be run
    /// as a coroutine, and the callback is invoked only when the request returns without a
    /// transport error.
    /// </summary>
    public IEnumerator QueryVersion(System.Action<bool> BoolResult)
    {
        // Starts as true, so any reply path that assigns nothing leaves the callback with true.
        bool result = true;

        // Location and Platform are concatenated into the XML unescaped; the whole string is
        // URL-escaped just once when it is added to the form.
        string InputString = "<Root>"
            + "<Client>"
            + "<Command>QueryVersion</Command>"
            + "<Game>aniComic</Game>"
            + "<Location>" + Location + "</Location>"
            + "<Platform>" + Platform + "</Platform>"
            + "</Client>"
            + "</Root>";

        WWWForm form = new WWWForm();
        form.AddField("xml", WWW.EscapeURL(InputString));
        // DebugFlags is added only when PrintLogs is on, so the server sees no debug field in
        // normal runs.
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }
        Debug.Log(InputString);
        WWW www = new WWW(CurPortalURL, form);
        yield return www;

        // On a transport error the method only logs, and BoolResult is never invoked on this path.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            Debug.Log("Pass QueryVersion");
        }
        else
        {
            Debug.Log(www.text);
            XMLNode ServerInfoXML = xmlParser.Parse(www.text);

            // Outside Paradise mode a status of "Success" is required. The result is true only
            // when the returned Version text equals the local Version exactly, so a local "1.2"
            // against a server "1.3" yields false. Any other status logs the server's ErrorMessage
            // and yields false.
            if (!ParadiseMode)
            {
                if (ServerInfoXML.GetValue("Root>0>Client>0>Status>0>_text") == "Success")
                {
                    if (ServerInfoXML.GetValue("Root>0>Client>0>Version>0>_text") != Version)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
                else
                {
                    Debug.Log("Query version : " + ServerInfoXML.GetValue("Root>0>Client>0>ErrorMessage>0>_text"));
                    result = false;
                }
            }

            // In Paradise mode the expected status is "true" rather than "Success", and the
            // version is not compared. A status other than "true" leaves result at its initial
            // true.
            if (ParadiseMode)
            {
                if (ServerInfoXML.GetValue("Root>0>Client>0>Status>0>_text") == "true")
                {
                    Debug.Log("Pass Query version in Paradise mode");
                    result = true;
                }
            }

            // The callback runs once, after both mode checks, so Paradise mode can override the
            // non-Paradise outcome.
            BoolResult.Invoke(result);
        }
    }

    /// <summary>
    /// Editor variant of the version query. It posts to the same portal URL and invokes the
    /// callback only when a reply arrives.
    /// </summary>
    public IEnumerator QueryEditorVersion(System.Action<bool> BoolResult)
    {
        bool result = true;
        string InputString = "<Root><Client><Command>QueryVersion</Command><Game>aniComic</Game>"
            + "<Location>" + Location + "</Location>"
            + "<Platform>" + Platform + "</Platform></Client></Root>";

        // This reassignment is the payload that is actually sent: Game, Location and Platform
        // under Root/Client.
        InputString = "<Root>"
            + "<Client>"
            + "<Game>aniComic</Game>"
            + "<Location>" + Location + "</Location>"
            + "<Platform>" + Platform + "</Platform>"
            + "</Client>"
            + "</Root>";
        WWWForm form = new WWWForm();
        form.AddField("xml", WWW.EscapeURL(InputString));
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        Debug.Log(InputString);
        WWW www = new WWW(CurPortalURL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            Debug.Log("Pass QueryVersion");
        }
        else
        {
            XMLNode ServerInfoXML = xmlParser.Parse(www.text);
            // Unlike QueryVersion, the non-Paradise branch here also expects the status "true".
            // Any other status leaves result at its initial true instead of setting false.
            if (!ParadiseMode)
            {
                if (ServerInfoXML.GetValue("Root>0>Client>0>Status>0>_text") == "true")
                {
                    if (ServerInfoXML.GetValue("Root>0>Client>0>Version>0>_text") != Version)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }

                }
            }
            // Paradise mode accepts a status of "true" without comparing versions, the same as in
            // QueryVersion.
            if (ParadiseMode)
            {
                if (ServerInfoXML.GetValue("Root>0>Client>0>Status>0>_text") == "true")
                {
                    Debug.Log("Pass Query version in Paradise mode");
                    result = true;
                }
            }

            BoolResult.Invoke(result);
        }
    }

    /// <summary>
    /// Sends an Echo command as plain JSON in the "json" form field to the socket URL and logs the
    /// returned Status. Nothing is handed back to the caller.
    /// </summary>
    public IEnumerator Echo()
    {
        JsonData data = new JsonData();
        data["Command"] = "Echo";
        WWWForm form = new WWWForm();
        form.AddField("json", data.ToJson());
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        Debug.Log(data.ToJson());
        WWW www = new WWW(CurSocketURL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log(www.text);
            // The reply body is URL-unescaped before parsing, and OutputData["Status"] is read
            // directly, so a reply without Status makes the indexer fail.
            JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(www.text));
            Debug.Log(OutputData["Status"].ToString());
        }
    }

    /// <summary>
    /// Asks the socket server to clear its logs with a plain JSON command. The outcome is recorded
    /// in the shared error fields or in the log.
    /// </summary>
    public IEnumerator ClearLog()
    {
        JsonData data = new JsonData();
        data["Command"] = "ClearLogs";
        WWWForm form = new WWWForm();
        form.AddField("json", data.ToJson());
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }
        Debug.Log(data.ToJson());
        WWW www = new WWW(CurSocketURL, form);
        yield return www;
        Debug.Log(www.text);

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            // ErrorJson is given the serialized CurErrorData string here, whereas the sign-in
            // methods build it as a JsonData object with Status and Message.
            ErrorJson = JsonMapper.ToJson(CurErrorData);
            Debug.Log("ClearLogs : " + www.error);
        }
        else
        {
            Debug.Log(www.text);
            // Same unescape-then-parse step as Echo; only the Status value is logged.
            JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(www.text));
            Debug.Log("ClearLogs : " + OutputData["Status"].ToString());
        }
    }

    /// <summary>
    /// Full sign-in. It handles transport errors, the CryptographicException path reported as "Dual
    /// Login", one-time-password resets, author checks and language setup. The result callback can
    /// fire before the follow-up coroutines finish, so callers must not assume that author state or
    /// Key/IV are final when it runs.
    /// </summary>
    public IEnumerator SignIn(string username, string password,System.Action<JsonData>result)
    {
        JsonData data = new JsonData();
        data["Command"] = "SignIn";
        data["Username"] = username;
        data["Password"] = password;

        // Flags = 1 is sent only when not running as the client, which is the editor path
        // elsewhere in this method.
        if (!isClient)
        {
            data["Flags"] = 1;
        }

        WWWForm form = new WWWForm();
        // The same P is sent in the "p" field and passed to CC.DecryptP for the reply, so it must
        // not be fetched again between sending and decoding.
        int P = CC.GetNextP();
        CC.Key = CC.DefaultKey;
        CC.IV = CC.DefaultIV;
        // CC.Key and CC.IV are reset to their defaults before CC.EncryptP, so a session Key/IV
        // left over from an earlier sign-in does not affect this request.
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P.ToString());
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        Debug.Log(CurSocketURL);
        WWW www = new WWW(CurSocketURL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result.Invoke(ErrorJson);
        }
        else
        {
            System.Security.Cryptography.CryptographicException Exception = null;
            // This first CC.DecryptP call only probes for a CryptographicException; its output is
            // discarded and the text is decoded again below. Exception records whether the probe
            // failed.
            try
            {
                CC.DecryptP(www.text, P);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result.Invoke(ErrorJson);
                Exception = e;
                // After reporting "Dual Login" through the callback, the client shows it through
                // ClientMessageManager, and the editor shows a confirm dialog that calls
                // LoginSystem's restart confirmation.
                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }
            // Runs only when the probe decode succeeded. The body is decoded, URL-unescaped and
            // parsed into OutputData.
            if (Exception == null)
            {
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                Debug.Log("SignIn : as " + username + " " + OutputData["Status"].ToString());

                // Any status other than "Success" is logged and passed to the callback unchanged,
                // without touching stored credentials.
                if (OutputData["Status"].ToString() == "Success")
                {
                    // The credentials are saved under the user keys before the one-time check, so
                    // a one-time password is stored as well. SignIn_Reconnect later reads these
                    // same keys.
                    PrefData.SetString(SaveStringsOptions.User_Username, username);
                    PrefData.SetString(SaveStringsOptions.User_Password, password);
                    // A missing OneTime key throws KeyNotFoundException, which is caught and
                    // treated as "0", meaning a normal login.
                    string OneTime = "0";
                    try
                    {
                        OneTime = OutputData["OneTime"].ToString();
                    }
                    catch (KeyNotFoundException e)
                    {
                        Debug.Log(e);
                        OneTime = "0";
                    }
                    // For a one-time password, Key and IV are taken from the reply right away,
                    // before any password-reset UI is shown.
                    if (OneTime == "1")
                    {
                        CC.Key = OutputData["Key"].ToString();
                        CC.IV = OutputData["IV"].ToString();

                        // The client opens the reset-password panel with the old password and ends
                        // loading after 0.5 seconds; the callback is not invoked on this client
                        // path.
                        if (isClient)
                        {
                            s_UID = OutputData["UID"].ToString();
                            OpeningPanel.Instance.ResetPasswordManager.Show();
                            OpeningPanel.Instance.ResetPasswordManager.OldPassword = password;
                            LoadingObj_Client.Instance.EndLoading(0.5f);
                        }
                        else
                        {
                            // The editor switches LoginSystem to RESET_PASSWORD and rewrites the
                            // reply to Status "Failed", Message "UsedOneTimePassword" before
                            // passing it on, so callers treat it as not logged in.
                            s_UID = OutputData["UID"].ToString();
                            LoginSystem.Instance.CurMode = LoginSystem.Mode.RESET_PASSWORD;
                            LoginSystem.Instance.OldPassword = password;
                            OutputData["Status"] = "Failed";
                            OutputData["Message"] = "UsedOneTimePassword";
                            result.Invoke(OutputData);
                        }
                    }
                    else
                    {
                        // Normal login: the UID becomes both s_UID and EditorCore.EC.CurAID, the
                        // credentials are copied to PrefData, and the callback fires before the
                        // author and user-info lookups below.
                        s_UID = OutputData["UID"].ToString();
                        EditorCore.EC.CurAID = s_UID;
                        PrefData.Username = username;
                        PrefData.Password = password;
                        result.Invoke(OutputData);
                        // The literal password "TEMP" skips the author lookup and always locks
                        // publishing in the editor. Any other password runs
                        // GetAuthorInfo_CheckIsAuthor and waits for it to finish.
                        if (password != "TEMP" )
                        {
                            yield return StartCoroutine(GetAuthorInfo_CheckIsAuthor((bool value) =>
                            {
                                PrefData.IsAuthor = value;
                            }));
                            Debug.Log("Not Author > Lock Publish function");
                            if (isClient == false)
                            {
                                // PublishLock is set to the inverse of IsAuthor, so it is cleared
                                // for authors and set for everyone else. The client never touches
                                // it.
                                ProjectManager.PM.PublishLock = !PrefData.IsAuthor;
                            }
                        }
                        else
                        {
                            Debug.Log("Not Author > Lock Publish function");
                            if (isClient == false)
                            {
                                ProjectManager.PM.PublishLock = true;
                            }
                        }
                        // These assignments come after the author check, so that coroutine starts
                        // while CC.Key and CC.IV still hold the defaults set before sending.
                        // GetUserInfo below starts after them.
                        CC.Key = OutputData["Key"].ToString();
                        CC.IV = OutputData["IV"].ToString();

                        JsonData Authorinfo = new JsonData();
                        // Authorinfo is only filled by the callback and logged; the method keeps
                        // nothing else from GetUserInfo.
                        yield return StartCoroutine(GetUserInfo((JsonData value) =>
                        {
                            Authorinfo = value;
                        }));
                        Debug.Log(Authorinfo.ToJson());

                        // OnLogin is reached only on this normal-login path, after both follow-up
                        // coroutines have completed.
                        OnLogin();
                    }
                }
                else
                {
                    Debug.Log(OutputData.ToJson());
                    result.Invoke(OutputData);
                }
            }
        }
        // The request is disposed on every path that reaches the end of the coroutine.
        www.Dispose();
    }
    /// <summary>
    /// Stripped-down sign-in. It matches SignIn up to the decode, but on success it only sets the
    /// UID, credentials in PrefData, Key/IV and a user-info fetch. It skips the one-time check, the
    /// author check, saving credentials under the user keys, and OnLogin.
    /// </summary>
    public IEnumerator SignIn_ForKey(string username, string password, System.Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "SignIn";
        data["Username"] = username;
        data["Password"] = password;

        if (!isClient)
        {
            data["Flags"] = 1;
        }

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        CC.Key = CC.DefaultKey;
        CC.IV = CC.DefaultIV;
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P.ToString());
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        Debug.Log(CurSocketURL);
        WWW www = new WWW(CurSocketURL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {

            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result.Invoke(ErrorJson);
        }
        else
        {
            System.Security.Cryptography.CryptographicException Exception = null;
            try
            {
                CC.DecryptP(www.text, P);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result.Invoke(ErrorJson);
                Exception = e;
                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }
            if (Exception == null)
            {
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                Debug.Log("SignIn : as " + username + " " + OutputData["Status"].ToString());

                // The extra braces add only a scope. The callback fires before Key/IV are updated
                // from the reply.
                if (OutputData["Status"].ToString() == "Success")
                {
                    {
                        s_UID = OutputData["UID"].ToString();
                        EditorCore.EC.CurAID = s_UID;
                        PrefData.Username = username;
                        PrefData.Password = password;
                        result.Invoke(OutputData);
                        // Key and IV from the reply are in place before GetUserInfo starts.
                        CC.Key = OutputData["Key"].ToString();
                        CC.IV = OutputData["IV"].ToString();

                        JsonData Authorinfo = new JsonData();
                        yield return StartCoroutine(GetUserInfo((JsonData value) =>
                        {
                            Authorinfo = value;
                        }));
                        Debug.Log(Authorinfo.ToJson());
                    }

                }
                else
                {
                    Debug.Log(OutputData.ToJson());
                    result.Invoke(OutputData);
                }
            }
        }
        www.Dispose();
    }
    /// <summary>
    /// Sign-in overload that also sends the caller's Code. It shares the error handling and the
    /// "Dual Login" path of the other sign-ins but has no one-time-password branch and no status
    /// log.
    /// </summary>
    public IEnumerator SignIn(string username, string password, string code, System.Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "SignIn";
        data["Username"] = username;
        data["Password"] = password;
        data["Code"] = code;
        if (!isClient)
        {
            data["Flags"] = 1;
        }
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        CC.Key = CC.DefaultKey;
        CC.IV = CC.DefaultIV;
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P.ToString());
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        Debug.Log(CurSocketURL);
        WWW www = new WWW(CurSocketURL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {

            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result.Invoke(ErrorJson);
        }
        else
        {
            System.Security.Cryptography.CryptographicException Exception = null;
            try
            {
                CC.DecryptP(www.text, P);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result.Invoke(ErrorJson);
                Exception = e;
                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }
            if (Exception == null)
            {
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                if (OutputData["Status"].ToString() == "Success")
                {
                    s_UID = OutputData["UID"].ToString();
                    EditorCore.EC.CurAID = s_UID;
                    PrefData.Username = username;
                    PrefData.Password = password;
                    result.Invoke(OutputData);
                    // Same "TEMP" rule as the two-argument SignIn, but here the author result only
                    // ever sets PublishLock to true. It never clears the lock for authors.
                    if (password != "TEMP")
                    {
                        yield return StartCoroutine(GetAuthorInfo_CheckIsAuthor((bool value) =>
                        {
                            PrefData.IsAuthor = value;
                        }));
                        Debug.Log("Not Author > Lock Publish function");
                        if (isClient == false && PrefData.IsAuthor == false)
                        {
                            ProjectManager.PM.PublishLock = true;
                        }
                    }
                    else
                    {
                        Debug.Log("Not Author > Lock Publish function");
                        if (isClient == false)
                        {
                            ProjectManager.PM.PublishLock = true;
                        }
                    }
                    // Key and IV from the reply are stored before OnLogin runs; no user-info
                    // lookup follows in this overload.
                    CC.Key = OutputData["Key"].ToString();
                    CC.IV = OutputData["IV"].ToString();
                    OnLogin();
                }
                else
                {
                    result.Invoke(OutputData);
                }
            }
        }
        www.Dispose();
    }
    /// <summary>
    /// Client-only language setup run after a successful login. It derives a code from the OS
    /// language and, when that differs from EditorCore.Language, switches the UI language,
    /// refreshes localized components and saves the choice.
    /// </summary>
    void OnLogin()
    {
        if (isClient)
        {
            Debug.Log("CurLan :" + EditorCore.Language + " SysLan :: " + Application.systemLanguage.ToString());
            Debug.Log("OnLoginCurLan : " + s_UID);
            
            // Nothing happens without a UID, so OnLogin has no effect before s_UID is set.
            if (!string.IsNullOrEmpty(s_UID))
            {
                Debug.Log("OnLogin1CurLan");
                // StartLan stays empty for OS languages not listed here. EditorCore.Language then
                // differs unless it is also empty, and the branch below falls back to "ENG".
                string StartLan = string.Empty;
                if (Application.systemLanguage == SystemLanguage.ChineseTraditional ||
                                       Application.systemLanguage == SystemLanguage.ChineseSimplified ||
                                       Application.systemLanguage == SystemLanguage.Chinese)
                {
                    StartLan = "CHT";
                }
                else if (Application.systemLanguage == SystemLanguage.Japanese)
                {
                    StartLan = "JPN";
                }
                else if (Application.systemLanguage == SystemLanguage.English)
                {
                    StartLan = "ENG";
                }
                else if (Application.systemLanguage == SystemLanguage.Thai)
                {
                    StartLan = "THA";
                }
                else if (Application.systemLanguage == SystemLanguage.Korean)
                {
                    StartLan = "KOR";
                }
                else if (Application.systemLanguage == SystemLanguage.French)
                {
                    StartLan = "FRA";
                }
                // Example: OS Korean with EditorCore.Language "ENG" gives StartLan "KOR", which
                // differs, so Language becomes "KOR". With OS Korean and Language "KOR", nothing
                // below runs, and that includes the ForceToChina handling.
                if (EditorCore.Language != StartLan)
                {
                    Debug.Log("OnLogin2CurLan");
                    if (Application.systemLanguage == SystemLanguage.ChineseTraditional ||
                                       Application.systemLanguage == SystemLanguage.ChineseSimplified ||
                                       Application.systemLanguage == SystemLanguage.Chinese)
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
                        // Fallback for OS languages outside the six handled ones.
                        EditorCore.Language = "ENG";
                    }
                    // ForceToChina overrides the OS choice with "CHS", hides the language button
                    // at that scene path, and calls SwitchQuality(true). The GameObject.Find
                    // result is used without a null check, so the path must exist in the scene.
                    if (ForceToChina)
                    {
                        Debug.Log("OnLogin_ForceToChina");
                        StartLan = "CHS";
                        EditorCore.Language = "CHS";
                        StartLan = "CHS";
                        GameObject.Find("/ViewerCanvas/TopPanel_Mask/Mask/Panel_Top/Button_Language").SetActive(false);
                        SidePanelManager.Instance.SwitchQuality(true);
                        Debug.Log("Client_ForceToChina");
                    }

                    // Every LocalizationText and LocalizationSprite in the scene re-applies its
                    // language after EditorCore.Language has been set.
                    foreach (var Text in FindObjectsOfType<LocalizationText>())
                    {
                        Text.ApplyLanguage();
                    }
                    foreach (var Sprite in FindObjectsOfType<LocalizationSprite>())
                    {
                        Sprite.ApplyLanguage();
                    }
                    // The client code is converted by LanguageStringForClient_Editor before it is
                    // saved to PrefData as Editor_Language and used to reset the editor language,
                    // the side panel and EC.UserLanguage.
                    EditorCore.Language = EditorCore.LanguageStringForClient_Editor(EditorCore.Language);
                    PrefData.SetString(SaveStringsOptions.Editor_Language, EditorCore.Language);
                    EditorCore.ResetEditorLanguage();
                    SidePanelManager.Instance.SetLanguage(EditorCore.LanguageStringForClient_Editor(EditorCore.Language));
                    Debug.Log("SetCurLanTo : " + EditorCore.Language);
                    EditorCore.EC.UserLanguage = EditorCore.LanguageStringForClient_Editor(EditorCore.Language);
                }
            }
        }

    }
    /// <summary>
    /// Silent re-login using the credentials saved under the user keys. It tries up to three times,
    /// waiting 2 seconds between attempts, and invokes result(true) on the first success. After
    /// three failures result is never invoked, and only the client shows an internet-settings
    /// message.
    /// </summary>
    public IEnumerator SignIn_Reconnect(System.Action<bool> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "SignIn";
        // No Flags field is sent here, unlike SignIn and SignUp's siblings; empty saved values are
        // sent as they are.
        data["Username"] = PrefData.GetString(SaveStringsOptions.User_Username);
        data["Password"] = PrefData.GetString(SaveStringsOptions.User_Password);

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        CC.Key = CC.DefaultKey;
        CC.IV = CC.DefaultIV;
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        // The same form and the same P are reused for every retry, so each resend carries an
        // identical "e"/"p" pair and each reply is decoded with that P.
        form.AddField("p", P);
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        Debug.Log(CurSocketURL);
        WWW www = new WWW(CurSocketURL, form);
        yield return www;
        // Success is set only when the decoded status is "Success". That sets s_UID and CurAID but
        // does not update CC.Key/CC.IV or call OnLogin.
        bool Success = false;
        if (!string.IsNullOrEmpty(www.error))
        {
            Success = false;
        }
        else
        {
            JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            Debug.Log(OutputData["Status"].ToString());
            if (OutputData["Status"].ToString() == "Success")
            {
                s_UID = OutputData["UID"].ToString();
                EditorCore.EC.CurAID = s_UID;
                Success = true;
            }
            else
            {
                Success = false;
            }
        }
        if (Success)
        {
            result.Invoke(true);
            www.Dispose();
        }
        else
        {
            // Second attempt after a 2-second wait; www is replaced by a new request built from
            // the same form.
            yield return new WaitForSeconds(2);
            www = new WWW(CurSocketURL, form);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Success = false;
            }
            else
            {
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                Debug.Log(OutputData["Status"].ToString());
                if (OutputData["Status"].ToString() == "Success")
                {
                    s_UID = OutputData["UID"].ToString();
                    EditorCore.EC.CurAID = s_UID;
                    Success = true;
                }
                else
                {
                    Success = false;
                }
            }
            if (Success)
            {
                result.Invoke(true);
                www.Dispose();
            }
            else
            {
                yield return new WaitForSeconds(2);
                www = new WWW(CurSocketURL, form);
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    Success = false;
                }
                else
                {
                    JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                    Debug.Log(OutputData["Status"].ToString());
                    if (OutputData["Status"].ToString() == "Success")
                    {
                        s_UID = OutputData["UID"].ToString();
                        EditorCore.EC.CurAID = s_UID;
                        Success = true;
                    }
                    else
                    {
                        Success = false;
                    }
                }
                if (Success)
                {
                    result.Invoke(true);
                    www.Dispose();
                }
                else
                {
                    // After the third failure only the client gets a message; the editor receives
                    // no notification.
                    if (isClient)
                    {
                        ClientMessageManager.Instance.SetTitleAndMessage("Message","Please check your internet settings.");
                    }
                }
            }

        }
    }

    /// <summary>
    /// Registers a new account with the same encrypted request form as sign-in, but without the
    /// Flags field. Success saves the credentials to PrefData and sets s_UID. It does not set
    /// CurAID, Key/IV or call OnLogin.
    /// </summary>
    public IEnumerator SignUp(string username, string password, System.Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "SignUp";
        data["Username"] = username;
        data["Password"] = password;

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        CC.Key = CC.DefaultKey;
        CC.IV = CC.DefaultIV;
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        Debug.Log(CurSocketURL);
        WWW www = new WWW(CurSocketURL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result.Invoke(ErrorJson);
        }
        else
        {
            System.Security.Cryptography.CryptographicException Exception = null;
            // The probe decode here also logs the unescaped plaintext. A CryptographicException is
            // reported as "Dual Login", the same as in sign-in.
            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result.Invoke(ErrorJson);
                Exception = e;
                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }
            if (Exception == null)
            {
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                // Every status reaches the callback. Only "Success" stores the username and
                // password in PrefData.
                if (OutputData["Status"].ToString() == "Success")
                {
                    s_UID = OutputData["UID"].ToString();
                    PrefData.Username = username;
                    PrefData.Password = password;

                    result.Invoke(OutputData);
                }
                else if (OutputData["Status"].ToString() == "Exists")
                {
                    s_UID = OutputData["UID"].ToString();
                    Debug.Log(OutputData["Status"].ToString());
                    Debug.Log(OutputData["Message"].ToString());

                    result.Invoke(OutputData);
                }
                else
                {
                    Debug.Log(OutputData["Status"].ToString());
                    Debug.Log(OutputData["Message"].ToString());

                    result.Invoke(OutputData);
                }
            }
        }
        // Disposed at the end of every path, including the transport-error and "Dual Login" paths.
        www.Dispose();
    }
}
