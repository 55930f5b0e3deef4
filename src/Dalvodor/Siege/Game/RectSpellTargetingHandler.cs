/*
 * Finds units inside a rectangle for rect spells. It either acts as an OverlapRect whose centre,
 * size and bounding radius come from a RectSpellCardStat, or uses a rectangle and predicates
 * supplied by the caller. Both methods are lazy iterators, so the setup and the partition query
 * run only when enumeration starts. Hits must pass the flag predicate inside the query and the
 * unit predicate after it, and non-Unit objects are dropped.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class RectSpellTargetingHandler : OverlapRect
    {
        public IEnumerable<Unit> GetInitialTargets(GameSimulationContext gameSimulationContext, Vector2Fixed origin, CardStat cardStats)
        {
            RectSpellCardStat rectSpellStats = (RectSpellCardStat)cardStats;
            // These writes go to this instance's shape fields, so each enumeration overwrites the
            // values left by the previous one.
            centerPoint = origin;
            height = rectSpellStats.height;
            width = rectSpellStats.width;
            shapeRadius = rectSpellStats.shapeRadius;
            IEnumerable<ISpatialObject> hits = gameSimulationContext.spatialPartition.ListOverlappedObjects(this, rectSpellStats.FlagValidityCheck);
            {
                foreach (ISpatialObject hit in hits)
                {
                    Unit unit = hit as Unit;
                    if (unit != null && rectSpellStats.UnitValidityCheck(unit))
                        yield return unit;
                }
            }
        }
        /// <summary>
        /// On the first MoveNext this moves the caller's effectArea to origin and leaves it there
        /// afterwards. This handler's own shape fields are not used, and the size and radius of
        /// effectArea are whatever the caller set.
        /// </summary>
        public IEnumerable<Unit> GetTargetsInRect(GameSimulationContext gameSimulationContext, OverlapRect effectArea, Vector2Fixed origin, Predicate<int> FlagValidityCheck, Predicate<Unit> UnitValidityCheck)
        {
            effectArea.centerPoint = origin;

            IEnumerable<ISpatialObject> hits = gameSimulationContext.spatialPartition.ListOverlappedObjects(effectArea, FlagValidityCheck);
            {
                foreach (ISpatialObject hit in hits)
                {
                    Unit unit = hit as Unit;
                    if (unit != null && UnitValidityCheck(unit))
                        yield return unit;
                }
            }
        }
    }
}
