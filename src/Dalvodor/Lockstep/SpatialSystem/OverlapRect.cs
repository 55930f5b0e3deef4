using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.SpatialSystem
{
    /// <summary>
    /// Axis-aligned rectangle for SpatialPartition.ListOverlappedObjects: width along X and height
    /// along Y, centred on centerPoint. An object is inside when its centre is in the rectangle or
    /// its circle crosses an edge. shapeRadius must reach the corners (half the diagonal), since
    /// the partition only visits boxes within it.
    /// </summary>
    public class OverlapRect : IOverlapShape
    {
        public Vector2Fixed centerPoint { get; set; }

        public long shapeRadius { get; set; }

        public long width { get; set; }

        public long height { get; set; }

        public bool ObjectInShape(ISpatialObject spatialObject)
        {
            long halfWidth = width / 2;
            long halfHeight = height / 2;
            return SpatialPartition.ObjectInRectangle(
                centerPoint + new Vector2Fixed(halfWidth, halfHeight),
                centerPoint + new Vector2Fixed(-halfWidth, -halfHeight),
                centerPoint + new Vector2Fixed(-halfWidth, halfHeight),
                centerPoint + new Vector2Fixed(halfWidth, -halfHeight),
                spatialObject);
        }
    }
}
