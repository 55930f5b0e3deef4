/*
 * Extends the damage modifier with three LongModifiers, each seeded from the matching heal amount
 * of a HealDamageStat, so heals per target kind can be adjusted like damage.
 */
namespace Dalvodor.Siege.Game {
    // a healing attack modifier
    public class HealDamageStatModifier : DamageStatModifier {
        public LongModifier healDamage;
        public LongModifier healDamageVsBuilding;
        public LongModifier healDamageVsTitan;

        // constructor
        public HealDamageStatModifier(HealDamageStat stat) : base(stat) {
            healDamage = new LongModifier(stat.healDamage);
            healDamageVsBuilding = new LongModifier(stat.healDamageVsBuilding);
            healDamageVsTitan = new LongModifier(stat.healDamageVsTitan);
        }
    }
}
