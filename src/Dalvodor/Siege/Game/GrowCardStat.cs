/*
 * Per-level values for the grow spell, read from the card rule after the base radius-spell fields.
 * GrowCard hands this whole object to each GrowEffect it creates, so that effect is what reads the
 * scales, the cutoff and the three multipliers. Each key must be present in rule.Stats, and each
 * is indexed by cardLevel.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class GrowCardStat : RadiusSpellCardStat
    {
        public int defaultGrowScale;
        public int titanGrowScale;
        public int siegeGrowScale;
        public int meleeUnitRangeCutOff;
        public int damageGrowMultiplier;
        public int healthGrowMultiplier;
        public int rangeGrowMultiplier;

        public GrowCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
		{
            base.Initialize(rule, playerIndex, cardLevel);
            defaultGrowScale = rule.Stats["defaultGrowScale"][cardLevel];
            titanGrowScale = rule.Stats["titanGrowScale"][cardLevel];
            siegeGrowScale = rule.Stats["siegeGrowScale"][cardLevel];
            meleeUnitRangeCutOff = rule.Stats["meleeUnitRangeCutOff"][cardLevel];
            damageGrowMultiplier = rule.Stats["damageGrowMultiplier"][cardLevel];
            healthGrowMultiplier = rule.Stats["healthGrowMultiplier"][cardLevel];
            rangeGrowMultiplier = rule.Stats["rangeGrowMultiplier"][cardLevel];
        }
    }
}
