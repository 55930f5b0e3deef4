/*
 * Runs a titan's attack cycle as it switches between flying and ground modes. Each Attack tick
 * first counts down the cooldown of the current mode, then advances the inherited phase: target
 * search, approach, windup until launch, then recovery until it returns to approach. During
 * approach, a grounded unit whose take-off cooldown has run out takes off. A flying unit in range
 * whose ground cooldown has run out lands instead of striking, provided its target is not flying
 * and enough ground enemies are near. activeAttackType, chosen during approach, decides the
 * windup, duration, animation index and launch behaviour of the later phases. Landing deals damage
 * index 1 and may apply a damage-multiplier buff; melee deals index 0.
 */
using System;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class ValkyrieAttack : BaseAttack
    {
        /// <summary>
        /// Cast from the titan stat; every Valkyrie-specific timing, range and buff value comes
        /// from it.
        /// </summary>
        ValkyrieStat valkyrieStat;

        /// <summary>
        /// Chosen in ApproachingTarget and read by StartingAttack, FinishingAttack and the
        /// overridden hooks, so it must not change between windup and recovery.
        /// </summary>
        ActiveAttackType activeAttackType;

        enum ActiveAttackType
        {
            Melee,
            FlightTakeOff,
            FlightLand
        }

        /// <summary>
        /// Starts true; only a take-off launch sets it true and only a landing launch sets it
        /// false. It decides which cooldown ticks down.
        /// </summary>
        bool flying;
        /// <summary>
        /// Counts down only while flying; landing is allowed once it reaches zero or below.
        /// </summary>
        long groundAttackCooldownRemaining;
        /// <summary>
        /// Counts down only while grounded; it starts at zero and is set to groundMinDuration on
        /// each landing.
        /// </summary>
        long takeOffCooldownRemaining;

        /// <summary>
        /// Shared by EnoughGroundUnitsInRange and BuffUnitsInRadius; each sets center and radius
        /// before querying.
        /// </summary>
        OverlapCircle overlapCircle = new OverlapCircle();

        int buffTargetSearchFlags;
        Predicate<int> buffTargetVerificationPredicate;

        public ValkyrieAttack()
        {

        }

        public override void Initialize(Unit unit)
        {
            valkyrieStat = unit.unitStatsModifier.unitStats.titanStat as ValkyrieStat;

            activeAttackType = ActiveAttackType.Melee;

            flying = true;
            groundAttackCooldownRemaining = valkyrieStat.groundCooldownDuration;

            // Player index 0 maps to flag 1 and every other index to flag 2; the ground flag is
            // always added, and the flying flag only when flying units may be buffed.
            buffTargetSearchFlags =
                unit.unitStatsModifier.unitStats.playerIndex == 0 ? 1 : 2;
            buffTargetSearchFlags |= GameConstants.FLAG_GROUND;
            if (valkyrieStat.applyBuffToFlying)
            {
                buffTargetSearchFlags |= GameConstants.FLAG_FLYING;
            }

            // Stored once so every buff query reuses the same delegate rather than creating one
            // per call.
            buffTargetVerificationPredicate = IsTargetValidForBuff;
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            if (flying)
            {
                // Cooldowns may go negative; every check compares against zero or below.
                groundAttackCooldownRemaining -= elapsedMilliseconds;
            }
            else
            {
                takeOffCooldownRemaining -= elapsedMilliseconds;
            }

            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // While immobilized, the phase stays StartTargetSearch and the search is
                    // retried on the next tick.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized)
                    {
                        return;
                    }

                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);

                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                // Nothing in this method leaves WaitingForTarget; another caller has to change the
                // phase.
                case AttackPhase.WaitingForTarget:
                    // do nothing
                    break;
                case AttackPhase.ApproachingTarget:
                    //check reposition
                    if (repositioning)
                    {
                        currentApproachElapsedMilliseconds += elapsedMilliseconds;
                        // After 500 ms of repositioning, the unit re-approaches the current target
                        // and approach tracking restarts.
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

                    // first attack delay
                    var singleAttackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
                    // Every tick returns here until the delay has elapsed, which blocks take-off
                    // and attacks. Example: a 1000 ms delay with 300 ms ticks completes on the
                    // fourth tick (1200 ms), which still returns; the fifth proceeds.
                    if (singleAttackStat.firstAttackDelayDuration > 0 && !firstAttackDelayComplete)
                    {
                        firstAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (firstAttackElapsedMilliseconds >= singleAttackStat.firstAttackDelayDuration)
                        {
                            firstAttackDelayComplete = true;
                        }

                        return;
                    }

                    //need a target
                    if (currentTarget == null || currentTarget.Alive == false)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }

                    // Checked before range, so a grounded unit takes off once the cooldown expires
                    // even with a target in reach. If Stop fails it falls through to the range
                    // check.
                    if (!flying && takeOffCooldownRemaining <= 0)
                    {
                        activeAttackType = ActiveAttackType.FlightTakeOff;
                        if (unit.unitMovement.Stop(unit))
                        {
                            AttackStarted(unit);

                            // The windup timer starts at this tick's elapsed time, so the starting
                            // tick counts toward the windup.
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;

                            return;
                        }
                    }

                    //start attack if in range
                    if (SpatialPartition.ValidObjectInRadius(unit.Position, singleAttackStat.attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        // Melee is the default; landing replaces it only under the conditions
                        // below.
                        activeAttackType = ActiveAttackType.Melee;

                        if (flying && groundAttackCooldownRemaining <= 0)
                        {
                            // Landing is ruled out against a target carrying the flying flag.
                            var targetHasFlying = (currentTarget.avoidanceSearchFlags & GameConstants.FLAG_FLYING) != 0;

                            var enoughGroundUnits = EnoughGroundUnitsInRange(unit);

                            if (!targetHasFlying && enoughGroundUnits)
                            {
                                activeAttackType = ActiveAttackType.FlightLand;
                            }
                        }

                        // If Stop fails, nothing starts and the attack type is chosen again on the
                        // next tick.
                        if (unit.unitMovement.Stop(unit))
                        {
                            AttackStarted(unit);

                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else
                    {
                        // Out of range: approach tracking continues, and the flag keeps more than
                        // one optional search from being queued.
                        CheckApproachTracking(unit, elapsedMilliseconds);

                        if (optionalTargetSearchScheduled == false)
                        {
                            optionalTargetSearchScheduled = true;
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                        }
                    }

                    break;
                case AttackPhase.StartingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;

                    // Each attack type has its own windup; launch fires once, on the first tick
                    // the timer reaches it.
                    var shouldLaunch = false;

                    if (activeAttackType == ActiveAttackType.FlightTakeOff)
                    {
                        if (currentAttackElapsedMilliseconds >= valkyrieStat.flightTakeOffWindup)
                        {
                            shouldLaunch = true;
                        }
                    }
                    else if (activeAttackType == ActiveAttackType.FlightLand)
                    {
                        if (currentAttackElapsedMilliseconds >= valkyrieStat.flightLandWindup)
                        {
                            shouldLaunch = true;
                        }
                    }
                    else if (activeAttackType == ActiveAttackType.Melee)
                    {
                        var singleAttack = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
                        if (currentAttackElapsedMilliseconds >= singleAttack.durationUntilDamage)
                        {
                            shouldLaunch = true;
                        }
                    }

                    if (shouldLaunch)
                    {
                        AttackLaunched(unit);

                        // The timer is not reset, so recovery durations are measured from the
                        // start of the attack.
                        currentAttackPhase = AttackPhase.FinishingAttack;
                    }

                    break;
                case AttackPhase.FinishingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;

                    // Example: melee with durationUntilDamage 400 and attackDuration 1000 hits at
                    // 400 ms and returns to approach at 1000 ms after start.
                    long maxEllapsedMilliseconds = (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackDuration;
                    if (activeAttackType == ActiveAttackType.FlightTakeOff)
                    {
                        maxEllapsedMilliseconds = valkyrieStat.flightTakeOffDuration;
                    }
                    else if (activeAttackType == ActiveAttackType.FlightLand)
                    {
                        maxEllapsedMilliseconds = valkyrieStat.flightLandDuration;
                    }

                    if (currentAttackElapsedMilliseconds >= maxEllapsedMilliseconds)
                    {
                        AttackFinished(unit);

                        // Back in approach, the timer is cleared so the next attack starts
                        // counting from its own start tick.
                        currentAttackPhase = AttackPhase.ApproachingTarget;
                        currentAttackElapsedMilliseconds = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends the start animation: 4 for take-off, 5 for landing, 0 to 3 for melee.
        /// </summary>
        protected override void AttackStarted(Unit unit)
        {
            if (activeAttackType == ActiveAttackType.FlightTakeOff)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(4, currentTarget.unitVisualizer);
            }
            else if (activeAttackType == ActiveAttackType.FlightLand)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(5, currentTarget.unitVisualizer);
            }
            else
            {
                // Melee index by own mode and target: flying vs flying 0, flying vs ground 1,
                // grounded vs flying 2, grounded vs ground 3.
                var meleeIndex = 0;

                var targetHasFlying = (currentTarget.avoidanceSearchFlags & GameConstants.FLAG_FLYING) != 0;

                if (flying)
                {
                    if (targetHasFlying)
                    {
                        meleeIndex = 0;
                    }
                    else
                    {
                        meleeIndex = 1;
                    }
                }
                else
                {
                    if (targetHasFlying)
                    {
                        meleeIndex = 2;
                    }
                    else
                    {
                        meleeIndex = 3;
                    }
                }

                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(meleeIndex, currentTarget.unitVisualizer);
            }
        }

        /// <summary>
        /// Take-off deals no damage; landing and melee pass index 1 and 0 to the unit's damage
        /// component.
        /// </summary>
        protected override void AttackLaunched(Unit unit)
        {
            if (activeAttackType == ActiveAttackType.FlightTakeOff)
            {
                // Take-off restarts the ground cooldown, so the unit must stay airborne for
                // groundCooldownDuration before it can land again.
                flying = true;
                unit.MoveToDefaultLayer();
                groundAttackCooldownRemaining = valkyrieStat.groundCooldownDuration;

                unit.unitVisualizer.SetAnimationMode(0);

                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, currentTarget.unitVisualizer);
            }
            else if (activeAttackType == ActiveAttackType.FlightLand)
            {
                // The landing hit is applied first, then the unit is grounded and kept down for at
                // least groundMinDuration before take-off can trigger.
                unit.unitDamage.ApplyDamage(1, unit, currentTarget);
                flying = false;
                unit.MoveToGround();
                takeOffCooldownRemaining = valkyrieStat.groundMinDuration;

                // With no positive multiplier increase, no buff is applied, whatever the self,
                // troop and titan flags say.
                if (valkyrieStat.damageMultiplierIncrease > 0)
                {
                    if (valkyrieStat.applyBuffToSelf)
                    {
                        BuffUnit(unit, valkyrieStat.damageMultiplierIncrease);
                    }

                    if (valkyrieStat.applyBuffToTroops || valkyrieStat.applyBuffToTitans)
                    {
                        BuffUnitsInRadius(unit);
                    }
                }

                if (unit != null && unit.unitVisualizer != null)
                {
                    unit.unitVisualizer.SetAnimationMode(1);

                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(2, currentTarget.unitVisualizer);
                }
            }
            else
            {
                // Plain melee hit with damage index 0 against the current target.
                unit.unitDamage.ApplyDamage(0, unit, currentTarget);

                if (unit != null && unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
                }
            }
        }

        protected override void AttackFinished(Unit unit)
        {

        }

        /// <summary>
        /// Sends interruption index 0 whatever the attack type, and only during windup or recovery.
        /// </summary>
        protected override void AttackInterrupted(Unit unit)
        {
            if (currentAttackPhase == AttackPhase.StartingAttack || currentAttackPhase == AttackPhase.FinishingAttack)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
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

        }

        /// <summary>
        /// Counts enemies with the ground flag that pass the target predicate within
        /// groundUnitSearchRange, returning true as soon as the count reaches minTargetsForLanding.
        /// With no ground enemies it returns false, even if the minimum is zero.
        /// </summary>
        bool EnoughGroundUnitsInRange(Unit unit)
        {
            overlapCircle.centerPoint = unit.Position;
            overlapCircle.shapeRadius = valkyrieStat.groundUnitSearchRange;

            var unitCount = 0;
            var objects = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
            foreach (Unit enemyUnit in objects)
            {
                if ((enemyUnit.avoidanceSearchFlags & GameConstants.FLAG_GROUND) != 0)
                {
                    unitCount += 1;
                    if (unitCount >= valkyrieStat.minTargetsForLanding)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Predicate for the buff query; matches candidates against the player and layer flags
        /// built in Initialize.
        /// </summary>
        bool IsTargetValidForBuff(int targetObjectFlags)
        {
            // verify that the possible target matches the correct flags
            return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, buffTargetSearchFlags);
        }

        /// <summary>
        /// Searches within secondarySplashRadius, so the damage stat must be a
        /// MultiDamageStatModifier. Self is skipped because the self buff is handled separately,
        /// and buildings are never buffed.
        /// </summary>
        void BuffUnitsInRadius(Unit unit)
        {
            overlapCircle.centerPoint = unit.Position;
            var multiAttack = unit.unitStatsModifier.damageStat as MultiDamageStatModifier;
            overlapCircle.shapeRadius = multiAttack.secondarySplashRadius;

            var objects = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, buffTargetVerificationPredicate);
            foreach (Unit target in objects)
            {
                if (target == unit)
                {
                    continue;
                }

                if (!target.unitStatsModifier.lifeStat.isBuilding)
                {
                    //base multiplier
                    var multiplierIncrease = valkyrieStat.damageMultiplierIncrease;
                    if (!valkyrieStat.applyBuffToTroops)
                    {
                        //no buff for this target
                        multiplierIncrease = 0;
                    }

                    if (target.unitStatsModifier.lifeStat.isTitan)
                    {
                        if (!valkyrieStat.applyBuffToTitans)
                        {
                            //no buff for this target
                            multiplierIncrease = 0;
                        }
                        else
                        {
                            //titans use a different multiplier increase
                            multiplierIncrease = valkyrieStat.titanDamageMultiplierIncrease;
                        }
                    }

                    if (multiplierIncrease <= 0)
                    {
                        continue;
                    }

                    BuffUnit(target, multiplierIncrease);
                }
            }
        }

        /// <summary>
        /// A new buff carries the duration and the given increase. An existing buff only has its
        /// timer reset to the full duration; its increase stays as first applied.
        /// </summary>
        void BuffUnit(Unit targetUnit, int multiplierIncrease)
        {
            var buffEffect = targetUnit.GetUnitEffect<ValkyrieBuffEffect>();
            if (buffEffect == null)
            {
                buffEffect = new ValkyrieBuffEffect();
                buffEffect.millisecondsTillEffectExpires = valkyrieStat.damageMultiplierDuration;
                buffEffect.damageMultiplierIncrease = multiplierIncrease;

                targetUnit.AddEffect(buffEffect);
            }
            else
            {
                buffEffect.millisecondsTillEffectExpires = valkyrieStat.damageMultiplierDuration;
            }
        }
    }
}
