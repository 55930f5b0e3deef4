namespace Dalvodor.Siege.Game {
    // Life stat modifier; for generality; it holds boolean values that wraps booleans with "have reasons" so you have to add reasons before checking
    public class LifeStatModifier {
        /// <summary>
        /// Each modifier starts from the stat's values at construction. Later changes to the stat's
        /// maxHealth do not reach the modifier.
        /// </summary>
        public LongModifier maxHealth;
        // is building?
        public BoolModifier isBuilding;
        // is titan?
        public BoolModifier isTitan;
        // is spell immune?
        public StackableBoolModifier isSpellImmune;

        // constructor
        public LifeStatModifier(LifeStat stat) {
            maxHealth = new LongModifier(stat.maxHealth);
            isBuilding = new BoolModifier(stat.isBuilding);
            isTitan = new BoolModifier(stat.isTitan);
            // Spell immunity always starts false. It has no table key and is set only by effects
            // during a battle.
            isSpellImmune = new StackableBoolModifier(false);
        }
    }
}
