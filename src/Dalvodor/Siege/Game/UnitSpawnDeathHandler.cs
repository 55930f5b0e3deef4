/*
 * Death handler that spawns the unit type from the dying unit's spawn stats at its position and
 * rotation, for the same player, before running the normal death handling.
 */
namespace Dalvodor.Siege.Game
{
    public class UnitSpawnDeathHandler : DeathHandler
    {
        public UnitSpawnDeathHandler() : base()
        {
        }

        public override void HandleDeath(Unit unit)
        {
            SpawnUnitStat spawnUnitStat = unit.unitStatsModifier.unitStats.spawnStat;
            unit.gameSimulationContext.unitFactory.SpawnUnitOnField(unit.playerIndex, spawnUnitStat.spawnedUnitStats, unit.Position, unit.Rotation);
            base.HandleDeath(unit);
        }
    }
}
