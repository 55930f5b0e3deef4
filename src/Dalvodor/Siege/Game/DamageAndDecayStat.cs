using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a damage and decay stat
    public class DamageAndDecayStat : DamageStat {
        // the duration between ticks of rot
        public readonly long tickDuration;
        // the amount of rot on hit (that turns into damage over time) per tick
        public readonly long decayPerTick;
        // the amount of rot on hit (that turns into damage over time) per tick vs titans
        public readonly long decayPerTickTitan;
        // the duration of the slow
        public readonly long slowDuration;
        // the percentage of move speed slowed
        public readonly int moveSpeedMultiplierDecrease;

        // constructor
        public DamageAndDecayStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // The base damage values are read before these five decay values.
            tickDuration = rule.Stats["tickDuration"][stats.level];
            decayPerTick = rule.Stats["decayPerTick"][stats.level];
            // Titan targets use their own per-tick value instead of decayPerTick.
            decayPerTickTitan = rule.Stats["decayPerTickTitan"][stats.level];
            slowDuration = rule.Stats["slowDuration"][stats.level];
            // This is a percentage held as an int, while the other decay values are longs.
            moveSpeedMultiplierDecrease = rule.Stats["moveSpeedMultiplierDecrease"][stats.level];
        }
    }
}
