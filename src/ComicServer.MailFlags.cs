/*
 * Three coroutines post a mail-flag update for a list of mail IDs to CurSocketURL and hand the
 * outcome to a result callback. Each builds a MailFlagsQuery, passes its JSON through CC with a
 * fresh p, and handles the reply the same way: a transport error, a decode that throws and is
 * treated as a dual login, a success, or a "not login" reply. That last case triggers
 * SignIn_Reconnect and a full retry. Failures also write the shared CurErrorData and ErrorJson
 * fields. Clear and Reply send flag 0, Read sends flag 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System;
using Newtonsoft.Json;
using System.Security.Cryptography;

public partial class ComicServer : MonoBehaviour
{

	
	public enum ParadiseLocation{
		[StringValue("Taiwan")]
		Taiwan,
		[StringValue("Japan")]
		Japan,
		[StringValue("Paradise")]
		Paradise,
		[StringValue("USA")]
		USA,
		[StringValue("Canada")]
		Canada,
		[StringValue("China")]
		China
	}
	
	/// <summary>
	/// The last constructor argument is the flag value sent with the IDs; this method passes 0.
	/// </summary>
	public IEnumerator SetMailFlags_Clear(List<int> MailIDs, System.Action<JsonData> result) {
		MailFlagsQuery<string,
		string,
		List<int>,
		int> querySet = new 
			MailFlagsQuery<string,
		string,
		List<int>,
		int>("SetMailFlags",s_UID,MailIDs,0);
					
		WWWForm form_data = new WWWForm();
		// The same p is sent as a plain field and reused below with CC.DecryptP on the reply, so
		// it is taken once per request. isClient decides whether s_UID travels as field u or field
		// a.
		int p = CC.GetNextP();
		form_data.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(querySet), p));
		form_data.AddField("p", p);
		if (isClient) {
						form_data.AddField("u", s_UID);
				} else {
						form_data.AddField("a", s_UID);
				}
		if (PrintLogs) {
						form_data.AddField("DebugFlags", ServerDebugFlag);
				}
		Debug.Log(JsonConvert.SerializeObject(querySet));
		WWW data = new WWW(CurSocketURL, form_data);
		yield return data;
		// A transport error skips decoding. The error text goes into CurErrorData and a new
		// ErrorJson, and ErrorJson is what result receives.
		if (!string.IsNullOrEmpty(data.error)) {
						CurErrorData.Status = "Failed";
						CurErrorData.Message = data.error;
						ErrorJson = new JsonData();
						ErrorJson["Status"] = "Failed";
						ErrorJson["Message"] = data.error;
						result.Invoke (ErrorJson);
				} else {
				Debug.Log(data.text);
			Exception dual = null;
			
				// This first decode only logs. If it throws CryptographicException, result gets a
				// "Dual Login" reply, the user is shown a message, and dual stays set so the parse
				// below is skipped.
				try{
					Debug.Log(WWW.UnEscapeURL(CC.DecryptP(data.text, p)));
				}
				catch(CryptographicException e){
					dual = e;
					Debug.Log(dual);
					CurErrorData.Status = "Failed";
						CurErrorData.Message = data.error;
						ErrorJson = new JsonData();
						ErrorJson["Status"] = "Failed";
						ErrorJson["Message"] = "Dual Login";
						result.Invoke (ErrorJson);
						dual = e;
						if(isClient){
							ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
						}else{
							MessageSystem.Instance.SetMessage("Dual Login");
							MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
						}
				}
				if(dual == null){
					// Decoding is repeated outside the try, so parsing runs only after the logged
					// decode has succeeded. The parsed reply must contain Status and Message keys.
					var test = (JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(data.text, p))));
				if (test ["Status"].ToString () == "Success") {
								result.Invoke (test);
						} else if (test ["Status"].ToString () != "Success") {
								Debug.Log (test ["Status"].ToString ());
					// If SignIn_Reconnect reports failure, result gets the failed reply.
					if(test["Message"].ToString().Contains("not login")){
						bool isLogin = false;
						// Waits for the reconnect to finish before reading isLogin. On success the
						// whole method reruns with the same IDs and callback, which draws a new p
						// and sends a new request. The nested run then invokes result.
						yield return StartCoroutine(SignIn_Reconnect(delegate(bool value){
							isLogin = value;
						}));
						if(isLogin){
							yield return StartCoroutine_Auto(SetMailFlags_Clear(MailIDs, result));		
						}else{
							result.Invoke (test);
						}
					}else{
						Debug.Log (test ["Status"].ToString ());
						result.Invoke (test);
					}
						}
				}
		
				}
		// Runs after every branch, including a retry, because the retry is awaited with yield
		// rather than left running alongside.
		data.Dispose ();
	}
	
	/// <summary>
	/// Same flow as SetMailFlags_Clear, but sends flag 1 and does not log the outgoing query.
	/// </summary>
	public IEnumerator SetMailFlags_Read(List<int> MailIDs, System.Action<JsonData> result) {
			MailFlagsQuery<string,
		string,
		List<int>,
		int> querySet = new 
			MailFlagsQuery<string,
		string,
		List<int>,
		int>("SetMailFlags",s_UID,MailIDs,1);
					
		WWWForm form_data = new WWWForm();
		int p = CC.GetNextP();
		form_data.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(querySet), p));
		form_data.AddField("p", p);
		if (isClient) {
						form_data.AddField("u", s_UID);
				} else {
						form_data.AddField("a", s_UID);
				}
		if (PrintLogs) {
						form_data.AddField("DebugFlags", ServerDebugFlag);
				}
		WWW data = new WWW(CurSocketURL, form_data);
		yield return data;
		if (!string.IsNullOrEmpty(data.error)) {
						CurErrorData.Status = "Failed";
						CurErrorData.Message = data.error;
						ErrorJson = new JsonData();
						ErrorJson["Status"] = "Failed";
						ErrorJson["Message"] = data.error;
						result.Invoke (ErrorJson);
				} else {
			Exception dual = null;
				Debug.Log(data.text);
				try{
					Debug.Log(WWW.UnEscapeURL(CC.DecryptP(data.text, p)));
				}
				catch(CryptographicException e){
					dual = e;
					Debug.Log(dual);
					CurErrorData.Status = "Failed";
						CurErrorData.Message = data.error;
						ErrorJson = new JsonData();
						ErrorJson["Status"] = "Failed";
						ErrorJson["Message"] = "Dual Login";
						result.Invoke (ErrorJson);
						dual = e;
						if(isClient){
							ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
						}else{
							MessageSystem.Instance.SetMessage("Dual Login");
							MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
						}
				}
				if(dual == null){
					JsonData test = (JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(data.text, p))));
					if (test ["Status"].ToString () == "Success") {
						result.Invoke (test);
					} else if (test ["Status"].ToString () != "Success") {
						Debug.Log (test ["Status"].ToString ());
						if (test ["Message"].ToString ().Contains ("not login")) {
							bool isLogin = false;
							yield return StartCoroutine (SignIn_Reconnect (delegate(bool value) {
								isLogin = value;
							}));
							if (isLogin) {
								// The retry calls SetMailFlags_Read itself, so the repeated
								// request also carries flag 1.
								yield return StartCoroutine_Auto (SetMailFlags_Read (MailIDs, result));		
							} else {
								result.Invoke (test);
							}
						} else {
							Debug.Log (test ["Status"].ToString ());
							result.Invoke (test);
						}
					}
				}
				}
		data.Dispose ();
		}
	
	
	/// <summary>
	/// Same flow as SetMailFlags_Clear, including flag 0 and the log of the outgoing query.
	/// </summary>
	public IEnumerator SetMailFlags_Reply(List<int> MailIDs, System.Action<JsonData> result) {
		MailFlagsQuery<string,
		string,
		List<int>,
		int> querySet = new 
			MailFlagsQuery<string,
		string,
		List<int>,
		int>("SetMailFlags",s_UID,MailIDs,0);
					
		WWWForm form_data = new WWWForm();
		int p = CC.GetNextP();
		form_data.AddField("e", CC.EncryptP(JsonConvert.SerializeObject(querySet), p));
		form_data.AddField("p", p);
		if (isClient) {
						form_data.AddField("u", s_UID);
				} else {
						form_data.AddField("a", s_UID);
				}
		if (PrintLogs) {
						form_data.AddField("DebugFlags", ServerDebugFlag);
				}
		Debug.Log(JsonConvert.SerializeObject(querySet));
		WWW data = new WWW(CurSocketURL, form_data);
		yield return data;
		if (!string.IsNullOrEmpty(data.error)) {
						CurErrorData.Status = "Failed";
						CurErrorData.Message = data.error;
						ErrorJson = new JsonData();
						ErrorJson["Status"] = "Failed";
						ErrorJson["Message"] = data.error;
						result.Invoke (ErrorJson);
				} else {
			Debug.Log(data.text);
			Exception dual = null;
				try{
					Debug.Log(WWW.UnEscapeURL(CC.DecryptP(data.text, p)));
				}
				catch(CryptographicException e){
					dual = e;
					Debug.Log(dual);
					CurErrorData.Status = "Failed";
						CurErrorData.Message = data.error;
						ErrorJson = new JsonData();
						ErrorJson["Status"] = "Failed";
						ErrorJson["Message"] = "Dual Login";
						result.Invoke (ErrorJson);
						dual = e;
						if(isClient){
							ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
						}else{
							MessageSystem.Instance.SetMessage("Dual Login");
							MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
						}
				}
				if(dual == null){
					JsonData test = (JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(data.text, p))));
						if(test["Status"].ToString() == "Success")
			{
				result.Invoke(test);
			}
			else if(test["Status"].ToString() != "Success"){
				Debug.Log(test["Status"].ToString());
				if (test ["Message"].ToString ().Contains ("not login")) {
					bool isLogin = false;
					yield return StartCoroutine (SignIn_Reconnect (delegate(bool value) {
						isLogin = value;
					}));
					if (isLogin) {
						// The retry calls SetMailFlags_Reply itself with the same IDs and
						// callback.
						yield return StartCoroutine_Auto (SetMailFlags_Reply (MailIDs, result));		
					} else {
						result.Invoke (test);
					}
				} else {
					Debug.Log (test ["Status"].ToString ());
					result.Invoke (test);
				}

			}
				}
				}
		data.Dispose ();
		}

}
