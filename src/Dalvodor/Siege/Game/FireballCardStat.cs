/*
 * Loads the fireball's per-level damage, impact delay and knockback from the card rule after the
 * radius-spell values. The titan value is stored in titanDamage but read from the damageVsTitan
 * key; FireballCard passes it as its damageVsTitan argument.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class FireballCardStat : RadiusSpellCardStat
    {
        public int damage;
        public int titanDamage;
        public int damageVsBuilding;
        public int impactDelay;
        public int knockbackDuration;
        public int knockbackSpeed;

        public FireballCardStat()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);

            this.damage = rule.Stats["damage"][cardLevel];
            this.titanDamage = rule.Stats["damageVsTitan"][cardLevel];
            this.damageVsBuilding = rule.Stats["damageVsBuilding"][cardLevel];
            this.impactDelay = rule.Stats["impactDelay"][cardLevel];
            this.knockbackDuration = rule.Stats["knockbackDuration"][cardLevel];
            this.knockbackSpeed = rule.Stats["knockbackSpeed"][cardLevel];
        }
    }
}
