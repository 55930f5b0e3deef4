using System;

namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// A turn without input; processing it does nothing.
    /// </summary>
    [Serializable]
    public class LockstepCommand_None : LockstepCommand
    {
        public override void Process(SimulationContext simulationContext)
        {
        }
    }
}
