/*
 * Copies twelve per-level values for a flying state from rule.Stats, all required and taken at
 * index stats.level.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class SapperStat : TitanStat
    {
        public readonly long flyingDuration;

        public readonly long flyingWildDuration;

        /// <summary>
        /// Of the flying values, only this and the two durations are long; the other nine are int.
        /// </summary>
        public readonly long flyingWallX;

        public readonly int flyingAvoidancePriority;

        public readonly int flyingMoveSpeed;

        public readonly int flyingHitRadius;

        /// <summary>
        /// The min and max turn values are read as separate keys; nothing here checks that each min
        /// is at most its max.
        /// </summary>
        public readonly int flyingMinTurnDuration;

        public readonly int flyingMaxTurnDuration;

        public readonly int flyingMinTurnSpeed;

        public readonly int flyingMaxTurnSpeed;

        public readonly int flyingBaseTurnSpeed;

        public readonly int chanceToGoWild;

        /// <summary>
        /// No base arguments are passed, so TitanStat runs its parameterless constructor with
        /// neither rule nor stats.
        /// </summary>
        public SapperStat(UnitRule rule, UnitStats stats)
        {
            flyingDuration = rule.Stats["flyingDuration"][stats.level];
            flyingWildDuration = rule.Stats["flyingWildDuration"][stats.level];
            flyingWallX = rule.Stats["flyingWallX"][stats.level];
            flyingAvoidancePriority = rule.Stats["flyingAvoidancePriority"][stats.level];
            flyingMoveSpeed = rule.Stats["flyingMoveSpeed"][stats.level];
            flyingHitRadius = rule.Stats["flyingHitRadius"][stats.level];
            flyingMinTurnDuration = rule.Stats["flyingMinTurnDuration"][stats.level];
            flyingMaxTurnDuration = rule.Stats["flyingMaxTurnDuration"][stats.level];
            flyingMinTurnSpeed = rule.Stats["flyingMinTurnSpeed"][stats.level];
            flyingMaxTurnSpeed = rule.Stats["flyingMaxTurnSpeed"][stats.level];
            flyingBaseTurnSpeed = rule.Stats["flyingBaseTurnSpeed"][stats.level];
            chanceToGoWild = rule.Stats["chanceToGoWild"][stats.level];
        }
    }
}
