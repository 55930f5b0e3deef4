/*
 * Gives a unit a timed charge that triggers when enough targets crowd around it, knocking back
 * each eligible unit it reaches once per charge. Two countdowns move it between idle, charging and
 * cooldown. A charge starts only when the cooldown is spent and the unit is moving on its own with
 * at least targetsRequired non-building targets within chargeActivationRange. usingChargeMovement
 * records the mode, so stats, animation and the seek target change only on transitions.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class ChargeCastleEffect : IUnitEffect
    {
        public ChargeMovementStatModifier stat;
        public bool usingChargeMovement;

        private long chargeTimeRemaining;
        private long chargeCooldownRemaining;

        private OverlapCircle overlapCircle = new OverlapCircle();

        /// <summary>
        /// These values are fixed: 5 targets, a 2000 ms charge and a 20000 ms cooldown, none of
        /// them read from stats.
        /// </summary>
        private int targetsRequired = 5;
        private long chargeDuration = 2000;
        private long cooldownDuration = 20000;

        private List<Unit> unitsHit = new List<Unit>();
        
        public ChargeCastleEffect()
        {
        }

        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            bool chargeNow = false;
            // The cooldown falls during charges too, but is reset in full when a charge ends.
            // Starting at zero makes the first charge available at once.
            chargeCooldownRemaining -= elapsedMilliseconds;
            if (usingChargeMovement)
            {
                chargeNow = true;
                chargeTimeRemaining -= elapsedMilliseconds;
                // With 50 ms updates, a 2000 ms charge ends on its 40th update, and that update
                // still runs the knockback scan below.
                if (chargeTimeRemaining <= 0)
                {
                    chargeCooldownRemaining = cooldownDuration;
                    chargeNow = false;
                }

                overlapCircle.centerPoint = unit.Position;
                overlapCircle.shapeRadius = (int) unit.unitStatsModifier.attackStat.attackRange;
                // The scan radius is the unit's attack range, and candidates pass the unit's own
                // target-search predicate.
                foreach (Unit target in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                {
                    // Buildings and titans are never knocked back. unitsHit allows each other unit
                    // only one knockback per charge.
                    if (!target.unitStatsModifier.lifeStat.isBuilding && !target.unitStatsModifier.lifeStat.isTitan && !unitsHit.Contains(target))
                    {
                        unitsHit.Add(target);
                        // Pushes the target directly away from the charger at knockbackVelocity
                        // for knockbackDuration, both taken from the charger's stats.
                        Lockstep.Math.Vector2Fixed newSpeed = (target.Position - unit.Position).Normalized * unit.unitStatsModifier.unitStats.knockbackStat.knockbackVelocity;
                        target.unitMovement.ForceMovement(target, unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration, newSpeed);
                    }
                    
                }
            }
            else if (chargeCooldownRemaining <= 0 && unit.unitMovement.unitSelfControlled && unit.unitMovement.unitMoving)
            {
                int nearbyNonBuildingTargetCount = 0;
                
                overlapCircle.centerPoint = unit.Position;
                overlapCircle.shapeRadius = (int) stat.chargeActivationRange;
                foreach (Unit target in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                {
                    // Buildings in range do not count toward targetsRequired.
                    if (!target.unitStatsModifier.lifeStat.isBuilding)
                    {
                        nearbyNonBuildingTargetCount++;
                    }
                }

                if (nearbyNonBuildingTargetCount >= targetsRequired)
                {
                    chargeNow = true;
                    chargeTimeRemaining = chargeDuration;
                }
            }

            if (usingChargeMovement != chargeNow)
            {
                if (chargeNow)
                {
                    unit.unitVisualizer.SetAnimationMode(1);
                    unit.unitStatsModifier.movementStat.avoidancePriority.SetNewBaseStat(
                        stat.chargeAvoidancePriority);

                    unit.unitStatsModifier.movementStat.movementSpeed.SetNewBaseStat(stat.chargeMovementSpeed);
                    // On charging, the unit is set to seek its default target.
                    unit.SetSeekOther(unit.GetDefaultTarget(), 100);
                }
                else
                {
                    unit.unitVisualizer.SetAnimationMode(0);
                    unit.unitStatsModifier.movementStat.avoidancePriority.SetNewBaseStat(unit.unitStatsModifier
                        .unitStats.movementStat.avoidancePriority);

                    unit.unitStatsModifier.movementStat.movementSpeed.SetNewBaseStat(unit.unitStatsModifier.unitStats
                        .movementStat.movementSpeed);
                    // Clearing here lets units hit in this charge be knocked back again in the
                    // next one.
                    unitsHit.Clear();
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
