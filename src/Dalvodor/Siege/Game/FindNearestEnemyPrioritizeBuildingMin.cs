/*
 * Runs the same prioritized nearest search as FindNearestEnemyPrioritizeBuilding, with the unit's
 * minimumSearchRadius appended as a final argument; Initialize must run before Find so that both
 * predicates exist.
 */
using System;

using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Searches for nearest enemy building in priority range
	//then searches for nearest enemy object
	public class FindNearestEnemyPrioritizeBuildingMin : IFindTarget
	{
		Predicate<ISpatialObject> objectIsValid;
		Predicate<ISpatialObject> isPriorityObject;

		public FindNearestEnemyPrioritizeBuildingMin()
		{}

		public void Initialize( Unit unit)
		{
			objectIsValid = delegate(ISpatialObject spatialObject) {
				Unit testObject = spatialObject as Unit;
				return (null == testObject) ? false : true; };

			// Priority is decided by the building flag of the candidate's life stat.
			isPriorityObject = delegate(ISpatialObject spatialObject) {
				Unit testObject = spatialObject as Unit;
				return testObject.unitStatsModifier.lifeStat.isBuilding; };
		}

		public Unit Find( Unit unit, int targetIndex)
		{
			// targetSearchStat is cast twice, so the same object must be both a
			// PriorityTargetSearchStatModifier and a PriorityMinimumSearchStatModifier; if either
			// cast fails, the field read throws.
			return	unit.
					gameSimulationContext.
					spatialPartition.
					GetNearestObjectInRadiusPriority( unit.Position,
													  unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
													  unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
													  objectIsValid,
													  (unit.unitStatsModifier.targetSearchStat as PriorityTargetSearchStatModifier).prioritySearchRadius,
													  isPriorityObject,
													  (unit.unitStatsModifier.targetSearchStat as PriorityMinimumSearchStatModifier).minimumSearchRadius) as Unit;
		}
	}
}
