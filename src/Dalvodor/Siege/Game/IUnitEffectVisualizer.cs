/*
 * Visual side of one unit effect: initialized with a unit, updated with accumulated milliseconds,
 * ticked, and removed.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public interface IUnitEffectVisualizer
	{
		void Init( Unit unit );
		void RemoveEffect();
		void UpdateEffect( Unit unit, long accumulatedMilliseconds );
		void TickEffect();
	}
}
