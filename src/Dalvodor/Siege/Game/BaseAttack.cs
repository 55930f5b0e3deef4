using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Phase machine shared by single-target attacks: search for a target, approach it, wind up
    /// for durationUntilDamage, launch, then finish at attackDuration and approach again. The
    /// timing comes from the unit's SingleAttackStatModifier; subclasses supply what happens at
    /// each phase through AttackStarted, AttackLaunched, AttackFinished and AttackInterrupted.
    /// </summary>
    public abstract class BaseAttack : IUnitAttack
    {
        /// <summary>
        /// How long an approach may go without getting closer to the target before the unit
        /// steps aside for a reposition.
        /// </summary>
        private const long approachTrackingWindowMilliseconds = 1000;
        /// <summary>
        /// Distance of the sideways step taken for a reposition.
        /// </summary>
        private const long repositionStepDistance = 2000;

        public Unit currentTarget { get; protected set; }

        public AttackPhase currentAttackPhase { get; protected set; }

        public bool retreating { get; set; }

        protected long currentAttackElapsedMilliseconds;
        /// <summary>
        /// Time spent on the current approach; while repositioning, time spent stepping aside.
        /// </summary>
        protected long currentApproachElapsedMilliseconds;
        protected bool firstAttackDelayComplete;
        protected long firstAttackElapsedMilliseconds;
        /// <summary>
        /// Set when an optional search is scheduled and cleared when its result comes back, so
        /// only one is pending at a time.
        /// </summary>
        protected bool optionalTargetSearchScheduled;
        /// <summary>
        /// Set by CheckApproachTracking when the unit steps aside; the subclass clears it after
        /// 500 ms and approaches its target again.
        /// </summary>
        protected bool repositioning;

        private Unit approachTrackingTarget;
        private long approachTrackingDistance;

        public abstract void Initialize(Unit unit);

        /// <summary>
        /// Results are taken only while no attack is under way, so a swing in progress keeps its
        /// target.
        /// </summary>
        public virtual void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            if (currentAttackPhase == AttackPhase.StartTargetSearch ||
                currentAttackPhase == AttackPhase.WaitingForTarget ||
                currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                currentTarget = targetUnit;
                unit.unitMovement.ApproachTarget(unit, currentTarget);
                StartApproachTracking(unit);
                currentAttackPhase = AttackPhase.ApproachingTarget;
            }
        }

        /// <summary>
        /// The flag is cleared first, so a result ignored mid-attack still allows the next
        /// optional search.
        /// </summary>
        public virtual void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            optionalTargetSearchScheduled = false;
            TargetFound(unit, targetIndex, targetUnit);
        }

        public virtual void Attack(Unit unit, long elapsedMilliseconds)
        {
            SingleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;

            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    if (unit.unitMovement.MovementState == MovementState.Immobilized ||
                        unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
                    {
                        return;
                    }

                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;

                case AttackPhase.WaitingForTarget:
                    break;

                case AttackPhase.ApproachingTarget:
                    // Repositioning lasts 500 ms, then the unit approaches its target again.
                    if (repositioning)
                    {
                        currentApproachElapsedMilliseconds += elapsedMilliseconds;
                        if (currentApproachElapsedMilliseconds >= 500)
                        {
                            repositioning = false;
                            currentApproachElapsedMilliseconds = 0;
                            if (currentTarget != null)
                            {
                                unit.unitMovement.ApproachTarget(unit, currentTarget);
                                StartApproachTracking(unit);
                            }
                        }
                    }

                    // The first attack waits firstAttackDelayDuration once; nothing else is
                    // checked until it has passed.
                    if (attackStat.firstAttackDelayDuration > 0 && !firstAttackDelayComplete)
                    {
                        firstAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (firstAttackElapsedMilliseconds >= attackStat.firstAttackDelayDuration)
                        {
                            firstAttackDelayComplete = true;
                        }
                        return;
                    }

                    if (currentTarget == null || !currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }

                    if (SpatialPartition.ValidObjectInRadius(unit.Position, attackStat.attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        // The attack starts only on a frame where Stop succeeds.
                        if (unit.unitMovement.Stop(unit))
                        {
                            AttackStarted(unit);

                            // The current tick counts toward the wind-up.
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else
                    {
                        CheckApproachTracking(unit, elapsedMilliseconds);

                        // An optional search may find a closer target while this one is out of
                        // range.
                        if (!optionalTargetSearchScheduled)
                        {
                            optionalTargetSearchScheduled = true;
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                        }
                    }
                    break;

                case AttackPhase.StartingAttack:
                case AttackPhase.FinishingAttack:
                    StepSwing(unit, elapsedMilliseconds, attackStat.durationUntilDamage, attackStat.attackDuration);
                    break;
            }
        }

        /// <summary>
        /// Runs a swing under way: launched at launchTime, finished at finishTime. The elapsed
        /// time runs on from the wind-up, so finishTime is measured from the start of the attack.
        /// </summary>
        protected void StepSwing(Unit unit, long elapsedMilliseconds, long launchTime, long finishTime)
        {
            currentAttackElapsedMilliseconds += elapsedMilliseconds;
            if (currentAttackPhase == AttackPhase.StartingAttack && currentAttackElapsedMilliseconds >= launchTime)
            {
                AttackLaunched(unit);
                currentAttackPhase = AttackPhase.FinishingAttack;
            }
            else if (currentAttackPhase == AttackPhase.FinishingAttack && currentAttackElapsedMilliseconds >= finishTime)
            {
                AttackFinished(unit);

                // Back to approaching, which keeps the target for the next strike and searches
                // again once it is gone.
                currentAttackPhase = AttackPhase.ApproachingTarget;
                currentAttackElapsedMilliseconds = 0;
            }
        }

        /// <summary>
        /// AttackInterrupted is called only when a swing was under way; every phase goes back to
        /// a new target search.
        /// </summary>
        public virtual void InterruptAttacks(Unit unit)
        {
            if (currentAttackPhase == AttackPhase.StartingAttack || currentAttackPhase == AttackPhase.FinishingAttack)
            {
                AttackInterrupted(unit);
            }

            currentAttackPhase = AttackPhase.StartTargetSearch;
        }

        public abstract void KilledEnemy(Unit unit, Unit enemyUnit);

        public abstract void UnitDied(Unit unit, Unit deadUnit);

        public abstract void HandleHealthChange(Unit unit);

        protected abstract void AttackStarted(Unit unit);

        protected abstract void AttackLaunched(Unit unit);

        protected abstract void AttackFinished(Unit unit);

        protected abstract void AttackInterrupted(Unit unit);

        /// <summary>
        /// Starts measuring progress toward currentTarget. Approaching the target already tracked
        /// keeps the running measurement, so repeated search results for the same target do not
        /// hide a unit that makes no progress.
        /// </summary>
        protected void StartApproachTracking(Unit unit)
        {
            if (approachTrackingTarget == currentTarget)
            {
                return;
            }

            approachTrackingTarget = currentTarget;
            currentApproachElapsedMilliseconds = 0;
            if (currentTarget != null)
            {
                approachTrackingDistance = Vector2Fixed.Distance(unit.Position, currentTarget.Position);
            }
        }

        /// <summary>
        /// Called each tick the target is out of range. When a whole tracking window passes
        /// without the unit getting closer, it steps sideways (to the right of its way to the
        /// target) and sets repositioning; the subclass approaches again after 500 ms.
        /// </summary>
        protected void CheckApproachTracking(Unit unit, long elapsedMilliseconds)
        {
            if (repositioning || currentTarget == null || approachTrackingTarget != currentTarget)
            {
                return;
            }

            currentApproachElapsedMilliseconds += elapsedMilliseconds;
            if (currentApproachElapsedMilliseconds < approachTrackingWindowMilliseconds)
            {
                return;
            }

            long distance = Vector2Fixed.Distance(unit.Position, currentTarget.Position);
            if (distance >= approachTrackingDistance)
            {
                Vector2Fixed toTarget = (currentTarget.Position - unit.Position).Normalized;
                Vector2Fixed sideStep = new Vector2Fixed(toTarget.Y, -toTarget.X) * repositionStepDistance;
                if (unit.unitMovement.ApproachPosition(unit, unit.Position + sideStep))
                {
                    repositioning = true;
                    currentApproachElapsedMilliseconds = 0;
                    // Tracking starts afresh when the subclass approaches again.
                    approachTrackingTarget = null;
                    return;
                }
            }

            currentApproachElapsedMilliseconds = 0;
            approachTrackingDistance = distance;
        }
    }
}
