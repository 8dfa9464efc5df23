/*
 * Sends the current user's requests to a remote server and reports each reply through a result
 * callback rather than a return value: flag queries (unfiltered, by SID, or by Type), the upload
 * gateway, language data, and an author portrait upload and download. Each request is a coroutine
 * that builds a JsonData command, encrypts it with a value from CC.GetNextP, posts it as fields
 * "e" and "p", and yields until the WWW completes. The identity field is "u" or "a" depending on
 * isClient. The flag queries share one pattern: a transport error or a failed decryption becomes a
 * Failed JsonData, and a "not login" reply leads to SignIn_Reconnect and then a rerun of the same
 * method. Failures write the shared CurErrorData and ErrorJson fields, and the coroutines must be
 * run with StartCoroutine because they nest further coroutines that way.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using LitJson;
using System;
using System.IO;

public partial class ComicServer : MonoBehaviour {

	//向ComicData1.2伺服器進行連線，取得
	public IEnumerator GetFlag(Action<JsonData> result){


		// Asks for the signed-in user's flags with UID set to s_UID and AID, SID and EID sent as
		// empty strings, so no single item is targeted. On success result gets the parsed reply;
		// on a transport error or a failed decryption it gets a built Failed object instead.
		JsonData data = new JsonData ();
		data ["Command"] = "GetFlag";
		data ["UID"] = s_UID;
		data ["AID"] = string.Empty;
		data ["SID"] = string.Empty;
		data ["EID"] = string.Empty;


		WWWForm form = new WWWForm ();
		// P is taken once and kept for the whole exchange: it feeds the encryption, is sent as
		// field "p", and is passed again to CC.DecryptP for the reply.
		int P = CC.GetNextP ();
		form.AddField ("e", CC.EncryptP (data.ToJson (), P));
		form.AddField ("p", P);
		// The same s_UID is sent under "u" when isClient is set and under "a" otherwise.
		if (isClient) {
			form.AddField ("u", s_UID);
		} else {
			form.AddField ("a", s_UID);
		}
		// DebugFlags is added only when PrintLogs is on, carrying ServerDebugFlag unchanged.
		if (PrintLogs) {
			form.AddField ("DebugFlags", ServerDebugFlag);
		}
		Debug.Log (data.ToJson ());

		WWW www = new WWW (CurSocketURL, form);
		yield return www;

		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();
			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;
			result (ErrorJson);


		} else {
			// Decryption is tried here only to log the plaintext, and a CryptographicException is
			// treated as a dual login. Keeping the try-catch this small leaves the yield return
			// statements below outside it, because C# does not allow yield return inside a try
			// block that has a catch clause.
			CryptographicException Exception = null;
			try {
				Debug.Log (WWW.UnEscapeURL(CC.DecryptP (www.text, P)));
			}
			catch (CryptographicException e) {
				Debug.Log (e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new JsonData ();
				ErrorJson ["Status"] = "Failed";
				ErrorJson ["Message"] = "Dual Login";
				result (ErrorJson);
				// Keeping the exception is what skips the parsing block below, so result is not
				// called a second time for this reply.
				Exception = e;

				// A client shows the error through ClientMessageManager; otherwise a confirm
				// message is shown whose confirm action is LoginSystem's RestartEditorConfimation.
				if (isClient) {
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} else {
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage ("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage (SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}

			if(Exception==null)
			{
				// The reply is decrypted again with the same P, URL-unescaped and parsed; if the
				// text is not valid JSON, JsonMapper throws, which ends the coroutine without
				// calling result.
				JsonData OutputData = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP (www.text, P)));
				if (OutputData ["Status"].ToString () == "Success") {
					result (OutputData);
				}
				//重新登錄
				else if (OutputData ["Status"].ToString () != "Success") {
					Debug.Log (OutputData ["Status"].ToString ());
					// Only a Message containing "not login" starts a sign-in retry; any other
					// failed status is handed straight to result.
					if (OutputData ["Message"].ToString ().Contains ("not login")) {
						bool reconnect = false;
						// reconnect stays false unless SignIn_Reconnect's callback sets it before
						// that coroutine finishes, and waiting on it here makes sure the value is
						// read only afterwards.
						yield return StartCoroutine (SignIn_Reconnect ((value) => {
							reconnect = value;
						}));
						// If the sign-in fails, result gets the failed reply.
						if (reconnect == true) {
							// After a successful sign-in the whole request is rebuilt with a new P
							// and the current s_UID, and that nested run delivers the result;
							// another "not login" reply would start another nested round.
							yield return StartCoroutine (GetFlag (result));

						}
						else
							result (OutputData);
					} else {
						Debug.Log (OutputData ["Status"].ToString ());
						result (OutputData);

					}
				}
			}
		}
		// Disposal happens on every path that reaches the end, including after a nested retry or a
		// dual-login error.
		www.Dispose ();
	}
	public IEnumerator GetFlag_SID(string TargetSID,Action<JsonData> result){
		
		// Works like GetFlag, but UID and SID are sent as JSON numbers, so s_UID and TargetSID
		// must be decimal integer strings: "42" goes out as 42, while an empty string makes
		// int.Parse throw FormatException before any request is sent. AID and EID are not sent at
		// all.
		JsonData data = new JsonData ();
		data ["UID"] = int.Parse(s_UID);
		data ["Command"] = "GetFlag";
		data ["SID"] = int.Parse(TargetSID);


		WWWForm form = new WWWForm ();
		int P = CC.GetNextP ();
		form.AddField ("e", CC.EncryptP (data.ToJson (), P));
		form.AddField ("p", P);
		if (isClient) {
			form.AddField ("u", s_UID);
		} else {
			form.AddField ("a", s_UID);
		}
		if (PrintLogs) {
			form.AddField ("DebugFlags", ServerDebugFlag);
		}
		Debug.Log (data.ToJson ());
		
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();
			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;
			result (ErrorJson);
			
			
		} else {
			CryptographicException Exception = null;
			try {
				Debug.Log (WWW.UnEscapeURL(CC.DecryptP (www.text, P)));
			}
			catch (CryptographicException e) {
				Debug.Log (e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new JsonData ();
				ErrorJson ["Status"] = "Failed";
				ErrorJson ["Message"] = "Dual Login";
				result (ErrorJson);
				Exception = e;
				
				if (isClient) {
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} else {
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage ("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage (SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if(Exception==null)
			{
				// The plaintext is logged with the UID and SID in front, which decrypts the reply
				// once more just for this message.
				Debug.Log ("GetFlag_SID : "+s_UID+":"+TargetSID+WWW.UnEscapeURL(CC.DecryptP (www.text, P)));
				JsonData OutputData = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP (www.text, P)));
				if (OutputData ["Status"].ToString () == "Success") {
					result (OutputData);
				}
				//重新登錄
				else if (OutputData ["Status"].ToString () != "Success") {
					Debug.Log (OutputData ["Status"].ToString ());
					if (OutputData ["Message"].ToString ().Contains ("not login")) {
						bool reconnect = false;
						yield return StartCoroutine (SignIn_Reconnect ((value) => {
							reconnect = value;
						}));
						if (reconnect == true) {
							// The retry passes the same TargetSID, so both values are parsed again
							// on the rerun.
							yield return StartCoroutine (GetFlag_SID(TargetSID,result));
							
						}
						else
							result (OutputData);
					} else {
						Debug.Log (OutputData ["Status"].ToString ());
						result (OutputData);
						
					}
				}
			}
		}
		www.Dispose ();
	}
	public IEnumerator GetFlagType_Author(Action<JsonData> result){
		// Asks for flags of Type "Author", sending only Command, UID and Type. Error handling,
		// dual-login detection and the "not login" retry follow GetFlag, with the retry calling
		// this method again.
		JsonData data = new JsonData ();
		data ["Command"] = "GetFlag";
		data ["UID"] = s_UID;
		data ["Type"] = "Author";
		WWWForm form = new WWWForm ();
		int P = CC.GetNextP ();
		form.AddField ("e", CC.EncryptP (data.ToJson (), P));
		form.AddField ("p", P);
		if (isClient) {
			form.AddField ("u", s_UID);
		} else {
			form.AddField ("a", s_UID);
		}
		if (PrintLogs) {
			form.AddField ("DebugFlags", ServerDebugFlag);
		}
		Debug.Log (data.ToJson ());
		
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();
			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;
			result (ErrorJson);
			
			
		} else {
			CryptographicException Exception = null;
			try {
				Debug.Log (WWW.UnEscapeURL(CC.DecryptP (www.text, P)));
			}
			catch (CryptographicException e) {
				Debug.Log (e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new JsonData ();
				ErrorJson ["Status"] = "Failed";
				ErrorJson ["Message"] = "Dual Login";
				result (ErrorJson);
				Exception = e;
				
				if (isClient) {
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} else {
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage ("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage (SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if(Exception==null)
			{
				JsonData OutputData = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP (www.text, P)));
				if (OutputData ["Status"].ToString () == "Success") {
					result (OutputData);
				}
				//重新登錄
				else if (OutputData ["Status"].ToString () != "Success") {
					Debug.Log (OutputData ["Status"].ToString ());
					if (OutputData ["Message"].ToString ().Contains ("not login")) {
						bool reconnect = false;
						yield return StartCoroutine (SignIn_Reconnect ((value) => {
							reconnect = value;
						}));
						if (reconnect == true) {
							yield return StartCoroutine (GetFlagType_Author (result));
							
						}
						else
							result (OutputData);
					} else {
						Debug.Log (OutputData ["Status"].ToString ());
						result (OutputData);
						
					}
				}
			}
		}
		www.Dispose ();
	}

	public IEnumerator GetFlagType_Series(Action<JsonData> result){
		// Same exchange as GetFlagType_Author with Type "Series"; a successful sign-in reruns this
		// method.
		JsonData data = new JsonData ();
		data ["Command"] = "GetFlag";
		data ["UID"] = s_UID;
		data ["Type"] = "Series";
		WWWForm form = new WWWForm ();
		int P = CC.GetNextP ();
		form.AddField ("e", CC.EncryptP (data.ToJson (), P));
		form.AddField ("p", P);
		if (isClient) {
			form.AddField ("u", s_UID);
		} else {
			form.AddField ("a", s_UID);
		}
		if (PrintLogs) {
			form.AddField ("DebugFlags", ServerDebugFlag);
		}
		Debug.Log (data.ToJson ());
		
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();
			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;
			result (ErrorJson);
			
			
		} else {
			CryptographicException Exception = null;
			try {
				Debug.Log (WWW.UnEscapeURL(CC.DecryptP (www.text, P)));
			}
			catch (CryptographicException e) {
				Debug.Log (e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new JsonData ();
				ErrorJson ["Status"] = "Failed";
				ErrorJson ["Message"] = "Dual Login";
				result (ErrorJson);
				Exception = e;
				
				if (isClient) {
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} else {
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage ("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage (SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if(Exception==null)
			{
				JsonData OutputData = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP (www.text, P)));
				if (OutputData ["Status"].ToString () == "Success") {
					result (OutputData);
				}
				//重新登錄
				else if (OutputData ["Status"].ToString () != "Success") {
					Debug.Log (OutputData ["Status"].ToString ());
					if (OutputData ["Message"].ToString ().Contains ("not login")) {
						bool reconnect = false;
						yield return StartCoroutine (SignIn_Reconnect ((value) => {
							reconnect = value;
						}));
						if (reconnect == true) {
							yield return StartCoroutine (GetFlagType_Series (result));
							
						}
						else
							result (OutputData);
					} else {
						Debug.Log (OutputData ["Status"].ToString ());
						result (OutputData);
						
					}
				}
			}
		}
		www.Dispose ();

	}
	public IEnumerator GetFlagType_Comment(string targetEID,Action<JsonData> result){
		
		// Asks for Comment flags of one episode, sending targetEID as a string together with a
		// fixed Format value; a retry after sign-in reuses the same targetEID.
		JsonData data = new JsonData ();
		data ["Command"] = "GetFlag";
		data ["UID"] = s_UID;
		data ["EID"] = targetEID;
		data ["Type"] = "Comment";
		data ["Format"] = "0x01";


		WWWForm form = new WWWForm ();
		int P = CC.GetNextP ();
		form.AddField ("e", CC.EncryptP (data.ToJson (), P));
		form.AddField ("p", P);
		
		if (isClient) {
			form.AddField ("u", s_UID);
		} else {
			form.AddField ("a", s_UID);
		}
		if (PrintLogs) {
			form.AddField ("DebugFlags", ServerDebugFlag);
		}
		Debug.Log (data.ToJson ());
		
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();
			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;
			result (ErrorJson);
			
			
		} else {
			CryptographicException Exception = null;
			try {
				Debug.Log (WWW.UnEscapeURL(CC.DecryptP (www.text, P)));
			}
			catch (CryptographicException e) {
				Debug.Log (e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new JsonData ();
				ErrorJson ["Status"] = "Failed";
				ErrorJson ["Message"] = "Dual Login";
				result (ErrorJson);
				Exception = e;
				
				if (isClient) {
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} else {
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage ("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage (SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if(Exception==null)
			{
				JsonData OutputData = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP (www.text, P)));
				if (OutputData ["Status"].ToString () == "Success") {
					result (OutputData);
				}
				//重新登錄
				else if (OutputData ["Status"].ToString () != "Success") {
					Debug.Log (OutputData ["Status"].ToString ());
					if (OutputData ["Message"].ToString ().Contains ("not login")) {
						bool reconnect = false;
						yield return StartCoroutine (SignIn_Reconnect ((value) => {
							reconnect = value;
						}));
						if (reconnect == true) {
							yield return StartCoroutine (GetFlagType_Comment (targetEID,result));
							
						}
						else
							result (OutputData);
					} else {
						Debug.Log (OutputData ["Status"].ToString ());
						result (OutputData);
						
					}
				}
			}
		}
		www.Dispose ();
	}
	public IEnumerator GetFlagType_Episode(Action<JsonData> result){
		// Same exchange as GetFlagType_Author with Type "Episode"; a successful sign-in reruns
		// this method.
		JsonData data = new JsonData ();
		data ["Command"] = "GetFlag";
		data ["UID"] = s_UID;
		data ["Type"] = "Episode";
		WWWForm form = new WWWForm ();
		int P = CC.GetNextP ();
		form.AddField ("e", CC.EncryptP (data.ToJson (), P));
		form.AddField ("p", P);
		if (isClient) {
			form.AddField ("u", s_UID);
		} else {
			form.AddField ("a", s_UID);
		}
		if (PrintLogs) {
			form.AddField ("DebugFlags", ServerDebugFlag);
		}
		Debug.Log (data.ToJson ());
		
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();
			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;
			result (ErrorJson);
			
			
		} else {
			CryptographicException Exception = null;
			try {
				Debug.Log (WWW.UnEscapeURL(CC.DecryptP (www.text, P)));
			}
			catch (CryptographicException e) {
				Debug.Log (e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new JsonData ();
				ErrorJson ["Status"] = "Failed";
				ErrorJson ["Message"] = "Dual Login";
				result (ErrorJson);
				Exception = e;
				
				if (isClient) {
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} else {
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage ("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage (SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if(Exception==null)
			{
				JsonData OutputData = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP (www.text, P)));
				if (OutputData ["Status"].ToString () == "Success") {
					result (OutputData);
				}
				//重新登錄
				else if (OutputData ["Status"].ToString () != "Success") {
					Debug.Log (OutputData ["Status"].ToString ());
					if (OutputData ["Message"].ToString ().Contains ("not login")) {
						bool reconnect = false;
						yield return StartCoroutine (SignIn_Reconnect ((value) => {
							reconnect = value;
						}));
						if (reconnect == true) {
							yield return StartCoroutine (GetFlagType_Episode (result));
							
						}
						else
							result (OutputData);
					} else {
						Debug.Log (OutputData ["Status"].ToString ());
						result (OutputData);
						
					}
				}
			}
		}
		www.Dispose ();
	}
	public IEnumerator GetUploadGateway(Action<JsonData> result){
		// Requests the upload gateway. Unlike the flag requests, the reply is never decrypted,
		// only URL-unescaped and parsed, and there is no dual-login check and no sign-in retry.
		JsonData data = new JsonData ();
		data ["Command"] = "GetGateway";
		data ["Type"] = "UploadGateway";
		// With no s_UID, both the JSON UID and the identity field are "0", and the identity field
		// still follows isClient.
		if (string.IsNullOrEmpty (s_UID)) {

			data ["UID"] = "0";
			WWWForm form = new WWWForm ();

			int P = CC.GetNextP ();
			form.AddField ("e", CC.EncryptP (data.ToJson (), P));
			form.AddField ("p", P);
			if (isClient) {
				form.AddField ("u", "0");
			} else {
				form.AddField ("a", "0");
			}
			if (PrintLogs) {
				form.AddField ("DebugFlags", ServerDebugFlag);
			}
			Debug.Log (data.ToJson ());
			
			WWW www = new WWW (CurSocketURL, form);
			yield return www;
			Debug.Log (www.text);
			if (string.IsNullOrEmpty (www.error)) {
				// The reply is handed to result whatever its Status; a body that is not valid JSON
				// makes JsonMapper throw, so result is not called.
				JsonData OutputData = JsonMapper.ToObject (WWW.UnEscapeURL (www.text));
				result (OutputData);
			} else {
				Debug.LogWarning ("GetUploadGateway : ERROR : " + www.error);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new JsonData ();
				ErrorJson ["Status"] = "Failed";
				ErrorJson ["Message"] = www.error;
				result (ErrorJson);
			}



			www.Dispose ();
		} else {

			// With a UID set, the plain JSON is also posted under "json" next to the encrypted
			// copy, and the identity field is "u" with "0" whatever isClient says.
			data ["UID"] = s_UID;
			WWWForm form = new WWWForm ();
			form.AddField ("json", data.ToJson ());
			int P = CC.GetNextP ();
			form.AddField ("e", CC.EncryptP (data.ToJson (), P));
			form.AddField ("p", P);
			form.AddField ("u", "0");
			if (PrintLogs) {
				form.AddField ("DebugFlags", ServerDebugFlag);
			}
			Debug.Log (data.ToJson ());
			
			WWW www = new WWW (CurSocketURL, form);
			yield return www;
			Debug.Log (www.text);
			if (string.IsNullOrEmpty (www.error)) {
				JsonData OutputData = JsonMapper.ToObject (WWW.UnEscapeURL (www.text));
				result (OutputData);
			} else {
				Debug.LogWarning ("GetUploadGateway : ERROR : " + www.error);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new JsonData ();
				ErrorJson ["Status"] = "Failed";
				ErrorJson ["Message"] = www.error;
				result (ErrorJson);
			}



			www.Dispose ();
		}
	}
	public IEnumerator GetLanguage(Action<JsonData> result){
		// Fetches language data with UID "0" in the JSON while the identity field carries s_UID.
		// It decrypts and checks for a dual login like the flag requests, but has no sign-in
		// retry.
		JsonData data = new JsonData ();
		data ["Command"] = "GetLanguage";
		data ["UID"] = "0";
		WWWForm form = new WWWForm ();
		int P = CC.GetNextP ();
		form.AddField ("e", CC.EncryptP (data.ToJson (), P));
		form.AddField ("p", P);
		if (isClient) {
			form.AddField ("u", s_UID);
		} else {
			form.AddField ("a", s_UID);
		}
		if (PrintLogs) {
			form.AddField ("DebugFlags", ServerDebugFlag);
		}
		Debug.Log (data.ToJson ());
		
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		
		if (string.IsNullOrEmpty (www.error)) {
			CryptographicException Exception = null;
			try {
				Debug.LogWarning ("GetUploadGateway : " + WWW.UnEscapeURL (CC.DecryptP (www.text, P)));
				Debug.Log (WWW.UnEscapeURL(CC.DecryptP (www.text, P)));
			}
			catch (CryptographicException e) {
				Debug.Log (e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new JsonData ();
				ErrorJson ["Status"] = "Failed";
				ErrorJson ["Message"] = "Dual Login";
				result (ErrorJson);
				Exception = e;
				
				if (isClient) {
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} else {
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage ("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage (SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if(Exception==null)
			{
				// Status is not inspected, so a failed reply reaches result the same way as a
				// successful one.
				JsonData OutputData = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP (www.text, P)));
				
				result (OutputData);
			}
		} else {
			Debug.LogWarning ("GetUploadGateway : ERROR : " + www.error);
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();
			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;
			result (ErrorJson);
		}
		
		www.Dispose ();

	}
	/// <summary>
	/// 上傳新增使用者頭貼
	/// </summary>
	/// <returns>The author cover.</returns>
	/// <param name="PortraitURL">Portrait URL.</param>
	/// <param name="result">Result.</param>
	public IEnumerator UploadAuthorPortrait(string PortraitURL,Action<JsonData> result){
		string pathPrefix = "file://";
		Resources.UnloadUnusedAssets ();
		string fullURL  = pathPrefix + PortraitURL;
		var localFile = new WWW(fullURL);
		Debug.Log(localFile.url) ;
		yield return localFile;
		if(localFile.error == null)
			Debug.Log("Loaded file bytes : " + localFile.bytes.Length);
		else
		{
			Debug.Log("Open file error: "+ localFile.error);
			// If the file cannot be read, the coroutine ends here without calling result, so a
			// caller waiting on the callback hears nothing.
			yield break;
		}
		WWWForm form = new WWWForm();
		FileInfo FI = new FileInfo (PortraitURL);
		// The file part is chosen by extension: .jpg and .png go up as Cover.jpg and Cover.png,
		// while .xml and .mp3 go up under the bare name Cover. The comparison is case-sensitive,
		// so ".JPG" or any other extension attaches no file.
		if (FI.Extension == ".jpg") {
			form.AddBinaryData ("File", localFile.bytes, "Cover.jpg", "image/jpeg");

		} else if (FI.Extension == ".png") {
			form.AddBinaryData ("File", localFile.bytes, "Cover.png", "image/png");

		} else if (FI.Extension == ".xml") {
			form.AddBinaryData ("File", localFile.bytes, "Cover", "text/xml");
		}
		else if (FI.Extension == ".mp3") {
			form.AddBinaryData ("File", localFile.bytes, "Cover", "audio/mp3");
		}
		JsonData data = new JsonData ();

		data ["Location"] = s_UID;
		Debug.Log (data.ToJson ());

		int P = CC.GetNextP ();
		// The only JSON field is Location, set to s_UID, and it is encrypted with
		// CC.EncryptP_DefaultKey rather than the CC.EncryptP used for the socket requests.
		form.AddField ("e", CC.EncryptP_DefaultKey (data.ToJson (), P));
		form.AddField ("p", P);
		if (isClient) {
			form.AddField ("u", s_UID);
		} else {
			form.AddField ("a", s_UID);
		}

		// The form is posted to CurUploadGateWay rather than CurSocketURL, and DebugFlags is never
		// added.
		WWW www = new WWW (CurUploadGateWay, form);
		Debug.Log (CurUploadGateWay);
		yield return www;
		Debug.Log("UploadAuthorCover :" + www.text);
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();
			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;
			result (ErrorJson);
		} else {
			// The upload reply is parsed directly, with no decryption or URL-unescaping.
			JsonData OutputData = JsonMapper.ToObject (www.text);
			result (OutputData);
		}
		
		Debug.Log("Upload :" + www.text);
		www.Dispose ();
	}
	/// <summary>
	/// 向WEB Server 取系列作(伺服器端修改修改)圖，如果伺服器改正，則會回傳作者大頭貼。
	/// </summary>
	public IEnumerator GetAuthorPortrait(string cAID , Action<UnityEngine.Texture2D> result){

		// Fetches the cover image for cAID and hands result a Texture2D, or LoadCoverFailed when
		// the request reports an error.
		Resources.UnloadUnusedAssets ();
		string Location = cAID+"/Cover.jpg";
		JsonData data = new JsonData();
		// Without a download gateway the image comes straight from CurFileURL, with a random p
		// query value so that each request uses a different URL, for example
		// "/Bookcase/12/Cover.jpg?p=0.734".
		if(string.IsNullOrEmpty(CurDownloadGateWay))
		{
			Location = "/Bookcase/"+cAID+"/Cover.jpg?p="+UnityEngine.Random.value.ToString();
			Debug.Log(Location);
			WWW www = new WWW(CurFileURL+Location);

			yield return www;
			if (!string.IsNullOrEmpty (www.error)) {

				result (LoadCoverFailed);
			} else {

				// The 8x8 size is only a starting value, because LoadImageIntoTexture resizes the
				// texture to the dimensions of the downloaded image.
				Texture2D T = new Texture2D (8, 8, TextureFormat.RGB24, false);
				www.LoadImageIntoTexture (T);
				result (T);
				
			}
			www.Dispose ();
		}
		else
		{
			// With a gateway, only the relative path "<cAID>/Cover.jpg" is sent, encrypted with
			// the default-key variant, and the response body is loaded as the image.
			data["Location"] = Location;
			Debug.Log(Location);
			WWWForm form = new WWWForm();
			int P = CC.GetNextP ();
			string En = CC.EncryptP_DefaultKey(data.ToJson(),P);
			form.AddField("e",En);
			form.AddField("p",P);
			
			
			
			WWW www = new WWW(CurDownloadGateWay, form);
			yield return www;
			if (!string.IsNullOrEmpty (www.error)) {

				result (LoadCoverFailed);
			} else {

				Texture2D T = new Texture2D (8, 8, TextureFormat.RGB24, false);
				www.LoadImageIntoTexture (T);
				result (T);

			}
			www.Dispose();
		}





	}

}
