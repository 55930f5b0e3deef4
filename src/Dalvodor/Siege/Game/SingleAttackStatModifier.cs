/*
 * Wraps the three single-attack timings in DurationModifier after AttackStatModifier has wrapped
 * the AttackStat values.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SingleAttackStatModifier : AttackStatModifier
    {
        public DurationModifier attackDuration;

        public DurationModifier durationUntilDamage;

        public DurationModifier firstAttackDelayDuration;

        /// <summary>
        /// firstAttackDelayDuration is wrapped even when it holds the default 0.
        /// </summary>
        public SingleAttackStatModifier(SingleAttackStat stat) : base(stat)
        {
            attackDuration = new DurationModifier(stat.attackDuration);
            durationUntilDamage = new DurationModifier(stat.durationUntilDamage);
            firstAttackDelayDuration = new DurationModifier(stat.firstAttackDelayDuration);
        }
    }
}
