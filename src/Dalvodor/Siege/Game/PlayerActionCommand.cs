/*
 * A serializable lockstep command carrying a single GameAction; Process is empty, so processing it
 * does not apply the action.
 */
using System;
using Dalvodor.Siege.Game;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    [Serializable]
    public class PlayerActionCommand : LockstepCommand
    {
        public GameAction gameAction;

        public override void Process(SimulationContext simulationContext)
        {
            
        }

        public PlayerActionCommand() : base() {}
    }
}
