/*
 * Ties the game to Google Play Games and Facebook by authenticating the player, linking those
 * social ids to the game account, gathering friends and their pictures, reporting achievements and
 * deciding when to ask for an app rating. Awake sets up the single instance and starts the
 * Facebook SDK, while Initialize, which runs again from TutorialFinished, activates Google Play
 * and signs in automatically unless a stored preference says not to. Sign-in results feed
 * achievement sync and friend loading, and Facebook login goes through profile fetch, friend list,
 * picture downloads and a coroutine that waits for all of them. The myFriends dictionary is the
 * state shared across both platforms, and the AUTO_SOCIAL_AUTH preference carries the sign-in
 * choice between runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Facebook.Unity;
using Newtonsoft.Json;
using I2.Loc;
using UnityEngine.Analytics;

using TiltingPoint;
using GooglePlayGames.BasicApi;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Lives for the whole run on a GameObject kept across scene loads, and is reached by other
    /// code through the static instance field.
    /// </summary>
    public class SocialManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake to run; any later copy destroys its own GameObject, so this
        /// always points at the surviving object.
        /// </summary>
        public static SocialManager instance;

        /// <summary>
        /// Filled by GotFBProfile from the Graph response; until then it is null, so the Facebook
        /// branches of SocialAssociationComplete and AssociateDeviceUsingSocialID rely on the
        /// profile having arrived first.
        /// </summary>
        public SocialUserProfile myFBProfile { set; get; }
        /// <summary>
        /// Friends from both platforms keyed by their social id, with the player's own Facebook
        /// profile added as well; the first entry stored for an id is kept and later duplicates are
        /// skipped.
        /// </summary>
        public Dictionary<string, SocialUserProfile> myFriends;
        public bool sociallyAuthenticated { get; set; }
        /// <summary>
        /// True when either Google Play sign-in succeeded or Facebook reports a logged-in user.
        /// </summary>
        public bool isSociallyActive { get { return sociallyAuthenticated || FB.IsLoggedIn; } }

        /// <summary>
        /// Raised with true after a Facebook login or init finds a session, and with false on
        /// logout; the empty delegate initializer lets it be invoked without a null check.
        /// </summary>
        public event System.Action<bool> connectivityCallbacks = delegate{};
        /// <summary>
        /// Guards Initialize so the platform activation and automatic sign-in happen once per
        /// object lifetime.
        /// </summary>
        private bool socialActivated = false;
        /// <summary>
        /// Counts main menu loads since this object was created; it is not saved, so it starts at
        /// zero on every launch.
        /// </summary>
        private int activateCount;
        public int GamesWonThisSession { get; set; }
        /// <summary>
        /// Held only in memory, so a rating answer stops further prompts for the rest of this run
        /// only.
        /// </summary>
        private bool hasRatedApp { get; set; }
        public bool isReadyForRatingPrompt { get; set; }
        public bool isReadyForPushnotifications { get; set; }
        /// <summary>
        /// Outstanding Facebook picture requests; raised as each request is sent and lowered in its
        /// callback, and WaitForFriendProfiles polls it until it reaches zero.
        /// </summary>
        private int fbFriendImageRequests = 0;
        /// <summary>
        /// Reset by GetFBFriends before each fresh friend request and bumped by each retry in
        /// GotFBFriendsList.
        /// </summary>
        private int fbFriendsRetries = 0;

        /// <summary>
        /// These four flags return a constant true, so every gate that checks them passes.
        /// </summary>
        public bool shouldReportAchievements { get { return true; } }
        public bool shouldDisplayFacebook { get { return true; } }
        public bool hasSocialPlatform { get { return true; } }
        public bool shouldDisplayGooglePlay { get { return true; } }

        void Awake()
        {
            // The dictionary is created before the duplicate check, so even a copy that is about
            // to be destroyed has a non-null friend map.
            myFriends = new Dictionary<string, SocialUserProfile>();

            // A second SocialManager arriving with a reloaded scene removes itself and returns
            // before touching the Facebook SDK again.
            if (instance != null) {
                Destroy(this.gameObject);
                return;
            } else
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }

            // Init runs only when the SDK is not ready yet; an already initialized SDK just logs
            // an app activation.
            if (!FB.IsInitialized) {
                if (shouldDisplayFacebook) {
                    try {
                        FB.Init(OnInitComplete, OnHideUnity);   // Initialize the facebook SDK
                    } catch (System.Exception)
                    {
                        Debug.LogError("Facebook SDK failed to initialize.");
                    }
                }
            } else {
                FB.ActivateApp();								// Activate the FB device app
            }
        }

        /// <summary>
        /// Unity calls this with false when the app returns to the foreground, so each resume logs
        /// an activation or retries initialization if the SDK never came up.
        /// </summary>
        void OnApplicationPause (bool pauseStatus) {
            if (shouldDisplayFacebook) {
                if (!pauseStatus)											// Check the pauseStatus to see if we are in the foreground or background
                {                          							    //app resume
                    if (FB.IsInitialized)
                    {
                        FB.ActivateApp();								    //This should Activate app when it is already initialized
                    }
                    else if (shouldDisplayFacebook)
                    {
                        try
                        {
                            FB.Init(OnInitComplete, OnHideUnity);   // Initialize the facebook SDK
                        }
                        catch (System.Exception)
                        {
                            Debug.LogError("Facebook SDK failed to initialize.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The main menu's socialAuthDone flag is cleared first and is set true again only by the
        /// skip branch below or by SocialAuthenticate, so the menu can wait for sign-in to finish.
        /// </summary>
        public void Initialize()
        {
            if (!hasSocialPlatform) { return; }

            GameMaster.instance.pmc.mainMenu.socialAuthDone = false;

            // During a tutorial nothing is activated and socialActivated stays false, so the call
            // from TutorialFinished can complete the setup later.
            if (GameMaster.instance.pmc.player.currentActiveTutorial != Tutorial.None) { return;}

            if (!socialActivated)
            {
                socialActivated = true;
                if (shouldDisplayGooglePlay)
                {
                    GooglePlayGames.PlayGamesPlatform.Activate();
                }

                // The preference defaults to YES; SocialAuthenticate writes NO after a failed
                // sign-in and LogOutSocial writes NO on logout, so either one turns off automatic
                // sign-in on later launches until a successful sign-in writes YES.
                if (PlayerPrefs.GetString("AUTO_SOCIAL_AUTH", "YES") == "YES")
                {
                    DoSocialAuthentication();
                } else
                {
                    GameMaster.instance.pmc.mainMenu.socialAuthDone = true;
                    Debug.Log("Skipping social auth because player prefs: " + PlayerPrefs.GetString("AUTO_SOCIAL_AUTH"));
                }
            }
        }

        public void DoSocialAuthentication() {
            // Authentication is asynchronous; all follow-up work happens in SocialAuthenticate.
            Social.localUser.Authenticate(SocialAuthenticate);
        }

        /// <summary>
        /// Signing out of Google Play happens only when the local user is authenticated, but the
        /// local flags, connection UI, auto sign-in preference and the disconnect tracking call are
        /// updated either way.
        /// </summary>
        public void LogOutSocial()
        {
            if (Social.localUser.authenticated)
            {
                if (shouldDisplayGooglePlay)
                {
                    // Logout of GooglePlay
                    GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
                }
            }

            sociallyAuthenticated = false;
            GPGSUI.instance.SetGPGConnectionState(false);
            PlayerPrefs.SetString("AUTO_SOCIAL_AUTH", "NO");
            Debug.Log("Tracking disconnect on GooglePlay");
            if (shouldDisplayGooglePlay)
            { TiltingPointSDK.Instance.TrackConnect(TiltingPointSDK.ConnectedNetworks.GooglePlay, string.Empty, "disconnect", null, null, true);}
        }

        /// <summary>
        /// A player with exactly one win is flagged for the push notification request and returns
        /// before any rating check, so that load neither counts toward nor triggers a rating
        /// prompt.
        /// </summary>
        public void OnMainMenuLoaded()
        {
            Dalvodor.Siege.SharedDataDefinitions.Player player = GameMaster.instance.pmc.player;
            if (player.Stats.Wins == 1)
            {
                this.isReadyForPushnotifications = true;
                return;
            }

            if (hasRatedApp)
            {
                return;
            }

            this.activateCount++;
            // The first eligible load makes activateCount 1 and stops here; from the second one
            // on, the checks below run on every load until one fails or the flag is set.
            if (activateCount >= 2) { // Need at least two sessions to be eligible for rating
                Debug.Log("**MainMenuScene Loaded: " + Time.time);
                Debug.Log("APPRATING: Checking lastratedversion");
                // A player whose stored last rated version equals this fixed string is never
                // prompted.
                if (player.Stats.LastRatedVersion == "1.6.146") { return;}

                ReviewAskCriteriaRules ruleset = GameMaster.instance.MetaRuleset.askReviewRuleset;
                Debug.Log("APPRATING: Checking firstlogin");
                // Time windows come from the server ruleset; for example with DaysSinceFirstLogin
                // of 3, a first login 2 days ago stops the check here.
                if (GameMaster.instance.ClientTimeUTC() - player.Stats.FirstLogin < System.TimeSpan.FromDays(ruleset.DaysSinceFirstLogin)) { return;}
                Debug.Log("APPRATING: Checking lastrateddate");
                if (GameMaster.instance.ClientTimeUTC() - player.Stats.LastRatedGame < System.TimeSpan.FromDays(ruleset.DaysSinceLastReview)) { return; }
                Debug.Log("APPRATING: Checking tier");
                if (player.DisplayTier() < ruleset.MinimumDisplayTier) { return; }
                Debug.Log("APPRATING: Checking level");
                if (player.DisplayLevel() < ruleset.MinimumDisplayLevel) { return; }
                Debug.Log("APPRATING: Checking wins");
                if (player.Stats.Wins < ruleset.MinimumWins) { return; }
                Debug.Log("APPRATING: Checking streak");
                if (player.Stats.CurrentWinStreak < ruleset.MinimumWinStreak) { return; }
                Debug.Log("APPRATING: Checking session");
                if (GamesWonThisSession < ruleset.MinimumWinsSession) { return; }
                Debug.Log("APPRATING: Checking gamestotal");
                if (player.Stats.TotalGames < ruleset.MinimumGames) { return; }
                Debug.Log("APPRATING: Checking winratio");
                // The float cast keeps the division fractional; for example 6 wins in 10 games
                // gives 0.6, which passes a MinWinRatio of 0.5.
                if ((((float)player.Stats.Wins) / player.Stats.TotalGames) < ruleset.MinWinRatio) { return; }
                // Reaching this line means every ruleset check passed; DoAppRating reads the flag
                // later.
                this.isReadyForRatingPrompt = true;
            }
        }

        public void DoAppRating()
        {
            if (!isReadyForRatingPrompt) { return; }
            // The flag is cleared before the alert is shown, so repeated calls show at most one
            // prompt per readiness.
            isReadyForRatingPrompt = false;
            // Shows a native two-button alert through the TiltingPoint SDK; the first answer runs
            // AppRateYes and the second AppRateLater.
            TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("RateAppTitle"), ScriptLocalization.Get("RateAppBody"), ScriptLocalization.Get("Yes"), ScriptLocalization.Get("NoThanks"), AppRateYes, AppRateLater);
        }

        public void DoRequestPushNotifications()
        {
            TiltingPointSDK.Instance.RequestNotificationPermissions();
        }

        /// <summary>
        /// Both answers mark the app as rated and send RatedGameWebRequest; only this one also
        /// opens the Play Store page for the app through a market URI built from the application
        /// identifier.
        /// </summary>
        public void AppRateYes()
        {
            string appStoreLink = string.Empty;

            appStoreLink = string.Format("market://details?id=" + Application.identifier);

            Debug.Log("App review success");
            hasRatedApp = true;
            RatedGameWebRequest ratedRequest = new RatedGameWebRequest();
            ratedRequest.Send();

            Application.OpenURL(appStoreLink);
        }

        public void AppRateLater() {
            Debug.Log("App review later");
            hasRatedApp = true;
            RatedGameWebRequest ratedRequest = new RatedGameWebRequest();
            ratedRequest.Send();
        }

        public void TutorialFinished() {
            Initialize();
        }

        /// <summary>
        /// The success argument is not read; the outcome comes from Social.localUser.authenticated,
        /// which also becomes sociallyAuthenticated.
        /// </summary>
        private void SocialAuthenticate(bool success, string failure)
        {
            Debug.Log("Socially Authenticated?: " + Social.localUser.authenticated);
            sociallyAuthenticated = Social.localUser.authenticated;
            // On failure automatic sign-in is turned off for later launches and the main menu is
            // released from waiting at once.
            if (!Social.localUser.authenticated) {
                Debug.Log("******SOCIAL AUTHENTICATE FAIL:  " + failure);
                PlayerPrefs.SetString("AUTO_SOCIAL_AUTH", "NO");
                GameMaster.instance.pmc.mainMenu.socialAuthDone = true;
                return;
            }

            PlayerPrefs.SetString("AUTO_SOCIAL_AUTH", "YES");

            // Associate any anonymous accounts with these identifiers
            if (GameMaster.instance.pmc.player.Identities.GooglePlayID != Social.localUser.id) {
                Debug.Log("Associating GooglePlay");
                AssociateSocialIDWebRequest request = new AssociateSocialIDWebRequest();
                request.Send("GP", Social.localUser.id);
            }

            // Runs after sociallyAuthenticated was set above, because SyncAchievements returns
            // early without it.
            SyncAchievements();

            // The main menu is released only once this callback runs, so the menu waits for the
            // friend load as well as the sign-in.
            Social.localUser.LoadFriends(ok => {
                Debug.Log("Friends loaded OK: " + ok);
                foreach(IUserProfile profile in Social.localUser.friends) {
                    SocialUserProfile socialProfile = new SocialUserProfile() {
                        socialName = profile.userName,
                        socialId = profile.id,
                    };
                    socialProfile.source = SocialSource.GooglePlay;
                    // An id already present, for example from an earlier sign-in this run, is left
                    // as it was.
                    if (!myFriends.ContainsKey(socialProfile.socialId)) {
                        myFriends.Add(socialProfile.socialId, socialProfile);
                    }               
                }
                GameMaster.instance.pmc.mainMenu.socialAuthDone = true;
            });

            GPGSUI.instance.SetGPGConnectionState(true);
        }

        /// <summary>
        /// Handles the server reply to a social id association, where platform is one of FB, GC or
        /// GP.
        /// </summary>
        public void SocialAssociationComplete(string platform, string sID, string result, int otherPlayerLevel, int otherPlayerTier)
        {
            if (result == "AlreadyAssociated") {
                Debug.Log("already another account linked with this social account");
                // The preference holds a comma-separated list of ids the player chose to move, per
                // device; Contains does a substring test on that whole string.
                if (!PlayerPrefs.GetString("DontaskToLink:" + GameMaster.DeviceIdentifier(),string.Empty).Contains(sID)){
                    Debug.Log("Prompting to link account");
                    Dalvodor.Siege.SharedDataDefinitions.Player p = GameMaster.instance.pmc.player;
                    // One choice links this device using the social id through
                    // AssociateDeviceUsingSocialID; the other moves the social id to this player,
                    // closes the popup and appends the id so the question is not asked again for
                    // it.
                    InfoPopupUI.instance.ShowInfo(string.Format(ScriptLocalization.Get("AlreadyAssociatedDevice" + platform + "_V2"), p.DisplayLevel(), p.DisplayTier(), otherPlayerLevel, otherPlayerTier), ScriptLocalization.Get("AlreadyAssociatedTitle"), false, () => {AssociateDeviceUsingSocialID(platform);}, ScriptLocalization.Get("ReplaceProgress"), () => {
                        MoveSocialIDToPlayerWebRequest moveSocialIDWB = new MoveSocialIDToPlayerWebRequest(); 
                        moveSocialIDWB.Send(platform, sID);
                        InfoPopupUI.instance.Close();
                        // Appending builds the list one id at a time; starting from an empty value
                        // and id 42 the stored string becomes ",42".
                        PlayerPrefs.SetString("DontaskToLink:"+ GameMaster.DeviceIdentifier(), PlayerPrefs.GetString("DontaskToLink:" + GameMaster.DeviceIdentifier(),string.Empty)+ "," + sID);
                    }, ScriptLocalization.Get("KeepProgress"), null, null);

                    // Matchmaking is cancelled when the running coordinator is a
                    // BattleRelayGameCoordinator, so the popup is not left behind by a match
                    // starting.
                    BattleRelayGameCoordinator brgc = GameCoordinator.instance as BattleRelayGameCoordinator;
                    if (brgc != null)
                    {
                        brgc.CancelMatchmaking();
                    }
                }
                else
                {
                    Debug.Log("Not prompting to link, was told not to ask to");
                }
            }
            // A successful association is reported to the TiltingPoint SDK with the identifiers of
            // the platform that was linked.
            if (result == "OK")
            {
                switch (platform)
                {
                    case "FB":
                        Debug.Log("Calling track connect for Facebook");
                        // Reads myFBProfile, which GotFBProfile sets before it sends the FB
                        // association that leads here.
                        TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.FacebookId, myFBProfile.socialId);
                        TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.FirstName, myFBProfile.firstname);
                        TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.LastName, myFBProfile.lastname);
                        TiltingPointSDK.Instance.TrackConnect(TiltingPointSDK.ConnectedNetworks.Facebook, "", "connect", null, null, true);
                        break;
                    case "GC":
                        Debug.Log("Calling track connect for GameCenter");
                        TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.GamecenterId, Social.localUser.id);
                        TiltingPointSDK.Instance.TrackConnect(TiltingPointSDK.ConnectedNetworks.GameCenter, "", "connect", null, null, true);
                        break;
                    case "GP":
                        Debug.Log("Calling track connect for GooglePlay");
                        TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.GoogleplayId, Social.localUser.id);
                        TiltingPointSDK.Instance.TrackConnect(TiltingPointSDK.ConnectedNetworks.GooglePlay, "", "connect", null, null, true);

                        break;
                }
            }
        }

        public void AssociateDeviceUsingSocialID(string platform)
        {
            LinkDeviceSocialWebRequest linkSocial = new LinkDeviceSocialWebRequest();
            // Facebook uses the fetched profile id; any other platform uses the id of the
            // signed-in local user.
            linkSocial.Send(platform, platform == "FB" ? myFBProfile.socialId : Social.localUser.id);
        }

        public void ShowAchievementsUI()
        {
            if (sociallyAuthenticated)
            {
                    GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI(UIClosedCallback);
            }
            else
            {
                InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get("SocialAchievementsGPError"), ScriptLocalization.Get("PleaseLogin"), false, null, null);
            }
        }

        /// <summary>
        /// Closing the achievements UI while no longer authenticated is treated as the player
        /// signing out inside it, so the local sign-out runs too.
        /// </summary>
        private void UIClosedCallback(UIStatus uiStatus)
        {
            if (uiStatus == UIStatus.UserClosedUI && !Social.Active.localUser.authenticated)
            {
                // if user hit log out logout of play games
                LogOutSocial();
            }
        }


        /// <summary>
        /// Public entry for game code; it applies the same gates as
        /// ReportAcheivementToSocialPlatform and passes the payload's id and increment through.
        /// </summary>
        public void ReportAchievmenetProgress(AchievementReportPayload payload) {
            if (!shouldReportAchievements) {
                return;
            }

            if (!sociallyAuthenticated) {
                // player not signed in to GP
                return;
            }

            ReportAcheivementToSocialPlatform(payload.AchievementId, payload.Increment);
        }

        /// <summary>
        /// Loads the platform achievements and sets completed only when the one matching platformID
        /// is marked completed; the flag is returned as it stands when the method reaches its
        /// return.
        /// </summary>
        private bool AchievementCompleteOnPlatform(string platformID) {
            bool completed = false;
            Social.Active.LoadAchievements(achievements => {
                foreach(IAchievement achievement in achievements) {
                    if (platformID == achievement.id)
                    {
                        if (achievement.completed) {
                            completed = true;
                        }
                    }
                }
            });
            return completed;
        }

        /// <summary>
        /// For each platform achievement not yet complete, every achievement rule mapped to it is
        /// reported with an increment of zero.
        /// </summary>
        public void SyncAchievements() {            
            if (!shouldReportAchievements) {
                return;
            }

            if (!sociallyAuthenticated) {
                // player not signed in to GP
                return;
            }

            Social.Active.LoadAchievements(achievements => {
                foreach(IAchievement achievement in achievements) {
                    if (achievement.completed) {
                        continue;
                    }
                        
                    // Rules are matched to platform achievements through their GooglePlayID, so
                    // one platform id can map to several rules.
                    foreach(AchievementRule rule in GameMaster.instance.MetaRuleset.AchievementRules) {
                        if (rule.GooglePlayID != achievement.id) { continue;}
                            ReportAcheivementToSocialPlatform(rule.Id, 0);
                    }
                }
            });
        }
            
        public void ReportAcheivementToSocialPlatform(AchievementId achievementId, int increment) {
            if (!shouldReportAchievements) {
                return;
            }

            if (!sociallyAuthenticated) {
                // player not signed in to GP
                return;
            }

            // The game's achievement id is turned into the Google Play id through the server-side
            // rule.
            AchievementRule rule = GameMaster.instance.MetaRuleset.GetAchievementRule(achievementId);

            string platformID = rule.GooglePlayID;

            if (AchievementCompleteOnPlatform(platformID)) {
                // achievement already complete; skip it.
                return;
            }

            // A one-step achievement reported with increment 1 is set to 100 percent; every other
            // case, including the zero increments from SyncAchievements, goes to
            // IncrementAchievement, so for example NumberToComplete 5 with increment 1 adds one
            // step.
            if (rule.NumberToComplete == 1 && increment == 1)
            {
                Social.ReportProgress(platformID, 100.0f, success => {
                    Debug.Log(string.Format("Reported achievement {0} complete to GooglePlay: {1}", achievementId, success));
                });
            } else
            {
                GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(platformID, increment, success => {
                    Debug.Log(string.Format("Reported achievement {0} increment to GooglePlay: {1}", achievementId, success));
                });
            }
        }

        /// <summary>
        /// Logout happens only with an initialized SDK and an active session, and only then are
        /// listeners told and the disconnect tracked.
        /// </summary>
        public void CallFBLogout() {
            if (shouldDisplayFacebook) {
                if (FB.IsInitialized && FB.IsLoggedIn )
                {
                    FB.LogOut();
                    connectivityCallbacks(false);
                    TiltingPointSDK.Instance.TrackConnect(TiltingPointSDK.ConnectedNetworks.Facebook, string.Empty, "disconnect", null, null, true);
                }
            }
        }

        public void CallFBLogin()
        {
            if (shouldDisplayFacebook) {
                if (FB.IsInitialized && !FB.IsLoggedIn )
                {
                    // Requests profile, email and friend list read access; the outcome arrives in
                    // HandleLoginResult.
                    FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, HandleLoginResult);
                }
            }
        }

        /// <summary>
        /// Callback of FB.Init from Awake or OnApplicationPause; a session that is still logged in
        /// from before starts the profile fetch right away.
        /// </summary>
        private void OnInitComplete()
        {
            if (shouldDisplayFacebook) {
                if (FB.IsInitialized)
                {
                    FB.ActivateApp();
                }
                else {
                    Debug.Log("Failed to Initialize the Facebook SDK");
                }

                if (FB.IsLoggedIn) {
                    connectivityCallbacks(true);
                    GetMyFBProfile();
                }
            }
        }
            
        /// <summary>
        /// The result cases are only logged; whatever the outcome, apart from a null result, the
        /// decision to continue rests on FB.IsLoggedIn.
        /// </summary>
        protected void HandleLoginResult(ILoginResult result) {
            if (shouldDisplayFacebook) {
                if (result == null)
                {
                    Debug.LogError("Null Response\n");
                    return;
                }

                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogError("Error Response:\n" + result.Error);
                }
                else if (result.Cancelled)
                {
                    Debug.Log("Cancelled Response:\n" + result.RawResult);
                }
                else if (!string.IsNullOrEmpty(result.RawResult))
                {
                    Debug.Log("Success Response\n");
                } else {
                    Debug.LogError("Empty Response\n");
                }

                if (FB.IsLoggedIn) {
                    connectivityCallbacks(true);
                    GetMyFBProfile();
                }
            }
        }

        void OnHideUnity(bool isGameShown)
        {}

        /// <summary>
        /// Asks the Graph API for the player's own profile fields; GotFBProfile parses the answer.
        /// </summary>
        public void GetMyFBProfile() {
            if (shouldDisplayFacebook) {
                FB.API("/me?fields=id,name,age_range,email,first_name,last_name", HttpMethod.GET, GotFBProfile);
            }
        }

        private void GotFBProfile(IGraphResult result) {
            if (shouldDisplayFacebook) {
                // An error, a null result or an empty body stops the chain here, so no friend list
                // is requested.
                if (result == null || !string.IsNullOrEmpty(result.Error) || string.IsNullOrEmpty(result.RawResult))
                {
                    Debug.LogError("Problem with getting profile data");
                    return;
                }

                // age is filled only when the response holds an age range.
                FBUser fbU = JsonConvert.DeserializeObject<FBUser>(result.RawResult);
                if (fbU == null || string.IsNullOrEmpty(fbU.id))
                {
                    Debug.LogError("Problem with getting profile data");
                    return;
                }

                // Replaces any profile from an earlier login with one built from the parsed
                // response.
                myFBProfile = new SocialUserProfile() {
                    socialName = fbU.name,
                    socialId = fbU.id,
                    source = SocialSource.Facebook,
                    firstname = fbU.first_name,
                    lastname = fbU.last_name,
                    gender = fbU.gender
                };
                if (fbU.age_range != null) { myFBProfile.age = fbU.age_range.min; }


                // link any social ids this user may have anonymously playied on before
                if (GameMaster.instance.pmc.player.Identities.FacebookID != myFBProfile.socialId) {
                    AssociateSocialIDWebRequest request = new AssociateSocialIDWebRequest();
                    request.Send("FB", myFBProfile.socialId);
                }
                
                // The player's own profile goes into myFriends so it is part of the friend id list
                // and gets its picture fetched with the friends.
                if (!myFriends.ContainsKey(myFBProfile.socialId)) {
                    myFriends.Add(myFBProfile.socialId, myFBProfile);
                }

                // Get friends
                GetFBFriends();
            }
        }

        public void GetFBFriends() {
            if (shouldDisplayFacebook) {
                // Each fresh fetch starts the retry count at zero so earlier failures do not use
                // up this request's retries.
                fbFriendsRetries = 0;
                FB.API("/me/friends?fields=id,name", HttpMethod.GET, GotFBFriendsList);
            }
        }

        private void GotFBFriendsList(IGraphResult result) {
            if (shouldDisplayFacebook) {
                // On an error the same request is sent again immediately, at most three times
                // after the first call.
                if (result.Error != null)
                {
                    Debug.Log("Problem with getting user data");
                    // Let's just try again
                    if (fbFriendsRetries++ < 3)
                        FB.API("/me/friends?fields=id,name", HttpMethod.GET, GotFBFriendsList);
                    return;
                }

                // A null list from a failed parse adds no friends, but the picture requests below
                // still run for Facebook entries already held.
                List<FBUser> friends = parseFBFriends(result.RawResult);
                if (friends != null) {
                    foreach(FBUser fbU in friends) {
                        SocialUserProfile profile = new SocialUserProfile() {
                            socialName = fbU.name,
                            socialId = fbU.id,
                            source = SocialSource.Facebook,
                        };
                        if (!myFriends.ContainsKey(profile.socialId)) {
                            myFriends.Add(profile.socialId, profile);
                        }
                    }
                }
                // Counter reset before the loop; each Facebook entry, including the player's own,
                // adds one request that its callback removes, whether or not a texture came back.
                fbFriendImageRequests = 0;
                foreach (KeyValuePair<string, SocialUserProfile> entry in myFriends) {
                    SocialUserProfile friend = entry.Value;
                    if (friend.source == SocialSource.Facebook) {
                        fbFriendImageRequests++;
                        FB.API("/" + friend.socialId + "/picture?width=128&height=128", HttpMethod.GET, r => {
                            if (r.Texture != null)
                            {
                                friend.profilePic = Sprite.Create(r.Texture, new Rect(0.0f, 0.0f, r.Texture.width, r.Texture.height), new Vector2(0.5f, 0.5f));
                                // When the picture belongs to the player, it is also stored on
                                // myFBProfile and pushed to the battle screen avatar if that whole
                                // chain of objects exists.
                                if (friend.socialId == myFBProfile.socialId)
                                {
                                    myFBProfile.profilePic = friend.profilePic;
                                    if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null && GameMaster.instance.pmc.mainMenu.battleScreen != null)
                                    { GameMaster.instance.pmc.mainMenu.battleScreen.SetPlayerAvatarSprite(myFBProfile.profilePic); }
                                    
                                }
                            }
                            fbFriendImageRequests--;
                        });

                    }
                }
                // Started after every request is sent, so the coroutine sees the full count of
                // pending pictures.
                StartCoroutine(WaitForFriendProfiles());
            }
        }

        /// <summary>
        /// Polls once per frame until every picture callback has run, then refreshes the friends
        /// leaderboard only when that UI is on screen.
        /// </summary>
        IEnumerator WaitForFriendProfiles()
        {
                while (fbFriendImageRequests > 0)
                {
                    yield return null;
                }

                if (LeaderboardUI.instance.disabler.IsDisplayed) {
                    LeaderboadWebRequest request = new LeaderboadWebRequest();
                    request.Send(LeaderboardView.Friends, LeaderboardFilter.Country, GameMaster.instance.pmc.player);
                }
        }

        /// <summary>
        /// Returns the data list of the parsed friend response, or null when parsing throws, yields
        /// nothing or Facebook display is off.
        /// </summary>
        private List<FBUser> parseFBFriends(string data)
        {
            if (shouldDisplayFacebook) {
                FBFriendListResponse scoreResult = null;

                try
                {
                    scoreResult = JsonConvert.DeserializeObject<FBFriendListResponse>(data);
                }
                catch
                {
                    Debug.LogError("error parse score resutl");
                }

                if (scoreResult != null)
                {
                    return scoreResult.data;
                }
            }
            return null;
        }

        public List<string> GetFriendIDs() {
            // Returns a new list copied from the keys, so callers can change it without touching
            // myFriends.
            return new List<string>(System.Linq.Enumerable.ToArray(myFriends.Keys));
        }

        /// <summary>
        /// Null both for an unknown id and for a friend whose picture has not arrived yet.
        /// </summary>
        public Sprite GetFriendSprite(string socialID) {
            if (myFriends.ContainsKey(socialID)) {
                return myFriends[socialID].profilePic;
            }
            return null;
        }

        public void RemovePlatformFriends(SocialSource source)
        {
            // Matching entries are copied into an array first because removing from a Dictionary
            // while enumerating it makes the enumeration throw.
            KeyValuePair<string, SocialUserProfile>[] entries = myFriends.Where(f => f.Value.source == source).ToArray();
            foreach (KeyValuePair<string, SocialUserProfile> entry in entries)
            {
                myFriends.Remove(entry.Key);
            }
        }
    }
} // namespace Dalvodor.Siege.Game
