/*
 * Uploads the files of one local episode folder to a server, sending frame files only for frames
 * whose XML changed. RunInitUpload checks the user with the server and reads the server's and the
 * local EpisiodeData.xml. It compares their Frame nodes by position and builds UploadList from the
 * folder plus a generated DIR.TXT listing. UploadMat then posts UploadList one file per coroutine
 * run, advancing the shared UploadIndex. After the last file it calls CleanUp_Episode with the
 * names gathered in NotToCleanUpList, and ErrorString collects per-file problems that are shown
 * together at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Newtonsoft.Json;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 檔案上傳控制
///     可以控制檔案上傳
///         ## 檔名的部分要注意
///         ## 標準的檔名  [Frame_Type_Letter]
///             Frame :: 格子的 Index
///             Type  :: 上傳檔案的類別 Ex.Character Background
///             Letter:: 物件的英文名稱
/// </summary>
public class UploadManager : SingletonMonoBehaviour<UploadManager>
{
    // Upload URL 
    public string UploadURL = string.Empty;
    /// <summary>
    /// Built as dataPath/ACProject/CurAID/CurStoryName/CurProjectName. RunInitUpload rebuilds it
    /// from the editor's current values before listing the folder.
    /// </summary>
    public string EpisodeFolderPath;
    // 要上傳的物件
    public List<UploadData> UploadList = new List<UploadData>();
    /// <summary>
    /// Holds the name of every local non-.meta file plus DIR.TXT, and is passed to CleanUp_Episode
    /// after the last upload. Files skipped because their frame did not change are still listed
    /// here.
    /// </summary>
    public List<string> NotToCleanUpList = new List<string>();
    /// <summary>
    /// Index in UploadList of the file UploadMat is sending. It is reset to 0 whenever the lists
    /// are rebuilt and is the only state carried from one upload run to the next.
    /// </summary>
    public int UploadIndex;
    public string Username;
    /// <summary>
    /// Prefixed to local paths so WWW reads them from disk.
    /// </summary>
    string pathPrefix = "file://";
    public int MatIndex;
    public bool DebugMode;
    /// <summary>
    /// Chooses the request body UploadMat encrypts. False sends UID, SID and EID as separate keys;
    /// true sends one Location string joining them with slashes.
    /// </summary>
    public bool NewGateWay = false;
    /// <summary>
    /// Collects messages about oversized files and about files the server rejected. It is cleared
    /// before the size check, and its entries are reported together at the end.
    /// </summary>
    public List<string> ErrorString = new List<string>();



    void Start()
    {
        // Username is read again in each InitUpload overload, so a user change after Start is
        // still picked up.
        Username = PrefData.GetString(SaveStringsOptions.User_Username);
    }

    void Update()
    {

    }
    /// <summary>
    /// Uploads the episode already open in the editor. It flags the episode as uploaded and saves
    /// the project before the upload coroutine starts.
    /// </summary>
    public void InitUpload()
    {
        Username = PrefData.GetString(SaveStringsOptions.User_Username);
        ProjectManager.PM.CurEpisodeData.isUploaded = true;
        EditorCore.EC.SaveProject();
        StartCoroutine(RunInitUpload());
    }
    /// <summary>
    /// Makes the given episode current and fills the lists from its folder, leaving out .meta and
    /// .ogg files. RunInitUpload then clears and rebuilds both lists with its own frame filter.
    /// </summary>
    public void InitUpload(EpisodeData EpisodeDataToUpload)
    {
        Username = PrefData.GetString(SaveStringsOptions.User_Username);
        
        EpisodeDataToUpload.isUploaded = true;
        ProjectManager.PM.CurEpisodeData = EpisodeDataToUpload;

        // The project name is the episode number text without "No.", for example "No.12" gives
        // "12".
        string SaveName = EpisodeDataToUpload.EpisodeNum.text.Replace("No." , string.Empty);
        EditorCore.EC.CurProjectName = SaveName;

        EpisodeFolderPath = Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/" + EditorCore.EC.CurProjectName;
        DirectoryInfo DirInfo = new DirectoryInfo(EpisodeFolderPath);
        FileInfo[] Files = DirInfo.GetFiles();
        UploadList.Clear();
        NotToCleanUpList.Clear();
        UploadIndex = 0;
        for (int i = 0; i < Files.Length; i++)
        {
            if (Files[i].Extension != ".meta" && Files[i].Extension != ".ogg")
            {
                UploadList.Add(new UploadData(Files[i]));
                NotToCleanUpList.Add(Files[i].Name);
            }
        }
        StartCoroutine(RunInitUpload());
    }

    /// <summary>
    /// Fetches the server's copy of the episode XML and hands its Frame nodes to the callback. A
    /// download error or an empty body counts as no frames: the placeholder document has no Frame
    /// element, so the callback gets an empty list. Every local frame then counts as new.
    /// </summary>
    IEnumerator ReadWebXML(Action<XmlNodeList> frameXml)
    {
        string URL = ComicServer.instance.CurFileURL + "/Bookcase/";
        // The random query value makes each request URL different, so a cached copy is not
        // returned.
        string Path = URL + EditorCore.EC.CurAID + "/" + ProjectManager.PM.CurStoryData.SID + "/" + ProjectManager.PM.CurEpisodeData.EID + "/EpisiodeData.xml?t=" + UnityEngine.Random.value;
        WWW www = new WWW(Path);
        Debug.Log(www.url);
        yield return www;
        if (string.IsNullOrEmpty(www.error) == false || string.IsNullOrEmpty(www.text))
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Empty>0</Empty>");
            XmlNodeList frameXmls = doc.SelectNodes("descendant::Frame");
            frameXml(frameXmls);
        }
        else
        {
            Debug.Log(www.text);
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external entities or DTDs that the text
            // refers to.
            doc.XmlResolver = null;
            doc.LoadXml(www.text);
            Debug.Log(doc.OuterXml);
            XmlNodeList frameXmls = doc.SelectNodes("descendant::Frame");
            frameXml(frameXmls);
        }
    }
    IEnumerator ReadLocalXML(Action<XmlNodeList> frameXml)
    {
        string Path = Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/" + EditorCore.EC.CurProjectName + "/EpisiodeData.xml";        
        WWW www = new WWW(pathPrefix + Path);
        Debug.Log(www.url);
        yield return www;
        if (string.IsNullOrEmpty(www.error) == false)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Empty>0</Empty>");
            XmlNodeList frameXmls = doc.SelectNodes("descendant::Frame");
            frameXml(frameXmls);
        }
        else
        {
            Debug.Log(www.text);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(www.text);
            Debug.Log(doc.OuterXml);
            XmlNodeList frameXmls = doc.SelectNodes("descendant::Frame");
            frameXml(frameXmls);
        }
    }
    /// <summary>
    /// Runs the whole upload in this order: user check, frame comparison, list building, DIR.TXT,
    /// size check, then the UploadMat chain. Any GetUserInfo result whose Status is not "Success"
    /// ends it at once.
    /// </summary>
    IEnumerator RunInitUpload()
    {
        JsonData Result = new JsonData();

        bool Continue = false;
        yield return StartCoroutine(ComicServer.instance.GetUserInfo(x => { Result = x; }));
        if (Result["Status"].ToString() == "Success")
        {
            Continue = true;
        }
        else
        { yield break; }

        XmlNodeList CurFrameXmls = null;
        XmlNodeList newFrameXmls = null;

        // Both coroutines are awaited one after the other, so both node lists are filled before
        // the comparison below.
        yield return StartCoroutine(ReadWebXML(x => { CurFrameXmls = x; }));
        Debug.Log(CurFrameXmls.Count);
        for (int i = 0; i < CurFrameXmls.Count; i++)
        {
            Debug.Log(CurFrameXmls[i].OuterXml);
        }

        yield return StartCoroutine(ReadLocalXML(x => { newFrameXmls = x; }));
        Debug.Log(newFrameXmls.Count);
        for (int i = 0; i < newFrameXmls.Count; i++)
        {
            Debug.Log(newFrameXmls[i].OuterXml);
        }
        List<string> FramesToUpload = new List<string>();
        // Frames are matched by position, not by any id. With 4 local frames and 2 on the server,
        // frames 0 and 1 are compared and frames 2 and 3 are added without comparison.
        for (int i = 0; i < newFrameXmls.Count; i++)
        {
            if (i < CurFrameXmls.Count)
            {
                string newStrToCompare = newFrameXmls[i].OuterXml;
                string oldStrToCompare = CurFrameXmls[i].OuterXml;
				
				//workaround case when editor not refresh empty val to 0 val properly - but this bring new problem in server's compare val
				if(oldStrToCompare.Contains("<Val></Val>"))
				{
					oldStrToCompare = oldStrToCompare.Replace("<Val></Val>", "<Val>0</Val>");
				}
				
				if(newStrToCompare.Contains("<Val></Val>"))
				{
					newStrToCompare = newStrToCompare.Replace("<Val></Val>", "<Val>0</Val>");
				}
				
                // Frames are compared as whole OuterXml strings, so any textual difference, such
                // as attribute order, marks the frame as changed.
                if (oldStrToCompare != newStrToCompare)
                {
                    FramesToUpload.Add(i.ToString());
                    Debug.Log("Differecne in Frame " + i.ToString());
                }
                else
                {
                    Debug.Log("Same in Frame " + i.ToString());
                }
            }
            else
            {
                Debug.Log("Difference in Frame " + i.ToString() + " Frame not exsist.");
                FramesToUpload.Add(i.ToString());
            }
        }
        // The folder is listed again here, so UploadList and NotToCleanUpList always come from
        // this pass, whichever InitUpload overload started it. Unlike that overload, this pass
        // does not leave out .ogg files.
        EpisodeFolderPath = Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/" + EditorCore.EC.CurProjectName;
        DirectoryInfo DirInfo = new DirectoryInfo(EpisodeFolderPath);
        FileInfo[] Files = DirInfo.GetFiles();
        UploadList.Clear();
        NotToCleanUpList.Clear();
        UploadIndex = 0;
        for (int i = 0; i < Files.Length; i++)
        {
            Debug.Log(Files[i].Name);
            if (Files[i].Extension != ".meta")
            {
                // A file name's first underscore-separated part is matched against changed frame
                // indices. For example, "3_Character_A.png" is uploaded only when "3" is in
                // FramesToUpload. BGM files and names with no underscore are always uploaded, once.
                if (Files[i].Name.Contains("_") && !Files[i].Name.Contains("_BGM_"))
                {
                    string[] SplitedName = Files[i].Name.Split('_');
                    for (int j = 0; j < FramesToUpload.Count; j++)
                    {
                        // Each frame index appears once in FramesToUpload, so this loop adds a
                        // file at most once.
                        if (SplitedName[0] == FramesToUpload[j])
                        {
                            UploadList.Add(new UploadData(Files[i]));
                        }
                    }
                }
                else {
                    UploadList.Add(new UploadData(Files[i]));
                }
                // Every non-.meta file goes into NotToCleanUpList, whether it is uploaded or not.
                NotToCleanUpList.Add(Files[i].Name);
            }
        }

        ErrorString.Clear();
        // UploadURL is read from CurUploadGateWay only after the GetGateway coroutine has
        // finished.
        yield return StartCoroutine(ComicServer.instance.GetGateway("UploadData"));
        UploadURL = ComicServer.instance.CurUploadGateWay;

        // Print txt
        // Add Dir And Modify time ----------
        // Add Dir
        NotToCleanUpList.Add("DIR.TXT");
        // DIR.TXT holds a JSON UploadInfo with an entry for each file of the earlier folder
        // listing, .meta files included, plus DIR.TXT itself. Its ModifiedTime is the current
        // local time as text.
        UploadInfo UploadInfoJson = new UploadInfo();
        for (int i = 0; i < Files.Length; i++)
        {
            UploadInfoJson.AddNewUploadedFileData(Files[i]);
        }
        UploadInfoJson.ModifiedTime = System.DateTime.Now.ToString();
        FileInfo NewFile = new FileInfo(EpisodeFolderPath + "/DIR.TXT");
        UploadInfoJson.AddNewUploadedFileData(NewFile);
        Debug.Log(NewFile.FullName);
        // CreateText replaces any earlier DIR.TXT. The writer is closed before the file is queued,
        // so UploadMat reads the finished text.
        StreamWriter writer = NewFile.CreateText();
        writer.Write(JsonConvert.SerializeObject(UploadInfoJson));
        Debug.LogWarning(JsonConvert.SerializeObject(UploadInfoJson));
        writer.Close();
        // DIR.TXT is added last, so UploadList has at least one entry when UploadMat starts.
        UploadList.Add(new UploadData(NewFile));
        // ----------

        ErrorString.Clear();
        for (int i = 0; i < UploadList.Count; i++)
        {
            // Any file over 5,000,000 bytes blocks the whole upload. Each such file is named in
            // the message and UploadMat is not started.
            if (UploadList[i].Info.Length > 5000000)
            {
                ErrorString.Add("Error when uploading : " + UploadList[i].Info.Name + " size > 5MB");
                Debug.Log(UploadList[i].Info.Length);
            }
        }

        string LanString = string.Empty;
        if (ErrorString.Count > 0)
        {
            LanString = "Upload Error" + "\n";
            for (int i = 0; i < ErrorString.Count; i++)
            {
                LanString += ErrorString[i] + "\n";
            }
            MessageSystem.Instance.ShowMessage(LanString, true);
        }
        else {
            // This keeps coroutines running while the editor window is unfocused. UploadMat sets
            // it back to false once cleanup has returned, or when a file cannot be read.
            Application.runInBackground = true;
            StartCoroutine(UploadMat());
        }
    }
    /// <summary>
    /// Sends one file per run. It reads UploadList[UploadIndex] from disk and posts it with an
    /// encrypted body, then either starts a run for the next index or, after the last file, calls
    /// CleanUp_Episode.
    /// </summary>
    IEnumerator UploadMat()
    {
        MessageSystem.Instance.ShowMessage((UploadIndex + 1).ToString() + "/" + UploadList.Count.ToString(), false);
        // Releases unused assets before each file is loaded into memory.
        Resources.UnloadUnusedAssets();
        string fullURL = pathPrefix + UploadList[UploadIndex].path;
        WWW localFile = new WWW(fullURL);
        Debug.Log(localFile.url);
        yield return localFile;


        if (localFile.error == null)
        {
            Debug.Log("Loaded file bytes : " + localFile.bytes.Length);
        }
        else
        {
            Debug.Log("Open file error: " + localFile.error);
            // A file that cannot be read stops the chain here: later files are not sent and
            // cleanup is not called.
            UploadList[UploadIndex].isUploaded = true;
            Application.runInBackground = false;
            MessageSystem.Instance.ShowMessage("Upload Failed : " + localFile.error, true);
            yield break;
        }

        WWWForm postForm = new WWWForm();
        // Picture and sound extensions are compared lower-cased (the finder lists them in any case). ".TXT" matches DIR.TXT.
        if (UploadList[UploadIndex].Info.Extension.ToLower() == ".jpg")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name.ToLower(), "image/jpeg");
        }
        else if (UploadList[UploadIndex].Info.Extension.ToLower() == ".png")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name.ToLower(), "image/png");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".xml")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "text/xml");
        }
        else if (UploadList[UploadIndex].Info.Extension.ToLower() == ".mp3")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name.ToLower(), "audio/mp3");
        }
        else if (UploadList[UploadIndex].Info.Extension.ToLower() == ".ogg")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name.ToLower(), "audio/ogg");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".TXT")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "text/TXT");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".moc")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name.ToLower(), "text/moc");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".mtn")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name.ToLower(), "text/mtn");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".json")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name.ToLower(), "text/json");
        }

        JsonData data = new JsonData();
        if (NewGateWay == false)
        {
            data["UID"] = ComicServer.s_UID;
            data["SID"] = ProjectManager.PM.CurStoryData.SID;
            data["EID"] = ProjectManager.PM.CurEpisodeData.EID;
        }
        else {
            data["Location"] = ComicServer.s_UID + "/" + ProjectManager.PM.CurStoryData.SID + "/" + ProjectManager.PM.CurEpisodeData.EID;
        }

		// The same P is passed to EncryptP_DefaultKey and sent as "p" beside the encrypted body
		// "e". The "a" field repeats the UID unencrypted.
		int P = ComicServer.instance.CC.GetNextP();
		postForm.AddField("e", ComicServer.instance.CC.EncryptP_DefaultKey (data.ToJson (), P));
		postForm.AddField("p", P);
		postForm.AddField("a", ComicServer.s_UID);

        Debug.Log(data.ToJson());

        Debug.Log("Uploading :: <UID : " + ComicServer.s_UID + " ><SID : " + ProjectManager.PM.CurStoryData.SID + " ><EID : " + ProjectManager.PM.CurEpisodeData.EID + " ><FileName : " + UploadList[UploadIndex].Info.Name + " >");
        Debug.Log("To " + UploadURL);
        WWW upload = new WWW(UploadURL, postForm);
        yield return upload;
        Debug.Log(upload.text);

        if (upload.error == null)
        {
            // The response is URL-unescaped before it is parsed as JSON. A status other than
            // "Success" is recorded in ErrorString but does not stop the remaining files.
            JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(upload.text));
            if (OutputData["Status"].ToString() != "Success")
            {
                Debug.Log("Error when uploading : " + UploadList[UploadIndex].Info.Name);
                ErrorString.Add("Error when uploading : " + UploadList[UploadIndex].Info.Name + " ");
            }
        }

        // Only a transport error stops the chain. It shows the error, leaves cleanup uncalled and
        // does not reset runInBackground.
        if (upload.error == null)
        {
            // This test is true while a later entry remains. With 3 entries, indices 0 and 1 pass
            // (both are at most 1) and start the next run; index 2 fails and goes to cleanup.
            if (UploadIndex <= UploadList.Count - 2)
            {
                UploadIndex++;
                // Each run starts the next instead of looping, so this run ends while the next
                // file is in flight.
                StartCoroutine_Auto(UploadMat());
            }
            else
            {
                JsonData CleanUpResult = new JsonData();
                MessageSystem.Instance.ShowMessage("Cleaning Up", false);
                // The episode id and NotToCleanUpList are passed, and the returned Status decides
                // which message ends the upload.
                yield return StartCoroutine(ComicServer.instance.CleanUp_Episode(ProjectManager.PM.CurEpisodeData.EID, NotToCleanUpList, x => { CleanUpResult = x; }));
                Debug.Log(CleanUpResult.ToJson());
                if (CleanUpResult["Status"].ToString() == "Success")
                {
                    string LanString = LanguageManager.Instance.GetLocalizedString_String("Editor_Info_UploadCompleted");
                    // On successful cleanup, earlier per-file errors replace the completion text
                    // with the list of errors.
                    if (ErrorString.Count > 0)
                    {
                        LanString = "Upload Error" + "\n";
                        for (int i = 0; i < ErrorString.Count; i++)
                        {
                            LanString += ErrorString[i] + "\n";
                        }
                    }
                    MessageSystem.Instance.ShowMessage(LanString, true);
                    Debug.Log("Upload Done");
                    Application.runInBackground = false;
                }
                else
                {
                    Application.runInBackground = false;
                    // A failed cleanup still shows the completion text, followed by the server's
                    // Message.
                    string LanString = LanguageManager.Instance.GetLocalizedString_String("Editor_Info_UploadCompleted") + " : CleanUp Failed , Please try to upload again : " + CleanUpResult["Message"].ToString();
                    MessageSystem.Instance.ShowMessage(LanString, true);
                    Debug.Log("Upload Done with clean up error");
                }
            }
        }
        else
        {
            Debug.Log("Error during upload: " + upload.error);
            MessageSystem.Instance.ShowMessage("Upload Failed : " + upload.error, true);
        }
    }

    /// <summary>
    /// Starts a request for the "UploadGateway" gateway without waiting for or reading the result.
    /// RunInitUpload fetches its own "UploadData" gateway.
    /// </summary>
    public void GetGateway_Upload()
    {
        StartCoroutine(ComicServer.instance.GetGateway("UploadGateway"));
    }


    /// <summary>
    /// Runs the same chain as UploadMat with some differences. Extensions are compared
    /// case-sensitively and file names keep their case. The body always carries UID, SID and EID,
    /// and no "a" field is sent. Each error includes the server's Message, and
    /// Application.runInBackground is left unchanged.
    /// </summary>
    IEnumerator UploadMat_New()
    {
        MessageSystem.Instance.ShowMessage((UploadIndex + 1).ToString() + "/" + UploadList.Count.ToString(), false);
        Resources.UnloadUnusedAssets();
        string fullURL = pathPrefix + UploadList[UploadIndex].path;
        WWW localFile = new WWW(fullURL);
        Debug.Log(localFile.url);
        yield return localFile;


        if (localFile.error == null)
        {
            Debug.Log("Loaded file bytes : " + localFile.bytes.Length);
        }
        else
        {
            Debug.Log("Open file error: " + localFile.error);
            UploadList[UploadIndex].isUploaded = true;
            // As in UploadMat, an unreadable file ends the chain without cleanup.
            yield break;
        }

        WWWForm postForm = new WWWForm();
        if (UploadList[UploadIndex].Info.Extension == ".jpg")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "image/jpeg");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".png")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "image/png");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".xml")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "text/xml");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".mp3")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "audio/mp3");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".ogg")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "audio/ogg");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".TXT")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "text/TXT");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".moc")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "text/moc");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".mtn")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "text/mtn");
        }
        else if (UploadList[UploadIndex].Info.Extension == ".json")
        {
            postForm.AddBinaryData("File", localFile.bytes, UploadList[UploadIndex].Info.Name, "text/json");
        }

        JsonData data = new JsonData();


        data["UID"] = ComicServer.s_UID;
        data["SID"] = ProjectManager.PM.CurStoryData.SID;
        data["EID"] = ProjectManager.PM.CurEpisodeData.EID;

		int P = ComicServer.instance.CC.GetNextP();
		postForm.AddField("e", ComicServer.instance.CC.EncryptP_DefaultKey (data.ToJson (), P));
		postForm.AddField("p", P);

        Debug.Log(data.ToJson());

        Debug.Log("Uploading :: <UID : " + ComicServer.s_UID + " ><SID : " + ProjectManager.PM.CurStoryData.SID + " ><EID : " + ProjectManager.PM.CurEpisodeData.EID + " ><FileName : " + UploadList[UploadIndex].Info.Name + " >");
        Debug.Log("To " + UploadURL);
        WWW upload = new WWW(UploadURL, postForm);
        yield return upload;
        Debug.Log(upload.text);

        if (upload.error == null)
        {
            JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(upload.text));
            if (OutputData["Status"].ToString() != "Success")
            {
                Debug.Log("Error when uploading : " + UploadList[UploadIndex].Info.Name);
                ErrorString.Add("Error when uploading : " + UploadList[UploadIndex].Info.Name + " " + OutputData["Message"].ToString());
            }
        }

        if (upload.error == null)
        {
            if (UploadIndex <= UploadList.Count - 2)
            {
                UploadIndex++;


                // This advances the same UploadIndex as UploadMat, so the two chains must not run
                // at the same time.
                StartCoroutine_Auto(UploadMat_New());
            }
            else
            {
                JsonData CleanUpResult = new JsonData();
                MessageSystem.Instance.ShowMessage("Cleaning Up", false);
                yield return StartCoroutine(ComicServer.instance.CleanUp_Episode(ProjectManager.PM.CurEpisodeData.EID, NotToCleanUpList, x => { CleanUpResult = x; }));
                Debug.Log(CleanUpResult.ToJson());
                if (CleanUpResult["Status"].ToString() == "Success")
                {
                    string LanString = LanguageManager.Instance.GetLocalizedString_String("Editor_Info_UploadCompleted");
                    if (ErrorString.Count > 0)
                    {
                        LanString = "Upload Error" + "\n";
                        for (int i = 0; i < ErrorString.Count; i++)
                        {
                            LanString += ErrorString[i] + "\n";
                        }
                    }
                    MessageSystem.Instance.ShowMessage(LanString, true);
                    Debug.Log("Upload Done");
                }
                else
                {
                    string LanString = LanguageManager.Instance.GetLocalizedString_String("Editor_Info_UploadCompleted") + " : CleanUp Failed , Please try to upload again : " + CleanUpResult["Message"].ToString();
                    MessageSystem.Instance.ShowMessage(LanString, true);
                    Debug.Log("Upload Done with clean up error");
                }
            }
        }
        else
        {
            Debug.Log("Error during upload: " + upload.error);
            MessageSystem.Instance.ShowMessage("Upload Failed : " + upload.error, true);
        }
    }
}
