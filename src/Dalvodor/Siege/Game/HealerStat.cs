using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Titan stat for the healer. No arguments are passed to the base class, so TitanStat's
    /// parameterless constructor runs.
    /// </summary>
    public class HealerStat : TitanStat {
        // the number of targets healed across the board
        public readonly int healTargetCount;
        // the point X of which the healer will retreat back to defend
        public readonly long retreatPointX;
        // the point Y of which the healer will retreat back to defend
        public readonly long retreatPointY;

        // constructor
        public HealerStat(UnitRule rule, UnitStats stats) {
            // This count is an int. The retreat point is read as two separate coordinates.
            this.healTargetCount = rule.Stats["healTargetCount"][stats.level];
            this.retreatPointX = rule.Stats["retreatPointX"][stats.level];
            this.retreatPointY = rule.Stats["retreatPointY"][stats.level];
        }
    }
}
