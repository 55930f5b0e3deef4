/*
 * Copies two retreat points, each read as separate X and Y keys, and a stop distance for the
 * unit's level; all keys are required.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class SniperStat : TitanStat
    {
        /// <summary>
        /// Unlike MultipleAttackStat's offsets, these coordinates are not negated for other
        /// players; every player gets the same values.
        /// </summary>
        public readonly long frontRetreatPointX;

        public readonly long frontRetreatPointY;

        public readonly long rearRetreatPointX;

        public readonly long rearRetreatPointY;

        public readonly long retreatStopDistance;

        public SniperStat(UnitRule rule, UnitStats stats)
        {
            frontRetreatPointX = rule.Stats["frontRetreatPointX"][stats.level];
            frontRetreatPointY = rule.Stats["frontRetreatPointY"][stats.level];
            rearRetreatPointX = rule.Stats["rearRetreatPointX"][stats.level];
            rearRetreatPointY = rule.Stats["rearRetreatPointY"][stats.level];
            retreatStopDistance = rule.Stats["retreatStopDistance"][stats.level];
        }
    }
}
