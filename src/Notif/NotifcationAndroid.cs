/*
 * Bridges Unity to Java classes through AndroidJavaObject. The constructor gets the current Unity
 * activity and from it creates a manager, a registrar and a local-notification object. Register
 * asks the manager whether the device can use the service, then reads a stored registration id.
 * When that id is empty, it starts background registration for the given GameObject's name. The
 * other methods forward a listener name, scheduled notifications and cleanup to the Java objects,
 * so this class only works on an Android player.
 */
using UnityEngine;

namespace Notif
{
    public class NotifcationAndroid 
    {
        private const string GCM_MgrClassName = "com.unity.client_gcm.GCM_Mgr";
        private const string GCM_RegistrarClassName = "com.unity.client_gcm.GCM_Registrar";
        private const string GCM_IntentServiceClassName = "com.unity.client_gcm.GCM_IntentService";
        private const string GCM_BroadcastReceiver = "com.unity.client_gcm.GCM_BroadcastReceiver";

        private const string UnityActivityClassName = "com.unity3d.player.UnityPlayer";
        private const string Local_ClassName = "com.unity.notification.LocalNotification";

        public static NotifcationAndroid inst;

        private AndroidJavaObject mGCM_Mgr;
        private AndroidJavaObject mGCM_Registrar;
        private AndroidJavaObject mLocalNotification;

        private string _GCM_USER_ID = string.Empty;

        public NotifcationAndroid()
        {
            // inst always points at the most recently constructed instance; a later construction
            // replaces it.
            inst = this;
            AndroidJavaClass jClass = new AndroidJavaClass(UnityActivityClassName);
            AndroidJavaObject jObj = jClass.GetStatic<AndroidJavaObject>("currentActivity");
            // The activity object is passed to both GCM constructors; the local-notification
            // object is built with no arguments.
            mGCM_Mgr = new AndroidJavaObject(GCM_MgrClassName, new object[] { jObj });
            mGCM_Registrar = new AndroidJavaObject(GCM_RegistrarClassName, new object[] { jObj });
            mLocalNotification = new AndroidJavaObject(Local_ClassName, new object[] { });
        }


        public void Register(GameObject obj)
        {

            bool device = mGCM_Mgr.Call<bool>("checkPlayServices");

            if (device)
            {
                // Reads NotificationMgr.inst, which NotificationMgr.Start sets just before it
                // calls Register.
                _GCM_USER_ID = mGCM_Registrar.Call<string>("getRegistrationId", new object[] { NotificationMgr.inst.GCM_REGISTRATION_ID });

                if (_GCM_USER_ID == null || _GCM_USER_ID == string.Empty)
                {
                    Debug.Log("OK _GCM_USER_ID : " + _GCM_USER_ID);
                    mGCM_Registrar.Call("registerInBackground", new object[] { obj.name, NotificationMgr.inst.GCM_REGISTRATION_ID });
                }
                else if (_GCM_USER_ID == null)
                {
                    if (TestMain.MsgLog != null) { TestMain.MsgLog = "_GCM_USER_ID == null"; }
                    Debug.LogWarning("_GCM_USER_ID == null");
                }
                else
                {
                    if (TestMain.MsgLog != null) { TestMain.MsgLog = "unexpected _GCM_USER_ID : " + _GCM_USER_ID; }
                    Debug.LogWarning("unexpected _GCM_USER_ID : " + _GCM_USER_ID);
                }

            }
            else
            {
                if (TestMain.MsgLog != null) { TestMain.MsgLog = "Warrning Is Moblie can not use GCM"; }
                Debug.LogWarning("Is Moblie can not use GCM");
            }

        }

        public void SetListener(GameObject obj)
        {
            mGCM_Registrar.Call("SetlistenerGameObjectName", new object[] { obj.name });
        }

        public void NotificationMessage(string title, string msg, int time)
        {
            // time goes over unchanged; NotificationMgr.SendMsgLocation supplies it as whole
            // seconds from now.
            mLocalNotification.Call("SendMsg", new object[] { title, msg, time });
        }

        public void CleanNotification()
        {
            mLocalNotification.Call("cleanAlarm");
        }
    }
}
