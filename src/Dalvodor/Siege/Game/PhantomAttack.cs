/*
 * Drives a two-mode attack as its own per-tick phase machine, with the mode fixed when a target is
 * accepted. Buildings and titans get attack index 0, which fires a projectile, and every other
 * unit gets index 1, which applies two damage entries directly. TargetFound and
 * OptionalTargetFound accept a target only while searching or approaching, set the index and start
 * the approach. Attack then uses that index for the range check, the time until damage and the
 * full attack duration. InterruptAttacks sends the machine back to StartTargetSearch from any
 * phase.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class PhantomAttack : IUnitAttack
    {
        public Unit currentTarget { get; private set; }

        public bool retreating { get; set; }

        public AttackPhase currentAttackPhase { get; protected set; }

        /// <summary>
        /// Counts from the attack start through both StartingAttack and FinishingAttack.
        /// </summary>
        private long currentAttackElapsedMilliseconds;
        /// <summary>
        /// Set when an optional search is scheduled and cleared by OptionalTargetFound, so only one
        /// is pending at a time.
        /// </summary>
        private bool optionalTargetSearchScheduled;

        /// <summary>
        /// Cast once in Initialize; all per-index ranges and timings come from it.
        /// </summary>
        private MultipleAttackStatModifier attackStat;
        /// <summary>
        /// Set only by the two target callbacks, so it always matches the kind of the accepted
        /// target.
        /// </summary>
        private int currentAttackIndex;

        public void Initialize(Unit unit)
        {
            this.attackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
        }

        /// <summary>
        /// Results that arrive mid-attack are ignored, so a windup or follow-through keeps its
        /// target and index.
        /// </summary>
        public void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            if (this.currentAttackPhase == AttackPhase.StartTargetSearch ||
                this.currentAttackPhase == AttackPhase.WaitingForTarget ||
                this.currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                this.currentTarget = targetUnit;

                if (this.currentTarget.unitStatsModifier.lifeStat.isBuilding || this.currentTarget.unitStatsModifier.lifeStat.isTitan)
                {
                    this.currentAttackIndex = 0;
                }
                else
                {
                    this.currentAttackIndex = 1;
                }

                unit.unitMovement.ApproachTarget(unit, this.currentTarget);
                this.currentAttackPhase = AttackPhase.ApproachingTarget;
            }
        }

        public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            // Cleared before the phase check, so even an ignored result allows another optional
            // search.
            this.optionalTargetSearchScheduled = false;
            if (this.currentAttackPhase == AttackPhase.StartTargetSearch ||
                this.currentAttackPhase == AttackPhase.WaitingForTarget ||
                this.currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                this.currentTarget = targetUnit;

                if (this.currentTarget.unitStatsModifier.lifeStat.isBuilding || this.currentTarget.unitStatsModifier.lifeStat.isTitan)
                {
                    this.currentAttackIndex = 0;
                }
                else
                {
                    this.currentAttackIndex = 1;
                }

                unit.unitMovement.ApproachTarget(unit, this.currentTarget);
                this.currentAttackPhase = AttackPhase.ApproachingTarget;
            }
        }

        public void Attack(Unit unit, long elapsedMilliseconds)
        {
            switch (this.currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // While rooted, the phase stays at StartTargetSearch and the check repeats
                    // next tick.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized ||
                        unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
                    {
                        return;
                    }

                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                    this.currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;

                case AttackPhase.WaitingForTarget:
                    break;

                case AttackPhase.ApproachingTarget:
                    // A dead or missing target sends the machine back to searching before any
                    // range check.
                    if (this.currentTarget == null || !this.currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                        this.currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }

                    // Range depends on the mode: attackRanges[0] for the projectile,
                    // attackRanges[1] for the direct strike.
                    if (SpatialPartition.ValidObjectInRadius(unit.Position, (int)this.attackStat.attackRanges[this.currentAttackIndex], this.currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        // A failed Stop keeps the phase at approaching and retries next tick.
                        if (unit.unitMovement.Stop(unit))
                        {
                            AttackStarted(unit);

                            this.currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            this.currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else if (!this.optionalTargetSearchScheduled)
                    {
                        this.optionalTargetSearchScheduled = true;
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit);
                    }
                    break;

                case AttackPhase.StartingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    // Example: durationsUntilDamage[1] = 300 with 100 ms ticks launches on the
                    // third tick of the windup.
                    if (this.currentAttackElapsedMilliseconds >= (int)this.attackStat.durationsUntilDamage[this.currentAttackIndex])
                    {
                        AttackLaunched(unit);

                        this.currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    break;

                case AttackPhase.FinishingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    // attackDurations counts from the attack start, not from launch.
                    if (this.currentAttackElapsedMilliseconds >= (int)this.attackStat.attackDurations[this.currentAttackIndex])
                    {
                        AttackFinished(unit);

                        this.currentAttackPhase = AttackPhase.ApproachingTarget;
                        this.currentAttackElapsedMilliseconds = 0;
                    }
                    break;
            }
        }

        protected void AttackStarted(Unit unit)
        {
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(this.currentAttackIndex, this.currentTarget.unitVisualizer);
        }

        /// <summary>
        /// Index 1 applies damage slots 1 and 2, with the hit visual in between. Index 0 spawns a
        /// projectile at the unit's position with its projectile velocity and plays hit visual 0 at
        /// once.
        /// </summary>
        protected void AttackLaunched(Unit unit)
        {
            if (this.currentAttackIndex == 1)
            {
                (unit.unitDamage as MultipleDamage).ApplyDamage(1, unit, this.currentTarget);
                if (unit != null && unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, this.currentTarget.unitVisualizer);
                }

                (unit.unitDamage as MultipleDamage).ApplyDamage(2, unit, this.currentTarget);
            }
            else
            {
                unit.gameSimulationContext.projectileFactory.SpawnProjectile(0, unit, this.currentTarget, (long)unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);

                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, this.currentTarget.unitVisualizer);
            }
        }

        protected void AttackFinished(Unit unit)
        {

        }

        /// <summary>
        /// The interrupted animation plays only when an attack is actually under way; the reset to
        /// searching happens in every phase.
        /// </summary>
        public void InterruptAttacks(Unit unit)
        {
            if (this.currentAttackPhase == AttackPhase.StartingAttack || this.currentAttackPhase == AttackPhase.FinishingAttack)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(this.currentAttackIndex);
            }

            this.currentAttackPhase = AttackPhase.StartTargetSearch;
        }

        public void KilledEnemy(Unit unit, Unit enemyUnit)
        {

        }

        public void UnitDied(Unit unit, Unit deadUnit)
        {

        }

        public void HandleHealthChange(Unit unit)
        {

        }
    }
}
