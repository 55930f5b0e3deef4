/*
 * Adds heal amounts for normal, building and titan targets to the base damage figures, reading
 * them for the unit's level after DamageStat's constructor has loaded its own keys.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a heal damage stat
    public class HealDamageStat : DamageStat {
        // the heal amount
        public readonly long healDamage;
        public readonly long healDamageVsBuilding;
        public readonly long healDamageVsTitan;

        // constructor
        public HealDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            healDamage = rule.Stats["healDamage"][stats.level];
            healDamageVsBuilding = rule.Stats["healDamageVsBuilding"][stats.level];
            healDamageVsTitan = rule.Stats["healDamageVsTitan"][stats.level];
        }
    }
}
