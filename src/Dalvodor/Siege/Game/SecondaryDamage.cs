/*
 * Deals secondary damage chosen by the target's type, then runs whatever damage effect is stored
 * for the damage index. ApplyDamage is the entry point for a damage chain, and the static helpers
 * let other code deal the same damage directly, with or without knockback.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Deals the secondary damage values of a MultiDamageStatModifier (secondaryDamage,
    /// secondaryDamageVsBuilding, secondaryDamageVsTitan) to the target, then applies the damage
    /// effect set for the same damage index, if any. Used as a later entry of a MultipleDamage.
    /// </summary>
    public class SecondaryDamage : IUnitDamage
    {
        private Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();

        public SecondaryDamage()
        {
        }

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            // A later call for the same index replaces the stored effect rather than adding a
            // second one.
            damageEffects[damageIndex] = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            // The damage amount never depends on damageIndex, which only selects the effect. An
            // index with no stored effect deals damage alone.
            ApplySecondaryDamageBasedOnTargetType(unit, toUnit);

            IDamageEffect damageEffect;
            if (damageEffects.TryGetValue(damageIndex, out damageEffect))
            {
                damageEffect.ApplyDamageEffect(unit, toUnit);
            }
        }

        public static void ApplySecondaryDamageBasedOnTargetType(Unit fromUnit, Unit toUnit)
        {
            toUnit.currentAttacker = fromUnit;
            toUnit.unitLife.TakeDamage(toUnit, fromUnit.AdjustDamageDealt(SecondaryDamageBasedOnTargetType(fromUnit, toUnit)));
            toUnit.currentAttacker = null;
        }

        public static void ApplySecondaryDamageKnockbackBasedOnTargetType(Unit fromUnit, Unit toUnit, Vector2Fixed direction, long knockbackVelocity, long knockbackDuration)
        {
            toUnit.currentAttacker = fromUnit;
            // Velocity and duration arrive as long but are narrowed to int by a plain cast.
            toUnit.unitLife.TakeDamageAndKnockback(toUnit, fromUnit.AdjustDamageDealt(SecondaryDamageBasedOnTargetType(fromUnit, toUnit)), direction, (int)knockbackVelocity, (int)knockbackDuration);
            toUnit.currentAttacker = null;
        }

        private static long SecondaryDamageBasedOnTargetType(Unit fromUnit, Unit toUnit)
        {
            // The source unit's damage stat must be a MultiDamageStatModifier, or the as-cast
            // gives null and the next line throws.
            MultiDamageStatModifier damageStat = fromUnit.unitStatsModifier.damageStat as MultiDamageStatModifier;
            return SimpleDamage.ByTargetType(toUnit, damageStat.secondaryDamage, damageStat.secondaryDamageVsBuilding, damageStat.secondaryDamageVsTitan);
        }
    }
}
