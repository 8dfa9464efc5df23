/*
 * Sends account and notification requests to the server at CurSocketURL, and finds the device's
 * country from its location. Each server method builds a JSON command and draws P from
 * CC.GetNextP. It posts CC.EncryptP of the body as "e" with P as "p", then waits for the reply and
 * passes CC.DecryptP of it, with that same P, through UnEscapeURL into JsonMapper. Outcomes go to
 * the caller's callback, and failures are also stored in the shared CurErrorData and ErrorJson
 * fields. A "not login" message awaits SignIn_Reconnect; if that succeeds, the same method runs
 * again and its outcome goes to the original callback. The two location methods poll the location
 * service and reverse-geocode the position into a country short name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using System.Net;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml;
using System.Security.Cryptography;


public partial class ComicServer : MonoBehaviour
{

	//Subscribe Push Notification on Mobile
    public IEnumerator Subscribe(string RegistrationID, Action<JsonData> result)
    {
		// Registers RegistrationID for this device under s_UID. Each handled outcome calls result
		// exactly once. After a successful reconnect, the retry makes that call instead of this
		// one.
		Debug.Log ("StartSubscribeForNotification");

		// The body is built by string concatenation, so s_UID, RegistrationID and the device
		// identifier go in as they are. They must hold no quote or backslash for the body to stay
		// valid JSON. Type is always "Android" here, whatever the platform.
		string dataString = "{\n" +
			"\t\t\t\"Command\":\"Subscribe\",\n" +
			"\t\t\t\"UID\":\"" + s_UID + "\",\n" +
			"\t\t\t\"Type\":\"Android\",\n" +
			"\t\t\t\"DID\":\"" + RegistrationID + "\",\n" +
			"\t\t\t\"UUID\":\"" + SystemInfo.deviceUniqueIdentifier + "\"\n" +
			"\t\t\t}";
		Debug.Log (dataString);
		WWWForm form = new WWWForm ();
		// P is drawn once per call and must be the value passed to CC.DecryptP when the reply
		// arrives. A retry draws its own P.
		int P = CC.GetNextP();
		form.AddField ("e", CC.EncryptP(dataString,P));
		form.AddField ("p",P);
		// Client builds send the UID under "u" and others under "a", so exactly one of the two
		// fields is present.
		if (isClient) 
		{
			form.AddField ("u", s_UID);
		} 
		else 
		{
			form.AddField ("a", s_UID);
		}
		if(PrintLogs == true)
			form.AddField("DebugFlags",ServerDebugFlag);
		// Yielding the WWW suspends the coroutine until the post completes or fails.
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty (www.error)) 
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			result (ErrorJson);
		} 
		else 
		{
			// This local records whether the probe decrypt below threw. It lets the catch path
			// skip parsing while still falling through to the Dispose at the end of the method.
			CryptographicException Exception = null;
			try {
				// The output of this probe decrypt is only logged. Only CryptographicException is
				// caught here, so an exception from JsonMapper.ToObject further down ends the
				// coroutine without calling result.
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
			
			} catch (CryptographicException e) {

				Debug.Log (e);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                // A reply that CC.DecryptP rejects is reported to the caller as "Dual Login", and
                // result is called before any message UI is shown.
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                Exception = e;
				// Client builds show the error through ClientMessageManager. Other builds show a
				// confirm box whose action is LoginSystem's RestartEditorConfimation.
				if (isClient == true) {
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} else {
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login"); 
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);	
				}
				
			}
			if(Exception == null)
			{
				// The reply is decrypted a second time with the same P, giving the same text the
				// probe logged. The code reads Status, and reads Message whenever Status is not
				// "Success", so the reply is expected to carry both.
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
				Debug.Log("SUBSCRIBE:::::"+OutputData.ToJson());
				if(OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if(OutputData["Status"].ToString()!= "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					// Session loss is recognised only by the substring "not login" in Message. Any
					// other failure text goes to result unchanged.
					if(OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						// The reconnect coroutine is awaited to completion before the flag is
						// read, and only its callback sets reconnect.
						yield return StartCoroutine(SignIn_Reconnect((value)=>{
							reconnect = value;
							}));
						
						if(reconnect)
						{
							// The retry reuses result, so the caller hears once, from the retry.
							// If the retry sees "not login" again, it reconnects and nests one
							// level deeper.
							yield return StartCoroutine_Auto(Subscribe(RegistrationID,result));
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

		// Reached on every path that does not throw, including the Dual Login path and after a
		// retry has finished.
		www.Dispose ();
    }
	
	public IEnumerator Unsubscribe(string RegistrationID, Action<JsonData> result)
	{	
		// Uses the same form fields, reply handling and reconnect retry as Subscribe.
		// RegistrationID is not placed in the body; it is only passed on to the retry.
		string dataString = "{\n" +
			"\t\t\t\"Command\"  : \"Subscribe\",\n" +
			"\t\t\t\"UID\"   : \"" + s_UID + "\",\n" +
			"\t\t\t\"Type\"   : \"Android\",\n" +
			"\t\t\t\n" +
			"\t\t\t\"UUID\"   :\"" + SystemInfo.deviceUniqueIdentifier + "\"\n" +
			"\t\t\t}";
		WWWForm form = new WWWForm ();
		int P = CC.GetNextP();
		form.AddField ("e", CC.EncryptP(dataString,P));
		form.AddField ("p",P);
		if (isClient) 
		{
			form.AddField ("u", s_UID);
		} 
		else 
		{
			form.AddField ("a", s_UID);
		}
		if(PrintLogs == true)
			form.AddField("DebugFlags",ServerDebugFlag);

		Debug.Log(dataString);
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		// The numbered Debug.Log calls mark how far the reply handling got.
		Debug.Log(1);
		if (!string.IsNullOrEmpty (www.error)) 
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
			try {
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));

			} catch (CryptographicException e) {

				Debug.Log (e);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                Exception = e;
				if (isClient == true) {
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} else {
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login"); 
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);	
				}
				
			}
			if(Exception == null)
			{
				Debug.Log(2);
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
				Debug.Log(OutputData.ToString());
				if(OutputData["Status"].ToString() == "Success")
				{
					Debug.Log(3);
					result(OutputData);
				}
				else if(OutputData["Status"].ToString()!= "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					if(OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						yield return StartCoroutine(SignIn_Reconnect((value)=>{
							reconnect = value;
						}));
						
						if(reconnect)
						{
							yield return StartCoroutine_Auto(Unsubscribe(RegistrationID,result));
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

		www.Dispose ();
		
	}







	/// <summary>
	/// Sends UID, Email and Code under ConfirmEmail. The body is built as JsonData, so LitJson
	/// serialises and escapes the values. No "u" or "a" form field is added, so the UID travels
	/// only inside the body.
	/// </summary>
	public IEnumerator ConfirmEmail(string UID, string Email, string Code, Action<JsonData> result)
	{
		JsonData data = new JsonData();
		data["Command"]   = "ConfirmEmail";
		data["UID"]		  = UID;
		data["Email"]  	  = Email;
		data["Code"]	  = Code;
		
		WWWForm form = new WWWForm ();
		int P = CC.GetNextP();
		// CC.Key and CC.IV are set to their default values before CC.EncryptP runs, so both this
		// encryption and the later CC.DecryptP of the reply come after the reset.
		CC.Key = CC.DefaultKey;
		CC.IV = CC.DefaultIV;
		form.AddField ("e", CC.EncryptP(data.ToJson(),P));
		form.AddField ("p",P);
		if(PrintLogs == true)
			form.AddField("DebugFlags",ServerDebugFlag);

		Debug.Log (data.ToJson ());
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty (www.error)) 
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			result (ErrorJson);
		} 
		else 
		{
			
			CryptographicException Exception = null;
			try {
				
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
				
			} catch (CryptographicException e) {
				
				Debug.Log (e);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                Exception = e;
				if (isClient == true)
				{
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} 
				else 
				{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login"); 
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);	
				}
				
			}
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
				if(OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if(OutputData["Status"].ToString()!= "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					if(OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						yield return StartCoroutine(SignIn_Reconnect((value)=>{
							reconnect = value;
							}));
						
						if(reconnect)
						{
							// The retry passes the caller's UID argument again, not s_UID.
							yield return StartCoroutine_Auto(ConfirmEmail(UID,Email,Code,result));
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
		
		www.Dispose ();
	}

	/// <summary>
	/// Sends a SignUp command carrying Username, Password, Email and the result of
	/// EditorCore.LanguageStringForServer for the system language name. Like ConfirmEmail, it
	/// resets CC.Key and CC.IV first and adds no "u" or "a" field.
	/// </summary>
	public IEnumerator SendEmailToExistedAccount(string Username, string Password, string Email, Action<JsonData> result)
	{
		JsonData data = new JsonData();
		
		data["Command"] = "SignUp";
		data["Username"] = Username;
		data["Password"] = Password;
		data["Language"] = EditorCore.LanguageStringForServer(Application.systemLanguage.ToString());
		data["Email"] = Email;
		
		WWWForm form = new WWWForm ();
		int P = CC.GetNextP();
		CC.Key = CC.DefaultKey;
		CC.IV = CC.DefaultIV;
		form.AddField ("e", CC.EncryptP(data.ToJson(),P));
		form.AddField ("p",P);
		if(PrintLogs == true)
			form.AddField("DebugFlags",ServerDebugFlag);

		// Only the command name is logged here, so the password in the body does not reach the
		// log.
		Debug.Log (data["Command"].ToString ());
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty (www.error)) 
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			result (ErrorJson);
		} 
		else 
		{
			
			CryptographicException Exception = null;
			try {
				
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
				
			} catch (CryptographicException e) {
				
				Debug.Log (e);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                Exception = e;
				if (isClient == true)
				{
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} 
				else 
				{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login"); 
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);	
				}
				
			}
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
				if(OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if(OutputData["Status"].ToString()!= "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					if(OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						yield return StartCoroutine(SignIn_Reconnect((value)=>{
							reconnect = value;
							}));
						
						if(reconnect)
						{
							// This retry uses StartCoroutine rather than StartCoroutine_Auto. In
							// both cases the outer coroutine waits for the retry to finish before
							// disposing its own request.
							yield return StartCoroutine(SendEmailToExistedAccount(Username, Password, Email,result));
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
		
		www.Dispose ();
	}

	/// <summary>
	/// Sends the same SignUp command as SendEmailToExistedAccount, but with Code in place of
	/// Password; the two bodies differ only in that field.
	/// </summary>
	public IEnumerator ActivateExistedAccount(string Username, string Email, string Code, Action<JsonData> result)
	{
		JsonData data = new JsonData();
		
		data["Command"] = "SignUp";
		data["Username"] = Username;
		data["Code"] = Code;
		data["Language"] = EditorCore.LanguageStringForServer(Application.systemLanguage.ToString());
		data["Email"] = Email;
		
		WWWForm form = new WWWForm ();
		int P = CC.GetNextP();
		CC.Key = CC.DefaultKey;
		CC.IV = CC.DefaultIV;
		form.AddField ("e", CC.EncryptP(data.ToJson(),P));
		form.AddField ("p",P);
		if(PrintLogs == true)
			form.AddField("DebugFlags",ServerDebugFlag);

		// Unlike SendEmailToExistedAccount, this logs the whole body, including Code.
		Debug.Log (data.ToJson ());
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty (www.error)) 
		{
			CurErrorData.Status = "Failed";
            CurErrorData.Message = www.error;
            ErrorJson = new JsonData();
            ErrorJson["Status"] = "Failed";
            ErrorJson["Message"] = www.error;
            result (ErrorJson);
		} 
		else 
		{
			
			CryptographicException Exception = null;
			try {
				
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
				
			} catch (CryptographicException e) {
				
				Debug.Log (e);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                Exception = e;
				if (isClient == true)
				{
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} 
				else 
				{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login"); 
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);	
				}
				
			}
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
				if(OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if(OutputData["Status"].ToString()!= "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					if(OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						yield return StartCoroutine(SignIn_Reconnect((value)=>{
							reconnect = value;
							}));
						
						if(reconnect)
						{
							yield return StartCoroutine(ActivateExistedAccount(Username, Email, Code,result));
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
		
		www.Dispose ();
	}

	
	
	/// <summary>
	/// Looks up the country code only when the user has enabled location. On any failure the
	/// coroutine ends without calling result, so callers cannot rely on the callback firing.
	/// </summary>
	public IEnumerator GetCountry(Action<string> result)
	{
		if (Input.location.isEnabledByUser)
		{
			
			// Start service before querying location
			Input.location.Start();
			
			// Wait until service initializes
			int maximumWait = 20;
			// The loop waits one second per pass, for at most 20 passes. For example, if the
			// service leaves Initializing after 3 passes, maximumWait is 17 and the check below
			// lets it through.
			while (Input.location.status == LocationServiceStatus.Initializing && maximumWait > 0)
			{
				yield return new WaitForSeconds(1);
				maximumWait--;
			}
			
			// Service didn't initialize in 20 seconds
			if (maximumWait < 1)
			{
				// The service is stopped before each early exit so it does not stay on after this
				// coroutine ends.
				Input.location.Stop();
				yield break;
			}
			
			// Connection has failed
			if (Input.location.status == LocationServiceStatus.Failed)
			{
				Input.location.Stop();
				yield break;
			}
			else
			{
				// Access granted and location value could be retrieved
				float latitude = Input.location.lastData.latitude;
				// The service is stopped right after this single reading, since one position is
				// all the lookup uses.
				float longitude = Input.location.lastData.longitude;
				
				// Stop service if there is no need to query location updates continuously
				Input.location.Stop();
				// The coordinates are turned into text with float ToString and placed in the
				// latlng query of a reverse-geocoding request that asks for XML.
				WWW www = new WWW("https://maps.googleapis.com/maps/api/geocode/xml?latlng=" + latitude + "," + longitude + "&sensor=true");
				yield return www;
				if (www.error != null) 
				{
					yield break;
				}
				else
				{
					
					XmlDocument reverseGeocodeResult = new XmlDocument();
					// With no resolver, LoadXml does not fetch external DTDs or entities named in
					// the reply.
					reverseGeocodeResult.XmlResolver = null;
					print("Country : " + www.text);
					reverseGeocodeResult.LoadXml(www.text);
					// The text of the first status element must be "OK"; otherwise the coroutine
					// stops without a result.
					if (reverseGeocodeResult.GetElementsByTagName("status").Item(0).ChildNodes.Item(0).Value != "OK")
						yield break;
					string countryCode = null;
					bool countryFound = false;
					// Only the first result element is scanned. Within each address_component the
					// inner loop runs to its end, so countryCode holds that component's short_name
					// whatever the child order. The outer loop stops after the first component
					// typed country. For example, a locality component sets countryCode but not
					// the flag; the next, country-typed component overwrites countryCode, sets the
					// flag, and ends the loop.
					foreach (XmlNode eachAdressComponent in reverseGeocodeResult.GetElementsByTagName("result").Item(0).ChildNodes)
					{
						if (eachAdressComponent.Name == "address_component")
						{
							foreach (XmlNode eachAddressAttribute in eachAdressComponent.ChildNodes)
							{
								if (eachAddressAttribute.Name == "short_name")
								{
									countryCode = eachAddressAttribute.FirstChild.Value;
								}
								if (eachAddressAttribute.Name == "type" && eachAddressAttribute.FirstChild.Value == "country")
								{
									countryFound = true;
								}
							}
							if (countryFound)
								break;
						}
					}
					if (countryFound && countryCode != null)
					{
						// ForceToChina replaces the detected code with "CN" only after a country
						// was found, so a failed lookup still yields nothing.
						if(ForceToChina == true)
						{
							countryCode = "CN";
						}
						// The code is saved to PrefData before result is called, so the stored
						// value is already present when the callback runs.
						PrefData.SetString (SaveStringsOptions.User_CountryCode, countryCode);
						print("Country : " + countryCode);
						result(countryCode);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Runs the same location and reverse-geocoding steps as GetCountry and reports the country
	/// short_name, not a city. It differs only in not applying ForceToChina.
	/// </summary>
	public IEnumerator GetCityOfChina(Action<string> result)
	{
		if (Input.location.isEnabledByUser)
		{
			
			// Start service before querying location
			Input.location.Start();
			
			// Wait until service initializes
			int maximumWait = 20;
			while (Input.location.status == LocationServiceStatus.Initializing && maximumWait > 0)
			{
				yield return new WaitForSeconds(1);
				maximumWait--;
			}
			
			// Service didn't initialize in 20 seconds
			if (maximumWait < 1)
			{
				Input.location.Stop();
				yield break;
			}
			
			// Connection has failed
			if (Input.location.status == LocationServiceStatus.Failed)
			{
				Input.location.Stop();
				yield break;
			}
			else
			{
				// Access granted and location value could be retrieved
				float latitude = Input.location.lastData.latitude;
				float longitude = Input.location.lastData.longitude;
				
				// Stop service if there is no need to query location updates continuously
				Input.location.Stop();
				WWW www = new WWW("https://maps.googleapis.com/maps/api/geocode/xml?latlng=" + latitude + "," + longitude + "&sensor=true");
				yield return www;
				if (www.error != null) 
				{
					yield break;
				}
				else
				{
					
					XmlDocument reverseGeocodeResult = new XmlDocument();
					reverseGeocodeResult.XmlResolver = null;
					print("Country : " + www.text);
					reverseGeocodeResult.LoadXml(www.text);
					if (reverseGeocodeResult.GetElementsByTagName("status").Item(0).ChildNodes.Item(0).Value != "OK")
						yield break;
					string countryCode = null;
					bool countryFound = false;
					foreach (XmlNode eachAdressComponent in reverseGeocodeResult.GetElementsByTagName("result").Item(0).ChildNodes)
					{
						if (eachAdressComponent.Name == "address_component")
						{
							foreach (XmlNode eachAddressAttribute in eachAdressComponent.ChildNodes)
							{
								if (eachAddressAttribute.Name == "short_name")
								{
									countryCode = eachAddressAttribute.FirstChild.Value;
								}
								if (eachAddressAttribute.Name == "type" && eachAddressAttribute.FirstChild.Value == "country")
								{
									countryFound = true;
								}
							}
							if (countryFound)
								break;
						}
					}
					if (countryFound && countryCode != null)
					{
						// Writes the same PrefData key as GetCountry, so whichever of the two
						// finishes last leaves its value stored.
						PrefData.SetString (SaveStringsOptions.User_CountryCode, countryCode);
						print("Country : " + countryCode);
						result(countryCode);
					}
				}
			}
		}
	}
	
	
	/// <summary>
	/// Creates an event with Title and Description for s_UID. It uses the same form fields, reply
	/// handling and reconnect retry as Subscribe.
	/// </summary>
	public IEnumerator CreateEvent(string Title, string Description, Action<JsonData> result)
	{
		JsonData data = new JsonData();
		
		data["Command"] = "CreateEvent";
		data["UID"] = s_UID;
		data["Title"] = Title;
		data["Description"] = Description;
		
		WWWForm form = new WWWForm ();
		int P = CC.GetNextP();
		form.AddField ("e", CC.EncryptP(data.ToJson(),P));
		form.AddField ("p",P);
		if (isClient) 
		{
			form.AddField ("u", s_UID);
		} 
		else 
		{
			form.AddField ("a", s_UID);
		}
		if(PrintLogs == true)
			form.AddField("DebugFlags",ServerDebugFlag);
		
		Debug.Log (data.ToJson ());
		WWW www = new WWW (CurSocketURL, form);
		yield return www;
		if (!string.IsNullOrEmpty (www.error)) 
		{
			CurErrorData.Status = "Failed";
			CurErrorData.Message = www.error;
			ErrorJson = new JsonData();
			ErrorJson["Status"] = "Failed";
			ErrorJson["Message"] = www.error;
			result (ErrorJson);
		} 
		else 
		{

			// The raw reply is logged before the probe decrypt, so it appears even when decryption
			// fails.
			Debug.Log(www.text);
			CryptographicException Exception = null;
			try {
				Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
				
			} catch (CryptographicException e) {
				
				Debug.Log (e);

                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
                ErrorJson["Status"] = "Failed";
                ErrorJson["Message"] = "Dual Login";
                result(ErrorJson);

                Exception = e;
				if (isClient == true)
				{
					ClientMessageManager.Instance.SetTitleAndMessage (ErrorJson);
				} 
				else 
				{
					SingletonMonoBehaviour<MessageSystem>.Instance.SetMessage("Dual Login"); 
					SingletonMonoBehaviour<MessageSystem>.Instance.ShowConfirmMessage(SingletonMonoBehaviour<LoginSystem>.Instance.RestartEditorConfimation);	
				}
				
			}
			if(Exception == null)
			{
				JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text,P)));
				if(OutputData["Status"].ToString() == "Success")
				{
					result(OutputData);
				}
				else if(OutputData["Status"].ToString()!= "Success")
				{
					Debug.Log(OutputData["Status"].ToString());
					if(OutputData["Message"].ToString().Contains("not login"))
					{
						bool reconnect = false;
						yield return StartCoroutine(SignIn_Reconnect((value)=>{
							reconnect = value;
							}));
						
						if(reconnect)
						{
							yield return StartCoroutine_Auto(CreateEvent(Title, Description, result));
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
		
		www.Dispose ();
	}
    
}
