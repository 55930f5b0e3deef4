/*
 * Finds the units inside a circle for radius spells. As an OverlapCircle, it sets its own shape
 * from the card's RadiusSpellCardStat and then asks the spatial partition for the objects that
 * overlap it. Objects must pass the stat's flag check inside the partition query. After that, only
 * Units that also pass the stat's UnitValidityCheck are yielded.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class RadiusSpellTargetingHandler : OverlapCircle
    {
        /// <summary>
        /// This is an iterator, so the cast, the shape setup and the partition query all run on the
        /// first MoveNext, not at the call. A wrong stat type therefore fails only when enumeration
        /// starts, and each fresh enumeration queries again with the values it sets.
        /// </summary>
        public IEnumerable<Unit> GetInitialTargets(GameSimulationContext gameSimulationContext, Vector2Fixed origin, CardStat cardStats)
        {
            RadiusSpellCardStat radiusSpellStats = (RadiusSpellCardStat)cardStats;
            centerPoint = origin;
            shapeRadius = radiusSpellStats.spellRadius;
            requireCenterOverlap = radiusSpellStats.requireUnitCenter;
            // centerPoint, shapeRadius and requireCenterOverlap are fields of this instance, so
            // every enumeration on the same handler overwrites the values set by the previous one.
            IEnumerable<ISpatialObject> hits = gameSimulationContext.spatialPartition.ListOverlappedObjects(this, radiusSpellStats.FlagValidityCheck);
            {
                foreach (ISpatialObject hit in hits)
                {
                    Unit unit = hit as Unit;
                    // Spatial objects that are not Units are skipped without error.
                    if (unit != null && radiusSpellStats.UnitValidityCheck(unit))
                        yield return unit;
                }
            }
        }

        /// <summary>
        /// Works like GetInitialTargets except that shapeRadius comes from the radius argument, so
        /// the stat's spellRadius is ignored. The centre-overlap setting and both checks still come
        /// from the stat.
        /// </summary>
        public IEnumerable<Unit> GetTargetsOverrideRadius(GameSimulationContext gameSimulationContext, Vector2Fixed origin, long radius, CardStat cardStats)
        {
            RadiusSpellCardStat radiusSpellStats = (RadiusSpellCardStat)cardStats;
            centerPoint = origin;
            shapeRadius = radius;
            requireCenterOverlap = radiusSpellStats.requireUnitCenter;
            IEnumerable<ISpatialObject> hits = gameSimulationContext.spatialPartition.ListOverlappedObjects(this, radiusSpellStats.FlagValidityCheck);
            {
                foreach (ISpatialObject hit in hits)
                {
                    Unit unit = hit as Unit;
                    if (unit != null && radiusSpellStats.UnitValidityCheck(unit))
                        yield return unit;
                }
            }
        }
    }
}
