/*
 * Runs the lockstep simulation for a single player without waiting for anyone. ProcessElapsedTime
 * turns wall-clock milliseconds into fixed 50 ms frames. After each full turn of frames,
 * AdvanceLockstepFrame executes the command fetched one turn earlier, takes the next one from the
 * command queue, stamps it with the frame hash and sends it out through the network messenger.
 * Incoming commands are confirmed at once, and confirmations are ignored. The state moves from
 * WaitingForStart to Running through PlayersAreReady; any other transition, or a BadState call,
 * leaves it in BadState, where no frames run.
 */
using System;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    public class SideBySideSimulationManager : ISimulationManager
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
        private SideBySideSimulationManager.SimulationState state;
        private LockstepCommand nextLocalPlayerCommand;
        private long accumulatedMilliseconds;
        private int simulationFramesCompleted;
        private long totalAccumulatedMilliseconds;

        public bool badStateDetected
        {
            get { return (this.state == SideBySideSimulationManager.SimulationState.BadState); }
        }

        public string badStateMessage { get; private set; }
        public int localPlayerIndex { get; private set; }
        public int LockStepTurnID { get; private set; }
        public int numberOfPlayers { get; private set; }
        public bool paused { get; private set; }

        /// <summary>
        /// Expects a GameSimulationContext whose lockstepSimulation already exists, and throws for
        /// any player count other than 1.
        /// </summary>
        public void InitializeSimulationManager(SimulationManagerParameters parameters, SimulationContext simulationContext, int numberOfPlayers, int localPlayerIndex)
        {
            if(numberOfPlayers != 1)
            {
                throw new ArgumentException("SideBySideSimulationManager only supports 1 player, but " + numberOfPlayers + " were requested.");
            }
            this.parameters = parameters;
            this.context = simulationContext as GameSimulationContext;
            this.localPlayerIndex = localPlayerIndex;

            this.context.lockstepSimulation.SimulationFramesPerSecond = parameters.GameFramesPerSecond;
            this.context.lockstepSimulation.NumberOfPlayers = numberOfPlayers;

            // A no-op command is processed on the first turn, since no command has been fetched
            // yet.
            this.nextLocalPlayerCommand = new LockstepCommand_None();

            this.state = SimulationState.WaitingForStart;
        }

        /// <summary>
        /// With 4 frames per turn, 230 ms arriving at once runs four frames, leaves 30 ms and then
        /// advances the turn.
        /// </summary>
        public void ProcessElapsedTime(long elapsedMilliseconds)
        {
            if (this.state != SimulationState.Running)
                return;

            this.accumulatedMilliseconds += elapsedMilliseconds;
            this.totalAccumulatedMilliseconds += elapsedMilliseconds;

            // Stops after a full turn of frames even with time left, so the turn advances before
            // more frames run. A state change during a frame, such as BadState, ends processing at
            // once.
            while (this.simulationFramesCompleted < parameters.GameFramesPerLockstepTurn && this.accumulatedMilliseconds >= parameters.GameFrameTurnLength)
            {
                this.context.lockstepSimulation.SimulateOneFrame();
                this.simulationFramesCompleted++;
                this.accumulatedMilliseconds -= parameters.GameFrameTurnLength;

                if (this.state != SimulationState.Running)
                    return;
            }

            if (this.simulationFramesCompleted == parameters.GameFramesPerLockstepTurn)
            {
                if (!this.AdvanceLockstepFrame())
                    return;
            }
        }

        private bool AdvanceLockstepFrame()
        {
            // The command fetched at the end of the previous turn runs now, so each command takes
            // effect one turn after it leaves the queue.
            this.nextLocalPlayerCommand.Process(this.context);
            this.LockStepTurnID++;
            //queue commands for future execution, but we're just going to grab one.
            this.nextLocalPlayerCommand = this.context.commandQueue.GetCommandForFrame(this.context.lockstepSimulation);
            this.nextLocalPlayerCommand.simulationHashValue = this.context.lockstepSimulation.frameHashValue;
            this.context.networkMessenger.AskPlayersToConfirmCommand(this.LockStepTurnID, this.nextLocalPlayerCommand);
            this.simulationFramesCompleted = 0;

            //If we exceeded the amount we should have processed, reset it to one frame ahead and run the simulation again.
            if(this.accumulatedMilliseconds >parameters.GameFrameTurnLength) {
                this.accumulatedMilliseconds = parameters.GameFrameTurnLength;
                this.ProcessElapsedTime(0);
            }

            return true;
        }
        //Someone asked us if we got their lockstep command for a given lockstep turn ID

        public void OtherPlayerConfirmedCommand(int otherPlayerIndex, int lockStepTurn)
        {
            //Ignore it.
        }

        //Someone sent us their lockstep command for a given lockstep turn ID
        public void OtherPlayerSentCommand(LockstepCommand command, int otherPlayerIndex, int lockStepTurn)
        {
            //Make the observer happy.
            this.context.networkMessenger.NotifyPlayersOfConfirmation(lockStepTurn);
        }

        /// <summary>
        /// Valid only from WaitingForStart; a second call turns the manager into a bad state.
        /// </summary>
        public void PlayersAreReady()
        {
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
        /// Only sets the flag; ProcessElapsedTime decides whether to run by state, not by this
        /// flag.
        /// </summary>
        public void PauseGame()
        {
            this.paused = true;
        }

        public void UnPauseGame()
        {
            this.paused = false;
        }

        /// <summary>
        /// Records and logs the message. PlayersAreReady cannot leave this state, so frames stop
        /// for good.
        /// </summary>
        public void BadState(string errorMessage)
        {
            this.state = SimulationState.BadState;
            badStateMessage = errorMessage;
            this.context.log.LogError(string.Format("Bad State: {0}", (object)badStateMessage));
        }
    }
}
