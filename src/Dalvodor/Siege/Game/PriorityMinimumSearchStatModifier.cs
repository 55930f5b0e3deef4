/*
 * Wraps minimumSearchRadius in a LongModifier after the base classes wrap the priority and normal
 * search radii.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class PriorityMinimumSearchStatModifier : PriorityTargetSearchStatModifier
    {
        public LongModifier minimumSearchRadius;

        public PriorityMinimumSearchStatModifier(PriorityMinimumSearchStat stat) : base(stat)
        {
            minimumSearchRadius = new LongModifier(stat.minimumSearchRadius);
        }
    }
}
