using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System.Security.Cryptography;
using Newtonsoft.Json;
public partial class ComicServer : MonoBehaviour
{


    #region GetStatisticsData_Author
    /// <summary>
    /// Requests statistics for author mAID over the given Datecodes. Each branch ends in one result
    /// call, counting a retry's own call, unless an exception escapes. Datecodes goes into the
    /// query exactly as given, with no null or empty check here.
    /// </summary>
    public IEnumerator GetStatisticsData_Author_DateArray(string mAID, string[] Datecodes, Action<JsonData> result)
    {
        // The first argument names the server operation; the series and episode methods send the
        // same "GetStatisticsData" name and differ only in query type and id.
        AuthorStatisticsQuery<string, string, string, string[]> object_Param = new AuthorStatisticsQuery<string, string, string, string[]>("GetStatisticsData", s_UID, mAID, Datecodes);


        WWWForm form = new WWWForm();

        // CurP is fetched once and used both to encrypt this request and to decrypt its reply, so
        // both calls must get the same value; a retry fetches its own.
        int CurP = CC.GetNextP();

        // The whole serialized query travels in field "e", with CurP sent alongside in field "p".
        form.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(object_Param), CurP));
        form.AddField("p", CurP);

        // Only one of "u" or "a" is added, chosen by isClient; either way the value is s_UID.
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        // DebugFlags is attached only when PrintLogs is set, so normal requests carry just the
        // payload and identity fields.
        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        var www = new WWW(CurSocketURL, form);

        // Suspends the coroutine until the WWW request completes; the code after this runs on a
        // later frame.
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            // ErrorJson is a shared field replaced with a new object on each failure, so a
            // callback that kept an earlier reference still holds that earlier object.
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;

            result(ErrorJson);
            www.Dispose();
            yield break;
        }

        // The first decrypt only probes and logs. If it throws CryptographicException, CEx is set
        // so that the second decrypt and the parse below are skipped.
        CryptographicException CEx = null;
        try
        {
            UnityEngine.Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, CurP)));
        }
        catch (CryptographicException ex)
        {
            CEx = ex;
            UnityEngine.Debug.Log(CEx);

            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            // A decryption failure reaches the callback as Message "Dual Login" rather than as the
            // transport error text.
            ErrorJson["Message"] = "Dual Login";

            result(ErrorJson);

            CEx = ex;

            // Client builds pass the same ErrorJson to ClientMessageManager; otherwise
            // MessageSystem shows "Dual Login" with a confirmation bound to
            // LoginSystem.Instance.RestartEditorConfimation.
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

        if (CEx == null)
        {
            // Decrypts the reply a second time, because the probe above kept nothing but a log
            // line, then URL-unescapes and parses it.
            JsonData jdDec = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, CurP)));

            if (jdDec["Status"].ToString() == "Success")
            {
                result(jdDec);
            }
            else if (jdDec["Status"].ToString() != "Success")
            {
                Debug.Log(jdDec["Status"].ToString());


                // Only a Message containing "not login" leads to a reconnect; for example "User
                // not login" retries, while any other failure goes to the callback as received.
                if (jdDec["Message"].ToString().Contains("not login"))
                {
                    bool isLogined = false;
                    // The lambda lets SignIn_Reconnect write its outcome into the local isLogined,
                    // and yield return waits for that coroutine to finish before the value is
                    // read.
                    yield return StartCoroutine(SignIn_Reconnect((value) => isLogined = value));
                    if (isLogined)
                    {
                        // The retry starts its own request with a new CurP and invokes the same
                        // callback. If sign-in fails, the callback gets the failed reply.
                        yield return StartCoroutine_Auto(GetStatisticsData_Author_DateArray(mAID, Datecodes, result));
                    }
                    else
                        result(jdDec);
                }
                else
                {
                    result(jdDec);
                }
            }
        }


        // Also reached after a retry, since the nested coroutine is awaited, so this WWW stays
        // undisposed until the retry completes.
        www.Dispose();
    }


    #endregion GetStatisticsData_Author

    #region GetStatisticsData_Series
    /// <summary>
    /// Same request and reply handling as the author method, but for series SID, with
    /// SeriesStatisticsQuery as the payload type.
    /// </summary>
    public IEnumerator GetStatisticsData_Series_DateArray(string SID, string[] Datecodes, Action<JsonData> result)
    {
        SeriesStatisticsQuery<string, string, string, string[]> object_Param = new SeriesStatisticsQuery<string, string, string, string[]>("GetStatisticsData", s_UID, SID, Datecodes);


        WWWForm form = new WWWForm();

        // A new CurP per call keeps this request's decrypt tied to its own encrypt, even when
        // several requests run at once.
        int CurP = CC.GetNextP();

        form.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(object_Param), CurP));
        form.AddField("p", CurP);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        var www = new WWW(CurSocketURL, form);

        yield return www;

        // Network failure ends the call here with one callback, so nothing below sees a reply that
        // never arrived.
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;

            result(ErrorJson);
            www.Dispose();
            yield break;
        }

        // As in the author method, a decryption failure sets CEx and suppresses the parse, so the
        // callback sees only the "Dual Login" object.
        CryptographicException CEx = null;
        try
        {
            UnityEngine.Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, CurP)));
        }
        catch (CryptographicException ex)
        {
            CEx = ex;
            UnityEngine.Debug.Log(CEx);

            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = "Dual Login";

            result(ErrorJson);

            CEx = ex;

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

        if (CEx == null)
        {
            JsonData jdDec = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, CurP)));

            if (jdDec["Status"].ToString() == "Success")
            {
                result(jdDec);
            }
            else if (jdDec["Status"].ToString() != "Success")
            {
                Debug.Log(jdDec["Status"].ToString());


                // The same "not login" check decides between a reconnect and passing the server's
                // failure through unchanged.
                if (jdDec["Message"].ToString().Contains("not login"))
                {
                    bool isLogined = false;
                    yield return StartCoroutine(SignIn_Reconnect((value) => isLogined = value));

                    if (isLogined)
                    {
                        // The retry passes SID, Datecodes and the same callback, so the caller
                        // receives only the retried reply, not this one.
                        yield return StartCoroutine_Auto(GetStatisticsData_Series_DateArray(SID, Datecodes, result));
                    }
                    else
                        result(jdDec);

                }
                else
                {
                    result(jdDec);
                }
            }

        }

        www.Dispose();
    }


    #endregion GetStatisticsData_Series

    #region GetStatisticsData_Episode
    /// <summary>
    /// Same request and reply handling as the author method, but for episode EID, with
    /// EpisodeStatisticsQuery as the payload type.
    /// </summary>
    public IEnumerator GetStatisticsData_Episode_DateArray(string EID, string[] Datecodes, Action<JsonData> result)
    {
        EpisodeStatisticsQuery<string, string, string, string[]> object_Param = new EpisodeStatisticsQuery<string, string, string, string[]>("GetStatisticsData", s_UID, EID, Datecodes);


        WWWForm form = new WWWForm();

        int CurP = CC.GetNextP();

        form.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(object_Param), CurP));
        form.AddField("p", CurP);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        var www = new WWW(CurSocketURL, form);

        yield return www;

        // Transport errors end the coroutine after one callback and a Dispose.
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;

            result(ErrorJson);
            www.Dispose();
            yield break;
        }

        CryptographicException CEx = null;
        try
        {
            UnityEngine.Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, CurP)));
        }
        catch (CryptographicException ex)
        {
            CEx = ex;
            UnityEngine.Debug.Log(CEx);

            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = "Dual Login";

            result(ErrorJson);

            CEx = ex;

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

        // Parsing runs only when the probe decrypt did not throw.
        if (CEx == null)
        {
            JsonData jdDec = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, CurP)));

            if (jdDec["Status"].ToString() == "Success")
            {
                result(jdDec);
            }
            else if (jdDec["Status"].ToString() != "Success")
            {
                Debug.Log(jdDec["Status"].ToString());


                if (jdDec["Message"].ToString().Contains("not login"))
                {
                    bool isLogined = false;
                    yield return StartCoroutine(SignIn_Reconnect((value) => isLogined = value));

                    if (isLogined)
                    {
                        // The nested call repeats the full request with a new CurP; if that reply
                        // also reports "not login", it nests another reconnect in turn.
                        yield return StartCoroutine_Auto(GetStatisticsData_Episode_DateArray(EID, Datecodes, result));
                    }
                    else
                        result(jdDec);
                }
                else
                {
                    result(jdDec);
                }
            }

        }

        www.Dispose();
    }

    #endregion GetStatisticsData_Episode

    #region CleanUp
    /// <summary>
    /// Asks the server to run "CleanUp" for episode t_EID with FileNames. Unlike the statistics
    /// calls, it shows replies to the user, and a decryption failure leads to a reconnect and retry
    /// rather than a "Dual Login" reply.
    /// </summary>
    public IEnumerator CleanUp_Episode(string t_EID, List<string> FileNames, Action<JsonData> result)
    {
        CleanUpQuery<string, string, string, List<string>> object_Param = new CleanUpQuery<string, string, string, List<string>>("CleanUp", s_UID, t_EID, FileNames);


        WWWForm form = new WWWForm();

        int CurP = CC.GetNextP();

        form.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(object_Param), CurP));
        form.AddField("p", CurP);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        var www = new WWW(CurSocketURL, form);

        yield return www;

        // The raw reply text is shown before the error check, so something is displayed whether or
        // not the request failed.
        MessageSystem.Instance.ShowMessage(www.text, true, 2f);

        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            // This branch neither disposes nor returns early; control falls through to the single
            // Dispose at the end.
            MessageSystem.Instance.ShowMessage(www.error, true, 2f);
            result(ErrorJson);
        }
        else
        {
            bool isAlmostDone = false;
            // Logs the reply after URL-unescaping only, still in its undecrypted form.
            UnityEngine.Debug.Log("CleanUp :" + WWW.UnEscapeURL(www.text));
            string textValue = string.Empty;
            try
            {
                // textValue ends up as either the decrypted reply or, on CryptographicException, a
                // serialized StatusReply.
                textValue = CC.DecryptP(www.text, CurP);
            }
            catch (CryptographicException ex)
            {
                UnityEngine.Debug.Log(ex);
                // The substitute gives the parse below something to read in place of the
                // undecryptable text, and isAlmostDone then sends control to the reconnect block.
                var sw = new StatusReply<string>("Success");
                textValue = JsonConvert.SerializeObject(sw);
                isAlmostDone = true;
            }
            JsonData jdDec = JsonMapper.ToObject(WWW.UnEscapeURL(textValue));

            // After the reconnect path, the call ends without reaching the Status check below, so
            // the synthetic object never reaches the callback. The retry, or the failed sign-in,
            // delivers the result.
            if (isAlmostDone)
            {
                bool isLogined = false;
                yield return StartCoroutine(SignIn_Reconnect((value) => isLogined = value));
                if (isLogined)
                {
                    // On a successful sign-in, the whole cleanup reruns with the same t_EID,
                    // FileNames and callback under a new CurP.
                    yield return StartCoroutine_Auto(CleanUp_Episode(t_EID, FileNames, result));
                }
                else
                {
                    // If sign-in fails, the user sees the localized "upload completed" text
                    // followed by a note that cleanup failed, and the callback gets a failure.
                    string t_String = LanguageManager.Instance.GetLocalizedString_String("Editor_Info_UploadCompleted") + " : CleanUp Failed , Please try to upload again : Not Logged in";
                    MessageSystem.Instance.ShowMessage(t_String, true, 2f);
                    ErrorJson = new JsonData();
                    ErrorJson["Status"] = "Failed";
                    ErrorJson["Message"] = "Not Logged in";
                    // This path hands the callback a built "Not Logged in" object, not the
                    // server's reply.
                    result(ErrorJson);
                }
                www.Dispose();
                yield break;
            }

            // Reached only when decryption succeeded, so jdDec here is the server's real reply.
            if (jdDec["Status"].ToString() == "Success")
            {
                result(jdDec);
            }
            else if (jdDec["Status"].ToString() != "Success")
            {
                UnityEngine.Debug.Log(jdDec["Status"].ToString());
                // Any non-success Message is shown to the user before the code decides whether to
                // reconnect.
                MessageSystem.Instance.ShowMessage(jdDec["Message"].ToString(), true, 2f);
                if (jdDec["Message"].ToString().Contains("not login"))
                {
                    // Tells the user a reconnect is being attempted before the wait on
                    // SignIn_Reconnect begins.
                    MessageSystem.Instance.ShowMessage("Cleaning Up : Try  ReConnect", true, 2f);
                    bool isLogined = false;
                    yield return StartCoroutine(SignIn_Reconnect((value) => isLogined = value));


                    if (isLogined)
                    {
                        yield return StartCoroutine_Auto(CleanUp_Episode(t_EID, FileNames, result));
                    }
                    else
                    {
                        string t_String = LanguageManager.Instance.GetLocalizedString_String("Editor_Info_UploadCompleted") + " : CleanUp Failed , Please try to upload again : Not Logged in";
                        MessageSystem.Instance.ShowMessage(t_String, true, 2f);
                        // Here the callback gets the server's own failed reply, whereas the
                        // decryption path above sends the built "Not Logged in" object.
                        result(jdDec);
                    }
                }

                else
                {
                    result(jdDec);
                }
            }
        }

        // Disposes the WWW for the error, success and server-failure outcomes; the reconnect block
        // above disposes and exits on its own.
        www.Dispose();
    }
    #endregion

    #region DeviceID
    /// <summary>
    /// Registers RegistrationID under a key built from SystemInfo.deviceUniqueIdentifier; an
    /// identifier "abc" gives "Platform/Android/abc/Device". The "Platform/Android/" prefix is a
    /// literal and does not depend on the running platform.
    /// </summary>
    public IEnumerator SetRegistryData(string RegistrationID, Action<JsonData> result)
    {
        SetRegistryQuery<string, string, string, string> object_Param = new SetRegistryQuery<string, string, string, string>("SetRegistryData", s_UID, "Platform/Android/" + SystemInfo.deviceUniqueIdentifier + "/Device", RegistrationID);


        WWWForm form = new WWWForm();

        // Fetched before the form is built, because the same CurP both goes into "e" and is sent
        // in "p".
        int CurP = CC.GetNextP();

        form.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(object_Param), CurP));
        form.AddField("p", CurP);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        var www = new WWW(CurSocketURL, form);

        yield return www;

        // The error branch uses else rather than yield break, so the single Dispose at the end
        // covers every outcome.
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;

            result(ErrorJson);
        }
        else
        {
            CryptographicException CEx = null;
            try
            {
                UnityEngine.Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, CurP)));
            }
            catch (CryptographicException ex)
            {
                CEx = ex;
                UnityEngine.Debug.Log(CEx);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";

                // The callback runs before the user-facing "Dual Login" message is shown.
                result(ErrorJson);

                CEx = ex;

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

            if (CEx == null)
            {
                JsonData jdDec = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, CurP)));

                if (jdDec["Status"].ToString() == "Success")
                {
                    result(jdDec);
                }
                else if (jdDec["Status"].ToString() != "Success")
                {
                    Debug.Log(jdDec["Status"].ToString());


                    // A "not login" failure reconnects and retries with the same RegistrationID
                    // and callback; other failures go to the callback as received.
                    if (jdDec["Message"].ToString().Contains("not login"))
                    {
                        bool isLogined = false;
                        yield return StartCoroutine(SignIn_Reconnect((value) => isLogined = value));
                        if (isLogined)
                        {
                            yield return StartCoroutine_Auto(SetRegistryData(RegistrationID, result));
                        }
                        else
                            result(jdDec);
                    }
                    else
                    {
                        result(jdDec);
                    }
                }
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// Overload with no callback: results are only logged or shown. ErrorJson and CurErrorData are
    /// still overwritten on failure, though nothing here passes them on.
    /// </summary>
    public IEnumerator SetRegistryData(string RegistrationID)
    {
        SetRegistryQuery<string, string, string, string> object_Param = new SetRegistryQuery<string, string, string, string>("SetRegistryData", s_UID, "Platform/Android/" + SystemInfo.deviceUniqueIdentifier + "/Device", RegistrationID);


        WWWForm form = new WWWForm();

        int CurP = CC.GetNextP();

        form.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(object_Param), CurP));
        form.AddField("p", CurP);

        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        if (PrintLogs)
            form.AddField("DebugFlags", ServerDebugFlag);

        var www = new WWW(CurSocketURL, form);

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            // With no callback, this failure is recorded only in the shared fields and is not
            // logged.
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
        }
        else
        {
            CryptographicException CEx = null;
            try
            {
                UnityEngine.Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, CurP)));
            }
            catch (CryptographicException ex)
            {
                CEx = ex;
                UnityEngine.Debug.Log(CEx);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                // The "Dual Login" object built here reaches only ClientMessageManager in client
                // builds; in other builds MessageSystem shows the literal text instead.
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";


                CEx = ex;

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

            if (CEx == null)
            {
                JsonData jdDec = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, CurP)));

                if (jdDec["Status"].ToString() == "Success")
                {
                    // Success is only logged together with s_UID; the parsed reply is not kept.
                    UnityEngine.Debug.Log("Set Registration ID Success : " + s_UID);
                }
                else if (jdDec["Status"].ToString() != "Success")
                {
                    Debug.Log(jdDec["Status"].ToString());


                    if (jdDec["Message"].ToString().Contains("not login"))
                    {
                        bool isLogined = false;
                        yield return StartCoroutine(SignIn_Reconnect((value) => isLogined = value));
                        // If sign-in fails, nothing further happens: the failed reply is neither
                        // returned nor logged beyond its Status.
                        if (isLogined)
                        {
                            yield return StartCoroutine_Auto(SetRegistryData(RegistrationID));
                        }
                    }

                }
            }
        }

        // Reached after any retry completes, because the nested coroutine is awaited above.
        www.Dispose();
    }

    #endregion

}
