// Stand-in for the TiltingPoint publisher SDK's native-plugin bridge (NativeUtils): there is no
// device notification centre here, so notifications are only logged.
using UnityEngine;

namespace TiltingPoint
{
    public static class NativeUtils
    {
        public static void SetCustomPushNotificationIconResource(string resourceName)
        {
        }

        public static void ScheduleLocalNotification(string title, string body, int delaySeconds)
        {
            Debug.Log("Local notification (not scheduled) in " + delaySeconds + " s: " + title + " - " + body);
        }
    }
}
