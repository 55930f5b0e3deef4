using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // not much in here right now, default (subclass: explosion-death has death attack)
    public class DeathStat {
        /// <summary>
        /// Nothing is read here. Subclasses read their own keys.
        /// </summary>
        public DeathStat(UnitRule rule, UnitStats stats) {
        }
    }
}
