/*
 * Sends GET requests to a configured HTTP server and reports the outcome. SendServer builds the
 * URL and starts a coroutine that waits on WWW until it is done, errors or times out. The result
 * then goes to TestMain.MsgServer and the log.
 */
using UnityEngine;
using System.Collections;

public class SimpleCellHttp : MonoBehaviour 
{
    public string HttpServerIP = "YourIP:YourPort";
    private const string str_http = "http://";
    private const string cellIos = "/HttpServerEasySimple/ios.php?parm=";
    private const string cellAndroid = "/HttpServerEasySimple/android.php?parm=";
    public static int WWW_TIMEOUT = 3;

    public static SimpleCellHttp create(GameObject parent = null)
    {
        if (parent == null)
        {
            parent = (GameObject)FindObjectOfType(typeof(GameObject));
        }
        SimpleCellHttp obj = parent.AddComponent<SimpleCellHttp>();
        return obj;
    }

    public void SendServer(string parm, string args)
    {
        string str = string.Empty;
        str = str_http + HttpServerIP + cellAndroid + parm + args;
        StartCoroutine(onResult(str));
    }

    IEnumerator onResult(string strHttp)
    {
        WWW www = new WWW(strHttp);
        float t = 0.0f;
        // t sums frame times, so WWW_TIMEOUT counts seconds (3 by default); the timeout is tested
        // first below, so it wins over a simultaneous error.
        while (!www.isDone && www.error == null && t < WWW_TIMEOUT)
        {
            t += Time.deltaTime;
            yield return 0;
        }

        if (t >= WWW_TIMEOUT)
        {
            if (TestMain.MsgServer != null) {TestMain.MsgServer = "Error: Time out"; }
            Debug.LogError("Time out");
        }
        else if (www.error != null)
        {
            if (TestMain.MsgServer != null) { TestMain.MsgServer = "Error: " + www.error; }
            Debug.LogError(www.error);
        }
        else
        {
            if (TestMain.MsgServer != null) { TestMain.MsgServer = "Result: "+ www.text; }
            Debug.Log(www.text);
        }

    }
}
