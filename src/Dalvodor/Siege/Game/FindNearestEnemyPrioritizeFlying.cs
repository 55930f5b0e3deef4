/*
 * Runs one prioritized nearest search in which priority comes from a flag bit on the candidate
 * unit rather than from its stats; Initialize must run before Find.
 */
using System;

using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Searches for nearest flying enemy in priority range
	//then searches for nearest enemy object
	public class FindNearestEnemyPrioritizeFlying : IFindTarget
	{
		Predicate<ISpatialObject> objectIsValid;
		Predicate<ISpatialObject> isPriorityObject;

		public FindNearestEnemyPrioritizeFlying()
		{}

		public void Initialize( Unit unit)
		{
			objectIsValid = delegate(ISpatialObject spatialObject) {
			Unit testObject = spatialObject as Unit;
			return (null == testObject) ? false : true; };

			isPriorityObject = delegate(ISpatialObject spatialObject) {
			Unit testObject = spatialObject as Unit;
			// Checks the bit with value 8: flags of 12 give true, and flags of 4 give false.
			return (testObject.avoidanceSearchFlags & 8) != 0; }; 
		}

		public Unit Find( Unit unit, int targetIndex)
		{
		// Requires a PriorityTargetSearchStatModifier for the priority radius; a result that is
		// not a Unit comes back as null.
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
