/*
 * Runs whole two-player battles headlessly and checks that the lockstep simulation is
 * deterministic and keeps its turn rules. TestBattle acts as the network messenger. It collects
 * the actions and hashes the simulation sends and feeds them back as each turn's command whenever
 * the manager blocks on lockstep. Its turns list can be replayed into a fresh battle. The tests
 * compare the hashes and winners of battles built from the same or a different seed, and also
 * drive the manager by hand to check turn length, hash comparison and catch-up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Xunit;

namespace Siege.Tests
{
    /// <summary>
    /// One two-player battle as GameSimulationContext joins it, on the rules in data/ and two
    /// trainer profiles (their decks and kingdoms). This object stands in for the relay: it collects
    /// the actions the players send and, whenever the simulation waits for a turn, hands them back
    /// as that turn's command. The game's headless replayer serves as log and visualizers.
    /// </summary>
    internal class TestBattle : INetworkMessenger
    {
        public GameSimulationContext context = new GameSimulationContext();
        public SiegeSimulationManager manager;
        /// <summary>
        /// Every command handed to the manager, in order, so an entry's index is its lockstep turn
        /// id; Run can replay this list into another battle.
        /// </summary>
        public List<List<GameAction>> turns = new List<List<GameAction>>();
        /// <summary>
        /// Hashes the local simulation sent for confirmation, in the order it sent them, one per
        /// confirmed turn.
        /// </summary>
        public List<ulong> sentTurnHashes = new List<ulong>();
        /// <summary>
        /// Actions sent since the last turn was handed over; Run swaps in a new list rather than
        /// clearing it, so a turn already recorded never changes.
        /// </summary>
        private List<GameAction> pendingActions = new List<GameAction>();

        public TestBattle(uint seed)
        {
            GameReplayer headless = new GameReplayer();
            context.log = headless;
            context.unitVisualizerFactory = headless;
            context.projectileVisualizerFactory = headless;
            context.spellVisualizerFactory = headless;
            context.ruleset = LoadRules<BattleRuleset>("battlerules.json");
            context.ruleset.FillOutRuleStats();
            MetaRuleset metaRules = LoadRules<MetaRuleset>("metarules.json");
            context.playerProfiles = new PlayerProfile[] { metaRules.TrainerProfiles[0], metaRules.TrainerProfiles[2] };
            // Passing this object as messenger routes the simulation's outgoing commands to
            // AskPlayersToConfirmCommand; the two callbacks do nothing.
            context.InitializeSimulationContext(this, 2, 0, seed, () => { }, (player, emote) => { });
            context.CreateCastlesAndTowers();
            manager = (SiegeSimulationManager)context.simulationManager;
        }

        /// <summary>
        /// A BotSmartyPants for each side, acting through the relay forwarder after every frame.
        /// </summary>
        public void AddBots()
        {
            for (int playerIndex = 0; playerIndex < 2; playerIndex++)
            {
                RelayCommandForwarder forwarder = new RelayCommandForwarder();
                forwarder.Initialize(context, playerIndex);
                // Each pass wraps the current lockstepSimulation, so player 1's bot wrapper ends
                // up around player 0's, which wraps the original.
                context.lockstepSimulation = new BotLockstepSimulation(context.lockstepSimulation, new BotSmartyPants(context, forwarder));
            }
        }

        /// <summary>
        /// Runs 50 ms steps until the battle ends or maxFrames. Each turn gets the next of
        /// recordedTurns if given (empty ones once they run out), else the actions sent since the
        /// last turn.
        /// </summary>
        public void Run(List<List<GameAction>> recordedTurns, long maxFrames)
        {
            if (!context.gameRunning)
            {
                context.StartGame();
            }
            while (context.gameRunning && context.lockstepSimulation.SimulationFrame < maxFrames)
            {
                if (manager.blockedOnLockstep)
                {
                    List<GameAction> actions = pendingActions;
                    pendingActions = new List<GameAction>();
                    if (recordedTurns != null)
                    {
                        // While replaying, actions sent live are dropped; turns.Count is the next
                        // turn's index, so after 5 turns recordedTurns[5] is used.
                        actions = turns.Count < recordedTurns.Count ? recordedTurns[turns.Count] : new List<GameAction>();
                    }
                    turns.Add(actions);
                    // The id turns.Count - 1 is the index of the entry just added; the copy keeps
                    // the manager's list apart from the recorded one.
                    manager.OtherPlayerSentCommand(new ComboCommand { gameActions = new List<GameAction>(actions) }, 0, turns.Count - 1);
                }
                // Each step feeds 50 ms; the loop stops at maxFrames even if the battle is still
                // running.
                manager.ProcessElapsedTime(50);
            }
        }

        public Unit Spawn(int playerIndex, UnitId unitId, long x, long y)
        {
            return context.unitFactory.SpawnUnitOnFieldUnrestricted(playerIndex, (int)unitId, new Vector2Fixed(x, y));
        }

        private static T LoadRules<T>(string fileName, [CallerFilePath] string sourcePath = "")
        {
            // CallerFilePath makes the path relative to this source file, so data/ is found beside
            // tests/ whatever the working directory.
            string dataPath = Path.Combine(Path.GetDirectoryName(sourcePath), "..", "data", fileName);
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(dataPath));
        }

        public int localPlayerIndex { get { return 0; } }

        public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
        {
            // Player actions are queued for the next turn, hash commands are recorded, and any
            // other command type is ignored.
            PlayerActionCommand actionCommand = command as PlayerActionCommand;
            if (actionCommand != null)
            {
                pendingActions.Add(actionCommand.gameAction);
            }
            HashValueCommand hashCommand = command as HashValueCommand;
            if (hashCommand != null)
            {
                sentTurnHashes.Add(hashCommand.simulationHashValue);
            }
        }

        public void NotifyPlayersOfConfirmation(int lockStepTurnID) { }
        public void SendEmoteMessage(int lockstepTurnID, int emoteID) { }
        public void SendGamePreparedMessage() { }
    }

    public class BattleSimulationTests
    {
        [Fact]
        public void BotBattleEndsWithAWinnerAndItsCommandsReplayToTheSameHash()
        {
            TestBattle live = new TestBattle(12345);
            live.AddBots();
            live.Run(null, 6000);

            Assert.True(live.context.gameComplete);
            Assert.Equal(BattleCompletedReason.GameComplete, live.context.gameCompletedReason);
            int[] points = live.context.playerDestructionPoints;
            // The winner is derived from destruction points, e.g. 3 against 1 gives Player0, and
            // equal points give Draw.
            WinningPlayer expected = points[0] > points[1] ? WinningPlayer.Player0 : (points[0] < points[1] ? WinningPlayer.Player1 : WinningPlayer.Draw);
            Assert.Equal(expected, live.context.winner);
            Assert.Contains(live.turns, turn => turn.Count > 0);

            TestBattle sameSeed = new TestBattle(12345);
            // Replaying the recorded turns on the same seed must give the same hash for every
            // frame, not just the same end.
            sameSeed.Run(live.turns, 6000);
            Assert.Equal(live.manager.simulationFrameHashes, sameSeed.manager.simulationFrameHashes);
            Assert.Equal(live.context.winner, sameSeed.context.winner);

            TestBattle otherSeed = new TestBattle(54321);
            otherSeed.Run(live.turns, 6000);
            // The same commands on another seed must end on a different hash, so the seed really
            // shapes the simulation.
            Assert.NotEqual(live.context.lockstepSimulation.frameHashValue, otherSeed.context.lockstepSimulation.frameHashValue);
        }

        [Fact]
        public void TurnsRunEightFramesOnceTheirCommandArrivesAndAHashMismatchIsABadState()
        {
            TestBattle battle = new TestBattle(7);
            battle.context.StartGame();

            // With no command for turn 0, time passes but no frame runs and the manager stays
            // blocked.
            battle.manager.ProcessElapsedTime(500);
            Assert.Equal(0, battle.context.lockstepSimulation.SimulationFrame);
            Assert.True(battle.manager.blockedOnLockstep);

            battle.manager.OtherPlayerSentCommand(new ComboCommand(), 0, 0);
            // Once turn 0's command arrives, even 1000 ms runs only that turn's 8 frames, then
            // blocks again at turn 1 after sending one hash.
            battle.manager.ProcessElapsedTime(1000);
            Assert.Equal(8, battle.context.lockstepSimulation.SimulationFrame);
            Assert.Equal(1, battle.manager.LockStepTurnID);
            Assert.Equal(new List<ulong> { battle.context.lockstepSimulation.frameHashValue }, battle.sentTurnHashes);

            // An echoed matching hash from player 1 for turn 0 leaves the state good.
            battle.manager.OtherPlayerSentCommand(new HashValueCommand { simulationHashValue = battle.sentTurnHashes[0] }, 1, 0);
            Assert.False(battle.manager.badStateDetected);
            battle.manager.OtherPlayerSentCommand(new ComboCommand(), 0, 1);
            battle.manager.ProcessElapsedTime(400);
            // A hash off by one for turn 1 is flagged as a bad state.
            battle.manager.OtherPlayerSentCommand(new HashValueCommand { simulationHashValue = battle.sentTurnHashes[1] + 1 }, 1, 1);
            Assert.True(battle.manager.badStateDetected);
        }

        [Fact]
        public void CatchingUpRunsEveryBufferedTurnAtOnce()
        {
            TestBattle battle = new TestBattle(7);
            battle.context.StartGame();
            // The three buffered turns run in a single zero-time step: 3 turns × 8 frames = 24
            // frames, with one hash recorded per frame.
            battle.manager.CatchUpToLockstepTurn(3);
            for (int turn = 0; turn < 3; turn++)
            {
                battle.manager.OtherPlayerSentCommand(new ComboCommand(), 0, turn);
            }

            battle.manager.ProcessElapsedTime(0);

            Assert.Equal(24, battle.context.lockstepSimulation.SimulationFrame);
            Assert.Equal(24, battle.manager.simulationFrameHashes.Count);
        }
    }
}
