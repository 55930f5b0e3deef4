/*
 * Runs the client's boot sequence, then stays alive across scene loads as the hub for scene
 * changes, server time and app lifecycle. Start starts the menu scene loading in the background
 * and waits on flags set by the server-status and version-check reply handlers. It then logs in,
 * or loads local rules when offline. Every battle, trainer, tutorial and replay entry point checks
 * loadInProgress and okToLoadBattle, then additively loads a coordinator scene; GoBackToMenuScene
 * reactivates the menu and unloads that scene, which opens the gate again. Each frame Update
 * drives the server ping, the queued-request waiting display, and the attribution and push-token
 * uploads, and a focus loss of more than five minutes destroys the object so that OnDestroy
 * reloads the boot scene.
 */
namespace Dalvodor.Siege.Game
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using BestHTTP;
	using I2.Loc;
    using Newtonsoft.Json;
    using Dalvodor.Siege.SharedDataDefinitions;
    using TiltingPoint;
    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.SceneManagement;

    public class GameMaster : MonoBehaviour
	{
		/// <summary>
		/// Set by the first Awake to run. Later copies destroy themselves, and OnDestroy clears
		/// this only when the object being destroyed is this one.
		/// </summary>
		public static GameMaster instance;

		/// <summary>
		/// Static so it spans scene changes. True while a coordinator scene loads, or while the
		/// scene left behind by GoBackToMenuScene unloads; every battle, trainer, tutorial and
		/// replay entry point returns early while it is set.
		/// </summary>
		public static bool loadInProgress;
		
		/// <summary>
		/// Set at the end of Start, only when boot got past every check; a boot that stops early
		/// leaves it false.
		/// </summary>
		public static bool hasAlreadyStartedUp;
		
		public static bool isMainlandChina;
		
		public static bool chinaChecked;

		public static string CurrentEmoteSet;
		
		public static AttributionData AttributionData;

		/// <summary>
		/// Works with AttributionDataUpdateInProgress to gate DoAttributionChangedCheck: an upload
		/// starts only while this is true and no upload is in flight. That check clears neither
		/// flag.
		/// </summary>
		public static bool AttributionDataChanged;

		public static bool AttributionDataUpdateInProgress;

		/// <summary>
		/// When true, Start skips the server status, version check and login and reads rules from
		/// local assets. The ping, queued-request display, relay battle and quit-time token clear
		/// are skipped as well.
		/// </summary>
		public bool offlineMode;

        /// <summary>
        /// Read once in Awake, where it replaces the API, status and news URLs with ones on the
        /// local machine.
        /// </summary>
        public bool useLocalWebServer;

		/// <summary>
		/// Port of the web server on this machine that useLocalWebServer points the game at.
		/// </summary>
		public static int localWebServerPort = 5080;

		/// <summary>
		/// Each event starts with an empty handler, so it can be raised without a null check.
		/// IAPsInitialized raises this one with the store prices.
		/// </summary>
		public event Action<Dictionary<string, string>> iapInitializedCallbacks = a => {};

		/// <summary>
		/// Raised from SceneManager.activeSceneChanged with the previous and the new active scene.
		/// </summary>
		public event Action<Scene, Scene> sceneWasLoaded = (a, b) => { };

		/// <summary>
		/// Raised by GoBackToMenuScene after the menu is shown. menuSceneDeactivated is raised when
		/// a coordinator scene begins to load.
		/// </summary>
		public event Action menuSceneActivated = () => { };
    
		public event Action menuSceneDeactivated = () => { };
		
		/// <summary>
		/// Time.realtimeSinceStartup when the last ping reply arrived. Zero means no reply yet,
		/// which ClientTimeUTC and DoServerPing both treat as a special case.
		/// </summary>
		private float lastServerPing;
		
		/// <summary>
		/// Until FinishLoadingMenuScene sets this, the menu scene loads but is held back from
		/// activating.
		/// </summary>
		private bool allowMenuLoadToFinish;

		/// <summary>
		/// Captured once the menu load completes; GoBackToMenuScene makes it the active scene again
		/// after a battle.
		/// </summary>
		private Scene menuScene;
		
		/// <summary>
		/// Start polls this every frame; HandleServerStatus sets it after storing the result.
		/// </summary>
		private bool serverStatusChecked;

		/// <summary>
		/// Set by HandleVersionResponse or DeclineGameUpdate. DoVersionCheck spins until it is
		/// true, and versionOkay then decides whether Start carries on.
		/// </summary>
		private bool versionChecked;

		private bool versionOkay;

		private bool serverIsUp;

		private string versionLink;

		/// <summary>
		/// Received in the server-status reply and sent with each version-check request, as "fail"
		/// when empty.
		/// </summary>
		private string loginKey;

		/// <summary>
		/// True from LoadGameCoordinatorScene until GoBackToMenuScene. It pauses the attribution
		/// and push-token uploads, and IsInABattle counts it as a battle when no relay coordinator
		/// exists.
		/// </summary>
		private bool isInBattle;

		/// <summary>
		/// Local clock time when the app last lost focus; FocusChange compares it with five minutes
		/// when focus returns.
		/// </summary>
		private DateTime lostFocusTimestamp;

		private bool lostFocus;

		/// <summary>
		/// Once TryARestart sets this, it stays set for this object. It stops the ping and the
		/// waiting display, and it makes OnDestroy reload the boot scene.
		/// </summary>
		private bool isRestarting;

		public PlayerModelCoordinator pmc;

		/// <summary>
		/// Unscaled time when the outstanding queued-request count last rose from zero.
		/// </summary>
		private float startedQueuedRequests = 0;

		public ChinaCensor chinaCensor;

        /// <summary>
        /// Gate against launching two battles. Each launch clears it, and it is set again only when
        /// the menu scene finishes its first load or the scene left behind by GoBackToMenuScene has
        /// unloaded.
        /// </summary>
        private bool okToLoadBattle = false;

        /// <summary>
        /// Seconds that queued requests may stay outstanding before the waiting display is shown.
        /// </summary>
        private const float QueuedRequestWaitTime = 1.0f;
		
		public string GameVersion { get; set; }

		public MetaRuleset MetaRuleset { get; set; }

		public BattleRuleset BattleRuleset { get; set; }

		public CurrentChallengesPayload CurrentChallenges { get; set; }
		
		/// <summary>
		/// Server UTC time from the latest ping reply; Awake starts it at the device clock.
		/// </summary>
		public DateTime lastServerTime { get; set; }
		
		public bool DebugGemPurchase { get; set; }

		public Dictionary<string, string> gemStorePrices { get; private set; }

		public bool hideGameUI { get; set; }
		
		public bool hideHealthBars { get; set; }
		
		public bool freeCameraControls { get; set; }

		/// <summary>
		/// Keeps DoServerPing to one ping in flight; GotServerPing clears it when a non-null reply
		/// arrives.
		/// </summary>
		public bool outstandingPingRequest { get; set; }
		
		public bool appIsClosing;
		
		public bool inFriendlyBattle { get; set; }
		
		public bool latestBattleRequestIsChallenge { get; set; }

		private string latestGameVersion { get; set; }

		public IAPManager iapManager { get; private set; }
		
		/// <summary>
		/// Changed through StartQueuedRequest and EndQueuedRequest. These must be paired so the
		/// count returns to zero and the waiting display hides.
		/// </summary>
		public int OutstandingQueuedRequests { get; set; }

		/// <summary>
		/// Set by the delayed close paths, which already send the session-token clear, so
		/// OnApplicationQuit does not send it a second time.
		/// </summary>
		private bool cleanQuitApp;

		/// <summary>
		/// The time scale, touch, sleep, version and HTTP setup run on every copy, before the
		/// singleton check. A second copy then hands its uiFactory to the live instance and
		/// destroys itself, so only the first copy subscribes to scene changes and survives scene
		/// loads.
		/// </summary>
		private void Awake()
		{
			Time.timeScale = 1.0f;
			lastServerTime = DateTime.UtcNow;
			Input.multiTouchEnabled = false;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			GameVersion = "1.6.146";
			Debug.Log("********* Client Version: " + GameVersion + " *********");
			BestHTTP.HTTPManager.Setup();
			if (instance != null)
			{
				// The surviving instance takes this copy's uiFactory, so later UI work uses this
				// copy's factory instead of the one it held before.
				instance.pmc.uiFactory = pmc.uiFactory;
				Destroy(gameObject);
				return;
			}

			instance = this;
			DontDestroyOnLoad(this);
			if (useLocalWebServer)
			{
				// With the default port the base is the loopback address on port 5080; API calls
				// go to that base plus api/, and status and news are JSON files at its root.
				string localUrl = "http://127.0.0.1:" + localWebServerPort + "/";
				WebAPIRequest.serverPaths = new ServerPaths { APIUrl = localUrl + "api/", statusUrl = localUrl + "status.json", newsUrl = localUrl + "news.json" };
			}
			SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
			isRestarting = false;
            
            // Stored quality level, 1 when none is saved. Level 1 runs at 60 frames per second and
            // every other level at 30.
            var quality = PlayerPrefs.GetInt("QualityLevel", 1);
            QualitySettings.SetQualityLevel(quality, applyExpensiveChanges: true);
            Application.targetFrameRate = quality == 1 ? 60 : 30;
		}

		/// <summary>
		/// Acts on each action pair of an in-app message: a MEGA value names a mega offer to buy,
		/// and a NAV value names a menu location. Other keys are ignored, and actionString is not
		/// read here.
		/// </summary>
		public void InAppMessageAction(System.Collections.Generic.Dictionary<string, string> actions, string actionString)
		{
			foreach (var kvp in actions)
            {
                if (kvp.Key == "MEGA")
                {
                    var megaOfferID = kvp.Value;
                    var megaOfferRule = MetaRuleset.StoreRules.GetMegaOfferRule(megaOfferID);

                    // Offer IDs that are not in the current store rules are skipped, not treated
                    // as an error.
                    if (megaOfferRule == null)
                        continue;

                    // SKU offers go through the platform store, with server buttons disabled
                    // during the purchase. Any other purchase type is bought with a direct web
                    // request.
                    if (megaOfferRule.PurchaseType == Dalvodor.Siege.SharedDataDefinitions.OfferPurchaseType.SKU)
                    {
                        ButtonLimiter.DisableServerButtons(string.Empty);
                        iapManager.BeginPurchase(megaOfferRule.StoreId, type: "MEGAOFFER", uniqueId: megaOfferID);
                    }
                    else
                    {
                        new PurchaseMegaOfferWebRequest().Send(megaOfferID, string.Empty);
                    }
                }

                if (kvp.Key == "NAV")
                {
                    DoAppNavigation(kvp.Value);
                }
            }
		}

        /// <summary>
        /// Maps a location string to menu page and panel calls. The string must match exactly, and
        /// unknown locations do nothing. The main menu must already be built.
        /// </summary>
        public void DoAppNavigation(string location)
        {
            switch (location)
            {
                //Main Sections
                case "SHOP":
                    pmc.mainMenu.ScrollToShopPage();
                    break;
                // SHOP:CARDS lands on the shop page itself, the same as SHOP.
                case "SHOP:CARDS":
                    pmc.mainMenu.ScrollToShopPage();
                    break;
                case "SHOP:GEMS":
                    pmc.mainMenu.ScrollToShopPage();
                    pmc.mainMenu.Shop.ScrollToGems();
                    break;
                case "SHOP:CHESTS":
                    pmc.mainMenu.ScrollToShopPage();
                    pmc.mainMenu.Shop.ScrollToChests();
                    break;
                case "SHOP:GOLD":
                    pmc.mainMenu.ScrollToShopPage();
                    pmc.mainMenu.Shop.ScrollToGold();
                    break;
                case "DECK":
                    pmc.mainMenu.ScrollToDeckBuildingPage();
                    break;
                case "DECK:SPELLS:COMINGSOON":
                    pmc.mainMenu.ScrollToDeckBuildingPage();
                    pmc.mainMenu.deckBuilder.spellTabUI.AdjustScrollToComingSoon();
                    break;
                case "DECK:WARRIORS:COMINGSOON":
                    pmc.mainMenu.ScrollToDeckBuildingPage();
                    // The warrior tab is on the unit screen, which is shown first so the tab can
                    // then be scrolled.
                    pmc.mainMenu.deckBuilder.ShowUnitScreen();
                    pmc.mainMenu.deckBuilder.warriorTabUI.AdjustScrollToComingSoon();
                    break;
                case "LEADERBOARDS":
                    pmc.mainMenu.ScrollToBattlePage();
                    pmc.mainMenu.battleScreen.OpenLeaderboard();
                    break;
                case "CLANS":
                    pmc.mainMenu.ScrollToClanPage();
                    break;
                case "REPLAYS:FEATURED":
                    pmc.mainMenu.ScrollToBattlePage();
                    pmc.mainMenu.battleScreen.replayPopup.Show();
                    pmc.mainMenu.battleScreen.replayPopup.SelectFeatured();
                    break;
                case "REPLAYS:PLAYER":
                    pmc.mainMenu.ScrollToBattlePage();
                    pmc.mainMenu.battleScreen.replayPopup.Show();
                    pmc.mainMenu.battleScreen.replayPopup.SelectReplays();
                    break;
                case "CHALLENGES":
                    pmc.mainMenu.ScrollToChallengesPage();
                    break;
                default:
                    break;
            }
        }

		/// <summary>
		/// The boot sequence, run as a coroutine. Each stage waits on a flag set by a reply handler
		/// and ends the sequence with yield break on failure, which leaves the splash up and
		/// hasAlreadyStartedUp false. Offline, every network stage is skipped and the rules come
		/// from bundled JSON.
		/// </summary>
		private IEnumerator Start()
		{
			// Splash progress is set to 0.01 here, grows toward 0.25 during the version check, and
			// is set to 0.25 again before login.
			SplashLoadingUI.instance.ShowInitialLoad(0.01f);

            if (!offlineMode)
            { 
			// Started but not awaited, so the menu loads alongside the checks; it activates only
			// after FinishLoadingMenuScene.
			StartCoroutine(StartLoadingMenuScene());
            }

			if (BootErrorCanvas.instance != null)
			{
				BootErrorCanvas.instance.versionErrorDisplay.SetActive(false);
				BootErrorCanvas.instance.serverStatusDisplay.SetActive(false);
			}
            if (!offlineMode)
            {
				new ServerStatusWebRequest().Send();
				// Waits with no timeout for HandleServerStatus; if no reply comes, boot stays
				// here.
				while (serverStatusChecked == false)
				{
					yield return null;
				}

				// When the server is down, HandleServerStatus has already shown an alert whose
				// button calls TryARestart, so boot simply stops.
				if (serverIsUp == false)
				{
					yield break;
				}
			}

            if (!offlineMode)
            {
				// Reset so that a result left from earlier cannot let this check pass at once.
				versionChecked = false;
				versionOkay = false;
				yield return StartCoroutine(DoVersionCheck(loginKey));

				// Config errors, a required update and a failed passcode all leave versionOkay
				// false; the alert each one shows handles what comes next.
				if (versionOkay == false)
				{
					yield break;
				}
			}

			SplashLoadingUI.instance.ShowInitialLoad(0.25f);
            
            if (!offlineMode)
            {
				// Online, login is handed to pmc; no rules are loaded here.
				pmc.Login();
			}
			else
			{
				// Offline, the meta rules, battle rules and current challenges are read from the
				// local rules loader, in that order. GotBattleRules also fills out the battle rule
				// stats.
				GotMetaRules(JsonConvert.DeserializeObject<MetaRuleset>(LocalRulesLoader.instance.localMetaRulesJson.text));	
				GotBattleRules(JsonConvert.DeserializeObject<BattleRuleset>(LocalRulesLoader.instance.localBattleRulesJson.text));
				GotCurrentChallengeRules(LocalRulesLoader.instance.LocalChallengesPayload());
			}
			
			hasAlreadyStartedUp = true;
		}

		/// <summary>
		/// Sends the version request and animates the splash bar until a handler sets
		/// versionChecked. The bar grows by 0.01 each frame and caps at 0.25, so it goes 0.01, 0.02
		/// and so on, reaching 0.25 after 25 frames and staying there however long the reply takes.
		/// </summary>
		private IEnumerator DoVersionCheck(string passcode)
		{
			var platform = GetPlatform();
			// An empty passcode is sent as the literal "fail".
			new VersionCheckWebRequest().Send(passcode == string.Empty ? "fail" : passcode, platform);

			var loaded = 0f;
			while (versionChecked == false)
			{
				loaded = Mathf.Min(loaded + 0.01f, 0.25f);
				SplashLoadingUI.instance.ShowInitialLoad(loaded);
				yield return null;
			}
		}

        /// <summary>
        /// Turns the version reply into the flags that DoVersionCheck and Start read. OKAY and a
        /// previously declined optional update pass. String errors show a server error and fail. A
        /// required update or a failed passcode shows a one-button alert and fails. An optional
        /// update shows a two-button alert and leaves versionChecked false until the player
        /// answers. Unknown statuses do nothing, so DoVersionCheck keeps waiting.
        /// </summary>
        public void HandleVersionResponse(VersionCheckPayload payload)
		{
			switch (payload.status)
			{
				case VersionCeckStatus.VERSION_AHEAD:
				{
					var platform = GetPlatform();
					// VERSION_AHEAD points the API at the URL in the reply and asks again.
					// versionChecked stays false, so the wait loop continues across both requests.
					WebAPIRequest.OverrideServerPathAPI(payload.updateURL);
					new VersionCheckWebRequest().Send(loginKey == string.Empty ? "fail" : loginKey, platform);
				}
					break;
				case VersionCeckStatus.ERROR_CONFIG_STRINGS:
				case VersionCeckStatus.ERROR_CLIENT_STRING:
					versionChecked = true;
					WebAPIRequest.ShowServerErrorAlert(true);
					break;
				case VersionCeckStatus.MUST_UPDATE:
				case VersionCeckStatus.PASSCODE_FAIL:
					versionChecked = true;
					versionLink = payload.updateURL;
					// Each lookup falls back to English text when the localization term returns an
					// empty string.
					var titleString = ScriptLocalization.Get("UpdateRequiredTitle");
					if (titleString == string.Empty)
					{
						titleString = "Update Required!";
					}
					var bodyString = ScriptLocalization.Get("UpdateRequiredText");
					if (bodyString == string.Empty)
					{
						bodyString = "A newer version of Siege: Titan Wars is available.\n\n" +
							"You must download the new version to continue playing!";
					}
					var buttonTitle = ScriptLocalization.Get("UpdateRequiredButton");
					if (buttonTitle == string.Empty)
					{
						buttonTitle = "Get New Version";
					}
					// The only button calls CloseForUpdate, which opens versionLink and quits;
					// versionOkay stays false, so boot does not continue past the version check.
					TiltingPointSDK.Instance.ShowNativeAlert(
						titleString,
						bodyString,
						buttonTitle,
						CloseForUpdate);            
					break;
				case VersionCeckStatus.CAN_UPDATE:

					// If the player has declined to update to this version before, skip asking them about it
					if (payload.versionCanUpdateTo == PlayerPrefs.GetString("DeclinedUpdateToVersion", string.Empty))
					{
						versionChecked = true;
						versionOkay = true;
					}
					else
					{
						versionLink = payload.updateURL;
						var titleStringOptional = ScriptLocalization.Get("UpdateOptionalTitle");
						if (titleStringOptional == string.Empty)
						{
							titleStringOptional = "Update Available!";
						}
						var bodyStringOptional = ScriptLocalization.Get("UpdateOptionalText");
						if (bodyStringOptional == string.Empty)
						{
							bodyStringOptional = "A newer version of Siege: Titan Wars is available.\n\n" +
								"Would you like to download it now?";
						}
						var buttonTitleUpdate = ScriptLocalization.Get("UpdateRequiredButton");
						if (buttonTitleUpdate == string.Empty)
						{
							buttonTitleUpdate = "Get New Version";
						}
						var buttonTitleDecline = ScriptLocalization.Get("NoThanks");
						if (buttonTitleDecline == string.Empty)
						{
							buttonTitleDecline = "No Thanks";
						}
						// Kept so DeclineGameUpdate can store which version was declined; a later
						// reply naming the same version then skips the prompt.
						latestGameVersion = payload.versionCanUpdateTo;
						TiltingPointSDK.Instance.ShowNativeAlert(
							titleStringOptional,
							bodyStringOptional,
							buttonTitleUpdate,
							buttonTitleDecline,
							CloseForUpdate,
							DeclineGameUpdate);
					}
					break;
				case VersionCeckStatus.OKAY:
					versionChecked = true;
					versionOkay = true;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Declining lets boot continue. The declined version is remembered in PlayerPrefs, and
		/// both flags are set so Start moves past the version check.
		/// </summary>
		private void DeclineGameUpdate()
		{
			PlayerPrefs.SetString("DeclinedUpdateToVersion", latestGameVersion);
			versionChecked = true;
			versionOkay = true;

			// Make sure that the go back to the splash screen
			SplashLoadingUI.instance.tempHide = false;
		}

		public void DisableMainMenu()
		{
			pmc.mainMenu.gameObject.SetActive(false);
		}

		/// <summary>
		/// Loads the menu scene in single mode, not additively, and adds the operation to the
		/// splash UI's asyncLoads list. Unless FinishLoadingMenuScene was already called,
		/// activation is held back until it is. After the load, one more frame passes before the
		/// scene is looked up; then battles are allowed and pmc builds the UI.
		/// </summary>
		public IEnumerator StartLoadingMenuScene()
		{
			var menuLoadingOperation = SceneManager.LoadSceneAsync((int)SceneIndex.Menu);
			SplashLoadingUI.instance.asyncLoads.Add(menuLoadingOperation);
			if (allowMenuLoadToFinish == false)
			{
				// With activation off, the operation stops short of done and does not complete
				// until activation is turned back on.
				menuLoadingOperation.allowSceneActivation = false;
				while (allowMenuLoadToFinish == false)
				{
					yield return null;
				}

				menuLoadingOperation.allowSceneActivation = true;
			}

			yield return menuLoadingOperation;
			// One extra frame passes before the scene is looked up and the UI is built.
			yield return null;
			menuScene = SceneManager.GetSceneByBuildIndex((int)SceneIndex.Menu);

            // From here on, a battle may start.
            okToLoadBattle = true;

			pmc.BuildUI();
		}

		public void FinishLoadingMenuScene()
		{
			allowMenuLoadToFinish = true;
		}

		/// <summary>
		/// Ends a battle by switching back to the menu scene, which stayed loaded beside it. The
		/// menu is made active and its UI reset and shown before listeners hear menuSceneActivated.
		/// The old scene unloads last, in a coroutine that clears loadInProgress and reopens
		/// okToLoadBattle. A call made while another load is in progress is ignored.
		/// </summary>
		public void GoBackToMenuScene()
		{
			if (!loadInProgress)
			{
				isInBattle = false;
				loadInProgress = true;
				var old = SceneManager.GetActiveScene();
				SceneManager.SetActiveScene(menuScene);
				// Restores normal speed and unpauses audio in case the battle left them paused.
				Time.timeScale = 1f;
				AudioManager.instance.PauseAudio(false);

				if (pmc.gameplayUI != null)
				{
					pmc.gameplayUI.ResetUI();
				}
			
				LoadingUI.instance.CloseUI();
				pmc.mainMenu.gameObject.SetActive(true);
				// Forces a canvas update so layout is current before the re-enabled menu runs its
				// activation handlers.
				Canvas.ForceUpdateCanvases();
				pmc.mainMenu.OnMenuSceneActivated();
				pmc.mainMenu.battleScreen.Initialize(pmc);
				menuSceneActivated();
				pmc.tutorialUI.Initialize();
				StartCoroutine(UnloadScene(old));				
			}
		}

		/// <summary>
		/// Waits for the unload to finish. It then clears loadInProgress, rebuilds the audio table
		/// if an audio manager exists, frees unused assets, and reopens okToLoadBattle before it
		/// checks for a tutorial fight.
		/// </summary>
		private IEnumerator UnloadScene(Scene scene)
		{
			var operation = SceneManager.UnloadSceneAsync(scene);
			yield return operation;
			loadInProgress = false;
			if (null != AudioManager.instance)
			{
				AudioManager.instance.RebuildAudioDictionary();
			}
			Resources.UnloadUnusedAssets();
			
			okToLoadBattle = true;
				
			pmc.tutorialUI.CheckForTutorialFight();
		}

		/// <summary>
		/// Number of sequential requests in one connectivity test.
		/// </summary>
		private static int totalTestTimes = 20;

		/// <summary>
		/// Starts a chain of timed GET requests to the API's values endpoint, in which each run
		/// appends a line to sb. This method then logs sb and sends its text as a trace message.
		/// </summary>
		public void InternetSpeedTestUnitUnity(StringBuilder sb)
		{
			testTimes = totalTestTimes;
            StartCoroutine(InternetSpeedTestUnitUnityCoRoutine(sb));

            Debug.Log(sb.ToString());
			new WebTraceMessage().Send("Connectivity Test (Unity)", sb.ToString());
		}

		private static int testTimes; 
		/// <summary>
		/// Makes one request per run. It times the round trip with a stopwatch, appends a success
		/// or error line with the milliseconds, decrements testTimes, and starts the next run while
		/// any remain. Because the counter starts at 20, the log reads "Internet Test 1 of 20"
		/// through "20 of 20".
		/// </summary>
		private IEnumerator InternetSpeedTestUnitUnityCoRoutine(StringBuilder sb)
		{
            string testURL = WebAPIRequest.serverPaths.APIUrl + "values";
            Debug.Log("Internet Test " + (totalTestTimes - testTimes + 1) + " of " + totalTestTimes);
			UnityWebRequest myWr = UnityWebRequest.Get(testURL);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            yield return myWr.SendWebRequest();
            sw.Stop();

			// Only transport failures count as errors; a reply with an HTTP error status is logged
			// as a success with its time.
			if (myWr.isNetworkError)
			{
                Debug.Log("Error: " + myWr.error + "  " + sw.ElapsedMilliseconds + "ms");
                sb.AppendLine("Error: " + myWr.error + "  " + sw.ElapsedMilliseconds + "ms");
            }
			else
			{
				Debug.Log("Succcess: " + sw.ElapsedMilliseconds + "ms");
				sb.AppendLine("Succcess: " + sw.ElapsedMilliseconds + "ms");
			}

            testTimes--;
            if (testTimes > 0)
            {
				StartCoroutine(InternetSpeedTestUnitUnityCoRoutine(sb));
            }            
		}

		/// <summary>
		/// Returns Unity's SystemInfo.deviceUniqueIdentifier.
		/// </summary>
		public static string DeviceIdentifier()
		{
			var deviceId = string.Empty;
		    deviceId = SystemInfo.deviceUniqueIdentifier;
			return deviceId;
		}

		/// <summary>
		/// Starts an online battle. Unless this is a friendly battle, it asks the server to join a
		/// normal or a challenge battle; it then shows the loading screen and additively loads the
		/// relay coordinator scene. Offline, the current coordinator starts the battle at once with
		/// no scene load.
		/// </summary>
		public void LoadBattleRelayScene(bool joinChallengeBattle = false)
		{
			// A call made during a load drops the friendly-battle flag as well as the request.
			if (loadInProgress)
			{
				inFriendlyBattle = false;
				return;
			}

            latestBattleRequestIsChallenge = joinChallengeBattle;
            
			if (offlineMode == false)
            {
				// Blocked until the menu has loaded or the last battle scene has unloaded. The
				// flag is cleared before any request goes out, so a second tap cannot send a
				// second join.
				if (!okToLoadBattle)
					return;

                okToLoadBattle = false;

                // Friendly battles send no join request here. Both join requests report the relay
                // token to the same callback.
                if (inFriendlyBattle == false)
                {
                    Debug.Log("Sending join battle web request");
                    if (joinChallengeBattle)
                    {
                        new JoinChallengeBattleWebRequest().Send(BattleRelayGameCoordinator.RelayTokenReceived);
                    }
                    else
                    {
                        new JoinBattleWebRequest().Send(BattleRelayGameCoordinator.RelayTokenReceived);
                    }
                }

                LoadingUI.instance.DisplayMyLoadingScreen();
                StartCoroutine(LoadGameCoordinatorScene((int) SceneIndex.BattleRelayGameCoordinator));
            }
			else
			{
				GameCoordinator.instance.StartBattle();
			}
		}

		/// <summary>
		/// Shared by every battle type. It hides the main menu, raises menuSceneDeactivated and
		/// marks the battle, then loads the coordinator scene additively so the menu scene stays
		/// loaded for GoBackToMenuScene. The new scene is made active, and loadInProgress cleared,
		/// only after the load completes.
		/// </summary>
		public IEnumerator LoadGameCoordinatorScene(int sceneIndex)
		{
			DisableMainMenu();
			menuSceneDeactivated();
			isInBattle = true;

			loadInProgress = true;
			LoadingUI.instance.ShowLoadPercent(0f);
			var loadOperation = SceneManager.LoadSceneAsync(sceneIndex, LoadSceneMode.Additive);
			LoadingUI.instance.asyncLoads.Add(loadOperation);

			Debug.Log("Waiting for scene load operation to complete for scene " + sceneIndex);
			yield return loadOperation;
			Debug.Log("Scene load completed for scene " + sceneIndex);
			SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(sceneIndex));
			loadInProgress = false;
		}

		/// <summary>
		/// Indexes above 8 are clamped to 8, so 12 plays trainer 8, and the fight starts only when
		/// the meta rules have a trainer profile at that index. The checks run in order: load,
		/// rules, then the battle gate. A call rejected earlier therefore leaves okToLoadBattle
		/// untouched.
		/// </summary>
		public void PlayTrainer(int trainerIndex)
		{
			if (loadInProgress)
			{
				return;
			}

            var clampedIndex = Mathf.Min(trainerIndex, 8);
            
            if (MetaRuleset == null || MetaRuleset.TrainerProfiles.Count <= clampedIndex)
            {
                return;
            }
            
            if (!okToLoadBattle)
                return;

            okToLoadBattle = false;

            TrainerGameCoordinator.SetupTrainerFight(pmc.player.GetPlayerProfile(), clampedIndex);
			LoadingUI.instance.DisplayOpponent(TrainerGameCoordinator.playerProfiles, 0);
			StartCoroutine(LoadGameCoordinatorScene((int)SceneIndex.TrainerGameCoordinator));
		}

		/// <summary>
		/// Uses the same gates as PlayTrainer but does not clamp; the index must be below the
		/// trainer profile count, so index 3 needs at least 4 profiles.
		/// </summary>
		public void PlayTutorial(int tutorialIndex)
		{
			if (loadInProgress)
			{
				return;
			}
		
			if (MetaRuleset == null || MetaRuleset.TrainerProfiles.Count <= tutorialIndex)
			{
				return;
			}
            
            if (!okToLoadBattle)
                return;

            okToLoadBattle = false;

			TrainerGameCoordinator.SetupTutorialFight(pmc.player.GetPlayerProfile(), tutorialIndex);
			LoadingUI.instance.DisplayOpponent(TrainerGameCoordinator.playerProfiles, 0);
			StartCoroutine(LoadGameCoordinatorScene((int)SceneIndex.TrainerGameCoordinator));
		}

		/// <summary>
		/// Downloads the battle log first. The load checks run only when the log arrives, so a load
		/// or battle begun in the meantime makes the replay drop without notice.
		/// </summary>
		public void PlayReplay(string matchGUID, int viewpointPlayerIndex)
		{
			new FetchBattleLog().Send(matchGUID,
				(BattleLog battleLog) => { OnReplayLogDownloaded(battleLog, viewpointPlayerIndex); } );
		}

		private void OnReplayLogDownloaded(BattleLog battleLog, int viewpointPlayerIndex)
		{
			if (loadInProgress)
			{
				return;
			}
            
            if (!okToLoadBattle)
                return;

            okToLoadBattle = false;

            ReplayGameCoordinator.SetupReplay(battleLog, viewpointPlayerIndex);
			// The loading screen gets the same viewpoint index as the replay setup.
			LoadingUI.instance.DisplayOpponent(ReplayGameCoordinator.playerProfiles, viewpointPlayerIndex);
			StartCoroutine(LoadGameCoordinatorScene((int)SceneIndex.ReplayGameCoordinator));
		}

		private void SceneManager_activeSceneChanged(Scene arg0, Scene arg1)
		{
			sceneWasLoaded(arg0, arg1);
		}

        /// <summary>
        /// Reply handler for the status request that Start sends. It stores the login key for the
        /// version check and, when the server is down, shows the server's text in an alert whose
        /// button restarts the app. It sets serverStatusChecked last, which releases Start's wait.
        /// </summary>
        public void HandleServerStatus(bool isServerUp, string login, string txt)
		{
			loginKey = login;
			serverIsUp = isServerUp;
			if (serverIsUp == false)
			{
				var titleString = ScriptLocalization.Get("ServerStatus");
				var buttonText = ScriptLocalization.Get("ServerStatusButton");
				if (titleString == string.Empty)
				{
					titleString = "Server Status";
				}

				if (buttonText == string.Empty)
				{
					buttonText = "Try Again";
				}

                TiltingPointSDK.Instance.ShowNativeAlert(titleString,
                	txt,
                	buttonText,
                	TryARestart);
			}
			
			serverStatusChecked = true;
		}
		
		public void GetNewVersionClick()
		{
			CloseApp();
		}

		/// <summary>
		/// The update button of both update alerts calls this.
		/// </summary>
		public void CloseForUpdate()
		{
			StartCoroutine(UpdateAfterDelay());
		}

		/// <summary>
		/// Sends the session-token clear and waits one second, then opens the link from the version
		/// reply and quits. cleanQuitApp stops OnApplicationQuit from sending the clear again.
		/// </summary>
		private IEnumerator UpdateAfterDelay()
		{
			new ClearSessionTokenWebRequest().Send();
			yield return new WaitForSeconds(1.0f);
			Application.OpenURL(versionLink);
			Debug.Log("Closing App");
			cleanQuitApp = true;
			Application.Quit();
		}

		public void CloseApp()
		{
			StartCoroutine(CloseAfterDelay());
			// Set right after the coroutine starts; the quit itself comes about a second later.
			appIsClosing = true;
		}

		private IEnumerator CloseAfterDelay()
		{
			new ClearSessionTokenWebRequest().Send();
			yield return new WaitForSeconds(1.0f);
			Debug.Log("Closing App");
			cleanQuitApp = true;
			Application.Quit();
		}

		public void GotMetaRules(MetaRuleset rules)
		{
			MetaRuleset = rules;
            
        }

		/// <summary>
		/// Stores the battle rules and fills out their rule stats before anything reads them; a
		/// null ruleset throws on that call.
		/// </summary>
		public void GotBattleRules(BattleRuleset rules)
		{
			BattleRuleset = rules;
			BattleRuleset.FillOutRuleStats();
		}

		/// <summary>
		/// The challenges are always stored; the menu callout and the challenge UI refresh only
		/// when pmc and its main menu exist.
		/// </summary>
		public void GotCurrentChallengeRules(CurrentChallengesPayload challenges)
		{
			CurrentChallenges = challenges;
			if (pmc != null && pmc.mainMenu != null)
			{
				pmc.mainMenu.RefreshSpecialChallengeCallout(challenges.Challenges);
				pmc.mainMenu.challengeUI.RefreshUI(challenges.Challenges);
			}
		}

		/// <summary>
		/// MetaRuleset must be set first, since it is passed to the new manager's Initialize. Each
		/// call replaces the manager.
		/// </summary>
		public void SetupIAPManager()
		{
			iapManager = new IAPManager();
			iapManager.Initialize(MetaRuleset);
            
		}

		/// <summary>
		/// Stores the product prices and passes the same dictionary to every
		/// iapInitializedCallbacks subscriber.
		/// </summary>
		public void IAPsInitialized(Dictionary<string, string> prices)
		{
			gemStorePrices = prices;
			
			iapInitializedCallbacks(prices);
		}

		/// <summary>
		/// Estimates server time as the server time at the last ping reply plus the real seconds
		/// since that reply. For example, a reply at 100 s with server time T gives T plus 45 s
		/// when realtimeSinceStartup reads 145. Before any reply, and always when offline, it uses
		/// the device's UTC clock.
		/// </summary>
		public DateTime ClientTimeUTC()
		{
			if (offlineMode == false)
			{
				if (lastServerPing == 0)
				{
					return DateTime.UtcNow;
				}

				return lastServerTime + TimeSpan.FromSeconds(Time.realtimeSinceStartup - lastServerPing);
			}

			return DateTime.UtcNow;
		}

		/// <summary>
		/// While focus is lost and the on-screen keyboard is visible, the lost-focus time keeps
		/// moving forward, so time spent with the keyboard up does not count toward the five-minute
		/// restart. The four per-frame network checks follow.
		/// </summary>
		private void Update()
		{
			if (lostFocus && TouchScreenKeyboard.visible)
			{
				lostFocusTimestamp = DateTime.Now;
			}

			DoServerPing();
            DoQueuedRequestTiming();

			DoAttributionChangedCheck();
			DoPushTokenCheck();
		}

		/// <summary>
		/// Uploads attribution data after it changes, only outside battle and rejoin and while a
		/// player exists. AttributionDataUpdateInProgress keeps a second upload from starting on
		/// the next frame.
		/// </summary>
		private void DoAttributionChangedCheck()
        {
			if (pmc.player == null || isInBattle || pmc.isReJoiningBattle)
			{
				return;
			}

            if (AttributionDataChanged && !AttributionDataUpdateInProgress)
            {
                AttributionDataUpdateInProgress = true;
                new AttributionDataUpdateWebRequest().Send(AttributionData);
            }
        }
        
        /// <summary>
        /// Sends the platform's push registration ID when it differs from the one stored on the
        /// player. requestEnRoute keeps this to one request at a time, and nothing is sent before a
        /// player exists, during battle or rejoin, or while no ID is available.
        /// </summary>
        public void DoPushTokenCheck()
        {
			if (pmc.player == null || TiltingPointSDK.Instance == null || PushTokenUpdateWebRequest.requestEnRoute || isInBattle || pmc.isReJoiningBattle)
			{
				return;
			}

			if (TiltingPointSDK.Instance.GcmRegistrationId != null && pmc.player.GcmRegistrationID != TiltingPointSDK.Instance.GcmRegistrationId)
            {
                new PushTokenUpdateWebRequest().Send(GetPlatform(), TiltingPointSDK.Instance.GcmRegistrationId);
            }
        }

		/// <summary>
		/// Pings on the first frame after login, then 30 real seconds after each reply, with one
		/// request in flight at a time. The 30 seconds count from the reply, not from the send: a
		/// reply at 100 s sends the next ping on the first frame past 130 s.
		/// </summary>
		private void DoServerPing()
		{
			if (isRestarting || pmc == null || pmc.loginState != LoginState.LoggedIn || offlineMode)
			{
				return;
			}

			if (outstandingPingRequest == false)
			{
				if (lastServerPing == 0f || Time.realtimeSinceStartup > lastServerPing + 30f)
				{
					new ServerPingWebRequest().Send();
					outstandingPingRequest = true;
				}
			}
		}

        /// <summary>
        /// Shows the waiting display once queued requests have been outstanding for more than a
        /// second; for example, a first request started at 10.0 s and still pending at 11.2 s shows
        /// it. This method never hides the display; EndQueuedRequest does when the count reaches
        /// zero. Skipped in battle and when not logged in.
        /// </summary>
        private void DoQueuedRequestTiming()
        {
            if (isRestarting || pmc == null || pmc.loginState != LoginState.LoggedIn || offlineMode)
            {
                return;
            }

            if (IsInABattle())
                return;
            
            if (OutstandingQueuedRequests > 0 && (Time.unscaledTime - startedQueuedRequests > QueuedRequestWaitTime))
            {
                NetworkIssueDisplay.instance.ShowWaitingDisplay();
            }
        }

        /// <summary>
        /// With a relay coordinator, the setup, waiting, leaving and reconnect states count as not
        /// in battle and every other state counts as in battle. With no relay coordinator, it falls
        /// back to isInBattle, which trainer, tutorial and replay loads set.
        /// </summary>
        public bool IsInABattle()
        {
            var coordinator = GameCoordinator.instance as BattleRelayGameCoordinator;
            if (coordinator != null)
            {
                switch (coordinator.state)
                {
                    case BattleRelayGameCoordinator.CoordinatorState.StartingUp:
                    case BattleRelayGameCoordinator.CoordinatorState.GettingTokenFromWeb:
                    case BattleRelayGameCoordinator.CoordinatorState.ConnectingToRelay:
                    case BattleRelayGameCoordinator.CoordinatorState.GettingBattleRuleset:
                    case BattleRelayGameCoordinator.CoordinatorState.WaitingForOpponent:
                    case BattleRelayGameCoordinator.CoordinatorState.LeavingBattle:
                    case BattleRelayGameCoordinator.CoordinatorState.DisconnectedDuringPrepare:
                    case BattleRelayGameCoordinator.CoordinatorState.ReconnectingToRelay:
                        return false;
                    default:
                        return true;
                }
            }
            else if (isInBattle)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// A null reply is ignored and leaves outstandingPingRequest set.
        /// </summary>
        public void GotServerPing(ServerPingPayload ping)
        {
            if (ping == null)
            {
                return;
            }

            outstandingPingRequest = false;
            lastServerTime = ping.ServerDateTime;
            lastServerPing = Time.realtimeSinceStartup;
        }

		/// <summary>
		/// Pause and focus events both go through FocusChange; a pause counts as lost focus.
		/// </summary>
		public void OnApplicationPause(bool isPaused)
		{
			FocusChange(!isPaused);
		}

		public void OnApplicationFocus(bool hasFocus)
		{
			FocusChange(hasFocus);
		}

		/// <summary>
		/// Clears the session token when the app quits by a path that has not already cleared it;
		/// skipped offline.
		/// </summary>
		private void OnApplicationQuit()
		{
			if (offlineMode)
			{
				return;
			}

			if (!cleanQuitApp)
			{
				new ClearSessionTokenWebRequest().Send();
			}
		}

		/// <summary>
		/// On losing focus it records the time. On regaining focus, once per loss, it restarts if
		/// more than five minutes passed, so 6 minutes away restarts and 4 does not. A second
		/// regain event for the same loss finds lostFocus false and returns.
		/// </summary>
		private void FocusChange(bool isFocused)
		{
			if (isFocused == false)
			{
				lostFocusTimestamp = DateTime.Now;
				lostFocus = true;
			}
			else
			{
				if (lostFocus == false)
				{
					return;
				}

				if (isRestarting == false)
				{
					lostFocus = false;
					if (DateTime.Now - lostFocusTimestamp > TimeSpan.FromMinutes(5))
					{
						TryARestart();
					}
				}
			}
		}

		/// <summary>
		/// Restarts by destroying this object; OnDestroy sees isRestarting and loads the boot
		/// scene. Calls after the first are ignored.
		/// </summary>
		public void TryARestart()
		{
            if (isRestarting == false)
			{
				isRestarting = true;
				SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Stops this object's coroutines, including any pending close or scene unload. Only the
		/// live instance clears the static reference and may reload boot, so a duplicate destroyed
		/// in Awake changes nothing.
		/// </summary>
		private void OnDestroy()
		{
			StopAllCoroutines();
			if (instance == this)
            {
            	instance = null;
            	if (isRestarting == true)
            	{
            		SceneManager.LoadScene((int)SceneIndex.Boot);
            	}
            }
		}

		public void ToggleDebugGemBuying()
		{
			DebugGemPurchase = false;
			ShopUI.instance.UpdateIAPPrices();
		}

        /// <summary>
        /// Reads android.os.Build.VERSION.SDK_INT through JNI, so it needs Android's Java classes
        /// at run time.
        /// </summary>
        public static int GetSDKLevel()
        {
            IntPtr versionClass = AndroidJNI.FindClass("android.os.Build$VERSION");
            IntPtr sdkIntFieldID = AndroidJNI.GetStaticFieldID(versionClass, "SDK_INT", "I");
            int sdkInt = AndroidJNI.GetStaticIntField(versionClass, sdkIntFieldID);
            return sdkInt;
        }

		/// <summary>
		/// Shortens Unity's platform names: a name starting with Windows gives "Windows", OSX gives
		/// "Mac" and IPhone gives "iOS". Any other name, such as Android, passes through unchanged.
		/// </summary>
		public static string GetPlatform()
		{
			var platformString = Application.platform.ToString();
			
            if (platformString.StartsWith("Windows"))
            {
                return "Windows";
            }

            if (platformString.StartsWith("OSX"))
            {
                return "Mac";
            }

            if (platformString.StartsWith("IPhone"))
            {
                return "iOS";
            }

            return platformString;
		}
		
		/// <summary>
		/// Builds a new dictionary on each call. It is keyed by localization term, with the
		/// localized name as the value: an international entry, then continents, then countries by
		/// code. Every term is looked up again on each call, so the names follow the current
		/// language.
		/// </summary>
		public static Dictionary<string, string> GetLocationCodeStrings()
		{
			var locationOptions = new Dictionary<string, string>
			{
				{"_International", ScriptLocalization.Get("_International")},
				{"Continent_AF", ScriptLocalization.Get("Continent_AF")},
				{"Continent_AS", ScriptLocalization.Get("Continent_AS")},
				{"Continent_EU", ScriptLocalization.Get("Continent_EU")},
				{"Continent_NA", ScriptLocalization.Get("Continent_NA")},
				{"Continent_OC", ScriptLocalization.Get("Continent_OC")},
				{"Continent_SA", ScriptLocalization.Get("Continent_SA")},
				{"Country_AF", ScriptLocalization.Get("Country_AF")},
				{"Country_AX", ScriptLocalization.Get("Country_AX")},
				{"Country_AL", ScriptLocalization.Get("Country_AL")},
				{"Country_DZ", ScriptLocalization.Get("Country_DZ")},
				{"Country_AS", ScriptLocalization.Get("Country_AS")},
				{"Country_AD", ScriptLocalization.Get("Country_AD")},
				{"Country_AO", ScriptLocalization.Get("Country_AO")},
				{"Country_AI", ScriptLocalization.Get("Country_AI")},
				{"Country_AQ", ScriptLocalization.Get("Country_AQ")},
				{"Country_AG", ScriptLocalization.Get("Country_AG")},
				{"Country_AR", ScriptLocalization.Get("Country_AR")},
				{"Country_AM", ScriptLocalization.Get("Country_AM")},
				{"Country_AW", ScriptLocalization.Get("Country_AW")},
				{"Country_AU", ScriptLocalization.Get("Country_AU")},
				{"Country_AT", ScriptLocalization.Get("Country_AT")},
				{"Country_AZ", ScriptLocalization.Get("Country_AZ")},
				{"Country_BS", ScriptLocalization.Get("Country_BS")},
				{"Country_BH", ScriptLocalization.Get("Country_BH")},
				{"Country_BD", ScriptLocalization.Get("Country_BD")},
				{"Country_BB", ScriptLocalization.Get("Country_BB")},
				{"Country_BY", ScriptLocalization.Get("Country_BY")},
				{"Country_BE", ScriptLocalization.Get("Country_BE")},
				{"Country_BZ", ScriptLocalization.Get("Country_BZ")},
				{"Country_BJ", ScriptLocalization.Get("Country_BJ")},
				{"Country_BM", ScriptLocalization.Get("Country_BM")},
				{"Country_BT", ScriptLocalization.Get("Country_BT")},
				{"Country_BO", ScriptLocalization.Get("Country_BO")},
				{"Country_BA", ScriptLocalization.Get("Country_BA")},
				{"Country_BW", ScriptLocalization.Get("Country_BW")},
				{"Country_BV", ScriptLocalization.Get("Country_BV")},
				{"Country_BR", ScriptLocalization.Get("Country_BR")},
				{"Country_IO", ScriptLocalization.Get("Country_IO")},
				{"Country_VG", ScriptLocalization.Get("Country_VG")},
				{"Country_BN", ScriptLocalization.Get("Country_BN")},
				{"Country_BG", ScriptLocalization.Get("Country_BG")},
				{"Country_BF", ScriptLocalization.Get("Country_BF")},
				{"Country_BI", ScriptLocalization.Get("Country_BI")},
				{"Country_KH", ScriptLocalization.Get("Country_KH")},
				{"Country_CM", ScriptLocalization.Get("Country_CM")},
				{"Country_CA", ScriptLocalization.Get("Country_CA")},
				{"Country_CV", ScriptLocalization.Get("Country_CV")},
				{"Country_KY", ScriptLocalization.Get("Country_KY")},
				{"Country_CF", ScriptLocalization.Get("Country_CF")},
				{"Country_TD", ScriptLocalization.Get("Country_TD")},
				{"Country_CL", ScriptLocalization.Get("Country_CL")},
				{"Country_CN", ScriptLocalization.Get("Country_CN")},
				{"Country_CX", ScriptLocalization.Get("Country_CX")},
				{"Country_CC", ScriptLocalization.Get("Country_CC")},
				{"Country_CO", ScriptLocalization.Get("Country_CO")},
				{"Country_KM", ScriptLocalization.Get("Country_KM")},
				{"Country_CG", ScriptLocalization.Get("Country_CG")},
				{"Country_CD", ScriptLocalization.Get("Country_CD")},
				{"Country_CK", ScriptLocalization.Get("Country_CK")},
				{"Country_CR", ScriptLocalization.Get("Country_CR")},
				{"Country_CI", ScriptLocalization.Get("Country_CI")},
				{"Country_HR", ScriptLocalization.Get("Country_HR")},
				{"Country_CU", ScriptLocalization.Get("Country_CU")},
				{"Country_CY", ScriptLocalization.Get("Country_CY")},
				{"Country_CZ", ScriptLocalization.Get("Country_CZ")},
				{"Country_DK", ScriptLocalization.Get("Country_DK")},
				{"Country_DJ", ScriptLocalization.Get("Country_DJ")},
				{"Country_DM", ScriptLocalization.Get("Country_DM")},
				{"Country_DO", ScriptLocalization.Get("Country_DO")},
				{"Country_EC", ScriptLocalization.Get("Country_EC")},
				{"Country_EG", ScriptLocalization.Get("Country_EG")},
				{"Country_SV", ScriptLocalization.Get("Country_SV")},
				{"Country_GQ", ScriptLocalization.Get("Country_GQ")},
				{"Country_ER", ScriptLocalization.Get("Country_ER")},
				{"Country_EE", ScriptLocalization.Get("Country_EE")},
				{"Country_ET", ScriptLocalization.Get("Country_ET")},
				{"Country_FK", ScriptLocalization.Get("Country_FK")},
				{"Country_FO", ScriptLocalization.Get("Country_FO")},
				{"Country_FJ", ScriptLocalization.Get("Country_FJ")},
				{"Country_FI", ScriptLocalization.Get("Country_FI")},
				{"Country_FR", ScriptLocalization.Get("Country_FR")},
				{"Country_GF", ScriptLocalization.Get("Country_GF")},
				{"Country_PF", ScriptLocalization.Get("Country_PF")},
				{"Country_TF", ScriptLocalization.Get("Country_TF")},
				{"Country_GA", ScriptLocalization.Get("Country_GA")},
				{"Country_GM", ScriptLocalization.Get("Country_GM")},
				{"Country_GE", ScriptLocalization.Get("Country_GE")},
				{"Country_DE", ScriptLocalization.Get("Country_DE")},
				{"Country_GH", ScriptLocalization.Get("Country_GH")},
				{"Country_GI", ScriptLocalization.Get("Country_GI")},
				{"Country_GR", ScriptLocalization.Get("Country_GR")},
				{"Country_GL", ScriptLocalization.Get("Country_GL")},
				{"Country_GD", ScriptLocalization.Get("Country_GD")},
				{"Country_GP", ScriptLocalization.Get("Country_GP")},
				{"Country_GU", ScriptLocalization.Get("Country_GU")},
				{"Country_GT", ScriptLocalization.Get("Country_GT")},
				{"Country_GG", ScriptLocalization.Get("Country_GG")},
				{"Country_GN", ScriptLocalization.Get("Country_GN")},
				{"Country_GW", ScriptLocalization.Get("Country_GW")},
				{"Country_GY", ScriptLocalization.Get("Country_GY")},
				{"Country_HT", ScriptLocalization.Get("Country_HT")},
				{"Country_HM", ScriptLocalization.Get("Country_HM")},
				{"Country_HN", ScriptLocalization.Get("Country_HN")},
				{"Country_HK", ScriptLocalization.Get("Country_HK")},
				{"Country_HU", ScriptLocalization.Get("Country_HU")},
				{"Country_IS", ScriptLocalization.Get("Country_IS")},
				{"Country_IN", ScriptLocalization.Get("Country_IN")},
				{"Country_ID", ScriptLocalization.Get("Country_ID")},
				{"Country_IR", ScriptLocalization.Get("Country_IR")},
				{"Country_IQ", ScriptLocalization.Get("Country_IQ")},
				{"Country_IE", ScriptLocalization.Get("Country_IE")},
				{"Country_IM", ScriptLocalization.Get("Country_IM")},
				{"Country_IL", ScriptLocalization.Get("Country_IL")},
				{"Country_IT", ScriptLocalization.Get("Country_IT")},
				{"Country_JM", ScriptLocalization.Get("Country_JM")},
				{"Country_JP", ScriptLocalization.Get("Country_JP")},
				{"Country_JE", ScriptLocalization.Get("Country_JE")},
				{"Country_JO", ScriptLocalization.Get("Country_JO")},
				{"Country_KZ", ScriptLocalization.Get("Country_KZ")},
				{"Country_KE", ScriptLocalization.Get("Country_KE")},
				{"Country_KI", ScriptLocalization.Get("Country_KI")},
				{"Country_KW", ScriptLocalization.Get("Country_KW")},
				{"Country_KG", ScriptLocalization.Get("Country_KG")},
				{"Country_LA", ScriptLocalization.Get("Country_LA")},
				{"Country_LV", ScriptLocalization.Get("Country_LV")},
				{"Country_LB", ScriptLocalization.Get("Country_LB")},
				{"Country_LS", ScriptLocalization.Get("Country_LS")},
				{"Country_LR", ScriptLocalization.Get("Country_LR")},
				{"Country_LY", ScriptLocalization.Get("Country_LY")},
				{"Country_LI", ScriptLocalization.Get("Country_LI")},
				{"Country_LT", ScriptLocalization.Get("Country_LT")},
				{"Country_LU", ScriptLocalization.Get("Country_LU")},
				{"Country_MK", ScriptLocalization.Get("Country_MK")},
				{"Country_MO", ScriptLocalization.Get("Country_MO")},
				{"Country_MG", ScriptLocalization.Get("Country_MG")},
				{"Country_MW", ScriptLocalization.Get("Country_MW")},
				{"Country_MY", ScriptLocalization.Get("Country_MY")},
				{"Country_MV", ScriptLocalization.Get("Country_MV")},
				{"Country_ML", ScriptLocalization.Get("Country_ML")},
				{"Country_MT", ScriptLocalization.Get("Country_MT")},
				{"Country_MH", ScriptLocalization.Get("Country_MH")},
				{"Country_MQ", ScriptLocalization.Get("Country_MQ")},
				{"Country_MR", ScriptLocalization.Get("Country_MR")},
				{"Country_MU", ScriptLocalization.Get("Country_MU")},
				{"Country_YT", ScriptLocalization.Get("Country_YT")},
				{"Country_MX", ScriptLocalization.Get("Country_MX")},
				{"Country_FM", ScriptLocalization.Get("Country_FM")},
				{"Country_MD", ScriptLocalization.Get("Country_MD")},
				{"Country_MC", ScriptLocalization.Get("Country_MC")},
				{"Country_MN", ScriptLocalization.Get("Country_MN")},
				{"Country_ME", ScriptLocalization.Get("Country_ME")},
				{"Country_MS", ScriptLocalization.Get("Country_MS")},
				{"Country_MA", ScriptLocalization.Get("Country_MA")},
				{"Country_MZ", ScriptLocalization.Get("Country_MZ")},
				{"Country_MM", ScriptLocalization.Get("Country_MM")},
				{"Country_NA", ScriptLocalization.Get("Country_NA")},
				{"Country_NR", ScriptLocalization.Get("Country_NR")},
				{"Country_NP", ScriptLocalization.Get("Country_NP")},
				{"Country_NL", ScriptLocalization.Get("Country_NL")},
				{"Country_AN", ScriptLocalization.Get("Country_AN")},
				{"Country_NC", ScriptLocalization.Get("Country_NC")},
				{"Country_NZ", ScriptLocalization.Get("Country_NZ")},
				{"Country_NI", ScriptLocalization.Get("Country_NI")},
				{"Country_NE", ScriptLocalization.Get("Country_NE")},
				{"Country_NG", ScriptLocalization.Get("Country_NG")},
				{"Country_NU", ScriptLocalization.Get("Country_NU")},
				{"Country_NF", ScriptLocalization.Get("Country_NF")},
				{"Country_KP", ScriptLocalization.Get("Country_KP")},
				{"Country_MP", ScriptLocalization.Get("Country_MP")},
				{"Country_NO", ScriptLocalization.Get("Country_NO")},
				{"Country_OM", ScriptLocalization.Get("Country_OM")},
				{"Country_PK", ScriptLocalization.Get("Country_PK")},
				{"Country_PW", ScriptLocalization.Get("Country_PW")},
				{"Country_PS", ScriptLocalization.Get("Country_PS")},
				{"Country_PA", ScriptLocalization.Get("Country_PA")},
				{"Country_PG", ScriptLocalization.Get("Country_PG")},
				{"Country_PY", ScriptLocalization.Get("Country_PY")},
				{"Country_PE", ScriptLocalization.Get("Country_PE")},
				{"Country_PH", ScriptLocalization.Get("Country_PH")},
				{"Country_PN", ScriptLocalization.Get("Country_PN")},
				{"Country_PL", ScriptLocalization.Get("Country_PL")},
				{"Country_PT", ScriptLocalization.Get("Country_PT")},
				{"Country_PR", ScriptLocalization.Get("Country_PR")},
				{"Country_QA", ScriptLocalization.Get("Country_QA")},
				{"Country_RE", ScriptLocalization.Get("Country_RE")},
				{"Country_RO", ScriptLocalization.Get("Country_RO")},
				{"Country_RU", ScriptLocalization.Get("Country_RU")},
				{"Country_RW", ScriptLocalization.Get("Country_RW")},
				{"Country_BL", ScriptLocalization.Get("Country_BL")},
				{"Country_SH", ScriptLocalization.Get("Country_SH")},
				{"Country_KN", ScriptLocalization.Get("Country_KN")},
				{"Country_LC", ScriptLocalization.Get("Country_LC")},
				{"Country_MF", ScriptLocalization.Get("Country_MF")},
				{"Country_PM", ScriptLocalization.Get("Country_PM")},
				{"Country_VC", ScriptLocalization.Get("Country_VC")},
				{"Country_WS", ScriptLocalization.Get("Country_WS")},
				{"Country_SM", ScriptLocalization.Get("Country_SM")},
				{"Country_ST", ScriptLocalization.Get("Country_ST")},
				{"Country_SA", ScriptLocalization.Get("Country_SA")},
				{"Country_SN", ScriptLocalization.Get("Country_SN")},
				{"Country_RS", ScriptLocalization.Get("Country_RS")},
				{"Country_SC", ScriptLocalization.Get("Country_SC")},
				{"Country_SL", ScriptLocalization.Get("Country_SL")},
				{"Country_SG", ScriptLocalization.Get("Country_SG")},
				{"Country_SK", ScriptLocalization.Get("Country_SK")},
				{"Country_SI", ScriptLocalization.Get("Country_SI")},
				{"Country_SB", ScriptLocalization.Get("Country_SB")},
				{"Country_SO", ScriptLocalization.Get("Country_SO")},
				{"Country_ZA", ScriptLocalization.Get("Country_ZA")},
				{"Country_KR", ScriptLocalization.Get("Country_KR")},
				{"Country_SS", ScriptLocalization.Get("Country_SS")},
				{"Country_ES", ScriptLocalization.Get("Country_ES")},
				{"Country_LK", ScriptLocalization.Get("Country_LK")},
				{"Country_SD", ScriptLocalization.Get("Country_SD")},
				{"Country_SR", ScriptLocalization.Get("Country_SR")},
				{"Country_SJ", ScriptLocalization.Get("Country_SJ")},
				{"Country_SZ", ScriptLocalization.Get("Country_SZ")},
				{"Country_SE", ScriptLocalization.Get("Country_SE")},
				{"Country_CH", ScriptLocalization.Get("Country_CH")},
				{"Country_SY", ScriptLocalization.Get("Country_SY")},
				{"Country_TW", ScriptLocalization.Get("Country_TW")},
				{"Country_TJ", ScriptLocalization.Get("Country_TJ")},
				{"Country_TZ", ScriptLocalization.Get("Country_TZ")},
				{"Country_TH", ScriptLocalization.Get("Country_TH")},
				{"Country_TL", ScriptLocalization.Get("Country_TL")},
				{"Country_TG", ScriptLocalization.Get("Country_TG")},
				{"Country_TK", ScriptLocalization.Get("Country_TK")},
				{"Country_TO", ScriptLocalization.Get("Country_TO")},
				{"Country_TT", ScriptLocalization.Get("Country_TT")},
				{"Country_TN", ScriptLocalization.Get("Country_TN")},
				{"Country_TR", ScriptLocalization.Get("Country_TR")},
				{"Country_TM", ScriptLocalization.Get("Country_TM")},
				{"Country_TC", ScriptLocalization.Get("Country_TC")},
				{"Country_TV", ScriptLocalization.Get("Country_TV")},
				{"Country_UG", ScriptLocalization.Get("Country_UG")},
				{"Country_UA", ScriptLocalization.Get("Country_UA")},
				{"Country_AE", ScriptLocalization.Get("Country_AE")},
				{"Country_GB", ScriptLocalization.Get("Country_GB")},
				{"Country_US", ScriptLocalization.Get("Country_US")},
				{"Country_UM", ScriptLocalization.Get("Country_UM")},
				{"Country_VI", ScriptLocalization.Get("Country_VI")},
				{"Country_UY", ScriptLocalization.Get("Country_UY")},
				{"Country_UZ", ScriptLocalization.Get("Country_UZ")},
				{"Country_VU", ScriptLocalization.Get("Country_VU")},
				{"Country_VA", ScriptLocalization.Get("Country_VA")},
				{"Country_VE", ScriptLocalization.Get("Country_VE")},
				{"Country_VN", ScriptLocalization.Get("Country_VN")},
				{"Country_WF", ScriptLocalization.Get("Country_WF")},
				{"Country_EH", ScriptLocalization.Get("Country_EH")},
				{"Country_YE", ScriptLocalization.Get("Country_YE")},
				{"Country_ZM", ScriptLocalization.Get("Country_ZM")},
				{"Country_ZW", ScriptLocalization.Get("Country_ZW")}
			};
			return locationOptions;
		}

        /// <summary>
        /// The start time is taken only when the count rises from zero, so the waiting display
        /// measures from the oldest outstanding request.
        /// </summary>
        public void StartQueuedRequest()
        {
            if (OutstandingQueuedRequests == 0)
            {
				startedQueuedRequests = Time.unscaledTime;
            }

            OutstandingQueuedRequests++;
        }

		/// <summary>
		/// Hides the waiting display when the last outstanding request ends.
		/// </summary>
		public void EndQueuedRequest()
		{
			OutstandingQueuedRequests--;
			if (OutstandingQueuedRequests == 0 && NetworkIssueDisplay.instance != null)
			{
				NetworkIssueDisplay.instance.HideWaitingDisplay();
			}
		}
	}
}
