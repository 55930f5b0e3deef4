
/*
 * Damages an infected unit each tick and may spread the infection through the owning
 * ContagionCard, while also reducing healing on that unit. EffectAdded must run first: it loads
 * the card stats, tick count and infected unit, and may spread once straight away. Each tick deals
 * damage, rolls for a spread and counts down. When ticks run out or life fraction reaches zero,
 * the timer is zeroed so the inherited TimeLimitedEffect update ends the effect.
 */
namespace Dalvodor.Siege.Game
{
    public class ContagionEffect : TimeLimitedEffect, IUnitSpellEffect, IUnitHealDampenEffect
    {
        public GameSimulationContext gameSimulationContext;
        public ContagionCard spell;
        public long accumulatedTickMilliseconds;
        private bool hasTriggeredInitalTick;
        public int ticksRemaining;

        private ContagionCardStat contagionStats;

        private Unit infectedUnit;

        public IUnitEffectVisualizer visualizer;
        public bool shouldTriggerInitalTick = true;

        public ContagionEffect() : base()
        {
        }
        
        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            accumulatedTickMilliseconds += elapsedMilliseconds;
            if (accumulatedTickMilliseconds >= contagionStats.tickDuration)
            {
                if (infectedUnit.unitStatsModifier.lifeStat.isTitan)
                {
                    infectedUnit.unitLife.TakeDamage(infectedUnit, contagionStats.titanDamagePerTick);
                }
                else
                {
                    infectedUnit.unitLife.TakeDamage(infectedUnit, contagionStats.damagePerTick);
                }

                // A roll out of 1000 against spreadChance, so spreadChance is a per-mille chance.
                if (gameSimulationContext.randomSystem.genrand_intToN(1000) < contagionStats.spreadChance)
                {
                    spell.SpreadContagion(infectedUnit.Position, infectedUnit.RadiusFixed + contagionStats.secondaryRadius, shouldTriggerInitalTick);
                }

                ticksRemaining--;
                accumulatedTickMilliseconds -= contagionStats.tickDuration;
            }

            if (ticksRemaining <= 0 || infectedUnit.unitLife.currentLifeFraction <= 0)
            {
                // Zeroing the inherited timer hands the ending of the effect to base.UpdateEffect.
                millisecondsTillEffectExpires = 0;
            }


            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

        public override void EffectAdded(Unit unit)
        {
            contagionStats = spell.cardStats as ContagionCardStat;
            ticksRemaining = contagionStats.numberOfTicks;
            infectedUnit = unit;

            // The roll is drawn even when the condition below skips it, so draws from the shared
            // random system do not depend on the flags.
            int randomRoll = gameSimulationContext.randomSystem.genrand_intToN(1000);
            // The initial spread chance moves spreadChance one eighth of the way to 1000: a
            // spreadChance of 200 gives (1000-200)/8 + 200 = 300.
            if (shouldTriggerInitalTick && !hasTriggeredInitalTick && infectedUnit != null && randomRoll < ((1000 - contagionStats.spreadChance)/8 + contagionStats.spreadChance))
            {
                {
                    spell.SpreadContagion(infectedUnit.Position, infectedUnit.RadiusFixed + contagionStats.secondaryRadius, false);
                    hasTriggeredInitalTick = true;
                    shouldTriggerInitalTick = false;
                }
            }

            // A unit that did not make the initial spread passes true on later tick spreads; one
            // that did passes false.
            if (!shouldTriggerInitalTick && !hasTriggeredInitalTick)
            {
                shouldTriggerInitalTick = true;
            }

            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Contagion, unit);
        }

        public override void EffectRemoved(Unit unit)
        {
            // Drops the unit from the card's infected set on removal.
            if (spell != null) spell.unitsInfected.Remove(unit);

            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
        }

        public long GetPercentHealingReduced()
        {
            return contagionStats.millimultiplierHealingReduced;
        }
    }
}
