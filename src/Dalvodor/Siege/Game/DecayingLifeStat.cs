using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // decaying life stat
    public class DecayingLifeStat : LifeStat {
        // the amount of millihealth removed per second
        public readonly long millihealthRemovedPerSecond;

        // constructor
        public DecayingLifeStat(UnitRule rule, UnitStats stats, int milliManaValue) : base(rule, stats, milliManaValue) {
            // The amount is in millihealth, so 1000 millihealth removed per second is one health
            // point per second.
            millihealthRemovedPerSecond = rule.Stats["millihealthRemovedPerSecond"][stats.level];
        }
    }
}
