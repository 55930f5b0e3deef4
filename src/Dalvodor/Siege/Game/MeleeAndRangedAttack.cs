/*
 * Gives a unit two attacks from one MultipleAttackStatModifier, using index 0 for ranged and index
 * 1 for melee in its range, windup and duration arrays. Attack is called once per step and runs
 * the phase machine. When the unit stops within ranged range, AttackStarted picks melee if the
 * target is also inside melee range. The chosen type then decides which array entries time the
 * windup and finish. Melee applies damage directly, while ranged spawns projectile 0 toward the
 * target instead.
 */
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class MeleeAndRangedAttack : BaseAttack
	{
		/// <summary>
		/// Set by AttackStarted and read by every later phase of the same attack.
		/// </summary>
		ActiveAttackType activeAttackType;

		public MeleeAndRangedAttack()
		{
		}
		

		public override void Initialize(Unit unit)
		{

		}

		public override void Attack(Unit unit, long elapsedMilliseconds)
		{
			switch (currentAttackPhase)
			{
				case AttackPhase.StartTargetSearch:
					if (unit.unitMovement.MovementState == MovementState.Immobilized || unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
					{
						return;
					}
					unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
					currentAttackPhase = AttackPhase.WaitingForTarget;
					break;

				case AttackPhase.WaitingForTarget:
					break;

				case AttackPhase.ApproachingTarget:
					if (currentTarget == null || !currentTarget.Alive)
					{
						unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
						currentAttackPhase = AttackPhase.WaitingForTarget;
						break;
					}
					// The unit stops at the ranged range, attackRanges[0]; melee is only picked
					// afterwards if the target is also within attackRanges[1].
					if (SpatialPartition.ValidObjectInRadius(unit.Position, (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0], currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
					{
						if (unit.unitMovement.Stop(unit))
						{
							AttackStarted(unit);
							// Seeding with this step's elapsed time counts the current step toward
							// the windup.
							currentAttackElapsedMilliseconds = elapsedMilliseconds;
							currentAttackPhase = AttackPhase.StartingAttack;
						}
					}
					else if (!optionalTargetSearchScheduled)
					{
						optionalTargetSearchScheduled = true;
						unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit);
					}
					break;

				case AttackPhase.StartingAttack:
					currentAttackElapsedMilliseconds += elapsedMilliseconds;
					// Each type waits on its own entry: ranged on durationsUntilDamage[0], melee
					// on durationsUntilDamage[1].
					if (activeAttackType == ActiveAttackType.Ranged && currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[0])
					{
						AttackLaunched(unit);
						currentAttackPhase = AttackPhase.FinishingAttack;
					}
					else if (activeAttackType == ActiveAttackType.Melee && currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[1])
					{
						AttackLaunched(unit);
						currentAttackPhase = AttackPhase.FinishingAttack;
					}
					break;
				
				case AttackPhase.FinishingAttack:
					currentAttackElapsedMilliseconds += elapsedMilliseconds;
					// The counter keeps running from the attack's start, so attackDurations are
					// totals that include the windup.
					if (activeAttackType == ActiveAttackType.Ranged && currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[0])
					{
						AttackFinished(unit);
						currentAttackPhase = AttackPhase.ApproachingTarget;
						currentAttackElapsedMilliseconds = 0;
					}
					else if (activeAttackType == ActiveAttackType.Melee && currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[1])
					{
						AttackFinished(unit);
						currentAttackPhase = AttackPhase.ApproachingTarget;
						currentAttackElapsedMilliseconds = 0;
					}
					break;
			}
		}
		
		protected override void AttackStarted(Unit unit)
		{
			// Melee is preferred whenever the target is within attackRanges[1]; e.g. with ranges
			// 600 and 150, a target 120 away is struck in melee and one 400 away gets a
			// projectile.
			if (SpatialPartition.ValidObjectInRadius(unit.Position, (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1], currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
			{
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(1, currentTarget.unitVisualizer);
				activeAttackType = ActiveAttackType.Melee;
			}
			else
			{
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
				activeAttackType = ActiveAttackType.Ranged;
			}
		}
		
		protected override void AttackLaunched(Unit unit)
		{
			if (activeAttackType == ActiveAttackType.Melee)
			{
				(unit.unitDamage as MultipleDamage).ApplyDamage(1, unit, currentTarget);
				if (unit != null && unit.unitVisualizer != null)
				{
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, currentTarget.unitVisualizer);
				}
			}
			else
			{
				// Fires projectile type 0 from the unit's position at its projectile velocity; the
				// ranged branch applies no damage in this method.
				unit.gameSimulationContext.projectileFactory.SpawnProjectile(
					0,
					unit,
					currentTarget,
					unit.unitStatsModifier.projectileStat.projectileVelocity,
					unit.Position);
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
			}
		}
		
		protected override void AttackFinished(Unit unit)
		{
			
		}
		
		protected override void AttackInterrupted(Unit unit)
		{
			// The interrupt index follows whether the target is a building, not which attack type
			// was active.
			if (currentTarget != null && currentTarget.unitStatsModifier.lifeStat.isBuilding)
			{
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(1);
			}
			else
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

		enum ActiveAttackType
		{
			Melee,
			Ranged
		}
	}
}
