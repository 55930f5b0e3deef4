namespace Dalvodor.Siege.Game {
    // an explosion death modifier
    public class ExplosionDeathStatModifier : DeathStatModifier {
        // base damage
        public LongModifier explosionDamage;
        // base damage vs titans
        public LongModifier explosionTitanDamage;
        // damage vs walls/towers/other buildings
        public LongModifier explosionDamageVsBuilding;
        // the size of the explosion
        public LongModifier explosionRadius;

        // constructor
        public ExplosionDeathStatModifier(ExplosionDeathStat stat) : base(stat) {
            // Only the damage values and radius can be adjusted. Knockback and targeting flags
            // stay fixed on the stat.
            explosionDamage = new LongModifier(stat.explosionDamage);
            explosionTitanDamage = new LongModifier(stat.explosionTitanDamage);
            explosionDamageVsBuilding = new LongModifier(stat.explosionDamageVsBuilding);
            explosionRadius = new LongModifier(stat.explosionRadius);
        }
    }
}
