/*
 * Wraps prioritySearchRadius in a LongModifier; the base class wraps targetSearchRadius and reuses
 * the stat's predicate.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class PriorityTargetSearchStatModifier : TargetSearchStatModifier
    {
        public LongModifier prioritySearchRadius;

        public PriorityTargetSearchStatModifier(PriorityTargetSearchStat stat) : base(stat)
        {
            prioritySearchRadius = new LongModifier(stat.prioritySearchRadius);
        }
    }
}
