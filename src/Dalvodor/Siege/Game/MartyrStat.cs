using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Titan stat for the martyr. No arguments are passed to the base class, so TitanStat's
    /// parameterless constructor runs.
    /// </summary>
    public class MartyrStat : TitanStat {
        // the duration until the normal heal can be cast again
        public readonly long healCooldownDuration;
        // the duration from heal start to finish
        public readonly long healTotalDuration;
        /// <summary>
        /// This is the radius of the heal.
        /// </summary>
        public readonly long healRadius;
        // the amount of damage turned into healing
        public readonly long healMultiplier;
        // the max amount of total health we can we heal per heal
        public readonly long maxMillihealthHealed;
        // the duration of the natural cinematic animation that plays off
        public readonly long healWindupDuration;
        // the time after winding up the cinematic until the beaming damage starts to happen and health gets turned into healing
        public readonly long healDamageWindupDuration;

        /// <summary>
        /// All seven keys are required.
        /// </summary>
        public MartyrStat(UnitRule rule, UnitStats stats) {
            healCooldownDuration = rule.Stats["healCooldownDuration"][stats.level];
            healTotalDuration = rule.Stats["healTotalDuration"][stats.level];
            healRadius = rule.Stats["healRadius"][stats.level];
            healMultiplier = rule.Stats["healMultiplier"][stats.level];
            // This caps the healing from one heal, in millihealth.
            maxMillihealthHealed = rule.Stats["maxMillihealthHealed"][stats.level];
            healWindupDuration = rule.Stats["healWindupDuration"][stats.level];
            healDamageWindupDuration = rule.Stats["healDamageWindupDuration"][stats.level];
        }
    }
}
