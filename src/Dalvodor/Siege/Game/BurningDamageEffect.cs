/*
 * Applies or refreshes a burning effect on a hit unit, picking the per-tick damage by target type.
 * Buildings and titans burn only when their own per-tick value is positive and are skipped
 * otherwise. A burn already on the unit is never weakened: its remaining time and per-tick damage
 * can only rise.
 */
namespace Dalvodor.Siege.Game
{
	public class BurningDamageEffect : IDamageEffect
	{
		/// <summary>
		/// Milliseconds; copied into the effect's expiry countdown.
		/// </summary>
		public long effectDuration;
		public long tickDuration;
		public long damagePerTick;
		public long damagePerTickVsTitans;
		public long damagePerTickVsBuildings;

		public BurningDamageEffect()
		{
		}

		public void ApplyDamageEffect(Unit fromUnit, Unit toUnit)
		{
			if (!toUnit.Alive)
			{
				return;
			}

			var damagePerTickAdjusted = damagePerTick;

			if (toUnit.unitStatsModifier.lifeStat.isBuilding)
			{
				if (damagePerTickVsBuildings > 0)
				{
					damagePerTickAdjusted = damagePerTickVsBuildings;
				}
				else
				{
                    return;
				}
			}

			// A unit flagged as both building and titan ends with the titan value, and is skipped
			// when that value is not positive, even if the building value is.
			if (toUnit.unitStatsModifier.lifeStat.isTitan)
			{
				if (damagePerTickVsTitans > 0)
				{
                    damagePerTickAdjusted = damagePerTickVsTitans;
                }
				else
				{
                    return;
				}
			}

			var burningEffect = toUnit.GetUnitEffect<BurningUnitEffect>();
			if (burningEffect == null)
			{
				burningEffect = new BurningUnitEffect();
				burningEffect.millisecondsTillEffectExpires = effectDuration;
				burningEffect.tickDuration = tickDuration;
				burningEffect.damagePerTick = damagePerTickAdjusted;

				toUnit.AddEffect(burningEffect);
			}
			else
			{
				// Example: 3000 ms left with effectDuration 5000 becomes 5000; 6000 ms left is
				// kept. tickDuration is not changed on refresh.
				if (effectDuration > burningEffect.millisecondsTillEffectExpires)
				{
					burningEffect.millisecondsTillEffectExpires = effectDuration;
				}

				if (damagePerTickAdjusted > burningEffect.damagePerTick)
				{
					burningEffect.damagePerTick = damagePerTickAdjusted;
				}
			}
		}
	}
}
