/*
 * Drives a ranged unit's attack cycle as a per-tick state machine over the inherited
 * currentAttackPhase, and sends the unit back to a fixed retreat point whenever it has no target.
 * Initialize must run first: it mirrors the configured retreat points for player 0, picks which
 * fore tower to watch and precomputes the squared stop distance. Attack schedules target searches
 * and TargetFound consumes each result, either starting an attack, ordering an approach, or, on a
 * null target, choosing the front or rear retreat point by whether the watched tower is alive.
 * Each finished attack returns to StartTargetSearch, so every shot is preceded by a fresh search.
 */
using Dalvodor;

using Dalvodor.Lockstep;

using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;


namespace Dalvodor.Siege.Game
{
    public class SniperAttack : ProjectileAttack
    {
        /// <summary>
        /// Sniper-specific settings taken from titanStat in Initialize; they supply the retreat
        /// points and the stop distance.
        /// </summary>
        SniperStat sniperStat;

        /// <summary>
        /// Retreat target used while the watched fore tower is alive; rearRetreatPosition is used
        /// once that tower has died.
        /// </summary>
        Vector2Fixed frontRetreatPosition;
        Vector2Fixed rearRetreatPosition;
        /// <summary>
        /// Retreat point chosen by the last null-target TargetFound call; Attack walks back to it
        /// whenever the target is lost or dead.
        /// </summary>
        Vector2Fixed currentRetreatPosition;

        /// <summary>
        /// Fore tower whose survival decides between the front and rear retreat points; player 0
        /// watches the red one, any other player the blue one.
        /// </summary>
        Unit frontTowerUnit;

        /// <summary>
        /// Compared directly against LengthSquared of the offset to the retreat point, so it holds
        /// the configured distance squared and divided by 1000, as computed in Initialize.
        /// </summary>
        long retreatStopDistance;  // squared

        public SniperAttack()
        {
        }

        public override void Initialize(Unit unit)
        {
            // The as cast yields null when titanStat is not a SniperStat, and the reads below
            // would then throw, so this attack needs a unit whose titan stat is a SniperStat.
            sniperStat = unit.unitStatsModifier.unitStats.titanStat as SniperStat;

            // Player 0 gets both coordinates negated, mirroring the configured points through the
            // origin: a front point of (4000, 6000) becomes (-4000, -6000) for player 0 and stays
            // as it is for any other player.
            bool blue = unit.playerIndex == 0;

            frontRetreatPosition = new Vector2Fixed(0, 0);
            frontRetreatPosition.X = blue ? -sniperStat.frontRetreatPointX : sniperStat.frontRetreatPointX;
            frontRetreatPosition.Y = blue ? -sniperStat.frontRetreatPointY : sniperStat.frontRetreatPointY;

            rearRetreatPosition = new Vector2Fixed(0, 0);
            rearRetreatPosition.X = blue ? -sniperStat.rearRetreatPointX : sniperStat.rearRetreatPointX;
            rearRetreatPosition.Y = blue ? -sniperStat.rearRetreatPointY : sniperStat.rearRetreatPointY;

            frontTowerUnit = blue ? unit.gameSimulationContext.redForeTowerUnit : unit.gameSimulationContext.blueForeTowerUnit;

            // Starts at the front point so Attack has a retreat target even before the first
            // null-target TargetFound call.
            currentRetreatPosition = frontRetreatPosition;

            // Example: a retreatStopDistance of 3000 gives 3000 * 3000 / 1000 = 9000, the
            // threshold used in both LengthSquared comparisons.
            retreatStopDistance = (sniperStat.retreatStopDistance * sniperStat.retreatStopDistance) / 1000;
        }

