/*
 * Shares authors (AID), series (SID) and episodes (EID) and records the share with the comic
 * server. The Facebook post methods store the ID in a static field and start the loading
 * indicator. The matching completion handler later reads that ID, ends loading and either shows
 * the error or starts the server flag coroutine. The Twitter post methods build the text and start
 * the post and flag coroutines together. Each flag coroutine waits for ComicServer, and on
 * "Success" it shows a message and closes the sharing panel for that kind of item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using LitJson;


public class FacebookTwitterManager : MonoBehaviour {
	
	/// <summary>
	/// Assigned in Start, so it is null before Start has run.
	/// </summary>
	public static FacebookTwitterManager Instance;
    public string TwitterConsumerKey;
    public string TwitterConsumerSecret;
	public static string screenshotFilename = "someScreenshot.png";
	
	/// <summary>
	/// These hold the ID between a FacebookPost call and its completion handler, which passes it to
	/// the flag coroutine.
	/// </summary>
	public static string ShareAID = string.Empty;
	public static string ShareSID = string.Empty;
	public static string ShareEID = string.Empty;
	/// <summary>
	/// Appended after a newline to every tweet text; it is not set in this class.
	/// </summary>
	public static string ShareLink = string.Empty;

	// Use this for initialization
	void Start()
	{
		Instance = this.GetComponent<FacebookTwitterManager>();
	}

	/// <summary>
	/// Clears the three IDs but keeps ShareLink.
	/// </summary>
	public static void ClearID()
	{
		ShareAID = string.Empty;
		ShareSID = string.Empty;
		ShareEID = string.Empty;
	}
	
	public static bool isTwiiterValid()
	{
        return true;
	}

	public static bool isFacebookValid()
	{
        return true;
	}
	
	public void TwitterLogin()
	{	
		
	}	
	
	/// <summary>
	/// Only the ID is stored here; the loading indicator stays up until shareCompletionHandler_AID
	/// ends it.
	/// </summary>
	public void FacebookPost_AID(string AID , string AuthorName , string Content , string URLRoot)
	{
		
		ShareAID = AID;	
		
		SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading();
	}
	
	
	public void FacebookPost(string SID , string Title , string Content , string CoverURL)
	{
		ShareSID = SID;
		SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading();
	}
	
	public void FacebookPost_EID(string EID , string Title , string Content , string CoverURL)
	{
		ShareEID = EID;
		SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading();
	}	
	
	
	public void TwitterPost_AID(string AID , string Name , string Content, Texture CoverTexture)
	{
		
		// Gives "Name - Content" followed by a newline and the link; with an empty ShareLink the
		// text ends in the newline.
		string test = Name + " - " + Content + "\n" + ShareLink ;
		StartCoroutine(RunTwitterPost(AID , test , CoverTexture));
		
		// Started next to the post coroutine, not after it, so the server flag does not wait for
		// the post.
		StartCoroutine(RunSetFlag_AID_Forward(AID));
	}
	
	
	public void TwitterPost_SID(string SID , string Title , string Content, Texture CoverTexture)
	{
		
		string test = Title + " - " + Content + "\n" + ShareLink;
		
		StartCoroutine(RunTwitterPost(SID , test , CoverTexture));
		
		StartCoroutine(RunSetFlag_SID_Forward(SID));
	}
	
	public void TwitterPost_EID(string EID , string Title , string Content, Texture CoverTexture)
	{

		// Adds "#" and the current episode end volume from ComicBrowser after the title.
		string test = Title+"#"+ComicBrowser.Instance.CurEpisodeEndInfo.Volume +" - " + Content + "\n" + ShareLink;
		
		StartCoroutine(RunTwitterPost(EID , test , CoverTexture));
		
		StartCoroutine(RunSetFlag_EID_Forward(EID));
	}
	
	IEnumerator RunTwitterPost(string SID , string Content , Texture CoverTexture)
	{
		Texture2D nTexture = (Texture2D) CoverTexture;
		yield return new WaitForEndOfFrame();
		byte[] bytes = nTexture.EncodeToPNG();
	}
	
	
	
	/// <summary>
	/// A non-null error shows a localized failure message that includes the error text. Otherwise
	/// the result is logged and the stored ShareAID is flagged. Loading ends in both branches.
	/// </summary>
	void shareCompletionHandler_AID( string error, object result )
	{
		if (error != null)
		{
			Debug.LogError( error );
			ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Error") , LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_SharingFailed") + " : " + error);
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
		}
		else
		{
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
			Utils.logObject( result );
			StartCoroutine(RunSetFlag_AID_Forward(ShareAID));
		}
	}
	
	
	void shareCompletionHandler_SID( string error, object result )
	{
		if (error != null)
		{
			Debug.LogError( error );
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
			ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Error") , LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_SharingFailed") + " : " + error);
			// Unlike the AID and EID handlers, a failed series share also closes the story sharing
			// panel.
			PanelManager.Instance.StoryInfoPanel.SharingPanel.gameObject.SetActive(false);
		}
		else
		{
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
			Utils.logObject( result );
			StartCoroutine(RunSetFlag_SID_Forward(ShareSID));
		}
	}
	
	void shareCompletionHandler_EID( string error, object result )
	{
		if (error != null)
		{
			Debug.LogError( error );
			ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Error") , LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_SharingFailed") + " : " + error);
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
		}
		else
		{
			SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
			Utils.logObject( result );
			StartCoroutine(RunSetFlag_EID_Forward(ShareEID));
		}
	}
	
	/// <summary>
	/// The parameter hides the static ShareAID, so the value passed in is the one sent. Result
	/// starts as an empty JsonData and is replaced by the server callback; a Status other than
	/// "Success" shows nothing and leaves the panel open.
	/// </summary>
	public IEnumerator RunSetFlag_AID_Forward(string ShareAID)
	{
		JsonData Result = new JsonData();
		yield return StartCoroutine(ComicServer.instance.SetFlag_AID_Forward( ShareAID , (value) => {
			
			Result = value;
		}));
		Debug.Log(Result.ToJson());
		if(Result["Status"].ToString() == "Success")
		{		
			ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message") , LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_SharingCompleted"));
			// The panel closed depends on the kind: author info for AID, story info for SID, end
			// options for EID.
			PanelManager.Instance.AuthorInfoPanel.SharingPanel.gameObject.SetActive(false);
		}
	}
	
	public IEnumerator RunSetFlag_SID_Forward(string ShareSID)
	{
		JsonData Result = new JsonData();
		yield return StartCoroutine(ComicServer.instance.SetFlag_Series_Forward( ShareSID , (value) => {
			
			Result = value;
		}));
		Debug.Log(Result.ToJson());
		if(Result["Status"].ToString() == "Success")
		{		
			ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message") , LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_SharingCompleted"));
			PanelManager.Instance.StoryInfoPanel.SharingPanel.gameObject.SetActive(false);
		}
	}
	
	public IEnumerator RunSetFlag_EID_Forward(string ShareEID)
	{
		JsonData Result = new JsonData();
		yield return StartCoroutine(ComicServer.instance.SetFlag_Episode_Forward( ShareEID , (value) => {
			
			Result = value;
		}));
		Debug.Log(Result.ToJson());
		if(Result["Status"].ToString() == "Success")
		{		
			ClientMessageManager.Instance.SetTitleAndMessage(LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Title_Message") , LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_SharingCompleted"));
			PanelManager.Instance.EndOptionsPanel.SharingPanel.gameObject.SetActive(false);
		}
	}
	// Update is called once per frame
	void Update () 
	{
		
	}
}
