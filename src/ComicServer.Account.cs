using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using LitJson;
using System.Security.Cryptography;

public partial class ComicServer :MonoBehaviour
{
	/// <summary>
	/// Registers a new account and reports through result, which is invoked once on each path that
	/// reaches it: transport error, failed decode, or parsed reply. On "Success" the username and
	/// password are stored in PrefData before the callback runs.
	/// </summary>
	public IEnumerator SignUp(string username, string password, string Email, System.Action<LitJson.JsonData> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SignUp";
		data["Username"] = username;
		data["Password"] = password;
		// The language sent is the device's system language, passed through
		// EditorCore.LanguageStringForServer.
		data["Language"] = EditorCore.LanguageStringForServer(Application.systemLanguage.ToString());

		// Email is added only when it is non-empty, so otherwise the request carries no Email key
		// at all.
		if (!string.IsNullOrEmpty(Email))
		{
			data["Email"] = Email;
		}

		WWWForm form = new WWWForm();

		// P_next is drawn once and used both for CC.EncryptP here and for CC.DecryptP on the
		// reply, so both calls must get the same value.
		int P_next = CC.GetNextP();
		// CC.Key and CC.IV are set to their Default values before CC.EncryptP. SignOut and the
		// SetUserInfo methods below skip this step and use whatever CC holds at that moment.
		CC.Key = CC.DefaultKey;
		CC.IV = CC.DefaultIV;
		form.AddField("e", CC.EncryptP(data.ToJson(), P_next));
		form.AddField("p", P_next);

		// DebugFlags is added only when PrintLogs is set.
		if (PrintLogs)
			form.AddField("DebugFlags",ServerDebugFlag);

		Debug.Log (data["Command"].ToString ());
		Debug.Log (CurSocketURL);
		WWW www = new WWW(CurSocketURL, form);
	
		// Execution pauses here until the request completes and then resumes on a later frame.
		yield return www;
		
		// On a transport error, CurErrorData and a fresh ErrorJson both get Status "Failed" and
		// the WWW error text, and the callback receives ErrorJson.
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;

			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			result.Invoke(ErrorJson);

		}
		else
		{
			// This local records whether the trial decode failed, so the parse below runs only
			// when it succeeded. The trial result is only logged, and the reply is decoded a
			// second time for parsing.
			CryptographicException Exception = null;
			try
			{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));

			}
			catch(CryptographicException e)//with exception when another device try to access the same account
			{
				Debug.Log(e);

				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;

				ErrorJson = new JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";

				result.Invoke(ErrorJson);
				Exception = e;
				// isClient picks the UI. A client shows ErrorJson through ClientMessageManager;
				// otherwise MessageSystem shows a confirm message with
				// LoginSystem.Instance.RestartEditorConfimation as its action.
				if(isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
				MessageSystem.Instance.SetMessage("Dual Login");
				MessageSystem.Instance.ShowConfirmMessage(
					LoginSystem.Instance.RestartEditorConfimation);
				}
			}
			if(Exception == null)
			{
			JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));

			
			// There are three branches. Success also stores the credentials, while "Exists" and
			// any other Status only log Status and Message. All three pass OutputData to result,
			// and the logging branches read a Message key from the reply.
			if(OutputData["Status"].ToString() == "Success")
			{

				PrefData.Username = username;
				PrefData.Password = password;
					result.Invoke(OutputData);

			
			}
			else if(OutputData["Status"].ToString() == "Exists")
			{
				Debug.Log(OutputData["Status"].ToString());
				Debug.Log(OutputData["Message"].ToString());
					result.Invoke(OutputData);
			}
			else
			{
				Debug.Log(OutputData["Status"].ToString());
				Debug.Log(OutputData["Message"].ToString());

				result.Invoke(OutputData);
			}
			}

		}
		// The request is disposed after the callback has run.
		www.Dispose();
	}
		
	/// <summary>
	/// Follows the same flow as SignUp, with these differences: the username is sent as the
	/// Password value, no Language is sent, and on "Success" only PrefData.Username is stored.
	/// </summary>
	public IEnumerator SignUp_SocialReAuth(string username, string Email, System.Action<LitJson.JsonData> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SignUp";
		data["Username"] = username;
		data["Password"] = username;

		if (!string.IsNullOrEmpty(Email))
		{
			data["Email"] = Email;
		}
		
		WWWForm form = new WWWForm();

		int P_next = CC.GetNextP();
		CC.Key = CC.DefaultKey;
		CC.IV = CC.DefaultIV;
		form.AddField("e", CC.EncryptP(data.ToJson(), P_next));
		form.AddField("p", P_next);

		if (PrintLogs)
			form.AddField("DebugFlags",ServerDebugFlag);
		
		// Logs the whole request JSON, where SignUp logs only the Command.
		Debug.Log (data.ToJson ());
		Debug.Log (CurSocketURL);
		WWW www = new WWW(CurSocketURL, form);
		
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			result.Invoke(ErrorJson);
			
		}
		else
		{
			CryptographicException Exception = null;
			try
			{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
			}
			catch(CryptographicException e)//with exception when another device try to access the same account
			{
				
				Debug.Log(e);
				
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				
				ErrorJson = new JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				
				result.Invoke(ErrorJson);
				Exception = e;
				if(isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					MessageSystem.Instance.SetMessage("Dual Login");
					MessageSystem.Instance.ShowConfirmMessage(
						LoginSystem.Instance.RestartEditorConfimation);
				}
			}
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
				
				
				if(OutputData["Status"].ToString() == "Success")
				{
					
					PrefData.Username = username;
					result.Invoke(OutputData);
					
					
				}
				else if(OutputData["Status"].ToString() == "Exists")
				{
					Debug.Log(OutputData["Status"].ToString());
					Debug.Log(OutputData["Message"].ToString());
					result.Invoke(OutputData);
				}
				else
				{
					Debug.Log(OutputData["Status"].ToString());
					Debug.Log(OutputData["Message"].ToString());
					
					result.Invoke(OutputData);
				}
			}
			
		}
		www.Dispose();
	}
	/// <summary>
	/// Starts DeleteAcc with the credentials stored in PrefData under User_Username and
	/// User_Password. The coroutine is started and not awaited, so the caller gets no outcome.
	/// </summary>
	public void DeleteCurAcc()
	{
		StartCoroutine(DeleteAcc(PrefData.GetString(SaveStringsOptions.User_Username), PrefData.GetString(SaveStringsOptions.User_Password)));
	}

	/// <summary>
	/// Hashes the input's bytes in Encoding.Default, the platform's default encoding, with SHA-1
	/// and returns the digest as Base64. The 20-byte digest gives a 28-character string ending in
	/// "=", and the string is also logged.
	/// </summary>
	public string Encrypt_SHA1(string input)
	{
		SHA1CryptoServiceProvider sHA1 = new SHA1CryptoServiceProvider();
		byte[] buffer = System.Text.Encoding.Default.GetBytes(input);
		byte[] buffer2 = sHA1.ComputeHash(buffer);
		string encrypt_string = System.Convert.ToBase64String(buffer2);
		Debug.Log(encrypt_string);
		return encrypt_string;
	}
	
	/// <summary>
	/// Hashes the UTF-8 bytes with SHA-1 and formats each byte as two lowercase hex digits, so the
	/// result is always 40 characters. For example, a byte of 10 becomes "0a".
	/// </summary>
	private static string Hash(string input)
	{
		var hash = new System.Security.Cryptography.SHA1Managed().ComputeHash (System.Text.Encoding.UTF8.GetBytes (input));
		
		return string.Join (string.Empty, hash.Select (b => b.ToString ("x2")).ToArray ());
	}

	/// <summary>
	/// Sends Command "SignUp" with an extra Delete field holding Hash("username:password"); for
	/// username "u1" and password "p1" the hashed text is "u1:p1". There is no callback, so
	/// outcomes are only logged or written to shared fields.
	/// </summary>
	public IEnumerator DeleteAcc(string username, string password)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SignUp";
		data["Username"] = username;
		data["Password"] = password;

		data["Delete"] = Hash(username + ":" + password);
		WWWForm form = new WWWForm();
		int P_next = CC.GetNextP();
		CC.Key = CC.DefaultKey;
		CC.IV = CC.DefaultIV;
		form.AddField("e", CC.EncryptP(data.ToJson(), P_next));
		form.AddField("p", P_next);
		if(PrintLogs)
			form.AddField("DebugFlags",ServerDebugFlag);
		Debug.Log (data["Command"].ToString ());
		Debug.Log (CurSocketURL);
		WWW www = new WWW(CurSocketURL, form);
		
		yield return www;
		
		// Because there is no callback, the transport error is only left in CurErrorData and
		// ErrorJson for other code to read.
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			
		}
		else
		{
			CryptographicException Exception = null;
			try
			{
				
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
			}
			catch(CryptographicException e)//with exception when another device try to access the same account
			{
				Debug.Log(e);
				
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				
				ErrorJson = new JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				
				Exception = e;
				
				if(isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					MessageSystem.Instance.SetMessage("Dual Login");
					MessageSystem.Instance.ShowConfirmMessage(
						LoginSystem.Instance.RestartEditorConfimation);
				}
			}
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
				
				// On "Success" the stored username and password are cleared to empty strings. On
				// "Exists", s_UID is taken from the reply's UID field.
				if(OutputData["Status"].ToString() == "Success")
				{
					
					PrefData.Username = string.Empty;
					PrefData.Password = string.Empty;
					Debug.Log(OutputData.ToJson());
					
					
				}
				else if(OutputData["Status"].ToString() == "Exists")
				{
					s_UID = OutputData["UID"].ToString();
					Debug.Log(OutputData["Status"].ToString());
					Debug.Log(OutputData["Message"].ToString());
					Debug.Log(OutputData.ToJson());
				}
				else
				{
					Debug.Log(OutputData["Status"].ToString());
					Debug.Log(OutputData["Message"].ToString());
					Debug.Log(OutputData.ToJson());
				}
				
			}
		}
		
		
		www.Dispose();
	}
	
	/// <summary>
	/// Sends the current s_UID in the UID field and reports a plain bool through result: true only
	/// for a parsed reply with Status "Success".
	/// </summary>
	public IEnumerator SignOut(System.Action<bool> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SignOut";
		data["UID"] = s_UID;



		
		WWWForm form = new WWWForm();

		int P_next = CC.GetNextP();
		form.AddField("e", CC.EncryptP(data.ToJson(), P_next));
		form.AddField("p", P_next);

		// s_UID is also sent outside the "e" payload, as field "u" when isClient is set and as "a"
		// otherwise. The SetUserInfo methods below repeat this pattern.
		if(isClient)
			form.AddField("u", s_UID);
		else
			form.AddField("a", s_UID);
		
		if(PrintLogs)
			form.AddField("DebugFlags",ServerDebugFlag);
		
		
		Debug.Log (data.ToJson ());
		WWW www = new WWW(CurSocketURL, form);
		
		yield return www;
		
		// A transport error only reports false; CurErrorData and ErrorJson are left untouched on
		// this path.
		if (!string.IsNullOrEmpty(www.error))
		{
			result.Invoke(false);
		}
		else
		{
			CryptographicException Exception = null;
			try
			{
				
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
			}
			catch(CryptographicException e)//with exception when another device try to access the same account
			{
				Debug.Log(e);
				
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				
				ErrorJson = new JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				
				Exception = e;
				
				if(isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					MessageSystem.Instance.SetMessage("Dual Login");
					MessageSystem.Instance.ShowConfirmMessage(
						LoginSystem.Instance.RestartEditorConfimation);
				}
			}
			// After a failed decode, false is reported once the Dual Login message has been shown.
			if(Exception != null)
				result.Invoke(false);
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
				
				// Any Status other than "Success" is logged and reported as false.
				if(OutputData["Status"].ToString() == "Success")
				{
					
					result.Invoke(true);

				}
				else if(OutputData["Status"].ToString() != "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					
					result.Invoke(false);
				}

				
			}
		}
		


		www.Dispose();
	}
		
	/// <summary>
	/// Sends only the Country field. The reply is decoded for logging but never parsed, so its
	/// Status is not examined and there is no callback.
	/// </summary>
	public IEnumerator SetUserInfo_Country(string CountryCode)
	{
		
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		data["Country"] = CountryCode;
		WWWForm form = new WWWForm();

		int P_next = CC.GetNextP();
		form.AddField("e", CC.EncryptP(data.ToJson(), P_next));
		form.AddField("p", P_next);

		if(isClient)
			form.AddField("u", s_UID);
		else
			form.AddField("a", s_UID);
		
		if(PrintLogs)
			form.AddField("DebugFlags",ServerDebugFlag);
		
		
		Debug.Log (data.ToJson ());
		WWW www = new WWW(CurSocketURL, form);
		
		yield return www;
	
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;

		}
		else
		{
			try
			{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));

				// This line is logged whenever the decode succeeds, whatever the reply says.
				Debug.Log ("Set Country to : " + CountryCode);

			}
			catch(CryptographicException e)//with exception when another device try to access the same account
			{
				Debug.Log(e);
				
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				
				ErrorJson = new JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				
				if(isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					MessageSystem.Instance.SetMessage("Dual Login");
					MessageSystem.Instance.ShowConfirmMessage(
						LoginSystem.Instance.RestartEditorConfimation);
				}
			}
		}
		
		
		www.Dispose();
	}

