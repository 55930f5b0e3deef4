namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Chain of damage components: damage index i goes to the i-th component, for both ApplyDamage
    /// and SetDamageEffect. For example, with (SimpleDamage, SecondaryDamage) index 0 deals the
    /// plain damage and index 1 the secondary damage.
    /// </summary>
    public class MultipleDamage : IUnitDamage
    {
        private IUnitDamage[] damages;

        public MultipleDamage(params IUnitDamage[] damages)
        {
            this.damages = damages;
        }

        public void Initialize(Unit unit)
        {
            for (int i = 0; i < damages.Length; i++)
            {
                damages[i].Initialize(unit);
            }
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            damages[damageIndex].SetDamageEffect(damageIndex, damageEffect);
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            damages[damageIndex].ApplyDamage(damageIndex, unit, toUnit);
        }
    }
}
