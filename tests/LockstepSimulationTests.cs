/*
 * Tests the lockstep simulation: the order of phases within a frame, removal deferred to the
 * frame's end, a frame hash that repeats for equal commands, and avoidance between two units.
 * Recorder writes each callback into one shared log. NewBattle builds a context with a partition
 * and walking units. HashAfter replays commands on a fresh battle, one command per four frames,
 * and returns the hash.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Unit;
using Xunit;

namespace Siege.Tests
{
    public class LockstepSimulationTests
    {
        /// <summary>
        /// Every callback appends to a log shared by all recorders, so the test sees the order
        /// across simulants; as a frame handler it also logs the frame number at begin.
        /// </summary>
        private class Recorder : ILockstepSimulant, ILockstepFrameHandler
        {
            public string name;
            public List<string> log;
            public LockstepSimulation simulation;
            public bool removeSelfInUpdate;

            public void FrameBegin() { log.Add("begin " + simulation.SimulationFrame); }
            public void FrameEnd() { log.Add("end"); }
            public void SimulationPreUpdate(long elapsedMilliseconds) { log.Add("pre " + name); }
            public void SimulationPostUpdate(long elapsedMilliseconds) { log.Add("post " + name); }
            public void RemovedFromSimulation() { log.Add("removed " + name); }

            public void SimulationUpdate(long elapsedMilliseconds)
            {
                log.Add("update " + name);
                // Removing itself twice during its own update checks duplicate removal: the
                // expected log holds one cleanup and one removal.
                if (removeSelfInUpdate)
                {
                    simulation.RemoveSimulant(this);
                    simulation.RemoveSimulant(this);
                }
            }

            /// <summary>
            /// Logs which simulant is told of the removal, naming the first removed one and the
            /// count.
            /// </summary>
            public void CleanupReferences(IList<ILockstepSimulant> others)
            {
                log.Add("cleanup " + name + " of " + ((Recorder)others[0]).name + " x" + others.Count);
            }
        }

        /// <summary>
        /// Two walking units, each reached through the context by index as a real command would.
        /// </summary>
        private class UnitsContext : SimulationContext
        {
            public List<GameUnit> units = new List<GameUnit>();
        }

        /// <summary>
        /// Finds its unit by index in whatever context processes it, so equal commands act alike on
        /// each fresh battle HashAfter builds.
        /// </summary>
        private class SeekCommand : LockstepCommand
        {
            public int unitIndex;
            public Vector2Fixed point;

            public override void Process(SimulationContext simulationContext)
            {
                ((UnitsContext)simulationContext).units[unitIndex].SetSeekPoint(point);
            }
        }

        private static UnitsContext NewBattle(params Vector2Fixed[] positions)
        {
            // Uses the same grid as the spatial tests, here with the distance check for neighbours
            // turned on.
            var context = new UnitsContext { lockstepSimulation = new LockstepSimulation(), spatialPartition = new SpatialPartition() };
            context.spatialPartition.InitializePartition(new SpatialPartitionParameters
            {
                boxDimension = 2000, boxesPerRow = 10, boxesPerColumn = 80, xCoordinateOffset = 10000,
                yCoordinateOffset = 80000, maximumSmallObjectRadius = 1000, minimumHugeObjectRadius = 4000,
                doDistanceCheckForNeighbors = true
            }, context.lockstepSimulation);
            // One parameters object, with its lists, is handed to every unit.
            var parameters = new AvoidanceAgentParameters
            {
                neighborList = new List<KeyValuePair<long, AvoidanceAgent>>(), orcaLines = new List<Line>(),
                program3Lines = new List<Line>(), maxNeighbors = 10, timeHorizonFixed = 10000,
                neighborDistSquaredFixed = 1000, lowerPriorityContribution = 900, higherPriorityContribution = 100
            };
            foreach (Vector2Fixed position in positions)
            {
                // Both units get radius 500, a top speed of 5000 and the same value in all three
                // flag fields.
                var unit = new GameUnit(parameters)
                {
                    Position = position, RadiusFixed = 500, MaxVelocityFixed = 5000,
                    gameUnitObjectFlags = 1, avoidanceSearchFlags = 1, requiredSearchFlags = 1
                };
                unit.AddToSimulation(context);
                context.units.Add(unit);
            }
            return context;
        }

        /// <summary>
        /// One command per turn of four frames, as the single-player manager runs them.
        /// </summary>
        private static ulong HashAfter(params LockstepCommand[] commands)
        {
            // Both units start 10000 apart on the Y axis. Each call builds its own battle, so
            // hashes from separate calls begin from the same state.
            UnitsContext context = NewBattle(new Vector2Fixed(0, -5000), new Vector2Fixed(0, 5000));
            foreach (LockstepCommand command in commands)
            {
                // The command is applied before its four frames, which is the order used in every
                // turn here.
                command.Process(context);
                for (int frame = 0; frame < 4; frame++)
                {
                    context.lockstepSimulation.SimulateOneFrame();
                }
            }
            return context.lockstepSimulation.frameHashValue;
        }

        [Fact]
        public void PhasesRunForAllSimulantsInTurnAndRemovalWaitsForTheFrameEnd()
        {
            var simulation = new LockstepSimulation();
            var log = new List<string>();
            var a = new Recorder { name = "a", log = log, simulation = simulation, removeSelfInUpdate = true };
            var b = new Recorder { name = "b", log = log, simulation = simulation };
            // Only b is a frame handler, so each frame logs begin and end once. Simulants run in
            // the order they were added.
            simulation.AddFrameHandler(b);
            simulation.AddSimulant(a);
            simulation.AddSimulant(b);

            // The expected log runs phase by phase across simulants. a removes itself during
            // update yet still gets its post. After end, b cleans up its references to a, and only
            // then is a told it was removed. Frame 1 runs b alone, and the counter logs 0 then 1
            // and reads 2 after two frames.
            simulation.SimulateOneFrame();
            simulation.SimulateOneFrame();

            Assert.Equal(new[]
            {
                "begin 0", "pre a", "pre b", "update a", "update b", "post a", "post b", "end",
                "cleanup b of a x1", "removed a",
                "begin 1", "pre b", "update b", "post b", "end"
            }, log);
            Assert.Equal(2L, simulation.SimulationFrame);
        }

        [Fact]
        public void SameCommandsGiveTheSameHashAndADifferentCommandChangesIt()
        {
            // The third command is a turn with no input. Moving one seek point 100 along X must
            // change the final hash, while repeating the commands must not.
            ulong first = HashAfter(new SeekCommand { unitIndex = 0, point = new Vector2Fixed(0, 5000) },
                                    new SeekCommand { unitIndex = 1, point = new Vector2Fixed(0, -5000) },
                                    new LockstepCommand_None());
            ulong again = HashAfter(new SeekCommand { unitIndex = 0, point = new Vector2Fixed(0, 5000) },
                                    new SeekCommand { unitIndex = 1, point = new Vector2Fixed(0, -5000) },
                                    new LockstepCommand_None());
            ulong other = HashAfter(new SeekCommand { unitIndex = 0, point = new Vector2Fixed(0, 5000) },
                                    new SeekCommand { unitIndex = 1, point = new Vector2Fixed(100, -5000) },
                                    new LockstepCommand_None());

            Assert.Equal(first, again);
            Assert.NotEqual(first, other);
        }

        [Fact]
        public void AvoidanceKeepsUnitsWalkingAtEachOtherFromOverlapping()
        {
            UnitsContext context = NewBattle(new Vector2Fixed(0, -5000), new Vector2Fixed(0, 5000));
            GameUnit south = context.units[0];
            GameUnit north = context.units[1];
            // Each unit seeks the other's starting point, so they meet head-on on the Y axis.
            south.SetSeekPoint(north.Position);
            north.SetSeekPoint(south.Position);

            long closest = long.MaxValue;
            // 80 frames, with the nearest centre distance kept after each one.
            for (int frame = 0; frame < 80; frame++)
            {
                context.lockstepSimulation.SimulateOneFrame();
                closest = System.Math.Min(closest, Vector2Fixed.Distance(south.Position, north.Position));
            }

            // Both radii are 500; the units also have to get past each other.
            Assert.True(closest >= 990, "closest approach " + closest);
            // Ending beyond ±4000 shows the two units changed sides.
            Assert.True(south.Position.Y > 4000 && north.Position.Y < -4000, "south at " + south.Position.Y + ", north at " + north.Position.Y);
        }
    }
}
