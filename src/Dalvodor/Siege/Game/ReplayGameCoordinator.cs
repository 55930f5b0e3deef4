/*
 * Plays back a recorded battle through the lockstep simulation instead of a live match.
 * SetupReplay stores the log and the starting viewpoint statically. Start makes sure the log's
 * battle ruleset is loaded, InitializeGame builds the simulation context, and once kingdoms load
 * the gates run before the base battle start. Each Update feeds the simulation the logged actions,
 * connection changes and emotes for the current turn, and the match ends after the last logged
 * frame. The viewer can flip between both players' viewpoints mid-replay.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ReplayGameCoordinator : GameCoordinator, INetworkMessenger, IHashContributor
    {
        /// <summary>
        /// These are static, so SetupReplay can fill them before the coordinator exists; Start
        /// reads battleLog, so SetupReplay must run first.
        /// </summary>
        static BattleLog battleLog;
        static int viewpointPlayerIndex;

        /// <summary>
        /// Null until a replay log has been set up.
        /// </summary>
        public static PlayerProfile[] playerProfiles { get { return battleLog == null ? null : battleLog.header.players; } }
        public string MatchGUID {  get { return battleLog.header.matchGUID; } }

        /// <summary>
        /// Holds the next lockstep turn to feed, plus cursors into the log's three event lists;
        /// each cursor only moves forward.
        /// </summary>
        int currentCommandLockstepTurnId;
        int lockstepFrameActionIndex;
        int playerEventFrameActionIndex;
        int playerEmoteIndex;

        public SiegeCameraControl[] sceneCameraControls;

        NullCommandForwarder playerCommandForwarder;
        BattleRuleset replayRuleset;

        /// <summary>
        /// Starts as viewpointPlayerIndex and is flipped by ChangeViewpointPlayer, while the static
        /// field keeps the original choice.
        /// </summary>
        int currentViewpointPlayerIndex;
        /// <summary>
        /// The AtLeastOnce flags gate reconnect notices, while the IsDisconnected flags track each
        /// player's current state.
        /// </summary>
        bool p0DisconnectedAtLeastOnce;
        bool p1DisconnectedAtLeastOnce;
        bool player0IsDisconnected;
        bool player1IsDisconnected;
        
        public static void SetupReplay(BattleLog battleLog, int playerViewpoint)
        {
            ReplayGameCoordinator.battleLog = battleLog;
            ReplayGameCoordinator.viewpointPlayerIndex = playerViewpoint;
        }

        IEnumerator Start()
        {
            // Waits one frame before reading GameMaster's ruleset.
            yield return null;

            currentViewpointPlayerIndex = viewpointPlayerIndex;
            replayRuleset = GameMaster.instance.BattleRuleset;
            // A log recorded under another ruleset version first fetches that version; a log with
            // a matching version starts at once.
            if (battleLog.rulesetId != replayRuleset.RulesetVersion)
            {
                new LoadBattleRulesetWebRequest().Send(battleLog.rulesetId, StartAfterRulesLoaded);
            }
            else
            {
                StartBattle();
            }
        }

        private void StartAfterRulesLoaded(BattleRuleset ruleset)
        {
            ruleset.FillOutRuleStats();
            replayRuleset = ruleset;
            // If the fetched ruleset still does not match, the replay is abandoned with a
            // localized notice instead of being simulated under different rules.
            if (battleLog.rulesetId != replayRuleset.RulesetVersion)
            {
                if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
                {
                    GameMaster.instance.pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("ReplayUnavailable"), Color.white);
                }
                LeaveBattle();
            }
            else
            {
                StartBattle();
            }
        }

        public void InitializeGame()
        {
            p0DisconnectedAtLeastOnce = false;
            p1DisconnectedAtLeastOnce = false;
            player0IsDisconnected = false;
            player1IsDisconnected = false;

            if (localPlayerIndex == 0)
            {
                teamMaterialIndex = new int[] { 1, 0 };
            }
            else
            {
                teamMaterialIndex = new int[] { 0, 1 };
            }

            gameSimulationContext = new GameSimulationContext();
            gameSimulationContext.log = logObject.GetComponent<Dalvodor.Lockstep.Simulation.ILog>();
            gameSimulationContext.unitVisualizerFactory = unitVisualizerFactory.GetComponent<IUnitVisualizerFactory>();
            gameSimulationContext.projectileVisualizerFactory = projectileVisualizerFactory.GetComponent<IProjectileVisualizerFactory>();
            gameSimulationContext.spellVisualizerFactory = spellVisualizerFactory.GetComponent<ISpellVisualizerFactory>();
            gameSimulationContext.ruleset = replayRuleset;
            gameSimulationContext.playerProfiles = battleLog.header.players;

            // Uses two players and the logged game seed; the lockstep replay needs the recorded
            // match's seed to reproduce it.
            gameSimulationContext.InitializeSimulationContext(this, 2, 0, battleLog.gameSeed, OnBattleCompleted, OnShowPlayerEmote);
            // Mixes the match bracket and GUID into the simulation hash via ContributeToHash.
            gameSimulationContext.lockstepSimulation.ApplyHashContribution(this);

            gameSimulationContext.commandQueue = new MergedCommandQueue();
            
            playerCommandForwarder = new NullCommandForwarder(gameSimulationContext, localPlayerIndex);

            // Every camera gets the viewpoint index, but only active cameras get the gameplay UI
            // and the victory reward UI wired to the simulation.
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
            base.Update();

            if (gameSimulationContext != null && gameSimulationContext.gameRunning)
            {
                // Feeds each lockstep turn once, when the simulation's turn id reaches the next
                // unfed turn.
                if (currentCommandLockstepTurnId == gameSimulationContext.simulationManager.LockStepTurnID)
                {
                    // The log is read in order. An entry is consumed only when its frame number
                    // equals this turn, so entries must be sorted by frame and only one is taken
                    // per turn; for example, entries for frames 3 and 7 are consumed on turns 3
                    // and 7.
                    if (lockstepFrameActionIndex < battleLog.lockstepFrameActions.Count && battleLog.lockstepFrameActions[lockstepFrameActionIndex].lockstepFrameNumber == currentCommandLockstepTurnId)
                    {
                        ComboCommand lockstepFrameActions = new ComboCommand
                        {
                            gameActions = battleLog.lockstepFrameActions[lockstepFrameActionIndex].frameActions
                        };

                        // All logged actions for the turn arrive as one command attributed to
                        // index 0.
                        gameSimulationContext.simulationManager.OtherPlayerSentCommand(lockstepFrameActions, 0, currentCommandLockstepTurnId);
                        lockstepFrameActionIndex++;
                    }
                    else
                    {
                        // Turns with no logged actions still get an empty command, so the
                        // simulation has input for every turn.
                        ComboCommand lockstepFrameActions = new ComboCommand();
                        gameSimulationContext.simulationManager.OtherPlayerSentCommand(lockstepFrameActions, 0, currentCommandLockstepTurnId);
                    }

                    if (battleLog.playerConnectionEvents != null)
                    {
                        // Every connection event logged for this turn is consumed here, unlike
                        // actions, which take one entry per turn.
                        while (playerEventFrameActionIndex < battleLog.playerConnectionEvents.Count && (battleLog.playerConnectionEvents[playerEventFrameActionIndex].lockstepFrameNumber == currentCommandLockstepTurnId))
                        {
                            Debug.Log(
                                string.Format("Player event: player index {0}, disconnected {1}",
                                              battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex,
                                              battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect));

                            var reconnectUI = PlayerConnectNotificationUI.instance;
                            // A disconnect notice shows only when the disconnected player is the
                            // current viewpoint's opponent. A reconnect notice also requires that
                            // player to have disconnected earlier in the replay.
                            if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 0 && battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect)
                            {
                                p0DisconnectedAtLeastOnce = true;
                                player0IsDisconnected = true;
                                if (reconnectUI != null && currentViewpointPlayerIndex == 1)
                                {
                                    reconnectUI.OnOpponentDisconnect();
                                }
                            }
                            else if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 1 && battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect)
                            {
                                p1DisconnectedAtLeastOnce = true;
                                player1IsDisconnected = true;
                                if (reconnectUI != null && currentViewpointPlayerIndex == 0)
                                {
                                    reconnectUI.OnOpponentDisconnect();
                                }
                            }
                            else if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 0 && !battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect)
                            {
                                player0IsDisconnected = false;
                                if (reconnectUI != null && currentViewpointPlayerIndex == 1 && p0DisconnectedAtLeastOnce)
                                {
                                    reconnectUI.OnOpponentReconnect();
                                }
                            }
                            else if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 1 && !battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect)
                            {
                                player1IsDisconnected = false;
                                if (reconnectUI != null && currentViewpointPlayerIndex == 0 && p1DisconnectedAtLeastOnce)
                                {
                                    reconnectUI.OnOpponentReconnect();
                                }
                            }

                            playerEventFrameActionIndex++;
                        }
                    }

                    if (battleLog.playerEmoteEvents != null)
                    {
                        // Every emote logged for this turn is shown through the simulation
                        // context.
                        while (playerEmoteIndex < battleLog.playerEmoteEvents.Count && (battleLog.playerEmoteEvents[playerEmoteIndex].lockstepFrameNumber == currentCommandLockstepTurnId))
                        {
                            gameSimulationContext.ShowPlayerEmote(battleLog.playerEmoteEvents[playerEmoteIndex].playerIndex, battleLog.playerEmoteEvents[playerEmoteIndex].emoteIndex);

                            playerEmoteIndex++;
                        }
                    }

                    // After this increment, the next Update waits for the simulation to reach the
                    // following turn.
                    currentCommandLockstepTurnId++;
                }

                //match end
                if (gameSimulationContext.lockstepSimulation.SimulationFrame > battleLog.lastSimulationFrame)
                {
                    // Once the simulation passes the log's last frame, the match ends with the
                    // completion reason stored in the log header.
                    gameSimulationContext.EndGameSimulation(battleLog.header.completionReason);
                }
            }
        }

        public override void StartBattle()
        {
            // Only builds the game; the simulation itself starts later through base.StartBattle in
            // RunGates.
            InitializeGame();
        }

        public override void LeaveBattle()
        {
            GameMaster.instance.hideHealthBars = true;

            // The replay controls are turned off before the base class leaves the battle.
            ReplayControlUI.instance.DisableReplayControls();
            base.LeaveBattle();
        }

        public override void OnBattleCompleted()
        {
            base.OnBattleCompleted();

            // Destruction points are taken for the player currently being viewed, not the one
            // chosen at setup.
            PlayerBattleRewardPayload rewardPayload = new PlayerBattleRewardPayload
            {
                DestructionPoints = gameSimulationContext.playerDestructionPoints[currentViewpointPlayerIndex],
            };

            DisplayBattleCompleted(gameSimulationContext, rewardPayload);
        }

        public void DisplayBattleCompleted(GameSimulationContext context, PlayerBattleRewardPayload rewardPayload)
        {
            // A draw is never shown as a win. Duration is frames divided by frame rate; for
            // example, 3600 frames at 20 per second gives 180 seconds.
            bool playerWon = (currentViewpointPlayerIndex == 0 && context.winner == WinningPlayer.Player0) || (currentViewpointPlayerIndex == 1 && context.winner == WinningPlayer.Player1);
            sceneCameraControls[viewpointPlayerIndex].gameplayUI.EndGame(context, (context.winner == WinningPlayer.Draw) ? false : playerWon, (float)context.lockstepSimulation.SimulationFrame / context.lockstepSimulation.SimulationFramesPerSecond, rewardPayload);
        }

        public override void KingdomsLoaded()
        {
            base.KingdomsLoaded();
            // The gates run as a coroutine, so the replay controls activate before the gates
            // finish.
            StartCoroutine(RunGates());

            ReplayControlUI.instance.ActivateReplayControls();
        }

        IEnumerator RunGates()
        {
            GameplayUI gameplayUI = gameUI as GameplayUI;
            if (gameplayUI != null)
            {
                gameplayUI.StartGameGates();
                gameplayUI.UpdateManaUI();
            }
            // This is a real-time wait, so the 4.8 s gate display is not affected by
            // Time.timeScale.
            yield return new WaitForSecondsRealtime(4.8f);

            gameplayUI.RemoveGameGates();

            // Calls the base version directly, because the override would rerun InitializeGame.
            base.StartBattle();
        }

        public void ChangeViewpointPlayer()
        {
            // The UI is handed to the other camera before the index flips, since both indices here
            // are read from the old value.
            sceneCameraControls[1 - currentViewpointPlayerIndex].RegisterGameplayUI(sceneCameraControls[currentViewpointPlayerIndex].gameplayUI);
            // 1 - index maps 0 to 1 and 1 to 0. The forwarder, each camera and each active
            // camera's UI are then switched to the new index.
            currentViewpointPlayerIndex = 1 - currentViewpointPlayerIndex;

            playerCommandForwarder.ChangePlayerIndex(currentViewpointPlayerIndex);

            for (int i = 0; i < sceneCameraControls.Length; i++)
            {
                sceneCameraControls[i].AssignPlayerIndex(currentViewpointPlayerIndex);
                if (sceneCameraControls[i].gameObject.activeSelf)
                {
                    PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                    GameplayUI gameUI = pmc.gameplayUI;
                    // The old simulation context is released from the UI before the UI is
                    // initialized again.
                    gameUI.OnContextRemoved();

                    gameUI.InitializeGameUI(playerCommandForwarder, sceneCameraControls[i].theCamera, gameSimulationContext);
                    sceneCameraControls[i].RegisterGameplayUI(gameUI);

                    pmc.mainMenu.victoryRewardUI.Initialize(pmc.player);
                    gameUI.victoryRewardUI = pmc.mainMenu.victoryRewardUI;
                }
            }

            PlayerConnectNotificationUI reconnectUI = PlayerConnectNotificationUI.instance;
            if(reconnectUI != null)
            {
                // Old notice text is cleared and is shown again only if the new opponent is
                // disconnected right now.
                reconnectUI.ClearText();

                if(ViewpointOpponentIsDisconnected())
                {
                    reconnectUI.OnOpponentDisconnect();
                }
            }
        }

        private bool ViewpointOpponentIsDisconnected()
        {
            // p0Disc means viewpoint 0's opponent (player 1) is down, and p1Disc means the
            // reverse. For example, viewpoint 0 with player 1 currently disconnected returns true.
            bool p0Disc = p1DisconnectedAtLeastOnce && player1IsDisconnected;
            bool p1Disc = p0DisconnectedAtLeastOnce && player0IsDisconnected;

            return (currentViewpointPlayerIndex == 0 && p0Disc) ||
                   (currentViewpointPlayerIndex == 1 && p1Disc);
        }

        public override void OnShowPlayerEmote(int playerIndex, int emoteIndex)
        {
            base.OnShowPlayerEmote(playerIndex, emoteIndex);

            // The flag tells the UI whether the emote came from the viewed player or from the
            // opponent.
            sceneCameraControls[currentViewpointPlayerIndex].gameplayUI.ShowEmote(playerIndex == currentViewpointPlayerIndex, emoteIndex);
        }

        #region INetworkMessenger implementation

        public int localPlayerIndex
        {
            // Returns the viewpoint chosen at setup; ChangeViewpointPlayer does not change it.
            get { return viewpointPlayerIndex; }
        }

        /// <summary>
        /// The messaging calls do nothing during playback, so no network traffic is produced.
        /// </summary>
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
        }
        #endregion

        public ulong ContributeToHash(ulong hashValue)
        {
			// Folds the UTF-8 bytes of the bracket, then the GUID, into the running FNV hash. Byte
			// order matters, and both strings must be non-null because Encoding.GetBytes throws on
			// null.
			foreach (byte b in Encoding.UTF8.GetBytes(battleLog.header.matchBracket))
			{
				hashValue = FNVIncrementalHash.CalculateIncrementalHash (b, hashValue);
			}

			foreach (byte b in Encoding.UTF8.GetBytes(battleLog.header.matchGUID))
			{
				hashValue = FNVIncrementalHash.CalculateIncrementalHash (b, hashValue);
			}

			return hashValue;
        }
    }
}
