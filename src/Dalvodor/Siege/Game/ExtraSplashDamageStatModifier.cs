namespace Dalvodor.Siege.Game {
    // an extra splash damage attack modifier
    public class ExtraSplashDamageStatModifier : MultiDamageStatModifier {
        // base damage of extra splash
        public LongModifier extraSplashDamage;
        // extra splash damage vs buildings
        public LongModifier extraSplashDamageVsBuilding;
        // extra splash damage vs titan
        public LongModifier extraSplashDamageVsTitan;
        // radius of extra splash damage
        public LongModifier extraSplashRadius;

        // constructor
        public ExtraSplashDamageStatModifier(ExtraSplashDamageStat stat) : base(stat) {
            // The extra-splash values get wrappers separate from the base class's damage wrappers,
            // so effects can change them independently.
            extraSplashDamage = new LongModifier(stat.extraSplashDamage);
            extraSplashDamageVsBuilding = new LongModifier(stat.extraSplashDamageVsBuilding);
            extraSplashDamageVsTitan = new LongModifier(stat.extraSplashDamageVsTitan);
            extraSplashRadius = new LongModifier(stat.extraSplashRadius);
        }
    }
}
