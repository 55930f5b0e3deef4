using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // search the minimum range radius to find targets
    public class MinRangeSearchStat : TargetSearchStat {
        /// <summary>
        /// This is the lower bound of the search range, read alongside the base search values.
        /// </summary>
        public readonly long minimumSearchRadius;

        // constructor
        public MinRangeSearchStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // The key is required and is read after the base search values.
            minimumSearchRadius = rule.Stats["minimumSearchRadius"][stats.level];
        }
    }
}
