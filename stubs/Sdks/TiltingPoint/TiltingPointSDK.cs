// Stand-in for the TiltingPoint publisher SDK (TiltingPointSDK): analytics and tracking calls are
// no-ops, player properties are held in memory, there is no push token unless the host hands one in
// (as the push service would), attribution arrives only when the host raises it (as Adjust would),
// and ShowNativeAlert logs
// the alert and then runs the game's callback for the button that AlertButtonChoice picks
// (0 = first button, the default; 1 = second), on the engine loop.
using System;
using System.Collections.Generic;
using com.adjust.sdk;
using UnityEngine;

namespace TiltingPoint
{
    public class TiltingPointSDK
    {
        public enum ConnectedNetworks
        {
            Facebook,
            GooglePlay,
            GameCenter
        }

        public enum StateChangeActions
        {
            Pause,
            Resume
        }

        public enum IapTrackingTypes
        {
            SuccessAutoDetermineTestMode
        }

        /// <summary>
        /// Which button of a native alert is pressed: 0 picks the first button, 1 the second.
        /// Alerts with a single button always press it. Set by the host.
        /// </summary>
        public static int AlertButtonChoice = 0;

        static readonly TiltingPointSDK instance = new TiltingPointSDK();
        static readonly PlayerProperties playerProperties = new PlayerProperties();

        public static TiltingPointSDK Instance
        {
            get { return instance; }
        }

        public static PlayerProperties PlayerProperties
        {
            get { return playerProperties; }
        }

        public static event Action<StateChangeActions, string> OnAppStateChange;
        public static event Action<Dictionary<string, string>> OnPushNotificationReceived;
        public static event Action<Dictionary<string, string>> OnPushNotificationOpened;
        public static event Action<Dictionary<string, string>, string> OnInAppMessageAction;
        public static event Action<AdjustAttribution> OnAttributionChanged;

        /// <summary>
        /// The token the push service registered this device under. No push service runs here, so
        /// there is none unless the host hands one in (ReceivePushToken).
        /// </summary>
        public string GcmRegistrationId
        {
            get { return pushToken; }
        }

        static string pushToken;

        static TiltingPointSDK()
        {
            // a new app install (the engine's reset) has no registration yet
            EngineLoop.Resetting += () => pushToken = null;
        }

        /// <summary>The push service registered the device under this token (the host plays the service).</summary>
        public static void ReceivePushToken(string token)
        {
            pushToken = token;
        }

        /// <summary>Adjust reported the install's attribution (the host plays Adjust).</summary>
        public static void RaiseAttributionChanged(AdjustAttribution attribution)
        {
            if (OnAttributionChanged != null)
                OnAttributionChanged(attribution);
        }

        public void Initialize()
        {
        }

        public void ShowNativeAlert(string title, string message, string button, Action onButton)
        {
            Debug.Log("Native alert: " + title + " - " + message + " [" + button + "]");
            if (onButton != null)
                EngineLoop.Post(onButton);
        }

        public void ShowNativeAlert(string title, string message, string firstButton, string secondButton, Action onFirstButton, Action onSecondButton)
        {
            bool second = AlertButtonChoice == 1;
            Debug.Log("Native alert: " + title + " - " + message + " [" + firstButton + "] [" + secondButton + "] -> " + (second ? secondButton : firstButton));
            Action chosen = second ? onSecondButton : onFirstButton;
            if (chosen != null)
                EngineLoop.Post(chosen);
        }

        public static void SetPlayerKnownProperty(PlayerProperties.KnownProperties property, string value)
        {
            playerProperties.knownProperties[property] = value;
        }

        public static void SetPlayerCustomProperty(string name, string value)
        {
        }

        public static void SetPlayerCustomProperties(Dictionary<string, string> properties)
        {
        }

        public static void SetCustomRemotePushNotificationIcon(string smallIcon, string largeIcon)
        {
        }

        public void SetPlayerID(string playerId, bool sendImmediately)
        {
        }

        public void TrackConnect(ConnectedNetworks network, string userId, string action, string extra, Dictionary<string, string> fields, bool sendImmediately)
        {
        }

        public void TrackCustomEvent(string eventName, Dictionary<string, string> fields, bool sendImmediately)
        {
        }

        public void TrackGameCurrencyChange(string eventName, List<EconomyWrapper> currencies, string itemName, int quantity, string source, Dictionary<string, string> fields = null)
        {
        }

        public void TrackFtueStep(string step, int stepId, int version, Dictionary<string, string> fields, bool sendImmediately)
        {
        }

        public void TrackFtueCompleted(Dictionary<string, string> fields, bool sendImmediately)
        {
        }

        public void TrackIAP(IapTrackingTypes type, double price, string currencyCode, string productId, string payload, string transactionId, string signature, List<EconomyWrapper> contents)
        {
        }

        public void UploadReceipt(string transactionId, string payload)
        {
        }

        public void RequestNotificationPermissions()
        {
        }

        public void ClearAllLocalNotifications()
        {
        }

        public void CancelAllLocalNotifications()
        {
        }
    }
}
