using System;

using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Searches for nearest enemy
	public class GyrocopterFindNearestEnemy : IFindTarget
	{
		Predicate<ISpatialObject> objectVerificationPredicate;
		Predicate<ISpatialObject> secondaryObjectVerificationPredicate;
		Predicate<ISpatialObject> isPriorityObject;

		public GyrocopterFindNearestEnemy()
		{}

		public void Initialize( Unit unit)
		{
			// Both passes come from the attack component, so unitAttack must implement
			// ITargetVerification and be a GyrocopterAttacks.
			objectVerificationPredicate				= (unit.unitAttack as ITargetVerification).VerifyTargetObject;
			secondaryObjectVerificationPredicate	= (unit.unitAttack as GyrocopterAttacks).VerifyTargetObjectSecondPass;
			isPriorityObject						= delegate(ISpatialObject spatialObject) {
														Unit testObject = spatialObject as Unit;
														return testObject.unitStatsModifier.lifeStat.isBuilding; };
		}

		// on ground attacks	- only attack things on the ground
		// in air attacks		- only attack things in the air
		// primary				- always looking for anything higher in priority than targets at attackRange
		// secondary			- only return secondary targets if primary are NOT at attackRange
		//
		// order: ground, air, order: primary, secondary (determined by object return from Predicate )
		public Unit Find( Unit unit, int targetIndex)
		{
			Unit target = unit.
				gameSimulationContext.
				spatialPartition.
				GetNearestObjectInRadiusPriority(	unit.Position + (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets[targetIndex],
													unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
													unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
													objectVerificationPredicate, // ground / air
													(unit.unitStatsModifier.targetSearchStat as PriorityTargetSearchStatModifier).prioritySearchRadius,
													isPriorityObject) as Unit;

			// Distance subtracts half of each radius; for example 3000 apart with radii 400 and 600
			// gives 2500. A missing target counts as 0.
			long distanceFromTarget = target == null ? 0 : Vector2Fixed.Distance(unit.Position, target.Position) - (long)(unit.RadiusFixed / 2) - (long)(target.RadiusFixed / 2);
			// The secondary pass runs when the first pass found nothing, or for slots after the
			// first whose target is out of attack range; slot 0 keeps a far primary target.
			if (target == null || targetIndex > 0 && distanceFromTarget > (int)unit.unitStatsModifier.attackStat.attackRange)
			{
				target = unit.
					gameSimulationContext.
					spatialPartition.
					GetNearestObjectInRadiusPriority(	unit.Position + (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets[targetIndex],
														unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
												unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
											     		secondaryObjectVerificationPredicate, // ground / air
											     		(unit.unitStatsModifier.targetSearchStat as PriorityTargetSearchStatModifier).prioritySearchRadius,
											     		isPriorityObject) as Unit;
			}

			return target as Unit;
		}
	}
}
