/*
 * Reads single-attack timing on top of AttackStat. attackDuration and durationUntilDamage are
 * required, and firstAttackDelayDuration defaults to 0 when its key is missing.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class SingleAttackStat : AttackStat
    {
        public readonly int attackDuration;

        public readonly int durationUntilDamage;

        public readonly int firstAttackDelayDuration;

        /// <summary>
        /// MultipleAttackStat reads these fields as fallbacks, which works because this body
        /// finishes before a derived constructor's body starts.
        /// </summary>
        public SingleAttackStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            attackDuration = rule.Stats["attackDuration"][stats.level];
            durationUntilDamage = rule.Stats["durationUntilDamage"][stats.level];
            if (rule.Stats.ContainsKey("firstAttackDelayDuration"))
            {
                firstAttackDelayDuration = rule.Stats["firstAttackDelayDuration"][stats.level];
            }
            else
            {
                firstAttackDelayDuration = 0;
            }
        }
    }
}
