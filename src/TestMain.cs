/*
 * Draws an immediate-mode test screen on each OnGUI call. Two text areas take a title and a
 * message. Four buttons call NotificationMgr to register, schedule a local notification three
 * seconds ahead, send a server message or clear notifications. Labels show the static MsgLog and
 * MsgServer strings that other classes write into.
 */
using UnityEngine;

public class TestMain : MonoBehaviour 
{
    static public NotificationMgr mNotificationMgr;

    private string stringTitle = string.Empty;
    private string stringMsg = string.Empty;
    /// <summary>
    /// Static so other classes can post status text without a reference; it starts empty rather
    /// than null, so their != null checks pass.
    /// </summary>
    public static string MsgLog = string.Empty;
    public static string MsgServer = string.Empty;
    private GUIStyle Stylbl;
    private GUIStyle StyTextArea;
    private GUIStyle StyBtn;

    void Awake()
    {
        // Expects a child transform named Notification that carries a NotificationMgr.
        mNotificationMgr = transform.Find("Notification").GetComponent<NotificationMgr>();
    }
    void OnGUI()
    {
        // Styles are rebuilt on every call because GUI.skin is only usable inside OnGUI.
        Stylbl = new GUIStyle(GUI.skin.label);
        Stylbl.fontSize = 20;

        StyTextArea = new GUIStyle(GUI.skin.textArea);
        StyTextArea.fontSize = 20;

        StyBtn = new GUIStyle(GUI.skin.button);
        StyBtn.fontSize = 20;

        GUI.Label(new Rect(Screen.width * 0.5f, 100, 150, 50), "Input Msg Title: ", Stylbl);
        // Each text area keeps at most 100 characters and returns the edited text every frame.
        stringTitle = GUI.TextArea (new Rect(Screen.width * 0.5f + 150, 100, 200, 100), stringTitle, 100,StyTextArea);

        GUI.Label(new Rect(Screen.width * 0.5f, 300, 150, 50), "Input Msg text: ", Stylbl);
        stringMsg = GUI.TextArea (new Rect(Screen.width * 0.5f + 150, 300, 200, 100), stringMsg, 100,StyTextArea);

        GUI.Label(new Rect(Screen.width * 0.5f, 500, 900, 500), "ServerMsg: " + MsgServer, Stylbl);
        if (GUI.Button (new Rect(Screen.width * 0.5f - 300, 100, 250, 100), "Android Regit", StyBtn)) {
            mNotificationMgr.Register ();
        }
        if (GUI.Button (new Rect(Screen.width * 0.5f - 300, 250, 250, 100), "Android Send Local Msg", StyBtn)) {
            mNotificationMgr.SendMsgLocation(stringTitle, stringMsg, System.DateTime.Now.AddSeconds(3));
        }
        if (GUI.Button (new Rect(Screen.width * 0.5f - 300, 400, 250, 100), "Android Send Server Msg", StyBtn)) {
            mNotificationMgr.SendMsgServer(stringMsg, stringTitle);
        }
        if (GUI.Button (new Rect(Screen.width * 0.5f - 300, 550, 250, 100), "Android Clean Notification", StyBtn)) {
            mNotificationMgr.CleanNotification ();
        }

        GUI.Label(new Rect(Screen.width * 0.5f - 300, 0, 900, 300), "Msg: " + MsgLog, Stylbl);
    }
}
