/*
 * Moves a unit each lockstep frame in three phases. SimulationPreUpdate turns the current seek
 * mode into a preferred velocity, loads it into the avoidance agent and registers the unit in the
 * spatial partition. SimulationUpdate asks the agent for a new velocity, using a callback that
 * queries that partition for neighbours, and caps it at MaxVelocityFixed. SimulationPostUpdate
 * then moves Position by that velocity. AddToSimulation must run before any phase, because it sets
 * simulationContext and the neighbour callback that the phases use.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Lockstep.Unit
{
    // This class handles switching between seeking behaviors and provides a helper method for using basic RVO avoidances
    public class GameUnit : ILockstepSimulant, ISpatialObject, IHashContributor
    {
        public enum SeekBehaviors
        {
            None,                           // Unit does not move or avoid
            Move,                           // Unit moves in a direction
            SeekPoint,                      // Unit seeks to a position, stopping within MinimumSeekDistanceFixed
            SeekOther,                      // Unit seeks to another GameUnit, stopping within MinimumSeekDistanceFixed
        }

        /// <summary>
        /// Public, so it can be set without the Set methods; SeekPoint and SeekOther then keep
        /// whatever values they last had.
        /// </summary>
        public SeekBehaviors SeekBehavior = SeekBehaviors.None;
        protected Vector2Fixed SeekPoint = Vector2Fixed.Zero;   // The Point passed in if SetSeekPoint was used
        protected GameUnit SeekOther;                            // The target unit, or if SeekOther is set the unit to seek
        /// <summary>
        /// The checks are strictly greater-than, so a unit exactly this far from its target already
        /// counts as arrived.
        /// </summary>
        protected int MinimumSeekDistanceFixed = 100;
        protected int AvoidancePriority;                              // Should be less than the 0x10000 for default avoidance unit priority

        protected int TurnSpeed;
        public Vector2Fixed Position;
        public long Rotation;
        public long RadiusFixed;
        public int MaxVelocityFixed;
        /// <summary>
        /// Only the SeekPoint branch, and the SeekOther branch with a non-null target, update this;
        /// in other modes it keeps its last value.
        /// </summary>
        public long distToDestination;

        /// <summary>
        /// When false, the neighbour callback leaves the agent's list untouched.
        /// </summary>
        public bool doAvoidance = true;                         // For bullets and debugging

        public bool isForcedMovement;                            // For pushback, if true agent will avoid pilgrims and structures when searching for nearby entities
        public int gameUnitObjectFlags;                         // For spatial partition, to find what objects this game unit is
        public int avoidanceSearchFlags;                        // For spatial partition, to find what kinds of avoidance agents to search for
        public int requiredSearchFlags;                         // For spatial partition, to find out what kinds of ISpatialObjects to search for
        public Predicate<int> targetVerificationPredicate;      // For spatial partition, a predicate for finding out if an object is a valid target
        

        /// <summary>
        /// Units are per millisecond: SimulationPostUpdate multiplies by elapsed milliseconds, so
        /// (2,0) over a 50 ms frame moves the unit by (100,0).
        /// </summary>
        public Vector2Fixed Velocity;
        /// <summary>
        /// Only the avoidance agent exists after construction; simulationContext and the neighbour
        /// callback stay unset until AddToSimulation.
        /// </summary>
        public GameUnit(AvoidanceAgentParameters avoidanceAgentParameters)
        {
            avoidanceAgent = new AvoidanceAgent(avoidanceAgentParameters);
        }

        //
        // ILockstepSimulant implementation
        //
        public SimulationContext simulationContext { get; private set; }
        /// <summary>
        /// Set true by AddToSimulation and false only by RemovedFromSimulation;
        /// RemoveFromSimulation does not touch it.
        /// </summary>
        public bool Alive { get; set; }

        //
        // ISpatialObject implementation
        //
        public long spRadius { get { return RadiusFixed; } }
        public Vector2Fixed spPosition { get { return Position; } }

        private AvoidanceAgent avoidanceAgent;
        /// <summary>
        /// Built once in AddToSimulation, so each SimulationUpdate reuses one delegate instead of
        /// converting the method group again.
        /// </summary>
        private Action<IList<KeyValuePair<long, AvoidanceAgent>>, long> acquireNeighborsAction;
        public AvoidanceAgent spAvoidanceAgent { get { return avoidanceAgent; } }

        public int objectFlags { get { return gameUnitObjectFlags; } }

        public void AddToSimulation(SimulationContext simulationContext)
        {
            Alive = true;
            acquireNeighborsAction = SpatialAccquireNeighbors;
            this.simulationContext = simulationContext;
            simulationContext.lockstepSimulation.AddSimulant(this);
            simulationContext.lockstepSimulation.AddHashContributor(this);
        }

        public void RemoveFromSimulation()
        {
            simulationContext.lockstepSimulation.RemoveSimulant(this);
            simulationContext.lockstepSimulation.RemoveHashContributor(this);
        }

        public virtual void RemovedFromSimulation()
        {
            Alive = false;
        }

        /// <summary>
        /// Clears SeekOther so a later switch to SeekOther mode without a new target finds null
        /// rather than an old unit.
        /// </summary>
        public void SetSeekPoint(Vector2Fixed point, int minimumDistanceFixed = 100)
        {
            SeekPoint = point;
            MinimumSeekDistanceFixed = minimumDistanceFixed;
            SeekOther = null;
            SeekBehavior = SeekBehaviors.SeekPoint;
        }

        /// <summary>
        /// SeekPoint is left as it was and is still hashed.
        /// </summary>
        public void SetSeekOther(GameUnit other, int minimumDistanceFixed = 100)
        {
            SeekOther = other;
            MinimumSeekDistanceFixed = minimumDistanceFixed;
            SeekBehavior = SeekBehaviors.SeekOther;
        }

        /// <summary>
        /// The preferred velocity becomes the unit's current Velocity, so it keeps heading the way
        /// it already moves; set Velocity to steer it.
        /// </summary>
        public void SetMove()
        {
            SeekOther = null;
            MinimumSeekDistanceFixed = 0;
            SeekBehavior = SeekBehaviors.Move;
        }

        /// <summary>
        /// SeekPoint and MinimumSeekDistanceFixed are kept, so they still feed the hash.
        /// </summary>
        public void StopSeeking()
        {
            SeekOther = null;
            SeekBehavior = SeekBehaviors.None;
        }

        public virtual void SimulationPreUpdate(long elapsedMilliseconds)
        {
            var preferredVelocity = Vector2Fixed.Zero;
            switch (SeekBehavior)
            {
                case SeekBehaviors.None:
                    break;
                case SeekBehaviors.Move:
                    preferredVelocity = Velocity;
                    break;
                case SeekBehaviors.SeekPoint:
                    // The full offset is used, not a unit vector, so the preferred speed grows
                    // with distance; SimulationUpdate later caps the resulting velocity.
                    var desired = (SeekPoint - Position);
                    distToDestination = desired.Length;
                    if (distToDestination > MinimumSeekDistanceFixed)
                    {
                        preferredVelocity = desired;
                    }
                    break;
                case SeekBehaviors.SeekOther:
                    // A target cleared by CleanupReferences leaves the preferred velocity at zero
                    // while the mode stays SeekOther.
                    if (SeekOther != null)
                    {
                        distToDestination = SpatialPartition.GetDistanceBetweenObjects(SeekOther, this);
                        if (distToDestination > MinimumSeekDistanceFixed)
                        {
                            preferredVelocity = SeekOther.Position - Position;
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A zero speed cap forces zero preferred velocity whatever the mode.
            if (MaxVelocityFixed == 0)
            {
                preferredVelocity = Vector2Fixed.Zero;
            }

            avoidanceAgent.SetParams(Position, Velocity, preferredVelocity,
                RadiusFixed, MaxVelocityFixed, AvoidancePriority);

            // Re-registered every pre-update, so the neighbour query in SimulationUpdate depends
            // on objects added in this phase.
            simulationContext.spatialPartition.AddObject(this);
        }

        private void SpatialAccquireNeighbors(IList<KeyValuePair<long, AvoidanceAgent>> list, long rangeSq)
        {
            if (doAvoidance)
            {
                simulationContext.spatialPartition.AccquireNeighbors(this, list, rangeSq,
                    avoidanceSearchFlags, isForcedMovement, requiredSearchFlags);
            }
        }

        public virtual void SimulationUpdate(long elapsedMilliseconds)
        {
            // The agent calls acquireNeighborsAction to fill its neighbour list, then exposes the
            // result in newVelocity_.
            avoidanceAgent.computeNewVelocity(elapsedMilliseconds, acquireNeighborsAction);
            Velocity = avoidanceAgent.newVelocity_;
            Velocity = Truncate(Velocity, MaxVelocityFixed);
        }

        /// <summary>
        /// Keeps direction and scales down only vectors longer than max: (300,400) has length 500,
        /// so with max 100 it becomes about (60,80).
        /// </summary>
        private Vector2Fixed Truncate(Vector2Fixed v, int max)
        {
            var length = v.Length;
            if (length > max)
            {
                return v.Normalized * (long)max;
            }
            return v;
        }

        public virtual void SimulationPostUpdate(long elapsedMilliseconds)
        {
            var distanceThisFrame = Velocity * elapsedMilliseconds;
            
            Position += distanceThisFrame;
        }

        /// <summary>
        /// The as cast gives null when the nearest match is not a GameUnit.
        /// </summary>
        public GameUnit ClosestOther()
        {
            return simulationContext.spatialPartition.GetNearestObject(Position, targetVerificationPredicate) as GameUnit;
        }

        /// <summary>
        /// Drops the seek target if it is among the removed simulants, so later pre-updates do not
        /// steer toward a dead unit.
        /// </summary>
        public virtual void CleanupReferences(IList<ILockstepSimulant> others)
        {
            foreach (var other in others)
            {
                if (SeekOther == other)
                {
                    SeekOther = null;
                }
            }
        }

        /// <summary>
        /// Fields are folded in a fixed order; adding, removing or reordering any changes the hash
        /// every peer must agree on.
        /// </summary>
        public virtual ulong ContributeToHash(ulong hashValue)
        {
            hashValue = FNVIncrementalHash.CalculateIncrementalHash((int)SeekBehavior, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(SeekPoint, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(MinimumSeekDistanceFixed, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(AvoidancePriority, hashValue);

            hashValue = FNVIncrementalHash.CalculateIncrementalHash(Position, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(Rotation, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(RadiusFixed, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(MaxVelocityFixed, hashValue);
            
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(doAvoidance, hashValue);

            hashValue = FNVIncrementalHash.CalculateIncrementalHash(gameUnitObjectFlags, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(avoidanceSearchFlags, hashValue);

            hashValue = FNVIncrementalHash.CalculateIncrementalHash(Velocity, hashValue);

            return hashValue;
        }
    }
}
