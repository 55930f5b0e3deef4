using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Drives a two-player battle in lockstep. The game advances in turns of
    /// GameFramesPerLockstepTurn frames of GameFrameTurnLength ms (8 frames of 50 ms). A turn
    /// runs only once its command has arrived: the relay sends one merged command per turn, in
    /// order, after collecting both players' actions for it, and that command is processed right
    /// before the turn's frames. Until the next command is there the simulation is blocked. After
    /// each turn the frame hash is sent as a HashValueCommand for that turn; a hash reported by
    /// the other player for the same turn must match it, or the manager goes into BadState.
    /// </summary>
    public class SiegeSimulationManager : ISimulationManager
    {
        private enum SimulationState
        {
            Uninitialized,
            WaitingForStart,
            Running,
            BadState
        }

        private SimulationManagerParameters parameters;
        private GameSimulationContext context;
        private SiegeSimulationManager.SimulationState state;
        private Queue<LockstepCommand> turnCommands = new Queue<LockstepCommand>();
        private Dictionary<int, ulong> localTurnHashes = new Dictionary<int, ulong>();
        private Dictionary<int, ulong> otherPlayerTurnHashes = new Dictionary<int, ulong>();
        private long accumulatedMilliseconds;
        /// <summary>
        /// Frames of the current turn still to run; 0 means the next turn needs its command.
        /// </summary>
        private int turnFramesRemaining;
        private int catchUpLockstepTurn;

        /// <summary>
        /// The frame hash after every simulated frame, in frame order.
        /// </summary>
        public List<ulong> simulationFrameHashes = new List<ulong>();

        public bool badStateDetected
        {
            get { return (this.state == SiegeSimulationManager.SimulationState.BadState); }
        }

        public string badStateMessage { get; private set; }
        public int localPlayerIndex { get; private set; }
        /// <summary>
        /// The number of turns whose command has been taken, which is also the turn whose command
        /// is needed next.
        /// </summary>
        public int LockStepTurnID { get; private set; }
        public int numberOfPlayers { get; private set; }
        public bool paused { get; private set; }

        /// <summary>
        /// Frames that can run with the commands already received: the rest of the current turn
        /// plus a whole turn for each command waiting.
        /// </summary>
        public int simulationFramesCompletable
        {
            get { return this.turnFramesRemaining + this.turnCommands.Count * this.parameters.GameFramesPerLockstepTurn; }
        }

        /// <summary>
        /// True while a running game waits for the next turn's command, and always while paused.
        /// </summary>
        public bool blockedOnLockstep
        {
            get { return this.paused || (this.state == SimulationState.Running && this.simulationFramesCompletable == 0); }
        }

        public void InitializeSimulationManager(SimulationManagerParameters parameters, SimulationContext simulationContext, int numberOfPlayers, int localPlayerIndex)
        {
            this.parameters = parameters;
            this.context = simulationContext as GameSimulationContext;
            this.numberOfPlayers = numberOfPlayers;
            this.localPlayerIndex = localPlayerIndex;

            this.context.lockstepSimulation.SimulationFramesPerSecond = parameters.GameFramesPerSecond;
            this.context.lockstepSimulation.NumberOfPlayers = numberOfPlayers;

            this.state = SimulationState.WaitingForStart;
        }

        /// <summary>
        /// Runs one frame for each whole GameFrameTurnLength of time, as far as the commands
        /// received allow. While catching up to a turn set by CatchUpToLockstepTurn, every frame
        /// that can run runs at once. Time spent blocked is not banked beyond one frame, so the
        /// game does not rush ahead when a late command arrives.
        /// </summary>
        public void ProcessElapsedTime(long elapsedMilliseconds)
        {
            if (this.state != SimulationState.Running || this.paused)
            {
                return;
            }

            this.accumulatedMilliseconds += elapsedMilliseconds;

            // Ending the battle pauses the manager, which stops the loop.
            while (this.state == SimulationState.Running && !this.paused)
            {
                // Catching up lasts until the turn before the catch-up turn has run all its
                // frames.
                bool catchingUp = this.LockStepTurnID < this.catchUpLockstepTurn ||
                    (this.LockStepTurnID == this.catchUpLockstepTurn && this.turnFramesRemaining > 0);
                if (!catchingUp && this.accumulatedMilliseconds < this.parameters.GameFrameTurnLength)
                {
                    return;
                }

                if (this.turnFramesRemaining == 0)
                {
                    if (this.turnCommands.Count == 0)
                    {
                        this.accumulatedMilliseconds = Math.Min(this.accumulatedMilliseconds, (long)this.parameters.GameFrameTurnLength);
                        return;
                    }
                    this.StartNextTurn();
                }

                this.context.lockstepSimulation.SimulateOneFrame();
                this.simulationFrameHashes.Add(this.context.lockstepSimulation.frameHashValue);
                this.turnFramesRemaining--;
                if (!catchingUp)
                {
                    this.accumulatedMilliseconds -= this.parameters.GameFrameTurnLength;
                }

                if (this.turnFramesRemaining == 0)
                {
                    this.FinishTurn();
                }
            }
        }

        /// <summary>
        /// The turn's command is processed before its first frame, so the actions in it are
        /// queued for the frames they target.
        /// </summary>
        private void StartNextTurn()
        {
            LockstepCommand command = this.turnCommands.Dequeue();
            command.Process(this.context);
            this.LockStepTurnID++;
            this.context.lockstepSimulation.LockStepTurnID = this.LockStepTurnID;
            this.turnFramesRemaining = this.parameters.GameFramesPerLockstepTurn;
        }

        /// <summary>
        /// Sends the hash of the turn just finished, once per turn, and checks it against the
        /// other player's if that has arrived.
        /// </summary>
        private void FinishTurn()
        {
            int finishedTurn = this.LockStepTurnID - 1;
            ulong hashValue = this.context.lockstepSimulation.frameHashValue;
            this.localTurnHashes[finishedTurn] = hashValue;

            HashValueCommand hashCommand = new HashValueCommand();
            hashCommand.simulationHashValue = hashValue;
            this.context.networkMessenger.AskPlayersToConfirmCommand(finishedTurn, hashCommand);

            this.CheckTurnHashes(finishedTurn);
        }

        private void CheckTurnHashes(int lockStepTurn)
        {
            ulong localHash;
            ulong otherPlayerHash;
            if (this.localTurnHashes.TryGetValue(lockStepTurn, out localHash) && this.otherPlayerTurnHashes.TryGetValue(lockStepTurn, out otherPlayerHash))
            {
                this.localTurnHashes.Remove(lockStepTurn);
                this.otherPlayerTurnHashes.Remove(lockStepTurn);
                if (localHash != otherPlayerHash)
                {
                    this.BadState(string.Format("Simulation hash mismatch on lockstep turn {0}: {1} here, {2} from the other player.", lockStepTurn, localHash, otherPlayerHash));
                }
            }
        }

        /// <summary>
        /// Runs every turn before lockstepTurn as fast as their commands arrive, e.g. when
        /// rejoining a battle in progress.
        /// </summary>
        public void CatchUpToLockstepTurn(int lockstepTurn)
        {
            this.catchUpLockstepTurn = lockstepTurn;
        }

        /// <summary>
        /// Nothing waits on it here: the relay only sends a turn's command once it holds both
        /// players' actions for that turn.
        /// </summary>
        public void OtherPlayerConfirmedCommand(int otherPlayerIndex, int lockStepTurn)
        {
        }

        /// <summary>
        /// A HashValueCommand is the other player's hash for lockStepTurn. Any other command is
        /// the next turn's command; they must arrive in turn order, so the turn number is not
        /// needed for them.
        /// </summary>
        public void OtherPlayerSentCommand(LockstepCommand command, int otherPlayerIndex, int lockStepTurn)
        {
            HashValueCommand hashCommand = command as HashValueCommand;
            if (hashCommand != null)
            {
                this.otherPlayerTurnHashes[lockStepTurn] = hashCommand.simulationHashValue;
                this.CheckTurnHashes(lockStepTurn);
                return;
            }

            this.turnCommands.Enqueue(command);
        }

        public void PlayersAreReady()
        {
            // Only the first call starts the game. Any later call moves the manager into BadState.
            if (this.state == SimulationState.WaitingForStart)
            {
                this.state = SimulationState.Running;
            }
            else
            {
                this.BadState("Trying to go from state " + this.state.ToString() + " to Running.");
            }
        }

        /// <summary>
        /// No frames run while paused.
        /// </summary>
        public void PauseGame()
        {
            this.paused = true;
        }

        public void UnPauseGame()
        {
            this.paused = false;
        }

        public void BadState(string errorMessage)
        {
            this.state = SimulationState.BadState;
            badStateMessage = errorMessage;
            this.context.log.LogError(string.Format("Bad State: {0}", (object)badStateMessage));
        }
    }
}
