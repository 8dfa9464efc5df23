/*
 * Unity component that ties the Android notification bridge, an HTTP sender and incoming push
 * messages together. Outside the editor, Awake finds or adds a SimpleCellHttp on the same
 * GameObject and builds a NotifcationAndroid that listens on this GameObject. Start makes the
 * first instance the static inst and registers. Results come back through the On... methods: on
 * success the id is posted to the server and subscribed, on failure the error goes to ComicServer,
 * and received payloads queue until GetNotificationMsg drains them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Notif;

public class NotificationMgr : MonoBehaviour 
{
    public static NotificationMgr inst;
    public static SimpleCellHttp mHttp;

    public string GCM_REGISTRATION_ID = "123456789"; // don't modify! using it from java. This same id " GCM_REGISTRATION_ID "

    NotifcationAndroid mAndroid;

    /// <summary>
    /// Push payloads waiting to be collected; OnPushNotificationsReceived fills it, and
    /// GetNotificationMsg or CleanNotification empties it.
    /// </summary>
    private List<string> ReceiveMsg = new List<string>();

	void Awake () 
    {
        if (Application.isEditor)
        {
            if (TestMain.MsgLog != null) { TestMain.MsgLog = "Error: You have to be tested on the entity"; }
            Debug.LogError("You have to be tested on the entity");
            // In the editor, setup stops here, leaving mAndroid unassigned.
            return;
        }

        if (this.gameObject.GetComponent<SimpleCellHttp>() == null)
        {
            mHttp = SimpleCellHttp.create(this.gameObject);
        }
        else
            mHttp = this.gameObject.GetComponent<SimpleCellHttp>();
        
        mAndroid = new NotifcationAndroid();
        mAndroid.SetListener(this.gameObject);
	}

    void Start()
    {
        // Only the first instance to start becomes inst and registers; later instances keep their
        // own bridge but do not register.
        if (inst == null)
        {
            inst = this;
            Register();
        }
    }

	void Update () 
    {
        if (!Application.isEditor)
        {

        }
	}
    public static NotificationMgr create(GameObject parent = null)
    {
        if (parent == null)
        {
            // Without a parent, the component is added to whichever GameObject FindObjectOfType
            // returns.
            parent = (GameObject)FindObjectOfType(typeof(GameObject));
        }
        inst = parent.AddComponent<NotificationMgr>();
        return inst;
    }


    public List<string> GetNotificationMsg()
    {
        // Returns a copy and then clears the queue, so each payload is handed out once.
        List<string> list = new List<string>();
        list.AddRange(ReceiveMsg);
        ReceiveMsg.Clear();
        return list;
    }

    public void CleanNotification()
    {
        ReceiveMsg.Clear();
        mAndroid.CleanNotification();
    }

    // Test Location notification
    public void SendMsgLocation(string title, string Msg, System.DateTime time)
    {
        // Converts the target to whole seconds from now, e.g. DateTime.Now.AddSeconds(3) gives
        // ntime 3 because Convert.ToInt32 rounds; times not in the future are refused.
        if (time.Ticks > System.DateTime.Now.Ticks)
        {
            long loc_dt = time.Ticks - System.DateTime.Now.Ticks;
            System.TimeSpan loc_span = new System.TimeSpan(loc_dt);
            int ntime = System.Convert.ToInt32(loc_span.TotalSeconds);
            if (TestMain.MsgLog != null) { TestMain.MsgLog = "title: " + title + " , " + "Msg: " + Msg + " , " + "ntime: " + ntime; }
            Debug.Log("title: " + title + " , " + "Msg: " + Msg + " , " + "ntime: " + ntime);
            mAndroid.NotificationMessage(title,Msg, ntime);
        }
        else
        {
            if (TestMain.MsgLog != null) { TestMain.MsgLog = "SendMsgLocation Time < Time.Now, Can't Send Msg"; }
            Debug.LogWarning("SendMsgLocation Time < Time.Now, Can't Send Msg");
        }
    }

    // Test Server Mgr
    public void SendMsgServer(string Msg)
    {
        SendMsgServer(Msg, string.Empty);
    }
    public void SendMsgServer(string Msg, string title)
    {
        string str = string.Empty;
        // Builds the query tail after the SEND command, e.g. "&Msg=hi&title=" when the title is
        // empty.
        str += "&Msg=" + Msg;
        str += "&title=" + title;
        mHttp.SendServer("SEND", str);
    }

    // Android Mgr
    public void Register()
    {
        mAndroid.Register(this.gameObject);
    }
    /// <summary>
    /// These handlers are found by method name on this GameObject, whose name is handed to the Java
    /// registrar in Awake and Register.
    /// </summary>
    void OnRegisterPushSucceeded(string str)
    {
        if (TestMain.MsgLog != null) { TestMain.MsgLog = "OnRegisterPushSucceeded ID: " + str; }
        Debug.Log("OnRegisterPushSucceeded ID: " + str);

        string st = string.Empty;
        st += "&gcm_id=" + str;
        // Subscription waits for a server user id, while the REGISTER request goes out at once.
        StartCoroutine(Subscribe(str));
        mHttp.SendServer("REGISTER", st);
    }
    void OnRegisterPushFailed(string str)
    {
        if (TestMain.MsgLog != null) { TestMain.MsgLog = "OnRegisterPushFailed: " + str; }
        Debug.LogWarning("OnRegisterPushFailed: " + str);

        StartCoroutine(ComicServer.instance.SetRegistryData_User_RegistryError(str));
    }

    void OnPushNotificationsReceived(string str)
    {
        if (TestMain.MsgLog != null) { TestMain.MsgLog = "OnPushNotificationsReceived: " + str; }
        Debug.Log("OnPushNotificationsReceived: " + str);
        ReceiveMsg.Add(str);
    }

    IEnumerator Subscribe(string str)
    {
        // Polls every frame until ComicServer has a user id, then waits two more seconds before
        // subscribing.
        while (string.IsNullOrEmpty(ComicServer.s_UID))
            yield return null;
        yield return new WaitForSeconds(2.0f);

        LitJson.JsonData data = new LitJson.JsonData();
        // The callback replaces data with the server's reply, which is logged after the nested
        // coroutine finishes.
        yield return StartCoroutine(ComicServer.instance.Subscribe(str, (value) => { data = value; }));

        Debug.Log("SUBSCRIBE :: " + data.ToJson());
    }
}
