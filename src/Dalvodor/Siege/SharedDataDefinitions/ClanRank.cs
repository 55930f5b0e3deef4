/*
 * Clan ranks declared from Leader at 0 to Member at 3.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum ClanRank {
		Leader,
		Moderator,
		Veteran,
		Member,
	}
}
