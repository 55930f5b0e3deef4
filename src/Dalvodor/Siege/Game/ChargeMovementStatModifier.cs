/*
 * Wraps each charge value of a ChargeMovementStat in an IntModifier seeded with that base value,
 * so the movement modifier built by the base constructor gains three adjustable charge fields.
 */
namespace Dalvodor.Siege.Game {
    // a charger is a kind of movement, so extends movement stat modifier
    public class ChargeMovementStatModifier : MovementStatModifier {

        public IntModifier chargeAvoidancePriority;
        public IntModifier chargeMovementSpeed;
        public IntModifier chargeActivationRange;

        public ChargeMovementStatModifier(ChargeMovementStat stat) : base(stat) {
            chargeAvoidancePriority = new IntModifier(stat.chargeAvoidancePriority);
            chargeMovementSpeed = new IntModifier(stat.chargeMovementSpeed);
            chargeActivationRange = new IntModifier(stat.chargeActivationRange);
        }
    }
}
