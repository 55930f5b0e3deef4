/*
 * Wraps the three secondary values in LongModifier, while SingleAttackStatModifier wraps the
 * inherited primary durations as DurationModifier.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class RangeDependentAttackStatModifier : SingleAttackStatModifier
    {
        public LongModifier secondaryAttackDuration;

        public LongModifier secondaryDurationUntilDamage;

        public LongModifier secondaryAttackRange;

        public RangeDependentAttackStatModifier(RangeDependentAttackStat stat)
            : base(stat)
        {
            secondaryAttackDuration = new LongModifier(stat.secondaryAttackDuration);
            secondaryDurationUntilDamage = new LongModifier(stat.secondaryDurationUntilDamage);
            secondaryAttackRange = new LongModifier(stat.secondaryAttackRange);
        }
    }
}
