/*
 * A repeating area effect carried by a unit. Each time tickDuration has built up, it searches a
 * circle of the carrier's splash radius around the carrier. Each unit found that is neither spell
 * immune nor a building is damaged and slowed. For each of those units the carrier itself loses
 * unresistable health: decayPerTickTitan for a titan target, decayPerTick otherwise. Hitting more
 * units therefore wears the carrier down faster.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class DamageAndDecayEffect : IUnitEffect
	{
		public long tickDuration;
		public long decayPerTick;
		public long decayPerTickTitan;
		public long slowDuration;
		public int moveSpeedMultiplierDecrease;
		public long distanceFromCenter;
		public long spellRadius;

		private long accumulatedTickMilliseconds;
		private OverlapCircle overlapCircle = new OverlapCircle();

		public DamageAndDecayEffect()
		{
		}

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			accumulatedTickMilliseconds += elapsedMilliseconds;

			if (accumulatedTickMilliseconds >= tickDuration)
			{
				// Subtracting keeps the leftover time instead of dropping it. For example, a 500
				// ms tick with 600 ms built up leaves 100 ms. Only one tick runs per update, so
				// any extra time carries over to later updates.
				accumulatedTickMilliseconds -= tickDuration;

				overlapCircle.centerPoint = unit.Position;
				overlapCircle.shapeRadius = (long)unit.unitStatsModifier.damageStat.splashRadius;

				foreach (Unit u in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
				{
					// skip spell immune units
					if (u.unitStatsModifier.lifeStat.isSpellImmune)
					{
						continue;
					}
					// dont damage buildings
					if (u.unitStatsModifier.lifeStat.isBuilding)
					{
						continue;
					}

					SimpleDamage.ApplyDamageBasedOnTargetType(unit, u);

					// decay on unit
					if (u.unitStatsModifier.lifeStat.isTitan)
					{
						// The carrier, not the target, loses health here, and resistances do not
						// reduce it.
						unit.unitLife.TakeUnresistableDamage(unit, decayPerTickTitan);
					}
					else
					{
						unit.unitLife.TakeUnresistableDamage(unit, decayPerTick);
					}

					// slow every unit hit
					SlowMovementEffect movementEffect = u.GetUnitEffect<SlowMovementEffect>();
					if (movementEffect == null)
					{
						movementEffect = new SlowMovementEffect();
						movementEffect.millisecondsTillEffectExpires = slowDuration;
						movementEffect.moveSpeedMultiplierDecrease = moveSpeedMultiplierDecrease;
						u.AddEffect(movementEffect);
					}
					else
					{
						// An existing slow only gets its duration renewed; it keeps the speed
						// decrease it was created with.
						movementEffect.millisecondsTillEffectExpires = slowDuration;
					}

				}
			}

			// Always true, so this effect never ends by itself.
			return true;
		}

		public void EffectAdded(Unit unit)
		{
		}

		public void EffectRemoved(Unit unit)
		{
		}
	}
}
