/*
 * Facing contract: after Initialize, DoFacing receives the unit, elapsed milliseconds, its seek
 * behavior and a fixed-point velocity.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public interface IUnitFacing
	{
		/// <param name="unit">Unit.</param>
		void Initialize( Unit unit );
		void DoFacing( Unit unit, long elapsedMilliseconds,
			Dalvodor.Lockstep.Unit.GameUnit.SeekBehaviors seekBehavior, Vector2Fixed velocity );
	}
}
