/*
 * Bundles grid box counts, box size, coordinate offsets, radius limits and a neighbor distance
 * flag into a value type that is copied on assignment.
 */
namespace Dalvodor.Lockstep.SpatialSystem
{
	public struct SpatialPartitionParameters
	{
		public long boxDimension;

		public int boxesPerRow;

		public int boxesPerColumn;

		public long xCoordinateOffset;

		public long yCoordinateOffset;

		public long maximumSmallObjectRadius;

		public long minimumHugeObjectRadius;

		public bool doDistanceCheckForNeighbors;
	}
}
