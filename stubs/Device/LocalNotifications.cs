// Stand-in for the device's local-notification service (a mobile notifications plugin): requests are recorded and printed.
using System.Collections.Generic;

namespace Device
{
    public static class LocalNotifications
    {
        // The player's answer to the permission request; a test may refuse.
        public static bool GrantPermission = true;
        public static readonly List<string> Pending = new List<string>();

        static LocalNotifications() { UnityEngine.Engine.Resetting += () => { Pending.Clear(); GrantPermission = true; }; }

        public static bool RequestPermission()
        {
            UnityEngine.Engine.Print("[notification] permission " + (GrantPermission ? "granted" : "refused"));
            return GrantPermission;
        }

        public static void Schedule(int delayInSeconds, string title, string body, int badge)
        {
            Pending.Add(title);
            UnityEngine.Engine.Print("[notification] scheduled in " + delayInSeconds + "s: " + title);
        }

        public static void CancelAll()
        {
            if (Pending.Count > 0) UnityEngine.Engine.Print("[notification] cleared " + Pending.Count);
            Pending.Clear();
        }
    }
}
