/*
 * Switches a unit to charge movement while it moves on its own toward a building target within
 * chargeActivationRange, and back to normal movement otherwise. usingChargeMovement records the
 * current mode, so base stats are rewritten only when the mode changes.
 */
namespace Dalvodor.Siege.Game
{
    public class ChargeBuildingEffect : IUnitEffect
    {
        public ChargeMovementStatModifier stat;
        
        private bool usingChargeMovement;

        public ChargeBuildingEffect()
        {
        }

        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            bool chargeNow = false;
            if (unit.unitAttack.currentTarget != null && unit.unitMovement.unitSelfControlled && unit.unitMovement.unitMoving &&
                unit.unitAttack.currentTarget.unitStatsModifier.lifeStat.isBuilding)
            {
                var difference = unit.unitAttack.currentTarget.Position - unit.Position;
                long distance =
                    Lockstep.SpatialSystem.SpatialPartition.GetDnDStyleDistance(difference);

                if (distance <= stat.chargeActivationRange)
                    chargeNow = true;
            }

            // Entering charge sets the charge avoidance priority and speed as new base stats and
            // sets overrideDeceleration. Leaving restores both base stats from the unit's
            // unmodified unitStats and clears the flag.
            if (usingChargeMovement != chargeNow)
            {
                if (chargeNow)
                {
                    unit.unitStatsModifier.movementStat.avoidancePriority.SetNewBaseStat(
                        stat.chargeAvoidancePriority);

                    unit.unitStatsModifier.movementStat.movementSpeed.SetNewBaseStat(stat.chargeMovementSpeed);

                    // The current speed is set straight away on entering charge; no such call is
                    // made when leaving.
                    unit.unitMovement.SetCurrentSpeed(unit, unit.unitStatsModifier.movementStat.movementSpeed);
                    unit.unitMovement.overrideDeceleration = true;
                }
                else
                {
                    unit.unitStatsModifier.movementStat.avoidancePriority.SetNewBaseStat(unit.unitStatsModifier
                        .unitStats.movementStat.avoidancePriority);

                    unit.unitStatsModifier.movementStat.movementSpeed.SetNewBaseStat(unit.unitStatsModifier.unitStats
                        .movementStat.movementSpeed);

                    unit.unitMovement.overrideDeceleration = false;
                }

                usingChargeMovement = chargeNow;
            }

            return true;
        }

        public void EffectAdded(Unit unit)
        {
        }

        public void EffectRemoved(Unit unit)
        {
        }
    }
}
