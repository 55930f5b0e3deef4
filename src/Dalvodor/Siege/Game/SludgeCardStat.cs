/*
 * Radius-spell stats for Sludge, read per card level after the base stats. The move- and
 * attack-speed decreases reach each SlowEffect through its sludgeStats reference. impactDelay and
 * puddleDuration, in accumulated milliseconds, set SludgeCard's timeline.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SludgeCardStat : RadiusSpellCardStat
    {
        public int moveSpeedMultiplierDecrease;
        public int attackSpeedMultiplierDecrease;
        public int puddleDuration;
        public int impactDelay;

        public SludgeCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);

            moveSpeedMultiplierDecrease = rule.Stats["moveSpeedMultiplierDecrease"][cardLevel];
            attackSpeedMultiplierDecrease = rule.Stats["attackSpeedMultiplierDecrease"][cardLevel];
            puddleDuration = rule.Stats["puddleDuration"][cardLevel];
            impactDelay = rule.Stats["impactDelay"][cardLevel];
        }
    }
}
