/*
 * Finds the nearest enemy for one attack slot, searching around the unit's position shifted by
 * that slot's offset. Initialize caches the multiAttackOneTarget flag and the attack's
 * verification predicate, so it must run before Find, and again if either one changes.
 */
using System;

using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Searches for nearest enemy
	public class MultipleRangedAttacksFindNearestEnemy : IFindTarget
	{
		bool multiAttackOneTarget;
		Predicate<ISpatialObject> objectVerificationPredicate;

		public MultipleRangedAttacksFindNearestEnemy()
		{}

		public void Initialize( Unit unit)
		{
			// attackStat must be a MultipleAttackStatModifier, and unitAttack must implement
			// ITargetVerification.
			multiAttackOneTarget			= (bool)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).multiAttackOneTarget;
			objectVerificationPredicate		= (unit.unitAttack as ITargetVerification).VerifyTargetObject;
		}

		public Unit Find( Unit unit, int targetIndex)
		{
			// targetIndex must be a valid index into attackPositionOffsets; when the flag is
			// false, the attack's own VerifyTargetObject is added as a second filter.
			if (multiAttackOneTarget)
			{
				return	unit.
						gameSimulationContext.
						spatialPartition.
						GetNearestObjectInRadius(   unit.Position + (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets[targetIndex],
													unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
													unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate) as Unit;
			}
			else // for some reason the unit doesn't have multiAttackOneTarget
			{
				return	unit.
						gameSimulationContext.
						spatialPartition.
						GetNearestObjectInRadius(   unit.Position + (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets[targetIndex],
													unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
													unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
													objectVerificationPredicate) as Unit;
			}
		}
	}
}
