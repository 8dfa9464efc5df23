/*
 * Sends requests to the server as Unity coroutines: three read registry values (a per-episode
 * comment count, the city and the email), one fetches update info for a version string, and one
 * deletes mail. Each method builds a query object, serializes it to JSON, encrypts it with the
 * value from CC.GetNextP and posts it to CurSocketURL with that same value in field p. It then
 * yields until the request finishes, decrypts the reply with the same value, parses it with
 * LitJson and passes the result to the result callback. A reply whose Message contains "not login"
 * starts SignIn_Reconnect and then reruns the same method. Transport and decryption failures
 * overwrite the shared CurErrorData and ErrorJson fields, so callers should read the outcome from
 * the callback only.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using LitJson;
using System;
using Newtonsoft.Json;

public partial class ComicServer : MonoBehaviour
{
    #region Registry
    /// <summary>
    /// Reads the comment count stored under the episode's registry path and passes the parsed
    /// reply, or a Failed object, to result. It must be run with StartCoroutine, because all of its
    /// work after the request is sent happens after a yield.
    /// </summary>
    public IEnumerator GetRegistryData_EID_CommentCount(EpisodeData ED, System.Action<JsonData> result)
    {
        #region Packaging data
        // The registry path is built from the user, the story and the episode; for example, s_UID
        // "u1", SID "s2" and EID "e3" give "UserData/u1/s2/e3/CommentCount".
        GetRegistryQuery<string, string, string> param = new GetRegistryQuery<string, string, string>("GetRegistryData", s_UID, "UserData/" + s_UID + "/" + ED.StoryBelongs.SID + "/" + ED.EID + "/CommentCount");
        
        WWWForm form = new WWWForm();
        // The same P encrypts the payload, is sent as field p and later decrypts the reply, so it
        // must stay unchanged for the whole request. A retried call fetches a new P of its own.
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(param), P));
        form.AddField("p", P);

        // Only one identity field is sent: "u" when isClient is true, otherwise "a". Both carry
        // s_UID.
        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }
        // DebugFlags is added only when PrintLogs is set, so by default the form carries just e, p
        // and one identity field.
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }
        WWW www = new WWW(CurSocketURL, form);
        #endregion

        // Execution resumes here only when the WWW request has finished, whether it succeeded or
        // not.
        yield return www;

        #region Analyze and return
        // An empty or null error means the transport succeeded. The body may still fail to
        // decrypt, which the try below detects.
        if (string.IsNullOrEmpty(www.error))
        {
            CryptographicException cx = null;
            // This first decryption only logs the plain text and finds out whether a
            // CryptographicException is thrown. The reply is decrypted a second time below for
            // parsing.
            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException ex)
            {
                cx = ex;
                Debug.Log(cx);

                // CurErrorData and ErrorJson are fields shared by every request method here, so
                // they hold whichever failure was written last.
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                // The callback receives the Failed object before any message is shown, so callers
                // do not wait on the dialog.
                result(ErrorJson);

                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    // Outside the client, a message is shown and
                    // LoginSystem.RestartEditorConfimation is passed as the confirm handler.
                    SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
                    SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation));
                }
            }

            // Note: Dual Login If in CryptographicException Here
            if (cx != null)
            {
            }
            else
            {
                // The reply must be an object with Status and Message keys. Message is read only
                // when Status is not "Success".
                JsonData Data = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                if (Data["Status"].ToString() == "Success")
                {
                    result(Data);
                }
                else if (Data["Status"].ToString() != "Success")
                {
                    Debug.Log(Data["Status"].ToString());
                    // A "not login" message means the session expired. The user is signed in again
                    // and the same request is sent anew with a fresh P. If sign-in fails, result
                    // gets the failed reply.
                    if (Data["Message"].ToString().Contains("not login"))
                    {
                        bool isSuccess = false;
                        // The lambda stores the sign-in outcome in isSuccess, and the yield waits
                        // for SignIn_Reconnect to finish before it is checked.
                        yield return StartCoroutine(SignIn_Reconnect(value => isSuccess = value));
                        if (isSuccess)
                        {
                            yield return StartCoroutine_Auto(GetRegistryData_EID_CommentCount(ED, result));
                        }
                        else
                            result(Data);
                    }
                    else
                    {
                        result(Data);
                    }
                }
            }
        }
        else
        {
            // On a transport error, ErrorJson carries the WWW error text as its Message, unlike
            // the decryption case, which uses "Dual Login".
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        #endregion

        // This runs only after the callback has been called and after any retried request has
        // finished, because each retry is awaited with yield.
        www.Dispose();
    }
    /// <summary>
    /// Reads the registry entry at the fixed path "UserData/Location/City". The request,
    /// decryption, "not login" retry and error handling follow the same steps as the comment-count
    /// method.
    /// </summary>
    public IEnumerator GetRegistryData_City(System.Action<JsonData> result)
    {
        #region Packaging data
        GetRegistryQuery<string, string, string> param = new GetRegistryQuery<string, string, string>("GetRegistryData", s_UID, "UserData/Location/City");

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        // This query is serialized with LitJson's JsonMapper, while the comment-count, update-info
        // and mail methods use Newtonsoft's JsonConvert.
        form.AddField("e", CC.EncryptP(JsonMapper.ToJson(param), P));
        form.AddField("p", P);

        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }
        WWW www = new WWW(CurSocketURL, form);
        #endregion

        yield return www;

        #region Analyze and return
        if (string.IsNullOrEmpty(www.error))
        {
            CryptographicException cx = null;
            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException ex)
            {
                cx = ex;
                Debug.Log(cx);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
                    SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation));
                }
            }

            // Note: Dual Login If in CryptographicException Here
            if (cx != null)
            {
            }
            else
            {
                // A successful reply is passed to result unchanged, so callers read the city from
                // the parsed JsonData themselves.
                JsonData Data = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                if (Data["Status"].ToString() == "Success")
                {
                    result(Data);
                }
                else if (Data["Status"].ToString() != "Success")
                {
                    Debug.Log(Data["Status"].ToString());
                    if (Data["Message"].ToString().Contains("not login"))
                    {
                        bool isSuccess = false;
                        yield return StartCoroutine(SignIn_Reconnect(value => isSuccess = value));
                        if (isSuccess)
                        {
                            // The retry reuses the same result callback. The outcome is therefore
                            // delivered by the nested call, and this call does not call result
                            // again.
                            yield return StartCoroutine_Auto(GetRegistryData_City(result));
                        }
                        else
                            result(Data);
                    }
                    else
                    {
                        result(Data);
                    }
                }
            }
        }
        else
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        #endregion

        // The request is disposed only after the callback and any retry have finished.
        www.Dispose();
    }
    /// <summary>
    /// Reads the registry entry at "UserData/Email" in the same way as the city lookup. Only the
    /// path in the query differs.
    /// </summary>
    public IEnumerator GetRegistryData_Email(System.Action<JsonData> result)
    {
        #region Packaging data
        GetRegistryQuery<string, string, string> param = new GetRegistryQuery<string, string, string>("GetRegistryData", s_UID, "UserData/Email");

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        // Like the city query, this payload goes through JsonMapper.ToJson before encryption.
        form.AddField("e", CC.EncryptP(JsonMapper.ToJson(param), P));
        form.AddField("p", P);

        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }
        WWW www = new WWW(CurSocketURL, form);
        #endregion

        yield return www;

        #region Analyze and return
        if (string.IsNullOrEmpty(www.error))
        {
            CryptographicException cx = null;
            try
            {
                // Only a CryptographicException is caught here. Afterwards, cx shows whether the
                // reply could be decrypted.
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException ex)
            {
                cx = ex;
                Debug.Log(cx);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
                    SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation));
                }
            }

            // Note: Dual Login If in CryptographicException Here
            if (cx != null)
            {
            }
            else
            {
                JsonData Data = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                if (Data["Status"].ToString() == "Success")
                {
                    result(Data);
                }
                else if (Data["Status"].ToString() != "Success")
                {
                    Debug.Log(Data["Status"].ToString());
                    if (Data["Message"].ToString().Contains("not login"))
                    {
                        bool isSuccess = false;
                        yield return StartCoroutine(SignIn_Reconnect(value => isSuccess = value));
                        if (isSuccess)
                        {
                            // After a successful sign-in, the same lookup is sent again as a new
                            // request with a new P.
                            yield return StartCoroutine_Auto(GetRegistryData_Email(result));
                        }
                        else
                            result(Data);
                    }
                    else
                    {
                        result(Data);
                    }
                }
            }
        }
        else
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        #endregion

        // The request is released at the end of every path through this method, including the
        // failure paths.
        www.Dispose();
    }
    #endregion
    #region UpdateInfo
    /// <summary>
    /// Requests update info from the server for a dotted version string, which is first rewritten
    /// into a hexadecimal-looking string.
    /// </summary>
    public IEnumerator GetUpdateInfo_Editor(string version, System.Action<JsonData> result)
    {
        #region Packaging data
        // Each dot is replaced by the digit 0; for example, "1.2.3" becomes "10203", and the next
        // line prefixes it to give "0x010203".
        version = version.Replace(".", "0");
        string AN = "0x0" + version;
        UpdateInfoQuery<string, string, string> param = new UpdateInfoQuery<string, string, string>("GetUpdateInfo", s_UID, AN);

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        // This payload is serialized with Newtonsoft's JsonConvert, like the comment-count and
        // mail queries.
        form.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(param), P));
        form.AddField("p", P);

        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }
        WWW www = new WWW(CurSocketURL, form);
        #endregion

        yield return www;

        #region Analyze and return
        if (string.IsNullOrEmpty(www.error))
        {
            CryptographicException cx = null;
            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException ex)
            {
                cx = ex;
                Debug.Log(cx);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
                    SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation));
                }
            }

            // Note: Dual Login If in CryptographicException Here
            if (cx != null)
            {
            }
            else
            {
                // A reply with Status "Success" goes straight to result, and any other status goes
                // through the "not login" check below.
                JsonData Data = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                if (Data["Status"].ToString() == "Success")
                {
                    result(Data);
                }
                else if (Data["Status"].ToString() != "Success")
                {
                    Debug.Log(Data["Status"].ToString());
                    if (Data["Message"].ToString().Contains("not login"))
                    {
                        bool isSuccess = false;
                        yield return StartCoroutine(SignIn_Reconnect(value => isSuccess = value));
                        if (isSuccess)
                        {
                            // The retry receives the version string that has already been
                            // rewritten. Because it has no dots left, Replace leaves it unchanged,
                            // and "10203" again gives "0x010203".
                            yield return StartCoroutine_Auto(GetUpdateInfo_Editor(version, result));
                        }
                        else
                            result(Data);
                    }
                    else
                    {
                        result(Data);
                    }
                }
            }
        }
        else
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        #endregion

        // The request is disposed after every outcome has been delivered.
        www.Dispose();
    }
    #endregion
    #region Mail
    /// <summary>
    /// Asks the server to delete the mail items whose IDs are in MailIDs, and reports the server's
    /// reply through result.
    /// </summary>
    public IEnumerator DeleteMail(List<int> MailIDs, System.Action<JsonData> result)
    {
        #region Packaging data
        // MailIDs is serialized as a JSON array, such as [3, 7], inside the query, and the literal
        // 1 is passed as the query's fourth argument.
        MailFlagsQuery<string, string, List<int>, int> param = new MailFlagsQuery<string, string, List<int>, int>("DeleteMail", s_UID, MailIDs, 1);

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        string json = JsonConvert.SerializeObject(param);
        form.AddField("e", CC.EncryptP(json, P));
        form.AddField("p", P);

        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }
        WWW www = new WWW(CurSocketURL, form);
        #endregion

        yield return www;

        #region Analyze and return
        if (string.IsNullOrEmpty(www.error))
        {
            // Unlike the other methods, this one also logs the raw reply text before it is
            // decrypted.
            Debug.Log(www.text);
            CryptographicException cx = null;
            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException ex)
            {
                cx = ex;
                Debug.Log(cx);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
                    SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation));
                }
            }

            // Note: Dual Login If in CryptographicException Here
            if (cx != null)
            {
            }
            else
            {
                // The reply is parsed only if the decryption check above did not throw.
                JsonData Data = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                if (Data["Status"].ToString() == "Success")
                {
                    result(Data);
                }
                else if (Data["Status"].ToString() != "Success")
                {
                    Debug.Log(Data["Status"].ToString());
                    if (Data["Message"].ToString().Contains("not login"))
                    {
                        bool isSuccess = false;
                        yield return StartCoroutine(SignIn_Reconnect(value => isSuccess = value));
                        if (isSuccess)
                        {
                            // After signing in again, the delete is retried with the same callback.
                            yield return StartCoroutine_Auto(DeleteMail(MailIDs, result));
                        }
                        else
                            result(Data);
                    }
                    else
                    {
                        // Any other failure status is logged again here before the reply is passed
                        // to result unchanged.
                        Debug.Log(Data["Status"].ToString());
                        result(Data);
                    }
                }
            }
        }
        else
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
        }
        #endregion

        // The request is disposed only after the callback has run and any retried delete has
        // completed.
        www.Dispose();
    }
    #endregion
}
