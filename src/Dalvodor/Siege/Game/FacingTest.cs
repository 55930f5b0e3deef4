/*
 * Turns and moves an object toward a target on the XZ plane, using fixed-point positions and
 * headings in thousandths of a degree (360000 is a full turn). Update only copies position and
 * rotation onto the transform. State changes only when outside code calls the three public
 * methods. CalculateDesiredRotation finds the next heading toward the target, limited per call.
 * TurnToDesiredRotation applies that heading. MoveForward steps straight toward the target, not
 * along the heading. CalculateDesiredRotation must run before TurnToDesiredRotation, or the turn
 * reuses whatever desiredRotation already held.
 */
using UnityEngine;
using Dalvodor.Lockstep;
using System;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class FacingTest : MonoBehaviour
    {
        public TestSpatialObject targetObject;
        public Transform desiredRotationIndicator;

        public Vector2Fixed position;
        public long rotation;
        public long maximumRotationPerUpdate;

        public int movementSpeed;

        public long desiredRotation;

        void Awake()
        {
            position = new Vector2Fixed(transform.position.x, transform.position.z);
        }

        void Update()
        {
            transform.position = position.ToVector3();
            transform.eulerAngles = new Vector3(0, rotation / 1000.0f, 0);
        }

        public void CalculateDesiredRotation()
        {
            if (null != targetObject)
            {
                desiredRotation = Vector2Fixed.Heading(position, targetObject.position);

                // Adds full turns until the heading is zero or above, e.g. -90000 becomes 270000.
                while (desiredRotation < 0)
                {
                    desiredRotation += 360000;
                }

                long rotationDifference = desiredRotation - rotation;
                long rotationDifferenceAbs = System.Math.Abs(rotationDifference);

                // Picks the shorter way round. With the target at 10000 and rotation at 350000,
                // the difference of -340000 becomes +20000.
                if (rotationDifferenceAbs > 180000)
                {
                    rotationDifference = rotationDifference > 0 ? rotationDifference - 360000 : rotationDifference + 360000;
                    rotationDifferenceAbs = System.Math.Abs(rotationDifference);
                }

                // Within half a degree, desiredRotation stays at the exact target heading, so the
                // turn snaps onto it without clamping.
                if (rotationDifferenceAbs > 500)
                {
                    if (rotationDifference > maximumRotationPerUpdate)
                    {
                        rotationDifference = maximumRotationPerUpdate;
                    }
                    else if (rotationDifference < -maximumRotationPerUpdate)
                    {
                        rotationDifference = -maximumRotationPerUpdate;
                    }

                    // Wraps the stepped heading back into range, e.g. 359000 plus 5000 gives
                    // 364000, then 4000.
                    desiredRotation = rotation + rotationDifference;

                    if (desiredRotation > 360000)
                    {
                        desiredRotation = desiredRotation - 360000;
                    }

                    if (desiredRotation < 0)
                    {
                        desiredRotation += 360000;
                    }
                }

                desiredRotationIndicator.eulerAngles = new Vector3(0, desiredRotation / 1000.0f, 0);
            }
        }

        public void TurnToDesiredRotation()
        {
            rotation = desiredRotation;
        }

        public void MoveForward()
        {
            // Needs targetObject to be set, since this method does not check it for null. The full
            // offset is capped, so when the target is within movementSpeed, the object lands
            // exactly on it.
            Vector2Fixed velocity = targetObject.position - position;

            velocity = Truncate(velocity, movementSpeed);

            position += velocity;
        }

        /// <summary>
        /// Returns v unchanged if its length is at most max. Otherwise returns the normalized
        /// direction scaled to max.
        /// </summary>
        Vector2Fixed Truncate(Vector2Fixed v, int max)
        {
            long len = v.Length;

            if (len > max)
            {
                return v.Normalized * (long)max;
            }
            else
            {
                return v;
            }
        }
    }
}
