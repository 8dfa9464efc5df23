/*
 * Sends SetFlag commands to the comic server that set or clear per-user flags: following an author
 * by AID, opening, finishing, liking or unliking an episode by EID, opening a series by SID, and
 * unfavoriting a series. Every method is a coroutine with the same steps. It builds a JSON command
 * carrying s_UID, encrypts it with a number P from CC.GetNextP, posts it to CurSocketURL, and
 * decrypts the reply with that same P. Results go to the caller's callback, and failures are also
 * written to the shared CurErrorData and ErrorJson fields. A reply that cannot be decrypted is
 * reported as "Dual Login", and a reply whose Message contains "not login" runs SignIn_Reconnect
 * and then reruns the whole method. Because the methods yield on the request and start nested
 * coroutines, they must be run through StartCoroutine on this MonoBehaviour.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Security;
using System.Security.Cryptography;

using LitJson;

public partial class ComicServer : MonoBehaviour
{
    /// <summary>
    /// Marks the author mAID as followed. The result callback gets the server's JSON on success or
    /// on a non-login failure, or a local object with Status "Failed" on a network or decryption
    /// error. If the session has expired and SignIn_Reconnect reports failure, result gets the
    /// failed reply.
    /// </summary>
    public IEnumerator SetFlag_AID_Follow(string mAID , Action<JsonData> result)
    {
        // The command names the acting user with s_UID and the target author with AID. Follow "1"
        // sets the flag, while SetFlag_AID_FollowCancle sends the same command with "0".
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["AID"] = mAID;
        data["Follow"] = "1";

        WWWForm form = new WWWForm();

        // P is drawn anew for each request and must be the same value for EncryptP here and for
        // both DecryptP calls on the reply. A retry after reconnecting draws its own P.
        int P = CC.GetNextP();

        //加密
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        // P travels unencrypted in field p beside the encrypted body in field e, so the reply can
        // only be read with the number sent here.
        form.AddField("p", P);
        // The same s_UID is posted under field u when isClient is set and under field a otherwise.
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        // DebugFlags is added only while PrintLogs is true, and it carries ServerDebugFlag.
        if (PrintLogs) {
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        // Logs the plain command before encryption; the encrypted form in field e is not logged.
        Debug.Log(data.ToJson());

        // Supplying a form makes WWW send a POST. The yield suspends the coroutine until the
        // transfer finishes or fails.
        WWW www = new WWW(CurSocketURL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            // ErrorJson is a shared field that is replaced on each failure, so the latest failure
            // from any of these methods overwrites what an earlier one left there.
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;

            result(ErrorJson);
        }
        else
        {
            // Exception only records whether the first decryption threw. It gates the parse below,
            // so a reply that cannot be decrypted never reaches JsonMapper.
            CryptographicException Exception = null;
            try
            {
                // This first DecryptP call logs the reply and also serves as the test for
                // decryptability. Only CryptographicException is caught here, so any other
                // exception ends the coroutine without calling result.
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

                // The callback runs before any dual-login UI is shown, so the caller already holds
                // Message "Dual Login" when the prompt appears.
                result(ErrorJson);

                Exception = e;
                //Dual Login
                
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    //表示在別的裝置登入 強制跳回第一個畫面
                    MessageSystem.Instance.SetMessage("Dual Login");
                    // When isClient is false, the message text is set first, and then the
                    // confirmation is shown with LoginSystem.Instance.RestartEditorConfimation as
                    // its confirm action.
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }

            if (Exception == null)
            {
                // The reply is decrypted again with the same P, URL-unescaped, and parsed into
                // JsonData for the status checks.
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                // Status is compared as text, so only the exact string "Success" counts as success
                // and is passed through unchanged.
                if (OutputData["Status"].ToString() == "Success")
                {
                    result(OutputData);
                }
                else if (OutputData["Status"].ToString() != "Success")
                {
                    Debug.Log(OutputData["Status"].ToString());
                    // Only a Message containing "not login" leads to reconnection. For example,
                    // Status "Failed" with Message "user not login" goes to SignIn_Reconnect,
                    // while Status "Failed" with any other message goes straight to the callback.
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        //Connect 1
                        bool reconnect = false;
                        // reconnect stays false unless SignIn_Reconnect reports true through the
                        // lambda. It is read only after the nested coroutine has finished, because
                        // the yield waits on it.
                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                        {
                            // The retry is a complete new call with a fresh P and the same
                            // callback, so the caller's result comes from the retry. If the server
                            // still answers "not login", the retry can reconnect and call itself
                            // again.
                            yield return StartCoroutine(SetFlag_AID_Follow(mAID, result));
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
        // Dispose runs only after any awaited retry has finished, so each nested call disposes its
        // own request before this one does.
        www.Dispose();
    }

    public IEnumerator SetFlag_AID_FollowCancle(string mAID, Action<JsonData> result)
    {
        // Same SetFlag command as SetFlag_AID_Follow, but Follow is "0" instead of "1".
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["AID"] = mAID;
        data["Follow"] = "0";

        WWWForm form = new WWWForm();

        // A fresh P per call; the decryption below must use this same value.
        int P = CC.GetNextP();

        //加密
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }

        Debug.Log(data.ToJson());

        // Posts the encrypted form and waits for the reply, just as the other methods do.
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
            // The reply is unescaped and logged before decryption, so this log line shows the
            // encrypted text rather than the decrypted JSON.
            Debug.Log(WWW.UnEscapeURL(www.text));
            // As in the other calls, a reply that fails to decrypt is read as the account having
            // logged in elsewhere, and the dual-login prompt is shown.
            string decrypted = null;
            bool dualLogin = false;
            try
            {
                // The reply is decrypted once and kept in decrypted, and the parse below reuses it
                // instead of calling DecryptP a second time.
                decrypted = WWW.UnEscapeURL(CC.DecryptP(www.text, P));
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

                // dualLogin takes the role that the Exception variable has in the other methods.
                dualLogin = true;
                //Dual Login
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }
            // On dual login the request is disposed and the coroutine ends here, so JsonMapper
            // never receives the null decrypted string.
            if (dualLogin)
            {
                www.Dispose();
                yield break;
            }
            // Parses the single decrypted text; from here the status handling matches the other
            // methods.
            JsonData OutputData = JsonMapper.ToObject(decrypted);
            if (OutputData["Status"].ToString() == "Success")
            {
                result(OutputData);
            }
            else if (OutputData["Status"].ToString() != "Success")
            {
                Debug.Log(OutputData["Status"].ToString());
                // Only a message containing "not login" reconnects; any other failure goes to the
                // callback unchanged.
                if (OutputData["Message"].ToString().Contains("not login"))
                {
                    //Connect 1
                    bool reconnect = false;
                    yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                    if (reconnect)
                    {
                        // Retries the cancel as a new call with a new P once SignIn_Reconnect has
                        // reported success.
                        yield return StartCoroutine(SetFlag_AID_FollowCancle(mAID, result));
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
        // Reached on every path except dual login, which has already disposed the request and
        // returned.
        www.Dispose();
    }
    /*-------------------------SetFlag-------------------------*/
    public IEnumerator SetFlag_Open(string mEID,  Action<JsonData> result)
    {
        // Flags episode mEID with Open "1". The response handling matches SetFlag_AID_Follow,
        // including the dual-login prompt and the reconnect-and-retry path.
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["EID"] = mEID;
        data["Open"] = "1";

        WWWForm form = new WWWForm();

        // P ties this request to its reply; the retry below uses a different P.
        int P = CC.GetNextP();

        //加密
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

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
                // A CryptographicException here sends the method down the dual-login path, and the
                // parse below is skipped.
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
                //Dual Login
                
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    //表示在別的裝置登入 強制跳回第一個畫面
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }

            if (Exception == null)
            {
                // Decrypts the reply again with the same P before parsing it.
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
                        //Connect 1
                        bool reconnect = false;
                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                        {
                            // Reruns SetFlag_Open for the same mEID with the caller's callback
                            // after a successful reconnect.
                            yield return StartCoroutine(SetFlag_Open(mEID, result));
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
        www.Dispose();
    }

    public IEnumerator SetFlag_Done(string mEID, Action<JsonData> result)
    {
        // Flags episode mEID with Done "1". Apart from the flag name, the request and reply
        // handling are the same as in SetFlag_Open.
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["EID"] = mEID;
        data["Done"] = "1";

        WWWForm form = new WWWForm();

        int P = CC.GetNextP();

        //加密
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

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
                // Only a decryption failure is handled as dual login; a reply that decrypts but
                // carries a failed Status is handled below.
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
                //Dual Login
                
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    //表示在別的裝置登入 強制跳回第一個畫面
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
                    // A "not login" message reconnects and retries SetFlag_Done; any other failed
                    // status goes to the callback.
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        //Connect 1
                        bool reconnect = false;
                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                        {
                            yield return StartCoroutine(SetFlag_Done(mEID, result));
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
        www.Dispose();
    }

    //[IEnumerator]
    //SetFlag_Like
    //point3
    //--
    //Command	: SetFlag
    //EID : 1_0006_1
    //Like	: 1

    //Output
    //--
    //{
    //    "Status":"Success"
    //}
    public IEnumerator SetFlag_Like_EID( string mEID, Action<JsonData> result)
    {
        // Sets Like "1" on episode mEID. SetFlag_RemoveLike_EID sends the same command with Like
        // "0".
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["EID"] = mEID;
        data["Like"] = "1";

        WWWForm form = new WWWForm();

        // P must match between EncryptP here and DecryptP on this request's reply.
        int P = CC.GetNextP();

        //加密
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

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
                // This decryption only decides whether the dual-login branch runs; its output is
                // logged and then discarded.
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
                //Dual Login
                
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    //表示在別的裝置登入 強制跳回第一個畫面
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
                    // For example, a reply {"Status":"Failed","Message":"not login"} triggers
                    // SignIn_Reconnect. If that reports true, SetFlag_Like_EID runs again; if it
                    // reports false, this reply goes to the callback.
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        //Connect 1
                        bool reconnect = false;
                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                        {
                            yield return StartCoroutine(SetFlag_Like_EID(mEID, result));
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
        www.Dispose();
    }

    //[IEnumerator]
    //SetFlag_RemoveLike
    //point3
    //--
    //Command	: SetFlag
    //EID : 1_0006_1
    //Like	: 0

    //Output
    //--
    //{
    //    "Status":"Success"
    //}
    public IEnumerator SetFlag_RemoveLike_EID( string mEID, Action<JsonData> result)
    {
        // Sends Like "0" for episode mEID. Everything else matches SetFlag_Like_EID, including the
        // retry through its own method.
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["EID"] = mEID;
        data["Like"] = "0";

        WWWForm form = new WWWForm();

        int P = CC.GetNextP();

        //加密
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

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
                // A decryption failure here reports "Dual Login" through the callback and shows
                // the login-elsewhere prompt.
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
                //Dual Login
                
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    //表示在別的裝置登入 強制跳回第一個畫面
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
                    // Reconnect-and-retry applies only when Message contains "not login".
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        //Connect 1
                        bool reconnect = false;
                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                        {
                            // The retry passes the same mEID and callback, so the caller still
                            // receives exactly one reply per pass through the chain.
                            yield return StartCoroutine(SetFlag_RemoveLike_EID(mEID, result));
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
        www.Dispose();
    }

    public IEnumerator SetFlag_Open_SID(string mSID, Action<JsonData> result)
    {
        // Flags series mSID with Open "1", sending the id under SID instead of EID.
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["SID"] = mSID;
        data["Open"] = "1";
        WWWForm form = new WWWForm();

        int P = CC.GetNextP();

        //加密
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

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
                // Decryptability is tested here before the reply is parsed below.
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

                // In this overload a decryption failure only reports "Dual Login" to the callback
                // and records the error. No client message or confirmation prompt is shown.
                result(ErrorJson);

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
                        //Connect 1
                        bool reconnect = false;
                        // A "not login" reply reconnects and then reruns this overload with the
                        // same callback.
                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                        {
                            yield return StartCoroutine(SetFlag_Open_SID(mSID, result));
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
        www.Dispose();
    }

    public IEnumerator SetFlag_Open_SID(string mSID)
    {
        // This overload takes no callback. Transport and decryption failures are recorded only in
        // CurErrorData and ErrorJson, and a decryptable reply only produces a log line.
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["SID"] = mSID;
        data["Open"] = "1";
        WWWForm form = new WWWForm();

        int P = CC.GetNextP();

        //加密
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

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
            // With no callback to call, a transport failure is visible only through CurErrorData
            // and ErrorJson.
            ErrorJson["Message"] = www.error;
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

                // The dual-login prompt is still shown, so a failure here reaches the user even
                // though no caller is notified.
                Exception = e;
                //Dual Login
                
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    //表示在別的裝置登入 強制跳回第一個畫面
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }

            if (Exception == null)
            {
                // Reached whenever decryption succeeds, whatever Status the server sent. The reply
                // is never parsed, so a "not login" answer is neither retried nor reported.
                Debug.Log("Set SID flag open : " + mSID);
            }
        }
        www.Dispose();
    }

    /*-------------------------SetFlag-------------------------*/

    /*-------------------------Favorite-------------------------*/

    public IEnumerator SetFlag_Series_UnFavorite( string mSID, Action< JsonData > result )
    {
        // Sends Favorite "0" for series mSID, using the same request and reply handling as the EID
        // flags.
        JsonData data = new JsonData();
        data["Command"] = "SetFlag";
        data["UID"] = s_UID;
        data["SID"] = mSID;
        data["Favorite"] = "0";

        WWWForm form = new WWWForm();

        int P = CC.GetNextP();

        //加密
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P);
        if (isClient)
            form.AddField("u", s_UID);
        else
            form.AddField("a", s_UID);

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
                // If this decryption throws, the dual-login branch below runs and the parse is
                // skipped.
                Debug.Log( WWW.UnEscapeURL( CC.DecryptP(www.text, P) ) );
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
                //Dual Login
                
                if (isClient)
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                else
                {
                    //表示在別的裝置登入 強制跳回第一個畫面
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }

            if (Exception == null)
            {
                // Decrypts with the same P, unescapes and parses the reply, then checks Status.
                JsonData OutputData = JsonMapper.ToObject( WWW.UnEscapeURL( CC.DecryptP(www.text, P) ) );
                if (OutputData["Status"].ToString() == "Success")
                {
                    result(OutputData);
                }
                else if (OutputData["Status"].ToString() != "Success")
                {
                    Debug.Log(OutputData["Status"].ToString());
                    if (OutputData["Message"].ToString().Contains("not login"))
                    {
                        //Connect 1
                        bool reconnect = false;
                        yield return StartCoroutine(SignIn_Reconnect((value) => { reconnect = value; }));

                        if (reconnect)
                        {
                            // After a successful reconnect, the unfavorite is sent again as a new
                            // call with a new P and the caller's callback.
                            yield return StartCoroutine(SetFlag_Series_UnFavorite(mSID, result));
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
        // Disposes this call's request after every path, including after any awaited retry.
        www.Dispose();
    }
}
