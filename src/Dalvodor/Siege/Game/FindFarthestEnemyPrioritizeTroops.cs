/*
 * Picks a target for a unit in two passes over the unit's spatial partition. The first is a
 * farthest-object search within attack range that is given a priority radius and the
 * isPriorityObject predicate. Only if that returns nothing does it fall back to a nearest-object
 * search within the target search radius. Initialize must run before Find, since both passes use
 * the predicates it builds.
 */
using System;

using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	// Searches for the farthest troop or titan in attack range, preferring those in
	// prioritySearchRadius, else the nearest valid enemy in the target search radius
	public class FindFarthestEnemyPrioritizeTroops : IFindTarget
		{
			Predicate<ISpatialObject> objectIsValid;
			Predicate<ISpatialObject> isPriorityObject;

			public FindFarthestEnemyPrioritizeTroops()
			{}

			public void Initialize( Unit unit)
			{
			// Rejects anything that is not a Unit, and accepts a building only when it is also a
			// titan; every non-building Unit is accepted.
			objectIsValid = delegate(ISpatialObject spatialObject) {
			Unit testObject = spatialObject as Unit;
			return (null == testObject) ? false : (testObject.unitStatsModifier.lifeStat.isBuilding ? (testObject.unitStatsModifier.lifeStat.isTitan ? true : false) : true); };

			isPriorityObject = delegate(ISpatialObject spatialObject) {
			Unit testObject = spatialObject as Unit;
			return testObject.unitStatsModifier.lifeStat.isBuilding ? (testObject.unitStatsModifier.lifeStat.isTitan ? true : false) : true; };
			}

			public Unit Find( Unit unit, int targetIndex)
			{
				// attackRange is cast to int, and the search stat must be a
				// PriorityTargetSearchStatModifier, or reading prioritySearchRadius throws.
				Unit priorityObject = unit.
					gameSimulationContext.
					spatialPartition.
					GetFarthestObjectInRadiusPriority( unit.Position,
													   (int)unit.unitStatsModifier.attackStat.attackRange,
													   unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
													   objectIsValid,
													   ( unit.unitStatsModifier.targetSearchStat as PriorityTargetSearchStatModifier).prioritySearchRadius,
													   isPriorityObject) as Unit;

				if (priorityObject == null)
				{
					priorityObject = unit.
					gameSimulationContext.
					spatialPartition.
					GetNearestObjectInRadius( unit.Position,
											  unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
											  unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
											  objectIsValid) as Unit;
				}

				return priorityObject;
			}
		}
}
