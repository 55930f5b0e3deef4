/*
 * Regeneration variant that also shows the visualizer for unitEffectId. The visualizer is created
 * when the effect is added and removed when it ends; healing and expiry come from
 * RegenerationEffect.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public class RegenerationWithVisualEffect : RegenerationEffect, IUnitSpellEffect
	{
        public IUnitEffectVisualizer visualizer;
        public GameConstants.UnitEffectId unitEffectId;

		public RegenerationWithVisualEffect ()
		{
		}

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
		    return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		/// <summary>
		/// Replaces the empty base hook, because regeneration itself needs no setup.
		/// </summary>
		public override void EffectAdded (Unit unit)
		{
            visualizer = unit.gameSimulationContext.unitVisualizerFactory
                .CreateEffectVisualizer(unitEffectId, unit);
		}

		public override void EffectRemoved (Unit unit)
		{
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
		}
	}
}
