/*
 * Wraps the two added values in LongModifier after SpawnUnitStatModifier wraps the four base spawn
 * values.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class RandomSpawnUnitStatModifier : SpawnUnitStatModifier
    {
        public LongModifier maxDurationOffsetPerSpawn;

        public LongModifier minHealthPercentToSpawn;

        public RandomSpawnUnitStatModifier(RandomSpawnUnitStat stat)
            : base(stat)
        {
            maxDurationOffsetPerSpawn = new LongModifier(stat.maxDurationOffsetPerSpawn);
            minHealthPercentToSpawn = new LongModifier(stat.minHealthPercentToSpawn);
        }
    }
}
