/*
 * Wraps each of MovementStat's eight values in its own IntModifier built from that value; the
 * MovementStat object itself is not kept.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class MovementStatModifier
    {
        public IntModifier avoidancePriority;

        public IntModifier movementSpeed;

        public IntModifier stopMovementDuration;

        public IntModifier accelerationRate;

        public IntModifier decelerationRate;

        public IntModifier decelerationDistance;

        public IntModifier overrideDecelDistance;

        public IntModifier minimumMoveSpeed;

        /// <summary>
        /// Needs a fully built MovementStat, because every field is read here, including the
        /// defaults MovementStat filled in.
        /// </summary>
        public MovementStatModifier(MovementStat stat)
        {
            avoidancePriority = new IntModifier(stat.avoidancePriority);
            movementSpeed = new IntModifier(stat.movementSpeed);
            stopMovementDuration = new IntModifier(stat.stopMovementDuration);
            accelerationRate = new IntModifier(stat.accelerationRate);
            decelerationRate = new IntModifier(stat.decelerationRate);
            decelerationDistance = new IntModifier(stat.decelerationDistance);
            overrideDecelDistance = new IntModifier(stat.overrideDecelDistance);
            minimumMoveSpeed = new IntModifier(stat.minimumMoveSpeed);
        }
    }
}
