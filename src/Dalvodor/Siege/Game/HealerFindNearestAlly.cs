/*
 * Chooses a healer's target for each attack slot. Slot 0 first looks for a melee target within
 * attackRanges[1]. When none is found, and for every other slot, it runs a prioritized search over
 * allies with the heal predicate, where units below full health count as priority. Initialize must
 * run first, and the unit's attack must be a HealerAttack so that both predicates can be bound.
 */
using System;

using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Searches for nearest ally
	public class HealerFindNearestAlly : IFindTarget
	{
		Predicate<ISpatialObject>	healObjectVerificationPredicate;
		Predicate<ISpatialObject>	meleeObjectVerificationPredicate;
		Predicate<ISpatialObject>	isPriorityObject;

		public HealerFindNearestAlly()
		{}

		public void Initialize( Unit unit)
		{
			healObjectVerificationPredicate	= (unit.unitAttack as HealerAttack).VerifyHealTargetObject;
			meleeObjectVerificationPredicate= (unit.unitAttack as HealerAttack).VerifyMeleeTargetObject;
			isPriorityObject				= delegate(ISpatialObject spatialObject) {
													Unit testObject = spatialObject as Unit; 
													return (testObject.unitLife.currentLifeFraction < 1000L); }; // comparing fraction with 1000L == whether or not we are at full health
			
		}

		public Unit Find( Unit unit, int targetIndex)
		{
			Unit target = null;
			if (targetIndex == 0)
			{
				// attackStat must be a MultipleAttackStatModifier whose attackRanges has at least
				// two entries.
				target = unit.
					gameSimulationContext.
					spatialPartition.
					GetNearestObjectInRadius(   unit.Position,
												(int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1],
												unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
												meleeObjectVerificationPredicate) as Unit;
			}
			
			if (target == null) // RANGED CASE
			{
				if (targetIndex == 0)
				{
					// targetSearchStat must be both a HealerSearchStatModifier and a
					// PriorityTargetSearchStatModifier for these field reads to succeed.
					target = unit.gameSimulationContext.
						spatialPartition.
						GetNearestObjectInRadiusPriority( unit.Position,
														  unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
														  (unit.unitStatsModifier.targetSearchStat as HealerSearchStatModifier).allyVerificationPredicate,
														  healObjectVerificationPredicate,
														  (unit.unitStatsModifier.targetSearchStat as PriorityTargetSearchStatModifier).prioritySearchRadius,
														  isPriorityObject) as Unit;
				}
				else
				{
					// Slots other than 0 search only within attackRanges[0] and pass the same
					// value as the priority radius; for example, attackRanges[0] of 4000 makes
					// both radii 4000.
					target = unit.gameSimulationContext.
						spatialPartition.
						GetNearestObjectInRadiusPriority( unit.Position,
														  (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0],
														  (unit.unitStatsModifier.targetSearchStat as HealerSearchStatModifier).allyVerificationPredicate,
														  healObjectVerificationPredicate,
														  (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0],
														  isPriorityObject) as Unit;
				}
			}

			return target as Unit;
		}
	}
}
