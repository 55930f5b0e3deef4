/*
 * Adds returnDelay to the radius-spell stats. It is read for the given card level after the base
 * stats, and RecallCard compares it against accumulated milliseconds since the cast before moving
 * units.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class RecallCardStat : RadiusSpellCardStat
    {
        public int returnDelay;

        public RecallCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);

            returnDelay = rule.Stats["returnDelay"][cardLevel];
        }
    }
}
