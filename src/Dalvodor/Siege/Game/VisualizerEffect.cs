/*
 * Purely visual time-limited effect: it shows the visualizer for effectId while active and removes
 * it when the effect ends, without touching any unit stats.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public class VisualizerEffect : TimeLimitedEffect
	{
		public IUnitEffectVisualizer visualizer;
		public GameConstants.UnitEffectId effectId;

        public VisualizerEffect()
        {
        }

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

		public override void EffectAdded (Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(effectId, unit);
		}

		public override void EffectRemoved (Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect ();
			}
		}
	}
}
