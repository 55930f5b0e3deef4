/*
 * Leaderboard scope: global, regional, or a single country.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum LeaderboardFilter
	{
		Global,
		Regional,
		Country
	}
}
