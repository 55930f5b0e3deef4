/*
 * Wraps the unit radius in a LongModifier and both of SpatialStat's flag values in
 * ObjectFlagModifier, each built from the stat's computed value.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SpatialStatModifier
    {
        public LongModifier unitRadius;

        public ObjectFlagModifier unitObjectFlags;

        public ObjectFlagModifier avoidanceSearchFlags;

        public SpatialStatModifier(SpatialStat spatialStat)
        {
            unitRadius = new LongModifier(spatialStat.unitRadius);
            unitObjectFlags = new ObjectFlagModifier(spatialStat.unitObjectFlags);
            avoidanceSearchFlags = new ObjectFlagModifier(spatialStat.avoidanceSearchFlags);
        }
    }
}
