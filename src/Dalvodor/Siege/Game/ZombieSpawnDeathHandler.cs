/*
 * Death handler that places the configured unit at the dying unit's position and rotation for the
 * same player, switches the new unit to animation mode 1, and then runs the normal death handling.
 */
namespace Dalvodor.Siege.Game
{
    public class ZombieSpawnDeathHandler : DeathHandler
    {
        public ZombieSpawnDeathHandler() : base()
        {
        }

        public override void HandleDeath(Unit unit)
        {
            SpawnUnitStat spawnUnitStat = unit.unitStatsModifier.unitStats.spawnStat;
            Unit spawnedUnit = unit.gameSimulationContext.unitFactory.SpawnUnitOnField(unit.playerIndex, spawnUnitStat.spawnedUnitStats, unit.Position, unit.Rotation);
            spawnedUnit.unitVisualizer.SetAnimationMode(1);
            
            base.HandleDeath(unit);
        }
    }
}
