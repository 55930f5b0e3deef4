using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // Huntress stat
    public class HuntressStat : TitanStat {
        // duration after spinning before she's able to spin again
        public readonly long spinCoolDownDuration;
        // max times she can attack by spinning before she's not allowed to spin anymore
        public readonly int maxSpinAttacks;

        // constructor
        public HuntressStat(UnitRule rule, UnitStats stats) {
            // No arguments are passed to the base class, so TitanStat's parameterless constructor
            // runs. Both keys are required.
            spinCoolDownDuration = rule.Stats["spinCoolDownDuration"][stats.level];
            // This is an int that caps the number of spin attacks.
            maxSpinAttacks = rule.Stats["maxSpinAttacks"][stats.level];
        }
    }
}
