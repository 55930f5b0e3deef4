/*
 * Lists four donation button states, numbered 0 to 3 in declaration order.
 */
using System.Runtime.CompilerServices;

namespace Dalvodor.Siege.Game
{
	public enum DonationButtonState
	{
		CanDonate,
		DailyDonationCapHit,
		NoCardsToDonate,
		RecentlyMovedClans
	}
}
