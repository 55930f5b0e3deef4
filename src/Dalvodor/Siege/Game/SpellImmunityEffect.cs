/*
 * Time-limited spell effect that marks the unit spell-immune and shows a visualizer while active.
 * On removal the immunity flag is cleared only if GetUnitEffect finds no SpellImmunityEffect still
 * on the unit, so overlapping immunities keep the flag set until none is found.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public class SpellImmunityEffect : TimeLimitedEffect, IUnitSpellEffect
    {
        public IUnitEffectVisualizer visualizer;

		public SpellImmunityEffect ()
		{
		}

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
		    return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded (Unit unit)
		{
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer
                    (GameConstants.UnitEffectId.SpellImmunity, unit);

            unit.unitStatsModifier.lifeStat.isSpellImmune.SetValue(true);
		}

		public override void EffectRemoved (Unit unit)
		{
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }

            SpellImmunityEffect spellImmunityEffect = unit.GetUnitEffect<SpellImmunityEffect>();
		    if (spellImmunityEffect == null)
		    {
		        unit.unitStatsModifier.lifeStat.isSpellImmune.UnsetValue();
            }
		}
	}
}
