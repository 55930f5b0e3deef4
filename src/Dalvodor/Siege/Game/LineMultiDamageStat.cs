using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a line multi damage stat
    public class LineMultiDamageStat : MultiDamageStat {
        // the length of the line
        public readonly long lineLength;
        // the width of the line
        public readonly long lineWidth;

        // constructor
        public LineMultiDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // This uses the same keys as LineDamageStat, read after the MultiDamageStat base
            // values.
            lineLength = rule.Stats["lineLength"][stats.level];
            lineWidth = rule.Stats["lineWidth"][stats.level];
        }
    }
}
