/*
 * Runs a melee attack as a per-tick phase machine and adds a berserk state on top of it. The first
 * Attack tick applies a BerserkUnitEffect. HandleHealthChange applies it again when health falls
 * below the stat threshold and the berserk cooldown has run out. Attack notices when the effect
 * has expired, clears berserkActive and starts that cooldown. While berserk and off jump cooldown,
 * the approach phase looks for a jump target, which also replaces currentTarget, and runs attack
 * index 1 with forced movement toward it; every other attack uses index 0. AttackLaunched,
 * AttackFinished and AttackInterrupted each undo the jump state.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class OrcBerserkerAttack : BaseAttack
    {
        /// <summary>
        /// Read from the unit's titan stat in Initialize; because of the `as` cast it is null when
        /// that stat is not an OrcBerserkerStat, and the berserk and jump code reads it unguarded.
        /// </summary>
        public OrcBerserkerStat orcBerserkerStat { get; private set; }

        /// <summary>
        /// Chooses the attack slot: Basic and Berserk both go through index 0 in the start and
        /// launch handlers, Jump through index 1.
        /// </summary>
        enum ActiveAttackType
        {
            Basic,
            Berserk,
            Jump,
        }

        /// <summary>
        /// Set in Initialize so that the first Attack tick applies berserk exactly once, then
        /// cleared.
        /// </summary>
        private bool initialBerserkPending;

        /// <summary>
        /// True from AddBerserkEffect until Attack sees the effect gone; jump searches only run
        /// while it is set.
        /// </summary>
        private bool berserkActive;
        /// <summary>
        /// Counted down by elapsed time every tick and allowed to go negative; it starts at zero,
        /// so the health trigger is available from the start.
        /// </summary>
        private long berserkCooldownRemaining;

        private ActiveAttackType activeAttackType;
        /// <summary>
        /// Non-null means a jump has been chosen; it must equal currentTarget and is cleared on
        /// landing, finish, interrupt or target change.
        /// </summary>
        private Unit jumpTarget;
        /// <summary>
        /// Zeroed whenever berserk is applied and set to the jump cooldown only when jump damage
        /// lands.
        /// </summary>
        private long jumpCooldownRemaining;

        /// <summary>
        /// One shape reused for every jump search; SearchForJumpTarget overwrites its center and
        /// radius each time.
        /// </summary>
        private OverlapCircle overlapCircle = new OverlapCircle();

        public override void Initialize(Unit unit)
        {
            this.orcBerserkerStat = (unit.unitStatsModifier.unitStats.titanStat as OrcBerserkerStat);
            this.initialBerserkPending = true;

            unit.gameSimulationContext.unitTracker.AddDeathWatcher(unit);
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            // The effect counts down on its own, so its absence on the unit is how the end of
            // berserk is detected; the cooldown it starts is then reduced in this same tick.
            if (this.berserkActive)
            {
                if (unit.GetUnitEffect<BerserkUnitEffect>() == null)
                {
                    this.RemoveBerserkEffect(unit);
                }
            }

            // Neither counter is clamped. For example, a cooldown of 30 after a 50 ms tick becomes
            // -20, and every check uses <= 0.
            this.berserkCooldownRemaining -= elapsedMilliseconds;
            this.jumpCooldownRemaining -= elapsedMilliseconds;

            // Runs after the decrement, so AddBerserkEffect's jump cooldown reset to 0 also holds
            // for this tick's approach.
            if (this.initialBerserkPending)
            {
                this.AddBerserkEffect(unit);
                this.initialBerserkPending = false;
            }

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

                    // Attack itself never leaves WaitingForTarget; another call must change the
                    // phase when the search result arrives.
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                    this.currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;

                case AttackPhase.WaitingForTarget:
                    break;

                case AttackPhase.ApproachingTarget:
                    // Drops a jump picked for an earlier target once currentTarget has been
                    // replaced, for example by a new search result.
                    if (this.jumpTarget != this.currentTarget)
                    {
                        this.jumpTarget = null;
                    }

                    // SearchForJumpTarget may overwrite currentTarget, so it runs before the
                    // dead-target check below.
                    if (this.berserkActive && this.jumpCooldownRemaining <= 0 && this.jumpTarget == null)
                    {
                        this.SearchForJumpTarget(unit);
                    }

                    if (this.currentTarget == null || !this.currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                        this.currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }

                    // A jump starts without a range check or Stop, because the forced movement in
                    // AttackStarted closes the gap.
                    if (this.jumpTarget != null)
                    {
                        this.activeAttackType = ActiveAttackType.Jump;

                        AttackStarted(unit);

                        this.currentAttackElapsedMilliseconds = elapsedMilliseconds;
                        this.currentAttackPhase = AttackPhase.StartingAttack;
                    }
                    else if (SpatialPartition.ValidObjectInRadius(unit.Position, (int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange, this.currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        // If Stop fails, the phase stays ApproachingTarget and range and Stop are
                        // tried again next tick; the attack type is fixed only once the unit has
                        // stopped.
                        if (unit.unitMovement.Stop(unit))
                        {
                            this.activeAttackType = this.berserkActive ? ActiveAttackType.Berserk : ActiveAttackType.Basic;

                            AttackStarted(unit);

                            // This tick's elapsed time counts as the first slice of the windup.
                            this.currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            this.currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else if (!this.optionalTargetSearchScheduled)
                    {
                        // The flag keeps at most one optional search pending while the target is
                        // out of range.
                        this.optionalTargetSearchScheduled = true;
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit);
                    }
                    break;

                case AttackPhase.StartingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    // A single counter runs from the start of the attack through both phases. For
                    // example, with durationsUntilDamage {400, 600} and 50 ms ticks, a basic
                    // strike launches on the eighth tick and a jump on the twelfth.
                    if (this.activeAttackType == ActiveAttackType.Jump &&
                        this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[1])
                    {
                        AttackLaunched(unit);

                        this.currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    else if (this.activeAttackType != ActiveAttackType.Jump &&
                        this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[0])
                    {
                        AttackLaunched(unit);

                        this.currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    break;

                case AttackPhase.FinishingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    // attackDurations is measured from the start of the attack, not from launch:
                    // with attackDurations[0] = 1000 and launch at 400, finishing takes 600 more
                    // ms.
                    if (this.activeAttackType == ActiveAttackType.Jump &&
                        this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[1])
                    {
                        AttackFinished(unit);

                        // Goes back to approaching for the next swing; the counter is reset here
                        // and reassigned when the next attack starts.
                        this.currentAttackPhase = AttackPhase.ApproachingTarget;
                        this.currentAttackElapsedMilliseconds = 0;
                    }
                    else if (this.activeAttackType != ActiveAttackType.Jump &&
                        this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[0])
                    {
                        AttackFinished(unit);

                        this.currentAttackPhase = AttackPhase.ApproachingTarget;
                        this.currentAttackElapsedMilliseconds = 0;
                    }
                    break;
            }
        }

        protected override void AttackStarted(Unit unit)
        {
            // Non-jump attacks only play animation 0; damage waits for AttackLaunched.
            if (this.activeAttackType == ActiveAttackType.Basic || this.activeAttackType == ActiveAttackType.Berserk)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, this.currentTarget.unitVisualizer);
            }
            else if (this.activeAttackType == ActiveAttackType.Jump)
            {
                // The unit stays on the wisp layer for the jump; AttackLaunched, AttackFinished
                // and AttackInterrupted each return it to the default layer.
                unit.MoveToWispLayer();

                Vector2Fixed displacement = this.currentTarget.Position - unit.Position;
                // The travel time is at least 200 ms, which also keeps the division below away
                // from zero.
                long durationUntilDamage = IntExtensions.Max(200, (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[1]);
                // Subtracting both radii makes the unit stop at the target's edge, not at its
                // center.
                long moveDistance = displacement.Length - (this.currentTarget.spRadius + unit.spRadius);
                // The speed is per second. Example: center distance 5000, radii 500 and 300 give
                // 4200; over 600 ms that is 4200 * 1000 / 600 = 7000.
                long moveSpeed = moveDistance * 1000 / durationUntilDamage;
                // Gaps under 200 get no forced movement; only the jump animation plays.
                if (moveDistance >= 200)
                {
                    unit.unitMovement.ForceMovement(unit, durationUntilDamage, displacement.Normalized * moveSpeed);
                }

                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(1, this.currentTarget.unitVisualizer);
            }
        }

        /// <summary>
        /// Jump damage uses MultipleDamage slot 1 and starts the jump cooldown; any landing clears
        /// jumpTarget, so the next approach does not jump at the same unit again at once.
        /// </summary>
        protected override void AttackLaunched(Unit unit)
        {
            if (this.activeAttackType == ActiveAttackType.Basic || this.activeAttackType == ActiveAttackType.Berserk)
            {
                unit.unitDamage.ApplyDamage(0, unit, this.currentTarget);
                // The hit visual plays only when the unit has a visualizer.
                if (unit != null && unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, this.currentTarget.unitVisualizer);
                }
            }
            else if (this.activeAttackType == ActiveAttackType.Jump)
            {
                (unit.unitDamage as MultipleDamage).ApplyDamage(1, unit, this.currentTarget);
                if (unit != null && unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, this.currentTarget.unitVisualizer);
                }

                this.jumpTarget = null;

                unit.MoveToDefaultLayer();

                // This is the only place the jump cooldown starts, so an interrupted jump leaves
                // it unchanged.
                this.jumpCooldownRemaining = this.orcBerserkerStat.berserkJumpAttackCooldown;
            }
        }

        /// <summary>
        /// Repeats the landing cleanup in case the jump ended without it; for other attack types
        /// nothing is needed.
        /// </summary>
        protected override void AttackFinished(Unit unit)
        {
            if (this.activeAttackType == ActiveAttackType.Jump)
            {
                this.jumpTarget = null;

                unit.MoveToDefaultLayer();
            }
        }

        /// <summary>
        /// An interrupted jump leaves the wisp layer and forgets its target without starting the
        /// cooldown, so another jump search can follow at once.
        /// </summary>
        protected override void AttackInterrupted(Unit unit)
        {
            if (this.activeAttackType == ActiveAttackType.Jump)
            {
                this.jumpTarget = null;

                unit.MoveToDefaultLayer();
            }
        }

        public override void KilledEnemy(Unit unit, Unit enemyUnit)
        {

        }

        public override void UnitDied(Unit unit, Unit deadUnit)
        {

        }

        public override void HandleHealthChange(Unit unit)
        {
            // A trigger while berserk is already active does nothing, because AddBerserkEffect
            // skips when the effect is present.
            if (this.berserkCooldownRemaining <= 0 && unit.unitLife.currentLifeFraction < this.orcBerserkerStat.berserkTriggerHealthPercent)
            {
                this.AddBerserkEffect(unit);
            }
        }

        /// <summary>
        /// Applies the effect, heal and jump reset only when no BerserkUnitEffect is on the unit,
        /// so repeated triggers never stack.
        /// </summary>
        private void AddBerserkEffect(Unit unit)
        {
            if (unit.GetUnitEffect<BerserkUnitEffect>() == null)
            {
                BerserkUnitEffect berserkDamage = new BerserkUnitEffect();
                berserkDamage.millisecondsTillEffectExpires = this.orcBerserkerStat.berserkDuration;
                berserkDamage.damageMultiplierIncrease = this.orcBerserkerStat.berserkDamageMultiplier;
                berserkDamage.attackSpeedMultiplierIncrease = this.orcBerserkerStat.berserkAttackSpeedMultiplier;
                berserkDamage.moveSpeedMultiplierIncrease = this.orcBerserkerStat.berserkMoveSpeedMultiplier;
                unit.AddEffect(berserkDamage);

                unit.unitLife.HealDamage(unit, this.orcBerserkerStat.berserkHealthRegen);

                this.jumpCooldownRemaining = 0;
                this.berserkActive = true;
            }
        }

        /// <summary>
        /// Does not remove anything from the unit; it only records that berserk ended and starts
        /// the cooldown that gates HandleHealthChange.
        /// </summary>
        public void RemoveBerserkEffect(Unit unit)
        {
            this.berserkActive = false;
            this.berserkCooldownRemaining = this.orcBerserkerStat.berserkCooldownDuration;
        }

        /// <summary>
        /// Searches within jump range (attackRanges[1]) for units that pass the target predicate.
        /// Buildings and titans take priority: each one found may replace the pick, chosen by a
        /// random roll against the running count. Without one, the farthest other unit is chosen,
        /// and strict &gt; means the first of equal distances wins. jumpTarget is null on entry
        /// because the caller checks this, so the fallback runs only when no building or titan was
        /// picked.
        /// </summary>
        private void SearchForJumpTarget(Unit unit)
        {
            this.overlapCircle.centerPoint = unit.Position;
            this.overlapCircle.shapeRadius = (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1];
            int jumpTargetCount = 0;
            Unit nextJumpTarget = null;
            long longestDistance = 0;
            foreach (Unit nextTarget in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(this.overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
            {
                if (nextTarget.unitStatsModifier.lifeStat.isBuilding ||
                    nextTarget.unitStatsModifier.lifeStat.isTitan)
                {
                    jumpTargetCount += 1;
                    if (unit.gameSimulationContext.randomSystem.genrand_intToN(jumpTargetCount) + 1 == jumpTargetCount)
                    {
                        this.currentTarget = nextTarget;
                        this.jumpTarget = nextTarget;
                    }
                }
                else
                {
                    // Because longestDistance starts at 0, a unit at distance 0 is never chosen.
                    long distance = (nextTarget.Position - unit.Position).Length;
                    if (distance > longestDistance)
                    {
                        nextJumpTarget = nextTarget;
                        longestDistance = distance;
                    }
                }
            }

            if (this.jumpTarget == null && nextJumpTarget != null)
            {
                this.currentTarget = nextJumpTarget;
                this.jumpTarget = nextJumpTarget;
            }
        }
    }
}
