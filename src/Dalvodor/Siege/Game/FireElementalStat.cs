using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Titan stat for the fire elemental, with all its values read from the rule table at the
    /// unit's level.
    /// </summary>
    public class FireElementalStat : TitanStat {
        // the duration the Lava Splash resides on the floor
        public readonly long lavaSplashLifetime;
        // the duration of the burn applied by the lava splash
        public readonly long lavaSplashBurnDuration;
        // the duration between burn ticks of the lava splash
        public readonly long lavaSplashBurnTickDuration;
        // the radius of the lava splash that lingers on the floor
        public readonly long lavaSplashRadius;
        // the duration until the elemental can stray from the wall to build up power again (to cast lava splashes)
        public readonly long empowerCooldown;
        //the maximum number the empower count can be at any given time
        public readonly int maximumEmpowerSteps;
        //the multiplier to the attack damage per power step
        public readonly long empowerMultiplier;
        //the duration of the erupt attack
        public readonly long eruptAttackDuration;
        //the duration until the projectile hits the target
        public readonly long eruptTimeTillDamage;

        /// <summary>
        /// No arguments are passed to the base class, so TitanStat's parameterless constructor
        /// runs.
        /// </summary>
        public FireElementalStat(UnitRule rule, UnitStats stats) {
            lavaSplashLifetime = rule.Stats["lavaSplashLifetime"][stats.level];
            lavaSplashBurnDuration = rule.Stats["lavaSplashBurnDuration"][stats.level];
            lavaSplashBurnTickDuration = rule.Stats["lavaSplashBurnTickDuration"][stats.level];
            lavaSplashRadius = rule.Stats["lavaSplashRadius"][stats.level];
            empowerCooldown = rule.Stats["empowerCooldown"][stats.level];
            // This is an int, and it caps the empower count.
            maximumEmpowerSteps = rule.Stats["maximumEmpowerSteps"][stats.level];
            // Damage is multiplied by this value for each empower step.
            empowerMultiplier = rule.Stats["empowerMultiplier"][stats.level];
            eruptAttackDuration = rule.Stats["eruptAttackDuration"][stats.level];
            // This is the delay from the start of the erupt attack until damage lands, so it
            // should not exceed eruptAttackDuration.
            eruptTimeTillDamage = rule.Stats["eruptTimeTillDamage"][stats.level];
        }
    }
}
