using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a corrupted zombie stat
    public class CorruptedZombieStat : TitanStat {
        // the minimum time for waiting animation
        public readonly long enterPlayMinDuration;
        // the maximum additional time for waiting animation
        public readonly long enterPlayMaxDuration;
        // the duration between ticks of extra tombstone destruction
        public readonly long enterPlayTickDuration;
        // the radius of the corrupted zombie clearing tombstones to emerge from
        public readonly long enterPlayClearRadius;

        // constructor
        public CorruptedZombieStat(UnitRule rule, UnitStats stats) {
            // No arguments are passed to the base class, so TitanStat's parameterless constructor
            // runs and nothing is read for it here.
            enterPlayMinDuration = rule.Stats["enterPlayMinDuration"][stats.level];
            // This is the extra time added on top of the minimum, not an absolute maximum.
            enterPlayMaxDuration = rule.Stats["enterPlayMaxDuration"][stats.level];
            enterPlayTickDuration = rule.Stats["enterPlayTickDuration"][stats.level];
            enterPlayClearRadius = rule.Stats["enterPlayClearRadius"][stats.level];
        }
    }
}
