/*
 * Radius-spell stats for shield break, read per card level after the base stats. damageMultiplier
 * and hpPercentReduction travel with the stats object that ShieldBreakCard hands to
 * ReduceMaxHPEffect. tickDuration, damageIncreasePerTick and maxDamageIncrease are copied into
 * each IncreaseDamageTakenEffect. All five keys are read without a ContainsKey check.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class ShieldBreakCardStat : RadiusSpellCardStat
    {
        public int damageMultiplier;
        public int hpPercentReduction;
        public int damageIncreasePerTick;
        public int maxDamageIncrease;
        public int tickDuration;

        public ShieldBreakCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);

            damageMultiplier = rule.Stats["damageMultiplier"][cardLevel];
            hpPercentReduction = rule.Stats["hpPercentReduction"][cardLevel];
            damageIncreasePerTick = rule.Stats["damageIncreasePerTick"][cardLevel];
            maxDamageIncrease = rule.Stats["maxDamageIncrease"][cardLevel];
            tickDuration = rule.Stats["tickDuration"][cardLevel];
        }
    }
}
