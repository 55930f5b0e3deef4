/*
 * Derives a unit's radius and its object and avoidance flag bits from its rule and side.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class SpatialStat
    {
        public readonly long unitRadius;

        public readonly int unitObjectFlags;

        public readonly int avoidanceSearchFlags;

        public SpatialStat(UnitRule rule, UnitStats stats)
        {
            unitRadius = rule.Stats["radius"][stats.level];
            // Layer bit: 8 if the unit is flying, else 4; isWisp replaces either with 16.
            avoidanceSearchFlags = ((rule.Stats["isFlying"][stats.level] != 0) ? 8 : 4);
            if (rule.Stats.ContainsKey("isWisp") && rule.Stats["isWisp"][stats.level] != 0)
            {
                avoidanceSearchFlags = 16;
            }
            // Player 0 adds side bit 1 and any other player adds bit 2; for example, a flying unit
            // of player 1 gets 8|2 = 10.
            unitObjectFlags = ((stats.playerIndex != 0) ? (avoidanceSearchFlags | 2) : (avoidanceSearchFlags | 1));
            if (rule.Stats.ContainsKey("isNotTargetable") && rule.Stats["isNotTargetable"][stats.level] != 0)
            {
                // -4 clears the two side bits, so an untargetable flying unit keeps only 8.
                unitObjectFlags &= -4;
            }
        }
    }
}
