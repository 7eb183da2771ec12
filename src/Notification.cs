/*
 * Schedules a local Android notification for the moment when both the free equipment box and the
 * free unit box are full. It reschedules whenever the app loses focus or quits, and it clears all
 * pending notifications when focus returns.
 */
using System;

using UnityEngine;
using Assets.SimpleAndroidNotifications;


class Notification : MonoBehaviour
{
    #region Unity Functions
    void Start()
    {
        Init_Notification();
    }

    public void Init_Notification()
    {
    }

    public static void SetNotification(string ticker, string title, string body, int second)
    {
        NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(second), title, body, Color.red, NotificationIcon.Heart);
    }

    public static void CancelAllNotification()
    {
        NotificationManager.CancelAll();
    }

    #endregion
    #region Overide Functions
    /// <summary>
    /// Losing focus schedules a fresh reminder, and regaining it cancels all reminders, so none
    /// fires while the app is in use.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        if (!focusStatus)
        {
            ResetNotification();
        }
        else
        {
            CancelAllNotification();
        }
    }
    #endregion

    void OnApplicationQuit()
    {
        ResetNotification();
    }

    public static void ResetNotification()
    {
        //알림을 돌리기 전 초기화
        CancelAllNotification();
        // 유닛, 뽑기 무료상자 시간 체크후 알림
        int freeboxCheckTime = UIFreeCount.GetFreeboxFullRemainSeconds(UIFreeCount.RESOURCE_TYPE.equip);
        int freecardCheckTime = UIFreeCount.GetFreeboxFullRemainSeconds(UIFreeCount.RESOURCE_TYPE.unit);

        // Waits for the later of the two refills: 300 and 1200 seconds left give a notification in
        // 1200 seconds; only a positive wait is scheduled.
        int freeCheckTime = Math.Max(freeboxCheckTime, freecardCheckTime); 

        if (freeCheckTime > 0)
        {
            string freeFullCheckMessage = Global.desc.getStrings("ui.notification_full").text;
            SetNotification(string.Empty, "IronBlaster", freeFullCheckMessage, freeCheckTime);
        }
    }
}
