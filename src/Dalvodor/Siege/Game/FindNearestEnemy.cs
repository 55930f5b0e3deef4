/*
 * Returns the nearest object within the unit's target search radius that passes its target
 * verification predicate, cast to Unit so that any other result becomes null; Initialize does
 * nothing.
 */
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Searches for nearest enemy
	public class FindNearestEnemy : IFindTarget
	{
		public FindNearestEnemy()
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
												unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate) as Unit;
		}
	}
}
