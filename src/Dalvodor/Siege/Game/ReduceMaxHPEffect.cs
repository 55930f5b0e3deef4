/*
 * Spell effect that lowers a unit's maximum health while active and restores it on removal,
 * keeping the unit's life fraction the same across each change. Adding it damages the unit down to
 * that fraction of the reduced maximum, and removing it heals the unit up to that fraction of the
 * restored maximum. The update never reports expiry.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public class ReduceMaxHPEffect : IUnitSpellEffect
	{
	    public IUnitEffectVisualizer visualizer;
        public ShieldBreakCardStat shieldBreakStats;

		public ReduceMaxHPEffect ()
		{
		}

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
		  return true;
		}

		public void EffectAdded (Unit unit)
		{
		    visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer
                    (GameConstants.UnitEffectId.DamageTakenIncrease, unit);

            if (unit.unitStatsModifier.lifeStat != null && unit.unitLife != null)
            {
                long currentLifeFraction = unit.unitLife.currentLifeFraction;
                unit.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(shieldBreakStats.hpPercentReduction);
                // The life fraction is in thousandths: with a fraction of 750 and a reduced
                // maximum of 1000, the target life is 750, so a unit at 1500 takes 750 damage.
                long newMaxHealth = ((long)unit.unitStatsModifier.lifeStat.maxHealth * currentLifeFraction) / 1000;
                long damage = unit.unitLife.currentLife - newMaxHealth;
                
                if(damage > 0)
                    unit.unitLife.TakeUnresistableDamage(unit, damage);
            }
		}

		public void EffectRemoved (Unit unit)
		{
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }

		    if (unit.unitStatsModifier.lifeStat != null)
		    {
		        long currentLifeFraction = unit.unitLife.currentLifeFraction;
		        unit.unitStatsModifier.lifeStat.maxHealth.AddMutiplier(shieldBreakStats.hpPercentReduction);
		        long newMaxHealth = ((long)unit.unitStatsModifier.lifeStat.maxHealth * currentLifeFraction) / 1000;
		        long healing = newMaxHealth - unit.unitLife.currentLife;

		        if(healing > 0)
		            unit.unitLife.HealDamage(unit, healing);
            }
		}
	}
}
