using System.Collections;
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using System.Linq;

public partial class ComicServer : MonoBehaviour
{
    #region Event API

    /// <summary>
    /// Asks the server to delete EventID for the current s_UID, and puts EventID into the payload
    /// as the string given. Start it with StartCoroutine. result never fires synchronously; it
    /// fires only after the WWW request has been awaited for at least one frame. It receives
    /// ErrorJson on a transport or decryption failure, and the parsed reply on Success or on a
    /// non-Success reply that is not a "not login" case.
    /// </summary>
    public IEnumerator DeleteEvent(string EventID, Action<JsonData> result)
    {
        // Json Object 
        JsonData data = new JsonData();
        data["Command"] = "DeleteEvent";
        // s_UID is sent twice: inside the encrypted payload, and in plain text as form field u or
        // a further down.
        data["UID"] = s_UID;
        data["EventID"] = EventID;

        WWWForm form = new WWWForm();

        // 產生 P
        int P = CC.GetNextP();

        // 對 Json Object 做加密，P 為 Server 用來決定解密 Index 的參數
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        // The value passed as field p is the same P used for CC.EncryptP. It is reused below for
        // CC.DecryptP on the reply, so P must not be regenerated between building the form and
        // decoding the answer.
        form.AddField("p", P);

        // 標註本次請求 UID
        if (isClient)
        {
            // The same s_UID value goes under field name u when isClient is true and under a
            // otherwise.
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }

        //Debug 字串
        if (PrintLogs)
        {
            // DebugFlags is added only when PrintLogs is true. Otherwise the form carries just e,
            // p and one UID field.
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        // Logs the unencrypted JSON payload, including s_UID, to the Unity console on every call,
        // whatever PrintLogs holds.
        Debug.Log(data.ToJson());

        // CurSocketURL is read when the request object is created, so a later change does not
        // affect this request. A rerun after reconnecting reads it again.
        WWW www = new WWW(CurSocketURL, form);

        // Yielding the WWW suspends the coroutine until the request completes or fails. Nothing
        // below runs in the frame that sent it.
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;

            // ErrorJson is a shared field that is replaced with a new object here. A JsonData
            // already handed to an earlier caller keeps its contents, but the field holds only the
            // latest failure across all these methods.
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;

            result(ErrorJson);
        }
        else
        {
            Debug.Log(www.text);
            // Exception records whether the trial decrypt threw. It gates the parsing block below,
            // so a reply that cannot be decrypted is reported once, through the Dual Login path,
            // and is never parsed.
            CryptographicException Exception = null;
            try
            {
                // This decrypt only logs the plaintext and detects a CryptographicException. Its
                // output is discarded, and the reply is decrypted again below for parsing.
                // Exceptions of other types are not caught, so they end the coroutine without
                // calling result or reaching Dispose.
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException e)
            {
                // Any CryptographicException from decrypting is reported to the caller as Status
                // Failed with Message "Dual Login". result is called before any on-screen message
                // is shown.
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;

                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";

                result(ErrorJson);

                Exception = e;
                // When isClient is true, the same ErrorJson goes to ClientMessageManager.
                // Otherwise MessageSystem shows "Dual Login" with a confirmation whose callback is
                // LoginSystem.Instance.RestartEditorConfimation.
                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    // 回傳錯誤
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }
            if (Exception == null)
            {
                // Reached only when the trial decrypt succeeded. Only the exact string Success
                // counts as success, so "success" or "Success " takes the failure branch.
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                if (OutputData["Status"].ToString() == "Success")
                {
                    // On success the whole parsed reply is passed on, including every field
                    // besides Status.
                    result(OutputData);
                }
                else
                {
                    // 當 OutputData 的 Status 不是 Success 時，表示 Server 回應失敗
                    if (OutputData["Status"].ToString() != "Success")
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        // 假設 Server 因為斷線 而 log out 時
                        if (OutputData["Message"].ToString().Contains("not login"))
                        {
                            // Contains is a case-sensitive substring test. A Message such as "user
                            // not login yet" starts a reconnect, but "Not Login" goes straight to
                            // result as an ordinary failure.
                            bool reconnect = false;
                            // Waits until SignIn_Reconnect has run to its end. Its callback is the
                            // only thing that sets reconnect, so if it never invokes the callback,
                            // reconnect stays false and the failed reply goes to result.
                            yield return StartCoroutine(SignIn_Reconnect(value =>
                            {
                                reconnect = value;
                            }));

                            // The rerun builds the request from scratch with a new P and the same
                            // arguments. It can hit "not login" again and reconnect again, and
                            // nothing in this method caps how many rounds that takes.
                            if (reconnect)
                            {
                                // The retry runs as a nested coroutine and this method waits for
                                // it. result is called by the retry, never here. If
                                // SignIn_Reconnect reports false, result gets the failed reply.
                                yield return StartCoroutine_Auto(DeleteEvent(EventID, result));
                            }
                            else
                                result(OutputData);
                        }
                        else
                        {
                            Debug.Log(OutputData["Status"].ToString());
                            // Any failure whose Message lacks "not login" is handed to result
                            // unchanged, so the caller reads its Status and Message directly.
                            result(OutputData);
                        }
                    }
                }
            }
        }
        // Runs at the end of every path that gets this far, including after an awaited rerun has
        // finished. The outer request is therefore disposed only once the retry chain below it is
        // done.
        www.Dispose();
    }

    /// <summary>
    /// 從Server 取得 Event 資訊
    /// </summary>
    /// <returns>The event info.</returns>
    /// <param name="Mode">Mode : List/Info(暫時無用途，可以留成空白)</param>
    /// <param name="Page">頁數序列，第0頁放入1</param>
    /// <param name="Limit">每次Request 後，回傳N 筆資訊</param>
    /// <param name="result">Result.</param>
    public IEnumerator GetEventInfo(string EventID, string Mode, string Page, string Limit, Action<JsonData> result)
    {
        // Json Object
        JsonData data = new JsonData();
        // Requests event details with paging. Page and Limit are sent as the strings given, with
        // no check that they are numbers, so the server receives whatever text the caller passes.
        data["Command"] = "GetEventInfo";
        data["UID"] = s_UID;
        // int.Parse turns "42" (or " 42 ") into the number 42, so this payload carries EventID as
        // a JSON number. DeleteEvent, LinkEvent and UnlinkEvent send it as a string. A value like
        // "12a" throws FormatException on the coroutine's first step, before anything is sent and
        // without calling result.
        data["EventID"] = int.Parse(EventID);
        data["Mode"] = Mode;
        data["Page"] = Page;
        data["Limit"] = Limit;

        WWWForm form = new WWWForm();

        // 產生 P
        int P = CC.GetNextP();

        // 對 Json Object 做加密，P 為 Server 用來決定解密 Index 的參數
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        // 標註本次請求 UID
        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }

        // Debug 字串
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
        }
        else
        {
            Debug.Log(www.text);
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
                    // 回傳錯誤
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
                else
                {
                    // 當 OutputData 的 Status 不是 Success 時，表示 Server 回應失敗
                    if (OutputData["Status"].ToString() != "Success")
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        // 假設 Server 因為斷線 而 log out 時
                        if (OutputData["Message"].ToString().Contains("not login"))
                        {
                            bool reconnect = false;
                            yield return StartCoroutine(SignIn_Reconnect(value =>
                            {
                                reconnect = value;
                            }));

                            if (reconnect)
                            {
                                // The rerun calls this same five-argument overload with the
                                // original strings, so the same page and limit are requested again
                                // after a reconnect.
                                yield return StartCoroutine_Auto(GetEventInfo(EventID, Mode, Page, Limit, result));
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
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Overload without paging. The payload holds only Command, UID, EventID and Mode, with no Page
    /// or Limit keys. EventID is parsed with int.Parse exactly as in the paged overload and throws
    /// the same way on non-numeric text.
    /// </summary>
    public IEnumerator GetEventInfo(string EventID, string Mode, Action<JsonData> result)
    {
        // Json Object
        JsonData data = new JsonData();
        data["Command"] = "GetEventInfo";
        data["UID"] = s_UID;
        data["EventID"] = int.Parse(EventID);
        data["Mode"] = Mode;

        WWWForm form = new WWWForm();

        // 產生 P
        int P = CC.GetNextP();

        // 對 Json Object 做加密，P 為 Server 用來決定解密 Index 的參數
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        // 標註本次請求 UID
        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }

        // Debug 字串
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
        }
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
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    // 回傳錯誤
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
                else
                {
                    // 當 OutputData 的 Status 不是 Success 時，表示 Server 回應失敗
                    if (OutputData["Status"].ToString() != "Success")
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        // 假設 Server 因為斷線 而 log out 時
                        if (OutputData["Message"].ToString().Contains("not login"))
                        {
                            bool reconnect = false;
                            yield return StartCoroutine(SignIn_Reconnect(value =>
                            {
                                reconnect = value;
                            }));

                            if (reconnect)
                            {
                                // A reconnect reruns this three-argument overload, so the retried
                                // payload also has no Page or Limit.
                                yield return StartCoroutine_Auto(GetEventInfo(EventID, Mode, result));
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
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// 透過 link EventID to UID，更新Event
    /// </summary>
    /// <returns>The event.</returns>
    /// <param name="EventID">Event ID : R ID= UID epoch; C ID UID epoch; E ID UID epoch.</param>
    /// <param name="result">Result.</param>
    public IEnumerator LinkEvent(string EventID, string Data, Action<JsonData> result)
    {
        // Json Object 
        JsonData data = new JsonData();
        // Asks the server to link EventID to the current s_UID, optionally with a Data string.
        // EventID stays a string in the payload.
        data["Command"] = "LinkEvent";
        data["UID"] = s_UID;
        data["EventID"] = EventID;
        // The Data key is added only for non-empty text. Null and "" both produce a payload
        // without Data, so the server cannot tell them apart.
        if (!string.IsNullOrEmpty(Data))
        {
            data["Data"] = Data;
        }

        WWWForm form = new WWWForm();

        // 產生 P
        int P = CC.GetNextP();

        // 對 Json Object 做加密，P 為 Server 用來決定解密 Index 的參數
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        // 標註本次請求 UID
        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }

        // Debug 字串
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
        }
        else
        {
            Debug.Log(www.text);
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
                    // 回傳錯誤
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
                else
                {
                    // 當 OutputData 的 Status 不是 Success 時，表示 Server 回應失敗
                    if (OutputData["Status"].ToString() != "Success")
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        // 假設 Server 因為斷線 而 log out 時
                        if (OutputData["Message"].ToString().Contains("not login"))
                        {
                            bool reconnect = false;
                            yield return StartCoroutine(SignIn_Reconnect(value =>
                            {
                                reconnect = value;
                            }));

                            if (reconnect)
                            {
                                // Data is passed to the rerun as given, so the same emptiness test
                                // decides again whether the retried payload has a Data key.
                                yield return StartCoroutine_Auto(LinkEvent(EventID, Data, result));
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
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// 透過 unlink EventID from UID (update Event)
    /// </summary>
    /// <returns>The event.</returns>
    /// <param name="EventID">Event ID : R ID= UID epoch; C ID UID epoch; E ID UID epoch.</param>
    /// <param name="result">Result.</param>
    public IEnumerator UnlinkEvent(string EventID, Action<JsonData> result)
    {
        // Json Object 
        JsonData data = new JsonData();
        // Counterpart of LinkEvent with command UnlinkEvent and no Data field. EventID is sent as
        // the string given, and the reply, retry and error handling follow DeleteEvent step for
        // step.
        data["Command"] = "UnlinkEvent";
        data["UID"] = s_UID;
        data["EventID"] = EventID;

        WWWForm form = new WWWForm();

        // 產生 P
        int P = CC.GetNextP();

        // 對 Json Object 做加密，P 為 Server 用來決定解密 Index 的參數
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        // 標註本次請求 UID
        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }

        // Debug 字串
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
        }
        else
        {
            Debug.Log(www.text);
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
                    // 回傳錯誤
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
                else
                {
                    // 當 OutputData 的 Status 不是 Success 時，表示 Server 回應失敗
                    if (OutputData["Status"].ToString() != "Success")
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        // 假設 Server 因為斷線 而 log out 時
                        if (OutputData["Message"].ToString().Contains("not login"))
                        {
                            bool reconnect = false;
                            yield return StartCoroutine(SignIn_Reconnect(value =>
                            {
                                reconnect = value;
                            }));

                            if (reconnect)
                            {
                                // The rerun repeats the unlink with the same EventID after a
                                // successful reconnect.
                                yield return StartCoroutine_Auto(UnlinkEvent(EventID, result));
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
                }
            }
        }
        www.Dispose();
    }

    #endregion

    #region Mail API

    public IEnumerator DemoSendMail(Action<JsonData> result)
    {
        // Json Object 
        JsonData data = new JsonData();
        data["Command"] = "SendMail";
        data["UID"] = s_UID;
        data["From"] = 0;
        data["To"] = s_UID;
        data["Subject"] = "DemoSubject";
        data["Body"] = "DemoBody";

        WWWForm form = new WWWForm();

        // 產生 P
        int P = CC.GetNextP();

        // 對 Json Object 做加密，P 為 Server 用來決定解密 Index 的參數
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        // 標註本次請求 UID
        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }

        // Debug 字串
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
        }
        else
        {
            Debug.Log(www.text);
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
                    // 回傳錯誤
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
                else
                {
                    // 當 OutputData 的 Status 不是 Success 時，表示 Server 回應失敗
                    if (OutputData["Status"].ToString() != "Success")
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        // 假設 Server 因為斷線 而 log out 時
                        if (OutputData["Message"].ToString().Contains("not login"))
                        {
                            bool reconnect = false;
                            yield return StartCoroutine(SignIn_Reconnect(value =>
                            {
                                reconnect = value;
                            }));

                            if (reconnect)
                            {
                                // Takes no arguments, so after a reconnect the rerun sends the
                                // same fixed mail again.
                                yield return StartCoroutine_Auto(DemoSendMail(result));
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
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Sends a mail from the current user to recipient 0. AuthorName is not written into the
    /// payload; it is only passed along to a rerun.
    /// </summary>
    public IEnumerator SendMail(string AuthorName, string Subject, string Body, Action<JsonData> result)
    {
        // 防呆
        if (string.IsNullOrEmpty(Subject)) Subject = "Untitled";
        // Empty or null text is replaced before use: Subject "" becomes "Untitled" and a null Body
        // becomes "Empty". Because the parameters themselves are reassigned, a rerun receives the
        // replacement values and the same tests leave them as they are.
        if (string.IsNullOrEmpty(Body)) Body = "Empty";

        //Json Object 
        JsonData data = new JsonData();
        data["Command"] = "SendMail";
        data["UID"] = s_UID;
        // From is int.Parse(s_UID), so a non-numeric s_UID throws FormatException on the first
        // step, before any request or callback. The UID field just above stays the original
        // string.
        data["From"] = int.Parse(s_UID);
        data["To"] = 0;
        // Subject and Body are URL-escaped before they enter the JSON, so they are encrypted in
        // escaped form. The rerun receives the unescaped parameters, not these escaped copies, so
        // escaping is not applied twice.
        data["Subject"] = WWW.EscapeURL(Subject);
        data["Body"] = WWW.EscapeURL(Body);

        WWWForm form = new WWWForm();

        // 產生 P
        int P = CC.GetNextP();

        // 對 Json Object 做加密，P 為 Server 用來決定解密 Index 的參數
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        // 標註本次請求 UID
        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }

        // Debug 字串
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
        }
        else
        {
            Debug.Log(www.text);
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
                    // 回傳錯誤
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
                else
                {
                    // 當 OutputData 的 Status 不是 Success 時，表示 Server 回應失敗
                    if (OutputData["Status"].ToString() != "Success")
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        // 假設 Server 因為斷線 而 log out 時
                        if (OutputData["Message"].ToString().Contains("not login"))
                        {
                            bool reconnect = false;
                            yield return StartCoroutine(SignIn_Reconnect(value =>
                            {
                                reconnect = value;
                            }));

                            if (reconnect)
                            {
                                yield return StartCoroutine_Auto(SendMail(AuthorName, Subject, Body, result));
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
                }
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// Fetches the mails whose IDs are listed in MailIDs.
    /// </summary>
    public IEnumerator RetrieveMail(List<int> MailIDs, Action<JsonData> result)
    {
        // This query is a plain projection over MailIDs, and a null list makes it throw
        // ArgumentNullException before any request. It is not evaluated until ToArray runs below,
        // so it reads the list's contents at that moment.
        var ids = from c in MailIDs select c;

        // Json Object 
        JsonData data = new JsonData();
        data["Command"] = "RetrieveMail";
        // The ID key set next holds the array already serialized to text, so it nests inside the
        // payload as a JSON string rather than an array. For example, MailIDs [3, 7] becomes the
        // string "[3,7]", and an empty list becomes "[]".
        data["UID"] = s_UID;
        // 整理字串
        data["ID"] = JsonMapper.ToJson(ids.ToArray());

        WWWForm form = new WWWForm();

        // 產生 P
        int P = CC.GetNextP();

        // 對 Json Object 做加密，P 為 Server 用來決定解密 Index 的參數
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        // 標註本次請求 UID
        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }

        // Debug 字串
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
        }
        else
        {
            Debug.Log(www.text);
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
                    // 回傳錯誤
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
                else
                {
                    // 當 OutputData 的 Status 不是 Success 時，表示 Server 回應失敗
                    if (OutputData["Status"].ToString() != "Success")
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        // 假設 Server 因為斷線 而 log out 時
                        if (OutputData["Message"].ToString().Contains("not login"))
                        {
                            bool reconnect = false;
                            yield return StartCoroutine(SignIn_Reconnect(value =>
                            {
                                reconnect = value;
                            }));

                            if (reconnect)
                            {
                                // The rerun gets the same list instance, so the ID text is rebuilt
                                // from whatever the list holds when the retry starts.
                                yield return StartCoroutine_Auto(RetrieveMail(MailIDs, result));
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
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Lists mail addressed to the current user. To is int.Parse(s_UID), so a UID that is not a
    /// whole number throws before the request is built, and a rerun parses the current s_UID again.
    /// </summary>
    public IEnumerator ListMail(Action<JsonData> result)
    {
        // Json Object 
        JsonData data = new JsonData();
        data["Command"] = "ListMail";
        data["UID"] = s_UID;
        data["To"] = int.Parse(s_UID);

        WWWForm form = new WWWForm();

        // 產生 P
        int P = CC.GetNextP();

        // 對 Json Object 做加密，P 為 Server 用來決定解密 Index 的參數
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);

        // 標註本次請求 UID
        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }

        // Debug 字串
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
        }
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
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    // 回傳錯誤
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
                else
                {
                    // 當 OutputData 的 Status 不是 Success 時，表示 Server 回應失敗
                    if (OutputData["Status"].ToString() != "Success")
                    {
                        Debug.Log(OutputData["Status"].ToString());
                        // 假設 Server 因為斷線 而 log out 時
                        if (OutputData["Message"].ToString().Contains("not login"))
                        {
                            bool reconnect = false;
                            yield return StartCoroutine(SignIn_Reconnect(value =>
                            {
                                reconnect = value;
                            }));

                            if (reconnect)
                            {
                                // The rerun takes no arguments, so it rebuilds the whole payload,
                                // including To, from the current s_UID.
                                yield return StartCoroutine_Auto(ListMail(result));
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
                }
            }
        }
        www.Dispose();
    }

    #endregion

}
