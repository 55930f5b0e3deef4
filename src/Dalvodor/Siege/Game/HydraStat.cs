using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Titan stat for the hydra, with separate freeze and burn cones. No arguments are passed to
    /// the base class, so TitanStat's parameterless constructor runs.
    /// </summary>
    public class HydraStat : TitanStat {
        // the amount of millihealth regenerated per second
        public readonly long millihealthRegeneratedPerSecond;
        // the minimum cone range in which to freeze
        public readonly int freezeConeMinAngle;
        // the maximum cone range in which to freeze
        public readonly int freezeConeMaxAngle;
        // the duration of the freeze effect
        public readonly long freezeEffectDuration;
        // the amount of damage done by 1 hit against a regular target
        public readonly long freezeDamage;
        // the amount of damage done by 1 hit against a titan target
        public readonly long freezeDamageVsTitans;
        // the amount of damage done by 1 hit against buildings
        public readonly long freezeDamageVsBuildings;

        // the minimum cone range in which to burn
        public readonly int burnConeMinAngle;
        // the maximum cone range in which to burn
        public readonly int burnConeMaxAngle;
        // the duration of the burn effect
        public readonly long burnEffectDuration;
        // the duration between ticks of damage
        public readonly long burnTickDuration;
        // the total damage over 1 tick against a regular target
        public readonly long burnDamagePerTick;
        // the total damage over 1 tick against a titan target
        public readonly long burnDamagePerTickVsTitans;
        // the total damage over 1 tick against buildings
        public readonly long burnDamagePerTickVsBuildings;

        // the amount of damage done by 1 hit against a regular target
        public readonly long burnDamage;
        // the amount of damage done by 1 hit against a titan target
        public readonly long burnDamageVsTitans;
        // the amount of damage done by 1 hit against buildings
        public readonly long burnDamageVsBuildings;

        /// <summary>
        /// All seventeen keys must be present. None of these reads is guarded.
        /// </summary>
        public HydraStat(UnitRule rule, UnitStats stats) {
            // The rate is in millihealth, so 1000 per second restores one health point each
            // second.
            millihealthRegeneratedPerSecond = rule.Stats["millihealthRegeneratedPerSecond"][stats.level];
            // The freeze and burn cones have their own min and max angles, stored as ints.
            freezeConeMinAngle = rule.Stats["freezeConeMinAngle"][stats.level];
            freezeConeMaxAngle = rule.Stats["freezeConeMaxAngle"][stats.level];
            freezeEffectDuration = rule.Stats["freezeEffectDuration"][stats.level];
            freezeDamage = rule.Stats["freezeDamage"][stats.level];
            freezeDamageVsTitans = rule.Stats["freezeDamageVsTitans"][stats.level];
            freezeDamageVsBuildings = rule.Stats["freezeDamageVsBuildings"][stats.level];
            // The burn keys are read after all freeze keys, and the burn cone is separate from the
            // freeze cone.
            burnConeMinAngle = rule.Stats["burnConeMinAngle"][stats.level];
            burnConeMaxAngle = rule.Stats["burnConeMaxAngle"][stats.level];
            burnEffectDuration = rule.Stats["burnEffectDuration"][stats.level];
            // Per-tick burn damage is dealt once every burnTickDuration while the burn lasts.
            burnTickDuration = rule.Stats["burnTickDuration"][stats.level];
            burnDamagePerTick = rule.Stats["burnDamagePerTick"][stats.level];
            burnDamagePerTickVsTitans = rule.Stats["burnDamagePerTickVsTitans"][stats.level];
            burnDamagePerTickVsBuildings = rule.Stats["burnDamagePerTickVsBuildings"][stats.level];
            // Burn hit damage is separate from the per-tick burn values.
            burnDamage = rule.Stats["burnDamage"][stats.level];
            burnDamageVsTitans = rule.Stats["burnDamageVsTitans"][stats.level];
            burnDamageVsBuildings = rule.Stats["burnDamageVsBuildings"][stats.level];
        }
    }
}
