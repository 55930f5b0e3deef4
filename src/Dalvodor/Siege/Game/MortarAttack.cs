/*
 * Drives a mortar that must set up before it fires and take down before it moves again, as a phase
 * machine that Attack advances on each simulation step. Each Attack call first updates a retreat
 * flag from periodic area queries around the unit, then runs the current phase. AttackStarted,
 * AttackLaunched and AttackFinished then react to whichever action, Attack, Setup or Takedown, is
 * active. activeAttackType also indexes the per-action duration arrays of the unit's
 * MultipleAttackStatModifier. A setup buffer after each takedown and a takedown buffer after each
 * setup keep the unit from switching state at once. Initialize must run before Attack, since every
 * step reads mortarStat.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    [GamePool(GameSimulationPool.SubclassPool.MORTAR)]
    public class MortarAttack : BaseAttack
    {
        /// <summary>
        /// The values double as indices 0, 1 and 2 into durationsUntilDamage and attackDurations,
        /// so reordering them changes which durations each action uses.
        /// </summary>
        private enum ActiveAttackType
        {
            Attack, Setup, Takedown
        }

        /// <summary>
        /// True from a finished Setup until a finished Takedown. While it is true the unit is not
        /// sent toward targets and uses attackRangeWhileSetup.
        /// </summary>
        bool isSetUp;
        private ActiveAttackType activeAttackType;
        private MortarStat mortarStat;
        /// <summary>
        /// Holds the result of the last retreat query between queries, so retreating compares
        /// against a cached value on the calls in between.
        /// </summary>
        private bool enemiesInRetreatRadius;
        /// <summary>
        /// Makes OffsetAttackSpeed run only once per instance, on the first Setup.
        /// </summary>
        private bool attackSpeedSet;
        private OverlapCircle overlapCircle = new OverlapCircle();
        /// <summary>
        /// Time gathered toward the next retreat query; the remainder is kept, so queries stay on a
        /// fixed cadence.
        /// </summary>
        private long retreatTickMilliseconds;
        /// <summary>
        /// Set after a Takedown finishes; a packed mortar cannot set up or fire while it is above
        /// zero.
        /// </summary>
        private long setupBufferRemaining;
        /// <summary>
        /// Set after a Setup finishes; a Takedown cannot begin while it is above zero.
        /// </summary>
        private long takedownBufferRemaining;


        public MortarAttack() : base()
        {
        }

        public override void Initialize(Unit unit)
        {
            // Expects the unit's titanStat to be a MortarStat, since the cast gives null otherwise
            // and every Attack call dereferences mortarStat.
            mortarStat = (unit.unitStatsModifier.unitStats.titanStat as MortarStat);
        }

        /// <summary>
        /// Accepts a target only while searching or approaching, so a result that arrives
        /// mid-action is dropped. A set-up mortar stays where it is and only restarts approach
        /// tracking.
        /// </summary>
        public override void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            if (currentAttackPhase == AttackPhase.StartTargetSearch || currentAttackPhase == AttackPhase.WaitingForTarget || currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                currentTarget = targetUnit;
                if (!isSetUp)
                {
                    unit.unitMovement.ApproachTarget(unit, currentTarget);
                }
                StartApproachTracking(unit);
                currentAttackPhase = AttackPhase.ApproachingTarget;
            }
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            // The buffers count down only while positive and may end slightly below zero; the
            // checks below treat any value at or below zero as expired.
            if (setupBufferRemaining > 0)
            {
                setupBufferRemaining -= elapsedMilliseconds;
            }

            if (takedownBufferRemaining > 0)
            {
                takedownBufferRemaining -= elapsedMilliseconds;
            }

            // Past retreatMaxY the mortar stops retreating, with mirrored limits for the two
            // players. With retreatMaxY 1000, player 0 is past at Y of -1000 or less and player 1
            // at Y of 1000 or more.
            bool pastMaxY = false;
            if (unit.playerIndex == 0)
            {
                if (unit.Position.Y <= -mortarStat.retreatMaxY)
                {
                    pastMaxY = true;
                }
            }
            else if (unit.playerIndex == 1)
            {
                if (unit.Position.Y >= mortarStat.retreatMaxY)
                {
                    pastMaxY = true;
                }
            }

            if (!pastMaxY)
            {

                retreatTickMilliseconds += elapsedMilliseconds;
                if (retreatTickMilliseconds >= mortarStat.retreatTickDuration)
                {
                    // Subtracting one period keeps the overshoot: with retreatTickDuration 200 and
                    // 250 ms gathered, a query runs and 50 ms carry over. Only one query runs per
                    // call, even if several periods have built up.
                    retreatTickMilliseconds -= mortarStat.retreatTickDuration;
                    overlapCircle.centerPoint = unit.Position;
                    // Two radii give hysteresis: the stop radius is checked while retreating and
                    // the start radius otherwise, so the flag does not flicker across a single
                    // boundary.
                    overlapCircle.shapeRadius = retreating ? mortarStat.retreatStopRadius : mortarStat.retreatStartRadius;
                    enemiesInRetreatRadius = false;
                    // Only objects that pass the unit's target verification predicate come back.
                    // Any non-building among them sets the flag; buildings alone never do.
                    var buildingList = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
                    foreach (Unit overlappedUnit in buildingList)
                    {
                        if (!overlappedUnit.unitStatsModifier.lifeStat.isBuilding)
                        {
                            enemiesInRetreatRadius = true;
                            break;
                        }
                    }
                }

                if (!retreating)
                {
                    if (enemiesInRetreatRadius)
                    {
                        retreating = true;
                    }
                }
                else
                {
                    if (!enemiesInRetreatRadius)
                    {
                        retreating = false;
                    }
                }
            }
            else
            {
                retreating = false;
            }

            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // An immobilized unit stays in StartTargetSearch and retries on the next call.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized)
                    {
                        return;
                    }
                    // The mortar always searches with target index 0, and TargetFound moves the
                    // phase on to ApproachingTarget.
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                case AttackPhase.WaitingForTarget:
                    break;
                case AttackPhase.ApproachingTarget:

                    // Retreat comes first. A packed mortar heads for its home base, while a set-up
                    // one must take down, which can only start once the takedown buffer runs out.
                    // Until then the normal logic below still runs.
                    if (retreating)
                    {

                        if (!isSetUp)
                        {
                            unit.unitMovement.ApproachPosition(unit, unit.GetHomeBase().Position);
                            return;
                        }
                        else
                        {
                            if (takedownBufferRemaining <= 0)
                            {
                                unit.unitMovement.Stop(unit);
                                activeAttackType = ActiveAttackType.Takedown;
                                AttackStarted(unit);
                                currentAttackElapsedMilliseconds = elapsedMilliseconds;
                                currentAttackPhase = AttackPhase.StartingAttack;
                                return;
                            }
                        }
                    }

                    // While a takedown is the recorded action, none of the approach steps below
                    // run.
                    if (activeAttackType == ActiveAttackType.Takedown)
                    {
                        return;
                    }


                    // repositioning is set outside this method. After 500 ms of it, the unit
                    // resumes approaching its target and tracking.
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

                    //if this is the first attack, then wait for firstAttackDelayDuration
                    if ((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration > 0 && !firstAttackDelayComplete)
                    {
                        firstAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (firstAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration)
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

                    // A target inside minimumSearchRadius is too close to fire on, so the mortar
                    // drops it and searches again.
                    if (SpatialPartition.ValidObjectInRadius(
                        unit.Position,
                        (unit.unitStatsModifier.targetSearchStat as MinRangeSearchStatModifier).minimumSearchRadius,
                        currentTarget,
                        unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate
                    ))
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }

                    // A packed mortar waits out its setup buffer before it may set up; a set-up
                    // mortar ignores this buffer.
                    if (!isSetUp && setupBufferRemaining > 0)
                    {
                        return;
                    }

                    // The packed range decides when to stop and set up. Once set up,
                    // attackRangeWhileSetup decides whether the mortar keeps firing or must take
                    // down.
                    long attackDistance = (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange;
                    if (isSetUp)
                    {
                        attackDistance = mortarStat.attackRangeWhileSetup;
                    }

                    if (SpatialPartition.ValidObjectInRadius(
                        unit.Position,
                        attackDistance,
                        currentTarget,
                        unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate
                    ))
                    {
                        // If Stop returns false the phase stays the same and the check repeats on
                        // the next call. A packed mortar starts Setup here, while a set-up one
                        // keeps the Attack type and fires.
                        if (unit.unitMovement.Stop(unit))
                        {
                            if (!isSetUp)
                            {
                                activeAttackType = ActiveAttackType.Setup;
                            }
                            AttackStarted(unit);
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else
                    {
                        // A set-up mortar cannot chase. It halts and takes down once the takedown
                        // buffer runs out, after which AttackFinished sends it toward the target.
                        if (isSetUp)
                        {
                            unit.unitMovement.Stop(unit);
                            if (takedownBufferRemaining <= 0)
                            {
                                activeAttackType = ActiveAttackType.Takedown;
                                AttackStarted(unit);
                                currentAttackElapsedMilliseconds = elapsedMilliseconds;
                                currentAttackPhase = AttackPhase.StartingAttack;
                            }
                        }
                        else
                        {
                            CheckApproachTracking(unit, elapsedMilliseconds);
                            // The flag limits this to one optional search request for as long as
                            // it stays set.
                            if (!optionalTargetSearchScheduled)
                            {
                                optionalTargetSearchScheduled = true;
                                unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                            }
                        }
                    }

                    break;
                case AttackPhase.StartingAttack:
                    // The timer began at the elapsed time of the frame that started the action, so
                    // that frame counts toward the delay. Each duration is taken from the entry
                    // indexed by the active action type.
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[(int)activeAttackType])
                    {
                        AttackLaunched(unit);
                        currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    break;
                case AttackPhase.FinishingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[(int)activeAttackType])
                    {
                        // AttackFinished runs before the phase returns to ApproachingTarget, so a
                        // finished Setup or Takedown has already updated isSetUp and the buffers
                        // when approach logic resumes.
                        AttackFinished(unit);
                        currentAttackPhase = AttackPhase.ApproachingTarget;
                        currentAttackElapsedMilliseconds = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// The visualizer gets index 0, 1 or 2 to match the action. The first Setup also applies
        /// the random attack-speed offset before its animation starts.
        /// </summary>
        protected override void AttackStarted(Unit unit)
        {
            if (activeAttackType == ActiveAttackType.Attack)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
            }
            else if (activeAttackType == ActiveAttackType.Setup)
            {
                if (!attackSpeedSet)
                {
                    OffsetAttackSpeed(unit);
                }
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(1, currentTarget.unitVisualizer);
            }
            else if (activeAttackType == ActiveAttackType.Takedown)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(2, currentTarget.unitVisualizer);
            }
        }

        protected override void AttackLaunched(Unit unit)
        {
            // Only the Attack action spawns a projectile and reports a hit; a launch during Setup
            // or Takedown does nothing here.
            if (activeAttackType == ActiveAttackType.Attack)
            {
                unit.gameSimulationContext.projectileFactory.SpawnProjectile(0, unit, currentTarget, (long)unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position, false, (long)unit.unitStatsModifier.projectileStat.projectileOffsetRadius);
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
            }
        }

        protected override void AttackFinished(Unit unit)
        {
            // The Setup branch runs first and resets the type to Attack, so the Takedown branch
            // cannot also run in the same call.
            if (activeAttackType == ActiveAttackType.Setup)
            {
                takedownBufferRemaining = mortarStat.takedownBufferDuration;
                activeAttackType = ActiveAttackType.Attack;
                isSetUp = true;
            }

            if (activeAttackType == ActiveAttackType.Takedown)
            {
                activeAttackType = ActiveAttackType.Attack;
                isSetUp = false;
                // After packing up, the setup buffer delays the next Setup. The unit then heads
                // home if retreating, or back toward its target otherwise.
                setupBufferRemaining = mortarStat.setupBufferDuration;
                if (retreating)
                {
                    unit.unitMovement.ApproachPosition(unit, unit.GetHomeBase().Position);
                }
                else
                {
                    unit.unitMovement.ApproachTarget(unit, currentTarget);
                }
            }
        }

        /// <summary>
        /// An interrupted Setup or Takedown reverts to Attack without touching isSetUp, so the
        /// mortar stays in whichever state it had; the visualizer is always given index 0.
        /// </summary>
        protected override void AttackInterrupted(Unit unit)
        {
            if (activeAttackType == ActiveAttackType.Setup || activeAttackType == ActiveAttackType.Takedown)
            {
                activeAttackType = ActiveAttackType.Attack;
            }
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
        }

        /// <summary>
        /// Kills, deaths and health changes leave the mortar's state unchanged.
        /// </summary>
        public override void KilledEnemy(Unit unit, Unit enemyUnit)
        {
            
        }

        public override void UnitDied(Unit unit, Unit deadUnit)
        {
            
        }

        public override void HandleHealthChange(Unit unit)
        {
            
        }

        /// <summary>
        /// Draws one offset with genrand_intToN(mortarStat.attackSpeedOffset) from the simulation's
        /// random system. It applies the offset to every duration in both arrays, changing the
        /// unit's attack stat object itself, and passes the same value to the visualizer.
        /// attackSpeedSet is set first, so this happens once per instance.
        /// </summary>
        private void OffsetAttackSpeed(Unit unit)
        {
            attackSpeedSet = true;
            long attackSpeedOffset = unit.gameSimulationContext.randomSystem.genrand_intToN(mortarStat.attackSpeedOffset);
            MultipleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
            for (int i = 0; i < attackStat.attackDurations.Length; i++)
            {
                attackStat.attackDurations[i].DecreaseDurationWithMultiplier(attackSpeedOffset);
            }
            for (int i = 0; i < attackStat.durationsUntilDamage.Length; i++)
            {
                attackStat.durationsUntilDamage[i].DecreaseDurationWithMultiplier(attackSpeedOffset);
            }
            unit.unitVisualizer.HandleAttackSpeedChange(attackSpeedOffset);
        }
    }
}
