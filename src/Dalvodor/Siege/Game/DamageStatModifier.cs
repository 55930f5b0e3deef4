namespace Dalvodor.Siege.Game {
    // damage attack modifier, for generality
    public class DamageStatModifier {
        /// <summary>
        /// Each wrapper starts from the stat's value at this level. Subclass modifiers add their
        /// own fields after this constructor runs.
        /// </summary>
        public LongModifier damage;
        // damage vs buildings, can be used if attacking buildings special case (structure damage, wall damage)
        public LongModifier damageVsBuilding;
        // damage vs titans, a special case
        public LongModifier damageVsTitan;
        // splash radius, a special case
        public LongModifier splashRadius;

        // constructor
        public DamageStatModifier(DamageStat stat) {
            // The wrappers take the stat's values when the modifier is built.
            damage = new LongModifier(stat.damage);
            damageVsBuilding = new LongModifier(stat.damageVsBuilding);
            damageVsTitan = new LongModifier(stat.damageVsTitan);
            splashRadius = new LongModifier(stat.splashRadius);
        }
    }
}
