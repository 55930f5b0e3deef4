using System.Collections.Generic;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Damages every valid unit within splashRadius of the target's position but not the target
    /// itself, so a unit that blows itself up can pass itself as the target. Each unit hit also
    /// gets the damage effect set for the same damage index.
    /// </summary>
    public class SplashOnlyDamage : IUnitDamage
    {
        private Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();

        private OverlapCircle overlapCircle = new OverlapCircle();

        public SplashOnlyDamage()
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

            overlapCircle.centerPoint = toUnit.Position;
            overlapCircle.shapeRadius = unit.unitStatsModifier.damageStat.splashRadius;

            foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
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
