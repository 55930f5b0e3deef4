/*
 * Holds the per-level numbers for the arrow storm, each read from the rule's stat table at the
 * card's level after the radius-spell base fields are set.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;


namespace Dalvodor.Siege.Game
{

    public class ArrowStormCardStat : RadiusSpellCardStat
    {
        public int damage;
        public int titanDamage;
        public int damageVsBuilding;
        public int wavesPerMillsecond;
        public int numberOfWaves;

        public ArrowStormCardStat()
        {

        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            damage = rule.Stats["damage"][cardLevel];
            titanDamage = rule.Stats["damageVsTitan"][cardLevel];
            damageVsBuilding = rule.Stats["damageVsBuilding"][cardLevel];
            // ArrowStormCard divides 1000000 by this value to get the wave interval in ms, so it
            // must not be zero.
            wavesPerMillsecond = rule.Stats["wavesPerMillsecond"][cardLevel];
            numberOfWaves = rule.Stats["numberOfWaves"][cardLevel];
        }
    }
}
