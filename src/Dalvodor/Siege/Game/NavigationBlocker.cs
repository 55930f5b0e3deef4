/*
 * A fixed circular obstacle placed in the simulation's avoidance and spatial systems. Initialize
 * builds an avoidance agent from the context's shared parameters, using zero vectors, and adds the
 * blocker to the simulation. Every pre-update resets the agent to the same position and radius and
 * re-inserts the blocker into the spatial partition. Its update steps do nothing, and its hash
 * covers the flags, position and radius.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class NavigationBlocker : ISpatialObject, ILockstepSimulant, IHashContributor
    {
        /// <summary>
        /// Constant flag value, which is also mixed into the hash.
        /// </summary>
        public int objectFlags
        {
            get { return 28; }
        }
        public AvoidanceAgent spAvoidanceAgent { get; private set; }
        public Vector2Fixed spPosition { get;private set;}
        public long spRadius { get; private set; }
        private GameSimulationContext gameSimulationContext;

        public void Initialize(GameSimulationContext gameSimulationContext, Vector2Fixed position, long radius)
        {
            this.gameSimulationContext = gameSimulationContext;
            this.spPosition = position;
            this.spRadius = radius;
            // Requires the context's avoidanceAgentParameters, created during context
            // initialization.
            spAvoidanceAgent = new AvoidanceAgent(this.gameSimulationContext.avoidanceAgentParameters);

            this.spAvoidanceAgent.SetParams(position, Vector2Fixed.Zero, Vector2Fixed.Zero, radius, 0, 0);

            this.gameSimulationContext.lockstepSimulation.AddSimulant(this);
        }

        public void CleanupReferences(IList<ILockstepSimulant> others)
        {
        }

        public void RemovedFromSimulation()
        {
        }

        public void SimulationPreUpdate(long elapsedMilliseconds)
        {
            // The blocker never moves, yet it re-inserts itself on every pre-update rather than
            // only once at creation.
            this.spAvoidanceAgent.SetParams(spPosition, Vector2Fixed.Zero, Vector2Fixed.Zero, spRadius, 0, 0);

            gameSimulationContext.spatialPartition.AddObject(this);
        }

        public void SimulationUpdate(long elapsedMilliseconds)
        {
        }

        public void SimulationPostUpdate(long elapsedMilliseconds)
        {
        }

        public ulong ContributeToHash(ulong hashValue) {
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(objectFlags, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(spPosition, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(spRadius, hashValue);

            return hashValue;
        }
    }
}
