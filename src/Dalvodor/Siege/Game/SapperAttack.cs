/*
 * Runs a suicide flyer. The ground approach mirrors the base phases, adding a 500 ms repositioning
 * pause and an optional delay before the first attack. At launch the unit switches to flight:
 * in-air layer, fixed flying speed, and a DieAfterDelayUnitEffect that caps the flight time. Each
 * FinishingAttack tick then steers it, either weaving with random turns or, for a non-wild flight
 * after flyingWildDuration, homing on the target. The flight ends in HandleDeath when the unit
 * passes its side's Y limit or comes within flyingHitRadius of a live target; InterruptAttacks
 * cannot stop it once airborne.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using System;

namespace Dalvodor.Siege.Game
{
    public class SapperAttack : BaseAttack
    {
        public SapperStat sapperStat;

        /// <summary>
        /// Rolled once per launch. When true, the homing branch never runs and the whole flight
        /// weaves.
        /// </summary>
        public bool wildFlight;
        /// <summary>
        /// Heading as a vector from the Trig table; rotation 0 gives (Sin 0, Cos 0), pointing along
        /// +Y, and 90000 points along +X.
        /// </summary>
        public Vector2Fixed flightCurrentMoveVector;
        /// <summary>
        /// The point ahead of the unit that ApproachPosition steers to, recomputed every flight
        /// tick.
        /// </summary>
        public Vector2Fixed flightTargetPosition;
        public Vector2Fixed prevFlightTargetPosition;
        public long flightWildDuration;

        /// <summary>
        /// Weave state: the direction is -1 or 1, the speed is in rotation units per second, and a
        /// full turn is 360000 units.
        /// </summary>
        public long flightTurnDuration;
        public long flightTurnElapsedMilliseconds;
        public int flightTurnDirection;
        public int flightTurnSpeed;

        public override void Initialize(Unit unit)
        {
            this.sapperStat = unit.unitStatsModifier.unitStats.titanStat as SapperStat;
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
			switch (this.currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // Only the current movement state is checked here; while rooted the phase
                    // stays and the check repeats next tick.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized)
                    {
                        return;
                    }

                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                    this.currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;

                case AttackPhase.WaitingForTarget:
                    break;

                case AttackPhase.ApproachingTarget:
                    // After 500 ms of repositioning, the approach to currentTarget restarts along
                    // with its tracking. The tick does not return, so the checks below still run.
                    if (this.repositioning)
                    {
                        this.currentApproachElapsedMilliseconds += elapsedMilliseconds;

                        if (this.currentApproachElapsedMilliseconds >= 500L)
                        {
                            this.repositioning = false;
                            this.currentApproachElapsedMilliseconds = 0L;

                            if (currentTarget != null)
                            {
                                unit.unitMovement.ApproachTarget(unit, currentTarget);
                                StartApproachTracking(unit);
                            }
                        }
                    }

                    // Until the first-attack delay is used up, every approach tick returns here,
                    // so neither the target-loss check nor the range check runs. Example: a 1500
                    // ms delay with 100 ms ticks blocks fifteen ticks.
                    if ((int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration > 0 && !firstAttackDelayComplete)
                    {
                        firstAttackElapsedMilliseconds += elapsedMilliseconds;

                        if (firstAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration)
                        {
                            firstAttackDelayComplete = true;
                        }

                        return;
                    }

                    if (this.currentTarget == null || !this.currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                        this.currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }

                    if (SpatialPartition.ValidObjectInRadius(unit.Position, (int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange, this.currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        if (unit.unitMovement.Stop(unit))
                        {
                            AttackStarted(unit);

                            this.currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            this.currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else
                    {
                        // Approach tracking runs only while the target is out of range.
                        CheckApproachTracking(unit, elapsedMilliseconds); 
                        
                        if (!this.optionalTargetSearchScheduled)
                        {
                            this.optionalTargetSearchScheduled = true;
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit);
                        }
                    }
                    break;
                    
				case AttackPhase.StartingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;

                    // Losing the target during the windup cancels it with the interrupted
                    // animation and a fresh search; the counter is reassigned when the next attack
                    // starts.
                    if (this.currentTarget == null || !this.currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                        this.currentAttackPhase = AttackPhase.WaitingForTarget;
                        (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
                        return;
                    }

                    // The sapper has one attack, so it uses the single durationUntilDamage and not
                    // a per-index array.
                    if (this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).durationUntilDamage)
                    {
                        AttackLaunched(unit);

                        this.currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    break;
                    
				case AttackPhase.FinishingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    // The weave timer advances only during flight.
                    this.flightTurnElapsedMilliseconds += elapsedMilliseconds;

                    // Strips any speed multiplier above 1000 so buffs cannot speed up the flight.
                    // Example: 1300 has 300 subtracted.
                    long currentMultiplier = unit.unitStatsModifier.movementStat.movementSpeed.GetCurrentMultiplier();
                    if (currentMultiplier > 1000)
                    {
                        unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(currentMultiplier - 1000);
                    }

                    unit.unitMovement.SetCurrentSpeed(unit, this.sapperStat.flyingMoveSpeed);

                    // Homing starts once the counter, which includes the windup, reaches
                    // flyingWildDuration, and only for flights that did not roll wild. Without a
                    // live target it steers toward the unit's default target.
                    if (!this.wildFlight && this.currentAttackElapsedMilliseconds >= this.sapperStat.flyingWildDuration)
                    {
                        Vector2Fixed target = this.currentTarget != null && this.currentTarget.Alive ? 
                            this.currentTarget.Position : 
                            unit.GetDefaultTarget().Position;

                        // calculate the desired rotation
                        long desiredRot = Vector2Fixed.Heading(unit.Position, target);

                        // Normalizes the heading into 0..360000 so it compares with Rotation in
                        // the same range.
                        while (desiredRot < 0L)
                            desiredRot += 360000L;

                        // Rotation can still be off by almost a full turn here; the wrap below
                        // reduces it to the shorter way round.
                        long rotDelta = desiredRot - unit.Rotation;

                        long absDelta = System.Math.Abs(rotDelta);
                        // Takes the shorter way round. Example: desired 350000, current 10000
                        // gives a delta of 340000, which wraps to -20000.
                        if (absDelta > 180000L)
                        {
                            rotDelta = rotDelta > 0 ? rotDelta - 360000L : rotDelta + 360000L;
                            absDelta = System.Math.Abs(rotDelta);
                        }

                        // Errors of 500 or less are ignored, which keeps the heading from
                        // jittering around the target bearing.
                        if (absDelta > 500L)
                        {
                            // Turning is limited to flyingBaseTurnSpeed per second. Example: 90000
                            // per second with 50 ms ticks allows 4500 per tick, and rotDelta is
                            // clamped to ±4500.
                            long rotAmount = this.sapperStat.flyingBaseTurnSpeed * elapsedMilliseconds / 1000L;

                            if (rotDelta > rotAmount)
                                rotDelta = rotAmount;
                            else if (rotDelta < -rotAmount)
                                rotDelta = -rotAmount;

                            unit.Rotation += rotDelta;
                            if (unit.Rotation > 360000)
                            {
                                unit.Rotation = unit.Rotation - 360000;
                            }

                            if (unit.Rotation < 0)
                            {
                                unit.Rotation += 360000;
                            }
                        }
                    }
                    else
                    {
                        // Each time a weave segment runs out, the turn direction flips and a new
                        // duration and speed are rolled.
                        if (this.flightTurnElapsedMilliseconds >= this.flightTurnDuration)
                        {
                            SetTurnParameters(unit);
                        }

                        // Past +X flyingWallX while heading roughly along +X (80000 to 100000),
                        // the turn direction is forced so the unit curves back; the sign depends
                        // on the player.
                        if (unit.Position.X > this.sapperStat.flyingWallX && unit.Rotation > 80000 && unit.Rotation < 100000)
                        {
                            if (unit.playerIndex == 0)
                            {
                                this.flightTurnDirection = -1;
                            }
                            else
                            {
                                this.flightTurnDirection = 1;
                            }
                        }

                        // Mirrors the wall check for -X, with a heading of roughly 270000.
                        if (unit.Position.X < -this.sapperStat.flyingWallX && unit.Rotation > 260000 && unit.Rotation < 280000)
                        {
                            if (unit.playerIndex == 0)
                            {
                                this.flightTurnDirection = 1;
                            }
                            else
                            {
                                this.flightTurnDirection = -1;
                            }
                        }

                        // Multiplication and division happen before the direction sign. Example:
                        // speed 60000 and a 50 ms tick give 3000 per tick.
                        unit.Rotation += (this.flightTurnSpeed * elapsedMilliseconds / 1000 * this.flightTurnDirection);
                        if (unit.Rotation > 360000)
                        {
                            unit.Rotation = unit.Rotation - 360000;
                        }

                        if (unit.Rotation < 0)
                        {
                            unit.Rotation += 360000;
                        }
                    }

                    // Rotation / 1000 is the table index, so one entry covers each 1000 units of
                    // rotation.
                    int trigIndex = (int)(unit.Rotation / 1000);
                    this.flightCurrentMoveVector = new Vector2Fixed((long)Trig.Sin(trigIndex), (long)Trig.Cos(trigIndex));

                    this.prevFlightTargetPosition = this.flightTargetPosition;
                    // Each tick the seek point is pushed ahead along the new heading, scaled by
                    // flyingMoveSpeed.
                    this.flightTargetPosition = unit.Position + this.flightCurrentMoveVector * (long)this.sapperStat.flyingMoveSpeed;

                    unit.unitMovement.ApproachPosition(unit, this.flightTargetPosition);

                    // Player 0 flies toward +Y and player 1 toward -Y; passing 57900 on that side
                    // ends the flight through AttackFinished.
                    if (unit.playerIndex == 0 && unit.Position.Y > 57900)
                    {
                        AttackFinished(unit);
                        return;
                    }

                    if (unit.playerIndex == 1 && unit.Position.Y < -57900)
                    {
                        AttackFinished(unit);
                        return;
                    }

                    // Reaching a live target within flyingHitRadius ends the flight the same way.
                    if (this.currentTarget != null && this.currentTarget.Alive)
                    {
                        if (SpatialPartition.ValidObjectInRadius(unit.Position, (unit.unitStatsModifier.unitStats.titanStat as SapperStat).flyingHitRadius, this.currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                        {
                            AttackFinished(unit);
                        }
                    }

                    break;
            }
        }

        protected override void AttackStarted(Unit unit)
        {
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, this.currentTarget.unitVisualizer);
        }

        /// <summary>
        /// Switches the unit into flight mode and points the first seek point straight at the
        /// target. The wild roll passes when genrand_intToN(1000) is below chanceToGoWild. A fresh
        /// weave direction is also rolled.
        /// </summary>
        protected override void AttackLaunched(Unit unit)
        {
            unit.MoveToInAirLayer();
            unit.unitStatsModifier.movementStat.avoidancePriority.SetNewBaseStat(this.sapperStat.flyingAvoidancePriority);
            unit.unitMovement.overrideDeceleration = true;
            unit.unitMovement.forceFaceSeekPoint = true;
            unit.unitStatsModifier.movementStat.movementSpeed.SetNewBaseStat(this.sapperStat.flyingMoveSpeed);
            unit.unitMovement.SetCurrentSpeed(unit, this.sapperStat.flyingMoveSpeed);

            // The first seek point lies along the direct line to the target, before any weaving
            // applies.
            this.flightTargetPosition = unit.Position + (this.currentTarget.Position - unit.Position).Normalized * (long)this.sapperStat.flyingMoveSpeed;
            unit.unitMovement.ApproachPosition(unit, this.flightTargetPosition);
            this.wildFlight = unit.gameSimulationContext.randomSystem.genrand_intToN(1000) < this.sapperStat.chanceToGoWild;
            SetTurnParameters(unit, false);

            // An existing DieAfterDelayUnitEffect has its timer reset instead of a second effect
            // being added, so flyingDuration caps the flight either way.
            DieAfterDelayUnitEffect dieAfterDelay = unit.GetUnitEffect<DieAfterDelayUnitEffect>();
            if (dieAfterDelay == null)
            {
                dieAfterDelay = new DieAfterDelayUnitEffect();
                dieAfterDelay.millisecondsTillEffectExpires = this.sapperStat.flyingDuration;
                unit.AddIntrinsicEffect(dieAfterDelay);
            }
            else
            {
                dieAfterDelay.millisecondsTillEffectExpires = this.sapperStat.flyingDuration;
            }

            if (unit != null && unit.unitVisualizer != null)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, this.currentTarget.unitVisualizer);
            }
        }

        /// <summary>
        /// The first call at launch picks the direction with an even roll (below 500 gives -1);
        /// later calls flip the current direction, including one forced by a wall. Duration and
        /// speed are drawn from the stat intervals each time, and the timer restarts.
        /// </summary>
        void SetTurnParameters(Unit unit, bool toggleTurnDirection = true)
        {
            if (!toggleTurnDirection)
            {
                int turnTypeRoll = unit.gameSimulationContext.randomSystem.genrand_intToN(1000);
                this.flightTurnDirection = turnTypeRoll < 500 ? -1 : 1;
            }
            else
            {
                this.flightTurnDirection *= -1;
            }

            this.flightTurnDuration = unit.gameSimulationContext.randomSystem.genrand_intOnInterval(this.sapperStat.flyingMinTurnDuration, this.sapperStat.flyingMaxTurnDuration);
            this.flightTurnSpeed = unit.gameSimulationContext.randomSystem.genrand_intOnInterval(this.sapperStat.flyingMinTurnSpeed, this.sapperStat.flyingMaxTurnSpeed);
            this.flightTurnElapsedMilliseconds = 0;
        }

        /// <summary>
        /// Ending the attack means the unit's own death, through both the Y limit and the hit
        /// check.
        /// </summary>
        protected override void AttackFinished(Unit unit)
        {
            unit.unitDeath.HandleDeath(unit);
        }

        public override void InterruptAttacks(Unit unit)
        {
            // Once airborne, an interrupt changes nothing; before that, only a windup plays the
            // interrupted animation, and the phase returns to searching.
            if (this.currentAttackPhase != AttackPhase.FinishingAttack)
            {
                if (this.currentAttackPhase == AttackPhase.StartingAttack)
                {
                    AttackInterrupted(unit);
                }

                this.currentAttackPhase = AttackPhase.StartTargetSearch;
            }
        }

        protected override void AttackInterrupted(Unit unit)
        {
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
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
    }
}
