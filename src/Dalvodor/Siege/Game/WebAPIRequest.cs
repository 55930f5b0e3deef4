/*
 * Sends the game's HTTP calls with BestHTTP, writes a start and end entry for each one to a shared
 * file log, and applies a per-request error policy (errorBehavior) that can retry, show a native
 * alert or restart the app. QueuedWebAPIRequest sends requests through a static queue so that only
 * one queued request is in flight at a time; each response clears the in-flight flag and sends the
 * next one. Each concrete request sets errorBehavior, builds its URL from the shared serverPaths,
 * calls SendRequest, and parses the JSON reply in its callback before passing it to GameMaster. At
 * login, the meta rules request chains to challenge rules and then to battle rules, each cached in
 * PlayerPrefs and sent to the server by hash. Static helpers also report chest openings and
 * purchases to the SDK instance and show the server error alert.
 */
using Newtonsoft.Json.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using System.Linq;
using System.Text;
using TiltingPoint;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class WebAPIRequest
    {
        /// <summary>
        /// Shared by every request. The serverPaths getter builds it on first use.
        /// </summary>
        protected static ServerPaths _serverPaths;
        /// <summary>
        /// Kept apart from _serverPaths so that InitializeServerPaths can rebuild the defaults and
        /// then apply the overridden API URL again.
        /// </summary>
        private static string dynamicOverrideServerAPIPath;
        private static FileLog _fileLog;
        /// <summary>
        /// Stays null until the first AddPostData call. It keeps the form fields so a retry can add
        /// them again to the new request object.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, string> postData;
        /// <summary>
        /// Selects the retry and restart policy used by HandleResponse. Each concrete Send sets it
        /// before building its request.
        /// </summary>
        protected WebRequestErrorHandling errorBehavior;

        public static ServerPaths serverPaths
        {
            get
            {
                if (_serverPaths == null)
                {
                    // default to Production paths
                    InitializeServerPaths();
                }
                return _serverPaths;
            } 
            set
            {
                _serverPaths = value;
            }
        }

        /// <summary>
        /// Created on first access and then shared by all requests, writing to webapi.log.
        /// </summary>
        public static FileLog fileLog
        {
            get
            {
                if (_fileLog == null)
                    _fileLog = new FileLog("webapi.log");
                return _fileLog;
            }
        }

        /// <summary>
        /// Returned by LogStart and passed to LogEnd so the end entry is paired with its start.
        /// Each send, including a retry, replaces it.
        /// </summary>
        protected Guid requestLogGuid;
        /// <summary>
        /// The request currently being sent. A retry replaces it with a new object for the same
        /// URI.
        /// </summary>
        protected BestHTTP.HTTPRequest request;
        /// <summary>
        /// Each instance can retry five times. Timeouts and HTTP 500 replies draw on the same
        /// count, so three timeouts leave two retries for 500s.
        /// </summary>
        protected int retryLimit = 5;
        /// <summary>
        /// Taken from realtimeSinceStartup at send time and used only for the elapsed time in the
        /// success log entry.
        /// </summary>
        protected float StartSendTime;

        /// <summary>
        /// The completion lambda calls HandleResponse through virtual dispatch, so a subclass
        /// override runs. The caller's callback runs only when HandleResponse returns true and a
        /// response exists. Timeouts are given in seconds and default to 5 for connect and 20
        /// overall.
        /// </summary>
        protected virtual BestHTTP.HTTPRequest CreateNewRequest(string url, BestHTTP.HTTPMethods method, BestHTTP.OnRequestFinishedDelegate callback = null, double connectTimeout = 5, double timeout = 20)
        {
            return new BestHTTP.HTTPRequest(
                new Uri(url),
                method,
                (req, resp) =>
                {
                    // A false result means the response was already dealt with, for example by a
                    // retry, an alert or a restart, so the callback is skipped.
                    if (!HandleResponse(req, resp, callback))
                        return;
                    // HandleResponse can return true with a null response, such as a timeout
                    // during a battle. This check keeps the callback from receiving null.
                    if (callback != null && resp != null)
                        callback(req, resp);
                })
            {
                ConnectTimeout = TimeSpan.FromSeconds(connectTimeout),
                Timeout = TimeSpan.FromSeconds(timeout)
            };
        }

        /// <summary>
        /// The request field must be set before this call. It logs the start, records the time and
        /// then sends.
        /// </summary>
        protected virtual void SendRequest()
        {
            requestLogGuid = (fileLog as FileLog).LogStart(request.Uri.ToString());
            StartSendTime = Time.realtimeSinceStartup;
            request.Send();
        }

        static System.Action bax;

        /// <summary>
        /// Returns true when the caller's callback may run and false when this method has taken
        /// over, by retrying, restarting, alerting with a restart, or finding no GameMaster. A null
        /// response is handled as a timeout, and a non-success response as a server error.
        /// </summary>
        protected virtual bool HandleResponse(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp, BestHTTP.OnRequestFinishedDelegate callback)
        {
            // Without a GameMaster there is nothing to handle the result, so the response is
            // dropped.
            if (GameMaster.instance == null)
                return false;
            if (resp == null)
            {
                // While in a battle, timeouts are ignored without an alert or log end entry. The
                // callback is still skipped because resp is null.
                if (GameMaster.instance.IsInABattle())
                    return true;
                Debug.LogWarning("Request Timed Out!  Web server not responsive: " + req.Uri);
                // ShouldRetryOnTimeout also covers ClanChatRetry, but this branch comes first.
                // Clan chat timeouts are therefore handed to a delayed reconnect in 10 seconds,
                // not to the local retry.
                if (errorBehavior == WebRequestErrorHandling.ClanChatRetry)
                {
                    GameMaster.instance.pmc.RetryClanConnectInSeconds(10);
                    fileLog.LogEnd(requestLogGuid, "Doing a delayed retry");
                    return false;
                }
                else
                {
                    if (this.ShouldRetryOnTimeout())
                    {
                        if (retryLimit > 0)
                        {
                            //Show a UI indicator here
                            NetworkIssueDisplay.instance.ShowIssueDisplay();
                            // Starting at 5, the sixth consecutive timeout reaches the restart
                            // branch or, without a restart policy, the "no retry" log.
                            retryLimit--;
                            //retry here
                            fileLog.LogEnd(requestLogGuid, "TIME OUT (retry): " + req.Uri);
                            // The retry keeps the URI, method and callback but uses
                            // CreateNewRequest's default timeouts of 5 and 20 seconds.
                            request = this.CreateNewRequest(req.Uri.ToString(), req.MethodType, callback);
                            // Form fields belong to the old request object, so they are added
                            // again from postData.
                            if (postData != null)
                            {
                                foreach (var d in postData)
                                {
                                    request.AddField(d.Key, d.Value);
                                }
                            }
                            // SendRequest is virtual. For queued requests, this puts the retry
                            // back into the queue.
                            SendRequest();
                            return false;
                        }
                        else if (ShouldRestartOnError())
                        {
                            fileLog.LogEnd(requestLogGuid, "TIME OUT (out of retries): " + req.Uri);
                            fileLog.Log("App Restart");
                            ShowServerErrorAlert(true);
                            return false;
                        }
                    }
                    else
					{
                        // Only an OK alert is shown here. The method then returns true, but the
                        // callback still does not run because resp is null.
                        ShowServerErrorAlert(false);
                    }
					fileLog.LogEnd(requestLogGuid, "TIME OUT (no retry): " + req.Uri);
                }
            }
            else
            {
                // For example, a send at 12.30 s and a reply at 12.75 s give 0.45 s, which is
                // logged as 450 ms.
                float elapsedSeconds = Time.realtimeSinceStartup - this.StartSendTime;
                float elapsedMS = elapsedSeconds * 1000;
                int elapsedTruncatedMS = (int)elapsedMS;
				// Any response, even an error, hides the network issue indicator.
				NetworkIssueDisplay.instance.HideIssueDisplay();

				if (!resp.IsSuccess)
                {
                    // Only a 500 status is retried, and only under a retry policy. When retries
                    // run out, the code continues to the normal error handling below.
                    if (resp.StatusCode == 500 && ShouldRetryOnTimeout())
                    {
                        if (retryLimit > 0)
						{
                            //Show a UI indicator here
                            NetworkIssueDisplay.instance.ShowIssueDisplay();
                            retryLimit--;
                            //retry here
                            fileLog.LogEnd(requestLogGuid, "TIME OUT (retry): " + req.Uri);
                            request = this.CreateNewRequest(req.Uri.ToString(), req.MethodType, callback);
                            if (postData != null)
                            {
                                foreach (var d in postData)
                                {
                                    request.AddField(d.Key, d.Value);
                                }
                            }
                            SendRequest();
                            return false;
                        }
                    }
					if (resp.Message != null)
                    {
                        string err = "(" + resp.StatusCode + ") " + resp.Message + " : " + req.Uri;
                        Debug.LogError(err);

						fileLog.LogEnd(requestLogGuid, err);
                    }
                    else
                    {
						fileLog.LogEnd(requestLogGuid, "ERROR (unspecified) : " + req.Uri);
                    }
                    // In a battle, errors skip the alerts and return true, so the callback
                    // receives the failed response.
                    if (GameMaster.instance.IsInABattle())
                        return true;
                    if (ShouldRestartOnError())
                    {
						// A 503 restarts straight away. Other errors show a Try Again alert whose
						// button restarts. Both paths return false, so the callback is skipped.
						if (resp.StatusCode == 503)
                        {
							//We use 503 to communicate when we need to have the client restart.
							GameMaster.instance.TryARestart();
                        }
                        else
                        { 
                            ShowServerErrorAlert(true);
                        }
                        return false;
                    }
                    else
                    {
                        // Under a non-restart policy, the OK alert is shown and true is returned,
                        // so the callback still receives the error response.
                        ShowServerErrorAlert(false);
                    }
                }
                else
                {
                    fileLog.LogEnd(requestLogGuid, "SUCCESS " + req.Uri + "  (" + elapsedTruncatedMS + "ms)");
                }
            }
            return true;
        }

        /// <summary>
        /// True for TimeoutRetry, TimeoutRetryErrorRestart and ClanChatRetry.
        /// </summary>
        bool ShouldRetryOnTimeout()
        {
            return errorBehavior == WebRequestErrorHandling.TimeoutRetry || errorBehavior == WebRequestErrorHandling.TimeoutRetryErrorRestart || errorBehavior == WebRequestErrorHandling.ClanChatRetry;
        }

        /// <summary>
        /// True for ErrorRestart and TimeoutRetryErrorRestart. The two policy checks overlap only
        /// on TimeoutRetryErrorRestart.
        /// </summary>
        bool ShouldRestartOnError()
        {
            return errorBehavior == WebRequestErrorHandling.ErrorRestart || errorBehavior == WebRequestErrorHandling.TimeoutRetryErrorRestart;
        }

        /// <summary>
        /// Writes the field both to the request and to postData so that retries can rebuild it.
        /// Dictionary.Add throws ArgumentException if the same field name is added twice on one
        /// instance.
        /// </summary>
        protected void AddPostData(BestHTTP.HTTPRequest request, string fieldName, string value)
        {
            if (postData == null)
                postData = new System.Collections.Generic.Dictionary<string, string>();
            postData.Add(fieldName, value);
            request.AddField(fieldName, value);
        }

        /// <summary>
        /// Resets all three URLs to their defaults and then applies any stored API override. Only
        /// APIUrl can be overridden.
        /// </summary>
        public static void InitializeServerPaths()
        {
            serverPaths = new ServerPaths()
            {
                APIUrl = "https://game.example/api/",
                statusUrl = "https://storage.example/chest/production/status.json",
                newsUrl = "https://storage.example/chest/production/news.json",
            };
            //We override after if it was set.
            if(!string.IsNullOrEmpty(dynamicOverrideServerAPIPath))
            {
                serverPaths.APIUrl = dynamicOverrideServerAPIPath;
            }
        }

        /// <summary>
        /// The value is stored first, so a serverPaths getter that has to initialize already
        /// applies it. The assignment below then sets it again on paths that already exist.
        /// </summary>
        public static void OverrideServerPathAPI(string serverAPIPath)
        {
            dynamicOverrideServerAPIPath = serverAPIPath;
            serverPaths.APIUrl = dynamicOverrideServerAPIPath;
        }
        //rewardPayload is the ChestOpenPayload
        public static void OpenChestTracking(string source, SharedDataDefinitions.ChestOpenPayload rewardPayload)
        {
            // Runs only when the SDK instance exists. It reports the gem and gold gain and one
            // item named from the chest and tier, so chest "wooden" at tier 3 gives
            // "wooden_tier_3".
            if (TiltingPointSDK.Instance != null)
            {
                var currencies = new System.Collections.Generic.List<EconomyWrapper>()
                {
                //Gem Reward
                EconomyWrapper.CreateHardCurrency("gems", rewardPayload.Reward.Gems),
                //Gold Reward
                EconomyWrapper.CreateSoftCurrency("gold", rewardPayload.Reward.Gold),
				//Chest Opened
                EconomyWrapper.CreateItem(GameMaster.instance.MetaRuleset.GetChestById(rewardPayload.ChestId).ChestName + "_tier_" + rewardPayload.Tier, 1),
                };
                TiltingPointSDK.Instance.TrackGameCurrencyChange("open_chest", currencies, GameMaster.instance.MetaRuleset.GetChestById(rewardPayload.ChestId).ChestName + "_tier_" + rewardPayload.Tier, 1, source);
            }
        }

        public static void PurchaseTracking(string itemName, string itemCategory, int itemId, int hcCost, int scCost, int scGain, int quantity = 1)
        {
            // Costs are negated so spending is reported as a negative change. For example, hcCost
            // 50 is reported as -50 gems.
            var currencies = new System.Collections.Generic.List<EconomyWrapper>()
            {
                //Gem cost
                EconomyWrapper.CreateHardCurrency("gems", -hcCost),
                //Gold cost
                EconomyWrapper.CreateSoftCurrency("gold", -scCost),
                //Item Name with number
                EconomyWrapper.CreateItem(itemName, quantity),
            };
            // The event name uses the lower-cased category, so "Speedup" becomes
            // "purchase_speedup" with source "battle_screen". Every other category uses
            // "main_store".
            TiltingPointSDK.Instance.TrackGameCurrencyChange("purchase_" + itemCategory.ToLower(), currencies, itemName, quantity, itemCategory == "Speedup" ? "battle_screen" : "main_store");
        }

		/// <summary>
		/// Shows a native alert built from localized text. With shouldRetry, the button calls
		/// TryARestart. Otherwise, the OK button closes the chest popup if it is displayed.
		/// </summary>
		public static void ShowServerErrorAlert(bool shouldRetry)
        {
            string title = I2.Loc.ScriptLocalization.Get("ServerStatus");
            string message = I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable");
            string okText = I2.Loc.ScriptLocalization.Get("OK");
            string retryText = I2.Loc.ScriptLocalization.Get("ServerStatusButton");

            // An empty localization result falls back to built-in English text.
            if (title == string.Empty) title = "Server Status";
            if (message == string.Empty) message = "Cannot reach server.  Please try again later.";
            if (okText == string.Empty) okText = "OK";
            if (retryText == string.Empty) retryText = "Try Again";

            if (shouldRetry)
                TiltingPointSDK.Instance.ShowNativeAlert(title, message, retryText, GameMaster.instance.TryARestart);
            else
                TiltingPointSDK.Instance.ShowNativeAlert(title, message, okText, () =>
                {
                    if (GameMaster.instance.pmc.mainMenu.chestPopupUI.disabler.IsDisplayed == true)
                    {
                        GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
                    }
                    Debug.Log("Dismissed");
                });
        }
    }

    /// <summary>
    /// Sends requests one at a time through a static queue and disables the server buttons while a
    /// request is in flight.
    /// </summary>
    public class QueuedWebAPIRequest : WebAPIRequest
    {
        /// <summary>
        /// Shared by every queued subclass. It is true from dequeue until the response reaches
        /// HandleResponse.
        /// </summary>
        protected static bool requestEnroute = false;
        protected static System.Collections.Generic.Queue<QueuedWebAPIRequest> queuedRequests = new System.Collections.Generic.Queue<QueuedWebAPIRequest>();

        protected override BestHTTP.HTTPRequest CreateNewRequest(string url, BestHTTP.HTTPMethods method, BestHTTP.OnRequestFinishedDelegate callback = null, double connectTimeout = 5, double timeout = 20)
        {
            return new BestHTTP.HTTPRequest(
                new Uri(url),
                method,
                (req, resp) =>
                {
                    if (!HandleResponse(req, resp, callback))
                        return;
                    if (callback != null && resp != null)
                        callback(req, resp);
                })
            {
                ConnectTimeout = TimeSpan.FromSeconds(connectTimeout),
                Timeout = TimeSpan.FromSeconds(timeout)
            };
        }

        /// <summary>
        /// Sending only enqueues. A retry started by the base HandleResponse also comes here and
        /// waits behind requests already queued.
        /// </summary>
        protected override void SendRequest()
        {
            queuedRequests.Enqueue(this);
            ProcessQueue();
        }

        /// <summary>
        /// Does nothing while a request is in flight. Otherwise it dequeues the oldest request,
        /// marks it in flight, sends it and disables the server buttons for its URI.
        /// </summary>
        private static void ProcessQueue()
        {
            if (requestEnroute)
                return;
            if (queuedRequests.Count > 0)
            {
                var req = queuedRequests.Dequeue();
                requestEnroute = true;
                req.SendQueueRequest();
                ButtonLimiter.DisableServerButtons(req.request.Uri.ToString());
            }
        }

        private void SendQueueRequest()
        {
            GameMaster.instance.StartQueuedRequest();
            // Calls the base send directly, because calling the overridden SendRequest would
            // enqueue the request again.
            base.SendRequest();
        }

        /// <summary>
        /// Clears the in-flight state before calling the base handler. If the flag were still set,
        /// a retry enqueued by the base code would find ProcessQueue returning early, and the queue
        /// would stall. The next request is sent before the caller's callback runs.
        /// </summary>
        protected override bool HandleResponse(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp, BestHTTP.OnRequestFinishedDelegate callback)
        {
            GameMaster.instance.EndQueuedRequest();
            ButtonLimiter.EnableServerButtons();
            requestEnroute = false;
            var result = base.HandleResponse(req, resp, callback);
            if (queuedRequests.Count > 0)
                ProcessQueue();
            return result;
        }
    }

    public class UseChinaRouteWebRequest : QueuedWebAPIRequest
    {
        public UseChinaRouteWebRequest()
        {
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // Gets usechinaroute from the current API URL.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "usechinaroute"), BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }

        void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            var pl = Newtonsoft.Json.JsonConvert.DeserializeObject<SharedDataDefinitions.UseChinaRoutePayload>(resp.DataAsText);
            //Rebuild our server paths
            InitializeServerPaths();
            if (pl.UseChinaRoute)
            {
            }

            // Set after every parsed reply, whatever the value of UseChinaRoute.
            GameMaster.chinaChecked = true;
        }
    }

    public class VersionCheckWebRequest : QueuedWebAPIRequest
    {
        public VersionCheckWebRequest()
        {
            
        }

        public void Send(string passcode, string platform)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // For example, version "1.2.0", platform "ios" and passcode "abc" produce APIUrl +
            // "versioncheck3/1.2.0/ios/abc", posted with buildRegion=global.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "versioncheck3/{0}/{1}/{2}", GameMaster.instance.GameVersion, platform, passcode), BestHTTP.HTTPMethods.Post, onRequestFinished, 5, 20);
            AddPostData(request, "buildRegion", "global");
            SendRequest();
        }

        void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            var vpl = Newtonsoft.Json.JsonConvert.DeserializeObject<VersionCheckPayload>(resp.DataAsText);
            GameMaster.instance.HandleVersionResponse(vpl);
        }
    }

    public class ServerStatusWebRequest : QueuedWebAPIRequest
    {
        public ServerStatusWebRequest()
        {

        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // Uses statusUrl, not the API URL.
            request = CreateNewRequest(serverPaths.statusUrl, BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
			// These timeouts are set on this request object only. A retry rebuilt through
			// CreateNewRequest uses 5 and 20 seconds.
			request.ConnectTimeout = TimeSpan.FromSeconds(5);
			request.Timeout = TimeSpan.FromSeconds(10);
            SendRequest();
        }

        /// <summary>
        /// Reports the server as up only when the status is "up" and a key is present. Otherwise it
        /// picks a message in the player's language. Any parse or lookup failure leads to the
        /// default unavailable message with isUp false.
        /// </summary>
        void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
			bool isUp = false;
			string key = string.Empty;
			string message = string.Empty;

			try
			{
				string statusString = resp.DataAsText;
				JObject json = JObject.Parse(statusString);

				// A missing "status" field throws here and ends in the catch. If the status is
				// "up" but has no key, isUp stays false and message stays empty.
				string status = json["status"].Value<string>();
				if (status == "up")
				{
					var keyToken = json["key"];
					if (keyToken != null)
					{
						key = keyToken.Value<string>();
						isUp = true;
					}
				}
				else
				{
					var messageList = json["message"].Children().ToList();

					string language = I2.Loc.LocalizationManager.CurrentLanguageCode.ToLower();
					// With language "fr" and entries listed as en then fr, English is taken first
					// and then replaced by French. With fr first, the English entry is skipped
					// because a message is already set.
					foreach (JToken messageText in messageList)
					{
						string messageLanguage = messageText["language"].Value<string>();
						string m = messageText["text"].Value<string>();
						//Prefer the current language, fall back to English
						if (messageLanguage == language)
							message = m;
						else if (messageLanguage == "en" && string.IsNullOrEmpty(message))
							message = m;
					}
				}
			}
			catch (Exception)
			{
				message = I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable");
			}

			GameMaster.instance.HandleServerStatus(isUp, key, message);
        }
    }

    /// <summary>
    /// First step of the login chain. Meta rules are applied from the reply or from the cache, and
    /// then the challenge rules request starts.
    /// </summary>
    public class CurrentMetaRulesetWebRequest : QueuedWebAPIRequest
    {
        private string currentMetaRules;
        private LoginPayload pendingLoginPayload;
        private MetaRulesPayload cachedMetaRules;

        public CurrentMetaRulesetWebRequest(LoginPayload payload)
        {
            pendingLoginPayload = payload;
            cachedMetaRules = null;
            // A cached value that fails to deserialize is ignored, and the request then asks with
            // "nocache".
            string cacheVal = PlayerPrefs.GetString("CachedMetaRules", string.Empty);
            if (!string.IsNullOrEmpty(cacheVal))
            {
                try
                {
                    cachedMetaRules = Newtonsoft.Json.JsonConvert.DeserializeObject<MetaRulesPayload>(cacheVal);
                }
                catch (Exception) { }
            }
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            if (cachedMetaRules == null)
            {
                // The path carries the session token and either "nocache" or the cached hash, so
                // the server can see which rules the client holds.
                request = CreateNewRequest(serverPaths.APIUrl + string.Format("currentmetarules/{0}/{1}", GameMaster.instance.pmc.sessionToken, "nocache"), BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            }
            else
            {
                request = CreateNewRequest(serverPaths.APIUrl + string.Format("currentmetarules/{0}/{1}", GameMaster.instance.pmc.sessionToken, cachedMetaRules.metaRulesHash), BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            }
            SendRequest();
        }

        void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            SplashLoadingUI.instance.ShowInitialLoad(0.40f);
            var mrpl = Newtonsoft.Json.JsonConvert.DeserializeObject<MetaRulesPayload>(resp.DataAsText);
            if (!string.IsNullOrEmpty(mrpl.metaRulesJSON))
            {
                cachedMetaRules = mrpl;
                // The next instance's constructor reads this key back by JSON deserialization.
                PlayerPrefs.SetString("CachedMetaRules", mrpl.ToString());
            }
            // An empty metaRulesJSON in the reply keeps the cached payload. This step therefore
            // needs either a non-empty reply or an existing cache.
            var metaRuleset = Newtonsoft.Json.JsonConvert.DeserializeObject<MetaRuleset>(cachedMetaRules.metaRulesJSON);
            GameMaster.instance.GotMetaRules(metaRuleset);

            // Passes true so the challenge step also updates the loading bar.
            new CurrentChallengeRulesWebRequest(pendingLoginPayload).Send(true);
        }
    }

    public class CurrentChallengeRulesWebRequest :QueuedWebAPIRequest
    {
        private string currentChallengeRules;
        private LoginPayload pendingLoginPayload;
        private CurrentChallengesPayload cachedChallenges;
        private bool isLoadingSequence;

        /// <summary>
        /// Without a login payload, this runs as a standalone refresh that does not chain to battle
        /// rules.
        /// </summary>
        public CurrentChallengeRulesWebRequest(LoginPayload payload = null)
        {
            pendingLoginPayload = payload;

            cachedChallenges = null;
            string cacheVal = PlayerPrefs.GetString("CachedChallengeRules", string.Empty);
            if (!string.IsNullOrEmpty(cacheVal))
            {
                try
                {
                    cachedChallenges = Newtonsoft.Json.JsonConvert.DeserializeObject<CurrentChallengesPayload>(cacheVal);
                }
                catch (Exception) { }
            }
        }

        public void Send(bool isLoading = false)
        {
            isLoadingSequence = isLoading;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // A cache without a hash is treated like no cache.
            if (cachedChallenges == null || String.IsNullOrEmpty(cachedChallenges.challengeRulesHash))
            {
                request = CreateNewRequest(serverPaths.APIUrl + string.Format("currentchallengerules/{0}", "nocache"), BestHTTP.HTTPMethods.Post, onRequestFinished, 5, 20);
            }
            else
            {
                request = CreateNewRequest(serverPaths.APIUrl + string.Format("currentchallengerules/{0}", cachedChallenges.challengeRulesHash), BestHTTP.HTTPMethods.Post, onRequestFinished, 5, 20);
            }
            AddPostData(request, "buildRegion", "global");
            SendRequest();
        }

        void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            if(isLoadingSequence)
                SplashLoadingUI.instance.ShowInitialLoad(0.425f);
            var mrpl = Newtonsoft.Json.JsonConvert.DeserializeObject<CurrentChallengesPayload>(resp.DataAsText);
            // A reply with no challenges keeps the cached payload, which may be null when it is
            // passed on below.
            if (mrpl.Challenges.Count > 0)
            {
                cachedChallenges = mrpl;
                PlayerPrefs.SetString("CachedChallengeRules", mrpl.ToString());
            }
            GameMaster.instance.GotCurrentChallengeRules(cachedChallenges);
            if (pendingLoginPayload != null)
            {
                CurrentBattleRulesetWebRequest cbrwr = new CurrentBattleRulesetWebRequest(pendingLoginPayload);
                cbrwr.Send();
            }
        }
    }

    /// <summary>
    /// Last step of the login chain. It applies the battle rules, then gives the login player and
    /// active battle token to pmc and plays donation reward animations.
    /// </summary>
    public class CurrentBattleRulesetWebRequest : QueuedWebAPIRequest
    { 
        private LoginPayload pendingLoginPayload;
        private BattleRulesPayload cachedBattleRules;

        public CurrentBattleRulesetWebRequest(LoginPayload payload)
        {
            pendingLoginPayload = payload;
            cachedBattleRules = null;
            string cacheVal = PlayerPrefs.GetString("CachedBattleRules", string.Empty);
            if (!string.IsNullOrEmpty(cacheVal))
            {
                try
                {
                    cachedBattleRules = Newtonsoft.Json.JsonConvert.DeserializeObject<BattleRulesPayload>(cacheVal);
                }
                catch (Exception) { }
            }
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            if (cachedBattleRules == null)
            {
                request = CreateNewRequest(serverPaths.APIUrl + string.Format("currentbattlerules/{0}/{1}", GameMaster.instance.pmc.sessionToken, "nocache"), BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            }
            else
            {
                request = CreateNewRequest(serverPaths.APIUrl + string.Format("currentbattlerules/{0}/{1}", GameMaster.instance.pmc.sessionToken, cachedBattleRules.battleRulesHash), BestHTTP.HTTPMethods.Get, onRequestFinished, 5, 20);
            }
            SendRequest();
        }

        void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {
            SplashLoadingUI.instance.ShowInitialLoad(0.45f);
            // As with meta rules, an empty battleRulesJSON keeps the cached payload, so a cache or
            // a non-empty reply is needed below.
            var mrpl = Newtonsoft.Json.JsonConvert.DeserializeObject<BattleRulesPayload>(resp.DataAsText);
            if (!string.IsNullOrEmpty(mrpl.battleRulesJSON))
            {
                cachedBattleRules = mrpl;
                PlayerPrefs.SetString("CachedBattleRules", mrpl.ToString());
            }
            var battleRuleset = Newtonsoft.Json.JsonConvert.DeserializeObject<BattleRuleset>(cachedBattleRules.battleRulesJSON);
            GameMaster.instance.GotBattleRules(battleRuleset);
            var gm = GameMaster.instance.pmc;
            gm.GotRemotePlayer(pendingLoginPayload.Player);
            gm.AutoJoinBattle(pendingLoginPayload.activeBattleToken);
            // Animations run only when actions exist and the main menu is loaded.
            if (pendingLoginPayload.processedActions != null && pendingLoginPayload.processedActions.Count > 0 && GameMaster.instance.pmc.mainMenu != null)
            {
                int donationXPReward = 0;

                foreach (ProcessedAction action in pendingLoginPayload.processedActions)
                {
                    donationXPReward += action.donationXPReward;
                }

                GameMaster.instance.pmc.mainMenu.clanScreen.clanHub.AnimateDonationRewards(pendingLoginPayload.processedActions);
            }
        }
    }
}
