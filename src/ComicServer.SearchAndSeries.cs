/*
 * Wraps several server commands (author info, keyword and tag search, announcements, series
 * creation and series listing) as Unity coroutines that all follow one request pattern. Each
 * builds a LitJson object, encrypts it with CC.EncryptP under a key index P from CC.GetNextP,
 * posts it to CurSocketURL with a WWW request, then decrypts and URL-unescapes the reply with the
 * same P before parsing it. The outcome goes to the caller's result callback. Transport errors and
 * replies that fail to decrypt are turned into a Failed JsonData in the shared ErrorJson field,
 * with matching values in CurErrorData. A "not login" reply triggers SignIn_Reconnect and, if that
 * succeeds, a full rerun of the same coroutine.
 */
using LitJson;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static ComicServer;

public partial class ComicServer : MonoBehaviour
{
    /// <summary>
    /// Fetches author info for the signed-in user; AID is set to the caller's own UID, so this can
    /// only ask about the current account. Must be run with StartCoroutine, because the WWW request
    /// and the reconnect both yield.
    /// </summary>
    public IEnumerator GetAuthorInfo(Action<JsonData> result)
    {
        // The command object is serialized to JSON, and only its encrypted form travels in the "e"
        // field. The Command value selects the server operation.
        JsonData data = new JsonData();
        data["Command"] = "GetAuthorInfo";
        //傳送UID
        data["UID"] = s_UID;
        data["AID"] = s_UID;
        //json加密
        WWWForm form = new WWWForm();
        // P is taken once per request and kept in a local, because the reply is decrypted with
        // this same P; taking a new one between encrypt and decrypt would break decryption.
        int P = CC.GetNextP();

        // "e" carries the encrypted JSON, and "p" carries the plain index, so the server can pick
        // the matching key.
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        // The UID travels under "u" for the client build and under "a" otherwise, so the server
        // can tell the two kinds of caller apart.
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        // Debug flags are sent only when PrintLogs is on.
        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        Debug.Log(data.ToJson());
        // The coroutine pauses here until the POST completes; everything after runs on a later
        // frame.
        WWW www = new WWW(CurSocketURL, form);
        yield return www;
        //尚未連上Server
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();

            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        //連上Server
        else
        {
            // Records whether the trial decrypt below threw, so the parse step is skipped once the
            // Dual Login result has been delivered.
            CryptographicException Exception = null;

            try
            {
                // This first decrypt serves as a check as well as a log line: a
                // CryptographicException from it is read as a reply encrypted for another session
                // and routed to the Dual Login branch.
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                // The caller receives a fixed "Dual Login" message rather than the exception text,
                // so code comparing Message can rely on that exact string.
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);
                Exception = e;
                // The client build shows the message through ClientMessageManager. Otherwise a
                // confirm dialog is shown whose confirm action is LoginSystem's
                // RestartEditorConfimation.
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");

                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }

            // The reply is decrypted a second time, URL-unescaped and parsed with LitJson.
            // Indexing "Status" and "Message" assumes the server reply contains both keys.
            if (Exception == null)
            {
                string JSonws = CC.DecryptP(www.text, P);
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(JSonws));

                // Only the exact string "Success" counts as success; any other status, including a
                // different case, goes to the failure branch.
                if (OutputData["Status"].ToString() == "Success")
                {
                    result(OutputData);

                }
                else if (OutputData["Status"].ToString() != "Success")
                {
                    Debug.Log(OutputData["Status"].ToString());
                    // A "not login" message starts one sign-in attempt and then reruns this whole
                    // request with a freshly built form and a new P. If sign-in fails, result gets
                    // the failed reply.
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        // Starts false, so if SignIn_Reconnect finishes without invoking its
                        // callback the request is not rerun and the failed reply is passed on.
                        bool reconnect = false;

                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                            yield return StartCoroutine_Auto(GetAuthorInfo(result));
                        else
                            result(OutputData);
                    }
                    else
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        result(OutputData);
                    }
                }
            }
        }
        // Releases the WWW object on every path, after any rerun started above has finished.
        www.Dispose();
    }

    /// <summary>
    /// Sends a keyword search under the "Search" command and passes the parsed reply to result. The
    /// Keyword goes into the JSON as given, with no URL escaping.
    /// </summary>
    public IEnumerator Search(string Keyword, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "Search";
        //傳送UID
        data["UID"] = s_UID;
        data["Keyword"] = Keyword;
        //json加密
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();

        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        // Unlike most of the commands here, DebugFlags is added whether or not PrintLogs is on.
        form.AddField("DebugFlags", ServerDebugFlag);

        Debug.Log(data.ToJson());
        WWW www = new WWW(CurSocketURL, form);
        yield return www;
        //尚未連上Server
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        //連上Server
        else
        {
            CryptographicException Exception = null;

            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                Exception = e;

                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");

                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }

            }

            if (Exception == null)
            {
                // Decrypt, unescape and parse happen in one expression here; the Dual Login check
                // above has already confirmed that DecryptP does not throw for this text.
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                if (OutputData["Status"].ToString() == "Success")
                {
                    result(OutputData);

                }
                else if (OutputData["Status"].ToString() != "Success")
                {
                    Debug.Log(OutputData["Status"].ToString());
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        bool reconnect = false;

                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        // The rerun repeats the search with the same Keyword and callback but a
                        // new P and form, so the callback is invoked by the inner call and not by
                        // this one.
                        if (reconnect)
                            yield return StartCoroutine_Auto(Search(Keyword, result));
                        else
                            result(OutputData);

                    }
                    else
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        result(OutputData);
                    }


                }

            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Same request and reply handling as Search, sending the same "Search" command with an added
    /// Flags value.
    /// </summary>
    public IEnumerator Search_tag(string Keyword, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "Search";
        //傳送UID
        data["UID"] = s_UID;
        data["Keyword"] = Keyword;
        // Flags is the only field that sets this request apart from Search; it is sent as the
        // number 2.
        data["Flags"] = 2;
        //json加密
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();

        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        // Here DebugFlags is again sent only when PrintLogs is on, unlike Search.
        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        Debug.Log(data.ToJson());
        WWW www = new WWW(CurSocketURL, form);
        yield return www;
        //尚未連上Server
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        //連上Server
        else
        {
            CryptographicException Exception = null;

            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                Exception = e;

                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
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
                    result(OutputData);

                }
                else if (OutputData["Status"].ToString() != "Success")
                {
                    Debug.Log(OutputData["Status"].ToString());
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        bool reconnect = false;

                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                            yield return StartCoroutine_Auto(Search_tag(Keyword, result));
                        else
                            result(OutputData);

                    }
                    else
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        result(OutputData);
                    }
                }

            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Requests announcements with no size limits in the payload. If the reply fails to decrypt,
    /// the caller gets the Dual Login result, but no message window is shown.
    /// </summary>
    public IEnumerator GetAnnouncement(Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "GetAnnouncement";
        //傳送UID
        data["UID"] = s_UID;
        //json加密
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();

        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        // This command never sends DebugFlags, whatever PrintLogs holds.
        Debug.Log(data.ToJson());
        WWW www = new WWW(CurSocketURL, form);
        yield return www;
        //尚未連上Server
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        //連上Server
        else
        {
            CryptographicException Exception = null;

            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                // Only the flag is set here; the message-window step that the other handlers run
                // is absent from this overload.
                Exception = e;
            }

            if (Exception == null)
            {
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));

                if (OutputData["Status"].ToString() == "Success")
                {
                    result(OutputData);

                }
                else if (OutputData["Status"].ToString() != "Success")
                {
                    Debug.Log(OutputData["Status"].ToString());
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        bool reconnect = false;

                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                            yield return StartCoroutine_Auto(GetAnnouncement(result));
                        else
                            result(OutputData);
                    }
                    else
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        result(OutputData);
                    }
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Overload that asks for at most maxHotCount hot and maxNewCount new entries. On success it
    /// also closes the opening screen.
    /// </summary>
    public IEnumerator GetAnnouncement(int maxHotCount, int maxNewCount, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "GetAnnouncement";
        //傳送UID
        data["UID"] = s_UID;
        // The limits are sent as JSON numbers under HotMax and NewMax; any range checking is left
        // to the server.
        data["HotMax"] = maxHotCount;
        data["NewMax"] = maxNewCount;
        //json加密
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();

        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        Debug.Log(data.ToJson());
        WWW www = new WWW(CurSocketURL, form);
        yield return www;

        //尚未連上Server
        if (!string.IsNullOrEmpty(www.error))
        {
            // The transport error is logged here as well as returned to the caller.
            Debug.Log(www.error);

            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        //連上Server
        else
        {
            CryptographicException Exception = null;

            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException e)
            {
                // The exception is not logged in this handler, but the Dual Login result and
                // prompt match the other commands.
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                Exception = e;

                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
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
                    result(OutputData);
                    // The opening panel and its first-use guide are hidden after result runs, so a
                    // callback that reads OpeningPanel still finds it active.
                    OpeningPanel.Instance.gameObject.SetActive(false);
                    OpeningPanel.Instance.FirstUsingGuidePanel.gameObject.SetActive(false);

                }
                else if (OutputData["Status"].ToString() != "Success")
                {
                    // The status is not logged before this check in this overload; reruns keep the
                    // same hot and new limits.
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        bool reconnect = false;

                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                            yield return StartCoroutine_Auto(GetAnnouncement(maxHotCount, maxNewCount, result));
                        else
                            result(OutputData);
                    }
                    else
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        result(OutputData);
                    }
                }
            }
            // This Dispose sits inside the reply branch, so it runs only when the request produced
            // no transport error.
            www.Dispose();
        }
    }

    /// <summary>
    /// Creates a new series with fixed starter values: title "NewStory", description "Description",
    /// tags and price "0", and Hide "1". The reply goes to result.
    /// </summary>
    public IEnumerator SetSeriesInfo_NewCreate(Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "SetSeriesInfo";
        //傳送UID
        data["UID"] = s_UID;
        data["AID"] = s_UID;
        // The editor language saved in PrefData is converted by EditorCore.LanguageStringForServer
        // before it is sent.
        data["Language"] = EditorCore.LanguageStringForServer(PrefData.GetString(SaveStringsOptions.Editor_Language));
        // These literals are sent unescaped, unlike the user text in SetSeriesInfo_Create.
        data["Title"] = "NewStory";
        data["Description"] = "Description";
        data["Tags"] = "0";
        data["Price"] = "0";
        // Hide is "1" here and "0" in SetSeriesInfo_Create; all of these values are sent as
        // strings, not numbers.
        data["Hide"] = "1";

        //json加密
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();

        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        Debug.Log(data.ToJson());
        WWW www = new WWW(CurSocketURL, form);
        yield return www;
        //尚未連上Server
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        //連上Server
        else
        {
            CryptographicException Exception = null;

            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);


                Exception = e;
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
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
                    result(OutputData);

                }
                else if (OutputData["Status"].ToString() != "Success")
                {
                    Debug.Log(OutputData["Status"].ToString());
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        bool reconnect = false;

                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                            yield return StartCoroutine_Auto(SetSeriesInfo_NewCreate(result));
                        else
                            result(OutputData);
                    }
                    else
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        result(OutputData);
                    }
                }

            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Creates a series from a StoryData, taking its title and description from the Name and
    /// Description UI text fields. The request has the same shape as SetSeriesInfo_NewCreate.
    /// </summary>
    public IEnumerator SetSeriesInfo_Create(StoryData SD, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "SetSeriesInfo";
        //傳送UID
        data["UID"] = s_UID;
        data["AID"] = s_UID;
        data["Language"] = EditorCore.LanguageStringForServer(PrefData.GetString(SaveStringsOptions.Editor_Language));
        // User text is URL-escaped before JSON encoding; for example a space becomes "+" or "%20",
        // and quotes or non-ASCII characters are percent-encoded, so the stored values stay
        // escaped unless the server decodes them.
        data["Title"] = WWW.EscapeURL(SD.Name.text);
        data["Description"] = WWW.EscapeURL(SD.Description.text);
        // Tags is the literal string "Tags", not values read from SD; Price is fixed at "0".
        data["Tags"] = "Tags";
        data["Price"] = "0";
        data["Hide"] = "0";

        //json加密
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();

        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        Debug.Log(data.ToJson());
        WWW www = new WWW(CurSocketURL, form);
        yield return www;
        //尚未連上Server
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        //連上Server
        else
        {
            CryptographicException Exception = null;

            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                Exception = e;
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");

                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }

            }

            if (Exception == null)
            {
                // The decrypted reply is logged a second time here before parsing, in addition to
                // the log inside the try block.
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));

                if (OutputData["Status"].ToString() == "Success")
                {
                    result(OutputData);

                }
                else if (OutputData["Status"].ToString() != "Success")
                {
                    Debug.Log(OutputData["Status"].ToString());
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        bool reconnect = false;

                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                            yield return StartCoroutine_Auto(SetSeriesInfo_Create(SD, result));
                        else
                            result(OutputData);
                    }
                    else
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        result(OutputData);
                    }
                }

            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Lists the series belonging to the signed-in author, sending the caller's own UID as AID
    /// under the "GetSeriesInfo" command.
    /// </summary>
    public IEnumerator GetAuthorOwnSeriesInfo_OwnAll(Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "GetSeriesInfo";
        //傳送UID
        data["UID"] = s_UID;
        // Same command as GetAuthorOwnSeriesInfo_All; the only difference is that AID is fixed to
        // s_UID.
        data["AID"] = s_UID;

        //json加密
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();

        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        Debug.Log(data.ToJson());
        WWW www = new WWW(CurSocketURL, form);
        yield return www;

        //尚未連上Server
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        //連上Server
        else
        {
            CryptographicException Exception = null;

            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                // A decrypt failure here returns Dual Login to the caller without showing a
                // message window.
                Exception = e;
            }

            if (Exception == null)
            {
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));

                if (OutputData["Status"].ToString() == "Success")
                {
                    result(OutputData);

                }
                else if (OutputData["Status"].ToString() != "Success")
                {
                    Debug.Log(OutputData["Status"].ToString());
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        bool reconnect = false;

                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                            yield return StartCoroutine_Auto(GetAuthorOwnSeriesInfo_OwnAll(result));
                        else
                            result(OutputData);
                    }
                    else
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        result(OutputData);
                    }
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Lists the series of the author given by AID, while the request is still made under the
    /// caller's UID. Reruns after a reconnect keep the same AID.
    /// </summary>
    public IEnumerator GetAuthorOwnSeriesInfo_All(string AID, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "GetSeriesInfo";
        //傳送UID
        data["UID"] = s_UID;
        // AID comes from the caller and is sent as given.
        data["AID"] = AID;


        //json加密
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        Debug.Log(data.ToJson());
        WWW www = new WWW(CurSocketURL, form);
        yield return www;

        //尚未連上Server
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        //連上Server
        else
        {
            // Decrypt, unescape and parse happen directly, with no separate Dual Login check, so a
            // CryptographicException from DecryptP leaves the coroutine before result is invoked.
            JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));

            if (OutputData["Status"].ToString() == "Success")
            {
                result(OutputData);

            }
            else if (OutputData["Status"].ToString() != "Success")
            {
                Debug.Log(OutputData["Status"].ToString());
                if (OutputData["Message"].ToString().Contains("not login"))
                {
                    bool reconnect = false;

                    yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                    // A successful sign-in reruns the lookup for the same AID with a new P; the
                    // failed reply is passed on if sign-in fails.
                    if (reconnect)
                        yield return StartCoroutine_Auto(GetAuthorOwnSeriesInfo_All(AID, result));
                    else
                        result(OutputData);

                }
                else
                {
                    Debug.Log(OutputData["Status"].ToString());
                    result(OutputData);
                }
            }
        }
        // Disposal runs after the reply is handled, including after any rerun has completed.
        www.Dispose();
    }
}
