/*
 * Wraps the search radius in a LongModifier and reuses the stat's predicate object as is, so both
 * test the same mask.
 */
using System;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class TargetSearchStatModifier
    {
        public LongModifier targetSearchRadius;

        public readonly Predicate<int> targetVerificationPredicate;

        public TargetSearchStatModifier(TargetSearchStat stat)
        {
            targetSearchRadius = new LongModifier(stat.targetSearchRadius);
            targetVerificationPredicate = stat.targetVerificationPredicate;
        }
    }
}
