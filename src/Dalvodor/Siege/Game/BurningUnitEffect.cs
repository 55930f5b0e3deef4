/*
 * Deals fixed damage to its unit on each tick of tickDuration while it lasts. Expiry is handled by
 * the inherited TimeLimitedEffect update, and a burning visual is shown from addition to removal.
 */
namespace Dalvodor.Siege.Game
{
    public class BurningUnitEffect : TimeLimitedEffect
    {
        public long tickDuration;
        public long damagePerTick;

        private long accumulatedTickMilliseconds;

        // Visualizer
        public IUnitEffectVisualizer visualizer;

        public BurningUnitEffect()
        {
        }

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            accumulatedTickMilliseconds += elapsedMilliseconds;
            if (accumulatedTickMilliseconds >= tickDuration)
            {
                long dampagePerTick = damagePerTick;
                unit.unitLife.TakeDamage(unit, dampagePerTick);
                // The remainder carries over: tickDuration 1000 with 400 ms updates burns at 1200
                // total and leaves 200. At most one tick fires per update.
                accumulatedTickMilliseconds -= tickDuration;
            }

            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

        public override void EffectAdded(Unit unit)
        {
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Burning, unit);
        }

        public override void EffectRemoved(Unit unit)
        {
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
        }
    }
}
