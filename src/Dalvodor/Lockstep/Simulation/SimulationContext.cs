using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// The systems one simulation runs with. It holds references only; whoever creates the
    /// simulation fills them in, and commands and simulants reach each other through them.
    /// </summary>
    public class SimulationContext
    {
        public ILockstepSimulation lockstepSimulation;
        public ISimulationManager simulationManager;
        public INetworkMessenger networkMessenger;
        public ICommandQueue commandQueue;
        public SpatialPartition spatialPartition;
        public ILog log;
    }
}
