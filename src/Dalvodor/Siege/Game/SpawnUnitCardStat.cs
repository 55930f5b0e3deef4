/*
 * Base stats for cards that spawn a unit. After CardStat's own setup it copies the rule's
 * SpawnsUnit as unitId, which, unlike the level-indexed stats, does not depend on cardLevel.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SpawnUnitCardStat : CardStat
    {
        public int unitId;

        public SpawnUnitCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);

            unitId = rule.SpawnsUnit;
        }
    }
}
