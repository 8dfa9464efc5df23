/*
 * Talks to a portal and a gateway over HTTP form posts. QueryServer asks the portal for the game's
 * gateway, PvP and store endpoints and stores them in static fields. When no username or password
 * is set, it derives both from the device identifier and runs a login check against the gateway.
 * Each request is an XML string posted as the form field "xml" through Unity's WWW inside a
 * coroutine, and each raw reply is kept in DLString. Endpoints, credentials and the parser are
 * static and shared by every instance, and the parser used to read replies exists only after Start
 * has run.
 */
using UnityEngine;
using System.Collections;

public class EvdatorServer : MonoBehaviour {
    public string Version = "1.0.8";
    /// <summary>
    /// Inspector value that Start copies into the static ServerDebugFlag, which is the copy sent as
    /// the DebugFlags form field.
    /// </summary>
    public string P_ServerDebugFlag = "0x00";

    public string Portal_URL = "http://portal.example/SpiderWeb/index.php";
    public string Paradise_URL = "http://paradise.example/SpiderWeb_Paradise/index.php";
    /// <summary>
    /// Static defaults that QueryServer overwrites, either from the portal reply or with fixed
    /// Paradise addresses. The getters return these defaults until that happens.
    /// </summary>
    static string Gateway_URL = "http://game.example/SoccerSniper/gateway.php";
    static string PVP_URL = "http://game.example/SoccerSniperr/pvp.php";
    static string Store_URL = "http://game.example/SoccerSniperr/store.php";
    static string Bundle = "http://game.example/SoccerSniperr/Bundle";
    static string ServerDebugFlag = "0x00";
    /// <summary>
    /// Raw text of the most recent reply from any of the requests below; each reply overwrites it.
    /// </summary>
    public static string DLString = string.Empty;

    /// <summary>
    /// Swaps the portal address in Start and the endpoints in QueryServer. GetPortalURL also checks
    /// it.
    /// </summary>
    public bool ParadiseMode = false;

    /// <summary>
    /// Static credentials shared by all instances. QueryServer fills them from the device
    /// identifier only when either one is empty.
    /// </summary>
    public static string Username;
    public static string Password;
    public static string ID;
    public bool HaveConnection;
    public static XMLParserd xmlParser;
    void Start() {
        if (ParadiseMode) {
            Portal_URL = "http://paradise.example/SpiderWeb_Paradise/index.php";
        }
        ServerDebugFlag = P_ServerDebugFlag;
        // Every reply is parsed through this static instance, so requests depend on Start having
        // created it.
        xmlParser = new XMLParserd();
    }

