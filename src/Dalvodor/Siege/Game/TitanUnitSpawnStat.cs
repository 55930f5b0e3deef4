

/*
 * Takes spawnInMilliseconds from the rule's table at stats.level, while spawnUnitId comes straight
 * from rule.SpawnsUnit and is the same at every level.
 */
namespace Dalvodor.Siege.Game
{
	public class TitanUnitSpawnStat : TitanStat
	{
		public readonly long spawnInMilliseconds;
		public readonly int spawnUnitId;

		public TitanUnitSpawnStat( Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats) 
			: base() 
		{
			spawnInMilliseconds		= rule.Stats["spawnInMilliseconds"][ stats.level];
			spawnUnitId				= rule.SpawnsUnit;
		}
	}
}
