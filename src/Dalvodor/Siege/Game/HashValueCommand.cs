/*
 * A serializable lockstep command whose Process does nothing, so running it leaves the simulation
 * unchanged.
 */
using System;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    [Serializable]
    public class HashValueCommand : LockstepCommand
    {
        public HashValueCommand() : base() {}

        public override void Process(SimulationContext simulationContext)
        {
            // Empty Hash Command doesn't do anything.

        }
    }
}
