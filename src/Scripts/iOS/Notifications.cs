using System;
using System.Collections.Generic;

// Local notifications of the device: what is scheduled to be shown while the game is closed
public static class Notifications
{
    public class LocalNotification
    {
        public DateTime FireDate;
        public string AlertBody;
        public string AlertAction;
    }

    public static readonly List<LocalNotification> Scheduled = new List<LocalNotification>();

    public static void ScheduleLocalNotification(DateTime fireDate, string alertBody, string alertAction)
    {
        Scheduled.Add(new LocalNotification { FireDate = fireDate, AlertBody = alertBody, AlertAction = alertAction });
    }

    public static void RemoveAllLocalNotifications()
    {
        Scheduled.Clear();
    }
}
