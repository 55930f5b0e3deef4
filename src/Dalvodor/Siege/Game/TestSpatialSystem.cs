/*
 * Drives a fixed-step test of the spatial partition and avoidance. Awake creates the lockstep
 * simulation and a partition grid. Update runs at most one 50 ms tick per Unity frame. Each tick
 * rebuilds the partition from every non-null obstacle and agent, and then makes three separate
 * passes over the agents: UpdateMotion, CalculateMotion, ApplyMotion. Because the passes are
 * separate, every agent's state is loaded before any neighbor query, and every new velocity is
 * computed before any position moves.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using UnityEngine;

namespace Dalvodor.Siege.Game {
    public class TestSpatialSystem : MonoBehaviour {

        public TestSpatialObject[] sceneSpatialObjects;
        public LockstepSimulation lockstepSimulation;
        public SpatialPartition spatialPartition;
        public TestAvoidanceObject[] testAvoidanceObjects;

        private float nextSimulationFrame = 0.0f;
        /// <summary>
        /// Each tick is 0.05 s, and the agents receive it as (long)(0.05f*1000) = 50 milliseconds.
        /// </summary>
        private float simulationFrameLength = 0.05f;
        void Awake() {
            this.lockstepSimulation = new LockstepSimulation();
            // A 10 by 80 grid of boxes 2000 wide covers 20000 by 160000, and the offsets are
            // exactly half of each dimension.
            SpatialPartitionParameters parameters = new SpatialPartitionParameters() {
                boxDimension = 2000,
                boxesPerRow = 10,
                boxesPerColumn = 80,
                xCoordinateOffset = 10000,
                yCoordinateOffset = 80000,
                maximumSmallObjectRadius = 1000
            };

            this.spatialPartition = new SpatialPartition();
            this.spatialPartition.InitializePartition(parameters, this.lockstepSimulation);
        }

        // Update is called once per frame
        void Update()
        {
            if(Time.time < nextSimulationFrame)
                return;
            // The schedule advances by the frame length instead of restarting from Time.time, so
            // after a stall the following Unity frames each run one tick until the schedule
            // catches up; starting from 0 makes the first Update tick.
            nextSimulationFrame += simulationFrameLength;

            // FrameBegin comes before the adds, so each tick's contents come only from the objects
            // added after it.
            this.spatialPartition.FrameBegin();
            foreach(TestSpatialObject spatialObject in sceneSpatialObjects) {
                // Null or destroyed scene objects, which also compare equal to null in Unity, are
                // skipped here and in each later pass.
                if(null != spatialObject) {
                    spatialPartition.AddObject(spatialObject);
                }
            }

            foreach(TestAvoidanceObject spatialObject in testAvoidanceObjects) {
                if(null != spatialObject) {
                    spatialPartition.AddObject(spatialObject);
                }
            }

            foreach(TestAvoidanceObject spatialObject in testAvoidanceObjects) {
                if(null != spatialObject) {
                    spatialObject.UpdateMotion((long)(simulationFrameLength*1000.0f));
                }
            }

            foreach(TestAvoidanceObject spatialObject in testAvoidanceObjects) {
                if(null != spatialObject) {
                    spatialObject.CalculateMotion(this.spatialPartition, (long)(simulationFrameLength*1000.0f));
                }
            }

            foreach(TestAvoidanceObject spatialObject in testAvoidanceObjects) {
                if(null != spatialObject) {
                    spatialObject.ApplyMotion((long)(simulationFrameLength*1000.0f));
                }
            }
        }

    }
}