    void Update() {
        // Refreshed every frame from reachability alone. It reports whether a network is
        // available, not whether the server answers.
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            HaveConnection = true;
        } else {
            HaveConnection = false;
        }
    }

    public void QueryServer() {
        // Wrapper with no arguments that starts the query with fixed ID, game, location and
        // version values.
        StartCoroutine(QueryServer("1", "RocketCube", "Japan", "1.00"));
    }
    public IEnumerator QueryServer(string ID, string Game, string Location, string Version) {
        // The Version parameter hides the Version field here. The ID element is written as the
        // literal 1.
        string InputString = "<Root><Server><ID>" + "1" + "</ID>" + "<Command>"
            + "QueryServer" + "</Command>" + "<Game>" + Game + "</Game>" + "<Location>" + Location + "</Location>" + "<Version>" + Version + "</Version></Server></Root>";

        // In Paradise mode the endpoints are set before the request. They are replaced again with
        // a different set after a successful reply.
        if (ParadiseMode) {
            Gateway_URL = "http://paradise.example/SoccerSniper_Paradise/gateway.php";
            PVP_URL = "http://paradise.example/SoccerSniper_Paradise/pvp.php";
            Store_URL = "http://paradise.example/SoccerSniper_Paradise/store.php";
        }

        WWWForm form = new WWWForm();
        // The XML is URL-escaped here, while the login requests below pass theirs through
        // UnEscapeURL instead.
        form.AddField("xml", WWW.EscapeURL(InputString));
        // DebugFlags is sent only when ComicServer's PrintLogs is on. The login requests always
        // send it.
        if (ComicServer.instance.PrintLogs) {
            form.AddField("DebugFlags", ServerDebugFlag);
        }
        WWW www = new WWW(Portal_URL, form);
        // Suspends the coroutine until the request finishes, so error and text are complete when
        // read below.
        yield return www;
        // On a network error the endpoints keep their previous values, and the account check still
        // runs with whatever credentials are stored.
        if (!string.IsNullOrEmpty(www.error)) {
            Debug.Log(www.error);
            Debug.Log("Pass QueryServer");
            StartCoroutine_Auto(CheckAccountExistance(Username, Password, "Mobile"));
        } else {
            XMLNode ServerInfoXML = xmlParser.Parse(www.text);

            if (!ParadiseMode) {
                // Each endpoint is the text of the first Gateway, PvP or Store element under the
                // first Server element.
                Gateway_URL = ServerInfoXML.GetValue("Root>0>Server>0>Gateway>0>_text");
                PVP_URL = ServerInfoXML.GetValue("Root>0>Server>0>PvP>0>_text");
                Store_URL = ServerInfoXML.GetValue("Root>0>Server>0>Store>0>_text");
            }

            if (ParadiseMode) {
                Gateway_URL = "http://paradise.example/RocketCube_Paradise/gateway.php";
                PVP_URL = "http://paradise.example/RocketCube_Paradise/pvp.php";
                Store_URL = "http://paradise.example/RocketCube_Paradise/store.php";
            }

            Debug.Log(www.text);
            DLString = www.text;
            string datePatt = "yyyyMMddhhmmssfff";
            // For example, an identifier starting "a1b2c3" gives the username as the full
            // identifier and the password "a1b2c". The identifier needs at least five characters
            // or Substring throws.
            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password)) {
                string ranString = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                Username = SystemInfo.deviceUniqueIdentifier;
                Password = Username.Substring(0, 5);
                StartCoroutine_Auto(CheckAccountExistance(Username, Password, "Mobile"));
            }
            Debug.Log(System.DateTime.Now.ToString(datePatt));
        }
    }

    public void CheckMobileAccountExistance(string ID) {
        // Uses the same five-character password rule as QueryServer, so a given identifier always
        // maps to the same password.
        string Pass1 = ID.Substring(0, 5);
        StartCoroutine(CheckAccountExistance(ID, Pass1, "Mobile"));
    }

    public IEnumerator CheckAccountExistance(string UserName, string Password, string Type) {
        // Prefixes the username with "facebook:", which Login does not do. The literal text
        // Options sits between the Password and Type elements.
        string InputString = "<Root><Player><Command>" + "Login" + "</Command>" +
            "<Username>" + "facebook:" + UserName + "</Username>" +
                    "<Password>" + Password + "</Password>" +
                    "Options" + "<Type>" + Type + "</Type></Player></Root>";

        string xmlString = WWW.UnEscapeURL(InputString);
        WWWForm form = new WWWForm();
        form.AddField("xml", xmlString);
        form.AddField("DebugFlags", ServerDebugFlag);
        WWW www = new WWW(Gateway_URL, form);
        yield return www;
        // Errors are only logged; the code still parses whatever text came back.
        if (!string.IsNullOrEmpty(www.error)) {
            Debug.Log(www.error);
        }
        Debug.Log(www.text);
        DLString = www.text;
        XMLNode loginInfoXML = xmlParser.Parse(www.text);
        // The Status value is only logged; beyond DLString, nothing is stored or returned.
        string Existance = loginInfoXML.GetValue("Root>0>Player>0>Status>0>_text");
        Debug.Log("Existance :" + Existance);
    }

    /// <summary>
    /// Gets the login information.
    /// </summary>
    public void Login() {
        // Uses the static credentials, which QueryServer fills when they are empty.
        StartCoroutine(Login(Username, Password, "Mobile"));
    }
    public IEnumerator Login(string UserName, string Password, string Type) {
        string InputString = "<Root><Player><Command>" + "Login" + "</Command>" +
            "<Username>" + UserName + "</Username>" +
                    "<Password>" + Password + "</Password>" +
                    "Options" + "<Type>" + Type + "</Type></Player></Root>";

        string xmlString = WWW.UnEscapeURL(InputString);
        WWWForm form = new WWWForm();
        form.AddField("xml", xmlString);
        form.AddField("DebugFlags", ServerDebugFlag);
        WWW www = new WWW(Gateway_URL, form);
        // Logs the target, which is the current static gateway endpoint.
        Debug.Log(www.url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error)) {
            Debug.Log(www.error);
        }
        DLString = www.text;
        XMLNode loginInfoXML = xmlParser.Parse(www.text);
        // Logs only whether the SK value is non-empty, never the value itself.
        string key = loginInfoXML.GetValue("Root>0>Player>0>SK>0>_text");
        Debug.Log("SK received: " + !string.IsNullOrEmpty(key));
    }

    /// <summary>
    /// Gets the URL.
    /// </summary>
    /// <returns>The URL.</returns>
    public string GetPortalURL() {
        // In Paradise mode this returns Paradise_URL, even though Start has already copied a
        // Paradise address into Portal_URL.
        if (ParadiseMode) {
            return Paradise_URL;
        }
        return Portal_URL;
    }
    /// <summary>
    /// Returns the current static value, which reflects the most recent QueryServer result or
    /// Paradise override.
    /// </summary>
    public string GetGatewayURL() {
        return Gateway_URL;
    }
    public string GetPVPURL() {
        return PVP_URL;
    }
    public string GetStoreURL() {
        return Store_URL;
    }
}