        /// <summary>
        /// Takes the result of a target search. Results that arrive in any other phase, such as
        /// mid-attack, change nothing, so a running attack is never cut short here.
        /// </summary>
        public override void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            if ((currentAttackPhase == AttackPhase.StartTargetSearch) ||
                (currentAttackPhase == AttackPhase.WaitingForTarget) ||
                (currentAttackPhase == AttackPhase.ApproachingTarget))
            {
                currentTarget = targetUnit;

                if (currentTarget != null)
                {
                    // The range check uses the single attack range, and the target is also tested
                    // with targetVerificationPredicate, not just by distance.
                    if (SpatialPartition.ValidObjectInRadius(unit.Position, ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        // When Stop fails, the unit is given an approach order instead, and
                        // Attack's ApproachingTarget branch retries Stop on a later tick.
                        if (unit.unitMovement.Stop(unit))
                        {
                            AttackStarted(unit);

                            // The timer starts at zero here; StartingAttack and FinishingAttack
                            // both add to it, so both of their thresholds are measured from this
                            // point.
                            currentAttackElapsedMilliseconds = 0;

                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                        else
                        {
                            unit.unitMovement.ApproachTarget(unit, currentTarget);
                            StartApproachTracking(unit);

                            currentAttackPhase = AttackPhase.ApproachingTarget;
                        }
                    }
                    else
                    {
                        unit.unitMovement.ApproachTarget(unit, currentTarget);
                        StartApproachTracking(unit);

                        currentAttackPhase = AttackPhase.ApproachingTarget;
                    }
                }
                else
                {
                    // No target: the retreat point is chosen now, and a move is ordered only if
                    // the unit is farther away than the stop distance. The phase is still set to
                    // ApproachingTarget, so the next Attack tick sees the null target, keeps
                    // retreating and schedules a new search.
                    currentRetreatPosition = frontTowerUnit.Alive ? frontRetreatPosition : rearRetreatPosition;

                    if ((currentRetreatPosition - unit.Position).LengthSquared > retreatStopDistance)
                    {
                        unit.unitMovement.ApproachPosition(unit, currentRetreatPosition);
                    }

                    // else leave the unit idle at its current position

                    currentAttackPhase = AttackPhase.ApproachingTarget;
                }
            }
        }

        /// <summary>
        /// Advances the current phase by elapsedMilliseconds on each simulation tick;
        /// WaitingForTarget does nothing because only TargetFound moves the phase on from there.
        /// </summary>
        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    {
                        // Both the current and the desired movement state are checked, so no
                        // search is scheduled while the unit is immobilized or about to be; the
                        // phase stays put and the check repeats next tick.
                        if ((unit.unitMovement.MovementState == MovementState.Immobilized) ||
                            (unit.unitMovement.DesiredMovementState == MovementState.Immobilized))
                        {
                            return;
                        }

                        // create a target search job
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);

                        currentAttackPhase = AttackPhase.WaitingForTarget;
                    }
                    break;

                case AttackPhase.WaitingForTarget:
                    {
                        // just wait
                    }
                    break;

                case AttackPhase.ApproachingTarget:
                    {
                        // While repositioning, the approach order is renewed once 500 ms have
                        // passed, and then the flag and timer are cleared; a null target skips
                        // only the new order.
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

                        // Target gone or dead: the unit keeps walking to the retreat point chosen
                        // in the last null TargetFound, halts once within the squared stop
                        // distance, and a new search is scheduled.
                        if ((currentTarget == null) || (currentTarget.Alive == false))
                        {
                            unit.unitMovement.ApproachPosition(unit, currentRetreatPosition);

                            if ((currentRetreatPosition - unit.Position).LengthSquared <= retreatStopDistance)
                            {
                                unit.unitMovement.Stop(unit);
                            }

                            // schedule a new target search
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);

                            currentAttackPhase = AttackPhase.WaitingForTarget;

                            return;
                        }

                        // in attack range?
                        if (SpatialPartition.ValidObjectInRadius(unit.Position, ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                        {
                            // In range and stopped: the phase goes back to StartTargetSearch
                            // rather than StartingAttack, so the attack only begins after a new
                            // search result passes the range check in TargetFound.
                            if (unit.unitMovement.Stop(unit))
                            {
                                // launch an attack
                                currentAttackPhase = AttackPhase.StartTargetSearch;
                            }
                            else
                            {
                                // wait for unit to stop
                            }
                        }
                        else
                        {
                            // Out of range: approach tracking gets the tick time, and at most one
                            // optional search is queued while optionalTargetSearchScheduled stays
                            // true.
                            CheckApproachTracking(unit, elapsedMilliseconds);

                            if (optionalTargetSearchScheduled == false)
                            {
                                optionalTargetSearchScheduled = true;

                                unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                            }
                        }
                    }
                    break;

                case AttackPhase.StartingAttack:
                    {
                        // Example with 100 ms ticks, durationUntilDamage 300 and attackDuration
                        // 800: the shot launches when the timer reaches 300 and the attack
                        // finishes at 800 in total, because the timer is not reset between the two
                        // phases.
                        currentAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (currentAttackElapsedMilliseconds >= ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).durationUntilDamage)
                        {
                            AttackLaunched(unit);
                            currentAttackPhase = AttackPhase.FinishingAttack;
                        }
                    }
                    break;

                case AttackPhase.FinishingAttack:
                    {
                        currentAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (currentAttackElapsedMilliseconds >= ((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).attackDuration)
                        {
                            AttackFinished(unit);

                            // Every shot ends with a fresh target search.
                            currentAttackPhase = AttackPhase.StartTargetSearch;

                            currentAttackElapsedMilliseconds = 0;
                        }
                    }
                    break;
            }
        }
    }
}
