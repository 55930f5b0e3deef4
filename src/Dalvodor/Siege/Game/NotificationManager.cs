/*
 * Schedules and cancels device local notifications for a player's timed events: unlocking chests,
 * free and champion chests, and clan donation requests. An instance registers itself in Awake, and
 * Initialize must run before focus and quit events do anything. On focus loss or quit it cancels
 * everything and reschedules from the current player. On regaining focus it cancels everything, so
 * notifications are pending only while the app is in the background.
 */
using System;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using TiltingPoint;
using UnityEngine;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    public class NotificationManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the most recently awoken instance; it stays null until one has awoken.
        /// </summary>
        public static NotificationManager instance;
        public bool hasInitialized { get; set; }

        private void Awake()
        {
            instance = this;
        }

        public void Initialize()
        {
            hasInitialized = true;
        }

        public void RegisterForNotification()
        {
            
        }

        public void CancelAllNotifications()
        {
            // The SDK calls are skipped when the SDK instance is absent, but the badge reset still
            // runs.
            if (TiltingPointSDK.Instance != null)
            {
                TiltingPointSDK.Instance.ClearAllLocalNotifications();
                TiltingPointSDK.Instance.CancelAllLocalNotifications();
            }

            ResetAppBadgeIcon();
        }
        
        void ResetAppBadgeIcon()
        {
        }

        public void SchedulePlayerNotifications(Player player)
        {
            // Cancelling first keeps repeated focus-loss calls from stacking duplicate
            // notifications.
            CancelAllNotifications();

            Debug.Log("SchedulePlayerNotifications called");
            if (player == null || GameMaster.instance == null)
            {
                Debug.Log("Player or Gamemaster instance is null");
                return;
            }

            bool hasChest = false;
            bool setIfForgot = false;

            Debug.Log("Checking chests");
            //check chests and push notifications for those happening soon

            var chestIdx = 0;
            // chestIdx counts every slot, empty ones included, so terms follow slot position. For
            // example, slots [null, unlocking] schedule the term "1ChestUnlocked", and a
            // localization term must exist for each slot index.
            foreach (var chestRef in player.PlayerProgress.CurrentChests)
            {
                if (chestRef == null)
                {
                    chestIdx++;
                    continue;
                }

                hasChest = true;
                if (chestRef.IsUnlocking)
                {
                    TimeSpan span = chestRef.TimeToOpen(GameMaster.instance.MetaRuleset, player, GameMaster.instance.ClientTimeUTC());
                    ScheduleLocalNotification(span, chestIdx + "ChestUnlocked");
                    setIfForgot = true;
                }

                chestIdx++;
            }

            //schedule forgot notification if no timed notification could be set but 
            //at least one chest was found
            Debug.Log("Checking forgot");
            // The 30-second reminder goes out only when some slot holds a chest but none is
            // unlocking.
            if (hasChest && !setIfForgot)
            {
                TimeSpan forgotSpan = TimeSpan.FromSeconds(30.0);
                ScheduleLocalNotification(forgotSpan, "ForgotUnlock");
            }

            // check free chests and push notifications for those happening soon
            Debug.Log("Checking free chests");
            // Free chests are scheduled only while their count is under 2, and champion chests
            // only while their count is under 1. Each span is the stored next time minus the
            // client's current UTC time.
            if (player.FreeChestCount < 2)
            {
                TimeSpan nftSpan = player.NextFreeChest - GameMaster.instance.ClientTimeUTC();
                ScheduleLocalNotification(nftSpan, "FreeChestReady");
            }

            //check chamption chests and push notifications for those happening soon
            Debug.Log("Checking champion chests");
            if (player.ChampionChestCount < 1)
            {
                TimeSpan nextCC = player.NextChampionChest - GameMaster.instance.ClientTimeUTC();
                ScheduleLocalNotification(nextCC, "ChampionChestReady");
            }

            //check donations and set timer notifications for those
            Debug.Log("Checking donation requests");
            // Requires clan membership and a strictly future request time, so the span here is
            // always positive.
            if (!string.IsNullOrEmpty(player.ClanName) && 
                player.NextDonationRequestTime > GameMaster.instance.ClientTimeUTC())
            {
                TimeSpan nextDR = player.NextDonationRequestTime - GameMaster.instance.ClientTimeUTC();
                ScheduleLocalNotification(nextDR, "DonationRequestAvailable");   
            }
        }

        public void ScheduleLocalNotification(TimeSpan span, string term)
        {
            Debug.Log("Scheduling notification: " + term + " in : " + span);
            NativeUtils.SetCustomPushNotificationIconResource("notification_icon");
            // The term is localized at scheduling time, and the delay is truncated to whole
            // seconds; for example, 90.7 s becomes 90.
            NativeUtils.ScheduleLocalNotification("Siege: Titan Wars", ScriptLocalization.Get(term), (int)span.TotalSeconds);
        }

        void OnApplicationFocus(bool isFocused)
        {
            Debug.Log("Application gaining focus: " + isFocused);
            // Until Initialize has run, focus changes neither schedule nor cancel anything.
            if (hasInitialized)
            {
                if (!isFocused)
                {
                    if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null)
                    {
                        return;
                    }

                    Debug.Log("Application not focused and initialized");
                    SchedulePlayerNotifications(GameMaster.instance.pmc.player);
                }
                else
                {
                    CancelAllNotifications();
                }
            }
        }

        void OnApplicationQuit()
        {
            Debug.Log("Application quitting");
            if (hasInitialized)
            {
                SchedulePlayerNotifications(GameMaster.instance.pmc.player);
            }
        }
    }
}
