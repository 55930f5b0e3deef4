/*
 * Damage is handled by numbered slots: SetDamageEffect assigns an effect to an index, and
 * ApplyDamage takes an index, a source unit and a target unit.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public interface IUnitDamage
	{
		void Initialize( Unit unit );
		void SetDamageEffect( int damageIndex, IDamageEffect damageEffect);
		void ApplyDamage( int damageIndex, Unit unit, Unit toUnit );
	}
}
