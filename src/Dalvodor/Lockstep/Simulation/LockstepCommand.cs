using System;

namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// One turn's input, exchanged between players and processed by every client at the same
    /// point of the simulation.
    /// </summary>
    [Serializable]
    public abstract class LockstepCommand
    {
        /// <summary>
        /// The sender's frame hash at the time the command was sent, so peers can detect a desync.
        /// </summary>
        public ulong simulationHashValue;

        public abstract void Process(SimulationContext simulationContext);
    }
}
