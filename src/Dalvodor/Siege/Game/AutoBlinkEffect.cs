/*
 * Lets a unit blink past its current non-building target once a cooldown elapses, then grants a
 * short damage immunity. Two countdowns, one for the blink cooldown and one for immunity, fall on
 * every update. The damageImmunityActive flag keeps each SetDamageImmune call paired with one
 * RemoveDamageImmune. The effect never ends on its own.
 */
namespace Dalvodor.Siege.Game
{
    public class AutoBlinkEffect : IUnitEffect
    {
        public BlinkMovementStatModifier stat;

        private long currentBlinkCooldownDuration;

        private bool damageImmunityActive;
        private long currentDamageImmuneDuration;

        public AutoBlinkEffect()
        {
        }

        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            // Both counters keep falling below zero while idle, so a ready blink stays ready until
            // the other conditions are met.
            currentBlinkCooldownDuration -= elapsedMilliseconds;
            currentDamageImmuneDuration -= elapsedMilliseconds;
            if (currentDamageImmuneDuration <= 0 && damageImmunityActive)
            {
                RemoveDamageImmunity(unit);
            }

            if (currentBlinkCooldownDuration <= 0 && unit.unitAttack.currentTarget != null &&
                unit.unitMovement.unitSelfControlled && unit.unitMovement.unitMoving)
            {
                // Buildings are never blinked to, and returning here leaves the cooldown
                // untouched.
                if (unit.unitAttack.currentTarget.unitStatsModifier.lifeStat.isBuilding)
                {
                    return true;
                }

                var difference = unit.unitAttack.currentTarget.Position - unit.Position;
                long newDistanceToTarget =
                    Lockstep.SpatialSystem.SpatialPartition.GetDnDStyleDistance(difference);

                if (newDistanceToTarget <= stat.blinkTargetDistance)
                {
                    unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(
                        GameConstants.UnitEffectId.NinjaBlink,
                        unit);

                    //Blink
                    var outwardPositionOffset = difference.Normalized * (newDistanceToTarget +
                                                                         unit.spRadius +
                                                                         unit.unitAttack.currentTarget
                                                                             .spRadius);
                    // The offset points from the unit toward the target. Its length is the
                    // measured distance plus both radii, so the unit lands beyond the target's
                    // position, on its far side.
                    unit.Position = unit.Position + outwardPositionOffset;

                    // Any immunity still running is removed first, so the unit's immune state is
                    // set again rather than stacked.
                    if (currentDamageImmuneDuration > 0 && damageImmunityActive)
                    {
                        RemoveDamageImmunity(unit);
                    }

                    SetDamageImmunity(unit);

                    // The cooldown restarts only after a successful blink. Failing the distance
                    // test leaves it at or below zero for the next update.
                    currentBlinkCooldownDuration = stat.blinkCooldownDuration;
                }
            }

            return true;
        }

        private void SetDamageImmunity(Unit unit)
        {
            unit.unitLife.SetDamageImmune();
            currentDamageImmuneDuration = stat.damageImmuneDuration;
            damageImmunityActive = true;
        }

        private void RemoveDamageImmunity(Unit unit)
        {
            unit.unitLife.RemoveDamageImmune();
            damageImmunityActive = false;
        }

        public void EffectAdded(Unit unit)
        {
            // The first blink waits blinkInitialCooldown instead of the regular cooldown.
            currentBlinkCooldownDuration = stat.blinkInitialCooldown;
        }

        public void EffectRemoved(Unit unit)
        {
            // Clears the immunity granted by this effect so it does not outlive the effect.
            if (currentDamageImmuneDuration > 0 && damageImmunityActive)
            {
                RemoveDamageImmunity(unit);
            }
        }
    }
}
