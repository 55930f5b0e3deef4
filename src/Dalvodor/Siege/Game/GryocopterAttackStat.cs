using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // gyrocopter attack stat
    public class GyrocopterAttackStat : MultipleAttackStat {
        // the delay between missiles in a small volley
        public readonly int individualMissileDelay;

        // constructor
        public GyrocopterAttackStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // This is read after the MultipleAttackStat base values.
            individualMissileDelay = rule.Stats["individualMissileDelay"][stats.level];
        }
    }

    /// <summary>
    /// Modifier for the gyrocopter attack, built on the multiple-attack modifier.
    /// </summary>
    public class GyrocopterAttackStatModifier : MultipleAttackStatModifier {
        // the delay between missiles in a small volley
        public IntModifier missileLaunchDelay;

        // constructor
        public GyrocopterAttackStatModifier(GyrocopterAttackStat stat) : base(stat) {
            // The wrapper has a different name from the stat field, missileLaunchDelay versus
            // individualMissileDelay, but holds the same value.
            missileLaunchDelay = new IntModifier(stat.individualMissileDelay);
        }
    }
}
