using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.Security.Cryptography;
using System;
using System.IO;

public partial class ComicServer : MonoBehaviour
{
    /// <summary>
    /// Downloads the image stored under the given id from the file server and hands a texture to
    /// result. On any download error, result receives the LoadCoverFailed texture instead, so the
    /// callback is invoked on both paths.
    /// </summary>
    public IEnumerator GetAuthorPortrait_Retry(string cAID, Action<Texture2D> result)
    {
        // Asks Unity to release assets that are no longer referenced before another texture is
        // loaded.
        Resources.UnloadUnusedAssets();
        // The path is relative to CurFileURL. For cAID "12" the request goes to CurFileURL +
        // "/Bookcase/12/Cover.jpg".
        string Location = "/Bookcase/" + cAID + "/Cover.jpg";
        WWW www = new WWW(CurFileURL + Location);
        Debug.Log(www.url);
        yield return www;
        // An empty or null error string counts as success. Any non-empty error string, whatever
        // its text, takes the fallback branch.
        if (!string.IsNullOrEmpty(www.error))
        {
            result(LoadCoverFailed);
            www.Dispose();
        }
        else
        {
            Texture2D T = new Texture2D(128, 128, TextureFormat.RGB24, false);
            www.LoadImageIntoTexture(T);
            result(www.texture);
            www.Dispose();
        }
    }

