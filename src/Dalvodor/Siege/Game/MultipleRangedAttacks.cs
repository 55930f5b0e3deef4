/*
 * Runs several independent ranged attackers on one unit, each slot with its own AttackerStatus
 * holding a target, a phase and timers. On each step, Attack advances every slot through search,
 * approach, windup and recovery. The slot index is passed to target search, projectile spawning
 * and the visualizer, and selects the slot's range, position offset and durations from the
 * MultipleAttackStatModifier. The unit itself is never moved; a target out of range only triggers
 * a new search. Initialize must run first to create the slots.
 */
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    [GamePool(GameSimulationPool.SubclassPool.MULTIPLE_RANGED_ATTACKS)]
    public class MultipleRangedAttacks : IUnitAttack, ITargetVerification
    {
        /// <summary>
        /// Reports no single target and ignores writes, because targets are kept per slot in
        /// attackerStatuses.
        /// </summary>
        public virtual Unit currentTarget
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public bool retreating
        {
            get;
            set;
        }

        protected AttackerStatus[] attackerStatuses;

        /// <summary>
        /// Always reports ApproachingTarget, whatever state the slots are in.
        /// </summary>
        public AttackPhase currentAttackPhase
        {
            get
            {
                return AttackPhase.ApproachingTarget;
            }
        }

        public MultipleRangedAttacks() : base()
        {

        }

        /// <summary>
        /// Creates one status per numberOfAttacks. The stat's per-slot arrays are read with the
        /// same indices, so each needs at least that many entries.
        /// </summary>
        public virtual void Initialize(Unit unit)
        {
            long numberOfAttacks = (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).numberOfAttacks;
            attackerStatuses = new AttackerStatus[numberOfAttacks];

            for (int i = 0; i < attackerStatuses.Length; i++)
            {
                attackerStatuses[i] = new AttackerStatus();
            }
        }

        /// <summary>
        /// Ignored while the slot is mid-attack. Clearing the burst counters restarts the catch-up
        /// timing for the new target.
        /// </summary>
        public virtual void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            if (attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch ||
                attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget ||
                attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
                attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;

                attackerStatuses[targetIndex].currentBurstElapsedMilliseconds = 0;
                attackerStatuses[targetIndex].lastBurstUpdateMilliseconds = 0;
                attackerStatuses[targetIndex].lastProjectileMilliseconds = 0;
            }
        }

        /// <summary>
        /// Handled the same way as TargetFound: an optional result replaces the slot's target under
        /// the same phase rule.
        /// </summary>
        public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            if (attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch ||
                attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget ||
                attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
                attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;

                attackerStatuses[targetIndex].currentBurstElapsedMilliseconds = 0;
                attackerStatuses[targetIndex].lastBurstUpdateMilliseconds = 0;
                attackerStatuses[targetIndex].lastProjectileMilliseconds = 0;
            }
        }

        public virtual void Attack(Unit unit, long elapsedMilliseconds)
        {
            for (int i = 0; i < attackerStatuses.Length; i++)
            {
                switch (attackerStatuses[i].currentAttackPhase)
                {
                    case AttackPhase.StartTargetSearch:
                        // This is a return, not a break: an immobilized unit, current or desired,
                        // skips every remaining slot for this step, and this slot retries on the
                        // next one.
                        if(unit.unitMovement.MovementState == MovementState.Immobilized ||
                            unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
                        {
                            return;
                        }
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
                        attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
                        break;
                    case AttackPhase.WaitingForTarget:
                        break;
                    case AttackPhase.ApproachingTarget:
                        // A missing or dead target sends the slot back to search; the unit is
                        // never moved toward it.
                        if (attackerStatuses[i].currentAttackTarget == null || !attackerStatuses[i].currentAttackTarget.Alive)
                        {
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
                            attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
                            break;
                        }

                        //use multiple ranges
                        Vector2Fixed AttackPosition = unit.Position + (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets[i];
                        // Range is measured from the unit position plus this slot's offset, so
                        // each slot can cover a different area.
                        if (SpatialPartition.ValidObjectInRadius(
                            AttackPosition,
                            (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[i],
                            attackerStatuses[i].currentAttackTarget,
                            unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate
                        ))
                        {
                            (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(i, attackerStatuses[i].currentAttackTarget.unitVisualizer);
                            attackerStatuses[i].currentAttackPhase = AttackPhase.StartingAttack;
                            // The timer starts at this frame's elapsed time, so the frame that
                            // began the attack counts toward the windup.
                            attackerStatuses[i].currentAttackElapsedMilliseconds = elapsedMilliseconds;
                        }
                        else
                        {                            
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
                            attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
                        }
                        break;
                    case AttackPhase.StartingAttack:
                        attackerStatuses[i].currentAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (attackerStatuses[i].currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[i])
                        {
                            // If one frame carries the slot past both the windup and the full
                            // duration, the finishing phase is skipped and SpawnProjectiles
                            // creates the overdue projectiles at once.
                            if (attackerStatuses[i].currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[i])
                            {
                                //spawn projectile over the frame if it's late
                                SpawnProjectiles(unit, i, elapsedMilliseconds);
                                attackerStatuses[i].currentAttackPhase = AttackPhase.ApproachingTarget;
                                attackerStatuses[i].currentAttackElapsedMilliseconds = 0;
                            }
                            else
                            {
                                // In the normal case one projectile spawns at the unit position,
                                // and the slot then waits out the rest of attackDurations[i].
                                unit.gameSimulationContext.projectileFactory.SpawnProjectile(i, unit, attackerStatuses[i].currentAttackTarget, (long)unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
                                attackerStatuses[i].currentAttackPhase = AttackPhase.FinishingAttack;
                            }
                        }
                        break;
                    case AttackPhase.FinishingAttack:
                        attackerStatuses[i].currentAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (attackerStatuses[i].currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[i])
                        {
                            attackerStatuses[i].currentAttackPhase = AttackPhase.ApproachingTarget;
                            attackerStatuses[i].currentAttackElapsedMilliseconds = 0;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Spawns projectiles that fell due during a long frame, spaced attackDurations[i] apart
        /// from lastProjectileMilliseconds, with at most maxProjectilesPerFrame per call. For
        /// example, with duration 100, last 0, burst time 350 and a cap of 2, it spawns at 100 and
        /// 200, then skips 150 / 100 = 1 more, leaving last at 300. With a cap of 0 nothing spawns
        /// and only the skip runs. It divides by attackDurations[i], so that value must be above
        /// zero.
        /// </summary>
        private void SpawnProjectiles(Unit unit, int attackerStatusIndex, long elapsedMilliseconds)
        {
            attackerStatuses[attackerStatusIndex].currentBurstElapsedMilliseconds += elapsedMilliseconds;
            for (int i = 0; i <= unit.unitStatsModifier.projectileStat.maxProjectilesPerFrame; i++)
            {
                // The extra pass at the cap spawns nothing; it moves lastProjectileMilliseconds
                // past whole missed intervals so they are never fired later.
                if (i == unit.unitStatsModifier.projectileStat.maxProjectilesPerFrame)
                {
                    //fast forward remaining projectile creations
                    long remainingMilliseconds = attackerStatuses[attackerStatusIndex].currentBurstElapsedMilliseconds - attackerStatuses[attackerStatusIndex].lastProjectileMilliseconds;
                    int numberOfMissedProjectiles = (int)(remainingMilliseconds / (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[attackerStatusIndex]);
                    attackerStatuses[attackerStatusIndex].lastProjectileMilliseconds += ((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[attackerStatusIndex] * numberOfMissedProjectiles);
                    break;
                }

                long nextProjectileMilliseconds = attackerStatuses[attackerStatusIndex].lastProjectileMilliseconds + (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[attackerStatusIndex];
                if (nextProjectileMilliseconds <= attackerStatuses[attackerStatusIndex].currentBurstElapsedMilliseconds)
                {
                    Vector2Fixed lastKnownPosition = unit.Position;
                    long millisecondsDiff = attackerStatuses[attackerStatusIndex].currentBurstElapsedMilliseconds - nextProjectileMilliseconds;
                    // Velocity times overdue ms / 1000 is how far the projectile would already
                    // have flown, so its start point moves that far toward the target's current
                    // position.
                    lastKnownPosition = lastKnownPosition + (((attackerStatuses[attackerStatusIndex].currentAttackTarget.Position - unit.Position).Normalized) * (((long)unit.unitStatsModifier.projectileStat.projectileVelocity * millisecondsDiff) / 1000));

                    unit.gameSimulationContext.projectileFactory.SpawnProjectile(attackerStatusIndex, unit, attackerStatuses[attackerStatusIndex].currentAttackTarget, (long)unit.unitStatsModifier.projectileStat.projectileVelocity, lastKnownPosition);
                    attackerStatuses[attackerStatusIndex].lastProjectileMilliseconds = nextProjectileMilliseconds;
                }
                else
                {
                    break;
                }
            }
            attackerStatuses[attackerStatusIndex].lastBurstUpdateMilliseconds = attackerStatuses[attackerStatusIndex].currentBurstElapsedMilliseconds;
        }

        /// <summary>
        /// Rejects any object already held as the target of some slot. A null or non-Unit object
        /// becomes null here and is rejected whenever any slot has no target.
        /// </summary>
        public virtual bool VerifyTargetObject(ISpatialObject spatialObject)
        {
            Unit unit = spatialObject as Unit;
            for(int i = 0; i < attackerStatuses.Length; i++)
            {
                if(attackerStatuses[i].currentAttackTarget == unit)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only slots mid-windup or mid-recovery notify the visualizer, but every slot returns to
        /// StartTargetSearch, so the next Attack call schedules a fresh search for each one.
        /// </summary>
        public void InterruptAttacks(Unit unit)
        {
            for (int i = 0; i < attackerStatuses.Length; i++)
            {
                if (attackerStatuses[i].currentAttackPhase == AttackPhase.StartingAttack ||
                    attackerStatuses[i].currentAttackPhase == AttackPhase.FinishingAttack)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(i);
                }
                attackerStatuses[i].currentAttackPhase = AttackPhase.StartTargetSearch;
            }
        }

        public void KilledEnemy(Unit unit, Unit enemyUnit)
        {
            // no implementation needed
        }

        public void UnitDied(Unit unit, Unit deadUnit)
        {
            // no implementation needed
        }

        public void HandleHealthChange(Unit unit)
        {
            // no implementation needed
        }

        /// <summary>
        /// Per-slot state. The burst and last-projectile times advance only during catch-up
        /// spawning and are reset when a new target is found.
        /// </summary>
        protected class AttackerStatus
        {
            public AttackPhase currentAttackPhase;
            public Unit currentAttackTarget;
            public long currentAttackElapsedMilliseconds;
            public long currentBurstElapsedMilliseconds;
            public long lastBurstUpdateMilliseconds;
            public long lastProjectileMilliseconds;
        }
    }
}
