using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a fear damage stat
    public class FearDamageStat : DamageStat {
        // the duration of the fear being applied
        public readonly long fearEffectDuration;

        // constructor
        public FearDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // This key is read after the base damage values, and the key must exist.
            fearEffectDuration = rule.Stats["fearEffectDuration"][stats.level];
        }
    }
}
