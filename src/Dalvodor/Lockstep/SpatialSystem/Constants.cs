namespace Dalvodor.Lockstep.SpatialSystem
{
    public class Constants
    {
        /// <summary>
        /// Flag masks for spatial queries; Objects finds what SpatialFlags.AS_OBJECT marks.
        /// </summary>
        public enum SpatialHashQuery
        {
            Objects = (int)SpatialFlags.AS_OBJECT
        }
    }
}
