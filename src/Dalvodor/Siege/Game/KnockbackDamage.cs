namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Damage effect that pushes the unit hit straight away from the attacker with the attacker's
    /// KnockbackStat. Buildings and titans are never pushed.
    /// </summary>
    public class KnockbackDamage : IDamageEffect
    {
        public KnockbackDamage()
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

            KnockbackStat knockbackStat = fromUnit.unitStatsModifier.unitStats.knockbackStat;
            toUnit.unitMovement.ForceMovement(toUnit, knockbackStat.knockbackDuration, (toUnit.Position - fromUnit.Position).Normalized * knockbackStat.knockbackVelocity);
        }
    }
}
