using System.Diagnostics;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Timing instrumentation: registers itself as a frame handler and reports how many real
    /// milliseconds each simulated frame took to the context's debug graph. It reads only the
    /// clock, so it does not change the simulation.
    /// </summary>
    public class GameTrackingTimer : ILockstepFrameHandler
    {
        private GameSimulationContext context;
        private Stopwatch frameStopwatch = new Stopwatch();

        public GameTrackingTimer(GameSimulationContext context)
        {
            this.context = context;
            context.lockstepSimulation.AddFrameHandler(this);
        }

        public void FrameBegin()
        {
            frameStopwatch.Reset();
            frameStopwatch.Start();
        }

        public void FrameEnd()
        {
            frameStopwatch.Stop();
            context.debugGraph.Log("Simulation frame ms", frameStopwatch.ElapsedMilliseconds);
        }
    }
}
