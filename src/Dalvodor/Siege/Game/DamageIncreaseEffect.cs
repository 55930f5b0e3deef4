/*
 * A timed enrage effect. On add it shows a DamageIncrease visual, raises the unit's outgoing
 * damage multiplier and adds a divisor to the damage the unit takes. On removal it subtracts the
 * same enrageStats values. enrageStats must be set before the effect is added and stay unchanged
 * until removal, or the subtraction will not match what was added.
 */
namespace Dalvodor.Siege.Game
{
	public class DamageIncreaseEffect : TimeLimitedEffect, IUnitSpellEffect, IUnitEffect
	{
		public IUnitEffectVisualizer visualizer;
		public EnrageCardStat enrageStats;
		
		public DamageIncreaseEffect()
		{
		}

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.DamageIncrease, unit);
			unit.AddDamageMultiplier(enrageStats.damageMultiplierIncrease);
			unit.unitLife.AddDamageDivisor(enrageStats.damageTakenMultiplierDecrease);
		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
			unit.SubtractDamageMultiplier(enrageStats.damageMultiplierIncrease);
			unit.unitLife.SubtractDamageDivisor(enrageStats.damageTakenMultiplierDecrease);
		}
	}
}
