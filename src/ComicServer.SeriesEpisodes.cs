/*
 * Sends series, episode and flag commands to the server as encrypted form posts and, in all but
 * one overload, hands the decoded JSON reply to a callback. Each coroutine builds a JsonData
 * command that carries the shared s_UID, encrypts it with a fresh P from CC, posts it to
 * CurSocketURL and waits on the WWW object. A transport error, or a reply that fails to decrypt,
 * becomes a Failed JsonData stored in the shared ErrorJson and CurErrorData fields. A decoded
 * reply whose Message contains "not login" triggers SignIn_Reconnect and, if that succeeds, a full
 * rerun of the same coroutine. Nothing is sent until the enumerator is stepped, so callers must
 * start these with StartCoroutine or yield on them.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using LitJson;
using System.Security.Cryptography;
using Newtonsoft.Json;

public partial class ComicServer : MonoBehaviour
{
    /// <summary>
    /// Asks the server for series info for an AID and SID pair. Each path through the method calls
    /// result once, either directly or through the rerun after sign-in, unless an exception escapes
    /// while the reply is decrypted or parsed.
    /// </summary>
    public IEnumerator GetSeriesInfo(string AID, string SID, Action<JsonData> result)
    {
        // The whole command object is serialized into the encrypted e field. Command selects the
        // server action, and UID ties the request to the signed-in user held in s_UID.
        JsonData data = new JsonData();
        data["Command"] = "GetSeriesInfo";
        data["UID"] = s_UID;
        data["AID"] = AID;
        data["SID"] = SID;

        WWWForm form = new WWWForm();
        // P is drawn fresh for each request and must be kept. It encrypts this command, travels in
        // plain form as field p, and is needed again below to decrypt the reply. A rerun draws a
        // new P rather than reusing this one.
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);
        // Only the field name differs between the two branches: the value is s_UID either way,
        // sent under u when isClient is true and under a otherwise.
        if ( isClient )
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }

        // DebugFlags is added only when PrintLogs is set, and the encrypted command stays the same
        // either way.
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        // Creating a WWW with a form starts a POST to CurSocketURL. Yielding on it suspends the
        // coroutine until the request finishes.
        WWW www = new WWW(CurSocketURL, form);

        yield return www;
        
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            // ErrorJson is a shared field that is replaced by a new object here. A JsonData handed
            // to an earlier callback is therefore not changed by later failures, while the field
            // holds the newest one.
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
            // www is disposed on each exit: here, after a decryption failure, and at the end of
            // the method.
            www.Dispose();
            yield break;
        }

        // Exception records whether decryption failed, so that leaving the method and disposing
        // www happen after the try/catch.
        CryptographicException Exception = null;
        try
        {
            // This decryption only logs the plain reply. A CryptographicException here means the
            // reply could not be decrypted with this P, and the method reports it as Dual Login.
            // The reply is decrypted a second time for parsing, outside this handler.
            Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
        }
        catch (CryptographicException e)
        {
            Debug.Log(e);
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            // The callback sees the fixed text Dual Login, not the exception message, which goes
            // only to the log.
            ErrorJson["Message"] = "Dual Login";
            result(ErrorJson);
            Exception = e;
        }
        if (Exception != null)
        {
            www.Dispose();
            yield break;
        }

        // The reply is URL-unescaped after decryption and then parsed by LitJson. Status and
        // Message are then read from it by key.
        JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));

        // Status is compared as exact text, so only the string Success counts. Any other value,
        // including a differently cased one, takes the branch below, which covers every
        // non-Success status.
        if (OutputData["Status"].ToString() == "Success")
        {
            result(OutputData);
        }
        else if (OutputData["Status"].ToString() != "Success")
        {
            // Contains is an ordinal, case-sensitive substring test. A Message such as "user not
            // login" matches, while "Not Login" does not and is passed straight to result.
            if (OutputData["Message"].ToString().Contains("not login"))
            {
                // reconnect stays false unless SignIn_Reconnect reports true through its callback.
                // Yielding on StartCoroutine waits for sign-in to finish before the flag is read.
                bool reconnect = false;
                yield return StartCoroutine(SignIn_Reconnect((value) =>
                {
                    reconnect = value;
                }));
                // The retry re-runs the whole coroutine, which builds a fresh request with a new
                // P, and it hands over the same result callback. If sign-in fails, result gets the
                // failed reply. Each retry that again meets "not login" signs in once more.
                if (reconnect)
                {
                    yield return StartCoroutine_Auto(GetSeriesInfo(AID, SID, result));
                }
                else
                    result(OutputData);
            }
            else
            {
                result(OutputData);
            }
        }

        // This disposal runs only after any rerun has finished, because the rerun is awaited
        // above.
        www.Dispose();
    }

    /// <summary>
    /// Sends the same GetSeriesInfo command without an AID, so the server receives only UID and
    /// SID. Reply handling matches GetSeriesInfo, with Status also written to the log on failure.
    /// </summary>
    public IEnumerator GetSeriesInfo_Single(string SID, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "GetSeriesInfo";
        data["UID"] = s_UID;
        data["SID"] = SID;

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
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

        yield return www;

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

        CryptographicException Exception = null;
        try
        {
            // Only a CryptographicException is caught here. Any other exception from decryption or
            // unescaping ends the coroutine without calling result.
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
        }
        if (Exception != null)
        {
            www.Dispose();
            yield break;
        }

        JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
        if (OutputData["Status"].ToString() == "Success")
        {
            result(OutputData);
        }
        else if (OutputData["Status"].ToString() != "Success")
        {
            // Status is logged on entry to this branch, and again in the non-login case below,
            // before the reply goes to result.
            Debug.Log(OutputData["Status"].ToString());
            if (OutputData["Message"].ToString().Contains("not login"))
            {
                bool reconnect = false;
                yield return StartCoroutine(SignIn_Reconnect((value) =>
                {
                    reconnect = value;
                }));
                if (reconnect)
                {
                    // The rerun calls GetSeriesInfo_Single again with the same SID and callback,
                    // so the caller gets its reply from the newest attempt.
                    yield return StartCoroutine_Auto(GetSeriesInfo_Single(SID, result));
                }
                else
                    result(OutputData);
            }
            else
            {
                Debug.Log(OutputData["Status"].ToString());
                result(OutputData);
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// Looks up one episode by EID only. The reply is parsed after the transport error is checked.
    /// </summary>
    public IEnumerator GetEpisodeInfo_Single(string EID, Action<JsonData> result)
    {
        // The command carries only UID and EID, so EID alone picks the episode.
        JsonData data = new JsonData();
        data["Command"] = "GetEpisodeInfo";
        data["UID"] = s_UID;
        data["EID"] = EID;

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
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

        yield return www;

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

        // This method has no CryptographicException handler before this line, so the reply is
        // decrypted once, right here. An exception from decryption or parsing leaves the coroutine
        // without calling result.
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
                yield return StartCoroutine(SignIn_Reconnect((value) =>
                {
                    reconnect = value;
                }));
                if (reconnect)
                {
                    // After a successful sign-in, the rerun repeats the EID lookup with the same
                    // callback.
                    yield return StartCoroutine_Auto(GetEpisodeInfo_Single(EID, result));
                }
                else
                    result(OutputData);
            }
            else
            {
                Debug.Log(OutputData["Status"].ToString());
                result(OutputData);
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// Fetches the episode list for an AID and SID pair. A successful reply is read for a List
    /// entry, which is logged before the reply goes to result.
    /// </summary>
    public IEnumerator GetEpisodeInfo(string AID, string SID, Action<JsonData> result)
    {
        // UnloadUnusedAssets starts an asynchronous unload, and its AsyncOperation is not awaited.
        // The request below is therefore sent while the unload may still be running.
        Resources.UnloadUnusedAssets();

        JsonData data = new JsonData();
        data["Command"] = "GetEpisodeInfo";
        data["UID"] = s_UID;
        data["AID"] = AID;
        data["SID"] = SID;

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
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

        yield return www;
        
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

        CryptographicException Exception = null;
        try
        {
            // This decryption only logs the reply; the decryption that parsing uses comes after
            // the handler.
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
        }
        if (Exception != null)
        {
            www.Dispose();
            yield break;
        }

        JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
        
        // This reads "List" only after Status is "Success", so a failure reply without "List"
        // still reaches the error path.
        if (OutputData["Status"].ToString() == "Success")
        {
            Debug.Log(OutputData["List"].ToJson());
            result(OutputData);
        }
        else if (OutputData["Status"].ToString() != "Success")
        {
            Debug.Log(OutputData["Status"].ToString());
            if (OutputData["Message"].ToString().Contains("not login"))
            {
                bool reconnect = false;
                yield return StartCoroutine(SignIn_Reconnect((value) =>
                {
                    reconnect = value;
                }));
                if (reconnect)
                {
                    // A rerun also repeats the UnloadUnusedAssets call at the top of the method.
                    yield return StartCoroutine_Auto(GetEpisodeInfo(AID, SID, result));
                }
                else
                    result(OutputData);
            }
            else
            {
                Debug.Log(OutputData["Status"].ToString());
                result(OutputData);
            }

        }

        www.Dispose();
    }

    /// <summary>
    /// Asks the server to delete the series named by SD.SID; no other member of SD is read. On a
    /// decryption failure this method also shows a Dual Login message on screen, which the lookups
    /// above do not do.
    /// </summary>
    public IEnumerator DeleteSeries(StoryData SD, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "DeleteSeries";
        data["UID"] = s_UID;
        // A null SD would throw here, before any request is built or sent.
        data["SID"] = SD.SID;

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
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

        // The unencrypted command, including the UID, is written to the log before the request
        // goes out.
        Debug.Log(data.ToJson());

        WWW www = new WWW(CurSocketURL, form);

        yield return www;
        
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
            // The on-screen message comes after result has already run. With isClient set,
            // ErrorJson goes to ClientMessageManager; otherwise the caller gets a Dual Login
            // confirmation wired to LoginSystem's RestartEditorConfimation.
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
        if (Exception != null)
        {
            www.Dispose();
            yield break;
        }

        JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
        if (OutputData["Status"].ToString() == "Success")
        {
            result(OutputData);
        }
        else if(OutputData["Status"].ToString() != "Success")
        {
            Debug.Log(OutputData["Status"].ToString());
            if (OutputData["Message"].ToString().Contains("not login"))
            {
                bool reconnect = false;
                yield return StartCoroutine(SignIn_Reconnect((value) =>
                {
                    reconnect = value;
                }));
                if (reconnect)
                {
                    // The rerun reads SD.SID again when it builds its command, so it sends
                    // whatever SID the object holds at that point.
                    yield return StartCoroutine_Auto(DeleteSeries(SD, result));
                }
                else
                    result(OutputData);
            }
            else
            {
                Debug.Log(OutputData["Status"].ToString());
                result(OutputData);
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// Deletes the episode named by ED.EID with the same flow as DeleteSeries, including the
    /// on-screen Dual Login message when decryption fails.
    /// </summary>
    public IEnumerator DeleteEpisode(EpisodeData ED, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "DeleteEpisode";
        data["UID"] = s_UID;
        // Only EID is read from ED, and a null ED would throw here, before any request is sent.
        data["EID"] = ED.EID;

        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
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

        // The plain command is logged before sending, as in DeleteSeries.
        Debug.Log(data.ToJson());

        WWW www = new WWW(CurSocketURL, form);

        yield return www;
        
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
            // The UI call follows result, so a callback that itself changes the screen runs first.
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
        if (Exception != null)
        {
            www.Dispose();
            yield break;
        }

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
                yield return StartCoroutine(SignIn_Reconnect((value) =>
                {
                    reconnect = value;
                }));
                if (reconnect)
                {
                    // The rerun sends ED.EID as it reads at that time, under a freshly drawn P.
                    yield return StartCoroutine_Auto(DeleteEpisode(ED, result));
                }
                else
                    result(OutputData);
            }
            else
            {
                Debug.Log(OutputData["Status"].ToString());
                result(OutputData);
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// Sends a SetFlag command whose fields are all fixed in the code. No parameter changes them,
    /// so every call sends the same payload apart from UID, with a different P for its encryption.
    /// </summary>
    public System.Collections.IEnumerator SetFlag(Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        // AID and SID are sent as empty strings, and every field below is sent as text, not as a
        // number.
        data["AID"] = string.Empty;
        data["SID"] = string.Empty;
        data["EID"] = "Chinese";
        data["Forward"] = "murmur";
        data["Follow"] = "0";
        data["Subscribe"] = "0";
        data["Favorite"] = "0";
        data["Open"] = "0";
        data["Done"] = "0";
        data["Like"] = "0";
        data["Comments"] = "0";

        WWWForm form = new WWWForm();

        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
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

        // The fixed payload is logged in plain form before it is encrypted and sent.
        Debug.Log(data.ToJson());

        WWW www = new WWW(CurSocketURL, form);

        yield return www;
        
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
            // As in the delete methods, a decryption failure is shown on screen after the callback
            // runs.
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
        if (Exception != null)
        {
            www.Dispose();
            yield break;
        }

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
                yield return StartCoroutine(SignIn_Reconnect((value) =>
                {
                    reconnect = value;
                }));
                if (reconnect)
                {
                    // After sign-in, the rerun sends the same fixed payload with the same
                    // callback.
                    yield return StartCoroutine_Auto(SetFlag(result));
                }
                else
                    result(OutputData);
            }
            else
            {
                Debug.Log(OutputData["Status"].ToString());
                result(OutputData);
            }

        }

        www.Dispose();
    }

    /// <summary>
    /// Sets Forward to 1 for the given AID and reports the reply through result. Unlike SetFlag,
    /// the command holds only UID, AID and Forward.
    /// </summary>
    public System.Collections.IEnumerator SetFlag_AID_Forward(string mAID, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["AID"] = mAID;
        // Forward is sent as the string "1", and the other flag fields are left out of the command
        // entirely.
        data["Forward"] = "1";

        WWWForm form = new WWWForm();

        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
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

        Debug.Log(data.ToJson());

        WWW www = new WWW(CurSocketURL, form);

        yield return www;
        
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

        // Decryption failure is handled as in SetFlag: result gets Dual Login first, then the
        // on-screen message appears.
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
            {
                ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
            }
            else
            {
                MessageSystem.Instance.SetMessage("Dual Login");
                MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
            }
        }
        if (Exception != null)
        {
            www.Dispose();
            yield break;
        }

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
                yield return StartCoroutine(SignIn_Reconnect((value) =>
                {
                    reconnect = value;
                }));

                if (reconnect)
                {
                    // On a rerun, the same mAID and callback are passed on.
                    yield return StartCoroutine_Auto(SetFlag_AID_Forward(mAID, result));
                }
                else
                    result(OutputData);
            }
            else
            {
                Debug.Log(OutputData["Status"].ToString());
                result(OutputData);
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// This overload has no callback. It sends the same Forward command for mAID but never reports
    /// the outcome to the caller. Failures show up only in CurErrorData, ErrorJson and the log,
    /// and, when decryption fails, in the on-screen Dual Login message.
    /// </summary>
    public System.Collections.IEnumerator SetFlag_AID_Forward(string mAID) 
    {
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["AID"] = mAID;
        data["Forward"] = "1";

        WWWForm form = new WWWForm();

        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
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

        Debug.Log(data.ToJson());

        WWW www = new WWW(CurSocketURL, form);

        yield return www;
        
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            // ErrorJson is filled here but handed to no one. A caller that needs the error has to
            // read the field after the coroutine ends.
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            www.Dispose();
            yield break;
        }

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
        if (Exception != null)
        {
            www.Dispose();
            yield break;
        }

        JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
        // On success there is nothing to deliver, so www is disposed and the coroutine ends here.
        if (OutputData["Status"].ToString() == "Success")
        {
            www.Dispose();
            yield break;
        }
        else if (OutputData["Status"].ToString() != "Success")
        {
            Debug.Log(OutputData["Status"].ToString());
            // Only a "not login" message leads to sign-in. Any other failure is just logged, with
            // no retry and no report.
            if (OutputData["Message"].ToString().Contains("not login"))
            {
                bool reconnect = false;
                yield return StartCoroutine(SignIn_Reconnect((value) =>
                {
                    reconnect = value;
                }));

                // If sign-in fails, the method falls through to disposal with no report. If it
                // succeeds, this callback-free overload runs again with the same mAID.
                if (reconnect)
                {
                    yield return StartCoroutine_Auto(SetFlag_AID_Forward(mAID));
                }
            }
            else
            {
                Debug.Log(OutputData["Status"].ToString());
            }
        }

        // Reached after a finished or skipped retry, or after a non-login failure.
        www.Dispose();
    }
}
