/*
 * Adds a required prioritySearchRadius to TargetSearchStat, which has already read its radius and
 * built its flag predicate before this body runs.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class PriorityTargetSearchStat : TargetSearchStat
    {
        public readonly long prioritySearchRadius;

        public PriorityTargetSearchStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            prioritySearchRadius = rule.Stats["prioritySearchRadius"][stats.level];
        }
    }
}
