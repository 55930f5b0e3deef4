/*
 * Routes a fire elemental's hits by attack index. Index 0 starts a lava splash handler on the
 * target; any other index deals plain type-based damage. Damage effects passed to SetDamageEffect
 * are discarded.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class FireElementalDamage : IUnitDamage
    {
        public FireElementalDamage()
        {
        }

        public void Initialize(Unit unit)
        {
            
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            
        }

        public void ApplyDamage(int attackIndex, Unit fireElementalUnit, Unit targetUnit)
        {
            if(attackIndex == 0)
			{
                // A new handler is created and initialized on every index-0 hit; no reference is
                // kept here.
                var splashFrameHandler = new LavaSplashFrameHandler();
                splashFrameHandler.Initialize(fireElementalUnit, targetUnit);
            }
            else
			{
                SimpleDamage.ApplyDamageBasedOnTargetType(fireElementalUnit, targetUnit);
            }
        }
    }
}
