

/*
 * Pairs a UnitStats with one modifier object per aspect. The constructor sets only unitStats, so
 * every modifier field stays null until it is assigned. The target searches downcast
 * targetSearchStat and attackStat to concrete modifier types.
 */
namespace Dalvodor.Siege.Game
{
	public class UnitStatsModifier
	{
		public UnitStats unitStats;
		public SpatialStatModifier spatialStat;
		public LifeStatModifier lifeStat;
		public TargetSearchStatModifier targetSearchStat;
		public MovementStatModifier movementStat;
		public AttackStatModifier attackStat;
		public DamageStatModifier damageStat;
		public ProjectileStatModifier projectileStat;
		public FacingStatModifier facingStat;
		public SpawnUnitStatModifier spawnStat;
		public DeathStatModifier deathStat;

		public UnitStatsModifier( UnitStats stats)
		{
			unitStats = stats;
		}
	}
}
