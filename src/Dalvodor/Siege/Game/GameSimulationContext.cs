/*
 * Builds and owns the whole state of one battle. InitializeSimulationContext creates the lockstep
 * simulation, a simulation manager chosen by player count, the spatial partition, the avoidance
 * settings and each game subsystem. It passes itself to every one of them, so they all share this
 * object as their hub. The caller must set ruleset and both playerProfiles first, then call
 * CreateCastlesAndTowers and StartGame. During play, TowerDestroyed and CastleDestroyed feed
 * playerDestructionPoints, and EndGameSimulation picks the winner, pauses the manager and raises
 * OnBattleCompleted, while GetCompletionInfo packages that outcome.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class GameSimulationContext : SimulationContext, IHashContributor
    {
        /// <summary>
        /// Indexed by player, 0 or 1. Both entries must be filled before initialization, because
        /// each player's CurrentKingdom picks that player's bonus handler.
        /// </summary>
        public PlayerProfile[] playerProfiles = new PlayerProfile[2];
        public AvoidanceAgentParameters avoidanceAgentParameters;
        public ManaManager manaManager;
        public UnitBounds unitBounds;
        public RandomSystem randomSystem;
        public DeckDealer deckDealer;
        public GameActionExecutor gameActionExecutor;
        public UnitTracker unitTracker;
        public UnitFactory unitFactory;
        public IUnitVisualizerFactory unitVisualizerFactory;
        public ProjectileFactory projectileFactory;
        public IProjectileVisualizerFactory projectileVisualizerFactory;
        public CardFactory cardFactory;
        public ISpellVisualizerFactory spellVisualizerFactory;
        public BattleRuleset ruleset;
        public TargetSearchLimiter targetSearchLimiter;
        /// <summary>
        /// Points each player earned by destroying the other's buildings: one per tower, and set
        /// straight to 3 when the enemy castle falls. A side reaching 3 ends the game.
        /// </summary>
        public int[] playerDestructionPoints = new int[2];
        /// <summary>
        /// Frames between a client command and the frame it targets. It is
        /// ClientCommandFutureTarget divided by the 50 ms frame length and truncated, so 400 gives
        /// 8.
        /// </summary>
        public long gameActionFrameOffset { get; private set; }
        public WinningPlayer winner;
        public bool gameComplete { get; private set; }
        public BattleCompletedReason gameCompletedReason { get; private set; }
        public bool gameRunning { get; private set; }
        /// <summary>
        /// Towers still standing per side. CreateCastlesAndTowers sets it to 2, TowerDestroyed
        /// decrements it, and the new count indexes the mana boost table.
        /// </summary>
        public int blueTowerCount { get; private set; }
        public int redTowerCount { get; private set; }
        public GameTimeFrameHandler gameTimeFrameHandler;
        public KingdomBonusFrameHandler[] kingdomBonusFrameHandlers;
        public IDebugGraph debugGraph;

        public Action OnBattleCompleted;
        public Action<int,int> OnShowPlayerEmote;

        /// <summary>
        /// Player 0's buildings are the red ones and player 1's the blue ones, matching the owner
        /// index CreateCastlesAndTowers passes when spawning.
        /// </summary>
        public Unit redCastleUnit;
        public Unit blueCastleUnit;
        public Unit redForeTowerUnit;
        public Unit redBackTowerUnit;
        public Unit blueForeTowerUnit;
        public Unit blueBackTowerUnit;
        private List<NavigationBlocker> navigationBlockers = new List<NavigationBlocker>();

        /// <summary>
        /// Adds the random generator's state to the simulation hash; it is created and registered
        /// during initialization.
        /// </summary>
        private FrameHashAddition frameHashAddition;

        /// <summary>
        /// Must run once, before CreateCastlesAndTowers, with ruleset and playerProfiles already
        /// set, since the parameter blocks and several subsystems read them. The lockstep
        /// simulation is created before the manager because the manager's initialization writes
        /// frame settings into it.
        /// </summary>
        public void InitializeSimulationContext(INetworkMessenger networkMessenger, int playerCount, int playerIndex, uint randomSeed, Action battleCompletedAction, Action<int, int> showPlayerEmoteAction) {
            // A no-op graph stands in when none was supplied, so later code can use debugGraph
            // without a null check.
            if(debugGraph == null) {
                debugGraph = new NullDebugGraph();
            }
            OnBattleCompleted = battleCompletedAction;
            OnShowPlayerEmote = showPlayerEmoteAction;
            lockstepSimulation = new LockstepSimulation();
            this.networkMessenger = networkMessenger;
            // Two players use SiegeSimulationManager. Any other count goes to
            // SideBySideSimulationManager, which throws unless the count is 1.
            if(playerCount == 2) {
                // Eight frames of 50 ms make each lockstep turn last 400 ms.
                SimulationManagerParameters simulationManagerParams = new SimulationManagerParameters {
                    GameFrameTurnLength = 50, //= 50 miliseconds
                    GameFramesPerLockstepTurn = 8,

                    GameFramesPerSecond = 20
                };
                gameActionFrameOffset = ruleset.MatchRuleset.ClientCommandFutureTarget / simulationManagerParams.GameFrameTurnLength;

                simulationManager = new SiegeSimulationManager();
                simulationManager.InitializeSimulationManager(simulationManagerParams, this, playerCount, playerIndex);
            }
            else {
                // Single-player timing: 4 frames of 50 ms give the 200 ms turn, which matches 5
                // turns per second.
                SimulationManagerParameters simulationManagerParams = new SimulationManagerParameters {
                    LockstepTurnLength = 200,
                    GameFrameTurnLength = 50, //= 50 miliseconds
                    GameFramesPerLockstepTurn = 4,
                    LockstepsPerSecond = 5,
                    GameFramesPerSecond = 20,
                    adjustFrameRate = false
                };
                gameActionFrameOffset = ruleset.MatchRuleset.ClientCommandFutureTarget / simulationManagerParams.GameFrameTurnLength;

                simulationManager = new SideBySideSimulationManager();
                simulationManager.InitializeSimulationManager(simulationManagerParams, this, playerCount, playerIndex);
            }

            // A grid of 10 by 80 boxes, each 2000 units wide, covers 20000 by 160000 units, and
            // each coordinate offset is half of that extent.
            SpatialPartitionParameters spatialPartitionParams = new SpatialPartitionParameters {
                boxDimension = 2000,
                boxesPerRow = 10,
                boxesPerColumn = 80,
                xCoordinateOffset = 10000,
                yCoordinateOffset = 80000,
                maximumSmallObjectRadius = 1000,
                minimumHugeObjectRadius = 4000,
                doDistanceCheckForNeighbors = true
            };

            spatialPartition = new SpatialPartition();
            spatialPartition.InitializePartition(spatialPartitionParams, lockstepSimulation);

            // Built before any NavigationBlocker, since each blocker creates its avoidance agent
            // from these parameters.
            avoidanceAgentParameters = new AvoidanceAgentParameters {
                neighborList = new List<KeyValuePair<long, AvoidanceAgent>>(),
                orcaLines = new List<Line>(),
                program3Lines = new List<Line>(),
                maxNeighbors = 10,
                timeHorizonFixed = 10000,
                neighborDistSquaredFixed = 1000,
                lowerPriorityContribution = 900,
                higherPriorityContribution = 100,
            };

            // Each subsystem receives this context in Initialize. ManaManager and
            // GameTimeFrameHandler read ruleset there and register with lockstepSimulation, so
            // both must already exist.
            manaManager = new ManaManager();
            manaManager.Initialize(this);

            unitBounds = new UnitBounds();
           unitBounds.Initialize(this);

            // Seeded from randomSeed, so runs given the same seed draw the same sequence of
            // numbers.
            randomSystem = new RandomSystem();
            randomSystem.init_genrand(randomSeed);

            deckDealer = new DeckDealer();
            deckDealer.Initialize(this);

            gameActionExecutor = new GameActionExecutor();
            gameActionExecutor.Initialize(this);

            unitTracker = new UnitTracker();
            unitTracker.Initialize(this);

            unitFactory = new UnitFactory();
            unitFactory.Initialize(this);

            projectileFactory = new ProjectileFactory();
            projectileFactory.Initialize(this);

            cardFactory = new CardFactory();
            cardFactory.Initialize(this);

            targetSearchLimiter = new TargetSearchLimiter();
            targetSearchLimiter.Initialize(this);

            //Besides setting things up, this handler also adjusts the speed of units during the end game
            gameTimeFrameHandler = new GameTimeFrameHandler();
            gameTimeFrameHandler.Initialize(this);

            // This context and deckDealer go to ApplyHashContribution, while frameHashAddition is
            // registered as a lasting contributor. This context's own ContributeToHash returns the
            // value unchanged.
            lockstepSimulation.ApplyHashContribution(this);
            lockstepSimulation.ApplyHashContribution(deckDealer);
            frameHashAddition = new FrameHashAddition { context = this };
            lockstepSimulation.AddHashContributor(frameHashAddition);

            // One handler per player, chosen by that player's kingdom. An unlisted kingdom throws
            // and aborts initialization here.
            kingdomBonusFrameHandlers = new KingdomBonusFrameHandler[2];
            CreateKingdomBonusHandler(0);
            CreateKingdomBonusHandler(1);

            // Runs last, after the unit factory and every other subsystem exist.
            unitFactory.LoadRequiredUnits();
        }

        /// <summary>
        /// Maps the player's kingdom to a bonus handler type, initializes it with the kingdom and
        /// player index, and stores it at that player's slot.
        /// </summary>
        private void CreateKingdomBonusHandler(int playerIndex)
       {
           KingdomId playerKingdom = (KingdomId)playerProfiles[playerIndex].CurrentKingdom;
           KingdomBonusFrameHandler frameHandler = kingdomBonusFrameHandlers[playerIndex];
           switch(playerKingdom) {
               case KingdomId.AncientRuins :
                   frameHandler = new HealthBoostKingdomBonus();
                   break;
               case KingdomId.Desert :
                   frameHandler = new TowerAttackBoostKingdomBonus();
                   break;
               case KingdomId.Necropolis :
                   frameHandler = new ExtraManaKingdomBonus();
                   break;
               case KingdomId.Woodlands :
                   frameHandler = new SpeedBoostKingdomBonus();
                   break;
               case KingdomId.Volcano :
                   frameHandler = new WarriorAttackBoostKingdomBonus();
                   break;
               default:
                   throw new NotImplementedException($"Kingdom Bonus Handler for Kingdom {playerKingdom} not implemented");
           }
           frameHandler.Initialize(this, playerKingdom, playerIndex);
           kingdomBonusFrameHandlers[playerIndex] = frameHandler;
       }

        /// <summary>
        /// Spawns red buildings for player 0 and blue ones for player 1 at fixed positions from
        /// GameConstants. It then builds one NavigationBlocker per entry in
        /// navigationBlockerDetails.
        /// </summary>
        public void CreateCastlesAndTowers()
        {
            redCastleUnit = unitFactory.SpawnUnitOnFieldUnrestricted(0, ruleset.MatchRuleset.CastleUnit, GameConstants.redCastlePosition);
            redBackTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(0, ruleset.MatchRuleset.TowerUnit, GameConstants.redBackTowerPosition);
            redForeTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(0, ruleset.MatchRuleset.TowerUnit, GameConstants.redFrontTowerPosition);
            redTowerCount = 2;

            blueCastleUnit = unitFactory.SpawnUnitOnFieldUnrestricted(1, ruleset.MatchRuleset.CastleUnit, GameConstants.blueCastlePosition);
            blueBackTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(1, ruleset.MatchRuleset.TowerUnit, GameConstants.blueBackTowerPosition);
            blueForeTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(1, ruleset.MatchRuleset.TowerUnit, GameConstants.blueFrontTowerPosition);
            blueTowerCount = 2;

            // Each blocker adds itself to the simulation inside Initialize.
            for(int i=0;i<GameConstants.navigationBlockerDetails.Length;i++) {
                NavigationBlocker navigationBlocker = new NavigationBlocker();
                navigationBlocker.Initialize(this,GameConstants.navigationBlockerDetails[i].position,GameConstants.navigationBlockerDetails[i].radius);
                navigationBlockers.Add(navigationBlocker);
            }
        }

        /// <summary>
        /// Marks the game running, then tells the manager the players are ready; the single-player
        /// manager moves from waiting to running at that point.
        /// </summary>
        public void StartGame() {
            gameRunning = true;
            simulationManager.PlayersAreReady();
        }

        /// <summary>
        /// playerIndex is the player who lost the tower: the opponent gains one point, and the
        /// loser gets mana.
        /// </summary>
        public void TowerDestroyed(int playerIndex)
        {
            playerDestructionPoints[1-playerIndex]++;
            if(playerIndex == 0)
            {
                // The count drops before it indexes TowerDestroyedManaBoost, so the first loss
                // reads entry 1 and the second reads entry 0. The table therefore needs at least
                // two entries.
                redTowerCount--;
                //boost the mana of the player who lost the tower, based on # of remaining towers.
                manaManager.AddMana(playerIndex,ruleset.MatchRuleset.TowerDestroyedManaBoost[redTowerCount]);
            }
            else
            {
                blueTowerCount--;
                manaManager.AddMana(playerIndex,ruleset.MatchRuleset.TowerDestroyedManaBoost[blueTowerCount]);
            }
        }

        public void CastleDestroyed(int playerIndex)
        {
            // Sets the opponent's points straight to 3, whatever towers remain.
            // GameTimeFrameHandler.FrameEnd ends the game when either side has 3.
            playerDestructionPoints[1-playerIndex] = 3;
        }

        /// <summary>
        /// Elapsed game time from the frame count at 50 ms per frame; for example, frame 1200 gives
        /// 60 seconds. It is zero before the simulation exists, and the long multiply keeps large
        /// frame counts from overflowing.
        /// </summary>
        public TimeSpan GameTimeSpan
       {
           get {
               if (lockstepSimulation == null) {
                    return TimeSpan.Zero;
               }
               return TimeSpan.FromMilliseconds(lockstepSimulation.SimulationFrame * 50L);
           }
       }

       /// <summary>
       /// Only the GameComplete reason compares destruction points; every other reason records a
       /// draw. The outcome fields are written before OnBattleCompleted runs, so its handler can
       /// read them or call GetCompletionInfo.
       /// </summary>
       public void EndGameSimulation(BattleCompletedReason reason) {
            if(reason == BattleCompletedReason.GameComplete) {
                if(playerDestructionPoints[0] > playerDestructionPoints[1]) {
                    winner = WinningPlayer.Player0;
                }
                else if(playerDestructionPoints[0] < playerDestructionPoints[1]) {
                    winner = WinningPlayer.Player1;
                }
                else {
                    winner = WinningPlayer.Draw;
                }
            }
            else {
                winner = WinningPlayer.Draw;
            }
            gameCompletedReason = reason;
            gameRunning = false;
            gameComplete = true;
            // The manager is absent if initialization never ran.
            if(simulationManager != null) {
                simulationManager.PauseGame();
            }
            OnBattleCompleted();
       }

       public NetworkMessage.CompletionInfo GetCompletionInfo() {
           return new NetworkMessage.CompletionInfo {
               completedReason = gameCompletedReason,
               player0DestructionPoints = playerDestructionPoints[0],
               player1DestructionPoints = playerDestructionPoints[1],
               winner = winner
           };
       }

       public void ShowPlayerEmote(int playerIndex, int emoteIndex) {
            if(OnShowPlayerEmote != null) {
                OnShowPlayerEmote(playerIndex,emoteIndex);
            }
       }

        /// <summary>
        /// Returns the hash untouched; the random state reaches the hash through FrameHashAddition.
        /// </summary>
        public ulong ContributeToHash(ulong hashValue) {
            return hashValue;
        }

        /// <summary>
        /// Mixes the random generator's current state into the hash, so runs that drew a different
        /// number of random values produce different hashes.
        /// </summary>
        private class FrameHashAddition : IHashContributor {
            public GameSimulationContext context;

            public ulong ContributeToHash(ulong hashValue) {
                hashValue = FNVIncrementalHash.CalculateIncrementalHash((long)context.randomSystem.peek_state(), hashValue);

                return hashValue;
           }
       }

        /// <summary>
        /// Copies only the outcome fields and tower counts from another context; destruction
        /// points, mana and units are not copied.
        /// </summary>
        public void CopyStateFromRealContext(GameSimulationContext realContext) {
            winner = realContext.winner;
            gameCompletedReason = realContext.gameCompletedReason;
            gameComplete = realContext.gameComplete;
            gameRunning = realContext.gameRunning;
            blueTowerCount = realContext.blueTowerCount;
            redTowerCount = realContext.redTowerCount;
        }
    }
}
