/*
 * Movement contract for one unit. It exposes current and desired MovementState and whether the
 * unit is self-controlled or moving. It offers calls to approach a target or a point, stop, force
 * movement for a duration along a vector, set speed, and immobilize or release the unit.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public interface IUnitMovement
	{
		MovementState MovementState{ get; }
		MovementState DesiredMovementState{ get; }
		bool unitSelfControlled{ get; }
		bool unitMoving { get; }

		/// <summary>
		/// These settable flags let callers override deceleration and choose facing the target,
		/// facing the seek point, or no facing at all.
		/// </summary>
		bool overrideDeceleration { get; set; }

		bool forceFaceTarget{ get; set; }
		bool forceFaceSeekPoint { get; set; }
		bool forceNoFacing { get; set; }


		/// <param name="unit">Unit.</param>
		void Initialize( Unit unit );

		/// <summary>
		/// Based on current attack speed and seek point
		/// Update self.Speed and self.Acceleration only
		/// </summary>
		void ApplyDesiredMovement( Unit unit );

		void Move( Unit unit, long elapsedMilliseconds );

		bool ApproachTarget( Unit self, Unit target );
		bool ApproachPosition( Unit self, Vector2Fixed position );
		bool Stop( Unit self );
		void ForceMovement( Unit unit, long movementDuration, Vector2Fixed movementVector );

		void SetCurrentSpeed( Unit unit, int speed );

		void SetImmobilized( Unit unit );
		void CancelImmobilized( Unit unit );
	}
}
