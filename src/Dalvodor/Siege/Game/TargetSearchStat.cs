/*
 * Reads a search radius and builds a predicate that matches object flags against this unit's
 * search mask.
 */
using System;
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class TargetSearchStat
    {
        public readonly long targetSearchRadius;

        private int targetSearchFlags;

        public readonly Predicate<int> targetVerificationPredicate;

        public TargetSearchStat(UnitRule rule, UnitStats stats)
        {
            targetSearchRadius = rule.Stats["targetSearchRadius"][stats.level];
            // The side bit is the opposite of the one SpatialStat gives this player's own units:
            // player 0 searches bit 2 and any other player bit 1. Bit 4 is always set, and 8 only
            // if the unit can attack flying; for example, player 0 that can attack flying gets
            // 2|4|8 = 14.
            targetSearchFlags |= ((stats.playerIndex == 0) ? 2 : 1);
            targetSearchFlags |= 4;
            if (rule.Stats["canAttackFlying"][stats.level] != 0)
            {
                targetSearchFlags |= 8;
            }
            targetVerificationPredicate = (int targetObjectFlags) => GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, targetSearchFlags);
        }
    }
}
