/*
 * Spawn-unit stats that add a per-level spawnCount and spawnPattern, read after the base class
 * sets unitId. Both keys are read without a ContainsKey check.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SpawnUnitAtCastleCardStat : SpawnUnitCardStat
    {
        public int spawnCount;
        public int spawnPattern;

        public SpawnUnitAtCastleCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);

            spawnCount = rule.Stats["spawnCount"][cardLevel];
            spawnPattern = rule.Stats["spawnPattern"][cardLevel];
        }
    }
}
