using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a explosion and knockback attack stat
    public class ExplosionDeathStat : DeathStat {
        // base damage
        public readonly long explosionDamage;
        // base damage for titans
        public readonly long explosionTitanDamage;
        // base damage for walls/towers/other buildings
        public readonly long explosionDamageVsBuilding;
        // the size of the explosion
        public readonly long explosionRadius;
        // the speed of the knockback
        public readonly int knockbackSpeed;
        // the duration of which they'll be knocked back
        public readonly int knockbackDuration;
        // whether the explosion can hit air units
        public readonly bool canTargetAir;
        // whether the explosion can hit buildings
        public readonly bool canTargetBuildings;
        // whether the explosion can hit titan units
        public readonly bool canTargetTitans;
        // whether the explosion is a spell or a splash damage (true = is a spell and therefore can be spell-immune)
        public readonly bool explosionIsSpell;

        // constructor
        public ExplosionDeathStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // These keys are required. Only explosionIsSpell below is optional.
            explosionDamage = rule.Stats["explosionDamage"][stats.level];
            explosionTitanDamage = rule.Stats["explosionTitanDamage"][stats.level];
            explosionDamageVsBuilding = rule.Stats["explosionDamageVsBuilding"][stats.level];
            explosionRadius = rule.Stats["explosionRadius"][stats.level];
            // The two knockback values are read as ints and have no wrapper in the modifier.
            knockbackSpeed = rule.Stats["knockbackSpeed"][stats.level];
            knockbackDuration = rule.Stats["knockbackDuration"][stats.level];
            // Any nonzero table value counts as true. These flags come from the shared
            // effectTargets keys, not explosion-specific ones.
            canTargetAir = (rule.Stats["effectTargetsAir"][stats.level] != 0);
            canTargetBuildings = (rule.Stats["effectTargetsBuildings"][stats.level] != 0);
            canTargetTitans = (rule.Stats["effectTargetsTitans"][stats.level] != 0);
            // If the key is missing, the explosion counts as a non-spell, so spell immunity does
            // not block it.
            if (rule.Stats.ContainsKey("explosionIsSpell")) {
                explosionIsSpell = (rule.Stats["explosionIsSpell"][stats.level] != 0);
            } else {
                explosionIsSpell = false;
            }
        }
    }
}
