using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // an extra splash damage stat
    public class ExtraSplashDamageStat : MultiDamageStat {
        // base damage of extra splash
        public readonly long extraSplashDamage;
        // extra splash damage vs buildings
        public readonly long extraSplashDamageVsBuilding;
        // extra splash damage vs titan
        public readonly long extraSplashDamageVsTitan;
        // radius of extra splash damage
        public readonly long extraSplashRadius;

        // constructor
        public ExtraSplashDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // These values are read after the MultiDamageStat base values for the same level.
            extraSplashDamage = rule.Stats["extraSplashDamage"][stats.level];
            extraSplashDamageVsBuilding = rule.Stats["extraSplashDamageVsBuilding"][stats.level];
            extraSplashDamageVsTitan = rule.Stats["extraSplashDamageVsTitan"][stats.level];
            // This radius is separate from the base splashRadius.
            extraSplashRadius = rule.Stats["extraSplashRadius"][stats.level];
        }
    }
}
