/*
 * Reads spawning values for the unit's level. Five keys are required, the unit id comes from
 * rule.SpawnsUnit, and spawnMilliManaPerUnit defaults to 0.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class SpawnUnitStat
    {
        public readonly long spawnInMilliseconds;

        public readonly long noAvoidanceForMilliseconds;

        public readonly int unitsPerSpawn;

        public readonly int spawnedUnitLevel;

        public readonly int spawnPositionOffset;

        public readonly int spawnUnitId;

        public readonly int spawnMilliManaPerUnit;

        /// <summary>
        /// Not set by this constructor; it keeps its default until assigned elsewhere.
        /// </summary>
        public UnitStats spawnedUnitStats;

        public SpawnUnitStat(UnitRule rule, UnitStats stats)
        {
            spawnInMilliseconds = rule.Stats["spawnInMilliseconds"][stats.level];
            noAvoidanceForMilliseconds = rule.Stats["noAvoidanceForMilliseconds"][stats.level];
            unitsPerSpawn = rule.Stats["unitsPerSpawn"][stats.level];
            // Stored one below the configured value, so a configured level of 3 becomes 2.
            spawnedUnitLevel = rule.Stats["spawnedUnitLevel"][stats.level] - 1;
            spawnPositionOffset = rule.Stats["spawnPositionOffset"][stats.level];
            // Taken from the rule itself, not a per-level array, so it is the same at every level.
            spawnUnitId = rule.SpawnsUnit;
            if (rule.Stats.ContainsKey("spawnMilliManaPerUnit"))
            {
                spawnMilliManaPerUnit = rule.Stats["spawnMilliManaPerUnit"][stats.level];
            }
            else
            {
                spawnMilliManaPerUnit = 0;
            }
        }
    }
}
