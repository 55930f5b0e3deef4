/*
 * Runs the same nearest search as FindNearestEnemy but also passes minimumSearchRadius to the
 * partition; the unit's search stat must be a MinRangeSearchStatModifier, or reading that field
 * throws.
 */
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Searches for nearest enemy
	public class FindNearestEnemyMin : IFindTarget
	{
		public FindNearestEnemyMin()
		{}

		public void Initialize( Unit unit)
		{}

		public Unit Find( Unit unit, int targetIndex)
		{
			return	unit.
					gameSimulationContext.
					spatialPartition.
					GetNearestObjectInRadius(   unit.Position,
												unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
												unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
												(unit.unitStatsModifier.targetSearchStat as MinRangeSearchStatModifier).minimumSearchRadius
												) as Unit;
										
		}
	}
}
