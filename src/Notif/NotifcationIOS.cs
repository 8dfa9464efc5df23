/*
 * Declares an iOS notification class whose constructor does nothing.
 */
using UnityEngine;

namespace Notif
{
    public class NotifcationIOS
    {
        public NotifcationIOS()
        {

        }
    }
}
