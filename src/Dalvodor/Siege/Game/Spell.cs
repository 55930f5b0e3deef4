/*
 * Base for timed spell cards run by the lockstep simulation. Initialize stores the context,
 * position, stats and owner and registers the spell as a simulant. SimulationPreUpdate starts the
 * card while no time has accumulated, SimulationUpdate runs a subclass's timeline, and
 * SimulationPostUpdate adds the elapsed time. Subclasses create their visualizer after
 * base.Initialize and call RemoveSimulant on themselves when their timeline ends.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class Spell : ILockstepSimulant
    {
        public int ownerIndex { get; private set; }

        protected GameSimulationContext gameSimulationContext;
        public CardStat cardStats;
        /// <summary>
        /// Milliseconds since the cast, advanced only in SimulationPostUpdate; subclasses compare
        /// their timings against it.
        /// </summary>
        protected long accumulatedMilliseconds;
        public Vector2Fixed position;

        public ISpellVisualizer visualization;

        public Spell()
        {
        }

        public virtual void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            this.gameSimulationContext = gameSimulationContext;
            this.position = position;
            this.cardStats = cardStats;
            // The spell is registered before ownerIndex is set, and before subclasses create their
            // visualizer.
            gameSimulationContext.lockstepSimulation.AddSimulant(this);
            ownerIndex = playerIndex;
        }

        public void DestroyCard()
        {
            gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
        }

        public virtual void CleanupReferences(System.Collections.Generic.IList<ILockstepSimulant> others)
        {
        }

        public virtual void RemovedFromSimulation()
        {
        }


        public virtual void SimulationPostUpdate(long elapsedMilliseconds)
        {
            accumulatedMilliseconds += elapsedMilliseconds;
        }

        public virtual void SimulationPreUpdate(long elapsedMilliseconds)
        {
            // CardStart runs while the count is 0. If a tick reports 0 elapsed milliseconds, the
            // count stays 0 and CardStart runs again on the next pre-update.
            if (accumulatedMilliseconds == 0)
            {  
                CardStart();
            }
        }

        public virtual void CardStart()
        {
        }

        public virtual void SimulationUpdate(long elapsedMilliseconds)
        {
        }

        /// <summary>
        /// Registers with a context without setting position, cardStats or ownerIndex, unlike
        /// Initialize.
        /// </summary>
        public void AddToSimulation(GameSimulationContext simulationContext)
        {
            gameSimulationContext = simulationContext;
            simulationContext.lockstepSimulation.AddSimulant(this);
        }
    }

}
