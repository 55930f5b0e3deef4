/*
 * Moves a walking unit through a state machine of Idle, following attack orders, forced movement
 * and immobilized. ApproachTarget, ApproachPosition, Stop, SetImmobilized and CancelImmobilized
 * only set DesiredMovementState, and ApplyDesiredMovement later commits the change; ForceMovement
 * instead switches both states at once. Move runs each tick for the committed state. While
 * following orders it ramps speed toward a target; under forced movement it sums queued vectors
 * until their durations run out, then drops back to Idle and resumes the stored approach target if
 * that target is still alive.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public class WalkMovement : IUnitMovement
	{
		public MovementState MovementState { get; private set; }
		public MovementState DesiredMovementState { get; private set; }

		public int currentSpeed { get; private set; }
		public int targetSpeed { get; set; }

		public bool overrideDeceleration { get; set; }
		public bool forceFaceTarget { get; set; }
		public bool forceFaceSeekPoint { get; set; }
		public bool forceNoFacing { get; set; }

		public bool unitSelfControlled
        {
			get
            {
				return this.forcedMovements.Count == 0;
            }
        }

		public bool unitMoving
        {
			get
            {
				return this.MovementState == MovementState.FollowingAttackOrders;
            }
        }

		public void Initialize(Unit unit)
        {
			unit.SetAvoidancePriority((int)unit.unitStatsModifier.movementStat.avoidancePriority);
			unit.MaxVelocityFixed = (int)unit.unitStatsModifier.movementStat.movementSpeed;
		}

		public void ApplyDesiredMovement(Unit unit)
        {
			// When the desired state is already committed nothing happens, not even the stop timer
			// reset.
			if(this.MovementState == this.DesiredMovementState)
            {
				return;
            }
			// Every transition restarts the stop timer that Stop checks.
			this.startStopDuration = 0;
			switch (this.DesiredMovementState)
			{
				case MovementState.Idle:
					// If is not prioritized, deprioritize ourselves
					if ((int)unit.unitStatsModifier.movementStat.avoidancePriority > 0)
					{
						unit.SetAvoidancePriority((int)unit.unitStatsModifier.movementStat.avoidancePriority - 1);
					}
					unit.StopSeeking();
					unit.Velocity = Vector2Fixed.Zero;
					MovementState = MovementState.Idle;
					break;
				case MovementState.FollowingAttackOrders:
					// If it was prioritized, continue being prioritized
					unit.SetAvoidancePriority((int)unit.unitStatsModifier.movementStat.avoidancePriority);
					MovementState = MovementState.FollowingAttackOrders;
					break;
				case MovementState.ForcedMovement:
					// Forced movement gets avoidance priority 1 and a velocity equal to the sum of
					// all queued vectors, with the top speed set to its length so the sum is not
					// capped.
					unit.SetAvoidancePriority(1);
					unit.SetMove();
					MovementState = MovementState.ForcedMovement;
					unit.Velocity = Vector2Fixed.Zero;
					for(int i = 0; i < this.forcedMovements.Count; i++)
                    {
						unit.Velocity += this.forcedMovements[i].movementVector;
                    }
					unit.MaxVelocityFixed = (int)unit.Velocity.Length;
					break;
				case MovementState.Immobilized:
					unit.MaxVelocityFixed = 0;
					unit.StopSeeking();
					MovementState = MovementState.Immobilized;
					break;
			}
		}

		public void Move(Unit unit, long elapsedMilliseconds)
        {
			// The stop timer runs only between the Stop call that starts a stop and the one that
			// finishes it.
			if(this.stopping)
            {
				this.startStopDuration += elapsedMilliseconds;
            }
			// The cap uses the speed as it stood before this tick's UpdateCurrentSpeed; the forced
			// and immobilized branches overwrite it.
			unit.MaxVelocityFixed = (int)((long)this.currentSpeed).Clamp(0, unit.unitStatsModifier.movementStat.movementSpeed);
			switch (this.MovementState)
			{
				case MovementState.Idle:
					IUnitMovementVisualizer idleVisualizer = unit.unitVisualizer as IUnitMovementVisualizer;
					idleVisualizer.AnimateIdle();
					break;
				case MovementState.FollowingAttackOrders:

					this.UpdateCurrentSpeed(unit, elapsedMilliseconds);
					IUnitMovementVisualizer movementVisualizer = unit.unitVisualizer as IUnitMovementVisualizer;
					if(this.currentSpeed <= 0)
                    {
						movementVisualizer.AnimateIdle();
					} else
                    {
						movementVisualizer.AnimateRun();
					}

					break;
				case MovementState.ForcedMovement:
					// Forced movement drops any walking speed, so walking restarts from zero
					// afterwards.
					this.currentSpeed = 0;
					this.targetSpeed = 0;
					unit.Velocity = Vector2Fixed.Zero;
					for(int i = 0; i < this.forcedMovements.Count; i++)
                    {
						unit.Velocity += this.forcedMovements[i].movementVector;
						// A movement still adds its vector on the tick it expires, and RemoveAt
						// with i-- keeps the next entry from being skipped. With durations 100 and
						// 30 and a 50 ms tick, only the first remains, at 50.
						this.forcedMovements[i].remainingDuration -= elapsedMilliseconds;
						if(this.forcedMovements[i].remainingDuration <= 0)
                        {
							this.forcedMovements.RemoveAt(i);
							i--;
                        }
                    }
					unit.MaxVelocityFixed = (int)unit.Velocity.Length;
					IUnitMovementVisualizer forceMovementVisualizer = unit.unitVisualizer as IUnitMovementVisualizer;
					forceMovementVisualizer.AnimateRun();
					// With the queue empty the unit returns to Idle, unless an immobilize is
					// pending; in that case the state stays forced until ApplyDesiredMovement
					// commits it.
					if ((this.forcedMovements.Count == 0) && (this.DesiredMovementState != MovementState.Immobilized))
					{
						this.MovementState = MovementState.Idle;
						this.DesiredMovementState = MovementState.Idle;
						unit.SetAvoidancePriority((int)unit.unitStatsModifier.movementStat.avoidancePriority);
						IUnitMovementVisualizer endMoveMovementvisualizer = unit.unitVisualizer as IUnitMovementVisualizer;
						// Only a target stored by ApproachTarget is resumed; a point given to
						// ApproachPosition is not kept.
						if ((currentApproachTarget == null) || (!currentApproachTarget.Alive))
						{
							unit.StopSeeking();
							endMoveMovementvisualizer.AnimateIdle();
						}
						else
						{
							this.ApproachTarget(unit, this.currentApproachTarget);
						}

					}
					break;
				case MovementState.Immobilized:
					unit.MaxVelocityFixed = 0;
					break;
			}
		}

		public void SetCurrentSpeed(Unit unit, int speed)
        {
			this.currentSpeed = speed;
			this.targetSpeed = speed;
        }

		private void UpdateCurrentSpeed(Unit unit, long elapsedMilliseconds)
        {
			// minSpeed is a per-mille share of movementSpeed: 2000 at 250 gives 500.
			int minSpeed = (int)((long)unit.unitStatsModifier.movementStat.movementSpeed * (long)unit.unitStatsModifier.movementStat.minimumMoveSpeed / 1000);
			if(unit.SeekBehavior == GameUnit.SeekBehaviors.SeekOther || unit.SeekBehavior == GameUnit.SeekBehaviors.SeekPoint)
            {
				// Deceleration starts decelerationDistance out from a point, or that plus
				// attackRange from a target unit, unless a positive overrideDecelDistance replaces
				// both.
				int dist = (int)unit.unitStatsModifier.movementStat.decelerationDistance;
				// allow target range to be lower than decelerationDistance
				if (unit.SeekBehavior == GameUnit.SeekBehaviors.SeekOther)
				{
					dist += (int)unit.unitStatsModifier.attackStat.attackRange;
				}
				if((int)unit.unitStatsModifier.movementStat.overrideDecelDistance > 0)
                {
					dist = (int)unit.unitStatsModifier.movementStat.overrideDecelDistance;
                }
				// Inside that distance the target speed drops to minSpeed, unless
				// overrideDeceleration keeps the unit at full speed.
				if (unit.distToDestination <= dist && !this.overrideDeceleration)
				{
					this.targetSpeed = minSpeed;
				}
				else
				{
					this.targetSpeed = (int)unit.unitStatsModifier.movementStat.movementSpeed;
				}
			}

			// Is the unit we are trying to attack retreating? If so, move faster than it
			if(unit.unitAttack.currentTarget != null)
            {
				if(unit.unitAttack.currentTarget.unitAttack.retreating)
                {
					this.targetSpeed = (int)unit.unitStatsModifier.movementStat.movementSpeed;
                }
            }

			if (this.currentSpeed < this.targetSpeed)
			{
				// accelSpeed is per second: movementSpeed 2000 at rate 500 gives 1000, so a 50 ms
				// tick adds 50.
				int accelSpeed = (int)((long)unit.unitStatsModifier.movementStat.movementSpeed * (long)unit.unitStatsModifier.movementStat.accelerationRate / 1000);
				// The gain scales with elapsed milliseconds, so longer ticks accelerate more per
				// tick.
				this.currentSpeed += (int)((long)accelSpeed * elapsedMilliseconds / 1000);
				if (this.currentSpeed > this.targetSpeed)
				{
					this.currentSpeed = (int)IntExtensions.Max(minSpeed, this.currentSpeed);
				}
			}
			else if (this.currentSpeed > this.targetSpeed)
			{
				// Deceleration uses the same per-second scaling and stops exactly at targetSpeed.
				int decelSpeed = (int)((long)unit.unitStatsModifier.movementStat.movementSpeed * (long)unit.unitStatsModifier.movementStat.decelerationRate / 1000);
				this.currentSpeed -= (int)((long)decelSpeed * elapsedMilliseconds / 1000);
				if (this.currentSpeed < this.targetSpeed)
				{
					this.currentSpeed = this.targetSpeed;
				}
			}
		}

		/// <summary>
		/// Refused while forced or immobilized, whether committed or pending. The target is kept
		/// for resuming after forced movement, and the state change waits for ApplyDesiredMovement.
		/// </summary>
		public bool ApproachTarget(Unit self, Unit target)
		{
			// Cannot seek if being forced to do anything
			if (this.MovementState == MovementState.ForcedMovement ||
				this.MovementState == MovementState.Immobilized ||
				DesiredMovementState == MovementState.ForcedMovement ||
				DesiredMovementState == MovementState.Immobilized)
			{
				return false;
			}
			this.currentApproachTarget = target;
			this.DesiredMovementState = MovementState.FollowingAttackOrders;
			self.SetSeekOther(target, 100);
			return true;
		}

		public bool ApproachPosition(Unit self, Vector2Fixed position)
		{

			// Cannot seek if being forced to do anything
			if (this.MovementState == MovementState.ForcedMovement ||
				this.MovementState == MovementState.Immobilized ||
				DesiredMovementState == MovementState.ForcedMovement ||
				DesiredMovementState == MovementState.Immobilized)
			{
				return false;
			}
			this.DesiredMovementState = MovementState.FollowingAttackOrders;
			self.SetSeekPoint(position, 0);
			return true;
		}

		/// <summary>
		/// Meant to be called repeatedly. It stops at once when there is no approach target or the
		/// unit is already idle; otherwise the first call starts the timer and calls return false
		/// until Move has accumulated stopMovementDuration. With 300 and 100 ms ticks, the call
		/// after the third tick returns true.
		/// </summary>
		public bool Stop(Unit self)
        {
			// Cannot stop if being forced to do anything
			if (this.MovementState == MovementState.ForcedMovement ||
				this.MovementState == MovementState.Immobilized ||
				DesiredMovementState == MovementState.ForcedMovement ||
				DesiredMovementState == MovementState.Immobilized)
			{
				return false;
			}
			if (this.currentApproachTarget == null ||
				this.MovementState == MovementState.Idle ||
				this.startStopDuration >= self.unitStatsModifier.movementStat.stopMovementDuration)
            {
				this.stopping = false;
				this.DesiredMovementState = MovementState.Idle;
				return true;
            }
			if(!this.stopping)
            {
				this.stopping = true;
				this.startStopDuration = 0;
            }
			return false;
        }

		/// <summary>
		/// Interrupts attacks by default.
		/// </summary>
		public void ForceMovement(Unit unit, long movementDuration, Vector2Fixed movementVector)
        {
			this.ForceMovement(unit, movementDuration, movementVector, true);
        }

		public void ForceMovement(Unit unit, long movementDuration, Vector2Fixed movementVector, bool interruptAttacks)
        {
			// Dead units, units without avoidance and immobilized units, including a pending
			// immobilize, ignore the push.
			if(!unit.doAvoidance || !unit.Alive)
            {
				return;
            }
			if(this.MovementState == MovementState.Immobilized || 
				this.DesiredMovementState == MovementState.Immobilized)
            {
				return;
            }
			ForcedMovementParameters forcedMovementParameter = new ForcedMovementParameters()
			{
				remainingDuration = movementDuration,
				movementVector = movementVector,
			};
			// Pushes stack: each call adds an entry whose vector is summed with the others for its
			// own duration.
			this.forcedMovements.Add(forcedMovementParameter);
			this.DesiredMovementState = MovementState.ForcedMovement;
			this.MovementState = MovementState.ForcedMovement;
			unit.SetAvoidancePriority(1);
			unit.SetMove();

			if(interruptAttacks)
            {
				unit.unitAttack.InterruptAttacks(unit);
            }
			unit.unitVisualizer.HandleForcedMovement(movementDuration);
		}

		/// <summary>
		/// Takes effect at the next ApplyDesiredMovement, but already blocks new forced movement,
		/// approaches and stops.
		/// </summary>
		public void SetImmobilized(Unit unit)
        {
			this.DesiredMovementState = MovementState.Immobilized;
        }

		/// <summary>
		/// Only clears an immobilize; the unit returns to Idle once ApplyDesiredMovement runs.
		/// </summary>
		public void CancelImmobilized(Unit unit)
        {
			if(this.MovementState == MovementState.Immobilized ||
				this.DesiredMovementState == MovementState.Immobilized)
            {
				this.DesiredMovementState = MovementState.Idle;
            }
        }

		private class ForcedMovementParameters
        {
			public long remainingDuration;
			public Vector2Fixed movementVector;
        }

		/// <summary>
		/// The last unit passed to ApproachTarget, resumed when forced movement ends.
		/// </summary>
		private Unit currentApproachTarget;
		/// <summary>
		/// stopping and startStopDuration carry a pending Stop across ticks.
		/// </summary>
		private bool stopping;
		private long startStopDuration;

		private List<ForcedMovementParameters> forcedMovements = new List<ForcedMovementParameters>();
	}
}
