using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Text;
using LitJson;
using System.Security.Cryptography;

// Every server address comes from the one "Server" setting (no trailing slash):
//   <Server>/socket      CurSocketURL        encrypted JSON commands
//   <Server>/portal      CurPortalURL        XML version query
//   <Server>/Bookcase/   under CurFileURL    stored files (CurFileURL is <Server>; callers add "/Bookcase/...")
//   <Server>/upload      CurUploadGateWay    multipart uploads (GetGateway("UploadData") may replace it)
//   <Server>/download    CurDownloadGateWay  downloads by encrypted location (GetGateway("DownloadData") may replace it)
//   <Server>/forward     CurForwardURL       share links
//   <Server>/web         CurWebURL           web pages
// Settings file (SettingsFile, by default <Application.dataPath>/settings.json), read in Awake:
//   { "Server": "http://host:port", "DefaultKey": "<32 characters>", "DefaultIV": "<16 characters>" }
public partial class ComicServer : MonoBehaviour
{
    public static ComicServer instance;
    // Numeric text of the signed-in user; empty when signed out.
    public static string s_UID = string.Empty;
    public static string ServerDebugFlag = "0x00";
    public static IPAddressTool AddressTool = new IPAddressTool();

    // Settings: the file, when present, overrides these.
    public static string SettingsFile = string.Empty;
    public static string ServerAddress = string.Empty;
    public static string DefaultKey = string.Empty;
    public static string DefaultIV = string.Empty;

    public CryptClass CC = new CryptClass();
    public JsonErrorData CurErrorData = new JsonErrorData();
    public JsonData ErrorJson = new JsonData();

    public bool isClient = true;
    public bool PrintLogs = false;
    public bool OfflineMode = false;
    public bool FeatureMode = false;
    public bool ForceToChina = false;
    public bool ParadiseMode = false;
    // LoginSystem and EditorCore use this name; QueryVersion reads ParadiseMode.
    public bool P_ParadiseMode { get { return ParadiseMode; } set { ParadiseMode = value; } }
    public string Version = "1.0";
    public string Platform = string.Empty;
    public string Location = string.Empty;
    public XMLParserd xmlParser = new XMLParserd();

    public SidePanelManager SPM;
    public AccountManager AccountManagerOnClient;
    public Sprite LoadingImg;
    public Texture2D LoadCoverFailed;

    public string CurSocketURL = string.Empty;
    public string CurPortalURL = string.Empty;
    public string CurFileURL = string.Empty;
    public string CurUploadGateWay = string.Empty;
    public string CurDownloadGateWay = string.Empty;
    public string CurForwardURL = string.Empty;
    public string CurWebURL = string.Empty;
    public string C_DownloadGateWay { get { return CurDownloadGateWay; } }

    void Awake()
    {
        instance = this;
        ReadSettings();
        CC.DefaultKey = DefaultKey;
        CC.DefaultIV = DefaultIV;
        CC.Key = DefaultKey;
        CC.IV = DefaultIV;
        SetServerURLs(ServerAddress);
        if (string.IsNullOrEmpty(Platform))
        {
            Platform = Application.platform.ToString();
        }
    }

    /// <summary>
    /// A missing file leaves the settings as they are; a missing key in the file leaves that setting.
    /// </summary>
    public static void ReadSettings()
    {
        string FilePath = string.IsNullOrEmpty(SettingsFile) ? Path.Combine(Application.dataPath, "settings.json") : SettingsFile;
        if (!File.Exists(FilePath))
        {
            Debug.LogWarning("No settings file : " + FilePath);
            return;
        }
        JsonData Settings = JsonMapper.ToObject(File.ReadAllText(FilePath));
        if (Settings.ContainsKey("Server"))
            ServerAddress = Settings["Server"].ToString();
        if (Settings.ContainsKey("DefaultKey"))
            DefaultKey = Settings["DefaultKey"].ToString();
        if (Settings.ContainsKey("DefaultIV"))
            DefaultIV = Settings["DefaultIV"].ToString();
    }

    public void SetServerURLs(string Server)
    {
        Server = (Server ?? string.Empty).TrimEnd('/');
        CurSocketURL = Server + "/socket";
        CurPortalURL = Server + "/portal";
        CurFileURL = Server;
        CurUploadGateWay = Server + "/upload";
        CurDownloadGateWay = Server + "/download";
        CurForwardURL = Server + "/forward";
        CurWebURL = Server + "/web";
    }

    #region Json text

