/*
 * Sends user-account and author requests to the server with Unity's WWW and passes each reply to a
 * callback. Every coroutine builds a LitJson object holding a Command and s_UID, passes its JSON
 * and a value from CC.GetNextP to CC.EncryptP, and posts the result as form fields to
 * CurSocketURL. After the yield, the reply text goes through CC.DecryptP with that same value and
 * is then URL-unescaped and parsed. Transport errors and a CryptographicException on the reply
 * both build a Failed JsonData in the shared ErrorJson and set CurErrorData, and the latter also
 * shows a "Dual Login" message. Several methods, when a reply's Message contains "not login", run
 * SignIn_Reconnect and then restart themselves with the same arguments.
 */
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;

public partial class ComicServer : MonoBehaviour
{
	/// <summary>
	/// Sends Fullname, and sends Username and Password only when newPassword is not the literal
	/// "TEMP". On every path (transport error, decode failure, or any parsed status) result is
	/// called exactly once.
	/// </summary>
	public IEnumerator SetUserInfo_Register(string newUsername, string newPassword, string newName, System.Action<LitJson.JsonData> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		// When the caller passes "TEMP", the credential fields are left out, so the request only
		// updates the name.
		if (newPassword != "TEMP")
		{
			data["Username"] = newUsername;
			// The server receives the new password behind a "TEMP|" prefix, so "abc" goes out as
			// "TEMP|abc".
			data["Password"] = "TEMP|" + newPassword;
		}
		data["Fullname"] = newName;
		WWWForm form = new WWWForm();
		// nextP is read once and kept in a local. It goes out as field "p", and the very same
		// value is later handed to CC.DecryptP for the reply.
		int nextP = CC.GetNextP();
		form.AddField("e", CC.EncryptP(data.ToJson(), nextP));
		form.AddField("p", nextP);
		// isClient chooses whether s_UID travels as form field "u" or "a". The JSON body carries
		// it as UID either way.
		if (isClient)
		{
			form.AddField("u", s_UID);
		}
		else
		{
			form.AddField("a", s_UID);
		}
		// The DebugFlags field is added only while PrintLogs is set.
		if (PrintLogs)
		{
			form.AddField("DebugFlags", ServerDebugFlag);
		}
		Debug.Log(data["Command"].ToString());
		WWW www = new WWW(CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new LitJson.JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			result(ErrorJson);
		}
		else
		{
			// This local stays null unless the decode below throws. It gates the parse step, so a
			// reply that failed to decode is never parsed.
			CryptographicException Exception = null;
			try
			{
				// This decode exists only for the log. The reply is decoded again below for
				// parsing, so a CryptographicException surfaces here first, inside the try.
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, nextP)));
			}
			catch (CryptographicException ex)
			{
				CryptographicException e = ex;
				Debug.Log(e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				// The callback receives Status "Failed" with Message "Dual Login". It is called
				// before any message UI is touched.
				ErrorJson = new LitJson.JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				result(ErrorJson);
				Exception = e;
				// On a client the message goes through ClientMessageManager. Otherwise
				// MessageSystem shows it with a confirmation wired to
				// LoginSystem.RestartEditorConfimation.
				if (isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if (Exception == null)
			{
				// Parsing expects the decoded, unescaped text to be a JSON object with a Status
				// key, since it is read right after.
				LitJson.JsonData OutputData = LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, nextP)));
				// Success, Exist and any other status all pass the parsed reply to result
				// unchanged. Only the non-Success branches log the status first.
				if (OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if (OutputData["Status"].ToString() == "Exist")
				{
					Debug.Log(OutputData["Status"].ToString());
					result(OutputData);
				}
				else
				{
					Debug.Log(OutputData["Status"].ToString());
					result(OutputData);
				}
			}
		}
		// www is disposed after result has run on every branch of this method.
		www.Dispose();
	}

	/// <summary>
	/// Performs the same request as the three-argument SetUserInfo_Register, but the body holds
	/// only Command, UID and Fullname. No Username or Password is ever sent.
	/// </summary>
	public IEnumerator SetUserInfo_Register_Social(string newUsername, string newName, System.Action<LitJson.JsonData> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		data["Fullname"] = newName;
		WWWForm form = new WWWForm();
		int nextP = CC.GetNextP();
		form.AddField("e", CC.EncryptP(data.ToJson(), nextP));
		form.AddField("p", nextP);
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
		// Logs the whole request JSON, including Fullname, rather than only the command name.
		Debug.Log(data.ToJson());
		WWW www = new WWW(CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new LitJson.JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			result(ErrorJson);
		}
		else
		{
			CryptographicException Exception = null;
			try
			{
				// As in the other methods, this logging decode is the step that catches a reply
				// CC.DecryptP cannot handle.
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, nextP)));
			}
			catch (CryptographicException ex)
			{
				CryptographicException e = ex;
				Debug.Log(e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new LitJson.JsonData();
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
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if (Exception == null)
			{
				// Every status, including Exist, ends in a single result call with the parsed
				// reply.
				LitJson.JsonData OutputData = LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, nextP)));
				if (OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if (OutputData["Status"].ToString() == "Exist")
				{
					Debug.Log(OutputData["Status"].ToString());
					result(OutputData);
				}
				else
				{
					Debug.Log(OutputData["Status"].ToString());
					result(OutputData);
				}
			}
		}
		www.Dispose();
	}

	/// <summary>
	/// Works like the three-argument SetUserInfo_Register with Country added to the body. The
	/// credential fields depend on newPassword not being "TEMP", not on the stored password.
	/// </summary>
	public IEnumerator SetUserInfo_Register_RandomAcc(string newUsername, string newPassword, string newName, string newCountry, System.Action<LitJson.JsonData> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		data["Country"] = newCountry;
		if (newPassword != "TEMP")
		{
			data["Username"] = newUsername;
			data["Password"] = "TEMP|" + newPassword;
		}
		data["Fullname"] = newName;
		WWWForm form = new WWWForm();
		// P plays the role nextP has in the other methods: it is fetched once, sent as field "p"
		// and reused to decode the reply.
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
		Debug.Log(data["Command"].ToString());
		WWW www = new WWW(CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new LitJson.JsonData();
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
			catch (CryptographicException ex)
			{
				CryptographicException e = ex;
				Debug.Log(e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new LitJson.JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				// result receives the Dual Login object here, and no parsing follows because
				// Exception is now set.
				result(ErrorJson);
				Exception = e;
				if (isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if (Exception == null)
			{
				LitJson.JsonData OutputData = LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
				if (OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if (OutputData["Status"].ToString() == "Exist")
				{
					Debug.Log(OutputData["Status"].ToString());
					result(OutputData);
				}
				else
				{
					Debug.Log(OutputData["Status"].ToString());
					// Statuses other than Success and Exist are still handed to result after being
					// logged.
					result(OutputData);
				}
			}
		}
		www.Dispose();
	}

	/// <summary>
	/// Unlike the variants above, whether Username, Password and Email are sent depends on the
	/// saved User_Password preference. They go out only when it is exactly "TEMP", and otherwise
	/// only Fullname is updated.
	/// </summary>
	public IEnumerator SetUserInfo_Register_Email(string newUsername, string newPassword, string newName, string email, System.Action<LitJson.JsonData> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		// The newPassword and email arguments have no effect unless the stored password is "TEMP".
		if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP")
		{
			data["Username"] = newUsername;
			data["Password"] = "TEMP|" + newPassword;
			data["Email"] = email;
		}
		data["Fullname"] = newName;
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
		Debug.Log(data["Command"].ToString());
		WWW www = new WWW(CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new LitJson.JsonData();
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
			catch (CryptographicException ex)
			{
				CryptographicException e = ex;
				Debug.Log(e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new LitJson.JsonData();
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
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if (Exception == null)
			{
				LitJson.JsonData OutputData = LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
				if (OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if (OutputData["Status"].ToString() != "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					// A message containing "not login" means the session was lost. In that case
					// the code signs in again and, if that succeeds, repeats the whole request
					// without calling result here.
					if (OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						// Yielding the started coroutine makes this one wait for SignIn_Reconnect
						// to finish. The delegate stores its bool in reconnect before the check
						// below.
						yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
						{
							reconnect = value;
						}));
						// If the reconnect fails, the parsed reply is passed to result.
						if (reconnect)
						{
							// The retry builds a fresh request with a new CC.GetNextP value and
							// receives the same result delegate, so the nested run makes the
							// callback. A retry that again gets "not login" can reconnect and nest
							// once more.
							yield return StartCoroutine_Auto(SetUserInfo_Register_Email(newUsername, newPassword, newName, email, result));
						}
						else
						{
							result(OutputData);
						}
					}
					else
					{
						Debug.Log(OutputData["Status"].ToString());
						// Any other failure message passes the parsed reply straight to result.
						result(OutputData);
					}
				}
			}
		}
		// In the retry path, the nested coroutine has already disposed its own WWW before this one
		// is disposed.
		www.Dispose();
	}

	public void SetUserInfo_Password()
	{
		// Starts the coroutine overload with the saved User_Username.
		StartCoroutine(SetUserInfo_Password(PrefData.GetString(SaveStringsOptions.User_Username), "YOUR_NEW_PASSWORD"));
	}

	/// <summary>
	/// Has no callback. Failures only set CurErrorData and ErrorJson and, on a decode error, show
	/// the Dual Login message, while a decoded reply is only logged.
	/// </summary>
	public IEnumerator SetUserInfo_Password(string newUsername, string newPassword)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		// The old and new passwords are joined with "|". For example, a stored "TEMP" and a new
		// "abc" are sent as "TEMP|abc".
		data["Password"] = PrefData.GetString(SaveStringsOptions.User_Password) + "|" + newPassword;
		WWWForm form = new WWWForm();
		int nextP = CC.GetNextP();
		form.AddField("e", CC.EncryptP(data.ToJson(), nextP));
		form.AddField("p", nextP);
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
		Debug.Log(data["Command"].ToString());
		WWW www = new WWW(CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new LitJson.JsonData();
			ErrorJson["Status"] = "Failed";
			// ErrorJson is built but handed to no caller. It stays in the shared field for
			// whatever reads it next.
			ErrorJson["Message"] = www.error;
		}
		else
		{
			CryptographicException Exception = null;
			try
			{
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, nextP)));
			}
			catch (CryptographicException ex)
			{
				CryptographicException e = ex;
				Debug.Log(e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new LitJson.JsonData();
				ErrorJson["Status"] = "Failed";
				ErrorJson["Message"] = "Dual Login";
				Exception = e;
				if (isClient)
				{
					ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
				}
				else
				{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if (Exception == null)
			{
				// The parsed reply is logged and then dropped. Success and failure statuses are
				// treated alike.
				LitJson.JsonData OutputData = LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, nextP)));
				Debug.Log(OutputData.ToJson());
			}
		}
		www.Dispose();
	}

	/// <summary>
	/// The body holds only Command, UID and Email. The handling is the same reconnect-and-retry
	/// scheme as SetUserInfo_Register_Email.
	/// </summary>
	public IEnumerator SetUserInfo_TrailSetEmail(string email, System.Action<LitJson.JsonData> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		data["Email"] = email;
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
		// Logs the full request JSON, so the email address appears in the log.
		Debug.Log(data.ToJson());
		WWW www = new WWW(CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new LitJson.JsonData();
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
			catch (CryptographicException ex)
			{
				CryptographicException e = ex;
				Debug.Log(e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new LitJson.JsonData();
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
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if (Exception == null)
			{
				LitJson.JsonData OutputData = LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
				if (OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if (OutputData["Status"].ToString() != "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					// Only a Message containing "not login" triggers a reconnect. Other failures
					// reach result directly.
					if (OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
						{
							reconnect = value;
						}));
						if (reconnect)
						{
							// The retry reuses email and result. If the reconnect fails, the
							// original non-Success reply is passed to result instead.
							yield return StartCoroutine_Auto(SetUserInfo_TrailSetEmail(email, result));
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

	/// <summary>
	/// Combines the Email variant's rule (credentials only when the stored User_Password is "TEMP")
	/// with Country and a Language code.
	/// </summary>
	public IEnumerator SetUserInfo_Register(string newUsername, string newPassword, string newName, string newLanguage, string newCountry, System.Action<LitJson.JsonData> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "SetUserInfo";
		data["UID"] = s_UID;
		data["Country"] = newCountry;
		if (PrefData.GetString(SaveStringsOptions.User_Password) == "TEMP")
		{
			data["Username"] = newUsername;
			data["Password"] = "TEMP|" + newPassword;
		}
		data["Fullname"] = newName;
		// Maps the three-letter codes to locale tags; for example, "JPN" becomes "ja-jp" and "CHS"
		// becomes "zh-cn". Any other value, including an already mapped tag, is sent unchanged.
		if (newLanguage == "CHT")
		{
			newLanguage = "zh-tw";
		}
		else if (newLanguage == "ENG")
		{
			newLanguage = "en-us";
		}
		else if (newLanguage == "JPN")
		{
			newLanguage = "ja-jp";
		}
		else if (newLanguage == "KOR")
		{
			newLanguage = "ko-kr";
		}
		else if (newLanguage == "CHS")
		{
			newLanguage = "zh-cn";
		}
		// Language is always set, even when newLanguage matched none of the five codes.
		data["Language"] = newLanguage;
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
		Debug.Log(data["Command"].ToString());
		WWW www = new WWW(CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new LitJson.JsonData();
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
			catch (CryptographicException ex)
			{
				CryptographicException e = ex;
				Debug.Log(e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new LitJson.JsonData();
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
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if (Exception == null)
			{
				LitJson.JsonData OutputData = LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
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
						}));
						if (reconnect)
						{
							// newLanguage has already been mapped here, so the retry passes
							// "zh-tw" rather than "CHT". That value matches no code and is sent as
							// is, so the retry sends the same Language as the first attempt.
							yield return StartCoroutine_Auto(SetUserInfo_Register(newUsername, newPassword, newName, newLanguage, newCountry, result));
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

	/// <summary>
	/// Fetches the account for s_UID. The body carries only Command and UID, and the parsed reply
	/// reaches result on Success or after a failed reconnect.
	/// </summary>
	public IEnumerator GetUserInfo(System.Action<LitJson.JsonData> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "GetUserInfo";
		data["UID"] = s_UID;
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
		// Logs the request JSON, which here holds only the command and UID.
		Debug.Log(data.ToJson());
		WWW www = new WWW(CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new LitJson.JsonData();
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
			catch (CryptographicException ex)
			{
				CryptographicException e = ex;
				Debug.Log(e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new LitJson.JsonData();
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
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if (Exception == null)
			{
				LitJson.JsonData OutputData = LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
				if (OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if (OutputData["Status"].ToString() != "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					// A reply saying the session is not logged in is retried once SignIn_Reconnect
					// reports true. Otherwise it goes to result as is.
					if (OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
						{
							reconnect = value;
						}));
						if (reconnect)
						{
							// The retry is a new GetUserInfo call with the same callback, so
							// result fires from the nested run only.
							yield return StartCoroutine_Auto(GetUserInfo(result));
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

	/// <summary>
	/// Sends Command "GetAuthorInfo" with the requested AID alongside the caller's s_UID. Unlike
	/// the other methods, it logs nothing before posting.
	/// </summary>
	public IEnumerator GetSpecificAuthorInfo(string AID, System.Action<LitJson.JsonData> result)
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["Command"] = "GetAuthorInfo";
		data["UID"] = s_UID;
		data["AID"] = AID;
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
		// The request is posted to the same CurSocketURL as the account commands.
		WWW www = new WWW(CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new LitJson.JsonData();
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
			catch (CryptographicException ex)
			{
				CryptographicException e = ex;
				Debug.Log(e);
				CurErrorData.Status = "Failed";
				CurErrorData.Message = www.error;
				ErrorJson = new LitJson.JsonData();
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
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login");
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);
				}
			}
			if (Exception == null)
			{
				LitJson.JsonData OutputData = LitJson.JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
				if (OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if (OutputData["Status"].ToString() != "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					// The reconnect check matches "not login" anywhere in Message, with
					// case-sensitive Contains.
					if (OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						yield return StartCoroutine(SignIn_Reconnect(delegate(bool value)
						{
							reconnect = value;
						}));
						if (reconnect)
						{
							// The retry keeps the same AID and callback, so the caller sees only
							// the final outcome.
							yield return StartCoroutine_Auto(GetSpecificAuthorInfo(AID, result));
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
		// The WWW is released only after any nested retry has completed, because the retry is
		// yielded above.
		www.Dispose();
	}
}
