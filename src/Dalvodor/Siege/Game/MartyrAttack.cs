/*
 * Implements IUnitAttack directly for a titan that alternates between a normal hit and a periodic
 * heal-then-damage pulse. TargetFound and OptionalTargetFound set currentTarget and enter
 * ApproachingTarget. Attack, called once per step with the elapsed milliseconds, advances the
 * phases, and currentAttackIndex chooses the branch inside StartingAttack and FinishingAttack. The
 * heal lifts the unit into the air layer and immobilizes it until the sequence ends or
 * InterruptAttacks runs. Initialize must run first to load MartyrStat and build the heal
 * predicate.
 */
using System;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class MartyrAttack : IUnitAttack
	{
		public AttackPhase currentAttackPhase
		{
			get;
			private set;
		}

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

		long currentAttackElapsedMilliseconds;
		bool optionalTargetSearchScheduled;
		MartyrStat martyrStat;

		/// <summary>
		/// 0 for a unit target, 1 for a building or titan, 2 while the heal winds up and 3 once the
		/// heal has landed; it also serves as the visualizer attack index.
		/// </summary>
		int currentAttackIndex;
		/// <summary>
		/// Decremented on every Attack call whatever the phase; a heal may start once it is zero or
		/// less.
		/// </summary>
		long healCooldownRemaining;


		/// <summary>
		/// Set to 1 or 2 by player index plus 4 and 8, the same scheme the ally flags in
		/// ManaTrollAttack use.
		/// </summary>
		int healTargetSearchFlags;
		Predicate<int> healTargetVerificationPredicate;

		/// <summary>
		/// Reused by both area queries; each sets centre and radius first.
		/// </summary>
		OverlapCircle overlapCirle = new OverlapCircle();
		

		public MartyrAttack()
		{
		}
		

		public void Initialize(Unit unit)
		{
			martyrStat = unit.unitStatsModifier.unitStats.titanStat as MartyrStat;
			healCooldownRemaining = martyrStat.healCooldownDuration;
			healTargetSearchFlags = (unit.unitStatsModifier.unitStats.playerIndex == 0) ? 1 : 2;
			healTargetSearchFlags |= 4 | 8;
			healTargetVerificationPredicate = IsTargetValidForHeal;
		}

		public void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			// A found target is accepted only before an attack is under way; during StartingAttack
			// or FinishingAttack it is ignored.
			if (currentAttackPhase == AttackPhase.StartTargetSearch || currentAttackPhase == AttackPhase.WaitingForTarget || currentAttackPhase == AttackPhase.ApproachingTarget)
			{
				currentTarget = targetUnit;
				unit.unitMovement.ApproachTarget(unit, currentTarget);
				currentAttackPhase = AttackPhase.ApproachingTarget;
			}
		}

		public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			// Cleared before the phase test, so another optional search can be scheduled even when
			// this result is ignored.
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
			healCooldownRemaining -= elapsedMilliseconds;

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
					// The heal takes priority and needs only a successful stop, not the target in
					// range; if Stop fails, the range check below still runs and may call Stop
					// again.
					if (healCooldownRemaining <= 0 && unit.unitMovement.Stop(unit))
					{
						// Air layer and immobilization last for the whole heal; only the heal
						// finish and InterruptAttacks undo them.
						unit.MoveToInAirLayer();
						unit.unitMovement.SetImmobilized(unit);

						currentAttackIndex = 2;
						(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(currentAttackIndex, currentTarget.unitVisualizer);
						currentAttackElapsedMilliseconds = elapsedMilliseconds;
						currentAttackPhase = AttackPhase.StartingAttack;

						// The cooldown restarts when the heal starts, so the next heal is counted
						// from here, not from its end.
						healCooldownRemaining = martyrStat.healCooldownDuration;
					}
					else if (SpatialPartition.ValidObjectInRadius(unit.Position, (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
					{
						if (unit.unitMovement.Stop(unit))
						{
							currentAttackIndex = 0;
							// Index 1 also makes the damage step use SimpleDamage instead of the
							// unit's own damage.
							if (currentTarget.unitStatsModifier.lifeStat.isBuilding || currentTarget.unitStatsModifier.lifeStat.isTitan)
							{
								currentAttackIndex = 1;
							}
							(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(currentAttackIndex, currentTarget.unitVisualizer);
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
					switch (currentAttackIndex)
					{
						case 0:
						// 	Unit Attack
						case 1:
							if (currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).durationUntilDamage)
							{
								// Building and titan targets take SimpleDamage by target type;
								// other targets take the unit's own damage at currentAttackIndex.
								if (currentTarget != null && (currentTarget.unitStatsModifier.lifeStat.isTitan || currentTarget.unitStatsModifier.lifeStat.isBuilding))
								{
									SimpleDamage.ApplyDamageBasedOnTargetType(unit, currentTarget);
								}
								else
								{
									unit.unitDamage.ApplyDamage(currentAttackIndex, unit, currentTarget);
								}

								if (unit != null && unit.unitVisualizer != null)
								{
									(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(currentAttackIndex, currentTarget.unitVisualizer);
								}
								currentAttackPhase = AttackPhase.FinishingAttack;
							}
							break;

						////////////////////////////
						// Healing Phase
						case 2:
							// The heal lands once healWindupDuration has passed since the start;
							// the index then moves to 3 while the phase stays StartingAttack.
							if (currentAttackElapsedMilliseconds >= martyrStat.healWindupDuration)
							{
								(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(currentAttackIndex, currentTarget.unitVisualizer);
								HealUnitsInRadius(unit);
								currentAttackIndex = 3;
							}
							break;
							
						////////////////////////////
						// Healing Damage Phase
						case 3:
							// Times add up from the start: e.g. a windup of 500 and a damage
							// windup of 300 put the damage pulse at 800 ms.
							if (currentAttackElapsedMilliseconds >= martyrStat.healWindupDuration + martyrStat.healDamageWindupDuration)
							{
								// Damages enemies within the same healRadius the heal used.
								DamageUnitsInRadius(unit);
								if (unit != null && unit.unitVisualizer != null)
								{
									(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(currentAttackIndex, currentTarget.unitVisualizer);
								}
								currentAttackPhase = AttackPhase.FinishingAttack;
							}
							break;
					}
					break;
				
				case AttackPhase.FinishingAttack:
					currentAttackElapsedMilliseconds += elapsedMilliseconds;
					switch (currentAttackIndex)
					{
						case 0:
						// 	Unit Attack
						case 1:
							if (currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackDuration)
							{
								currentAttackPhase = AttackPhase.ApproachingTarget;
								currentAttackElapsedMilliseconds = 0;
							}
							break;
						// StartingAttack only leaves the heal branch after switching to 3, so
						// index 2 does not reach this phase.
						case 2:
							break;

						////////////////////////////
						// Healing Finish Phase
						case 3:
							// healTotalDuration is also measured from the heal's start, so it
							// needs to exceed both windups for this phase to last at all.
							if (currentAttackElapsedMilliseconds >= martyrStat.healTotalDuration)
							{
								unit.unitMovement.CancelImmobilized(unit);
								unit.MoveToDefaultLayer();
								currentAttackPhase = AttackPhase.ApproachingTarget;
								currentAttackElapsedMilliseconds = 0;
							}
							break;
					}
					break;
			}
		}

		/// <summary>
		/// The visualizer is told only when an attack is mid-way. Immobilization, the layer and the
		/// phase are always reset, whether or not a heal was running.
		/// </summary>
		public void InterruptAttacks(Unit unit)
		{
			if (currentAttackPhase == AttackPhase.StartingAttack || currentAttackPhase == AttackPhase.FinishingAttack)
			{
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(currentAttackIndex);
			}

			unit.unitMovement.CancelImmobilized(unit);
			currentAttackPhase = AttackPhase.StartTargetSearch;
			unit.MoveToDefaultLayer();
		}

		/// <summary>
		/// Heals every non-building in healRadius that passes the heal predicate, the martyr
		/// included, by healMultiplier capped at maxMillihealthHealed. Other units also get a
		/// MartyrHeal visual effect for 2000 ms, which is refreshed and ticked if already present.
		/// </summary>
		private void HealUnitsInRadius(Unit unit)
		{
			overlapCirle.centerPoint = unit.Position;
			overlapCirle.shapeRadius = martyrStat.healRadius;

			var enumerable = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCirle, healTargetVerificationPredicate);
			foreach (Unit overlappedUnit in enumerable)
			{
				if (overlappedUnit.unitStatsModifier.lifeStat.isBuilding)
				{
					continue;
				}
				
				overlappedUnit.unitLife.HealDamagePercent(overlappedUnit, martyrStat.healMultiplier, martyrStat.maxMillihealthHealed);

				if (overlappedUnit != unit)
				{
					VisualizerEffect visualizerEffect = overlappedUnit.GetVisualizerEffect(GameConstants.UnitEffectId.MartyrHeal);
					if (visualizerEffect == null)
					{
						visualizerEffect = new VisualizerEffect();
						visualizerEffect.effectId = GameConstants.UnitEffectId.MartyrHeal;
						visualizerEffect.millisecondsTillEffectExpires = 2000;
						overlappedUnit.AddEffect(visualizerEffect);
					}
					else
					{
						visualizerEffect.millisecondsTillEffectExpires = 2000;
						visualizerEffect.visualizer.TickEffect();
					}
				}
			}
		}

		private void DamageUnitsInRadius(Unit unit)
		{
			overlapCirle.centerPoint = unit.Position;
			overlapCirle.shapeRadius = martyrStat.healRadius;

			var enumerable = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCirle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
			foreach (Unit overlappedUnit in enumerable)
			{
				SimpleDamage.ApplyDamageBasedOnTargetType(unit, overlappedUnit);
			}
		}

		private bool IsTargetValidForHeal(int targetObjectFlags)
		{
			return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, healTargetSearchFlags);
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
