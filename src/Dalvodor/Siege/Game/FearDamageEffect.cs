/*
 * Puts fear on living units that are neither buildings nor titans and whose own damage stat is not
 * a fear stat. The effect runs for effectDuration plus the effect's stopDuration. Re-applying
 * resets the remaining time to that total, even when more time was left.
 */
namespace Dalvodor.Siege.Game
{
    public class FearDamageEffect : IDamageEffect
    {
        public long effectDuration;

        public FearDamageEffect()
        {
        }

        public void ApplyDamageEffect(Unit fromUnit, Unit toUnit)
        {
            if (!toUnit.Alive)
            {
                return;
            }

            if (toUnit.unitStatsModifier.lifeStat.isBuilding || toUnit.unitStatsModifier.lifeStat.isTitan)
            {
                return;
            }

            var fearDamageStat = toUnit.unitStatsModifier.damageStat as FearDamageStatModifier;
            if (fearDamageStat != null)
            {
                //don't apply to other fear users
                return;
            }

            var fearEffect = toUnit.GetUnitEffect<FearEffect>();
            if (fearEffect == null)
            {
                fearEffect = new FearEffect();
                // stopDuration is read from the freshly created effect, so the total uses that
                // effect's initial stop time.
                fearEffect.millisecondsTillEffectExpires = effectDuration + fearEffect.stopDuration;
                toUnit.AddEffect(fearEffect);
            }
            else
            {
                // Overwrites rather than extends, so a longer remaining fear is shortened back to
                // the total.
                fearEffect.millisecondsTillEffectExpires = effectDuration + fearEffect.stopDuration;
            }
        }
    }
}
