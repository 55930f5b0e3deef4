/*
 * Adds a second set of attack timing and range to SingleAttackStat; all three keys are required.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class RangeDependentAttackStat : SingleAttackStat
    {
        public readonly long secondaryAttackDuration;

        public readonly long secondaryDurationUntilDamage;

        public readonly long secondaryAttackRange;

        public RangeDependentAttackStat(UnitRule rule, UnitStats stats)
            : base(rule, stats)
        {
            // Read from the key secondaryAttackSpeed, not secondaryAttackDuration. These three
            // values are stored as long, unlike the base class's int attackDuration.
            secondaryAttackDuration = rule.Stats["secondaryAttackSpeed"][stats.level];
            secondaryDurationUntilDamage = rule.Stats["secondaryDurationUntilDamage"][stats.level];
            secondaryAttackRange = rule.Stats["secondaryAttackRange"][stats.level];
        }
    }
}
