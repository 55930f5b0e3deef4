/*
 * Reads three charge values for the unit's level from the rule's stat table, after the
 * MovementStat base constructor runs.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a charger is a kind of movement, so extends movement stat
    public class ChargeMovementStat : MovementStat {
        public readonly int chargeAvoidancePriority;
        public readonly int chargeMovementSpeed;
        public readonly int chargeActivationRange;

        public ChargeMovementStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // Each key is read without a presence check, unlike the optional keys in LifeStat.
            chargeAvoidancePriority = rule.Stats["chargeAvoidancePriority"][stats.level];
            chargeMovementSpeed = rule.Stats["chargeMovementSpeed"][stats.level];
            chargeActivationRange = rule.Stats["chargeActivationRange"][stats.level];
        }
    }
}
