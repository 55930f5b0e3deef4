/*
 * Runs a huntress unit's attack as a per-tick phase machine that, each time it reaches its target,
 * chooses between a timed ranged shot and a spin dash. Attack moves the phase from target search
 * through approach, start and finish, and calls the AttackStarted, AttackLaunched and
 * AttackFinished hooks in that order. A spin is allowed once the cooldown counter, which drops
 * every tick, reaches zero. Spins can repeat while the spin counter lasts, the cooldown restarts
 * when that counter runs out, and every ranged attack refills it. A spin pushes the unit along a
 * line with forced movement and damages everything in a rectangle over that line as it begins.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class HuntressAttack : BaseAttack
	{
		// ======================================================
		// Enums

		private enum ActiveAttackType
		{
			/// <summary>
			/// Dash through enemies, with timing, range and duration taken from slot 1 of the
			/// attack stat arrays.
			/// </summary>
			Spin,
			/// <summary>
			/// Projectile shot using slot 0 of the attack stat arrays.
			/// </summary>
			Ranged
		}

		// ======================================================
		// Fields

		private ActiveAttackType activeAttackType;

		/// <summary>
		/// Milliseconds until a spin may be chosen; it is lowered on every tick and may go below
		/// zero.
		/// </summary>
		private long spinCooldownRemaining;
		/// <summary>
		/// Spins left before the cooldown restarts; a spin lowers it and a ranged attack refills
		/// it.
		/// </summary>
		private int spinAttacksRemaining;

		/// <summary>
		/// Both search shapes are reused for every query, so their parameters must be set right
		/// before each search.
		/// </summary>
		private OverlapCircle overlapCircle = new OverlapCircle();
		private RectangleSearch rectangleSearch = new RectangleSearch();
		/// <summary>
		/// Dash speed set once in Initialize and scaled by attack direction in AttackStarted.
		/// </summary>
		private long spinAttackMoveSpeed;
		private Vector2Fixed spinAttackStartPoint;
		private Vector2Fixed spinAttackEndPoint;

		// ======================================================
		// Properties

		public HuntressStat huntressStat { get; private set; }

		// ======================================================
		// Logic

		public override void Initialize(Unit unit)
		{
			this.huntressStat = unit.unitStatsModifier.unitStats.titanStat as HuntressStat;

			this.spinCooldownRemaining = this.huntressStat.spinCoolDownDuration;
			// The division runs before the scaling, so the ratio is truncated: a range of 6000
			// over 500 ms gives 12, and the speed is then 12000 per second.
			this.spinAttackMoveSpeed = ((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1] / (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[1]) * 1000;
		}

		public override void Attack(Unit unit, long elapsedMilliseconds)
		{
			// Counted in every phase, so the cooldown keeps running while the unit searches or
			// walks.
			this.spinCooldownRemaining -= elapsedMilliseconds;

			switch (this.currentAttackPhase)
			{
			case AttackPhase.StartTargetSearch:
				if (unit.unitMovement.MovementState == MovementState.Immobilized
				    || unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
				{
					return;
				}

				unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
				this.currentAttackPhase = AttackPhase.WaitingForTarget;
				break;

			case AttackPhase.WaitingForTarget:
				// Target is set by attacker manager
				break;

			case AttackPhase.ApproachingTarget:
				if (this.currentTarget == null || !this.currentTarget.Alive)
				{
					unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
					this.currentAttackPhase = AttackPhase.WaitingForTarget;
					return;
				}

				if (SpatialPartition.ValidObjectInRadius(
					unit.Position,
					(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0],
					this.currentTarget,
					unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
				{
					if (unit.unitMovement.Stop(unit))
					{
						// A spin needs an expired cooldown, a target that is not a building and a
						// target within the spin range of slot 1; if any of these fails, the
						// attack is ranged.
						if (this.spinCooldownRemaining <= 0 && !this.currentTarget.unitStatsModifier.lifeStat.isBuilding 
						    && SpatialPartition.ValidObjectInRadius(unit.Position, (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1],
							    this.currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
						{
							this.activeAttackType = ActiveAttackType.Spin;
						}
						else
						{
							this.activeAttackType = ActiveAttackType.Ranged;
						}
							
						// The hook runs before the tick's elapsed time is stored, so the spin's
						// forced-movement duration uses the elapsed value left by the previous
						// attack.
						this.AttackStarted(unit);
						this.currentAttackElapsedMilliseconds = elapsedMilliseconds;
						this.currentAttackPhase = AttackPhase.StartingAttack;
					}
				}
				else if (!this.optionalTargetSearchScheduled)
				{
					this.optionalTargetSearchScheduled = true;
					// Asks for a closer target only once while the unit is out of range; the flag
					// stays set until something else clears it.
					unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
				}
				break;

			case AttackPhase.StartingAttack:
				this.currentAttackElapsedMilliseconds += elapsedMilliseconds;

				// A ranged attack waits for the damage delay of slot 0, but a spin launches on the
				// next tick because its damage was already dealt in AttackStarted.
				if ((this.activeAttackType == ActiveAttackType.Ranged && this.currentAttackElapsedMilliseconds >=
				    (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[0]) ||
				    this.activeAttackType == ActiveAttackType.Spin)
				{
					this.AttackLaunched(unit);

					this.currentAttackPhase = AttackPhase.FinishingAttack;
				}
				break;

			case AttackPhase.FinishingAttack:
				this.currentAttackElapsedMilliseconds += elapsedMilliseconds;

				// A spin also finishes at once, so the unit returns to approaching while the
				// forced movement keeps it moving for the rest of the spin duration.
				if ((this.activeAttackType == ActiveAttackType.Ranged && this.currentAttackElapsedMilliseconds >=
				    (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[0]) ||
				    this.activeAttackType == ActiveAttackType.Spin)
				{
					this.AttackFinished(unit);
					this.currentAttackPhase = AttackPhase.ApproachingTarget;
					this.currentAttackElapsedMilliseconds = 0;
				}
				break;
			}
		}

		protected override void AttackStarted(Unit unit)
		{
			if (this.activeAttackType == ActiveAttackType.Ranged)
			{
				// Refilling here means a run of spins ends early whenever a ranged attack comes
				// between them.
				this.spinAttacksRemaining = this.huntressStat.maxSpinAttacks;
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, this.currentTarget.unitVisualizer);
			}
			else if (this.activeAttackType == ActiveAttackType.Spin)
			{
				// If no ranged attack has refilled the counter, it starts at zero, so this spin
				// takes it below zero and the cooldown restarts as soon as the spin finishes.
				this.spinAttacksRemaining--;
				this.ChooseRandomTargetInSpinRange(unit);
				unit.MoveToWispLayer();
				// The direction is taken after a new target may have been chosen, so the dash
				// heads toward that target and covers the full spin range no matter how far away
				// it is.
				Vector2Fixed direction = (this.currentTarget.Position - unit.Position).Normalized;
				this.spinAttackStartPoint = new Vector2Fixed(unit.Position.X, unit.Position.Y);
				this.spinAttackEndPoint = unit.Position + direction * (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1];
					
				// The movement lasts for the spin duration minus any time already counted, at the
				// speed set in Initialize.
				unit.unitMovement.ForceMovement(unit, (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[1] - this.currentAttackElapsedMilliseconds,
					direction * this.spinAttackMoveSpeed);

				(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(1, this.currentTarget.unitVisualizer);
				this.DamageUnitsInLine(unit);
			}
		}

		protected override void AttackLaunched(Unit unit)
		{
			if (this.activeAttackType == ActiveAttackType.Ranged)
			{
				// spawn arrow
				unit.gameSimulationContext.projectileFactory.SpawnProjectile(
					0,
					unit,
					this.currentTarget,
					(long)unit.unitStatsModifier.projectileStat.projectileVelocity,
					unit.Position);

				(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, this.currentTarget.unitVisualizer);
			}
		}

		protected override void AttackFinished(Unit unit)
		{
			if (this.activeAttackType == ActiveAttackType.Spin)
			{
				if (this.spinAttacksRemaining <= 0)
				{
					// The cooldown restarts only after the last spin; until then it stays at or
					// below zero, so the next approach can spin again.
					this.spinCooldownRemaining = this.huntressStat.spinCoolDownDuration;
					this.spinAttacksRemaining = this.huntressStat.maxSpinAttacks;
				}
				this.StopSpinAttack(unit);
			}
		}

		/// <summary>
		/// Only a spin has state to undo (the layer change); an interrupted ranged attack needs
		/// nothing.
		/// </summary>
		protected override void AttackInterrupted(Unit unit)
		{
			if (this.activeAttackType == ActiveAttackType.Spin)
			{
				this.StopSpinAttack(unit);
			}
		}

		/// <summary>
		/// The huntress does not react to kills, deaths or health changes, so these hooks are
		/// empty.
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

		// ======================================================
		// Private Functions

		private void ChooseRandomTargetInSpinRange(Unit unit)
		{
			this.overlapCircle.centerPoint = unit.Position;
			this.overlapCircle.shapeRadius = (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1];
			int unitTargetCount = 0;
			// Reservoir pick: the k-th unit replaces the current target when the draw for k comes
			// out as k-1, so each later unit must beat a smaller chance. If no unit is found, the
			// target stays the same.
			foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(this.overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
			{
				unitTargetCount++;
				int n = unit.gameSimulationContext.randomSystem.genrand_intToN(unitTargetCount);
				// The building check reads the target held at that moment, so once a building has
				// been picked, no later unit can replace it.
				if (!this.currentTarget.unitStatsModifier.lifeStat.isBuilding && n + 1 == unitTargetCount)
				{
					this.currentTarget = targetUnit;
				}
			}
		}

		private void DamageUnitsInRadius(Unit unit)
		{
			this.overlapCircle.centerPoint = unit.Position;
			// The circle is centred on the unit and uses the secondary splash radius; every unit
			// the predicate accepts inside it is damaged once.
			this.overlapCircle.shapeRadius = (unit.unitStatsModifier.damageStat as MultiDamageStatModifier).secondarySplashRadius;

			foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(this.overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
			{
				SimpleDamage.ApplyDamageBasedOnTargetType(unit, targetUnit);
			}
		}

		private void DamageUnitsInLine(Unit unit)
		{
			// The heading is scaled down and cast to int for the trig calls, while the rectangle
			// below gets the unscaled heading.
			int heading = (int)(Vector2Fixed.Heading(this.spinAttackStartPoint, this.spinAttackEndPoint) / 1000);
			long spinAttackRange = (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1];
			long radius = (unit.unitStatsModifier.damageStat as MultiDamageStatModifier).secondarySplashRadius;
			// Sin goes to X and Cos to Y, so the heading is measured from the Y axis; for a spin
			// range of 6000 the midpoint lies 3000 along the dash from the start.
			Vector2Fixed midPoint = this.spinAttackStartPoint + new Vector2Fixed(Trig.Sin(heading), Trig.Cos(heading)) * (spinAttackRange / 2);
			// The rectangle is centred on the dash, is as long as the spin range and is as wide as
			// the splash radius, so it covers the whole path at once.
			this.rectangleSearch.SetParameters(midPoint, spinAttackRange, radius, Vector2Fixed.Heading(this.spinAttackStartPoint, this.spinAttackEndPoint));
			foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(this.rectangleSearch, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
			{
				if (targetUnit != null)
				{
					SimpleDamage.ApplyDamageBasedOnTargetType(unit, targetUnit);
				}
			}
		}

		private void StopSpinAttack(Unit unit)
		{
			// Returns the unit from the layer it was moved to when the spin began, and plays the
			// spin's ending effect on the current target.
			unit.MoveToDefaultLayer();
			(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, this.currentTarget.unitVisualizer);
		}
	}
}
