

/*
 * Plain holder for one unit's id, owner index, level and per-aspect stat objects; level is the
 * index that stat constructors use into each per-level table in rule.Stats.
 */
namespace Dalvodor.Siege.Game
{
	public class UnitStats
	{
		public int							unitId;
		public int							playerIndex;
		public int							level;
		public SpatialStat					spatialStat;
		public LifeStat						lifeStat;
		public TargetSearchStat				targetSearchStat;
		public MovementStat					movementStat;
		public AttackStat					attackStat;
		public DamageStat					damageStat;
		public ProjectileStat				projectileStat;
		public FacingStat					facingStat;
		public KnockbackStat				knockbackStat;
		public TitanStat					titanStat;
		public DeathStat					deathStat;
		public SpawnUnitStat				spawnStat;
	}
}
