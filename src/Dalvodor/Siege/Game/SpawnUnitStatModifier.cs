/*
 * Wraps four SpawnUnitStat values in modifiers; spawnPositionOffset, spawnUnitId,
 * spawnMilliManaPerUnit and spawnedUnitStats get none.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SpawnUnitStatModifier
    {
        public LongModifier spawnInMilliseconds;

        public LongModifier noAvoidanceForMilliseconds;

        public IntModifier unitsPerSpawn;

        public IntModifier spawnedUnitLevel;

        public SpawnUnitStatModifier(SpawnUnitStat stat)
        {
            spawnInMilliseconds = new LongModifier(stat.spawnInMilliseconds);
            noAvoidanceForMilliseconds = new LongModifier(stat.noAvoidanceForMilliseconds);
            unitsPerSpawn = new IntModifier(stat.unitsPerSpawn);
            // Built from the already-lowered level, so it starts at the configured level minus
            // one.
            spawnedUnitLevel = new IntModifier(stat.spawnedUnitLevel);
        }
    }
}
