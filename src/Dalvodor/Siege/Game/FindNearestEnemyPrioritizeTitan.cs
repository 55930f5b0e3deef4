/*
 * Runs one prioritized nearest search from the unit's position, treating units whose life stat has
 * isTitan set as priority; Initialize must run before Find so that both predicates exist.
 */
using System;

using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Searches for nearest enemy titan in priority range
	//then searches for nearest enemy object
	public class FindNearestEnemyPrioritizeTitan : IFindTarget
	{
		Predicate<ISpatialObject> objectIsValid;
		Predicate<ISpatialObject> isPriorityObject;

		public FindNearestEnemyPrioritizeTitan()
		{}

		public void Initialize( Unit unit)
		{
			// Filters out any spatial object that is not a Unit.
			objectIsValid = delegate(ISpatialObject spatialObject) {
			Unit testObject = spatialObject as Unit;
			return (null == testObject) ? false : true; };

			// Only isTitan decides priority, so a titan counts whether or not it is also a
			// building.
			isPriorityObject = delegate(ISpatialObject spatialObject) {
			Unit testObject = spatialObject as Unit;
			return testObject.unitStatsModifier.lifeStat.isTitan; }; 
		}

		public Unit Find( Unit unit, int targetIndex)
		{
		// The search stat must be a PriorityTargetSearchStatModifier, or reading
		// prioritySearchRadius throws.
		return	unit.
					gameSimulationContext.
					spatialPartition.
					GetNearestObjectInRadiusPriority( unit.Position,
													  unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
													  unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
													  objectIsValid,
													  (unit.unitStatsModifier.targetSearchStat as PriorityTargetSearchStatModifier).prioritySearchRadius,
													  isPriorityObject) as Unit;
		}
	}
}
