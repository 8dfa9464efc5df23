/*
 * These coroutines send series and episode edits to the server as encrypted form posts and report
 * the outcome through a result callback. Each one builds a JSON command ("SetSeriesInfo" or
 * "SetEpisodeInfo"), encrypts it with CC.EncryptP using a fresh value from CC.GetNextP, and posts
 * it to CurSocketURL. The same value is then used to decrypt the reply. result receives one of
 * three things: the transport error, a "Dual Login" error when the reply fails to decrypt, or the
 * decoded server JSON. A non-success reply whose Message contains "not login" runs
 * SignIn_Reconnect and, on success, reruns the same coroutine with the same arguments.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using LitJson;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

public partial class ComicServer : MonoBehaviour {

#region SetSeriesInfo_Edit

  /// <summary>
  /// Starts a coroutine that must be run with StartCoroutine. result is called from inside it, or
  /// from the nested rerun after a reconnect, rather than through a return value.
  /// </summary>
  public IEnumerator SetSeriesInfo_Edit(StoryData SD, Action<JsonData> result)
  {
      var UID = s_UID;
      // Both description texts pass through JsonEscapeStringValue. Info is then serialized to a
      // JSON string, so Description travels as string-encoded JSON inside the outer payload.
      var Info = new { longDescription = JsonEscapeStringValue(SD.Description.text), shortDescription = JsonEscapeStringValue(SD.DescriptionShort.text)};
    // Rewrites SD.CurLanguage in place, so the caller's StoryData keeps the new tag. For example,
    // "JPN" becomes "ja-jp". On a rerun after reconnect, "ja-jp" matches no branch and is sent
    // unchanged, as is any code not listed here.
    if(SD.CurLanguage == "CHT")
          SD.CurLanguage = "zh-tw";
    else if(SD.CurLanguage == "JPN")
          SD.CurLanguage = "ja-jp";
    else if(SD.CurLanguage == "ENG")
      SD.CurLanguage = "en-us";
    else if(SD.CurLanguage == "KOR")
      SD.CurLanguage = "ko-kr";
    else if(SD.CurLanguage == "FRA")
      SD.CurLanguage = "fr-fr";

    // Tags are sent as JSON array text. For example, Tag1 "Action" and Tag2 "Drama" give
    // ["Action","Drama"], and a null tag becomes null in the array.
    string [] tags = {SD.Tag1, SD.Tag2};

    // The request body comes from this object alone. Cost is always "0", and Hide carries
    // SD.isHide as it is.
    var EncryptedData = new {
      Command = "SetSeriesInfo",
      UID = UID,
      SID = SD.SID,
      Message = "message",
      Tags = JsonConvert.SerializeObject(tags),
      Language = SD.CurLanguage,
      Description = JsonConvert.SerializeObject(Info),
      Title = SD.Name.text,
      Cost = "0",
      Hide = SD.isHide
    };

            
            JsonData JData  = new JsonData ();
            JData["Command"] = "SetSeriesInfo";
            JData["UID"] = s_UID;
            JData["SID"] = SD.SID;
            JData["Message"] = "message";
            JData["Tags"] = SD.Tag1 + "," + SD.Tag2; 
            JData["Language"] = SD.CurLanguage;
            JData["Title"] = JsonEscapeStringValue(SD.Name.text);

            JsonData EncryptedJData  = new JsonData ();
              JData["Tags"] = JsonConvert.SerializeObject(tags);
        
              JsonData DescriptionData = new JsonData ();
              DescriptionData["Description"] = JsonEscapeStringValue(SD.Description.text);
              DescriptionData["ShortDescription"] = JsonEscapeStringValue(SD.DescriptionShort.text);
              JData["Description"] = DescriptionData;

            JData["Cost"] =  "0";
            JData["Hide"] = SD.isHide;

      // Newtonsoft serializes the anonymous object, so its property names become the JSON keys
      // exactly as written.
      var jsonString = JsonConvert.SerializeObject(EncryptedData);
      WWWForm reqForm = new WWWForm ();
      Debug.Log(jsonString);
      // p must stay the same for the whole call: it encrypts this request and decrypts its reply
      // at 103 and 127.
      var p = CC.GetNextP();
      reqForm.AddField("e", CC.EncryptP(jsonString, p));
      reqForm.AddField ("p", p);
      // The UID goes under field "u" in client mode and "a" otherwise. Only one of the two is ever
      // added.
      if (isClient)
      {
        reqForm.AddField ("u", UID);
      }
      else
      {
        reqForm.AddField ("a", UID);
      }

      // Debug flags are added only when PrintLogs is set; otherwise the form carries no such
      // field.
      if(PrintLogs)
      {
        reqForm.AddField("DebugFlags", ServerDebugFlag);
      }
      
      WWW Result = new WWW (CurSocketURL, reqForm);
      // Suspends the coroutine until the WWW request finishes, whether it succeeds or fails.
      yield return Result;
      // A transport error overwrites the shared CurErrorData and ErrorJson fields, then hands a
      // fresh ErrorJson to result. No decryption is attempted in this case.
      if (!string.IsNullOrEmpty (Result.error))
      {
        CurErrorData.Status = "Failed";
        CurErrorData.Message = Result.error;
        ErrorJson = new JsonData();
        ErrorJson["Status"] = "Failed";
        ErrorJson["Message"] = Result.error; 
        result(ErrorJson);
      }
      else
      {
      // ex records whether the decrypt probe below failed, which gates the parsing step. Only a
      // CryptographicException is caught; other exceptions leave the coroutine.
      CryptographicException ex = null;
      
      try
      {
          // Decrypts once only to log the text and test that decryption works. The text is
          // decrypted again at 127 for parsing.
          Debug.Log(WWW.UnEscapeURL(CC.DecryptP(Result.text, p)));
      }
      catch (CryptographicException e)
      {
          // When decryption fails, result gets the "Dual Login" error first, and only then is the
          // message shown. In client mode ClientMessageManager shows it; in editor mode a
          // confirmation is shown that calls LoginSystem's RestartEditorConfimation.
          Debug.Log(e);
          CurErrorData.Status = "Failed";
          CurErrorData.Message = Result.error;
          ErrorJson = new JsonData();
          ErrorJson["Status"] = "Failed";
          ErrorJson["Message"] = "Dual Login"; 
          result(ErrorJson);
          ex = e;

          if(isClient)
            ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
          else
          {
            MessageSystem.Instance.SetMessage("Dual Login");
            MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
          }
      }

      // The reply is parsed only when the probe decrypted without error. It is URL-unescaped, then
      // mapped with LitJson.
      if (ex == null)
      {
          var DataObj = LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(Result.text, p)));

          // The status check is an exact, case-sensitive string match on "Success".
          if(DataObj["Status"].ToString() == "Success")
          {
              result(DataObj);
          }
          else if(DataObj["Status"].ToString() != "Success")
          {
              Debug.Log(DataObj["Status"].ToString());
              // Only a message containing "not login" leads to a reconnect. If the reconnect
              // fails, result receives the failed server reply.
              if(DataObj["Message"].ToString().Contains("not login"))
              {

                      bool isSuccess = false;

                      yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
                      {
                          isSuccess = value;
                      }));

                      // The rerun rebuilds the whole request from SD and draws a new p. The outer
                      // coroutine waits for it before reaching Dispose.
                      if(isSuccess)
                          yield return StartCoroutine_Auto(SetSeriesInfo_Edit(SD, result));
                      else
                          result(DataObj);

              }
              else
              {
                  Debug.Log(DataObj["Status"].ToString());
                  result(DataObj);
              }
          }
      }
      }

      // Runs after every branch, including a completed rerun, so the request is released only once
      // its text has been read.
      Result.Dispose ();
  }
#endregion

#region EpisodeFunction

  /// <summary>
  /// Posts the episode with Hide "1". Its request and reply handling follows SetSeriesInfo_Edit,
  /// but the payload is built directly as a LitJson JsonData and sent as JSON text through ToJson.
  /// </summary>
  public IEnumerator SetEpisodeInfo_Edit_Hide(EpisodeData ED, Action<JsonData> result)
  {
    Debug.Log("SetEpisodeInfo_Edit_Hide");
    var EncryptedData = new JsonData();
    EncryptedData["Command"] = "SetEpisodeInfo";
    EncryptedData["UID"] = s_UID;
    EncryptedData["EID"] = ED.EID;
    EncryptedData["Volume"] = ED.Volume;
    // By default Description is the escaped episode name. When both external link fields are
    // non-empty, it is replaced at 182 by the serialized DONATE object, which carries the name as
    // Note together with the link, donate and event values.
    EncryptedData["Description"] = JsonEscapeStringValue(ED.Name.text);

    if(!string.IsNullOrEmpty(ED.ExternalLinkDescription.text) && !string.IsNullOrEmpty(ED.ExternalLinkURL.text))
    {
       var DONATE = new { Note = JsonEscapeStringValue(ED.Name.text), ExteranalLink = ED.ExteranalLink_Enable.isOn, ExternalLinkDescription = ED.ExternalLinkDescription.text, ExteranalLinkURL = ED.ExternalLinkURL.text, Toggle_Donate = ED.Toggle_Donate.isOn, EventID = ED.EventID};
      EncryptedData["Description"] = JsonConvert.SerializeObject(DONATE);
    }
    
    // DateTime.ToString() with no format uses the current culture's default pattern.
    // SetEpisodeInfo_Edit sends yyyy-MM-dd instead.
    EncryptedData["ReleaseDate"] = DateTime.UtcNow.ToString();
    // Price is taken as the raw text of the input field, with no parsing.
    EncryptedData["Price"] = ED.Price.text;
    EncryptedData["Hide"] = "1";
    EncryptedData["AuthorNote"] =ED.AuthorMurmur.text;

    WWWForm reqForm = new WWWForm ();

    var p = CC.GetNextP();

    reqForm.AddField("e", CC.EncryptP(EncryptedData.ToJson(), p));
    reqForm.AddField ("p", p);

    if (isClient)
      reqForm.AddField ("u", s_UID);
    else
      reqForm.AddField ("a", s_UID);

    if(PrintLogs)
    {
      reqForm.AddField("DebugFlags", ServerDebugFlag);
    }

    // Logs the plain JSON payload, not the encrypted form value.
    Debug.Log(EncryptedData.ToJson());
    
    WWW Result = new WWW (CurSocketURL, reqForm);
    yield return Result;

    if (!string.IsNullOrEmpty (Result.error))
    {
      CurErrorData.Status = "Failed";
      CurErrorData.Message = Result.error;

      ErrorJson = new JsonData();
      ErrorJson["Status"] = "Failed";
      ErrorJson["Message"] = Result.error;
      result(ErrorJson);
    }
    else
    {
    // Uses the same decrypt probe and "Dual Login" handling as SetSeriesInfo_Edit.
    CryptographicException ex = null;
      
      try
      {
          Debug.Log(WWW.UnEscapeURL(CC.DecryptP(Result.text, p)));
      }
      catch (CryptographicException e)
      {
          Debug.Log(e);
          CurErrorData.Status = "Failed";
          CurErrorData.Message = Result.error;
          ErrorJson = new JsonData();
          ErrorJson["Status"] = "Failed";
          ErrorJson["Message"] = "Dual Login"; 
          result(ErrorJson);
          ex = e;

          if(isClient)
            ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
          else
          {
            MessageSystem.Instance.SetMessage("Dual Login");
            MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
          }
      }

      if (ex == null)
      {
        // Decrypts a second time with the same p; only this copy is parsed.
        var DataObj =  LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(Result.text, p)));

        if(DataObj["Status"].ToString() == "Success")
        {
            result(DataObj);
        }
        else if(DataObj["Status"].ToString() != "Success")
        {
            Debug.Log(DataObj["Status"].ToString());
            if(DataObj["Message"].ToString().Contains("not login"))
            {

                    bool isSuccess = false;

                    yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
                    {
                        isSuccess = value;
                    }));

                    // The rerun reads ED's UI fields again, so text edited during the reconnect is
                    // what gets sent.
                    if(isSuccess)
                        yield return StartCoroutine_Auto(SetEpisodeInfo_Edit_Hide(ED, result));
                    else
                        result(DataObj);

            }
            else
            {
                Debug.Log(DataObj["Status"].ToString());
                result(DataObj);
            }
        }
      }
    }

    Result.Dispose ();
  }
#endregion

#region EpisodeFunction

  /// <summary>
  /// Posts the episode with Hide "0". Publish chooses the release date: true sends today's UTC
  /// date, false sends ED.ReleaseDate. Both use the year-month-day form with dashes.
  /// </summary>
  public IEnumerator SetEpisodeInfo_Edit(EpisodeData ED, Action<JsonData> result, bool Publish)
  {
    Debug.Log("SetEpisodeInfo_Edit EID : " + ED.EID);
    var EncryptedData = new JsonData();
    EncryptedData["Command"] = "SetEpisodeInfo";
    EncryptedData["UID"] = s_UID;
    EncryptedData["EID"] = ED.EID;
    EncryptedData["Volume"] = ED.Volume;
    EncryptedData["Description"] = JsonEscapeStringValue(ED.Name.text);
    if(!string.IsNullOrEmpty(ED.ExternalLinkDescription.text) && !string.IsNullOrEmpty(ED.ExternalLinkURL.text))
    {
       var DONATE = new { Note = JsonEscapeStringValue(ED.Name.text), ExteranalLink = ED.ExteranalLink_Enable.isOn, ExternalLinkDescription = ED.ExternalLinkDescription.text, ExteranalLinkURL = ED.ExternalLinkURL.text, Toggle_Donate = ED.Toggle_Donate.isOn, EventID = ED.EventID};
      EncryptedData["Description"] = JsonConvert.SerializeObject(DONATE);
    }

    if(Publish)
      EncryptedData["ReleaseDate"] = string.Format("{0:yyyy-MM-dd}", DateTime.UtcNow);
    else
      EncryptedData["ReleaseDate"] = string.Format("{0:yyyy-MM-dd}", ED.ReleaseDate);

    EncryptedData["Price"] = ED.Price.text;
    EncryptedData["Hide"] = "0";
    EncryptedData["AuthorNote"] = ED.AuthorMurmur.text;

    // The top-level external link fields are added only outside client mode, and only when
    // ProjectManager.PM.UserClass is neither "R" nor "C". The description text is escaped here,
    // while the URL is sent raw.
    if(!isClient && (ProjectManager.PM.UserClass != "R" && ProjectManager.PM.UserClass != "C"))
    {
      EncryptedData["ExternalLinkDescription"] = JsonEscapeStringValue(ED.ExternalLinkDescription.text); 
      EncryptedData["ExternalLinkURL"] = ED.ExternalLinkURL.text;
    }

    WWWForm reqForm = new WWWForm ();

    var p = CC.GetNextP();

    reqForm.AddField("e", CC.EncryptP(EncryptedData.ToJson(), p));
    reqForm.AddField ("p", p);

    if (isClient)
      reqForm.AddField ("u", s_UID);
    else
      reqForm.AddField ("a", s_UID);
    
    if(PrintLogs)
    {
      reqForm.AddField("DebugFlags", ServerDebugFlag);
    }

    // Logs the payload as plain JSON before encryption.
    Debug.Log(EncryptedData.ToJson());

    WWW Result = new WWW (CurSocketURL, reqForm);
    yield return Result;

    if (!string.IsNullOrEmpty (Result.error))
    {
      CurErrorData.Status = "Failed";
      CurErrorData.Message = Result.error;

      ErrorJson = new JsonData();
      ErrorJson["Status"] = "Failed";
      ErrorJson["Message"] = Result.error;
      result(ErrorJson);
    }
    else
    {
    // Decrypt failure and reconnect follow the same path as the other coroutines in this class.
    CryptographicException ex = null;
      
      try
      {
          Debug.Log(WWW.UnEscapeURL(CC.DecryptP(Result.text, p)));
      }
      catch (CryptographicException e)
      {
          Debug.Log(e);
          CurErrorData.Status = "Failed";
          CurErrorData.Message = Result.error;
          ErrorJson = new JsonData();
          ErrorJson["Status"] = "Failed";
          ErrorJson["Message"] = "Dual Login"; 
          result(ErrorJson);
          ex = e;

          if(isClient)
            ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
          else
          {
            MessageSystem.Instance.SetMessage("Dual Login");
            MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
          }
      }

      if (ex == null)
      {
        var DataObj =  LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(Result.text, p)));

        if(DataObj["Status"].ToString() == "Success")
        {
            result(DataObj);
        }
        else if(DataObj["Status"].ToString() != "Success")
        {
            Debug.Log(DataObj["Status"].ToString());
            if(DataObj["Message"].ToString().Contains("not login"))
            {

                    bool isSuccess = false;

                    yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
                    {
                        isSuccess = value;
                    }));

                    // Publish is passed on to the rerun, so the choice of release date is kept.
                    if(isSuccess)
                        yield return StartCoroutine_Auto(SetEpisodeInfo_Edit(ED, result, Publish));
                    else
                        result(DataObj);

            }
            else
            {
                Debug.Log(DataObj["Status"].ToString());
                result(DataObj);
            }
        }
      }
    }
    // Disposes the request once the branches, or the nested rerun, have finished.
    Result.Dispose ();
  }
  #endregion

#region EpisodeFunction

  /// <summary>
  /// Creates an episode rather than editing one. No EID is sent; the SID of ED.StoryBelongs
  /// identifies the series. Price is always "0" and Hide is always "1". Its DONATE object omits
  /// Toggle_Donate and EventID.
  /// </summary>
  public IEnumerator SetEpisodeInfo_Create(EpisodeData ED, Action<JsonData> result)
  {
    Debug.Log("SetEpisodeInfo_Create");
    var EncryptedData = new JsonData();
    EncryptedData["Command"] = "SetEpisodeInfo";
    EncryptedData["UID"] = s_UID;
    EncryptedData["SID"] = ED.StoryBelongs.SID;
    // The next volume number comes from the story's current episode count. For example, an
    // EpsodeCount of 3 gives Volume 4. A rerun reads the count again.
    EncryptedData["Volume"] =  ED.StoryBelongs.EpsodeCount + 1;

    EncryptedData["Description"] = JsonEscapeStringValue(ED.Name.text);
    if(!string.IsNullOrEmpty(ED.ExternalLinkDescription.text) && !string.IsNullOrEmpty(ED.ExternalLinkURL.text))
    {
       var DONATE = new { Note = JsonEscapeStringValue(ED.Name.text), ExteranalLink = ED.ExteranalLink_Enable.isOn, ExternalLinkDescription = ED.ExternalLinkDescription.text, ExteranalLinkURL = ED.ExternalLinkURL.text};
      EncryptedData["Description"] = JsonConvert.SerializeObject(DONATE);
    }

    // Uses the culture-dependent default date string, as SetEpisodeInfo_Edit_Hide does.
    EncryptedData["ReleaseDate"] = DateTime.UtcNow.ToString();
    EncryptedData["Price"] = "0";
    EncryptedData["Hide"] = "1";
    EncryptedData["AuthorNote"] = ED.AuthorMurmur.text;

    WWWForm reqForm = new WWWForm ();

    var p = CC.GetNextP();

    reqForm.AddField("e", CC.EncryptP(EncryptedData.ToJson(), p));
    reqForm.AddField ("p", p);

    if (isClient)
      reqForm.AddField ("u", s_UID);
    else
    {
      reqForm.AddField ("a", s_UID);
    }

    
    if(PrintLogs)
    {
      reqForm.AddField("DebugFlags", ServerDebugFlag);
    }

    Debug.Log(EncryptedData.ToJson());

    WWW Result = new WWW (CurSocketURL, reqForm);
    yield return Result;

    if (!string.IsNullOrEmpty (Result.error))
    {
      CurErrorData.Status = "Failed";
      CurErrorData.Message = Result.error;

      ErrorJson = new JsonData();
      ErrorJson["Status"] = "Failed";
      ErrorJson["Message"] = Result.error;
      result(ErrorJson);
    }
    else
    {
    // Uses the same decrypt probe as above; a CryptographicException leads to the "Dual Login"
    // result.
    CryptographicException ex = null;
      
      try
      {
          Debug.Log(WWW.UnEscapeURL(CC.DecryptP(Result.text, p)));
      }
      catch (CryptographicException e)
      {
          Debug.Log(e);
          CurErrorData.Status = "Failed";
          CurErrorData.Message = Result.error;
          ErrorJson = new JsonData();
          ErrorJson["Status"] = "Failed";
          ErrorJson["Message"] = "Dual Login"; 
          result(ErrorJson);
          ex = e;

          if(isClient)
            ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
          else
          {
            MessageSystem.Instance.SetMessage("Dual Login");
            MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
          }
      }

      if (ex == null)
      {
        var DataObj =  LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(Result.text, p)));

        if(DataObj["Status"].ToString() == "Success")
        {
            result(DataObj);
        }
        else if(DataObj["Status"].ToString() != "Success")
        {
            Debug.Log(DataObj["Status"].ToString());
            if(DataObj["Message"].ToString().Contains("not login"))
            {

                    bool isSuccess = false;

                    yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
                    {
                        isSuccess = value;
                    }));

                    // The rerun repeats the creation request in full, with a newly drawn p.
                    if(isSuccess)
                        yield return StartCoroutine_Auto(SetEpisodeInfo_Create(ED, result));
                    else
                        result(DataObj);

            }
            else
            {
                Debug.Log(DataObj["Status"].ToString());
                result(DataObj);
            }
        }
      }
    }

    // Runs after the reply or the rerun has been handled, ending the request's lifetime.
    Result.Dispose ();
  }

   #endregion
}
