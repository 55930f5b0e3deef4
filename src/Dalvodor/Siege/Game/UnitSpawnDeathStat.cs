

/*
 * Extends the base death stat with the unit id from rule.SpawnsUnit, which does not depend on
 * level.
 */
namespace Dalvodor.Siege.Game
{
	public class UnitSpawnDeathStat : DeathStat
	{
		public readonly int spawnUnitId;

		public UnitSpawnDeathStat( Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
			: base( rule, stats) 
		{
			spawnUnitId				= rule.SpawnsUnit;
		}
	}
}
