/*
 * Deals fixed damage each tickDuration while it lasts and reports a healing reduction. Expiry is
 * handled by the inherited TimeLimitedEffect update, and a corrupted visual is shown from addition
 * to removal.
 */
namespace Dalvodor.Siege.Game
{
    public class CorruptedUnitEffect : TimeLimitedEffect, IUnitHealDampenEffect
    {
        public long tickDuration;
        public long damagePerTick;
        public long millimultiplierHealingReduced;

        public IUnitEffectVisualizer visualizer;
        
        private long accumulatedTickMilliseconds;

        public CorruptedUnitEffect() : base()
        {
        }
        
        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            accumulatedTickMilliseconds += elapsedMilliseconds;
            if (accumulatedTickMilliseconds >= tickDuration)
            {
                unit.unitLife.TakeDamage(unit, damagePerTick);
                // The remainder carries over, but at most one tick of damage is dealt per update.
                accumulatedTickMilliseconds -= tickDuration;
            }
            
            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

        public override void EffectAdded(Unit unit)
        {
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Corrupted, unit);
        }

        public override void EffectRemoved(Unit unit)
        {
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
        }

        /// <summary>
        /// Returns the stored millimultiplier unchanged.
        /// </summary>
        public long GetPercentHealingReduced()
        {
            return millimultiplierHealingReduced;
        }
    }
}
