// The start: does Unity's part and no more. It makes the objects the scene files would hold (the boot
// and menu scenes here, the battle and kingdom scenes in SiegeHost.Scenes.cs), fills the engine
// stand-in's scene table with them, points the game at the server on this machine and ticks the
// player loop. All behaviour stays in the game's own classes.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Dalvodor.Siege.Game;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Siege.Host
{
    /// <summary>What the command line (or a test) sets before the game starts.</summary>
    public class HostOptions
    {
        /// <summary>Port of the web API of the server stand-in on 127.0.0.1.</summary>
        public int Port = GameMaster.localWebServerPort;
        /// <summary>SystemInfo.deviceUniqueIdentifier (the login id); null keeps the stand-in's own.</summary>
        public string DeviceId;
        /// <summary>GameMaster.offlineMode: no server; the rules come from data/ through LocalRulesLoader.</summary>
        public bool Offline;
        /// <summary>The folder holding metarules.json, battlerules.json and challengerules.json; null finds data/ upward.</summary>
        public string DataDir;
    }

    /// <summary>
    /// One game instance in this process: the scene builders, the launch, and ticking helpers for the
    /// program and the tests. Only one runs at a time (the engine stand-in is static).
    /// </summary>
    public partial class SiegeHost
    {
        /// <summary>The loop's frame length in seconds (30 frames a second).</summary>
        public const float Step = 1f / 30f;

        /// <summary>The languages the options screen offers a toggle for (the codes the game's rules list).</summary>
        public static readonly string[] Languages = { "en", "de", "es", "fr", "id", "it", "ja", "ko", "pt-BR", "ru", "zh-CN", "zh-TW" };

        public readonly HostOptions Options;

        public SiegeHost(HostOptions options)
        {
            Options = options ?? new HostOptions();
        }

        public static GameMaster Game { get { return GameMaster.instance; } }

        public static PlayerModelCoordinator Pmc { get { return GameMaster.instance != null ? GameMaster.instance.pmc : null; } }

        /// <summary>The main menu is built (UIFactory made it) and the player is logged in.</summary>
        public static bool MenuBuilt
        {
            get { return Pmc != null && Pmc.loginState == LoginState.LoggedIn && Pmc.mainMenu != null; }
        }

        /// <summary>The first-run name box is open and waits for a name.</summary>
        public static bool NameEntryOpen
        {
            get { return LoginUI.instance != null && LoginUI.instance.disabler != null && LoginUI.instance.disabler.activeInHierarchy; }
        }

        /// <summary>
        /// The boot has come to rest: the menu is built, the name box is open, a battle scene has
        /// come up (the tutorial), offline mode has read its rules, or the game is quitting.
        /// </summary>
        public static bool Settled
        {
            get
            {
                return MenuBuilt || NameEntryOpen || GameCoordinator.instance != null || EngineLoop.QuitRequested
                    || (Game != null && Game.offlineMode && GameMaster.hasAlreadyStartedUp);
            }
        }

        /// <summary>
        /// Launches the game as Unity would: a clean engine (the previous instance in this process, if
        /// any, is gone), the scene table filled, the game pointed at this machine, the boot scene
        /// loaded on the first Tick.
        /// </summary>
        public void Start()
        {
            EngineLoop.Reset();
            // Static state a fresh process would start with.
            GameMaster.loadInProgress = false;
            GameMaster.hasAlreadyStartedUp = false;
            LocalizationManager.CurrentLanguageCode = "en";
            if (Options.DeviceId != null)
            {
                SystemInfo.deviceUniqueIdentifier = Options.DeviceId;
            }
            GameMaster.localWebServerPort = Options.Port;

            SceneManager.sceneBuilders.Clear();
            SceneManager.sceneNames.Clear();
            AddScene((int)SceneIndex.Boot, "Boot", BuildBootScene);
            AddScene((int)SceneIndex.Menu, "Menu", BuildMenuScene);
            AddBattleScenes();
            SceneManager.LoadScene((int)SceneIndex.Boot);
        }

        /// <summary>
        /// Ends this instance: lets the queued web requests still in flight come back (so the next
        /// instance in this process starts with an empty request queue), then clears the engine.
        /// </summary>
        public void Stop()
        {
            TickUntil(() => Game == null || Game.OutstandingQueuedRequests <= 0, 10f);
            EngineLoop.Reset();
        }

        static void AddScene(int index, string name, Action builder)
        {
            SceneManager.sceneBuilders[index] = builder;
            SceneManager.sceneNames[index] = name;
        }

        /// <summary>One frame of the given length (Step by default).</summary>
        public void Tick(float seconds = Step)
        {
            EngineLoop.Tick(seconds);
        }

        /// <summary>Ticks frames of the given length (Step by default) until done() holds; false when timeoutSeconds of real time pass first.</summary>
        public bool TickUntil(Func<bool> done, float timeoutSeconds = 20f, float step = Step)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                if (done()) return true;
                if (clock.Elapsed.TotalSeconds > timeoutSeconds) return false;
                Tick(step);
                // Lets the web and socket threads run between frames.
                Thread.Sleep(1);
            }
        }

        /// <summary>Ticks frames of the given length (Step by default) for the given game seconds.</summary>
        public void TickFor(float seconds, float step = Step)
        {
            for (float t = 0f; t < seconds; t += step)
            {
                Tick(step);
                Thread.Sleep(1);
            }
        }

        #region Boot scene

        /// <summary>
        /// Boot scene (SceneIndex.Boot): GameMaster with its PlayerModelCoordinator, the persistent
        /// singletons (splash, network overlay, social, publisher SDK wrapper), the boot error canvas,
        /// the splash animation and LocalRulesLoader with the rules files as its TextAssets.
        /// </summary>
        void BuildBootScene()
        {
            GameMaster gm = NewGameMaster();

            new GameObject("SplashLoadingUI").AddComponent<SplashLoadingUI>();
            new GameObject("SplashAnimation").AddComponent<SplashAnimation>();
            new GameObject("BootErrorCanvas").AddComponent<BootErrorCanvas>();
            new GameObject("NetworkIssueDisplay").AddComponent<NetworkIssueDisplay>();
            new GameObject("SocialManager").AddComponent<SocialManager>();
            new GameObject("TPWrapper").AddComponent<TPWrapper>();

            LocalRulesLoader rules = new GameObject("LocalRulesLoader").AddComponent<LocalRulesLoader>();
            string data = Options.DataDir ?? FindDataDir();
            if (data != null)
            {
                rules.localMetaRulesJson = new TextAsset(File.ReadAllText(Path.Combine(data, "metarules.json")));
                rules.localBattleRulesJson = new TextAsset(File.ReadAllText(Path.Combine(data, "battlerules.json")));
                rules.localChallengeRulesJson = new TextAsset(File.ReadAllText(Path.Combine(data, "challengerules.json")));
            }
            if (Options.Offline)
            {
                BuildOfflineScene(gm);
            }
        }

        /// <summary>A GameMaster object with its PlayerModelCoordinator, as both the boot and the menu scene hold one.</summary>
        GameMaster NewGameMaster()
        {
            GameObject go = new GameObject("GameMaster");
            GameMaster gm = go.AddComponent<GameMaster>();
            gm.pmc = go.AddComponent<PlayerModelCoordinator>();
            gm.useLocalWebServer = true;
            gm.offlineMode = Options.Offline;
            return gm;
        }

        /// <summary>The data folder of the repository, found upward from the working folder or the program.</summary>
        public static string FindDataDir()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "data");
                    if (File.Exists(Path.Combine(candidate, "metarules.json"))) return candidate;
                }
            }
            return null;
        }

        #endregion

        #region Menu scene

        /// <summary>
        /// Menu scene (SceneIndex.Menu, loaded Single at boot): a GameMaster copy whose coordinator
        /// holds this scene's UIFactory (the copy hands it to the running GameMaster and goes), the
        /// UIFactory with the screen prefabs and the camera, the name box and the menu singletons.
        /// </summary>
        void BuildMenuScene()
        {
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();

            // The screens are made under the factory, on the menu's root canvas.
            UIFactory factory = new GameObject("UIFactory", typeof(Canvas)).AddComponent<UIFactory>();
            factory.gameCamera = camera;
            factory.mainMenuUI = MainMenuPrefab();
            factory.gameplayUI = GameplayPrefab();
            factory.tutorialUI = EngineLoop.CreatePrefab("TutorialUI", typeof(TutorialUI));
            // The scene leaves the factory's slots for the screens it makes empty; the engine gives
            // every empty reference a placeholder, so they are emptied again once it has.
            EngineLoop.Post(() =>
            {
                factory.instantiatedMainMenuUI = null;
                factory.instantiatedGameplayUI = null;
                factory.instantiatedTutorialUI = null;
            });

            GameMaster copy = NewGameMaster();
            copy.pmc.uiFactory = factory;

            LoginUI login = new GameObject("LoginUI").AddComponent<LoginUI>();
            login.disabler = Child(login.gameObject, "Disabler");
            login.disabler.SetActive(false);

            new GameObject("LoadingUI").AddComponent<LoadingUI>();
            MenuSounds(new GameObject("AudioManager").AddComponent<AudioManager>());
            FillArt(new GameObject("SpriteManager").AddComponent<SpriteManager>(), 72);
            new GameObject("NotificationManager").AddComponent<NotificationManager>();
            new GameObject("BattleTransitionUI").AddComponent<BattleTransitionUI>();
            OwnPopups(new GameObject("InfoPopupUI").AddComponent<InfoPopupUI>(), false);
            new GameObject("CardReleasePopup").AddComponent<CardReleasePopup>();
            OwnPopups(new GameObject("NotEnoughGemsPopup").AddComponent<NotEnoughGemsPopup>(), false);
            OwnPopups(new GameObject("PurchaseCoinsForGemsPopup").AddComponent<PurchaseCoinsForGemsPopup>(), false);
            new GameObject("GPGSUI").AddComponent<GPGSUI>();
            new GameObject("PlayerConnectNotificationUI").AddComponent<PlayerConnectNotificationUI>();
        }

        #endregion

    }
}
