using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Titan stat for the mana troll. No arguments are passed to the base class, so TitanStat's
    /// parameterless constructor runs.
    /// </summary>
    public class ManaTrollStat : TitanStat {
        // the duration until the normal mana storm can be cast again
        public readonly long stormCooldownDuration;
        // the duration until the full mana storm does its damage (after storm starts logistically)
        public readonly long stormDamageDuration;
        // the total duration of the mana storm from start till the end
        public readonly long stormTotalDuration;
        // the radius of the mana storm when it starts logistically
        public readonly long stormStartRadius;
        // the amount the storm grows per tick
        public readonly long stormRadiusPerTick;
        // the extra padding of the storm radius, making the storm initially bigger than the radius
        public readonly long stormRadiusPadding;
        // the duration between storm ticks - making it grow and cause damage per tick
        public readonly long stormTickDuration;
        // the radius of the mana patches
        public readonly long manaPatchRadius;
        // the duration the mana patches last on the floor
        public readonly long manaPatchDuration;
        // the amount of ticks between applying the bad effects of the mana patches
        public readonly long manaPatchTickDuration;
        // the amount of time a unit slows down for when touching the mana patches
        public readonly long manaPatchSlowDuration;
        // the amount of percent the unit's movement is reduced by, ex: 50%
        public readonly long manaPatchMoveSpeedDecrease;
        // the amount of mana patches that appear on the field during the mana storm
        public readonly int manaPatchCount;
        // the duration until the crystalize attack can happen
        public readonly long crystallizeCooldownDuration;
        // the warmup before the actual animation that goes off
        public readonly long crystallizeWarmupDuration;
        // the duration of the actual crystalize attack animation
        public readonly long crystallizeAttackDuration;
        // the duration of the crystalize effect
        public readonly long crystallizeEffectDuration;
        // the minimum mana a target must be worth in order to be crystallized
        public readonly int crystallizeMinManaValue;

        // the percent of damage taken less while in the mana storm
        public int damageTakenMultiplierDecrease;
        // the percent of damage taken from buildings less while in the mana storm
        public int damageTakenByBuildingsMultiplierDecrease;
        // the percent of damage taken from titans less while in the mana storm
        public int damageTakenByTitansMultiplierDecrease;

        /// <summary>
        /// All twenty-one keys must be present. None of these reads is guarded.
        /// </summary>
        public ManaTrollStat(UnitRule rule, UnitStats stats) {
            stormCooldownDuration = rule.Stats["stormCooldownDuration"][stats.level];
            stormDamageDuration = rule.Stats["stormDamageDuration"][stats.level];
            stormTotalDuration = rule.Stats["stormTotalDuration"][stats.level];
            stormStartRadius = rule.Stats["stormStartRadius"][stats.level];
            // The storm radius per tick is added to the start radius on each tick.
            stormRadiusPerTick = rule.Stats["stormRadiusPerTick"][stats.level];
            stormRadiusPadding = rule.Stats["stormRadiusPadding"][stats.level];
            // The storm grows once per stormTickDuration.
            stormTickDuration = rule.Stats["stormTickDuration"][stats.level];
            manaPatchRadius = rule.Stats["manaPatchRadius"][stats.level];
            manaPatchDuration = rule.Stats["manaPatchDuration"][stats.level];
            manaPatchTickDuration = rule.Stats["manaPatchTickDuration"][stats.level];
            manaPatchSlowDuration = rule.Stats["manaPatchSlowDuration"][stats.level];
            // This is a percentage, so 50 means movement is halved.
            manaPatchMoveSpeedDecrease = rule.Stats["manaPatchMoveSpeedDecrease"][stats.level];
            // These two are ints, and this one caps the number of mana patches.
            manaPatchCount = rule.Stats["manaPatchCount"][stats.level];
            crystallizeCooldownDuration = rule.Stats["crystallizeCooldownDuration"][stats.level];
            crystallizeWarmupDuration = rule.Stats["crystallizeWarmupDuration"][stats.level];
            crystallizeAttackDuration = rule.Stats["crystallizeAttackDuration"][stats.level];
            crystallizeEffectDuration = rule.Stats["crystallizeEffectDuration"][stats.level];
            // This is an int threshold compared against a target's mana worth.
            crystallizeMinManaValue = rule.Stats["crystallizeMinManaValue"][stats.level];

            // These three fields are not readonly, unlike the others, so they can be changed after
            // construction.
            damageTakenMultiplierDecrease = rule.Stats["damageTakenMultiplierDecrease"][stats.level];
            damageTakenByBuildingsMultiplierDecrease = rule.Stats["damageTakenByBuildingsMultiplierDecrease"][stats.level];
            damageTakenByTitansMultiplierDecrease = rule.Stats["damageTakenByTitansMultiplierDecrease"][stats.level];
        }
    }
}
