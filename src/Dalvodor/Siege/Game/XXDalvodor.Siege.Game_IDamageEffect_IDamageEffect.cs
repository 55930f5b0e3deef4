/*
 * Applies a damage effect from one unit to another.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public interface IDamageEffect
	{
		void ApplyDamageEffect(Unit fromUnit, Unit toUnit);
	}
}
