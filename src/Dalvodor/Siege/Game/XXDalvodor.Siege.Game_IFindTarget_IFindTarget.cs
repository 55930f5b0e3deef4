/*
 * Finds a target for a unit by index, with a separate per-unit Initialize call.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public interface IFindTarget
	{
		Unit Find(Unit unit, int targetIndex);

		void Initialize(Unit unit);
	}
}
