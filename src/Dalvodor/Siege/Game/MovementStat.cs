/*
 * Reads a unit's movement values for its level and uses fixed defaults where the rule omits a key.
 * avoidancePriority, movementSpeed and stopMovementDuration are required; the other five fall back
 * as shown below.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class MovementStat
    {
        public readonly int avoidancePriority;

        public readonly int movementSpeed;

        public readonly int stopMovementDuration;

        public readonly int accelerationRate;

        public readonly int decelerationRate;

        public readonly int decelerationDistance;

        public readonly int overrideDecelDistance;

        public readonly int minimumMoveSpeed;

        public MovementStat(UnitRule rule, UnitStats stats)
        {
            avoidancePriority = rule.Stats["avoidancePriority"][stats.level];
            movementSpeed = rule.Stats["movementSpeed"][stats.level];
            stopMovementDuration = rule.Stats["stopMovementDuration"][stats.level];
            // Each optional key is checked with ContainsKey before its array is indexed.
            if (rule.Stats.ContainsKey("accelerationRate"))
            {
                accelerationRate = rule.Stats["accelerationRate"][stats.level];
            }
            else
            {
                // Defaults when the rule lacks the key: acceleration 1500, deceleration 2000,
                // deceleration distance 3000 and override distance 0.
                accelerationRate = 1500;
            }
            if (rule.Stats.ContainsKey("decelerationRate"))
            {
                decelerationRate = rule.Stats["decelerationRate"][stats.level];
            }
            else
            {
                decelerationRate = 2000;
            }
            if (rule.Stats.ContainsKey("decelerationDistance"))
            {
                decelerationDistance = rule.Stats["decelerationDistance"][stats.level];
            }
            else
            {
                decelerationDistance = 3000;
            }
            if (rule.Stats.ContainsKey("overrideDecelDistance"))
            {
                overrideDecelDistance = rule.Stats["overrideDecelDistance"][stats.level];
            }
            else
            {
                overrideDecelDistance = 0;
            }
            // An explicit minimumMoveSpeed wins. Otherwise the isTitan flag at this level picks
            // 600 when it is nonzero, and 300 when it is zero or the key is absent. For example, a
            // rule with isTitan = 1 and no minimumMoveSpeed gets 600.
            if (rule.Stats.ContainsKey("minimumMoveSpeed"))
            {
                minimumMoveSpeed = rule.Stats["minimumMoveSpeed"][stats.level];
            }
            else if (rule.Stats.ContainsKey("isTitan") && rule.Stats["isTitan"][stats.level] != 0)
            {
                minimumMoveSpeed = 600;
            }
            else
            {
                minimumMoveSpeed = 300;
            }
        }
    }
}
