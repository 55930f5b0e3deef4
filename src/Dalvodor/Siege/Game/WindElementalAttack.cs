/*
 * Runs a wind elemental's attack cycle as a phase machine ticked by Attack: schedule a search,
 * wait, approach, wind up, recover. In the approach phase a whirlwind takes priority over the
 * ranged attack whenever enough non-building enemies are inside the trigger radius. The ranged
 * attack, index 0, spawns a projectile once durationUntilDamage has elapsed. The whirlwind runs in
 * two stages within one windup: index 1 pulls nearby troops in, then index 2 deals area damage
 * after the pull and a further windup. TargetFound and OptionalTargetFound set the target and
 * switch to approach; InterruptAttacks resets to target search. One OverlapCircle is reused by
 * every area query.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class WindElementalAttack : IUnitAttack
    {
        /// <summary>
        /// Set only by TargetFound and OptionalTargetFound.
        /// </summary>
        public Unit currentTarget
        {
            get;
            private set;
        }

        public bool retreating
        {
            get;
            set;
        }

        public AttackPhase currentAttackPhase
        {
            get;
            private set;
        }

        long currentAttackElapsedMilliseconds;

        bool optionalTargetSearchScheduled;

        WindElementalStat windElementalStat;

        OverlapCircle overlapCirle = new OverlapCircle();

        /// <summary>
        /// 0 is the ranged attack, 1 the whirlwind pull stage, 2 the whirlwind damage stage; it
        /// selects the windup branch, the recovery duration and the visualizer index.
        /// </summary>
        int currentAttackIndex;

        public void Initialize(Unit unit)
        {
            windElementalStat = unit.unitStatsModifier.unitStats.titanStat as WindElementalStat;
        }

        /// <summary>
        /// Accepted only while searching, waiting or approaching; during windup or recovery the
        /// attack in progress keeps its target.
        /// </summary>
        public void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            if (currentAttackPhase == AttackPhase.StartTargetSearch || currentAttackPhase == AttackPhase.WaitingForTarget || currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                currentTarget = targetUnit;

                unit.unitMovement.ApproachTarget(unit, currentTarget);
                currentAttackPhase = AttackPhase.ApproachingTarget;
            }
        }

        public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            // The pending flag is cleared in every phase, so a later approach tick may queue
            // another optional search.
            optionalTargetSearchScheduled = false;
            if (currentAttackPhase == AttackPhase.StartTargetSearch || currentAttackPhase == AttackPhase.WaitingForTarget || currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                currentTarget = targetUnit;

                unit.unitMovement.ApproachTarget(unit, currentTarget);
                currentAttackPhase = AttackPhase.ApproachingTarget;
            }
        }

        public void Attack(Unit unit, long elapsedMilliseconds)
        {
            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // Unlike some other attacks, this also waits while the desired movement state
                    // is immobilized.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized || unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
                    {
                        return;
                    }

                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);

                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                case AttackPhase.WaitingForTarget:
                    // do nothing
                    break;
                case AttackPhase.ApproachingTarget:
                    //need a target
                    if (currentTarget == null || currentTarget.Alive == false)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }

                    // Checked on every approach tick before range; it needs no range check or Stop
                    // call, and avoidance priority drops to 0 until recovery ends.
                    if(ShouldWhirlwindTrigger(unit))
					{
                        currentAttackIndex = 1;
                        unit.SetAvoidancePriority(0);
                        (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(currentAttackIndex, currentTarget.unitVisualizer);

                        currentAttackElapsedMilliseconds = elapsedMilliseconds;
                        currentAttackPhase = AttackPhase.StartingAttack;
                    }
					else
					{
						//start attack if in range
						if (SpatialPartition.ValidObjectInRadius(unit.Position, (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
						{
							// If Stop fails, the attack does not start and the checks repeat next
							// tick.
							if (unit.unitMovement.Stop(unit))
							{
								currentAttackIndex = 0;
								(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(currentAttackIndex, currentTarget.unitVisualizer);

								currentAttackElapsedMilliseconds = elapsedMilliseconds;
								currentAttackPhase = AttackPhase.StartingAttack;
							}
						}
						else if (optionalTargetSearchScheduled == false)
						{
							optionalTargetSearchScheduled = true;
							unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
						}
					}

                    break;
                case AttackPhase.StartingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;

                    switch(currentAttackIndex)
                    {
                        case 0:
                            if (currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).durationUntilDamage)
                            {
                                // Damage is left to the projectile spawned with index 0; nothing
                                // is applied directly here.
                                unit.gameSimulationContext.projectileFactory.SpawnProjectile(currentAttackIndex, unit, currentTarget, unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
                                
                                currentAttackPhase = AttackPhase.FinishingAttack;
                            }
                            break;
                        case 1:
                            // Stage one fires at the knock-in windup; the phase stays
                            // StartingAttack and only the index advances to 2.
                            if(currentAttackElapsedMilliseconds >= windElementalStat.whirlwindKnockinWindupDuration)
							{
                                ApplyWhirlwindKnockin(unit);
                                currentAttackIndex = 2;
                            }
                            break;
                        case 2:
                            // Example: knock-in windup 300, knockback duration 500 and damage
                            // windup 200 give the pull at 300 ms and the damage at 1000 ms after
                            // start. The visualizer is started again with index 2.
                            if(currentAttackElapsedMilliseconds >= windElementalStat.whirlwindKnockinWindupDuration + unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration + windElementalStat.whirlwindDamageWindupDuration)
							{
                                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(currentAttackIndex, currentTarget.unitVisualizer);

                                ApplyWhirlwindDamage(unit);

                                currentAttackPhase = AttackPhase.FinishingAttack;
                            }
                            break;
                    }

                    break;
                case AttackPhase.FinishingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;

                    // Recovery is measured from the attack's start: attackDuration for the ranged
                    // attack, whirlwindAttackDuration once the index has reached 2.
                    if (currentAttackElapsedMilliseconds >= ((currentAttackIndex == 0) ? (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackDuration : windElementalStat.whirlwindAttackDuration))
                    {
                        // Restores the stat's avoidance priority after either attack type, undoing
                        // the 0 set when a whirlwind starts.
                        unit.SetAvoidancePriority(unit.unitStatsModifier.movementStat.avoidancePriority);

                        currentAttackPhase = AttackPhase.ApproachingTarget;
                        currentAttackElapsedMilliseconds = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// The interrupt visual is sent only during windup or recovery, with the current index; the
        /// phase is reset to target search every time.
        /// </summary>
        public void InterruptAttacks(Unit unit)
        {
            if (currentAttackPhase == AttackPhase.StartingAttack || currentAttackPhase == AttackPhase.FinishingAttack)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(currentAttackIndex);
            }

            currentAttackPhase = AttackPhase.StartTargetSearch;
        }

        /// <summary>
        /// Counts enemies that pass the target predicate and are not buildings; titans count.
        /// Returns true once whirlwindUnitCountRequired is reached, and false when no such enemy is
        /// found.
        /// </summary>
        bool ShouldWhirlwindTrigger(Unit unit)
        {
            overlapCirle.centerPoint = unit.Position;
            overlapCirle.shapeRadius = windElementalStat.whirlwindTriggerRadius;

            var unitCount = 0;
            var objects = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCirle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
            foreach(Unit enemyUnit in objects)
            {
                if(!enemyUnit.unitStatsModifier.lifeStat.isBuilding)
				{
                    unitCount += 1;
                    if(unitCount >= windElementalStat.whirlwindUnitCountRequired)
					{
                        return true;
					}
				}
            }

            return false;
        }

        /// <summary>
        /// Pulls living enemies that are neither buildings nor titans, forcing their movement for
        /// the knockback duration.
        /// </summary>
        void ApplyWhirlwindKnockin(Unit unit)
        {
            overlapCirle.centerPoint = unit.Position;
            overlapCirle.shapeRadius = windElementalStat.whirlwindKnockinRadius;

            var objects = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCirle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
            foreach (Unit enemyUnit in objects)
            {
				if(!enemyUnit.Alive)
				{
                    continue;
				}

                if(!enemyUnit.unitStatsModifier.lifeStat.isBuilding && !enemyUnit.unitStatsModifier.lifeStat.isTitan)
				{
                    // Direction is the elemental's position minus the enemy's, so the push points
                    // toward the elemental, the reverse of a normal knockback.
                    var knockbackVelocity = (unit.Position - enemyUnit.Position).Normalized * unit.unitStatsModifier.unitStats.knockbackStat.knockbackVelocity;
                    enemyUnit.unitMovement.ForceMovement(enemyUnit, unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration, knockbackVelocity);
                }
            }
        }

        /// <summary>
        /// Damages every enemy in the damage radius that passes the target predicate, buildings and
        /// titans included, with no alive check.
        /// </summary>
        void ApplyWhirlwindDamage(Unit unit)
        {
            overlapCirle.centerPoint = unit.Position;
            overlapCirle.shapeRadius = windElementalStat.whirlwindDamageRadius;

            var objects = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCirle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
            foreach (Unit enemyUnit in objects)
            {
                SimpleDamage.ApplyDamageBasedOnTargetType(unit, enemyUnit);
            }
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
