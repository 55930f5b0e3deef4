
/*
 * Drains health over time from a unit whose life stat is a DecayingLifeStatModifier. The amount
 * scales with elapsed time and is reduced when the unit carries a ProtectionUnitSpellEffect.
 */
namespace Dalvodor.Siege.Game
{
	public class DecayEffect : IUnitEffect
	{
		private DecayingLifeStatModifier stat;

		public DecayEffect()
		{
		}

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			// Millihealth per second times elapsed milliseconds: 2000 per second over 50 ms gives
			// 100.
			long damage = stat.millihealthRemovedPerSecond * elapsedMilliseconds / 1000;
			ProtectionUnitSpellEffect ironSkin = unit.GetUnitEffect<ProtectionUnitSpellEffect>();
			if (ironSkin != null)
			{
				// Per-mille scaling: a decrease value of 500 turns 100 into 50.
				damage = damage * ironSkin.damageTakenMultiplierDecrease / 1000;
			}

			unit.unitLife.TakeUnresistableDamage(unit, damage);
			return true;
		}

		public void EffectAdded(Unit unit)
		{
			stat = unit.unitStatsModifier.lifeStat as DecayingLifeStatModifier;
		}

		public void EffectRemoved(Unit unit)
		{
		}
	}
}
