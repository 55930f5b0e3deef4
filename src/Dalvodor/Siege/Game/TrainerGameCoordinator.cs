using System.Collections;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Offline battle of the local player (index 0) against a bot (index 1): a trainer fight
    /// against BotSmartyPants, or one of the scripted tutorial matches against TutorialBot. The
    /// simulation runs on this device alone; both sides' actions go through one merged command
    /// queue, and the bot thinks after every simulated frame. Nothing is sent to a server except,
    /// after a won tutorial match, the step to the next tutorial.
    /// </summary>
    public class TrainerGameCoordinator : GameCoordinator, INetworkMessenger
    {
        private const int botPlayerIndex = 1;

        /// <summary>
        /// Static so that the setup calls can store the fight before the scene holding this
        /// component exists. Index 0 is the player and index 1 the trainer profile from the meta
        /// rules.
        /// </summary>
        public static PlayerProfile[] playerProfiles { get; private set; }

        /// <summary>
        /// -1 for a trainer fight; 0 or 1 for the first or second tutorial match.
        /// </summary>
        static int tutorialIndex = -1;

        public SiegeCameraControl[] sceneCameraControls;

        LocalCommandForwarder playerCommandForwarder;
        IBot bot;

        /// <summary>
        /// True while Update steps the simulation. The bot only acts inside a simulated frame, so
        /// an emote sent then is the bot's; any other comes from the player's emote button.
        /// </summary>
        bool simulatingFrames;

        public static void SetupTrainerFight(PlayerProfile player, int trainerIndex)
        {
            playerProfiles = new PlayerProfile[] { player, GameMaster.instance.MetaRuleset.TrainerProfiles[trainerIndex] };
            tutorialIndex = -1;
        }

        /// <summary>
        /// The tutorial opponent is the meta rules' tutorial profile at the same index.
        /// </summary>
        public static void SetupTutorialFight(PlayerProfile player, int tutorialIndex)
        {
            playerProfiles = new PlayerProfile[] { player, GameMaster.instance.MetaRuleset.TutorialProfiles[tutorialIndex] };
            TrainerGameCoordinator.tutorialIndex = tutorialIndex;
        }

        /// <summary>
        /// Null in a trainer fight.
        /// </summary>
        public TutorialBot GetTutorialBot()
        {
            return bot as TutorialBot;
        }

        /// <summary>
        /// Waits one frame before reading GameMaster.instance, so Start runs after every other
        /// Awake and Start in the scene.
        /// </summary>
        IEnumerator Start()
        {
            yield return null;

            InitializeGame();
        }

        public void InitializeGame()
        {
            // The player sees their own side in the blue team material, as in online battles.
            teamMaterialIndex = new int[] { 1, 0 };

            gameSimulationContext = new GameSimulationContext();
            gameSimulationContext.log = logObject.GetComponent<ILog>();
            gameSimulationContext.unitVisualizerFactory = unitVisualizerFactory.GetComponent<IUnitVisualizerFactory>();
            gameSimulationContext.projectileVisualizerFactory = projectileVisualizerFactory.GetComponent<IProjectileVisualizerFactory>();
            gameSimulationContext.spellVisualizerFactory = spellVisualizerFactory.GetComponent<ISpellVisualizerFactory>();
            gameSimulationContext.ruleset = GameMaster.instance.BattleRuleset;
            gameSimulationContext.playerProfiles = playerProfiles;

            // One player on this device, so the side-by-side manager steps the simulation. The
            // upper bound of Range is exclusive, and negative seeds wrap to the upper half of uint.
            uint gameSeed = (uint)UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            gameSimulationContext.InitializeSimulationContext(this, 1, localPlayerIndex, gameSeed, OnBattleCompleted, OnShowPlayerEmote);

            MergedCommandQueue mergedQueue = new MergedCommandQueue();
            gameSimulationContext.commandQueue = mergedQueue;
            playerCommandForwarder = new LocalCommandForwarder(gameSimulationContext, localPlayerIndex, mergedQueue);
            LocalCommandForwarder botCommandForwarder = new LocalCommandForwarder(gameSimulationContext, botPlayerIndex, mergedQueue);

            // Built before the gameplay UI, because the tutorial bot rewrites the dealt hands.
            if (tutorialIndex >= 0)
            {
                bot = new TutorialBot(gameSimulationContext, botCommandForwarder, tutorialIndex);
            }
            else
            {
                bot = new BotSmartyPants(gameSimulationContext, botCommandForwarder);
            }
            gameSimulationContext.lockstepSimulation = new BotLockstepSimulation(gameSimulationContext.lockstepSimulation, bot);

            for (int i = 0; i < sceneCameraControls.Length; i++)
            {
                sceneCameraControls[i].AssignPlayerIndex(localPlayerIndex);
                if (sceneCameraControls[i].gameObject.activeSelf)
                {
                    PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                    GameplayUI gameUI = pmc.gameplayUI;

                    gameUI.InitializeGameUI(playerCommandForwarder, sceneCameraControls[i].theCamera, gameSimulationContext);
                    sceneCameraControls[i].RegisterGameplayUI(gameUI);

                    pmc.mainMenu.victoryRewardUI.Initialize(pmc.player);
                    gameUI.victoryRewardUI = pmc.mainMenu.victoryRewardUI;
                }
            }

            LoadKingdoms();

            GameMaster.instance.hideHealthBars = false;
        }

        protected override void Update()
        {
            simulatingFrames = true;
            base.Update();
            simulatingFrames = false;
        }

        public override void KingdomsLoaded()
        {
            base.KingdomsLoaded();

            // A tutorial match is left through the tutorial's own controls.
            if (tutorialIndex < 0)
            {
                TrainerControlUI.instance.ActivateTrainerControls();
            }

            StartCoroutine(RunGates());
        }

        /// <summary>
        /// Keeps the opening gates on screen for 4.8 real seconds, so game time scaling does not
        /// change it, before the battle starts.
        /// </summary>
        IEnumerator RunGates()
        {
            GameplayUI gameplayUI = gameUI as GameplayUI;
            gameplayUI.StartGameGates();
            gameplayUI.UpdateManaUI();

            yield return new WaitForSecondsRealtime(4.8f);

            gameplayUI.RemoveGameGates();

            StartBattle();
        }

        /// <summary>
        /// No rewards are given for a fight against the bot, so the end screen gets only the
        /// towers the player destroyed; in a tutorial match the end screen puts in the tutorial
        /// rewards itself.
        /// </summary>
        public override void OnBattleCompleted()
        {
            base.OnBattleCompleted();

            PlayerBattleRewardPayload rewardPayload = new PlayerBattleRewardPayload
            {
                DestructionPoints = gameSimulationContext.playerDestructionPoints[localPlayerIndex]
            };

            GameMaster.instance.pmc.gameplayUI.EndGame(gameSimulationContext, gameSimulationContext.winner == WinningPlayer.Player0, (float)gameSimulationContext.lockstepSimulation.SimulationFrame / gameSimulationContext.lockstepSimulation.SimulationFramesPerSecond, rewardPayload);
        }

        /// <summary>
        /// Leaving a finished tutorial match moves the tutorial on when the player won: the first
        /// match leads to the first menu walkthrough and the second match to the second one. This
        /// runs before the menu comes back, so the menu starts the walkthrough instead of the same
        /// match again. A lost second match is played again with a word of encouragement.
        /// </summary>
        public override void LeaveBattle()
        {
            GameMaster.instance.hideHealthBars = true;
            TrainerControlUI.instance.DisableTrainerControls();

            if (tutorialIndex >= 0 && gameSimulationContext != null && gameSimulationContext.gameComplete)
            {
                if (gameSimulationContext.winner == WinningPlayer.Player0)
                {
                    Tutorial nextTutorial = tutorialIndex == 0 ? Tutorial.TutorialFirstMetagame : Tutorial.TutorialSecondMetagame;
                    TutorialUI.activeTutorial = nextTutorial;
                    new UpdateTutorialWebRequest().Send(nextTutorial, 0);
                }
                else if (tutorialIndex == 1)
                {
                    TutorialUI.lostSecondTutorial = true;
                }
            }

            base.LeaveBattle();
        }

        /// <summary>
        /// Every emote reaches the bot, which ignores its own. The bot's emotes are shown to the
        /// player; the player's own are already shown by the emote button.
        /// </summary>
        public override void OnShowPlayerEmote(int playerIndex, int emoteIndex)
        {
            base.OnShowPlayerEmote(playerIndex, emoteIndex);

            bot.EmoteReceived(playerIndex, emoteIndex);
            if (playerIndex != localPlayerIndex)
            {
                GameMaster.instance.pmc.gameplayUI.ShowEmote(false, emoteIndex);
            }
        }

        #region INetworkMessenger implementation

        public int localPlayerIndex
        {
            get { return 0; }
        }

        public void SendGamePreparedMessage()
        {
        }

        public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
        {
        }

        public void NotifyPlayersOfConfirmation(int lockStepTurnID)
        {
        }

        public void SendEmoteMessage(int lockStepTurnID, int emoteIndex)
        {
            gameSimulationContext.ShowPlayerEmote(simulatingFrames ? botPlayerIndex : localPlayerIndex, emoteIndex);
        }
        #endregion
    }
}
