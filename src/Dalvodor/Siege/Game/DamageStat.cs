/*
 * Holds a unit's base damage figures for its level, read once from the rule's stat table;
 * DamageStatModifier and the damage subclasses build on these fields.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // damage stat, for generality, can be shared between objects (ranges, enemies)
    public class DamageStat {
        public readonly long damage;
        public readonly long damageVsBuilding;
        public readonly long damageVsTitan;
        public readonly long splashRadius;

        // constructor
        public DamageStat(UnitRule rule, UnitStats stats) {
            // Every key is required, and stats.level selects the entry.
            damage = rule.Stats["damage"][stats.level];
            damageVsBuilding = rule.Stats["damageVsBuilding"][stats.level];
            damageVsTitan = rule.Stats["damageVsTitan"][stats.level];
            splashRadius = rule.Stats["splashRadius"][stats.level];
        }
    }
}
