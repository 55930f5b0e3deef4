/*
 * A single hook that receives the unit whose death must be handled.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public interface IUnitDeath
	{
		void HandleDeath( Unit unit );
	}

}
