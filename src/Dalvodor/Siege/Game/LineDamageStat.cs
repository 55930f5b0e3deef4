using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a line damage stat
    public class LineDamageStat : DamageStat {
        // the length of the line
        public readonly long lineLength;
        // the width of the line
        public readonly long lineWidth;

        // constructor
        public LineDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // Both line keys are required, along with the base damage keys.
            lineLength = rule.Stats["lineLength"][stats.level];
            lineWidth = rule.Stats["lineWidth"][stats.level];
        }
    }
}
