/*
 * Time-limited stun: when added it creates the visualizer, interrupts attacks and immobilizes the
 * unit. On removal it lifts the immobilization only when GetUnitEffect finds no StunEffect still
 * on the unit, so overlapping stuns keep the unit held.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public class StunEffect : TimeLimitedEffect
	{
		public IUnitEffectVisualizer visualizer;
		/// <summary>
		/// Defaults to the stun visual and can be set to another effect id.
		/// </summary>
		public GameConstants.UnitEffectId effectId = GameConstants.UnitEffectId.Stun;

        public StunEffect()
        {
        }

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

		public override void EffectAdded (Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer
				(effectId, unit);
			unit.unitAttack.InterruptAttacks (unit);
            unit.unitMovement.SetImmobilized(unit);
		}

		public override void EffectRemoved (Unit unit)
		{
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }

            StunEffect stunEffect = unit.GetUnitEffect<StunEffect>();
		    if (stunEffect == null)
		    {
                unit.unitMovement.CancelImmobilized(unit);
            }
		}
	}
}
