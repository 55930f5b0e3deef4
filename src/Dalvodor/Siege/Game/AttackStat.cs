/*
 * Holds a unit's attack range, read from the rule at its level, and a modifier that wraps that
 * range in an IntModifier so effects can scale it while the base stays fixed.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;

using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class AttackStat
    {
        public readonly int attackRange;

		public AttackStat(UnitRule rule, UnitStats stats)
        {
            this.attackRange = (int)rule.Stats["attackRange"][stats.level];
        }
    }

    public class AttackStatModifier
    {
        public IntModifier attackRange;
        public long currentDamageMultiplier;

        public AttackStatModifier(AttackStat stat)
        {
            attackRange = new IntModifier(stat.attackRange);
        }
    }
}
