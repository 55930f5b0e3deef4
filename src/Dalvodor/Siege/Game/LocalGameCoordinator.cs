/*
 * Runs a two-player battle on one device, with both players driving a single shared simulation.
 * StartBattle creates a side-by-side messenger and a random seed. InitializeGame then builds the
 * simulation context, the command forwarders and both gameplay UIs before loading kingdoms, and
 * Reinitialize seeds the random system and initializes the dealer and factories. Once kingdoms are
 * loaded, RunGates shows the start gates for a fixed real-time interval and then calls the base
 * StartBattle. OnBattleCompleted builds a reward payload for each player and hands each payload to
 * that player's gameplay UI.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Game
{
    public class LocalGameCoordinator : GameCoordinator
    {
        public UIFactory sceneUIFactory;
        public UIFactory player2UIFactory;
        public GameObject playerModelProvider;
        SideBySideNetworkMessenger sideBySideNetworkManager;
        public PlayerModelCoordinator pmcPlayer0;
        public PlayerModelCoordinator pmcPlayer1;

        public SiegeCameraControl[] sceneCameraControls;

        public bool showDebugUnitRadius;

        /// <summary>
        /// Chosen in StartBattle and reused by Reinitialize to seed the simulation's random system.
        /// </summary>
        uint gameSeed;

        LocalCommandForwarder player0CommandForwarder;
        LocalCommandForwarder player1CommandForwarder;
        GameplayUI player0GameUI;
        GameplayUI player1GameUI;

        public override void LeaveBattle() {

            SceneManager.LoadScene (sceneName);

        }

        /// <summary>
        /// Must run before Reinitialize, which reads the context created here.
        /// </summary>
        public void InitializeGame(INetworkMessenger networkMessenger, uint randomSeed)
        {
            // Create a new game
            gameSimulationContext = new GameSimulationContext();

            // Initialize the helper objects and share references
            gameSimulationContext.log = logObject.GetComponent<ILog>();
            gameSimulationContext.unitVisualizerFactory = unitVisualizerFactory.GetComponent<IUnitVisualizerFactory>();
            gameSimulationContext.projectileVisualizerFactory = projectileVisualizerFactory.GetComponent<IProjectileVisualizerFactory>();
            gameSimulationContext.spellVisualizerFactory = spellVisualizerFactory.GetComponent<ISpellVisualizerFactory>();
            gameSimulationContext.ruleset = GameMaster.instance.BattleRuleset;
            // Profile order fixes the player indices: pmcPlayer0 is player 0 and pmcPlayer1 is
            // player 1, matching the forwarder indices below.
            gameSimulationContext.playerProfiles = new PlayerProfile[]
            {
                pmcPlayer0.GetPlayerProfile(),
                pmcPlayer1.GetPlayerProfile()
            };

            // Initialize the game context
            gameSimulationContext.InitializeSimulationContext(networkMessenger,
                                                              1,
                                                              0,
                                                              randomSeed,
                                                              OnBattleCompleted,
                                                              OnShowPlayerEmote);

            // Both forwarders feed one merged queue, and each stamps its own player index, so the
            // single simulation receives commands from both local players.
            var mcq = new MergedCommandQueue();
            gameSimulationContext.commandQueue = mcq;
            player0CommandForwarder = new LocalCommandForwarder(gameSimulationContext, 0, mcq);
            player1CommandForwarder = new LocalCommandForwarder(gameSimulationContext, 1, mcq);

            // hide the ui 
            var UI = pmcPlayer0.mainMenu;
            UI.gameObject.SetActive(false);

            // Player 0's UI comes from sceneUIFactory and player 1's from player2UIFactory; each
            // is registered with the camera control of the same index.
            player0GameUI = sceneUIFactory.FactoryGameUI();
            player0GameUI.InitializeGameUI(player0CommandForwarder, sceneUIFactory.gameCamera, gameSimulationContext);
            sceneCameraControls[0].RegisterGameplayUI(player0GameUI);

            var vri = pmcPlayer0.mainMenu.victoryRewardUI;
            vri.Initialize(pmcPlayer0.player);
            player0GameUI.victoryRewardUI = vri;

            // hide the ui 
            var UI2 = pmcPlayer1.mainMenu;
            UI2.gameObject.SetActive(false);

            player1GameUI = player2UIFactory.FactoryGameUI();
            player1GameUI.InitializeGameUI(player1CommandForwarder, player2UIFactory.gameCamera, gameSimulationContext);
            sceneCameraControls[1].RegisterGameplayUI(player1GameUI);

            var vri2 = pmcPlayer1.mainMenu.victoryRewardUI;
            vri2.Initialize(pmcPlayer1.player);
            player1GameUI.victoryRewardUI = vri2;

            LoadKingdoms();
        }

        protected override void Update()
        {
            base.Update();
        }

        public override void StartBattle()
        {
            sideBySideNetworkManager = new SideBySideNetworkMessenger();
            // An int drawn from [int.MinValue, int.MaxValue) is reinterpreted as uint, so negative
            // draws wrap; -1 becomes 4294967295.
            gameSeed = (uint)UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            InitializeGame(sideBySideNetworkManager, gameSeed);
            // Runs after InitializeGame so that the random system and factories belong to the new
            // context.
            Reinitialize();
            pmcPlayer0.mainMenu.gameObject.SetActive(false);
            pmcPlayer1.mainMenu.gameObject.SetActive(false);
        }

        public override void OnBattleCompleted()
        {
            base.OnBattleCompleted();

            var chest = new ChestSlot();
            chest.Rarity = (int)ChestRarity.Silver;

            var p0pbr = new PlayerBattleRewardPayload
            {
                Player = pmcPlayer0.player,
                DestructionPoints = gameSimulationContext.playerDestructionPoints[0]
            };

            var p1pbr = new PlayerBattleRewardPayload
            {
                Player = pmcPlayer1.player,
                DestructionPoints = gameSimulationContext.playerDestructionPoints[1]
            };

            // Only the winner gets the silver chest, 10 victory points and 10 gold. If winner
            // names neither player, both payloads carry only destruction points.
            if (gameSimulationContext.winner == WinningPlayer.Player0)
            {
                p0pbr.Chest = chest;
                p0pbr.VictoryPoints = 10;
                p0pbr.GoldAward = 10;
            }
            else if (gameSimulationContext.winner == WinningPlayer.Player1)
            {
                p1pbr.Chest = chest;
                p1pbr.VictoryPoints = 10;
                p1pbr.GoldAward = 10;
            }

            // The elapsed time is frames divided by frames per second, so 3600 frames at 20 per
            // second gives 180 seconds. Both EndGame calls reach their UIs through
            // sceneUIFactory's camera controls.
            sceneUIFactory.siegeCameraControl[0].gameplayUI.EndGame (
                gameSimulationContext,
                gameSimulationContext.winner == WinningPlayer.Player0,
                (float)gameSimulationContext.lockstepSimulation.SimulationFrame / (float)gameSimulationContext.lockstepSimulation.SimulationFramesPerSecond,
                p0pbr
            );

            sceneUIFactory.siegeCameraControl[1].gameplayUI.EndGame (
                gameSimulationContext,
                gameSimulationContext.winner == WinningPlayer.Player1,
                (float)gameSimulationContext.lockstepSimulation.SimulationFrame / (float)gameSimulationContext.lockstepSimulation.SimulationFramesPerSecond,
                p1pbr
            );

            // Called only after both EndGame calls have received the results.
            sceneUIFactory.siegeCameraControl[0].gameplayUI.OnContextRemoved();
            sceneUIFactory.siegeCameraControl[1].gameplayUI.OnContextRemoved();

        }

        void Reinitialize()
        {
            gameSimulationContext.randomSystem.init_genrand(gameSeed);
            gameSimulationContext.deckDealer.Initialize(gameSimulationContext);
            gameSimulationContext.unitFactory.Initialize(gameSimulationContext);
            gameSimulationContext.projectileFactory.Initialize(gameSimulationContext);
            gameSimulationContext.cardFactory.Initialize(gameSimulationContext);
        }

        public override void AddAllCards()
        {
            pmcPlayer0.AddAllCards();
            pmcPlayer1.AddAllCards();
        }

        public void ResetPlayers()
        {
            ResetPlayerCards(pmcPlayer0);
            ResetPlayerCards(pmcPlayer1);
        }

        /// <summary>
        /// Grants all cards, then replaces the decks with three identical decks built from the meta
        /// ruleset's starting hand, and finally refreshes the player.
        /// </summary>
        void ResetPlayerCards(PlayerModelCoordinator pmc)
        {
            pmc.AddAllCards();

            var msr = GameMaster.instance.MetaRuleset;
            var decks = new System.Collections.Generic.List<Deck>();
            for (int i = 0; i < 3; i++)
            {
                // ToArray gives each deck its own arrays, so changing one deck's card arrays
                // leaves the other two untouched.
                var deck = new Deck
                {
                    SpellCards = msr.StartingHand.SpellCards.ToArray(),
                    TroopCards = msr.StartingHand.TroopCards.ToArray()
                };
                decks.Add(deck);
            }

            pmc.player.Decks = decks;

            pmc.RefreshRemotePlayer(pmc.player, true);
        }

        public override void KingdomsLoaded()
        {
            base.KingdomsLoaded();

            // The gates start only after kingdoms have loaded.
            StartCoroutine(RunGates());
        }

        IEnumerator RunGates()
        {
            player0GameUI.StartGameGates();
            player1GameUI.StartGameGates();

            // WaitForSecondsRealtime ignores Time.timeScale, so the gates stay up for 4.8 seconds
            // of wall time even if the game is slowed or paused.
            yield return new WaitForSecondsRealtime(4.8f);

            player0GameUI.RemoveGameGates();
            player1GameUI.RemoveGameGates();

            // Calls the base StartBattle, not this class's override, so the context built in
            // InitializeGame is not rebuilt.
            base.StartBattle();
        }
    }
}
