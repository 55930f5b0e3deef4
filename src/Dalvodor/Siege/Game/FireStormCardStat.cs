/*
 * Loads the fire storm's per-level values from the card rule after the radius-spell values:
 * per-fireball damage split by target kind, knockback, how many fireballs fall, the gap between
 * their spawns and the delay from spawn to impact. FireStormCard combines these into each
 * fireball's spawn and impact times and the total duration.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class FireStormCardStat : RadiusSpellCardStat
    {
        public int damage;
        public int damageVsTitan;
        public int damageVsBuilding;
        public int impactDelay;
        public int knockbackDuration;
        public int knockbackSpeed;
        public int fireballCount;
        public int fireballSpawnOffset;

        public FireStormCardStat()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);

            this.damage = rule.Stats["damage"][cardLevel];
            this.damageVsTitan = rule.Stats["damageVsTitan"][cardLevel];
            this.damageVsBuilding = rule.Stats["damageVsBuilding"][cardLevel];
            this.impactDelay = rule.Stats["impactDelay"][cardLevel];
            this.knockbackDuration = rule.Stats["knockbackDuration"][cardLevel];
            this.knockbackSpeed = rule.Stats["knockbackSpeed"][cardLevel];
            this.fireballCount = rule.Stats["fireballCount"][cardLevel];
            this.fireballSpawnOffset = rule.Stats["fireballSpawnOffset"][cardLevel];
        }
    }
}
