/*
 * Drives a hydra unit whose attack slots each keep their own phase, target and timer. Slot 0
 * follows a searched target, steers movement and fires a projectile. Slots 1 and 2 are the freeze
 * and burn heads: they need no target search, fire whenever any valid unit is inside a cone set by
 * the unit's position and rotation, and damage every unit in that cone. Each tick, Attack first
 * turns heads on or off from the current life value, with a gap between the lose and regain
 * thresholds, and then advances slot 0 and the active head slots. VerifyTargetObject keeps
 * searches from handing out a unit that any slot already holds.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class HydraAttack : IUnitAttack, ITargetVerification
	{
		/// <summary>
		/// One per attack slot; the index matches the stat arrays and the visualizer's attack
		/// index.
		/// </summary>
		private class AttackerStatus
		{
			public AttackPhase currentAttackPhase;
			public Unit currentAttackTarget;
			public long currentAttackElapsedMilliseconds;
		}
		
		private Unit unit;
		private MultipleAttackStatModifier attackStat;
		private bool optionalTargetSearchScheduled;
		private AttackerStatus[] attackerStatuses;

		/// <summary>
		/// Gate slots 1 and 2; a slot whose head is off is skipped and its phase stays where it
		/// was.
		/// </summary>
		private bool freezeHeadActive;
		private bool burnHeadActive;

		/// <summary>
		/// Shared by both heads and by TargetInCone, so every use sets its parameters again first.
		/// </summary>
		public ConeSearch coneSearch;
		
		/// <summary>
		/// Slot 0 is the slot other systems see as this unit's target and attack phase.
		/// </summary>
		public Unit currentTarget { get { return attackerStatuses[0].currentAttackTarget; } }
		public bool retreating { get ; set; }
		public AttackPhase currentAttackPhase { get { return attackerStatuses[0].currentAttackPhase; } }

		public void Initialize(Unit unit)
		{
			this.unit = unit;
			this.attackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
			int numberOfAttacks = this.attackStat.numberOfAttacks;
			this.attackerStatuses = new AttackerStatus[numberOfAttacks];
			for (int i = 0; i < this.attackerStatuses.Length; i++)
			{
				this.attackerStatuses[i] = new AttackerStatus();
			}
			this.freezeHeadActive = true;
			this.burnHeadActive = true;
			this.coneSearch = new ConeSearch();
		}
		public void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			// A found target is accepted only before an attack has started, so a swing or cone
			// attack that is under way keeps its target.
			if (this.attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch
			    || this.attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget
			    || this.attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget)
			{
				this.attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
				// Only slot 0 steers the unit toward its target.
				if (targetIndex == 0)
				{
					unit.unitMovement.ApproachTarget(unit, this.currentTarget);
				}

				this.attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;
			}
		}

		public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			// Cleared even when the result is ignored, so the approach phase may schedule another
			// optional search.
			optionalTargetSearchScheduled = false;
			if (this.attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch
			    || this.attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget
			    || this.attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget)
			{
				this.attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
				if (targetIndex == 0)
				{
					unit.unitMovement.ApproachTarget(unit, this.currentTarget);
				}

				this.attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;
			}
		}

		public void Attack(Unit unit, long elapsedMilliseconds)
		{
			// head upgrade logic
			var hydraStat = unit.unitStatsModifier.unitStats.titanStat as HydraStat;
			// The switch uses the head count from before this tick, so at most one transition
			// happens per tick: from two heads at 300 life, one head is lost now and the other on
			// the next tick.
			int numberOfActiveHeads = (freezeHeadActive? 1 : 0) + (burnHeadActive ? 1 : 0);
			long currentHealth = unit.unitLife.currentLifeFraction;
			switch (numberOfActiveHeads)
			{
				case 0:
					// Thresholds come in pairs 50 apart (333/383 and 666/716), so life near a
					// boundary does not make heads flicker: two heads drop to one below 666 and
					// come back only at 716.
					if (currentHealth >= 383)
					{
						// The head that returns or is lost is drawn from the simulation's random
						// system, with one of two outcomes each equally weighted.
						if(unit.gameSimulationContext.randomSystem.genrand_intToN(2) == 0)
							this.freezeHeadActive = true;
						else
							this.burnHeadActive = true;
						(unit.unitVisualizer as IHydraUnitVisualizer).UpdateHeadLivelyness(this.freezeHeadActive, this.burnHeadActive);
					}
					break;
				case 1:
					if (currentHealth < 333)
					{
						this.freezeHeadActive = false;
						this.burnHeadActive = false;
						(unit.unitVisualizer as IHydraUnitVisualizer).UpdateHeadLivelyness(this.freezeHeadActive, this.burnHeadActive);
					}
					if (currentHealth >= 716)
					{
						this.freezeHeadActive = true;
						this.burnHeadActive = true;
						(unit.unitVisualizer as IHydraUnitVisualizer).UpdateHeadLivelyness(this.freezeHeadActive, this.burnHeadActive);
					}
					break;
				case 2:
					if (currentHealth < 666)
					{
						if(unit.gameSimulationContext.randomSystem.genrand_intToN(2) == 0)
							this.freezeHeadActive = false;
						else
							this.burnHeadActive = false;
						(unit.unitVisualizer as IHydraUnitVisualizer).UpdateHeadLivelyness(this.freezeHeadActive, this.burnHeadActive);
					}
					break;
			}

			switch (this.attackerStatuses[0].currentAttackPhase)
			{
			case AttackPhase.StartTargetSearch:
				if (unit.unitMovement.MovementState == MovementState.Immobilized
				    || unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
				{
					// Returning here also skips every head slot for this tick.
					return;
				}

				unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
				this.attackerStatuses[0].currentAttackPhase = AttackPhase.WaitingForTarget;
				break;

			case AttackPhase.WaitingForTarget:
				// Target is set by attacker manager
				break;

			case AttackPhase.ApproachingTarget:
				if (this.attackerStatuses[0].currentAttackTarget == null || !this.attackerStatuses[0].currentAttackTarget.Alive)
				{
					unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
					this.attackerStatuses[0].currentAttackPhase = AttackPhase.WaitingForTarget;
					return;
				}

				if (SpatialPartition.ValidObjectInRadius(
					unit.Position,
					this.attackStat.attackRanges[0],
					this.attackerStatuses[0].currentAttackTarget,
					unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
				{
					if (unit.unitMovement.Stop(unit))
					{
						// The tick that starts the attack already counts toward the damage delay.
						this.attackerStatuses[0].currentAttackElapsedMilliseconds = elapsedMilliseconds;
						(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0,
							this.attackerStatuses[0].currentAttackTarget.unitVisualizer);
						this.attackerStatuses[0].currentAttackPhase = AttackPhase.StartingAttack;
					}
				}
				else if (!this.optionalTargetSearchScheduled)
				{
					this.optionalTargetSearchScheduled = true;
					unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
				}
				break;

			case AttackPhase.StartingAttack:
				this.attackerStatuses[0].currentAttackElapsedMilliseconds += elapsedMilliseconds;

				// Fires once the damage delay of slot 0 has passed, and the phase change makes
				// sure only one projectile is spawned per attack.
				if (this.attackerStatuses[0].currentAttackElapsedMilliseconds >= this.attackStat.durationsUntilDamage[0])
				{
					unit.gameSimulationContext.projectileFactory.SpawnProjectile(
						0,
						unit,
						this.attackerStatuses[0].currentAttackTarget,
						(long)unit.unitStatsModifier.projectileStat.projectileVelocity,
						unit.Position);
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0,
						this.attackerStatuses[0].currentAttackTarget.unitVisualizer);
					this.attackerStatuses[0].currentAttackPhase = AttackPhase.FinishingAttack;
				}
				break;

			case AttackPhase.FinishingAttack:
				this.attackerStatuses[0].currentAttackElapsedMilliseconds += elapsedMilliseconds;

				// The full attack duration is counted from the start of the attack, so the time
				// after the shot is the duration minus the damage delay.
				if (this.attackerStatuses[0].currentAttackElapsedMilliseconds >= this.attackStat.attackDurations[0])
				{
					this.attackerStatuses[0].currentAttackPhase = AttackPhase.ApproachingTarget;
					this.attackerStatuses[0].currentAttackElapsedMilliseconds = 0;
				}
				break;
			}

			// Index 0 was handled above; indices other than 1 and 2 are not gated by any head
			// flag.
			for (int i = 1; i < this.attackerStatuses.Length; i++)
			{
				if (i == 1 && !this.freezeHeadActive)
					continue;
				if (i == 2 && !this.burnHeadActive)
					continue;
				switch (this.attackerStatuses[i].currentAttackPhase)
				{
					case AttackPhase.StartTargetSearch:
						if (unit.unitMovement.MovementState == MovementState.Immobilized
						    || unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
						{
							// This returns from Attack as a whole, so any later head slots also
							// wait this tick.
							return;
						}

						// Head slots go straight to approaching because the cone test takes the
						// place of a target search.
						this.attackerStatuses[i].currentAttackPhase = AttackPhase.ApproachingTarget;
						break;

					case AttackPhase.WaitingForTarget:
						this.attackerStatuses[i].currentAttackPhase = AttackPhase.ApproachingTarget;
						break;
					case AttackPhase.ApproachingTarget:
						if (i == 1)
							this.coneSearch.SetParameters(unit.Position, (int) this.attackStat.attackRanges[i], (int) unit.Rotation, hydraStat.freezeConeMinAngle, hydraStat.freezeConeMaxAngle);
						if (i == 2)
							this.coneSearch.SetParameters(unit.Position, (int)this.attackStat.attackRanges[i], (int)unit.Rotation, hydraStat.burnConeMinAngle, hydraStat.burnConeMaxAngle);
						// The head starts only when at least one valid unit is in its cone at that
						// moment.
						if (this.TargetInCone(this.coneSearch))
						{
							(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(i, null);
							this.attackerStatuses[i].currentAttackPhase = AttackPhase.StartingAttack;
							this.attackerStatuses[i].currentAttackElapsedMilliseconds = elapsedMilliseconds;
						}
						break;
						
					case AttackPhase.StartingAttack:
						this.attackerStatuses[i].currentAttackElapsedMilliseconds += elapsedMilliseconds;
						if (this.attackerStatuses[i].currentAttackElapsedMilliseconds >= this.attackStat.durationsUntilDamage[i])
						{
							// get all the units in the cone and damage them
							if(i == 1)
								this.coneSearch.SetParameters(unit.Position, (int)this.attackStat.attackRanges[i], (int)unit.Rotation, hydraStat.freezeConeMinAngle, hydraStat.freezeConeMaxAngle);
							// The cone is set again at the damage time because the unit may have
							// moved or turned since the attack began.
							if (i == 2)
								this.coneSearch.SetParameters(unit.Position, (int)this.attackStat.attackRanges[i], (int)unit.Rotation, hydraStat.burnConeMinAngle, hydraStat.burnConeMaxAngle);

							// Every unit in the cone that the predicate accepts is damaged with
							// this slot's damage index; if the cone is empty, the attack still
							// finishes.
							foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(this.coneSearch, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
								unit.unitDamage.ApplyDamage(i, unit, targetUnit);

							(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(i, null);
							this.attackerStatuses[i].currentAttackPhase = AttackPhase.FinishingAttack;
						}
						break;
						
					case AttackPhase.FinishingAttack:
						this.attackerStatuses[i].currentAttackElapsedMilliseconds += elapsedMilliseconds;
						if (this.attackerStatuses[i].currentAttackElapsedMilliseconds >= this.attackStat.attackDurations[i])
						{
							// Head slots end with no target, so a finished cone attack does not
							// block a unit in VerifyTargetObject.
							this.attackerStatuses[i].currentAttackTarget = null;
							this.attackerStatuses[i].currentAttackPhase = AttackPhase.ApproachingTarget;
							this.attackerStatuses[i].currentAttackElapsedMilliseconds = 0;
						}
						break;
				}
			}
		}

		private bool TargetInCone(ConeSearch cone)
		{
			foreach (Unit unit in this.unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(cone, this.unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
			{
				// Returns as soon as the first non-null unit is found, so the whole overlap list
				// need not be walked.
				if (unit != null)
					return true;
			}

			return false;
		}

		public bool VerifyTargetObject(ISpatialObject spatialObject)
		{
			// If the object is not a Unit, the cast yields null, and that matches any slot without
			// a target, so such an object is rejected whenever a head slot is idle.
			Unit targetUnit = spatialObject as Unit;
			for (int i = 0; i < this.attackerStatuses.Length; i++)
			{
				if (this.attackerStatuses[i].currentAttackTarget == targetUnit)
					return false;
			}

			return true;
		}

		public void InterruptAttacks(Unit unit)
		{
			for (int i = 0; i < this.attackerStatuses.Length; i++)
			{
				// Only slots that are mid-attack need their visuals stopped; all slots still go
				// back to target search.
				if (this.attackerStatuses[i].currentAttackPhase == AttackPhase.StartingAttack ||
				    this.attackerStatuses[i].currentAttackPhase == AttackPhase.FinishingAttack)
				{
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(i);
				}
				// Head slots that are turned off are reset too, but targets are not cleared.
				this.attackerStatuses[i].currentAttackPhase = AttackPhase.StartTargetSearch;
			}
		}

		/// <summary>
		/// The hydra does not react to kills, deaths or health changes; its head changes are driven
		/// from Attack instead.
		/// </summary>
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
