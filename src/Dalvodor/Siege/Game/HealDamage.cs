namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Heals the target by the healing values of a HealDamageStatModifier, chosen by target type
    /// (healDamage, healDamageVsBuilding or healDamageVsTitan). It is the first entry of a healer's
    /// damage chain, ahead of the plain damage.
    /// </summary>
    public class HealDamage : IUnitDamage
    {
        public HealDamage()
        {
        }

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
        }

        /// <summary>
        /// A target that is both building and titan is healed by the larger of the two special
        /// values.
        /// </summary>
        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            HealDamageStatModifier healStat = unit.unitStatsModifier.damageStat as HealDamageStatModifier;

            long healValue = healStat.healDamage;
            if (toUnit.unitStatsModifier.lifeStat.isBuilding && toUnit.unitStatsModifier.lifeStat.isTitan)
            {
                healValue = System.Math.Max((long)healStat.healDamageVsTitan, (long)healStat.healDamageVsBuilding);
            }
            else if (toUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                healValue = healStat.healDamageVsBuilding;
            }
            else if (toUnit.unitStatsModifier.lifeStat.isTitan)
            {
                healValue = healStat.healDamageVsTitan;
            }

            toUnit.unitLife.HealDamage(toUnit, healValue);
        }
    }
}
