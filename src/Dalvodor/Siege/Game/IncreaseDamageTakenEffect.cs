/*
 * A timed debuff that raises the unit's damage-taken multiplier by damageIncreasePerTick every
 * tickDuration. It starts at one step when added and is capped at maxDamageIncrease. On removal
 * the current total is subtracted.
 */
namespace Dalvodor.Siege.Game
{
	public class IncreaseDamageTakenEffect : TimeLimitedEffect, IUnitSpellEffect, IUnitEffect
	{
		public IUnitEffectVisualizer visualizer;
		public long tickDuration;
		public long damageIncreasePerTick;
		public long maxDamageIncrease;

		/// <summary>
		/// The number of steps applied so far; the total currently on the unit is
		/// min(maxDamageIncrease, damageIncreasePerTick times this count).
		/// </summary>
		private int completedTicks;
		private long accumulatedTickMilliseconds;
		
		public IncreaseDamageTakenEffect()
		{
		}

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			accumulatedTickMilliseconds += elapsedMilliseconds;
			if (accumulatedTickMilliseconds >= tickDuration)
			{
				// Once this effect's own increase reaches the cap, ticks stop counting and the
				// accumulator keeps growing without being reset.
				if (damageIncreasePerTick * completedTicks < maxDamageIncrease)
				{
					completedTicks++;
					// Replaces the old total with the new one. With 100 per tick and a max of 250:
					// adding gives 100, ticks give 200 and then 250, and at 3 steps 300 is not
					// below 250, so growth stops.
					unit.unitLife.SubtractDamageMultiplier(System.Math.Min(maxDamageIncrease, damageIncreasePerTick * (completedTicks - 1)));
					unit.unitLife.AddDamageMutiplier(System.Math.Min(maxDamageIncrease, damageIncreasePerTick * completedTicks));
					accumulatedTickMilliseconds -= tickDuration;
				}
			}

			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.DamageTakenIncrease, unit);
			unit.unitLife.AddDamageMutiplier(System.Math.Min(maxDamageIncrease, damageIncreasePerTick));
			// The step applied on add counts as the first.
			completedTicks = 1;
		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
			// Removes the current total. In the example above that is min(250, 300), which is 250.
			unit.unitLife.SubtractDamageMultiplier(System.Math.Min(maxDamageIncrease, damageIncreasePerTick * completedTicks));
		}
	}
}
