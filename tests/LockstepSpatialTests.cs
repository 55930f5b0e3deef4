/*
 * Tests the spatial partition's overlap queries with circles and rectangles. Overlapped builds a
 * fresh partition for each query, begins a frame, adds the things, and keeps the hits whose flags
 * have bit 1. It returns their names sorted, so the order the partition lists them in doesn't
 * matter.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Xunit;

namespace Siege.Tests
{
    public class LockstepSpatialTests
    {
        /// <summary>
        /// A bare spatial object with no avoidance agent and flags fixed at 1, so it always passes
        /// the query's filter.
        /// </summary>
        private class Thing : ISpatialObject
        {
            public string name;
            public Vector2Fixed spPosition { get; set; }
            public long spRadius { get; set; }
            public AvoidanceAgent spAvoidanceAgent { get { return null; } }
            public int objectFlags { get { return 1; } }
        }

        private static Thing At(string name, long x, long y, long radius)
        {
            return new Thing { name = name, spPosition = new Vector2Fixed(x, y), spRadius = radius };
        }

        private static string[] Overlapped(IOverlapShape shape, params Thing[] things)
        {
            var partition = new SpatialPartition();
            partition.InitializePartition(new SpatialPartitionParameters
            {
                boxDimension = 2000, boxesPerRow = 10, boxesPerColumn = 80, xCoordinateOffset = 10000,
                yCoordinateOffset = 80000, maximumSmallObjectRadius = 1000, minimumHugeObjectRadius = 4000
            }, new LockstepSimulation());
            // FrameBegin is called before the objects are added, in every query here.
            partition.FrameBegin();
            foreach (Thing thing in things)
            {
                partition.AddObject(thing);
            }
            // The flag filter keeps objects with bit 1 set, which every Thing has.
            return partition.ListOverlappedObjects(shape, flags => (flags & 1) != 0)
                .Select(o => ((Thing)o).name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void CircleHoldsWhatTouchesItOrOnlyCentresWhenRequired()
        {
            // Distances are the partition's octile measure, 0.92 of the true length on an axis.
            Thing[] things =
            {
                At("centre", 0, 0, 0), At("near", 1500, 0, 0), At("edge", 0, 2500, 600),
                At("far", 3000, 0, 0), At("bigEdge", -3000, 0, 1500), At("bigFar", 0, -5000, 1500)
            };
            // With the 0.92 measure: near is at 1380, inside 2000. edge is at 2300, within 2000 +
            // 600. far is at 2760 with no radius, so it is out. bigEdge is at 2760, within 2000 +
            // 1500. bigFar is at 4600, beyond 3500.
            var circle = new OverlapCircle { centerPoint = Vector2Fixed.Zero, shapeRadius = 2000 };

            Assert.Equal(new[] { "bigEdge", "centre", "edge", "near" }, Overlapped(circle, things));

            // When only centres count, the radius no longer helps: only centre (0) and near (1380)
            // lie within 2000.
            circle.requireCenterOverlap = true;
            Assert.Equal(new[] { "centre", "near" }, Overlapped(circle, things));
        }

        [Fact]
        public void RectHoldsCentresInsideAndCirclesCrossingAnEdge()
        {
            // Width runs along X and height along Y: x in [-2000, 2000], y in [-1000, 1000].
            var rect = new OverlapRect { centerPoint = Vector2Fixed.Zero, width = 4000, height = 2000, shapeRadius = 2236 };

            // crossing reaches x = 1900 with its radius, so it counts. offCorner is 100 past both
            // edges, but the corner is √(100² + 100²) ≈ 141 away, more than its radius 100, so it
            // stays out.
            Assert.Equal(new[] { "crossing", "inside" }, Overlapped(rect,
                At("inside", 1900, 900, 0), At("outside", 2100, 0, 0), At("crossing", 2100, 0, 200),
                At("above", 0, 1500, 0), At("offCorner", 2100, 1100, 100)));
        }
    }
}
