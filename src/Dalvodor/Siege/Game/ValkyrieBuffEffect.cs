/*
 * Time-limited damage buff: while active it adds damageMultiplierIncrease to the unit's damage
 * multiplier and shows a visualizer. On removal it subtracts the same amount.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public class ValkyrieBuffEffect : TimeLimitedEffect
	{
		public IUnitEffectVisualizer visualizer;
		public int damageMultiplierIncrease;

        public ValkyrieBuffEffect()
        {
        }

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

		public override void EffectAdded (Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer
				(GameConstants.UnitEffectId.ValkyrieBuff, unit);

			unit.AddDamageMultiplier (damageMultiplierIncrease);
		}

		public override void EffectRemoved (Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect ();
			}

			// Must mirror AddDamageMultiplier with the same value so that stacked buffs unwind
			// exactly.
			unit.SubtractDamageMultiplier (damageMultiplierIncrease);
		}
	}
}
