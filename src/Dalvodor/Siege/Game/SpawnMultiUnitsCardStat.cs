/*
 * Per-level settings for SpawnMultiUnitsCard, read after the base spawn stats supply unitId.
 * Required keys are read directly. effectDisplayDuration and spawnRandomRotation are read only
 * when present and otherwise stay 0 and false. spawnedUnitStats is not filled here;
 * SpawnMultiUnitsCard.Initialize sets it.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SpawnMultiUnitsCardStat : SpawnUnitCardStat
    {
        public CardId spellId;
        public long spawnInMilliseconds;
        public long noAvoidanceForMilliseconds;
        public int unitsPerSpawn;
        public int spellRadius;
        public int spawnPattern;
        public int spawnPositionOffset;
        public int spawnedUnitLevel;
        public int effectDisplayDuration;
        public bool spawnRandomRotation;
        public UnitStats spawnedUnitStats;

        public SpawnMultiUnitsCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            spellId = rule.CardId;
            spawnInMilliseconds = rule.Stats["spawnInMilliseconds"][cardLevel];
            noAvoidanceForMilliseconds = rule.Stats["noAvoidanceForMilliseconds"][cardLevel];
            unitsPerSpawn = rule.Stats["unitsPerSpawn"][cardLevel];
            spellRadius = rule.Stats["spellRadius"][cardLevel];
            spawnPattern = rule.Stats["spawnPattern"][cardLevel];
            spawnPositionOffset = rule.Stats["spawnPositionOffset"][cardLevel];
            // Stored one lower than the rule value, so 3 becomes 2, and passed as is to
            // GetUnitStatForSpawn.
            spawnedUnitLevel = rule.Stats["spawnedUnitLevel"][cardLevel] - 1;
            if (rule.Stats.ContainsKey("effectDisplayDuration"))
            {
                effectDisplayDuration = rule.Stats["effectDisplayDuration"][cardLevel];
            }
            if (rule.Stats.ContainsKey("spawnRandomRotation"))
            {
                spawnRandomRotation = rule.Stats["spawnRandomRotation"][cardLevel] != 0 ? true : false;
            }
        }
    }
}
