/*
 * Copies eight per-level values for the berserk state from rule.Stats, all required and indexed by
 * stats.level.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class OrcBerserkerStat : TitanStat
    {
        public readonly long berserkDuration;

        public readonly long berserkCooldownDuration;

        public readonly long berserkHealthRegen;

        public readonly long berserkDamageMultiplier;

        public readonly long berserkAttackSpeedMultiplier;

        public readonly long berserkMoveSpeedMultiplier;

        /// <summary>
        /// Stored exactly as configured; no scaling is applied here.
        /// </summary>
        public readonly long berserkTriggerHealthPercent;

        public readonly long berserkJumpAttackCooldown;

        /// <summary>
        /// No base arguments are passed, so TitanStat runs its parameterless constructor and
        /// receives neither rule nor stats.
        /// </summary>
        public OrcBerserkerStat(UnitRule rule, UnitStats stats)
        {
            berserkDuration = rule.Stats["berserkDuration"][stats.level];
            berserkCooldownDuration = rule.Stats["berserkCooldownDuration"][stats.level];
            berserkHealthRegen = rule.Stats["berserkHealthRegen"][stats.level];
            berserkDamageMultiplier = rule.Stats["berserkDamageMultiplier"][stats.level];
            berserkAttackSpeedMultiplier = rule.Stats["berserkAttackSpeedMultiplier"][stats.level];
            berserkMoveSpeedMultiplier = rule.Stats["berserkMoveSpeedMultiplier"][stats.level];
            berserkTriggerHealthPercent = rule.Stats["berserkTriggerHealthPercent"][stats.level];
            berserkJumpAttackCooldown = rule.Stats["berserkJumpAttackCooldown"][stats.level];
        }
    }
}
