/*
 * Sends one registry read and five registry writes for the current player to the server, each as
 * an HTTP POST run from a Unity coroutine. Each method builds a query object, serializes it with
 * Newtonsoft, encrypts it with the key number from CC.GetNextP, and posts it with that number and
 * the player id. The reply is decrypted with the same number, URL-unescaped and parsed with
 * LitJson. A network error or an undecryptable reply ends in a "Failed" object, and the
 * undecryptable case also shows a "Dual Login" prompt. A reply whose message contains "not login"
 * runs SignIn_Reconnect and, if that reports true, reruns the same method; failures overwrite the
 * shared ErrorJson and CurErrorData.
 */
using UnityEngine;
using LitJson;
using Newtonsoft.Json;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;

public partial class ComicServer : UnityEngine.MonoBehaviour {

	#region Phase 3 Register API

	/// <summary>
	/// Reads the stored profile data under the "Platform/Android/&lt;device id&gt;" key for the
	/// current player. The result callback gets the failed reply if a lapsed session cannot be
	/// signed in again.
	/// </summary>
	private IEnumerator GetRegistryData(System.Action<JsonData> result) {

		// The key joins "Platform/Android/" and SystemInfo.deviceUniqueIdentifier, so each device
		// reads its own entry for the uid.
		GetRegistryQuery<string, string, string> account = new GetRegistryQuery<string, string, string> ("GetRegistryData", ComicServer.s_UID, "Platform/Android/" + SystemInfo.deviceUniqueIdentifier);

		WWWForm w = new WWWForm ();
		//***** Comment below if testing offline ********************************
		int PNum = CC.GetNextP ();
		// PNum goes out as field "p" beside the ciphertext, and the same PNum decrypts the reply
		// below. It must stay unchanged between the two, or the reply fails to decrypt and takes
		// the Dual Login path.
		w.AddField ("e", CC.EncryptP (JsonConvert.SerializeObject (account), PNum));
		w.AddField ("p", PNum);
		//***** Comment above if testing offline ********************************
		//***** Comment below if testing locally ********************************
		if (isClient) {
			// Client builds send the uid as "u" and other builds as "a"; a request carries exactly
			// one of the two.
			w.AddField ("u", ComicServer.s_UID);
		} else {
			w.AddField ("a", ComicServer.s_UID);
		}
		//***** Comment above if testing locally ********************************

		if (PrintLogs) {
			// DebugFlags is added only while PrintLogs is set, so normal requests carry no debug
			// field.
			w.AddField ("DebugFlags", ComicServer.ServerDebugFlag);
		}
			
		WWW www = new WWW (CurSocketURL, w);
		yield return www;

		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			// A fresh JsonData replaces the shared ErrorJson, so keys left over from an earlier
			// failure are not carried into this one.
			ErrorJson = new JsonData ();

			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;

			result (ErrorJson);
		} else {
            System.Exception currentException = null;

            //***** Comment below if testing offline ******
            try
            {
                // This decryption only logs the reply and detects a key mismatch. A
                // CryptographicException here is reported as "Dual Login"; the reply is decrypted
                // a second time below for parsing.
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, PNum)));
            }
            catch (CryptographicException e)
            {
                // Recording the exception carries the failure past the try/catch so the request
                // can be disposed and the coroutine stopped before any parsing.
                currentException = e;
                
                //Dual Login
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";

                // The callback runs before the prompt is shown, so callers see the failure first.
                result(ErrorJson);

                if (isClient)
                {
                    // Client builds show the title and message from ErrorJson. Other builds show a
                    // confirm box whose answer goes to
                    // LoginSystem.Instance.RestartEditorConfimation.
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(LoginSystem.Instance.RestartEditorConfimation));
                }
            }

            if (currentException != null)
            {
                // Disposing before yield break releases the request, because the Dispose at the
                // end of the method is never reached on this path.
                www.Dispose();

                yield break;
            }
            //***** Comment above if testing offline ******

            JsonData data = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP(www.text, PNum)));

            // Only a Status equal to exactly "Success" passes the parsed reply straight to result.
            // Any other text, such as "Failed", goes to the branch below.
            if (data ["Status"].ToString () == "Success") {
					result (data);
			} else if (data ["Status"].ToString () != "Success") {

				Debug.Log (data ["Status"].ToString ());

                // This is a substring match, so any server message containing "not login" counts
                // as a lapsed session and triggers a sign-in.
                if (data["Message"].ToString().Contains("not login"))
                {
                    //*****  Reconnect  *****//
                    bool bSenceChange = false;

                    // SignIn_Reconnect runs to completion first; its callback stores in
                    // bSenceChange whether sign-in succeeded.
                    yield return StartCoroutine(SignIn_Reconnect(delegate (bool value)
                    {
                        bSenceChange = value;
                    }));

                    // When sign-in fails, result gets the failed reply.
                    if (bSenceChange)
                    {
                        // Rerunning the whole method with the same callback means the rerun calls
                        // result, not this run. This code sets no limit, so a reply that keeps
                        // saying "not login" after each successful sign-in starts another round.
                        yield return StartCoroutine_Auto(GetRegistryData(result));
                    }
                    else
                        result(data);

                    //*****  Reconnect  *****//
                }
                else
                {
                    // Any other non-success reply reaches the caller unchanged, including the
                    // server's own Status and Message.
                    result(data);
                }
			}

			// The request is released only after the callback has run or the rerun has finished.
			www.Dispose ();
		}
	}

	#endregion Phase 3 Register API

	#region Phase 3 Set Player Registry Data

	/// <summary>
	/// Writes an episode's current comment count for this player. It follows the same request,
	/// decrypt and reconnect steps as GetRegistryData.
	/// </summary>
	public IEnumerator SetRegistryData_EID_CommentCount(EpisodeData nED, System.Action<JsonData> result)
	{
		// The key nests uid, story SID and episode EID; for example, uid "u1", SID "s2" and EID
		// "e3" give "UserData/u1/s2/e3/CommentCount". The value is the int count of
		// nED.curCommentData.Comments, so nED.StoryBelongs and nED.curCommentData must be set
		// before the call.
		SetRegistryQuery<string, string, string, int> account = new SetRegistryQuery<string, string, string, int> ("SetRegistryData", ComicServer.s_UID, "UserData/" + ComicServer.s_UID + "/" + nED.StoryBelongs.SID + "/" + nED.EID + "/CommentCount", nED.curCommentData.Comments.Count);

		WWWForm w = new WWWForm ();
		//***** Comment below if testing offline ********************************
		int PNum = CC.GetNextP ();
		// As with the read, the PNum sent here is the one that decrypts the reply.
		w.AddField ("e", CC.EncryptP (JsonConvert.SerializeObject (account), PNum));
		w.AddField ("p", PNum);
		//***** Comment above if testing offline ********************************

		//***** Comment below if testing locally ********************************
		if (isClient) {
			w.AddField ("u", ComicServer.s_UID);
		} else {
			w.AddField ("a", ComicServer.s_UID);
		}
		//***** Comment above if testing locally ********************************

		if (PrintLogs) {
			w.AddField ("DebugFlags", ComicServer.ServerDebugFlag);
		}

		// The form is posted, and the coroutine resumes once the request is finished.
		WWW www = new WWW (CurSocketURL, w);
		yield return www;
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();

			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;

			result (ErrorJson);
		} else {
            System.Exception currentException = null;

            //***** Comment below if testing offline ******
            try
            {
                // A reply encrypted under another key throws here and is handled as Dual Login.
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, PNum)));
            }
            catch (CryptographicException e)
            {
                currentException = e;
                
                //Dual Login
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";

                result(ErrorJson);

                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(LoginSystem.Instance.RestartEditorConfimation));
                }
            }

            // Stops the write once the Dual Login failure has been reported, so the reply is never
            // parsed.
            if (currentException != null)
            {
                www.Dispose();

                yield break;
            }
            //***** Comment above if testing offline ******

            JsonData data = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP(www.text, PNum)));

            if (data ["Status"].ToString () == "Success") {
					result (data);
				} else if (data ["Status"].ToString () != "Success") {

				Debug.Log (data ["Status"].ToString ());

                 // A lapsed session re-signs in before retrying the same write.
                 if (data["Message"].ToString().Contains("not login"))
                 {
					//*****  Reconnect  *****//
					bool bSenceChange = false;

					yield return StartCoroutine(SignIn_Reconnect(delegate (bool value)
					 {
						 bSenceChange = value;
					 }));

					if (bSenceChange)
					{
						// The retry passes the same EpisodeData, so the count is read again from
						// nED at that moment, not from the first attempt.
						yield return StartCoroutine_Auto(SetRegistryData_EID_CommentCount(nED, result));
					}
					else
						result(data);
					//*****  Reconnect  *****//
				}
                else
                {
                    result(data);
                }
			}

			// Released after the callback or the retry has finished.
			www.Dispose ();
		}
	}

	/// <summary>
	/// Stores the player's city string under a fixed key. The uid travels inside the query rather
	/// than in the key path.
	/// </summary>
	public IEnumerator SetRegistryData_User_City(string city, System.Action<JsonData> result)
	{
		// The city is sent exactly as given; this method does not check for an empty or null
		// value.
		SetRegistryQuery<string, string, string, string> account = new SetRegistryQuery<string, string, string, string> ("SetRegistryData", ComicServer.s_UID, "UserData/Location/City", city);

		WWWForm w = new WWWForm ();

		//***** Comment below if testing offline ********************************
		int PNum = CC.GetNextP ();
		w.AddField ("e", CC.EncryptP (JsonConvert.SerializeObject (account), PNum));
		w.AddField ("p", PNum);
		//***** Comment above if testing offline ********************************

		//***** Comment below if testing locally ********************************
		if (isClient) {
			w.AddField ("u", ComicServer.s_UID);
		} else {
			w.AddField ("a", ComicServer.s_UID);
		}
		//***** Comment above if testing locally ********************************

		if (PrintLogs) {
			w.AddField ("DebugFlags", ComicServer.ServerDebugFlag);
		}

		// Posts the encrypted write and waits for the reply.
		WWW www = new WWW (CurSocketURL, w);
		yield return www;
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();

			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;

			result (ErrorJson);
		} else {
            System.Exception currentException = null;

            //***** Comment below if testing offline ******
            try
            {
                // A decryption failure here switches to the Dual Login path.
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, PNum)));
            }
            catch (CryptographicException e)
            {
                currentException = e;
                
                //Dual Login
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";

                result(ErrorJson);

                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(LoginSystem.Instance.RestartEditorConfimation));
                }
            }

            if (currentException != null)
            {
                www.Dispose();

                yield break;
            }
            //***** Comment above if testing offline ******

            JsonData data = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP(www.text, PNum)));

            if (data ["Status"].ToString () == "Success") {
					result (data);
				} else if (data ["Status"].ToString () != "Success") {

				Debug.Log (data ["Status"].ToString ());

                if (data["Message"].ToString().Contains("not login"))
                {
					//*****  Reconnect  *****//
					bool bSenceChange = false;

					yield return StartCoroutine(SignIn_Reconnect(delegate (bool value)
					{
						bSenceChange = value;
					}));

					if (bSenceChange)
					{
						// The retry reuses the same city and callback.
						yield return StartCoroutine_Auto(SetRegistryData_User_City(city, result));
					}
					else
						result(data);
					//*****  Reconnect  *****//
				}
                else
                {
                    result(data);
                }
			}

			// The request is released after every non-Dual-Login path.
			www.Dispose ();
		}
	}

	/// <summary>
	/// Stores an error string under "UserData/Err". Unlike the other methods, this one never calls
	/// result on any path, so a caller learns the outcome only through ErrorJson, CurErrorData or
	/// the Dual Login prompt.
	/// </summary>
	public IEnumerator SetRegistryData_User_RegistryError(string error, System.Action<JsonData> result = null)
	{
		// The error string is serialized as the value of the write exactly as passed in.
		SetRegistryQuery<string, string, string, string> account = new SetRegistryQuery<string, string, string, string> ("SetRegistryData", ComicServer.s_UID, "UserData/Err", error);

		WWWForm w = new WWWForm ();

		//***** Comment below if testing offline ********************************
		int PNum = CC.GetNextP ();
		w.AddField ("e", CC.EncryptP (JsonConvert.SerializeObject (account), PNum));
		w.AddField ("p", PNum);
		//***** Comment above if testing offline ********************************

		//***** Comment below if testing locally ********************************
		if (isClient) {
			w.AddField ("u", ComicServer.s_UID);
		} else {
			w.AddField ("a", ComicServer.s_UID);
		}
		//***** Comment above if testing locally ********************************

		if (PrintLogs) {
			w.AddField ("DebugFlags", ComicServer.ServerDebugFlag);
		}
			
		WWW www = new WWW (CurSocketURL, w);
		yield return www;

		// A transport failure only fills ErrorJson and CurErrorData here; no callback runs.
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();

			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;
		} else {
            System.Exception currentException = null;

            //***** Comment below if testing offline ******
            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, PNum)));
            }
            catch (CryptographicException e)
            {
                currentException = e;
                
                //Dual Login
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";

                // The Dual Login prompt is still shown even though no callback runs.
                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(LoginSystem.Instance.RestartEditorConfimation));
                }
            }

            if (currentException != null)
            {
                www.Dispose();

                yield break;
            }
            //***** Comment above if testing offline ******

            JsonData data = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP(www.text, PNum)));

            // A successful write takes no further action.
            if (data ["Status"].ToString () == "Success") {
				} else if (data ["Status"].ToString () != "Success") {

				// The failed Status is logged, and nothing else reports it unless the message asks
				// for a sign-in.
				Debug.Log (data ["Status"].ToString ());

                if (data["Message"].ToString().Contains("not login"))
                {
					//*****  Reconnect  *****//
					bool bSenceChange = false;

					yield return StartCoroutine(SignIn_Reconnect(delegate (bool value)
					{
						bSenceChange = value;
					}));

					if (bSenceChange)
					{
						// The retry passes only the error text, so its result stays null. If
						// sign-in fails, the write is dropped with no further action.
						yield return StartCoroutine_Auto(SetRegistryData_User_RegistryError(error));
					}
					//*****  Reconnect  *****//
				}
			}

			// Released once the reply has been handled.
			www.Dispose ();
		}
	}

	/// <summary>
	/// Stores the given email string for the player under "UserData/Email", with the same reply
	/// handling as the city write.
	/// </summary>
	public IEnumerator SetRegistryData_User_Email(string Email, System.Action<JsonData> result)
	{
		// Email is sent as given, with no format check in this method.
		SetRegistryQuery<string, string, string, string> account = new SetRegistryQuery<string, string, string, string> ("SetRegistryData", ComicServer.s_UID, "UserData/Email", Email);

		WWWForm w = new WWWForm ();

		//***** Comment below if testing offline ********************************
		int PNum = CC.GetNextP ();
		w.AddField ("e", CC.EncryptP (JsonConvert.SerializeObject (account), PNum));
		w.AddField ("p", PNum);
		//***** Comment above if testing offline ********************************

		//***** Comment below if testing locally ********************************
		if (isClient) {
			w.AddField ("u", ComicServer.s_UID);
		} else {
			w.AddField ("a", ComicServer.s_UID);
		}
		//***** Comment above if testing locally ********************************

		if (PrintLogs) {
			w.AddField ("DebugFlags", ComicServer.ServerDebugFlag);
		}

		// The encrypted write is posted, and the coroutine waits for it.
		WWW www = new WWW (CurSocketURL, w);
		yield return www;
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();

			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;

			result (ErrorJson);
		} else {
            System.Exception currentException = null;

            //***** Comment below if testing offline ******
            try
            {
                // A reply that fails to decrypt with PNum is reported as Dual Login.
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, PNum)));
            }
            catch (CryptographicException e)
            {
                currentException = e;
                
                //Dual Login
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";

                result(ErrorJson);

                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(LoginSystem.Instance.RestartEditorConfimation));
                }
            }

            if (currentException != null)
            {
                www.Dispose();

                yield break;
            }
            //***** Comment above if testing offline ******

            JsonData data = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP(www.text, PNum)));

            // Only an exact "Success" Status forwards the parsed reply.
            if (data ["Status"].ToString () == "Success") {
					result (data);
				} else if (data ["Status"].ToString () != "Success") {

				Debug.Log (data ["Status"].ToString ());

                if (data["Message"].ToString().Contains("not login"))
                {
					//*****  Reconnect  *****//
					bool bSenceChange = false;

					yield return StartCoroutine(SignIn_Reconnect(delegate (bool value)
					{
						bSenceChange = value;
					}));

					if (bSenceChange)
					{
						// The retry reuses Email and result, so the caller gets one callback from
						// the rerun.
						yield return StartCoroutine_Auto(SetRegistryData_User_Email(Email, result));
					}
					else
						result(data);
					//*****  Reconnect  *****//
				}
                else
                {
                    result(data);
                }
			}

			// Released after the callback or retry.
			www.Dispose ();
		}
	}

	/// <summary>
	/// Private to ComicServer; it stores the gender string under "UserData/Gender" with the same
	/// request, decrypt and reconnect steps as the other writes.
	/// </summary>
	IEnumerator SetRegistryData_User_Gender(string Gender, System.Action<JsonData> result)
	{
		// Gender is written as the raw string passed in; no set of allowed values is enforced
		// here.
		SetRegistryQuery<string, string, string, string> account = new SetRegistryQuery<string, string, string, string> ("SetRegistryData", ComicServer.s_UID, "UserData/Gender", Gender);

		WWWForm w = new WWWForm ();

		//***** Comment below if testing offline ********************************
		int PNum = CC.GetNextP ();
		w.AddField ("e", CC.EncryptP (JsonConvert.SerializeObject (account), PNum));
		w.AddField ("p", PNum);
		//***** Comment above if testing offline ********************************

		//***** Comment below if testing locally ********************************
		if (isClient) {
			w.AddField ("u", ComicServer.s_UID);
		} else {
			w.AddField ("a", ComicServer.s_UID);
		}
		//***** Comment above if testing locally ********************************

		if (PrintLogs) {
			w.AddField ("DebugFlags", ComicServer.ServerDebugFlag);
		}

		// Posts the write and waits.
		WWW www = new WWW (CurSocketURL, w);
		yield return www;
		if (!string.IsNullOrEmpty (www.error)) {
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData ();

			ErrorJson ["Status"] = "Failed";
			ErrorJson ["Message"] = www.error;

			result (ErrorJson);
		} else {
            System.Exception currentException = null;

            //***** Comment below if testing offline ******
            try
            {
                // A key mismatch on the reply throws here and takes the Dual Login branch.
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, PNum)));
            }
            catch (CryptographicException e)
            {
                currentException = e;
                
                //Dual Login
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();

                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";

                result(ErrorJson);

                if (isClient)
                {
                    ClientMessageManager.Instance.SetTitleAndMessage(ErrorJson);
                }
                else
                {
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(new MessageSystem.BoolDelegate(LoginSystem.Instance.RestartEditorConfimation));
                }
            }

            if (currentException != null)
            {
                www.Dispose();

                yield break;
            }
            //***** Comment above if testing offline ******

            JsonData data = JsonMapper.ToObject (WWW.UnEscapeURL (CC.DecryptP(www.text, PNum)));

            if (data ["Status"].ToString () == "Success") {
					result (data);
				} else if (data ["Status"].ToString () != "Success") {

				Debug.Log (data ["Status"].ToString ());

                // A lapsed session triggers a sign-in before the retry.
                if (data["Message"].ToString().Contains("not login"))
                {
					//*****  Reconnect  *****//
					bool bSenceChange = false;

					yield return StartCoroutine(SignIn_Reconnect(delegate (bool value)
					{
						bSenceChange = value;
					}));

					if (bSenceChange)
					{
						// The retry reruns the full write with the same Gender and callback.
						yield return StartCoroutine_Auto(SetRegistryData_User_Gender(Gender, result));
					}
					else
						result(data);
					//*****  Reconnect  *****//
				}
                else
                {
                    result(data);
                }
			}

			// The request is released after the reply has been handled.
			www.Dispose ();
		}
	}

	#endregion 
}