    /// <summary>
    /// Reads a local image from disk and uploads it as the cover of series SID under the current
    /// user. The encrypted Location field tells the gateway where the file belongs. result receives
    /// either the gateway's parsed JSON or a Failed/Message object.
    /// </summary>
    public IEnumerator UploadStoryCover(string StoryCoverURL,string SID,System.Action<JsonData> result)
    {
        string pathPrefix = "file://";
        Resources.UnloadUnusedAssets();
        string fullURL = pathPrefix + StoryCoverURL;
        WWW localFile = new WWW(fullURL);
        Debug.Log(localFile.url);
        yield return localFile;
        if (localFile.error == null)
        {
            Debug.Log("Loaded file bytes : " + localFile.bytes.Length);
        }
        else
        {
            Debug.Log("Open file error: " + localFile.error);
            // On a read failure the coroutine ends here without calling result, so a caller
            // waiting on the callback receives nothing.
            yield break; // stop the coroutine here
        }

        WWWForm form = new WWWForm();
        JsonData jsonObj = new JsonData();
        // Location is the user id and series id joined by a slash. For example, s_UID 42 and SID 7
        // give "42/7".
        jsonObj["Location"] = s_UID + "/" + SID;
        // Each request takes a new P from CC. The payload is encrypted with the default-key
        // variant, and P is sent in plain as "p" beside it.
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP_DefaultKey(jsonObj.ToJson(),P));
        form.AddField("p",P);
        // The sender's id goes in "u" when running as the client and in "a" otherwise. The value
        // is s_UID in both cases.
        if (isClient)
        {
            form.AddField("u", s_UID);
        }
        else
        {
            form.AddField("a", s_UID);
        }
        // The debug flag field is added only when PrintLogs is on.
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }
        Debug.Log(jsonObj.ToJson());
        Debug.Log("Uploading : Cover to " + SID);
        // FileInfo.Extension includes the dot and the comparisons below are case-sensitive. A file
        // named "cover.PNG" therefore matches none of the branches, and the form is posted without
        // any "File" part.
        FileInfo FI = new FileInfo(StoryCoverURL);
        if (FI.Extension == ".jpg")
        {
            form.AddBinaryData("File", localFile.bytes, "StoryCover.jpg", "image/jpeg");
        }
        else if (FI.Extension == ".png")
        {
            form.AddBinaryData("File", localFile.bytes, "StoryCover.png", "image/png");
        }
        else if (FI.Extension == ".xml")
        {
            form.AddBinaryData("File", localFile.bytes, "Cover", "text/xml");
        }
        else if (FI.Extension == ".mp3")
        {
            form.AddBinaryData("File", localFile.bytes, "Cover", "audio/mp3");
        }
        Debug.Log(jsonObj.ToJson());
        // Unlike the command requests, uploads go to CurUploadGateWay instead of CurSocketURL.
        WWW www = new WWW(CurUploadGateWay, form);

        yield return www;
        Debug.Log(www.text);
        // The upload reply is parsed as plain JSON without CC decryption. Parsing is attempted
        // only when the transport reported no error, so OutputData stays null on failure.
        JsonData OutputData = string.IsNullOrEmpty(www.error) ? JsonMapper.ToObject(www.text) : null;
        Debug.Log(CurUploadGateWay);
        Debug.Log(www.text);

        // On a transport error, result gets a fresh object with Status "Failed" and the WWW error
        // as Message. The same values are also stored in CurErrorData and ErrorJson.
        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
            www.Dispose();
        }
        else
        {
            Debug.Log(www.text);
            result(OutputData);
            www.Dispose();
        }
    }

    /// <summary>
    /// Same flow as UploadStoryCover, but for an episode cover. The Location carries the episode id
    /// as a third segment, and the uploaded file is named EpisodeCover with the matching extension.
    /// </summary>
    public IEnumerator UploadEpisodeCover(string EpisodeCoverURL, string SID, string EID, System.Action<JsonData> result)
    {
        string pathPrefix = "file://";
        Resources.UnloadUnusedAssets();
        string fullURL = pathPrefix + EpisodeCoverURL;
        WWW localFile = new WWW(fullURL);
        Debug.Log(localFile.url);
        yield return localFile;

        if (localFile.error == null)
        {
            Debug.Log("Loaded file bytes : " + localFile.bytes.Length);
        }
        else
        {
            Debug.Log("Open file error: " + localFile.error);
            yield break; // stop the coroutine here
        }


        WWWForm form = new WWWForm();
        JsonData jsonObj = new JsonData();
        // For example, s_UID 42, SID 7 and EID 3 give the location "42/7/3".
        jsonObj["Location"] = s_UID + "/" + SID + "/" + EID;

        
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP_DefaultKey(jsonObj.ToJson(), P));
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
        Debug.Log(jsonObj.ToJson());
        FileInfo FI = new FileInfo(EpisodeCoverURL);
        // As in the series upload, only the exact lowercase extensions ".jpg", ".png", ".xml" and
        // ".mp3" attach the file. Any other extension posts the form without it.
        if (FI.Extension == ".jpg")
        {
            form.AddBinaryData("File", localFile.bytes, "EpisodeCover.jpg", "image/jpeg");
        }
        else if (FI.Extension == ".png")
        {
            form.AddBinaryData("File", localFile.bytes, "EpisodeCover.png", "image/png");
        }
        else if (FI.Extension == ".xml")
        {
            form.AddBinaryData("File", localFile.bytes, "Cover", "text/xml");
        }
        else if (FI.Extension == ".mp3")
        {
            form.AddBinaryData("File", localFile.bytes, "Cover", "audio/mp3");
        }
        Debug.Log(jsonObj.ToJson());
        WWW www = new WWW(CurUploadGateWay, form);

        yield return www;
        Debug.Log(www.text);
        // The reply is parsed only when there is no transport error. It is handed to result
        // unchanged, whatever Status the gateway put in it.
        JsonData OutputData = string.IsNullOrEmpty(www.error) ? JsonMapper.ToObject(www.text) : null;

        if (!string.IsNullOrEmpty(www.error))
        {
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result(ErrorJson);
            www.Dispose();
        }
        else
        {
            result(OutputData);
            www.Dispose();
        }
    }

    /// <summary>
    /// Asks the server for author information about the signed-in user and reports through IsAuthor
    /// whether that user is an author. In the editor (isClient false), it also records the user's
    /// class on ProjectManager and shows or hides the add-L2D button on the first frame.
    /// </summary>
    public IEnumerator GetAuthorInfo_CheckIsAuthor(System.Action<bool> IsAuthor)
    {
        JsonData data = new JsonData();
        data["Command"] = "GetAuthorInfo";
        data["UID"] = s_UID;
        // UID and AID are both s_UID, so the query is about the caller's own account.
        data["AID"] = s_UID;
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        // This request uses EncryptP rather than the default-key variant. It adds no "u" or "a"
        // field, so the user id travels only inside the encrypted payload.
        form.AddField("e", CC.EncryptP(data.ToJson(), P));
        form.AddField("p", P.ToString());
        if (PrintLogs)
        {
            form.AddField("DebugFlags", ServerDebugFlag);
        }
        Debug.Log(data.ToJson());

        WWW www = new WWW(CurSocketURL, form);
        yield return www;

        // When the transport error text is exactly "Null", nothing is recorded and IsAuthor is not
        // called. Any other error records the failure and reports false.
        if (!string.IsNullOrEmpty(www.error))
        {
            if (www.error != "Null")
            {
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = (JsonData)JsonMapper.ToJson(CurErrorData);

                IsAuthor(false);
            }
        }
        else{
        
        // The first decryption is done only to detect a CryptographicException. The exception is
        // kept in this variable so that the parse below runs only when decryption worked.
        Exception cryptographicException = null;
        try
        {
            Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
        }
        catch (CryptographicException e)
        {
            // A reply that cannot be decrypted with this P is reported to the user as "Dual
            // Login". IsAuthor is not called on this path.
            Debug.Log(e);
            CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = "Dual Login";
            cryptographicException = e;
            // The client shows the message through ClientMessageManager. The editor shows a
            // confirm dialog whose confirmation calls LoginSystem's RestartEditorConfimation.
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
        if (cryptographicException == null)
        {
            // Decrypts the reply again with the same P, URL-unescapes it, and parses the result as
            // the JSON reply.
            string CleanJsonString = WWW.UnEscapeURL(CC.DecryptP(www.text, P));
            JsonData OutputData = JsonMapper.ToObject(CleanJsonString);
            if (OutputData["Status"].ToString() == "Failed")
            {
                Debug.Log(OutputData["Status"].ToString());
                // An expired session is recognised by "not login" appearing in the server message.
                // The client signs in again and then reruns the whole request, which draws a fresh
                // P. If the sign-in fails, IsAuthor gets false.
                if (OutputData["Message"].ToString().Contains("not login"))
                {
                    bool reconnect = false;
                    // Waits for the reconnect attempt to finish. The anonymous delegate stores its
                    // outcome in the local flag so the next line can branch on it.
                    yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
                    {
                        reconnect = value;
                    })
                );
                    if (reconnect)
                    {
                        // The retry reruns the entire coroutine and forwards its answer to the
                        // original IsAuthor callback.
                        yield return StartCoroutine_Auto(GetAuthorInfo_CheckIsAuthor(delegate(bool value)
                        {
                            IsAuthor(value);
                        })
                    );
                    }
                    else
                        IsAuthor(false);
                }
                else
                {
                    IsAuthor(false);
                    Debug.Log("Not Author");
                }
            }
            else if (OutputData["Information"].ToString().Length < 2)
            {
                IsAuthor(false);
                Debug.Log("Not Author");
                if (!isClient)
                {
                    ProjectManager.PM.SetUserClass(OutputData["Class"].ToString());
                }
            }
            else
            {
                Debug.Log(OutputData["Class"].ToString());
                // Only in the editor: class "S" makes Btn_AddL2D on EditorCore.EC.Frames[0]
                // visible. Any other class hides it.
                if (!isClient)
                {
                    ProjectManager.PM.SetUserClass(OutputData["Class"].ToString());
                    if (ProjectManager.PM.UserClass == "S")
                    {
                        EditorCore.EC.Frames[0].Btn_AddL2D.gameObject.SetActive(true);
                    }
                    else
                    {
                        EditorCore.EC.Frames[0].Btn_AddL2D.gameObject.SetActive(false);
                    }
                }
                IsAuthor(true);
                // PrefData.IsAuthor is set to true here only. No branch in this method sets it
                // back to false.
                PrefData.IsAuthor = true;
                Debug.Log("Is Author");
            }
            // Runs after every successfully decrypted reply, whatever its status, including after
            // a reconnect retry. The check uses Unity's object-to-bool conversion, so a missing or
            // destroyed SPM is skipped.
            if (SPM)
            {
                SPM.SetToTop();
            }
         }
        }
        // Disposal happens once, at the end, on every path that reaches it, including the error
        // branches above.
        www.Dispose();
    }

    /// <summary>
    /// Requests statistics for author mAID at the date code from CurDatecode. result receives the
    /// decrypted reply, a Failed object on transport or decryption errors, or the rerun's reply
    /// after a reconnect.
    /// </summary>
    public IEnumerator GetStatisticsData_Author_Now(string mAID, System.Action<JsonData> result)
    {
        // The payload is built as a verbatim JSON string with the ids spliced in as raw tokens.
        // For mAID "15", the AID entry reads 15 and Datecode reads ["Latest"].
        string dataString =
          @"{
            ""Command""  : ""GetStatisticsData"",
            ""UID""   : " + s_UID + @",
            ""AID"" : " + mAID + @",
            ""Datecode""  :[""" + CurDatecode() + @"""]
          }";
        Debug.Log(dataString);
        WWWForm form = new WWWForm();
        // A new P is taken per request. The same P must be kept for decrypting this request's
        // reply.
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(dataString, P));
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

        // On a transport error, result is called and the coroutine ends early. The reply is never
        // decrypted.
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



        Exception cryptographicException = null;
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
            // Unlike GetAuthorInfo_CheckIsAuthor, the statistics requests do pass the "Dual Login"
            // object to result before showing the message.
            result(ErrorJson);
            
            cryptographicException = e;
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
        if (cryptographicException == null)
        {
            string CleanJsonString = WWW.UnEscapeURL(CC.DecryptP(www.text, P));
            JsonData OutputData = JsonMapper.ToObject(CleanJsonString);
            // A reply with Status "Success" goes straight to result. Any other status is inspected
            // for the "not login" text.
            if (OutputData["Status"].ToString() == "Success")
            {
                result(OutputData);
                
            }
            else if (OutputData["Status"].ToString() != "Success")
            {
                Debug.Log(OutputData["Status"].ToString());
                // An expired session leads to a sign-in and a full rerun. If the sign-in fails,
                // result gets the original failed reply.
                if (OutputData["Message"].ToString().Contains("not login"))
                {
                    bool reconnect = false;
                    yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
                    {
                        reconnect = value;
                    })
                );
                    if (reconnect)
                    {
                        // The rerun draws a new P and forwards its answer, which may itself be a
                        // failure, to the original callback.
                        yield return StartCoroutine_Auto(GetStatisticsData_Author_Now(mAID, delegate(JsonData jsonData)
                        {
                            result(jsonData);
                        })
                    );
                    }
                    else
                        result(OutputData);
                }
                else
                {
                    // Failures other than an expired session are passed through unchanged, so
                    // callers must check Status themselves.
                    result(OutputData);
                   
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Same request and reply handling as the author statistics, but keyed by series id SID.
    /// </summary>
    public IEnumerator GetStatisticsData_Series_Now(string SID, System.Action<JsonData> result)
    {
        // SID is spliced in as a raw JSON token. For SID "7", the entry reads "SID" : 7.
        string dataString =
            @"{
            ""Command""  : ""GetStatisticsData"",
            ""UID""   : " + s_UID + @",
            ""SID"" : " + SID + @",
            ""Datecode""  :[""" + CurDatecode() + @"""]
          }";
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(dataString, P));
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

        Exception cryptographicException = null;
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
            
            cryptographicException = e;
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
        if (cryptographicException == null)
        {
            string CleanJsonString = WWW.UnEscapeURL(CC.DecryptP(www.text, P));
            JsonData OutputData = JsonMapper.ToObject(CleanJsonString);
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
                    yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
                    {
                        reconnect = value;
                    })
                );
                    if (reconnect)
                    {
                        yield return StartCoroutine_Auto(GetStatisticsData_Series_Now(SID, delegate(JsonData jsonData)
                        {
                            result(jsonData);
                        })
                    );
                    }
                    else
                        result(OutputData);
                }
                else
                {
                    result(OutputData);
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Same request and reply handling as the author statistics, but keyed by episode id EID.
    /// </summary>
    public IEnumerator GetStatisticsData_Episode_Now(string EID, System.Action<JsonData> result)
    {
        // EID is spliced in as a raw JSON token. For EID "3", the entry reads "EID" : 3.
        string dataString =
            @"{
            ""Command""  : ""GetStatisticsData"",
            ""UID""   : " + s_UID + @",
            ""EID"" : " + EID + @",
            ""Datecode""  :[""" + CurDatecode() + @"""]
          }";
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(dataString, P));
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

        Exception cryptographicException = null;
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
            
            cryptographicException = e;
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
        if (cryptographicException == null)
        {
            string CleanJsonString = WWW.UnEscapeURL(CC.DecryptP(www.text, P));
            JsonData OutputData = JsonMapper.ToObject(CleanJsonString);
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
                    yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
                    {
                        reconnect = value;
                    })
                );
                    if (reconnect)
                    {
                        yield return StartCoroutine_Auto(GetStatisticsData_Episode_Now(EID, delegate(JsonData jsonData)
                        {
                            result(jsonData);
                        })
                    );
                    }
                    else
                        result(OutputData);
                }
                else
                {
                    result(OutputData);
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Supplies the single date code sent in each statistics request's Datecode array. The value is
    /// always "Latest".
    /// </summary>
    public string CurDatecode()
    {
        return "Latest";
    }

    /// <summary>
    /// Fetches the tag list in the editor user's current language. On a successful status, on a
    /// failure other than an expired session, and after a reconnect rerun, result receives the
    /// server reply or a Failed object.
    /// </summary>
    public IEnumerator GetTagList(System.Action<JsonData> result)
    {
        JsonData jsonObj = new JsonData();
        jsonObj["Command"] = "GetTagList";
        jsonObj["UID"] = s_UID;
        string CurLanguage = EditorCore.Language;
        // The language actually sent is the server-side string for EditorCore.EC.UserLanguage. It
        // replaces the value read on the line above.
        CurLanguage = EditorCore.LanguageStringForServer(EditorCore.EC.UserLanguage);
        jsonObj["Language"] = CurLanguage;
        Debug.Log(CurLanguage);
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(jsonObj.ToJson(),P));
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
        Debug.Log(jsonObj.ToJson());
        WWW www = new WWW(CurSocketURL, form);

        yield return www;

        // Unlike the statistics methods, there is no early exit here. The error branch falls
        // through to the Dispose at the end.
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
            Exception cryptographicException = null;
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
                
                cryptographicException = e;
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

            // Runs only when the reply decrypted with this request's P. The decryption-failure
            // branch has already sent "Dual Login" to result.
            if (cryptographicException == null)
            {
                string CleanJsonString = WWW.UnEscapeURL(CC.DecryptP(www.text, P));
                JsonData OutputData = JsonMapper.ToObject(CleanJsonString);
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
                        yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
                        {
                            reconnect = value;
                        })
                    );
                        if (reconnect)
                        {
                            // The rerun calls the no-argument overload, so the language is read
                            // again from EditorCore at retry time.
                            yield return StartCoroutine_Auto(GetTagList(delegate(JsonData jsonData)
                            {
                                result(jsonData);
                            })
                        );
                        }
                        else
                            result(OutputData);
                    }
                    else
                    {
                        result(OutputData);
                       
                    }
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Same as the other GetTagList overload, but the caller supplies the language string directly
    /// instead of having it derived from the editor settings.
    /// </summary>
    public IEnumerator GetTagList(string TagLanguage, System.Action<JsonData> result)
    {
        JsonData jsonObj = new JsonData();
        jsonObj["Command"] = "GetTagList";
        jsonObj["UID"] = s_UID;
        // TagLanguage is sent as given, with no conversion through LanguageStringForServer.
        jsonObj["Language"] = TagLanguage;
        WWWForm form = new WWWForm();
        int P = CC.GetNextP();
        form.AddField("e", CC.EncryptP(jsonObj.ToJson(),P));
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
        Debug.Log(jsonObj.ToJson());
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
            Exception cryptographicException = null;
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
                
                cryptographicException = e;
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

            if (cryptographicException == null)
            {
                string CleanJsonString = WWW.UnEscapeURL(CC.DecryptP(www.text, P));
                JsonData OutputData = JsonMapper.ToObject(CleanJsonString);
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
                        yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
                        {
                            reconnect = value;
                        })
                    );
                        if (reconnect)
                        {
                            // The rerun passes the same TagLanguage, so the retried request asks
                            // for the same language as the first one.
                            yield return StartCoroutine_Auto(GetTagList(TagLanguage, delegate(JsonData jsonData)
                            {
                                result(jsonData);
                            })
                        );
                        }
                        else
                            result(OutputData);
                    }
                    else
                    {
                        result(OutputData);
                       
                    }
                }
            }
        }
        // Disposal happens once here on every path, including the transport-error branch.
        www.Dispose();
    }
}
