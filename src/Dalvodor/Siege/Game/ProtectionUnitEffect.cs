/*
 * A timed damage reduction. On add it shows the visual named by effectId and adds a damage divisor
 * chosen by unit kind: building first, then titan, then any other unit. On removal it subtracts
 * the divisor for the same kind. The kind flags and the three values must not change while the
 * effect is active, or a different divisor is removed.
 */
namespace Dalvodor.Siege.Game
{
	public class ProtectionUnitEffect : TimeLimitedEffect
	{
		public IUnitEffectVisualizer visualizer;
		public int damageTakenByBuildingsMultiplierDecrease;
		public int damageTakenByTitansMultiplierDecrease;
		/// <summary>
		/// DecayEffect also reads this value from a ProtectionUnitSpellEffect to scale decay,
		/// whatever the unit's kind.
		/// </summary>
		public int damageTakenMultiplierDecrease;
		/// <summary>
		/// Chooses which visual the factory creates, so one class serves several protection looks.
		/// </summary>
		public GameConstants.UnitEffectId effectId;
		
		public ProtectionUnitEffect()
		{
		}

		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(this.effectId, unit);
			if (unit.unitStatsModifier.lifeStat.isBuilding)
			{
				unit.unitLife.AddDamageDivisor(damageTakenByBuildingsMultiplierDecrease);
			}
			else if (unit.unitStatsModifier.lifeStat.isTitan)
			{
				unit.unitLife.AddDamageDivisor(damageTakenByTitansMultiplierDecrease);
			}
			else
			{
				unit.unitLife.AddDamageDivisor(damageTakenMultiplierDecrease);
			}
		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
			if (unit.unitStatsModifier.lifeStat.isBuilding)
			{
				unit.unitLife.SubtractDamageDivisor(damageTakenByBuildingsMultiplierDecrease);
			}
			else if (unit.unitStatsModifier.lifeStat.isTitan)
			{
				unit.unitLife.SubtractDamageDivisor(damageTakenByTitansMultiplierDecrease);
			}
			else
			{
				unit.unitLife.SubtractDamageDivisor(damageTakenMultiplierDecrease);
			}
		}
	}
}
