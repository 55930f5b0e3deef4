using System;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Defines the facing implementation and uses the unit's own parameters
    /// to determine facing logic.
    /// </summary>
    public class SimpleFacing : IUnitFacing
    {
        /// <summary>
        /// Sets the unit settings needed to appropriately set the facing.
        /// </summary>
        /// <param name="unit"></param>
        public void Initialize(Unit unit)
        {
            // Turn speed is in thousandths of a degree per second, the same units DoFacing uses.
            unit.SetFacingParameters((int)unit.unitStatsModifier.facingStat.turnSpeed);
        }

        /// <summary>
        /// The meat of the calculation.  Based on the unit settings,
        /// applies calculations to set the units heading.
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="elapsedMilliseconds"></param>
        /// <param name="seekBehavior"></param>
        /// <param name="velocity"></param>
        public void DoFacing(Unit unit, long elapsedMilliseconds, GameUnit.SeekBehaviors seekBehavior,
            Vector2Fixed velocity)
        {
            if (unit.unitMovement.forceNoFacing)
                return;


            Vector2Fixed desiredHeading = Vector2Fixed.Zero;

            switch (seekBehavior)
            {
                case GameUnit.SeekBehaviors.None:
                    if (unit.unitMovement.MovementState == MovementState.Immobilized)
                        return;

                    if (unit.unitAttack.currentTarget != null)
                        desiredHeading = unit.unitAttack.currentTarget.Position - unit.Position;
                    else if (velocity != Vector2Fixed.Zero)
                        desiredHeading = velocity;
                    else
                        return; // bail early if the desired heading doesn't exist
                    break;
                case GameUnit.SeekBehaviors.Move:
                    return; //don't deal with facing updates when a unit is about to go into the move state
                case GameUnit.SeekBehaviors.SeekOther:
                    if (unit.unitMovement.MovementState == MovementState.Immobilized)
                        return;

                    desiredHeading = velocity;
                    // Slow movers (under 3500) that have a target face it instead of their tiny
                    // velocity, which would jitter.
                    if (velocity.Length < 3500 && unit.unitAttack.currentTarget != null)
                        desiredHeading = unit.unitAttack.currentTarget.Position - unit.Position;
                    break;
                case GameUnit.SeekBehaviors.SeekPoint:
                    if (unit.unitMovement.MovementState == MovementState.Immobilized)
                        return;

                    // forceFaceTarget wins over forceFaceSeekPoint; with no target, velocity is
                    // used.
                    if (unit.unitMovement.forceFaceTarget)
                    {
                        desiredHeading = velocity;
                        if (unit.unitAttack.currentTarget != null)
                            desiredHeading = unit.unitAttack.currentTarget.Position - unit.Position;
                    }
                    else if (unit.unitMovement.forceFaceSeekPoint)
                    {
                        desiredHeading = unit.GetSeekPoint() - unit.Position;
                    }
                    else
                    {
                        desiredHeading = velocity;
                    }

                    break;
                default:
                    return;
            }

            // Headings are thousandths of a degree, normalized to 0..360000.
            var heading = Vector2Fixed.Heading(unit.Position, unit.Position + desiredHeading);
            while (heading < 0) heading += 360000;

            // A zero desired heading has no direction, so rotation stays unchanged.
            if (desiredHeading == Vector2Fixed.Zero)
                return;

            long delta = heading - unit.Rotation;
            long absDelta = Math.Abs(delta);
            // Past 180 degrees the difference is wrapped to take the other way around; e.g.
            // heading 10000 and rotation 350000 give -340000, becoming 20000.
            if (absDelta > 180000)
            {
                delta = delta > 0 ? delta - 360000 : delta + 360000;
                absDelta = Math.Abs(delta);
            }

            // Differences of half a degree or less are ignored, so the unit doesn't jitter.
            var deadZone = 500;

            if (absDelta > deadZone)
            {
                var maxTurnSpeed = (int)unit.unitStatsModifier.facingStat.turnSpeed;
                // E.g. turnSpeed 180000 over a 50 ms tick allows 9000 (9 degrees).
                var maxTurnRate = maxTurnSpeed * elapsedMilliseconds / 1000; // rate at which unit may turn this frame

                if (delta > maxTurnRate)
                    delta = maxTurnRate;
                else if (delta < -maxTurnRate)
                    delta = -maxTurnRate;

                unit.Rotation += delta;

                // Rotation is wrapped back into 0..360000 after each step.
                if (unit.Rotation > 360000)
                    unit.Rotation = unit.Rotation - 360000;
                if (unit.Rotation < 0)
                    unit.Rotation = unit.Rotation + 360000;
            }
        }
    }
}
