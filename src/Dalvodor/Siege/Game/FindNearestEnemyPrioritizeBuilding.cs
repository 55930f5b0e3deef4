/*
 * Runs one prioritized nearest search from the unit's position, passing the target and priority
 * radii along with two predicates that Initialize builds, so Initialize must run before Find.
 */
using System;

using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Searches for nearest enemy building in priority range
	//then searches for nearest enemy object
	public class FindNearestEnemyPrioritizeBuilding : IFindTarget
	{
		Predicate<ISpatialObject> objectIsValid;
		Predicate<ISpatialObject> isPriorityObject;

		public FindNearestEnemyPrioritizeBuilding()
		{}

		public void Initialize( Unit unit)
		{
			// Any Unit is valid; other spatial objects are rejected.
			objectIsValid = delegate(ISpatialObject spatialObject) {
				Unit testObject = spatialObject as Unit;
				return (null == testObject) ? false : true; };

			isPriorityObject = delegate(ISpatialObject spatialObject) {
				Unit testObject = spatialObject as Unit;
				return testObject.unitStatsModifier.lifeStat.isBuilding; };
		}

		public Unit Find( Unit unit, int targetIndex)
		{
			// The search stat must be a PriorityTargetSearchStatModifier, or reading
			// prioritySearchRadius throws; a result that is not a Unit comes back as null.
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
