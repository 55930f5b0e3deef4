using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a knockback stat; for generality; can be shared between objects (spells, enemies)
    public class KnockbackStat {
        // the knockback velocity
        public readonly long knockbackVelocity;
        // the duration of which they'll be knocked back
        public readonly long knockbackDuration;

        // constructor 
        public KnockbackStat(UnitRule rule, UnitStats stats) {
            // Both values are longs, and both keys are required.
            knockbackVelocity = rule.Stats["knockbackVelocity"][stats.level];
            knockbackDuration = rule.Stats["knockbackDuration"][stats.level];
        }
    }
}
