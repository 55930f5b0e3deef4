using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a corrupted damage stat
    public class CorruptedDamageStat : DamageStat {
        // the duration of the corruption being applied
        public readonly long corruptedEffectDuration;
        // the duration between ticks of corruption
        public readonly long corruptedTickDuration;
        // the damage per tick
        public readonly long corruptedDamagePerTick;
        // the radius of the corruption effect
        public readonly long corruptedDamageRadius;
        // the percentage of heal reduced for the corruption
        public readonly long corruptedHealingReduced;

        // constructor
        public CorruptedDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // All five keys must be in the table. None of these reads is guarded by ContainsKey.
            corruptedEffectDuration = rule.Stats["corruptedEffectDuration"][stats.level];
            corruptedTickDuration = rule.Stats["corruptedTickDuration"][stats.level];
            corruptedDamagePerTick = rule.Stats["corruptedDamagePerTick"][stats.level];
            corruptedDamageRadius = rule.Stats["corruptedDamageRadius"][stats.level];
            // This value has no wrapper in CorruptedDamageStatModifier, so effects cannot change
            // it.
            corruptedHealingReduced = rule.Stats["corruptedHealingReduced"][stats.level];
        }

        // check if target can be corrupted; dead units and buildings can't
        public virtual bool IsTargetCorruptionUnitValid(Unit targetUnit) {
            // The alive check comes first, so a dead building returns false without reaching its
            // modifier.
            if (!targetUnit.Alive) {
                return false; // don't affect dead guys
            }
            // This reads the modifier's current value rather than the stat, so effects that change
            // isBuilding also change this result.
            if ((bool)targetUnit.unitStatsModifier.lifeStat.isBuilding) {
                return false; // don't affect buildings
            }
            return true;
        }
    }
}