//Add Country
	public IEnumerator SetUserInfo(string Fullname, string newPassword = "", string newCountry = "", string newLanguage = "")
	{
	
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		data["Fullname"] = Fullname;
		if(newPassword != string.Empty)
		{
			data["Password"] = newPassword;
		}
		if(newCountry != string.Empty)
		{
			data["Country"] = newCountry;
		}
		if(newLanguage != string.Empty)
		{
			data["Language"] = newLanguage;
		}
		
		WWWForm form = new WWWForm();

		int P_next = CC.GetNextP();
		form.AddField("e", CC.EncryptP(data.ToJson(), P_next));
		form.AddField("p", P_next);

		if(isClient)
			form.AddField("u", s_UID);
		else
			form.AddField("a", s_UID);
		
		if(PrintLogs)
			form.AddField("DebugFlags",ServerDebugFlag);
		
		
		Debug.Log (data["Command"].ToString ());
		WWW www = new WWW(CurSocketURL, form);
		
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			
		}
		else
		{
			CryptographicException Exception = null;
			try
			{
				
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
			}
			catch(CryptographicException e)//with exception when another device try to access the same account
			{
				Debug.Log(e);
				
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				
				ErrorJson = new JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				
				Exception = e;
				
				if(isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					MessageSystem.Instance.SetMessage("Dual Login");
					MessageSystem.Instance.ShowConfirmMessage(
						LoginSystem.Instance.RestartEditorConfimation);
				}
			}
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
				
				// A Success reply needs no further action here.
				if(OutputData["Status"].ToString() == "Success")
				{
					
				}
				else//:Failed
				{
					Debug.Log(OutputData["Status"].ToString());
					// A failure whose Message contains "not login" runs SignIn_Reconnect. When
					// reconnect comes back true, this whole method runs again with the same
					// arguments, and this coroutine waits for that retry to finish.
					if(OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						yield return StartCoroutine(SignIn_Reconnect(
							value => reconnect = value ));
						if(reconnect)
						{
							yield return StartCoroutine_Auto(
								SetUserInfo(Fullname, newPassword, newCountry, newLanguage));
						}
					}
						else{

						Debug.Log(OutputData["Status"].ToString());

					}

				}
				
				
			}
		}
		
		
		www.Dispose();
	}
	
	/// <summary>
	/// Sends only Language, after converting newLanguage with EditorCore.LanguageStringForServer,
	/// and reports through result on each path it reaches.
	/// </summary>
	public IEnumerator SetUserInfo_Language(string newLanguage, System.Action<LitJson.JsonData> result)
	{
		
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		
		data["Language"] = EditorCore.LanguageStringForServer(newLanguage);

		WWWForm form = new WWWForm();

		int P_next = CC.GetNextP();
		form.AddField("e", CC.EncryptP(data.ToJson(), P_next));
		form.AddField("p", P_next);

		if(isClient)
			form.AddField("u", s_UID);
		else
			form.AddField("a", s_UID);
		
		if(PrintLogs)
			form.AddField("DebugFlags",ServerDebugFlag);
		
		
		Debug.Log (data.ToJson ());
		WWW www = new WWW(CurSocketURL, form);
		
		yield return www;
	
		
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			result.Invoke(ErrorJson);
			
		}
		else
		{
			CryptographicException Exception = null;
			try
			{
				
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
			}
			catch(CryptographicException e)//with exception when another device try to access the same account
			{
				Debug.Log(e);
				
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				
				ErrorJson = new JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				result.Invoke(ErrorJson);
				Exception = e;
				
				if(isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					MessageSystem.Instance.SetMessage("Dual Login");
					MessageSystem.Instance.ShowConfirmMessage(
						LoginSystem.Instance.RestartEditorConfimation);
				}
			}
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
				
				if(OutputData["Status"].ToString() == "Success")
				{
					result.Invoke(OutputData);
					
					
				}
				//Failed
				else if(OutputData["Status"].ToString() != "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					// On "not login" it reconnects and, if that succeeds, retries with the same
					// arguments and callback, so the caller receives the retry's result. If
					// reconnect fails, the original failure reply is passed to result.
					if(OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						yield return StartCoroutine(SignIn_Reconnect(
							value => reconnect = value ));
						if(reconnect)
						{
							yield return StartCoroutine_Auto(
								SetUserInfo_Language(
									newLanguage, result));
						}
						else
						{
							result.Invoke(OutputData);
						}
					}
					else{
						Debug.Log(OutputData["Status"].ToString());
						result.Invoke(OutputData);
					}

				}
				
				
			}
		}
		
		
		www.Dispose();
	}
	
	/// <summary>
	/// Starts SetUserInfo_Language with the fixed code "zh-tw"; the reply arrives in the local
	/// Result through the callback.
	/// </summary>
	public void Run_SetUserInfo_ChangeLanguage()
	{
		LitJson.JsonData Result = new LitJson.JsonData();
		StartCoroutine(
			SetUserInfo_Language("zh-tw", value => Result = value));
	}
	/// <summary>
	/// Starts the parameterless SetUserInfo_ChangePassword overload below.
	/// </summary>
	public void Run_SetUserInfo_ChangePassword()
	{
		StartCoroutine(SetUserInfo_ChangePassword());
	}
	/// <summary>
	/// Sends the Password field as two parts joined by "|", the same layout the overload below
	/// builds from oldPW and newPW. There is no callback, so the outcome is only logged.
	/// </summary>
	public IEnumerator SetUserInfo_ChangePassword()
	{
		
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		
		data["Password"] = "OLD_PASSWORD_PLACEHOLDER|NEW_PASSWORD_PLACEHOLDER";
		
		WWWForm form = new WWWForm();

		int P_next = CC.GetNextP();
		form.AddField("e", CC.EncryptP(data.ToJson(), P_next));
		form.AddField("p", P_next);

		if(isClient)
			form.AddField("u", s_UID);
		else
			form.AddField("a", s_UID);
		
		if(PrintLogs)
			form.AddField("DebugFlags",ServerDebugFlag);
		
		
		Debug.Log (data["Command"].ToString ());
		WWW www = new WWW(CurSocketURL, form);
		
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			
		}
		else
		{
			CryptographicException Exception = null;
			try
			{
				
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
			}
			catch(CryptographicException e)//with exception when another device try to access the same account
			{
				Debug.Log(e);
				
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				
				ErrorJson = new JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				Exception = e;
				
				if(isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					MessageSystem.Instance.SetMessage("Dual Login");
					MessageSystem.Instance.ShowConfirmMessage(
						LoginSystem.Instance.RestartEditorConfimation);
				}
			}
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
				Debug.Log (OutputData.ToJson());
				if(OutputData["Status"].ToString() == "Success")
				{

					
				}
				else if(OutputData["Status"].ToString() == "Exist")
				{
					Debug.Log(OutputData["Status"].ToString());
					
				}
				
				else
				{
					Debug.Log(OutputData["Status"].ToString());
				}
				
			}
		}
		
		
		www.Dispose();
	}
		
	/// <summary>
	/// Sends the old and new passwords joined by "|"; for example, "a1" and "b2" give "a1|b2".
	/// result is invoked after a transport error, after a failed decode, and for any parsed reply.
	/// </summary>
	public IEnumerator SetUserInfo_ChangePassword(string oldPW, string newPW, System.Action<LitJson.JsonData> result)
	{
		
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		
		data["Password"] = oldPW + "|" + newPW;
		
		WWWForm form = new WWWForm();

		int P_next = CC.GetNextP();
		form.AddField("e", CC.EncryptP(data.ToJson(), P_next));
		form.AddField("p", P_next);

		if(isClient)
			form.AddField("u", s_UID);
		else
			form.AddField("a", s_UID);
		
		if(PrintLogs)
			form.AddField("DebugFlags",ServerDebugFlag);
		
		
		Debug.Log (data["Command"].ToString ());
		WWW www = new WWW(CurSocketURL, form);
		
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			result.Invoke(ErrorJson);
			
		}
		else
		{
			CryptographicException Exception = null;
			try
			{
				
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
			}
			catch(CryptographicException e)//with exception when another device try to access the same account
			{
				Debug.Log(e);
				
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				
				ErrorJson = new JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				Exception = e;

				if(isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					MessageSystem.Instance.SetMessage("Dual Login");
					MessageSystem.Instance.ShowConfirmMessage(
						LoginSystem.Instance.RestartEditorConfimation);
				}
			}
			// After a failed decode, the callback gets the Dual Login ErrorJson only once the UI
			// message has been shown, whereas SignUp invokes it before the message.
			if(Exception != null)
				result.Invoke(ErrorJson);
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P_next)));
				Debug.Log (OutputData.ToJson());
				if(OutputData["Status"].ToString() == "Success")
				{
						result.Invoke(OutputData);
					
				}
				else if(OutputData["Status"].ToString() == "Exist")
				{
					Debug.Log(OutputData["Status"].ToString());


					result.Invoke(OutputData);
				}
				
				else
				{
					result.Invoke(OutputData);
					Debug.Log(OutputData["Status"].ToString());
				}
				
			}
		}
		
		
		www.Dispose();
	}

}
