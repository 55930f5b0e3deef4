using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a fear on death stat
    public class FearDeathStat : DeathStat {
        // the duration of the fear
        public readonly long fearEffectDuration;
        // the range of the effect
        public readonly long fearEffectRange;
        // whether the fear can affect air units
        public readonly bool canTargetAir;

        // constructor
        public FearDeathStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // This uses the same key name as FearDamageStat, so a rule table holding both stats
            // shares one value.
            fearEffectDuration = rule.Stats["fearEffectDuration"][stats.level];
            fearEffectRange = rule.Stats["fearEffectRange"][stats.level];
            // Any nonzero value enables air targets. This flag has no wrapper in the modifier.
            canTargetAir = (rule.Stats["fearTargetsAir"][stats.level] != 0);
        }
    }
}
