/*
 * Implements unit movement for units that never move. It always reports Idle and not moving,
 * treats the unit as self-controlled, and turns every movement request, forced movement, speed
 * change and immobilize call into a no-op.
 */
using Dalvodor.Lockstep.Math;


namespace Dalvodor.Siege.Game
{
	public class NoMovement : IUnitMovement
	{

		public MovementState MovementState
		{
			get
			{
				return MovementState.Idle;
			}
		}

		public MovementState DesiredMovementState
		{
			get
			{
				return MovementState.Idle;
			}
		}

		public bool unitSelfControlled
		{
			get
			{
				return true;
			}
		}

		public bool unitMoving
		{
			get
			{
				return false;
			}
		}

		public bool overrideDeceleration { get; set; }

		public bool forceFaceTarget { get; set; }
		public bool forceFaceSeekPoint { get; set; }
		public bool forceNoFacing { get; set; }

		/// <summary>
		/// Zeroes the unit's avoidance priority, top speed and velocity once, since Move never
		/// touches them afterwards.
		/// </summary>
		public void Initialize(Unit unit)
        {
			unit.SetAvoidancePriority(0);
			unit.MaxVelocityFixed = 0;
			unit.Velocity = Vector2Fixed.Zero;
		}

		// Do nothing here
		public void ApplyDesiredMovement(Unit unit)
        {
        }

		// Do nothing here
		public void Move(Unit unit, long elapsedMilliseconds)
        {
		}

		/// <summary>
		/// Returning false tells callers the approach did not start.
		/// </summary>
		public bool ApproachTarget(Unit self, Unit target)
		{
			// Do not do anything
			return false;
		}

		public bool ApproachPosition(Unit self, Vector2Fixed position)
        {
			// Do not do anything
			return false;
        }

		public bool Stop(Unit self)
        {
			// return true so moving other units aren't hindered
			return true;
        }

		/// <summary>
		/// Knockback and other pushes are dropped, so such units cannot be displaced.
		/// </summary>
		public void ForceMovement(Unit unit, long movementDuration, Vector2Fixed movementVector)
        {
			// do nothing
        }

		public void SetCurrentSpeed(Unit unit, int speed)
		{
			// do nothing
		}

		public void SetImmobilized(Unit unit)
        {
			// do nothing
		}

		public void CancelImmobilized(Unit unit)
        {
			// do nothing
        }
	}
}