    /// <summary>
    /// Escapes backslash, quote, newline, carriage return and tab, so the text can sit inside a JSON
    /// string that is itself stored as text. JsonUnEscapeStringValue undoes it.
    /// </summary>
    public static string JsonEscapeStringValue(string Value)
    {
        if (string.IsNullOrEmpty(Value))
            return Value;
        StringBuilder SB = new StringBuilder();
        foreach (char c in Value)
        {
            switch (c)
            {
                case '\\': SB.Append("\\\\"); break;
                case '"': SB.Append("\\\""); break;
                case '\n': SB.Append("\\n"); break;
                case '\r': SB.Append("\\r"); break;
                case '\t': SB.Append("\\t"); break;
                default: SB.Append(c); break;
            }
        }
        return SB.ToString();
    }

    public static string JsonUnEscapeStringValue(string Value)
    {
        if (string.IsNullOrEmpty(Value))
            return Value;
        StringBuilder SB = new StringBuilder();
        for (int i = 0; i < Value.Length; i++)
        {
            if (Value[i] == '\\' && i + 1 < Value.Length)
            {
                i++;
                switch (Value[i])
                {
                    case 'n': SB.Append('\n'); break;
                    case 'r': SB.Append('\r'); break;
                    case 't': SB.Append('\t'); break;
                    default: SB.Append(Value[i]); break;
                }
            }
            else
            {
                SB.Append(Value[i]);
            }
        }
        return SB.ToString();
    }

