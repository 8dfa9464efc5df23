/*
 * Manual test hooks for ComicServer requests. Each public method starts a coroutine that waits for
 * one server call, receives the JSON through a callback and writes it to the log. UserInfo and
 * AnnouncementInfo only hold the values passed to their constructors.
 */
using UnityEngine;
using System.Collections;
using LitJson;

[System.Serializable]
public class UserInfo {
    string Username;
    string Fullname;
    string Country;
    string Language;

    public UserInfo(string username, string fullname, string country, string language) {
        Username = username;
        Fullname = fullname;
        Country = country;
        Language = language;
    }
}
[System.Serializable]
public class AnnouncementInfo {
    string AnnouncementText;
    string FocusEID;
    string HotEID;
    string NewEID;

    public AnnouncementInfo(string announceText, string focus, string hot, string newEID) {
        AnnouncementText = announceText;
        FocusEID = focus;
        HotEID = hot;
        NewEID = newEID;
    }
}

public class BrowserTester : MonoBehaviour {


	public AnnouncementInfo mAnnouncementInfo;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void GetEpsodeInfo(string EID) {
		StartCoroutine(Run_GetEpsodeInfo(EID));
	}

	/// <summary>
	/// Yielding on the nested coroutine waits until the server call finishes, so the callback has
	/// replaced AInfo before it is logged. If the callback never runs, the empty JsonData is logged
	/// instead.
	/// </summary>
	IEnumerator Run_GetEpsodeInfo(string EID) {
		JsonData AInfo = new JsonData();

		yield return StartCoroutine(ComicServer.instance.GetEpisodeInfo_Single(EID, value => {
			AInfo = value;
		}));

		Debug.Log(AInfo.ToJson());
	}

	public void GetAuthorInfo() {
		StartCoroutine(Run_GetAuthorInfo());
	}

	IEnumerator Run_GetAuthorInfo() {
		JsonData AInfo = new JsonData();

		yield return StartCoroutine(ComicServer.instance.GetAuthorInfo(value => {
			AInfo = value;
		}));

		Debug.Log(AInfo.ToJson());


		// Information holds JSON as text, so it is parsed a second time to reach Description.
		// Indexing a missing key throws, which ends the coroutine before the later lines run.
		Debug.Log(AInfo["Information"].ToString());
		JsonData Infos = JsonMapper.ToObject(AInfo["Information"].ToString());

		Debug.Log(Infos["Description"].ToString());

	}

	public void GetUserInfo() {
		StartCoroutine(Run_GetUserInfo());
	}

	IEnumerator Run_GetUserInfo() {
		JsonData UserInfo = new JsonData();

		yield return StartCoroutine(ComicServer.instance.GetUserInfo(value => {
			UserInfo = value;
		}));

		Debug.Log(UserInfo.ToJson());
	}


	public void Search(string key) {
		StartCoroutine(Run_GetAnnouncement());
	}

	IEnumerator Run_Search() {
		JsonData Announcement = new JsonData();

		yield return StartCoroutine(ComicServer.instance.GetAnnouncement(value => {
			Announcement = value;
		}));

		Debug.Log(Announcement.ToJson());

	}



	public void GetAnnouncement() {
		StartCoroutine(Run_GetAnnouncement());
	}

	IEnumerator Run_GetAnnouncement() {
		JsonData Announcement = new JsonData();

		yield return StartCoroutine(ComicServer.instance.GetAnnouncement(value => {
			Announcement = value;
		}));

		Debug.Log(Announcement.ToJson());

	}



	public void GetUploadGateway() {
		StartCoroutine(Run_GetUploadGateway());
	}

	IEnumerator Run_GetUploadGateway() {
		JsonData Announcement = new JsonData();

		yield return StartCoroutine(ComicServer.instance.GetUploadGateway(value => {
			Announcement = value;
		}));

		Debug.Log(Announcement.ToJson());

		if (Announcement["Status"].ToJson() == "Success") {
		}

	}


	public void GetFlag_Self() {
		StartCoroutine(RunGetFlag_Self());
	}

	IEnumerator RunGetFlag_Self() {

		JsonData Result = new JsonData();

		// Asks for the flags of a fixed SID instead of taking one as an argument.
		yield return StartCoroutine(ComicServer.instance.GetFlag_SID("72", value => {
			Result = value;
		}));

		Debug.Log(Result.ToJson());
	}
}
