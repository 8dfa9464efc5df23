/*
 * Sends SetFlag commands for a series (keyed by SID) or an episode (keyed by EID) and reports the
 * server's decoded reply. Each coroutine puts Command, UID from s_UID, the id and one flag field
 * into a JsonData body, encrypts it with CC.EncryptP under the number from CC.GetNextP, posts it
 * to CurSocketURL, then decrypts the reply with that same number and parses it. Transport errors
 * and failed decryption overwrite the shared CurErrorData and ErrorJson fields, and a decrypt
 * failure also raises a "Dual Login" message whose form depends on isClient. When the reply's
 * Message contains "not login", the coroutine waits for SignIn_Reconnect and, if it reports true,
 * starts itself again with the same arguments. Overloads that take an Action<JsonData> pass each
 * of these outcomes to it, while the others only log and set the shared fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Reflection.Emit;
public partial class ComicServer : MonoBehaviour {

	/// <summary>
	/// Posts SetFlag with Favorite set for series mSID. The reply goes to result, also when
	/// sign-in is lost and the reconnect fails.
	/// </summary>
	public IEnumerator SetFlag_Series_Favorite(string mSID,Action<JsonData> result)
	{
		// The body carries exactly one flag field next to Command, UID and SID, so the server sees
		// only the Favorite change in this request.
		JsonData JD 				= new JsonData();
		JD ["Command"]				= "SetFlag";
		
		// s_UID is sent twice: inside the encrypted body, and again as a plain form field below.
		JD ["UID"]					= s_UID;
		JD ["SID"]					= mSID;
		JD ["Favorite"]				= "1";
		WWWForm form				= new WWWForm();
		// P is used for both encryption and decryption in this call. The reply is decrypted with
		// this local P, so every retry draws a new P and builds a new form.
		int P						= CC.GetNextP();
		form.AddField("e",			CC.EncryptP(JD.ToJson(),P));
		form.AddField("p",			P);
		
		// The field name depends on isClient but the value does not: with isClient true the form
		// gets u=s_UID, otherwise a=s_UID.
		if (isClient){
			form.AddField("u", s_UID);
		}else{
			form.AddField("a", s_UID);
		}
		// DebugFlags is added only when PrintLogs is set, so normal requests carry only e, p and u
		// or a.
		if (PrintLogs){
			form.AddField("DebugFlags",ServerDebugFlag);
		}
		Debug.Log(JD.ToJson());
		// Passing a WWWForm makes WWW send a POST to CurSocketURL.
		WWW www 		= new WWW (CurSocketURL,form);
		// The coroutine pauses here until the request finishes, and resumes on a later frame.
		yield return www;
		// Both a null and an empty error string count as success. Any other value skips decryption
		// and reports the transport error.
		if (www.error != null && www.error != ""){
			// These are class fields rather than locals, so each failing call of these coroutines
			// overwrites what an earlier one left there.
			CurErrorData.Status		="Failed";
			CurErrorData.Message	=www.error;
			ErrorJson				=new JsonData();
			ErrorJson["Status"]		="Failed";
			ErrorJson["Message"]	=www.error;
			// The transport error is given to the caller with the same Status/Message shape that a
			// server reply has.
			result(ErrorJson);
		}else{
			// This first decryption only logs the reply. Its purpose is the catch: a
			// CryptographicException here is treated as "Dual Login" before the reply is parsed.
			try{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			}catch(System.Security.Cryptography.CryptographicException e){
				// This path hands the caller Message "Dual Login", not the exception text, which
				// only goes to the log.
				Debug.Log(e);
				CurErrorData.Status		="Failed";
				CurErrorData.Message	=www.error;
				ErrorJson				=new JsonData();
				ErrorJson["Status"]		="Failed";
				ErrorJson["Message"]	="Dual Login";
				// The callback runs before the dialog is raised, so the caller learns of the
				// failure even if the UI call below throws.
				result					(ErrorJson);
				// On the client the ErrorJson object itself goes to ClientMessageManager. In the
				// editor, MessageSystem shows the text and a confirm prompt whose handler is
				// LoginSystem.RestartEditorConfimation.
				if (isClient){
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
				// yield break skips the Dispose at the end of the method, so the request is
				// released here first.
				www.Dispose ();
				yield break;
			}
			// The reply is decrypted a second time with the same P, unescaped, and parsed by
			// LitJson's JsonMapper. The result must contain Status and Message keys for the checks
			// below.
			JsonData OutputData 	= JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));

			// Only the exact string "Success" counts as success. The whole parsed reply goes to
			// the caller, so any extra fields reach it as well.
			if (OutputData["Status"].ToString() == "Success"){
				result			(OutputData);
			}else{
				if (OutputData["Status"].ToString() != "Success"){
					Debug.Log(OutputData["Status"].ToString());
					// This is a substring test, so a reply with Status "Failed" and Message "user
					// not login" starts the reconnect path.
					if (OutputData["Message"].ToString().Contains("not login")){
						bool	reconnect = false;
						// StartCoroutine is awaited, so reconnect holds the value the lambda
						// received before the check below runs. If SignIn_Reconnect never calls
						// back, reconnect stays false.
						yield 	return StartCoroutine(SignIn_Reconnect((bool value) => {
							reconnect = value;
						}
						));
						if (reconnect){
							// The retry is a full new request with its own P, and result is passed
							// along so that the inner call answers the caller. This outer call
							// does not invoke result on that path. A retry that again gets "not
							// login" reconnects and nests again.
							yield 	return StartCoroutine_Auto(SetFlag_Series_Favorite(mSID,result));
						}
						else
							result(OutputData);
					}else{
						// Any other failure, such as a Status other than "Success" with no "not
						// login" text, goes straight to the caller without a retry.
						Debug.Log(OutputData["Status"].ToString());
						result(OutputData);
					}
				}
			}
		}
		// This runs on every path that does not leave through the yield break above, including
		// after a nested retry has finished.
		www.Dispose ();
	}
	
	/// <summary>
	/// This is the overload without a callback. It sends the same request as the two-argument
	/// SetFlag_Series_Forward, but its outcome is visible only in the logs and in
	/// CurErrorData/ErrorJson.
	/// </summary>
	public IEnumerator SetFlag_Series_Forward(string mSID)
	{
		JsonData JD 				= new JsonData();
		JD ["Command"]				= "SetFlag";
		
		JD ["UID"]					= s_UID;
		JD ["SID"]					= mSID;
		// Forward is the only flag this body sets. The value "1" is fixed, so this method has no
		// way to clear the flag.
		JD ["Forward"]				= "1";
		WWWForm form				= new WWWForm();
		int P						= CC.GetNextP();
		form.AddField("e",			CC.EncryptP(JD.ToJson(),P));
		form.AddField("p",			P);
		
		if (isClient){
			form.AddField("u", s_UID);
		}else{
			form.AddField("a", s_UID);
		}
		if (PrintLogs){
			form.AddField("DebugFlags",ServerDebugFlag);
		}
		Debug.Log(JD.ToJson());
		WWW www 		= new WWW (CurSocketURL,form);
		yield return www;
		// A transport error is not passed anywhere else. Callers of this overload can only inspect
		// CurErrorData afterwards.
		if (www.error != null && www.error != ""){
			CurErrorData.Status		="Failed";
			CurErrorData.Message	=www.error;
			ErrorJson				=new JsonData();
			ErrorJson["Status"]		="Failed";
			ErrorJson["Message"]	=www.error;
		}else{
			try{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			}catch(System.Security.Cryptography.CryptographicException e){
				Debug.Log(e);
				CurErrorData.Status		="Failed";
				CurErrorData.Message	=www.error;
				ErrorJson				=new JsonData();
				ErrorJson["Status"]		="Failed";
				// The "Dual Login" dialog is still raised even though no callback exists to
				// receive ErrorJson.
				ErrorJson["Message"]	="Dual Login";

				if (isClient){
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
				www.Dispose ();
				yield break;
			}
			JsonData OutputData 	= JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			
			// Success needs no action in this overload, so the branch is empty.
			if (OutputData["Status"].ToString() == "Success"){
			}else{
				if (OutputData["Status"].ToString() != "Success"){
					Debug.Log(OutputData["Status"].ToString());
					if (OutputData["Message"].ToString().Contains("not login")){
						bool	reconnect = false;
						yield 	return StartCoroutine(SignIn_Reconnect((bool value) => {
							reconnect = value;
						}
						));
						if (reconnect){
							// The retry re-enters this callback-free overload, so the reconnected
							// attempt also reports nothing back.
							yield 	return StartCoroutine_Auto(SetFlag_Series_Forward(mSID));
						}
					}else{
						Debug.Log(OutputData["Status"].ToString());
					}
				}
			}
		}
		www.Dispose ();
	}

	/// <summary>
	/// This is the callback overload of SetFlag_Series_Forward. It builds the same body as the
	/// overload above, and its retry keeps passing result on.
	/// </summary>
	public IEnumerator SetFlag_Series_Forward(string mSID,Action<JsonData> result)
	{
		JsonData JD 				= new JsonData();
		JD ["Command"]				= "SetFlag";
		
		JD ["UID"]					= s_UID;
		JD ["SID"]					= mSID;
		JD ["Forward"]				= "1";
		WWWForm form				= new WWWForm();
		int P						= CC.GetNextP();
		form.AddField("e",			CC.EncryptP(JD.ToJson(),P));
		form.AddField("p",			P);
		
		if (isClient){
			form.AddField("u", s_UID);
		}else{
			form.AddField("a", s_UID);
		}
		if (PrintLogs){
			form.AddField("DebugFlags",ServerDebugFlag);
		}
		Debug.Log(JD.ToJson());
		WWW www 		= new WWW (CurSocketURL,form);
		yield return www;
		if (www.error != null && www.error != ""){
			CurErrorData.Status		="Failed";
			CurErrorData.Message	=www.error;
			ErrorJson				=new JsonData();
			ErrorJson["Status"]		="Failed";
			ErrorJson["Message"]	=www.error;
			result(ErrorJson);
		}else{
			try{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			}catch(System.Security.Cryptography.CryptographicException e){
				Debug.Log(e);
				CurErrorData.Status		="Failed";
				CurErrorData.Message	=www.error;
				ErrorJson				=new JsonData();
				ErrorJson["Status"]		="Failed";
				ErrorJson["Message"]	="Dual Login";
				result					(ErrorJson);
				if (isClient){
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
				www.Dispose ();
				yield break;
			}
			JsonData OutputData 	= JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			
			if (OutputData["Status"].ToString() == "Success"){
				result			(OutputData);
			}else{
				if (OutputData["Status"].ToString() != "Success"){
					Debug.Log(OutputData["Status"].ToString());
					if (OutputData["Message"].ToString().Contains("not login")){
						bool	reconnect = false;
						yield 	return StartCoroutine(SignIn_Reconnect((bool value) => {
							reconnect = value;
						}
						));
						if (reconnect){
							// If reconnect is false, the original "not login" reply goes to result
							// rather than a new error object.
							yield 	return StartCoroutine_Auto(SetFlag_Series_Forward(mSID,result));
						}
						else
							result(OutputData);
					}else{
						Debug.Log(OutputData["Status"].ToString());
						result		(OutputData);
					}
				}
			}
		}
		www.Dispose ();
	}

	/// <summary>
	/// Marks series mSID as subscribed by sending Subscribe "1". The flow and reply handling match
	/// SetFlag_Series_Favorite.
	/// </summary>
	public IEnumerator SetFlag_Series_Subscribe(string mSID,Action<JsonData> result)
	{
		JsonData JD 				= new JsonData();
		JD ["Command"]				= "SetFlag";
		
		JD ["UID"]					= s_UID;
		JD ["SID"]					= mSID;
		// The value is the string "1", not a number. The unsubscribe counterpart sends "0" in the
		// same field.
		JD ["Subscribe"]			= "1";
		WWWForm form				= new WWWForm();
		int P						= CC.GetNextP();
		form.AddField("e",			CC.EncryptP(JD.ToJson(),P));
		form.AddField("p",			P);
		
		if (isClient){
			form.AddField("u", s_UID);
		}else{
			form.AddField("a", s_UID);
		}
		if (PrintLogs){
			form.AddField("DebugFlags",ServerDebugFlag);
		}
		Debug.Log(JD.ToJson());
		WWW www 		= new WWW (CurSocketURL,form);
		yield return www;
		if (www.error != null && www.error != ""){
			CurErrorData.Status		="Failed";
			CurErrorData.Message	=www.error;
			ErrorJson				=new JsonData();
			ErrorJson["Status"]		="Failed";
			ErrorJson["Message"]	=www.error;
			result(ErrorJson);
		}else{
			try{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			}catch(System.Security.Cryptography.CryptographicException e){
				Debug.Log(e);
				CurErrorData.Status		="Failed";
				CurErrorData.Message	=www.error;
				ErrorJson				=new JsonData();
				ErrorJson["Status"]		="Failed";
				ErrorJson["Message"]	="Dual Login";
				result					(ErrorJson);
				if (isClient){
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
				www.Dispose ();
				yield break;
			}
			JsonData OutputData 	= JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			
			if (OutputData["Status"].ToString() == "Success"){
				result			(OutputData);
			}else{
				if (OutputData["Status"].ToString() != "Success"){
					Debug.Log(OutputData["Status"].ToString());
					if (OutputData["Message"].ToString().Contains("not login")){
						bool	reconnect = false;
						yield 	return StartCoroutine(SignIn_Reconnect((bool value) => {
							reconnect = value;
						}
						));
						if (reconnect){
							// The retry uses the same mSID and callback, so the caller gets
							// exactly one result from the final attempt.
							yield 	return StartCoroutine_Auto(SetFlag_Series_Subscribe(mSID,result));
						}
						else
							result(OutputData);
					}else{
						Debug.Log(OutputData["Status"].ToString());
						result(OutputData);
					}
				}
			}
		}
		www.Dispose ();
	}
	
	/// <summary>
	/// Builds its body like SetFlag_Series_Subscribe, with Subscribe "0". The retry re-enters this
	/// method.
	/// </summary>
	public IEnumerator SetFlag_Series_DisSubscribe(string mSID,Action<JsonData> result)
	{
		JsonData JD 				= new JsonData();
		JD ["Command"]				= "SetFlag";
		
		JD ["UID"]					= s_UID;
		JD ["SID"]					= mSID;
		// Unlike the other flags in this file, this is the only body that sends "0".
		JD ["Subscribe"]			= "0";
		WWWForm form				= new WWWForm();
		int P						= CC.GetNextP();
		form.AddField("e",			CC.EncryptP(JD.ToJson(),P));
		form.AddField("p",			P);
		
		if (isClient){
			form.AddField("u", s_UID);
		}else{
			form.AddField("a", s_UID);
		}
		if (PrintLogs){
			form.AddField("DebugFlags",ServerDebugFlag);
		}
		Debug.Log(JD.ToJson());
		WWW www 		= new WWW (CurSocketURL,form);
		yield return www;
		if (www.error != null && www.error != ""){
			CurErrorData.Status		="Failed";
			CurErrorData.Message	=www.error;
			ErrorJson				=new JsonData();
			ErrorJson["Status"]		="Failed";
			ErrorJson["Message"]	=www.error;
			result(ErrorJson);
		}else{
			try{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			}catch(System.Security.Cryptography.CryptographicException e){
				Debug.Log(e);
				CurErrorData.Status		="Failed";
				CurErrorData.Message	=www.error;
				ErrorJson				=new JsonData();
				ErrorJson["Status"]		="Failed";
				ErrorJson["Message"]	="Dual Login";
				result					(ErrorJson);
				if (isClient){
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
				www.Dispose ();
				yield break;
			}
			JsonData OutputData 	= JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			
			if (OutputData["Status"].ToString() == "Success"){
				result			(OutputData);
			}else{
				if (OutputData["Status"].ToString() != "Success"){
					Debug.Log(OutputData["Status"].ToString());
					if (OutputData["Message"].ToString().Contains("not login")){
						bool	reconnect = false;
						yield 	return StartCoroutine(SignIn_Reconnect((bool value) => {
							reconnect = value;
						}
						));
						if (reconnect){
							// The reconnect attempt resends Subscribe "0" with a new P.
							yield 	return StartCoroutine_Auto(SetFlag_Series_DisSubscribe(mSID,result));
						}
						else
							result(OutputData);
					}else{
						Debug.Log(OutputData["Status"].ToString());
						result(OutputData);
					}
				}
			}
		}
		www.Dispose ();
	}

	/// <summary>
	/// Episode calls put the id under EID instead of SID. The rest of the request and reply
	/// handling is the same as for the series calls.
	/// </summary>
	public IEnumerator SetFlag_Episode_Forward(string mEID,Action<JsonData> result)
	{
		JsonData JD 				= new JsonData();
		JD ["Command"]				= "SetFlag";
		
		JD ["UID"]					= s_UID;
		// No SID key is sent, so the server tells an episode flag from a series flag only by which
		// key is present.
		JD ["EID"]					= mEID;
		JD ["Forward"]				= "1";
		WWWForm form				= new WWWForm();
		int P						= CC.GetNextP();
		form.AddField("e",			CC.EncryptP(JD.ToJson(),P));
		form.AddField("p",			P);
		
		if (isClient){
			form.AddField("u", s_UID);
		}else{
			form.AddField("a", s_UID);
		}
		if (PrintLogs){
			form.AddField("DebugFlags",ServerDebugFlag);
		}
		Debug.Log(JD.ToJson());
		WWW www 						= new WWW (CurSocketURL,form);
		yield return www;
		if (www.error != null && www.error != ""){
			CurErrorData.Status			="Failed";
			CurErrorData.Message		=www.error;
			ErrorJson					=new JsonData();
			ErrorJson["Status"]			="Failed";
			ErrorJson["Message"]		=www.error;
			result(ErrorJson);
		}else{
			try{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			}catch(System.Security.Cryptography.CryptographicException e){
				Debug.Log(e);
				CurErrorData.Status		="Failed";
				CurErrorData.Message	=www.error;
				ErrorJson				=new JsonData();
				ErrorJson["Status"]		="Failed";
				ErrorJson["Message"]	="Dual Login";
				result					(ErrorJson);
				if (isClient){
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
				www.Dispose ();
				yield break;
			}
			JsonData OutputData 	= JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			
			if (OutputData["Status"].ToString() == "Success"){
				result			(OutputData);
			}else{
				if (OutputData["Status"].ToString() != "Success"){
					Debug.Log(OutputData["Status"].ToString());
					if (OutputData["Message"].ToString().Contains("not login")){
						bool	reconnect = false;
						yield 	return StartCoroutine(SignIn_Reconnect((bool value) => {
							reconnect = value;
						}
						));
						if (reconnect){
							// The retry is the two-argument overload, so result still receives the
							// final reply.
							yield 	return StartCoroutine_Auto(SetFlag_Episode_Forward(mEID,result));
						}
						else
							result(OutputData);
					}else{
						Debug.Log(OutputData["Status"].ToString());
						result(OutputData);
					}
				}
			}
		}
		www.Dispose ();
	}
	
	/// <summary>
	/// Sends the same body as SetFlag_Episode_Forward(mEID), with Forward "1" under EID. No
	/// separate flag field is sent for an external link. It has no callback, so outcomes are only
	/// logged and written to the shared fields.
	/// </summary>
	public IEnumerator SetFlag_Episode_OpenExternalLink(string mEID)
	{
		JsonData JD 				= new JsonData();
		JD ["Command"]				= "SetFlag";
		
		JD ["UID"]					= s_UID;
		JD ["EID"]					= mEID;
		// The flag name here is Forward, the same key the episode forward methods send.
		JD ["Forward"]				= "1";
		WWWForm form				= new WWWForm();
		int P						= CC.GetNextP();
		form.AddField("e",			CC.EncryptP(JD.ToJson(),P));
		form.AddField("p",			P);
		
		if (isClient){
			form.AddField("u", s_UID);
		}else{
			form.AddField("a", s_UID);
		}
		if (PrintLogs){
			form.AddField("DebugFlags",ServerDebugFlag);
		}
		Debug.Log(JD.ToJson());
		WWW www 		= new WWW (CurSocketURL,form);
		yield return www;
		if (www.error != null && www.error != ""){
			CurErrorData.Status		="Failed";
			CurErrorData.Message	=www.error;
			ErrorJson				=new JsonData();
			ErrorJson["Status"]		="Failed";
			ErrorJson["Message"]	=www.error;
		}else{
			try{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			}catch(System.Security.Cryptography.CryptographicException e){
				Debug.Log(e);
				CurErrorData.Status		="Failed";
				CurErrorData.Message	=www.error;
				ErrorJson				=new JsonData();
				ErrorJson["Status"]		="Failed";
				ErrorJson["Message"]	="Dual Login";

				if (isClient){
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
				www.Dispose ();
				yield break;
			}
			JsonData OutputData 	= JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			
			// Success needs no action here, just as in the other overloads without a callback.
			if (OutputData["Status"].ToString() == "Success"){
			}else{
				if (OutputData["Status"].ToString() != "Success"){
					Debug.Log(OutputData["Status"].ToString());
					if (OutputData["Message"].ToString().Contains("not login")){
						bool	reconnect = false;
						yield 	return StartCoroutine(SignIn_Reconnect((bool value) => {
							reconnect = value;
						}
						));
						if (reconnect){
							// The retry re-enters SetFlag_Episode_OpenExternalLink, so the resent
							// body is again Forward "1" under EID.
							yield 	return StartCoroutine_Auto(SetFlag_Episode_OpenExternalLink(mEID));
						}
					}else{
						Debug.Log(OutputData["Status"].ToString());
					}
				}
			}
		}
		www.Dispose ();
	}

	/// <summary>
	/// This is the episode counterpart of the callback-free SetFlag_Series_Forward. Its failures
	/// are visible only through logs and CurErrorData/ErrorJson.
	/// </summary>
	public IEnumerator SetFlag_Episode_Forward(string mEID)
	{
		JsonData JD 				= new JsonData();
		JD ["Command"]				= "SetFlag";
		
		JD ["UID"]					= s_UID;
		JD ["EID"]					= mEID;
		JD ["Forward"]				= "1";
		WWWForm form				= new WWWForm();
		int P						= CC.GetNextP();
		form.AddField("e",			CC.EncryptP(JD.ToJson(),P));
		form.AddField("p",			P);
		
		if (isClient){
			form.AddField("u", s_UID);
		}else{
			form.AddField("a", s_UID);
		}
		if (PrintLogs){
			form.AddField("DebugFlags",ServerDebugFlag);
		}
		Debug.Log(JD.ToJson());
		WWW www 		= new WWW (CurSocketURL,form);
		yield return www;
		if (www.error != null && www.error != ""){
			CurErrorData.Status		="Failed";
			CurErrorData.Message	=www.error;
			ErrorJson				=new JsonData();
			ErrorJson["Status"]		="Failed";
			ErrorJson["Message"]	=www.error;
		}else{
			try{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			}catch(System.Security.Cryptography.CryptographicException e){
				Debug.Log(e);
				CurErrorData.Status		="Failed";
				CurErrorData.Message	=www.error;
				ErrorJson				=new JsonData();
				ErrorJson["Status"]		="Failed";
				ErrorJson["Message"]	="Dual Login";

				if (isClient){
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
				www.Dispose ();
				yield break;
			}
			JsonData OutputData 	= JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			
			if (OutputData["Status"].ToString() == "Success"){
			}else{
				if (OutputData["Status"].ToString() != "Success"){
					Debug.Log(OutputData["Status"].ToString());
					if (OutputData["Message"].ToString().Contains("not login")){
						bool	reconnect = false;
						yield 	return StartCoroutine(SignIn_Reconnect((bool value) => {
							reconnect = value;
						}
						));
						if (reconnect){
							// The retry calls this single-argument overload again, so no result
							// ever reaches a caller.
							yield 	return StartCoroutine_Auto(SetFlag_Episode_Forward(mEID));
						}
					}else{
						Debug.Log(OutputData["Status"].ToString());
					}
				}
			}
		}
		www.Dispose ();
	}

	/// <summary>
	/// Posts a text comment on episode mEID. Unlike the flag calls, the value comes from the caller
	/// instead of a fixed "1" or "0".
	/// </summary>
	public IEnumerator SetFlag_Episode_Comment(string mEID,string message,Action<JsonData> result)
	{
		JsonData JD 				= new JsonData();
		JD ["Command"]				= "SetFlag";
		JD ["UID"]					= s_UID;
		JD ["EID"]					= mEID;
		// message goes through JsonEscapeStringValue before it enters the body, and LitJson
		// serializes the stored string again in JD.ToJson().
		JD ["Comment"]				=JsonEscapeStringValue(message);

		WWWForm form				= new WWWForm();
		int P						= CC.GetNextP();
		form.AddField("e",			CC.EncryptP(JD.ToJson(),P));
		form.AddField("p",			P);
		
		if (isClient){
			form.AddField("u", s_UID);
		}else{
			form.AddField("a", s_UID);
		}
		if (PrintLogs){
			form.AddField("DebugFlags",ServerDebugFlag);
		}
		// The log line shows the serialized body, including the escaped comment text.
		Debug.Log(JD.ToJson());
		WWW www 		= new WWW (CurSocketURL,form);
		yield return www;
		if (www.error != null && www.error != ""){
			CurErrorData.Status		="Failed";
			CurErrorData.Message	=www.error;
			ErrorJson				=new JsonData();
			ErrorJson["Status"]		="Failed";
			ErrorJson["Message"]	=www.error;
			result(ErrorJson);
		}else{
			try{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			}catch(System.Security.Cryptography.CryptographicException e){
				Debug.Log(e);
				CurErrorData.Status		="Failed";
				CurErrorData.Message	=www.error;
				ErrorJson				=new JsonData();
				ErrorJson["Status"]		="Failed";
				ErrorJson["Message"]	="Dual Login";
				result					(ErrorJson);
				if (isClient){
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
				www.Dispose ();
				yield break;
			}
			JsonData OutputData 	= JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			
			if (OutputData["Status"].ToString() == "Success"){
				// On success the caller receives the whole parsed reply, with whatever fields the
				// server returned beyond Status.
				result			(OutputData);
			}else{
				if (OutputData["Status"].ToString() != "Success"){
					Debug.Log(OutputData["Status"].ToString());
					if (OutputData["Message"].ToString().Contains("not login")){
						bool	reconnect = false;
						yield 	return StartCoroutine(SignIn_Reconnect((bool value) => {
							reconnect = value;
						}
						));
						if (reconnect){
							// The retry is given the original, unescaped message, so each attempt
							// escapes it once when it builds its own body.
							yield 	return StartCoroutine_Auto(SetFlag_Episode_Comment(mEID,message,result));
						}
						else
							result(OutputData);
					}else{
						Debug.Log(OutputData["Status"].ToString());
						result(OutputData);
					}
				}
			}
		}
		// The request is released only after any nested retry coroutine has finished, because that
		// retry was awaited above.
		www.Dispose ();
	}
}
