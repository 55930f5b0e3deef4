/*
 * Lists five attack steps, numbered 0 to 4 in declaration order.
 */
using System.Runtime.CompilerServices;

namespace Dalvodor.Siege.Game
{
	public enum AttackPhase
	{
		StartTargetSearch,
		WaitingForTarget,
		ApproachingTarget,
		StartingAttack,
		FinishingAttack
	}
}