    /// <summary>
    /// True when the text parses as a JSON object, such as a description stored with its fragments.
    /// </summary>
    public bool IsJsonObject(string Text)
    {
        if (string.IsNullOrEmpty(Text) || !Text.TrimStart().StartsWith("{"))
            return false;
        try
        {
            return JsonMapper.ToObject(Text).IsObject;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    #endregion

    #region Gateway

    /// <summary>
    /// Asks for the gateway of type "DownloadData" or "UploadData" and keeps the reply's URL in
    /// CurDownloadGateWay or CurUploadGateWay. A failed request leaves the current gateway.
    /// </summary>
    public IEnumerator GetGateway(string type)
    {
        JsonData data = new JsonData();
        data["Command"] = "GetGateway";
        data["UID"] = s_UID;
        data["Type"] = type;
        JsonData Reply = null;
        yield return StartCoroutine(SendCommand(data, value => Reply = value, () => GetGateway(type)));
        if (Reply != null && Reply["Status"].ToString() == "Success")
        {
            if (type == "UploadData")
            {
                CurUploadGateWay = Reply["URL"].ToString();
            }
            else
            {
                CurDownloadGateWay = Reply["URL"].ToString();
            }
        }
    }

    /// <summary>
    /// Fetches one stored file of a series, such as "StoryCover.jpg", through the download gateway, or
    /// straight from the bookcase when there is no gateway. On an error the callback gets LoadCoverFailed.
    /// </summary>
    public IEnumerator DownloadData(string AID, string SID, string FileName, Action<Texture2D> result)
    {
        Resources.UnloadUnusedAssets();
        WWW www;
        if (string.IsNullOrEmpty(CurDownloadGateWay))
        {
            www = new WWW(CurFileURL + "/Bookcase/" + AID + "/" + SID + "/" + FileName + "?p=" + UnityEngine.Random.value.ToString());
        }
        else
        {
            JsonData data = new JsonData();
            data["Location"] = AID + "/" + SID + "/" + FileName;
            WWWForm form = new WWWForm();
            int P = CC.GetNextP();
            form.AddField("e", CC.EncryptP_DefaultKey(data.ToJson(), P));
            form.AddField("p", P);
            www = new WWW(CurDownloadGateWay, form);
        }
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("DownloadData : " + www.error);
            result(LoadCoverFailed);
        }
        else
        {
            Texture2D T = new Texture2D(8, 8, TextureFormat.RGB24, false);
            www.LoadImageIntoTexture(T);
            result(T);
        }
        www.Dispose();
    }

    #endregion

    #region Variable

    /// <summary>
    /// Reads one server variable, e.g. "PromoTag_" plus a language. The reply holds Status and Value.
    /// </summary>
    public IEnumerator GetVariable(string Name, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "GetVariable";
        data["UID"] = s_UID;
        data["Name"] = Name;
        yield return StartCoroutine(SendCommand(data, result, () => GetVariable(Name, result)));
    }

    #endregion

    #region Account

    /// <summary>
    /// Stores the author profile typed into LoginSystem (name, descriptions per language and links) as
    /// the Information text that GetAuthorInfo later returns.
    /// </summary>
    public IEnumerator SetAuthorInfo(Action<JsonData> result)
    {
        LoginSystem LS = LoginSystem.Instance;
        JsonData Info = new JsonData();
        Info["Name"] = JsonEscapeStringValue(LS.EndRegister_Name.text);
        Info["Description"] = JsonEscapeStringValue(LS.Description.text);
        Info["ShortDescription"] = JsonEscapeStringValue(LS.DescriptionShort.text);
        JsonData Fragments = new JsonData();
        Fragments.SetJsonType(JsonType.Array);
        for (int i = 0; i < LS.AuthorDescriptionFragmentUIs.Count; i++)
        {
            AuthorDescriptionFramgentUI UI = LS.AuthorDescriptionFragmentUIs[i];
            // The first fragment is the main one and carries the texts of the main fields.
            string Description = i == 0 ? LS.Description.text : UI.Description.text;
            string ShortDescription = i == 0 ? LS.DescriptionShort.text : UI.ShortDescription.text;
            if (string.IsNullOrEmpty(UI.GetLanguage()) || string.IsNullOrEmpty(Description))
                continue;
            JsonData Fragment = new JsonData();
            Fragment["isMain"] = i == 0;
            Fragment["Language"] = UI.GetLanguage();
            Fragment["Description"] = JsonEscapeStringValue(Description);
            Fragment["ShortDescription"] = JsonEscapeStringValue(ShortDescription);
            Fragments.Add(Fragment);
        }
        Info["DescriptionFragments"] = Fragments;
        Info["FacebookURL"] = LS.FacebookURL.text;
        Info["TwitterURL"] = LS.TwitterURL.text;
        Info["deviantArtURL"] = LS.deviantArtURL.text;
        Info["PixivURL"] = LS.PixivURL.text;
        Info["PlurkURL"] = LS.PlurkURL.text;
        Info["PixoStyleURL"] = LS.PixoStyleURL.text;

        JsonData data = new JsonData();
        data["Command"] = "SetAuthorInfo";
        data["UID"] = s_UID;
        data["Information"] = Info.ToJson();
        yield return StartCoroutine(SendCommand(data, result, () => SetAuthorInfo(result)));
    }

    /// <summary>
    /// Asks the server to mail a new password for Username to Email. Sent with the default key, like
    /// SignUp, since nobody is signed in.
    /// </summary>
    public IEnumerator Forget(string Username, string Email, Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "Forget";
        data["Username"] = Username;
        data["Email"] = Email;
        string Key = CC.Key, IV = CC.IV;
        CC.Key = CC.DefaultKey;
        CC.IV = CC.DefaultIV;
        yield return StartCoroutine(SendCommand(data, result, () => Forget(Username, Email, result)));
        CC.Key = Key;
        CC.IV = IV;
    }

    #endregion

    #region Mail

    /// <summary>
    /// Lists the mails sent by the current UID: like ListMail, with "From" in place of "To".
    /// </summary>
    public IEnumerator ListMail_Outbox(Action<JsonData> result)
    {
        JsonData data = new JsonData();
        data["Command"] = "ListMail";
        data["UID"] = s_UID;
        data["From"] = int.Parse(s_UID);
        yield return StartCoroutine(SendCommand(data, result, () => ListMail_Outbox(result)));
    }

    #endregion

    /// <summary>
    /// The shared request round of the calls above: encrypt with a fresh P, post, decrypt the reply with
    /// that P; a reply that cannot be decrypted is a dual login, and "not login" signs in again and runs
    /// Retry once with the same callback.
    /// </summary>
    IEnumerator SendCommand(JsonData data, Action<JsonData> result, Func<IEnumerator> Retry)
    {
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
        Debug.Log(data.ToJson());

        WWW www = new WWW(CurSocketURL, form);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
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
            try
            {
                Debug.Log(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
            }
            catch (CryptographicException e)
            {
                Debug.Log(e);
                CurErrorData.Status = "Failed";
                CurErrorData.Message = www.error;
                ErrorJson = new JsonData();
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
                    MessageSystem.Instance.SetMessage("Dual Login");
                    MessageSystem.Instance.ShowConfirmMessage(LoginSystem.Instance.RestartEditorConfimation);
                }
            }
            if (Exception == null)
            {
                JsonData OutputData = JsonMapper.ToObject(WWW.UnEscapeURL(CC.DecryptP(www.text, P)));
                if (OutputData["Status"].ToString() == "Success")
                {
                    result(OutputData);
                }
                else if (OutputData["Message"].ToString().Contains("not login"))
                {
                    bool reconnect = false;
                    yield return StartCoroutine(SignIn_Reconnect(value => reconnect = value));
                    if (reconnect)
                    {
                        yield return StartCoroutine_Auto(Retry());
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
        www.Dispose();
    }

    /// <summary>
    /// Finds the user's city from the address the request comes from; the server answers it, since it
    /// sees that address. The callback gets the City of the reply, or an empty text on any failure.
    /// </summary>
    public class IPAddressTool
    {
        public IEnumerator GetAddressFromIP(Action<string> result)
        {
            ComicServer CS = ComicServer.instance;
            JsonData data = new JsonData();
            data["Command"] = "GetAddressFromIP";
            data["UID"] = s_UID;
            JsonData Reply = null;
            yield return CS.StartCoroutine(CS.SendCommand(data, value => Reply = value, () => GetAddressFromIP(result)));
            if (Reply == null)
                yield break;
            string City = string.Empty;
            if (Reply["Status"].ToString() == "Success" && Reply.ContainsKey("City"))
            {
                City = Reply["City"].ToString();
            }
            result(City);
        }
    }
}

// Request bodies, serialized by Newtonsoft.Json: the property names are the JSON keys the server reads.
public class AuthorStatisticsQuery<T1, T2, T3, T4>
{
    public T1 Command { get; set; }
    public T2 UID { get; set; }
    public T3 AID { get; set; }
    public T4 Datecode { get; set; }
    public AuthorStatisticsQuery(T1 command, T2 uid, T3 aid, T4 datecode) { Command = command; UID = uid; AID = aid; Datecode = datecode; }
}

public class SeriesStatisticsQuery<T1, T2, T3, T4>
{
    public T1 Command { get; set; }
    public T2 UID { get; set; }
    public T3 SID { get; set; }
    public T4 Datecode { get; set; }
    public SeriesStatisticsQuery(T1 command, T2 uid, T3 sid, T4 datecode) { Command = command; UID = uid; SID = sid; Datecode = datecode; }
}

public class EpisodeStatisticsQuery<T1, T2, T3, T4>
{
    public T1 Command { get; set; }
    public T2 UID { get; set; }
    public T3 EID { get; set; }
    public T4 Datecode { get; set; }
    public EpisodeStatisticsQuery(T1 command, T2 uid, T3 eid, T4 datecode) { Command = command; UID = uid; EID = eid; Datecode = datecode; }
}

// CleanUp: the server keeps only FileNames in the episode folder.
public class CleanUpQuery<T1, T2, T3, T4>
{
    public T1 Command { get; set; }
    public T2 UID { get; set; }
    public T3 EID { get; set; }
    public T4 FileNames { get; set; }
    public CleanUpQuery(T1 command, T2 uid, T3 eid, T4 fileNames) { Command = command; UID = uid; EID = eid; FileNames = fileNames; }
}

public class StatusReply<T1>
{
    public T1 Status { get; set; }
    public StatusReply(T1 status) { Status = status; }
}

// SetRegistryData: Data stored under the registry Path.
public class SetRegistryQuery<T1, T2, T3, T4>
{
    public T1 Command { get; set; }
    public T2 UID { get; set; }
    public T3 Path { get; set; }
    public T4 Data { get; set; }
    public SetRegistryQuery(T1 command, T2 uid, T3 path, T4 data) { Command = command; UID = uid; Path = path; Data = data; }
}

// GetRegistryData: the reply's Data holds what is stored under Path.
public class GetRegistryQuery<T1, T2, T3>
{
    public T1 Command { get; set; }
    public T2 UID { get; set; }
    public T3 Path { get; set; }
    public GetRegistryQuery(T1 command, T2 uid, T3 path) { Command = command; UID = uid; Path = path; }
}

public class UpdateInfoQuery<T1, T2, T3>
{
    public T1 Command { get; set; }
    public T2 UID { get; set; }
    public T3 Version { get; set; }
    public UpdateInfoQuery(T1 command, T2 uid, T3 version) { Command = command; UID = uid; Version = version; }
}

// DeleteMail, SetMailFlags_Read/_Reply and SetMailFlags_Clear: the mail IDs and a flag.
public class MailFlagsQuery<T1, T2, T3, T4>
{
    public T1 Command { get; set; }
    public T2 UID { get; set; }
    public T3 ID { get; set; }
    public T4 Flags { get; set; }
    public MailFlagsQuery(T1 command, T2 uid, T3 id, T4 flags) { Command = command; UID = uid; ID = id; Flags = flags; }
}
