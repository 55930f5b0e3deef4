/*
 * Adds a required minimumSearchRadius to the priority search stats; the base constructors run
 * first, so all three search radii are read for the same level.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class PriorityMinimumSearchStat : PriorityTargetSearchStat
    {
        public readonly long minimumSearchRadius;

        public PriorityMinimumSearchStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            minimumSearchRadius = rule.Stats["minimumSearchRadius"][stats.level];
        }
    }
}
