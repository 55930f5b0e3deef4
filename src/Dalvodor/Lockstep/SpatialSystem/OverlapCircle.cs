using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.SpatialSystem
{
    /// <summary>
    /// Circle for SpatialPartition.ListOverlappedObjects. An object is inside when any part of it
    /// touches the circle, or, with requireCenterOverlap, only when its centre lies in the circle.
    /// Distances are the partition's own octile measure.
    /// </summary>
    public class OverlapCircle : IOverlapShape
    {
        public Vector2Fixed centerPoint { get; set; }

        public long shapeRadius { get; set; }

        public bool requireCenterOverlap { get; set; }

        public bool ObjectInShape(ISpatialObject spatialObject)
        {
            if (requireCenterOverlap)
            {
                return SpatialPartition.GetDnDStyleDistance(centerPoint - spatialObject.spPosition) <= shapeRadius;
            }
            return SpatialPartition.ObjectInRadius(centerPoint, shapeRadius, spatialObject);
        }
    }
}
