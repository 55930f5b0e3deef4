/*
 * Keeps one object alive across scenes that wires TiltingPointSDK events into the game and then
 * starts the SDK. The push notification handlers only log their key/value data, and the in-app
 * message handler forwards to GameMaster when it exists. The attribution handler copies Adjust
 * attribution fields into GameMaster and raises a changed flag. All handlers are attached before
 * Initialize is called, so any event the SDK raises from Initialize onward finds them in place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TiltingPoint;
using System.Text;
using Dalvodor.Siege.Game;
using com.adjust.sdk;

public class TPWrapper : MonoBehaviour
{
    public static TPWrapper instance;
    // Use this for initialization
    void Awake()
    {
        // A later copy destroys itself before subscribing, so the handlers of the first instance
        // are not attached a second time.
        if(instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        // Keeps the singleton across scene loads so the static instance reference stays usable.
        DontDestroyOnLoad(this);
        

        /// ***************************************************************************
        /// TILTING POINT SDK
        /// *************************************************************************** 
        TiltingPointSDK.OnAppStateChange += (stateChangeAction, stateChangeReason) =>
        {
            Debug.LogWarning("TiltingPointSDK.OnAppStateChange no implemented");
        };

        // CRM ////
        // Registers for CRM notifications
        TiltingPointSDK.OnPushNotificationReceived += (pushData) =>
        {
            // Builds one line per entry; for example, key title with value Hi becomes " -
            // title:Hi".
            var sb = new StringBuilder();
            foreach (var kvp in pushData)
            {
                sb.AppendLine(" - " + kvp.Key + ":" + kvp.Value);
            }
            Debug.Log("[CRM] Received push notification:\n" + sb.ToString());
        };

        // CRM ////
        // Registers for CRM notifications
        TiltingPointSDK.OnPushNotificationOpened += (pushData) =>
        {
            var sb = new StringBuilder();
            foreach (var kvp in pushData)
            {
                sb.AppendLine(" - " + kvp.Key + ":" + kvp.Value);
            }
            Debug.Log("[CRM] Opened push notification:\n" + sb.ToString());
        };

        // CRM in app message action/////
        TiltingPointSDK.OnInAppMessageAction += (actionData, actionLink) =>
        {
            Debug.LogWarning("TiltingPointSDK.OnInAppMessageAction not implemented");
            // Gets called, eg you clicked a button on a newsfeed post -- Do whatever you want/deep links whatever
            if (GameMaster.instance != null) GameMaster.instance.InAppMessageAction(actionData, actionLink);
        };

        TiltingPointSDK.OnAttributionChanged += (AdjustAttribution attributionChangeData) =>
        {

            // A null attribution is ignored, leaving earlier data and the flag unchanged.
            if (null != attributionChangeData)
            {
                GameMaster.AttributionData = new Dalvodor.Siege.SharedDataDefinitions.AttributionData()
                {

                    AdGroup = attributionChangeData.adgroup,
                    Campaign = attributionChangeData.campaign,
                    ClickLabel = attributionChangeData.clickLabel,
                    Creative = attributionChangeData.creative,
                    Network = attributionChangeData.network,
                    TrackerName = attributionChangeData.trackerName,
                    TrackerToken = attributionChangeData.trackerToken
                };

                // The flag is set after the data is assigned, so the data is already in place
                // whenever the flag is seen.
                GameMaster.AttributionDataChanged = true;
            }
        };

        // CRM //// Optionally set the resource ID. If you don't set this, UGUI will use the android icon instead
        TiltingPointSDK.SetCustomRemotePushNotificationIcon("notification_icon", "notification_icon");

        TiltingPointSDK.Instance.Initialize();

    }

    /// <summary>
    /// Waits one frame at a time until OptionsUI.instance exists, then passes the count to it. It
    /// has to run as a coroutine, since the badge cannot be set before the options UI is created.
    /// </summary>
    IEnumerator UpdateSupportBadge(int notificationCount)
    {
        while (OptionsUI.instance == null)
        { yield return null; }
        OptionsUI.instance.UpdateSupportBadge(notificationCount);
    }
}
