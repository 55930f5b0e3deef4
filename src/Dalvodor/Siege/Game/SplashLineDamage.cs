using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Damages the target, then splashes every other valid unit in a lineLength by lineWidth
    /// rectangle that starts at the target and runs on in the direction of the hit, away from the
    /// attacker. Each unit hit also gets the damage effect set for the same damage index.
    /// </summary>
    public class SplashLineDamage : IUnitDamage
    {
        private Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();

        private RectangleSearch rectangleSearch = new RectangleSearch();

        public SplashLineDamage()
        {
        }

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            damageEffects[damageIndex] = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            IDamageEffect damageEffect;
            damageEffects.TryGetValue(damageIndex, out damageEffect);

            SplashLineDamageStatModifier lineStat = unit.unitStatsModifier.damageStat as SplashLineDamageStatModifier;
            long lineLength = lineStat.lineLength;
            Vector2Fixed forward = (toUnit.Position - unit.Position).Normalized;
            rectangleSearch.SetParameters(toUnit.Position + forward * (lineLength / 2), lineLength, lineStat.lineWidth, Vector2Fixed.Heading(unit.Position, toUnit.Position));

            SimpleDamage.ApplyDamageBasedOnTargetType(unit, toUnit);
            if (damageEffect != null)
            {
                damageEffect.ApplyDamageEffect(unit, toUnit);
            }

            foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(rectangleSearch, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
            {
                if (targetUnit != null && targetUnit != toUnit)
                {
                    SimpleDamage.ApplyDamageBasedOnTargetType(unit, targetUnit);
                    if (damageEffect != null)
                    {
                        damageEffect.ApplyDamageEffect(unit, targetUnit);
                    }
                }
            }
        }
    }
}
