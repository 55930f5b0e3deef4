/*
 * Puts a moving agent into the fixed-point spatial partition and steers it with an avoidance
 * agent. Awake builds the agent and takes the starting position from the transform's x and z and
 * the radius from its x scale. On each simulation tick the driver calls UpdateMotion to load this
 * tick's state into the agent, then CalculateMotion to compute a new Velocity from neighbors found
 * through the partition, then ApplyMotion to move by that Velocity and write the result back to
 * the transform. Velocity is the state these three calls share, and between recomputations the
 * last value keeps being applied.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using UnityEngine;

namespace Dalvodor.Siege.Game {
    public class TestAvoidanceObject : MonoBehaviour, ISpatialObject {

        public Vector2Fixed position;
        public long radius;

        public AvoidanceAgentParameters parameters = new AvoidanceAgentParameters();

        public Vector2Fixed DesiredVelocity;
        public Vector2Fixed Velocity;

        public int MaxVelocityFixed;
        public int AvoidancePriority;

        /// <summary>
        /// Counts CalculateMotion calls so the velocity is recomputed only on every fourth one:
        /// calls 1 to 3 return early, and call 4 resets the count and computes.
        /// </summary>
        int frameSkip=0;
        
        #region INTERFACE
        public Vector2Fixed spPosition { get { return position; } }
        public long spRadius { get { return radius; } }
        public int objectFlags { get { return (int)SpatialFlags.AS_OBJECT; } }
        public AvoidanceAgent spAvoidanceAgent { get; private set; }
        #endregion

        void Awake() {
            spAvoidanceAgent = new AvoidanceAgent(new AvoidanceAgentParameters() {
                neighborList = new List<KeyValuePair<long, AvoidanceAgent>>(),
                orcaLines = new List<Line>(),
                program3Lines = new List<Line>(),
                maxNeighbors = 10,
                timeHorizonFixed = 10000,
                neighborDistSquaredFixed = 1000,
                lowerPriorityContribution = 900,
                higherPriorityContribution = 100,
            });

            position = new Vector2Fixed(
                transform.position.x,
                transform.position.z);

            // A local x scale of 2 gives a radius of 1000.
            radius = (long)(transform.localScale.x*500);
        }

        public void UpdateMotion(long elapsedMilliseconds) {
            // Loads position, current and desired velocity, radius, speed limit and priority into
            // the agent, so it has to run before CalculateMotion on the same tick.
            spAvoidanceAgent.SetParams(spPosition, this.Velocity, this.DesiredVelocity, spRadius, this.MaxVelocityFixed, this.AvoidancePriority);
        }

        public void CalculateMotion(SpatialPartition spatialPartition, long elapsedMilliseconds) {
            frameSkip++;
            if(frameSkip<4)
                return;
            frameSkip=0;
            // The callback lets the agent fill its own neighbor list from the partition, within
            // the squared range that the agent supplies.
            spAvoidanceAgent.computeNewVelocity(
                elapsedMilliseconds,
                (list, rangeSq) => spatialPartition.AccquireNeighbors(
                    this,
                    list,
                    rangeSq,
                    (int)Constants.SpatialHashQuery.Objects,
                    false, (int)Constants.SpatialHashQuery.Objects));

            this.Velocity = spAvoidanceAgent.newVelocity_;
            // The agent's result is clamped again to this object's own speed limit.
            this.Velocity = Truncate(this.Velocity, this.MaxVelocityFixed);
        }

        private Vector2Fixed Truncate(Vector2Fixed v, int max) {
            // Keeps the direction and caps the length: a vector of length 30 with max 20 becomes
            // its unit vector times 20, and shorter vectors are returned unchanged.
            if (v.Length > max)
                return v.Normalized * max;
            return v;
        }

        public virtual void ApplyMotion(long elapsedMilliseconds) {
            // The displacement is velocity times elapsed milliseconds, so Velocity is in position
            // units per millisecond.
            Vector2Fixed velocity = this.Velocity * elapsedMilliseconds;
            this.position = this.position + velocity;

            // Apply to Unity-space
            this.transform.position = position.ToVector3();
        }
    }
}
