// Stands in for the Simple Android Notifications plug-in: a scheduled notification is kept in
// NotificationManager.scheduled (with its id) until CancelAll; Host.Reset clears it. Each schedule
// (delay and text) and cancel goes to Debug.Log. Nothing is ever posted to a device, and nothing
// fires when a delay passes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public Color SmallIconColor;
        public NotificationIcon SmallIcon;
    }

    public static class NotificationManager
    {
        public static readonly List<NotificationParams> scheduled = new List<NotificationParams>();
        static int lastId;

        static NotificationManager()
        {
            Host.OnReset += scheduled.Clear;
        }

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell)
        {
            Debug.Log("notification in " + delay + ": " + message);
            scheduled.Add(new NotificationParams { Id = ++lastId, Delay = delay, Title = title, Message = message, SmallIconColor = smallIconColor, SmallIcon = smallIcon });
            return lastId;
        }

        public static void CancelAll()
        {
            Debug.Log("notifications cancelled (" + scheduled.Count + ")");
            scheduled.Clear();
        }
    }
}
