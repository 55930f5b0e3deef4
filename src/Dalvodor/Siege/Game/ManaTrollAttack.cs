/*
 * Runs a titan's attack cycle. Each time the unit stops next to its target, it picks one of three
 * attacks: a crystallize buff on nearby allies, an expanding storm, or a plain ranged hit. Attack
 * is called once per simulation step with the elapsed milliseconds and walks the AttackPhase
 * states from target search through approach, start and finish. AttackStarted chooses the attack,
 * AttackLaunched applies its effect, and AttackFinished restarts the storm cooldown. Initialize
 * must run before Attack, because it loads ManaTrollStat, arms the one-off spawn blast and builds
 * the ally and air predicates.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class ManaTrollAttack : BaseAttack
	{
		/// <summary>
		/// Set by Initialize through an as-cast of the unit's titan stat; every timing, radius and
		/// threshold below is read from it.
		/// </summary>
		public ManaTrollStat manaTrollStat
		{
			get;
			private set;
		}

		/// <summary>
		/// Which of the three attacks AttackStarted chose; StartingAttack, FinishingAttack and
		/// AttackLaunched all branch on it until the next AttackStarted.
		/// </summary>
		ActiveAttackType activeAttackType;
		
		/// <summary>
		/// True from Initialize until the first Attack call, which is spent on the spawn blast
		/// instead of the phase machine.
		/// </summary>
		bool spawnAttackPending;

		/// <summary>
		/// Counts down by elapsed time on every Attack call after the spawn blast and may go below
		/// zero; a storm can only be chosen at zero or less.
		/// </summary>
		long stormCooldownRemaining;
		/// <summary>
		/// Time since the last storm wave; it is reset to zero on each wave, so any overshoot past
		/// stormTickDuration is dropped rather than carried over.
		/// </summary>
		long currentStormWaveMilliseconds;
		/// <summary>
		/// Radius of the next storm wave, starting at stormStartRadius and growing by
		/// stormRadiusPerTick per wave.
		/// </summary>
		long currentStormRadius;
		
		/// <summary>
		/// Counts down like the storm cooldown but is reset only when crystallize starts, not when
		/// it finishes.
		/// </summary>
		long crystallizeCooldownRemaining;

		/// <summary>
		/// Initialize sets this to 1 or 2 depending on player index and adds 4 and 8; crystallize
		/// counting and buffing both query with the matching predicate.
		/// </summary>
		int allyTargetSearchFlags;
		Predicate<int> allyTargetVerificationPredicate;

		/// <summary>
		/// Takes the other value of 1 or 2 than the ally flags, plus 4 and 8; DamageUnitsInRadius
		/// uses the matching predicate when hitAir is set.
		/// </summary>
		int airTargetSearchFlags;
		Predicate<int> airTargetVerificationPredicate;

		/// <summary>
		/// Shared by every area query in this class, so each caller sets centre and radius just
		/// before querying.
		/// </summary>
		OverlapCircle overlapCircle = new OverlapCircle();


		public ManaTrollAttack()
		{
		}
		

		public override void Initialize(Unit unit)
		{
			manaTrollStat = unit.unitStatsModifier.unitStats.titanStat as ManaTrollStat;
			spawnAttackPending = true;
			stormCooldownRemaining = manaTrollStat.stormCooldownDuration;
			crystallizeCooldownRemaining = manaTrollStat.crystallizeCooldownDuration;

			allyTargetSearchFlags = (unit.unitStatsModifier.unitStats.playerIndex == 0) ? 1 : 2;
			allyTargetSearchFlags |= 4 | 8;
			// Kept in a field so the method-group delegate is built once instead of on every
			// query.
			allyTargetVerificationPredicate = IsTargetAlly;

			airTargetSearchFlags = (unit.unitStatsModifier.unitStats.playerIndex == 0) ? 2 : 1;
			airTargetSearchFlags |= 4 | 8;
			airTargetVerificationPredicate = IsTargetFlying;
		}

		public override void Attack(Unit unit, long elapsedMilliseconds)
		{
			// The first call spends itself on a knockback blast at secondarySplashRadius that uses
			// the unit's own predicate rather than the air one, then returns before the cooldowns
			// tick, so they start counting on the next call.
			if (spawnAttackPending)
			{
				spawnAttackPending = false;
				DamageUnitsInRadius(unit, (unit.unitStatsModifier.damageStat as MultiDamageStatModifier).secondarySplashRadius, true, false);
				return;
			}

			// Both cooldowns tick in every phase, including while waiting or approaching, so an
			// attack can be ready the moment the unit stops.
			stormCooldownRemaining -= elapsedMilliseconds;
			crystallizeCooldownRemaining -= elapsedMilliseconds;

			switch (currentAttackPhase)
			{
				case AttackPhase.StartTargetSearch:
					// A unit that is or is about to be immobilized starts no search; it stays in
					// this phase and retries on the next call.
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
					// Being in range only counts if the target still passes the unit's target
					// predicate; if Stop fails, the whole check repeats on the next call.
					if (SpatialPartition.ValidObjectInRadius(unit.Position, (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
					{
						if (unit.unitMovement.Stop(unit))
						{
							AttackStarted(unit);
							// Seeding the counter with this step's elapsed time counts the current
							// step toward the windup.
							currentAttackElapsedMilliseconds = elapsedMilliseconds;
							currentAttackPhase = AttackPhase.StartingAttack;
						}
					}
					else if (!optionalTargetSearchScheduled)
					{
						// The flag keeps at most one optional search pending while walking;
						// nothing in this class clears it.
						optionalTargetSearchScheduled = true;
						unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit);
					}
					break;

				case AttackPhase.StartingAttack:
					currentAttackElapsedMilliseconds += elapsedMilliseconds;
					// Ranged waits for durationUntilDamage; while it is not yet due, the else-if
					// chain still tests the other types, which fail on their type check.
					if (activeAttackType == ActiveAttackType.Ranged && currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).durationUntilDamage)
					{
						AttackLaunched(unit);
						currentAttackPhase = AttackPhase.FinishingAttack;
					}
					else if (activeAttackType == ActiveAttackType.Storm)
					{
						// Example: with stormTickDuration 200 and 150 ms steps, the wave clock
						// reads 150, then 300, which fires a wave at the enlarged radius and
						// resets to 0, dropping the extra 100.
						currentStormWaveMilliseconds += elapsedMilliseconds;
						if (currentStormWaveMilliseconds >= manaTrollStat.stormTickDuration)
						{
							currentStormWaveMilliseconds = 0;
							currentStormRadius += manaTrollStat.stormRadiusPerTick;

							// Waves skip knockback and use the air predicate.
							DamageUnitsInRadius(unit, currentStormRadius, false, true);
						}

						// This test is separate from the wave test, so the last wave and the
						// launch can fall on the same step.
						if (currentAttackElapsedMilliseconds >= manaTrollStat.stormDamageDuration)
						{
							AttackLaunched(unit);
							currentAttackPhase = AttackPhase.FinishingAttack;
						}
					}
					else if (activeAttackType == ActiveAttackType.Crystallize && currentAttackElapsedMilliseconds >= manaTrollStat.crystallizeWarmupDuration)
					{
						AttackLaunched(unit);
						currentAttackPhase = AttackPhase.FinishingAttack;
					}
					break;
				
				case AttackPhase.FinishingAttack:
					currentAttackElapsedMilliseconds += elapsedMilliseconds;
					// The elapsed counter is not reset between StartingAttack and FinishingAttack,
					// so each finish duration is a total measured from the attack's start.
					if (activeAttackType == ActiveAttackType.Ranged && currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackDuration)
					{
						AttackFinished(unit);
						currentAttackPhase = AttackPhase.ApproachingTarget;
						currentAttackElapsedMilliseconds = 0;
					}
					else if (activeAttackType == ActiveAttackType.Storm && currentAttackElapsedMilliseconds >= manaTrollStat.stormTotalDuration)
					{
						AttackFinished(unit);
						currentAttackPhase = AttackPhase.ApproachingTarget;
						currentAttackElapsedMilliseconds = 0;
					}
					else if (activeAttackType == ActiveAttackType.Crystallize && currentAttackElapsedMilliseconds >= manaTrollStat.crystallizeAttackDuration)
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
			// Crystallize is tried first; if it fires, the storm and ranged choices are skipped.
			if (crystallizeCooldownRemaining <= 0)
			{
				var shouldStartCrystallize = false;
				int totalManaValue = 0;

				overlapCircle.centerPoint = unit.Position;
				overlapCircle.shapeRadius = (unit.unitStatsModifier.damageStat as MultiDamageStatModifier).secondarySplashRadius;

				// Sums milliManaValue over allies in secondarySplashRadius, skipping the unit
				// itself, buildings and titans, and stops once crystallizeMinManaValue is reached;
				// e.g. with a threshold of 5000, allies worth 2000 and then 3000 reach 5000 and
				// crystallize starts.
				var enumerable = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, allyTargetVerificationPredicate);
				foreach (Unit overlappedUnit in enumerable)
				{
					if (unit == overlappedUnit || overlappedUnit.unitStatsModifier.lifeStat.isBuilding || overlappedUnit.unitStatsModifier.lifeStat.isTitan)
					{
						continue;
					}

					totalManaValue += overlappedUnit.unitStatsModifier.unitStats.lifeStat.milliManaValue;
					if (totalManaValue >= manaTrollStat.crystallizeMinManaValue)
					{
						shouldStartCrystallize = true;
						break;
					}
				}
				
				// If the sum falls short, the crystallize cooldown stays at or below zero, so the
				// check repeats at the next attack start.
				if (shouldStartCrystallize)
				{
					crystallizeCooldownRemaining = manaTrollStat.crystallizeCooldownDuration;
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(2, currentTarget.unitVisualizer);
					activeAttackType = ActiveAttackType.Crystallize;
					return;
				}
			}
			
			// A storm needs a spent cooldown and the current target within secondarySplashRadius;
			// otherwise the ranged attack is used. The visualizer index passed is 0 for ranged, 1
			// for storm and 2 for crystallize.
			if (stormCooldownRemaining <= 0 &&
			    SpatialPartition.ValidObjectInRadius(unit.Position,
			                                         (unit.unitStatsModifier.damageStat as MultiDamageStatModifier).secondarySplashRadius,
			                                         currentTarget,
			                                         unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
			{
				currentStormWaveMilliseconds = 0;
				currentStormRadius = manaTrollStat.stormStartRadius;
				// Reset here and again in AttackFinished, so the next storm waits a full cooldown
				// counted from the end of this one.
				stormCooldownRemaining = manaTrollStat.stormCooldownDuration;
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(1, currentTarget.unitVisualizer);
				activeAttackType = ActiveAttackType.Storm;
			}
			else
			{
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
				activeAttackType = ActiveAttackType.Ranged;
			}
		}
		
		protected override void AttackLaunched(Unit unit)
		{
			// Ranged damage goes to the current target through index 0 of the unit's
			// MultipleDamage.
			if (activeAttackType == ActiveAttackType.Ranged)
			{
				(unit.unitDamage as MultipleDamage).ApplyDamage(0, unit, currentTarget);
				if (unit != null && unit.unitVisualizer != null)
				{
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
				}
				return;
			}
			
			if (activeAttackType == ActiveAttackType.Storm)
			{
				// The closing blast uses both knockback and the air predicate, unlike the spawn
				// blast and the waves.
				DamageUnitsInRadius(unit, (unit.unitStatsModifier.damageStat as MultiDamageStatModifier).secondarySplashRadius, true, true);

				overlapCircle.centerPoint = unit.Position;
				overlapCircle.shapeRadius = (unit.unitStatsModifier.damageStat as MultiDamageStatModifier).secondarySplashRadius;

				// Mana patch candidates are the non-building units in secondarySplashRadius that
				// pass the unit's own target predicate.
				var overlappedUnits = new List<Unit>();
				var enumerable = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
				foreach (Unit overlappedUnit in enumerable)
				{
					if (!overlappedUnit.unitStatsModifier.lifeStat.isBuilding)
					{
						overlappedUnits.Add(overlappedUnit);
					}
				}
				
				// Picks up to manaPatchCount distinct units at random and removes each pick from
				// the list; e.g. with a count of 3 and 2 candidates, two patches spawn and the
				// loop breaks.
				for(int attackSpawnIndex = 0; attackSpawnIndex < manaTrollStat.manaPatchCount; attackSpawnIndex++)
				{
					if (overlappedUnits.Count <= 0)
					{
						break;
					}
					
					// The result indexes the list directly, so it has to be below the count; it
					// comes from the simulation context's random system.
					int overlappedUnitIndex = unit.gameSimulationContext.randomSystem.genrand_intToN(overlappedUnits.Count);
					Unit overlappedUnit = overlappedUnits[overlappedUnitIndex];
					
					var manaPatchFrameHandler = new ManaPatchFrameHandler();
					// The patch is placed at the chosen unit's position at this moment.
					manaPatchFrameHandler.Initialize(unit, overlappedUnit.Position);
					
					if (unit != null && unit.unitVisualizer != null)
					{
						(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, overlappedUnit.unitVisualizer);
					}
					
					overlappedUnits.RemoveAt(overlappedUnitIndex);
				}
				
				// After all patches, one more hit event is sent with no target.
				if (unit != null && unit.unitVisualizer != null)
				{
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, null);
				}
				return;
			}
			
			if (activeAttackType == ActiveAttackType.Crystallize)
			{
				CrystallizeUnitsInRadius(unit);
				if (unit != null && unit.unitVisualizer != null)
				{
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(2, null);
				}
				return;
			}
		}
		
		protected override void AttackFinished(Unit unit)
		{
			// Only the storm restarts its cooldown here; crystallize set its cooldown when it
			// started.
			if (activeAttackType == ActiveAttackType.Storm)
			{
				stormCooldownRemaining = manaTrollStat.stormCooldownDuration;
			}
		}
		
		protected override void AttackInterrupted(Unit unit)
		{
			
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
		/// Applies secondary damage to every unit within radius of the caster. hitAir swaps in the
		/// air predicate for the unit's own target predicate. doKnockback pushes each hit unit
		/// straight away from the caster, using the caster's knockback velocity and duration.
		/// </summary>
		void DamageUnitsInRadius(Unit unit, long radius, bool doKnockback, bool hitAir)
		{
			overlapCircle.centerPoint = unit.Position;
			overlapCircle.shapeRadius = radius;

			Predicate<int> verificationPredicate = hitAir ? airTargetVerificationPredicate : unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate;

			var enumerable = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, verificationPredicate);
			foreach (Unit overlappedUnit in enumerable)
			{
				if (doKnockback == true)
				{
					SecondaryDamage.ApplySecondaryDamageKnockbackBasedOnTargetType(
						unit,
						overlappedUnit,
						(overlappedUnit.Position - unit.Position).Normalized,
						unit.unitStatsModifier.unitStats.knockbackStat.knockbackVelocity,
						unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration);
				}
				else
				{
					SecondaryDamage.ApplySecondaryDamageBasedOnTargetType(unit, overlappedUnit);
				}
			}
		}

		/// <summary>
		/// Hits only a ring at the outer edge: units farther than radius minus stormRadiusPadding.
		/// E.g. radius 1000 with padding 200 hits units more than 800 away.
		/// </summary>
		void DamageUnitsAtRadius(Unit unit, long radius)
		{
			overlapCircle.centerPoint = unit.Position;
			overlapCircle.shapeRadius = radius;

			var enumerable = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
			foreach (Unit overlappedUnit in enumerable)
			{
				var distanceFromCenter = (overlappedUnit.Position - unit.Position).Length;
				if (distanceFromCenter > radius - manaTrollStat.stormRadiusPadding)
				{
					SecondaryDamage.ApplySecondaryDamageBasedOnTargetType(unit, overlappedUnit);
				}
			}
		}

		private bool IsTargetAlly(int targetObjectFlags)
		{
			return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, allyTargetSearchFlags);
		}

		private bool IsTargetFlying(int targetObjectFlags)
		{
			return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, airTargetSearchFlags);
		}

		/// <summary>
		/// Buffs the same set of allies that the crystallize check counted, but with no mana
		/// threshold.
		/// </summary>
		void CrystallizeUnitsInRadius(Unit unit)
		{
			overlapCircle.centerPoint = unit.Position;
			overlapCircle.shapeRadius = (unit.unitStatsModifier.damageStat as MultiDamageStatModifier).secondarySplashRadius;

			var enumerable = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, allyTargetVerificationPredicate);
			foreach (Unit overlappedUnit in enumerable)
			{
				if (unit == overlappedUnit || overlappedUnit.unitStatsModifier.lifeStat.isBuilding || overlappedUnit.unitStatsModifier.lifeStat.isTitan)
				{
					continue;
				}
				
				AddCrystallizeEffect(unit, overlappedUnit);
			}
		}
		
		/// <summary>
		/// A unit without a ProtectionUnitEffect gets a new one filled from ManaTrollStat. One that
		/// already has an effect of that type only has its timer restarted, keeping its existing
		/// multipliers and id, so repeated casts do not stack.
		/// </summary>
		private void AddCrystallizeEffect(Unit unit, Unit friendlyUnit)
		{
			ProtectionUnitEffect crystallizeEffect = friendlyUnit.GetUnitEffect<ProtectionUnitEffect>();
			if (crystallizeEffect == null)
			{
				crystallizeEffect = new ProtectionUnitEffect();
				crystallizeEffect.millisecondsTillEffectExpires = manaTrollStat.crystallizeEffectDuration;
				crystallizeEffect.damageTakenByBuildingsMultiplierDecrease = manaTrollStat.damageTakenByBuildingsMultiplierDecrease;
				crystallizeEffect.damageTakenByTitansMultiplierDecrease = manaTrollStat.damageTakenByTitansMultiplierDecrease;
				crystallizeEffect.damageTakenMultiplierDecrease = manaTrollStat.damageTakenMultiplierDecrease;
				crystallizeEffect.effectId = GameConstants.UnitEffectId.Crystallize;
				
				friendlyUnit.AddEffect(crystallizeEffect);
			}
			else
			{
				crystallizeEffect.millisecondsTillEffectExpires = manaTrollStat.crystallizeEffectDuration;
			}
		}

		enum ActiveAttackType
		{
			Ranged,
			Storm,
			Crystallize
		}
	}
}
