/*
 * Outcomes of asking to join a clan, with Success as value 0.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum JoinClanRequestResult {
		Success,
		ClanFull,
		ClanClosed,
		RequestPending,
		NotMinimumTier,
	}
}
