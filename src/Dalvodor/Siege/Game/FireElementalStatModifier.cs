namespace Dalvodor.Siege.Game {
    // modifier for fire elemental unit
    public class FireElementalStatModifier {
        // the base stat of which this modifier is based
        public FireElementalStat stat;
        /// <summary>
        /// Only the lava splash lifetime is wrapped. Other values are reached through the stat
        /// reference.
        /// </summary>
        public LongModifier lavaSplashLifetime;

        // constructor
        public FireElementalStatModifier(FireElementalStat stat) {
            // A reference to the stat is kept so unwrapped values can still be read.
            this.stat = stat;
            lavaSplashLifetime = new LongModifier(stat.lavaSplashLifetime);
        }
    }
}
