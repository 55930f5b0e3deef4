/*
 * Adds two required values to SpawnUnitStat; they are read after the base constructor has read the
 * spawn keys for the same level.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class RandomSpawnUnitStat : SpawnUnitStat
    {
        public readonly long maxDurationOffsetPerSpawn;

        public readonly long minHealthPercentToSpawn;

        public RandomSpawnUnitStat(UnitRule rule, UnitStats stats)
            : base(rule, stats)
        {
            maxDurationOffsetPerSpawn = rule.Stats["maxDurationOffsetPerSpawn"][stats.level];
            minHealthPercentToSpawn = rule.Stats["minHealthPercentToSpawn"][stats.level];
        }
    }
}
