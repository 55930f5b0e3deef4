/*
 * Applies a corrupted effect, carrying per-tick damage and a healing-reduction value, to any
 * living unit that is not a building; titans are included. When the unit already has one, only its
 * remaining time can be extended. Damage, tick length and healing reduction keep the values from
 * the first application.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class CorruptedDamageEffect : IDamageEffect
    {
        public long effectDuration;
        public long tickDuration;
        public long damagePerTick;

        /// <summary>
        /// Copied onto a newly created effect only; a refresh leaves the existing value.
        /// </summary>
        public long millimultiplierHealingReduced;

        public CorruptedDamageEffect()
        {
        }

        public void ApplyDamageEffect(Unit fromUnit, Unit toUnit)
        {
            if (!toUnit.Alive)
            {
                return;
            }

            if (toUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                return;
            }

            var corruptedEffect = toUnit.GetUnitEffect<CorruptedUnitEffect>();
            if (corruptedEffect == null)
            {
                corruptedEffect = new CorruptedUnitEffect();
                corruptedEffect.millisecondsTillEffectExpires = effectDuration;
                corruptedEffect.tickDuration = tickDuration;
                corruptedEffect.damagePerTick = damagePerTick;
                corruptedEffect.millimultiplierHealingReduced = millimultiplierHealingReduced;
                toUnit.AddEffect(corruptedEffect);
            }
            else
            {
                // Example: 2000 ms left with effectDuration 4000 becomes 4000; 5000 ms left stays
                // 5000.
                if (effectDuration > corruptedEffect.millisecondsTillEffectExpires)
                {
                    corruptedEffect.millisecondsTillEffectExpires = effectDuration;
                }
            }
        }
    }
}
