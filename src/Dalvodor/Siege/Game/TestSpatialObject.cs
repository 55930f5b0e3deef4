/*
 * Places a fixed obstacle in the spatial partition. Its avoidance agent has zero velocity, zero
 * speed limit and zero priority, so moving agents find it as a neighbor and steer around it. Awake
 * creates the agent and syncs it once, so the agent is valid before the first Update runs. After
 * that, Update copies the transform's x/z position and x scale into it every Unity frame, so
 * moving or scaling the object in the scene carries over.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using UnityEngine;

namespace Dalvodor.Siege.Game {
    public class TestSpatialObject : MonoBehaviour, ISpatialObject {

        public Vector2Fixed position;
        public long radius;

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

            radius = (long)(transform.localScale.x*500);
            // Zero current and desired velocity, zero max speed and priority 0 mark this agent as
            // stationary.
            spAvoidanceAgent.SetParams(position, Vector2Fixed.Zero, Vector2Fixed.Zero, radius, 0, 0);
        }

        // Update is called once per frame
        void Update()
        {
            // This runs every render frame rather than on the simulation tick, so the partition
            // sees whatever position the transform held when the last tick ran.
            position = new Vector2Fixed(
                transform.position.x,
                transform.position.z);

            radius = (long)(transform.localScale.x*500);
            spAvoidanceAgent.SetParams(position, Vector2Fixed.Zero, Vector2Fixed.Zero, radius, 0, 0);
        }

    }
}
