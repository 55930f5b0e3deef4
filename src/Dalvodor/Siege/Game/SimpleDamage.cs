using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Deals the attacker's damage to the target alone, choosing the value by target type
    /// (damage, damageVsBuilding or damageVsTitan), then applies the damage effect set for the
    /// same damage index, if any.
    /// </summary>
    public class SimpleDamage : IUnitDamage
    {
        private Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();

        public SimpleDamage()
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
            ApplyDamageBasedOnTargetType(unit, toUnit);

            IDamageEffect damageEffect;
            if (damageEffects.TryGetValue(damageIndex, out damageEffect))
            {
                damageEffect.ApplyDamageEffect(unit, toUnit);
            }
        }

        public static void ApplyDamageBasedOnTargetType(Unit fromUnit, Unit toUnit)
        {
            // The attacker is recorded only for the duration of TakeDamage, so a kill is reported
            // to it.
            toUnit.currentAttacker = fromUnit;
            toUnit.unitLife.TakeDamage(toUnit, fromUnit.AdjustDamageDealt(DamageBasedOnTargetType(fromUnit, toUnit)));
            toUnit.currentAttacker = null;
        }

        /// <summary>
        /// The same damage, followed by a push along direction (see
        /// IUnitLife.TakeDamageAndKnockback).
        /// </summary>
        public static void ApplyDamageKnockbackBasedOnTargetType(Unit fromUnit, Unit toUnit, Vector2Fixed direction, int knockbackVelocity, int knockbackDuration)
        {
            toUnit.currentAttacker = fromUnit;
            toUnit.unitLife.TakeDamageAndKnockback(toUnit, fromUnit.AdjustDamageDealt(DamageBasedOnTargetType(fromUnit, toUnit)), direction, knockbackVelocity, knockbackDuration);
            toUnit.currentAttacker = null;
        }

        private static long DamageBasedOnTargetType(Unit fromUnit, Unit toUnit)
        {
            DamageStatModifier damageStat = fromUnit.unitStatsModifier.damageStat;
            return ByTargetType(toUnit, damageStat.damage, damageStat.damageVsBuilding, damageStat.damageVsTitan);
        }

        /// <summary>
        /// The value for the target's type; a target that is both building and titan takes the
        /// larger of the two special values.
        /// </summary>
        internal static long ByTargetType(Unit toUnit, long damage, long damageVsBuilding, long damageVsTitan)
        {
            if (toUnit.unitStatsModifier.lifeStat.isBuilding && toUnit.unitStatsModifier.lifeStat.isTitan)
            {
                return Math.Max(damageVsTitan, damageVsBuilding);
            }
            if (toUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                return damageVsBuilding;
            }
            if (toUnit.unitStatsModifier.lifeStat.isTitan)
            {
                return damageVsTitan;
            }
            return damage;
        }
    }
}
