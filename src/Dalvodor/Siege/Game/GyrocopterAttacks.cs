/*
 * Runs several ranged attack slots as one group, with slot 0's phase steering every slot. A target
 * search is scheduled for each slot, and each result comes back through TargetFound. Only slot 0's
 * target decides whether the unit moves, stops and starts the volley. During StartingAttack each
 * slot launches its own projectile after a staggered delay; after that, slot 0's timer alone
 * decides when every slot returns to searching. The two verify methods keep slots from sharing a
 * unit, with exceptions for buildings and, in the second pass, titans.
 */
namespace Dalvodor.Siege.Game {

    using Dalvodor.Lockstep.Math;

    using Dalvodor.Lockstep.SpatialSystem;

    public class GyrocopterAttacks : MultipleRangedAttacks {

        /// <summary>
        /// The single current target is slot 0's target, so ApproachTarget and the range checks
        /// follow the lead slot.
        /// </summary>
        public override Unit currentTarget {
            get { return attackerStatuses[0].currentAttackTarget; }
            set { attackerStatuses[0].currentAttackTarget = value; }
        }

        public override void Attack(Unit unit, long elapsedMilliseconds) {
            GyrocopterAttackStatModifier attackModifier = unit.unitStatsModifier.attackStat as GyrocopterAttackStatModifier;
            // Only slot 0's phase is switched on. The other slots' phases are updated inside the
            // loops but never choose the case.
            switch (attackerStatuses[0].currentAttackPhase) {
                case AttackPhase.StartTargetSearch: {
                        // Returning leaves the phase at StartTargetSearch, so the search is tried
                        // again on each tick until the unit is no longer immobilized.
                        if (unit.unitMovement.MovementState == MovementState.Immobilized || unit.unitMovement.DesiredMovementState == MovementState.Immobilized) {
                            return;
                        }
                        ClearAttackTargets(attackModifier);
                        // schedule target search
                        for (int i = 0; i < attackModifier.numberOfAttacks; i++) {
                            // The slot index goes with the request, so the result is routed back
                            // to TargetFound for the same slot.
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
                            attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
                        }

                    }
                    break;

                case AttackPhase.WaitingForTarget: {
                        // wait for target
                    }
                    break;

                case AttackPhase.ApproachingTarget: {
                        // Only slot 0's target is checked here; other slots may hold missing or
                        // dead targets and still join the volley.
                        if (attackerStatuses[0].currentAttackTarget == null || !attackerStatuses[0].currentAttackTarget.Alive) {
                            ClearAttackTargets(attackModifier);
                            // schedule target search
                            for (int i = 0; i < attackModifier.numberOfAttacks; i++) {
                                unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
                                attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
                            }

                        } else if (
							SpatialPartition.ValidObjectInRadius(unit.Position, (int)attackModifier.attackRange, attackerStatuses[0].currentAttackTarget,
                                                                   unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
                            // If Stop fails, nothing changes and the range check repeats on the
                            // next tick.
                            if (unit.unitMovement.Stop(unit)) {
                                for (int i = 0; i < attackModifier.numberOfAttacks; i++) {
                                    if (attackerStatuses[i].currentAttackTarget != null) {
                                        (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(i, attackerStatuses[i].currentAttackTarget.unitVisualizer);
                                    }
                                    // Every slot enters StartingAttack, even one without a target,
                                    // and all slots start from the same elapsed time.
                                    attackerStatuses[i].currentAttackPhase = AttackPhase.StartingAttack;
                                    attackerStatuses[i].currentAttackElapsedMilliseconds = elapsedMilliseconds;
                                }
                            }
                        } else {
                            // Unlike TargetFound, losing range here does not move the unit toward
                            // the target; it drops every target and searches again.
                            ClearAttackTargets(attackModifier);
                            // schedule target search
                            for (int i = 0; i < attackModifier.numberOfAttacks; i++) {
                                unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
                                attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
                            }
                        }
                    }
                    break;

                case AttackPhase.StartingAttack: {
                        for (int i = 0; i < attackModifier.numberOfAttacks; i++) {
                            attackerStatuses[i].currentAttackElapsedMilliseconds += elapsedMilliseconds;
                            // Slot i fires after durationUntilDamage plus (numberOfAttacks - 1 -
                            // i) launch delays, so the last slot fires first and slot 0 fires
                            // last. Example: three attacks with durationUntilDamage 500 and
                            // missileLaunchDelay 100 fire slot 2 at 500, slot 1 at 600 and slot 0
                            // at 700. Because slot 0 waits longest, the switch on its phase stays
                            // in StartingAttack until every other slot has fired.
                            if (attackerStatuses[i].currentAttackPhase == AttackPhase.StartingAttack && attackerStatuses[i].currentAttackElapsedMilliseconds >= (int)attackModifier.durationUntilDamage + ((attackModifier.numberOfAttacks - 1) - i) * (int)attackModifier.missileLaunchDelay) {
                                if (attackerStatuses[i].currentAttackTarget != null) {
                                    // Range is checked again at launch. A target that has left
                                    // range gets no projectile, but the slot still moves on.
                                    if (SpatialPartition.ValidObjectInRadius(unit.Position, (int)attackModifier.attackRange, attackerStatuses[i].currentAttackTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
                                        // The rotation divided by 1000 is passed to Trig.Sin and
                                        // Trig.Cos. The slot's X offset scales the sine and its Y
                                        // offset scales the cosine, and each product is divided by
                                        // 1000 to place the launch point relative to the unit.
                                        int unitRotationDegrees = (int)(unit.Rotation / 1000);
                                        unit.gameSimulationContext.projectileFactory.SpawnProjectile( i, unit, attackerStatuses[i].currentAttackTarget, (long)unit.unitStatsModifier.projectileStat.projectileVelocity,
                                                                                         unit.Position + new Vector2Fixed(Trig.Sin(unitRotationDegrees) * attackModifier.attackPositionOffsets[i].X / 1000,
                                                                                                                        Trig.Cos(unitRotationDegrees) * attackModifier.attackPositionOffsets[i].Y / 1000));
                                    }
                                }
                                // The slot finishes even without a target or projectile, so an
                                // empty slot cannot stall the cycle.
                                attackerStatuses[i].currentAttackPhase = AttackPhase.FinishingAttack;
                            }
                        }
                    }
                    break;

                case AttackPhase.FinishingAttack: {
                        // Slot 0's timer is not reset when it fires, so attackDuration is measured
                        // from the start of StartingAttack, launch delays included.
                        attackerStatuses[0].currentAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (attackerStatuses[0].currentAttackElapsedMilliseconds >= (int)attackModifier.attackDuration) {

                            for (int i = 0; i < attackModifier.numberOfAttacks; i++) {
                                // All slots are reset together, so the next search and volley
                                // again start from one shared state.
                                attackerStatuses[i].currentAttackPhase = AttackPhase.StartTargetSearch;
                                attackerStatuses[i].currentAttackElapsedMilliseconds = 0;
                            }
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Clears only the first numberOfAttacks slots, the same range the attack loops use.
        /// </summary>
        private void ClearAttackTargets(GyrocopterAttackStatModifier modifier) {
            for (int i = 0; i < modifier.numberOfAttacks; i++) {
                attackerStatuses[i].currentAttackTarget = null;
            }
        }

        public override void TargetFound(Unit unit, int targetIndex, Unit targetUnit) {
            // Results that arrive while a volley is starting or finishing are dropped, so a
            // running attack keeps its targets.
            if (attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch ||
                    attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget ||
                    attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget) {
                attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
                attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;
                // Only slot 0 moves the unit; the other slots just record their targets.
                if (targetIndex == 0) {
                    if (!SpatialPartition.ValidObjectInRadius(unit.Position, (int)(unit.unitStatsModifier.attackStat as
                                                                                     GyrocopterAttackStatModifier).attackRange, attackerStatuses[0].currentAttackTarget,
                                                                                     unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
                        unit.unitMovement.ApproachTarget(unit, currentTarget);
                    }
                }
            }
        }

        /// <summary>
        /// Buildings always pass, even when already targeted, so several slots can fire at one
        /// building. Any other unit already held by a slot in the array is rejected, which spreads
        /// the slots over different units.
        /// </summary>
        public override bool VerifyTargetObject(ISpatialObject spatialObject) {
            Unit unit = spatialObject as Unit;
            if (unit.unitStatsModifier.lifeStat.isBuilding) {
                return true;
            }
            for (int i = 0; i < attackerStatuses.Length; i++) {
                if (attackerStatuses[i].currentAttackTarget == unit) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Works like VerifyTargetObject, except that a titan already targeted by another slot is
        /// also accepted, while other non-building units already held by a slot are still rejected.
        /// </summary>
        public bool VerifyTargetObjectSecondPass(ISpatialObject spatialObject) {
            Unit unit = spatialObject as Unit;
            if (unit.unitStatsModifier.lifeStat.isBuilding) {
                return true;
            }
            for (int i = 0; i < attackerStatuses.Length; i++) {
                if (attackerStatuses[i].currentAttackTarget == unit) {
                    if (!unit.unitStatsModifier.lifeStat.isTitan) {
                        return false;
                    }

                }
            }
            return true;
        }
    }

}
