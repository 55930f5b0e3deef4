/*
 * Leaderboard views: players, clans, friends, or the previous season.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum LeaderboardView
	{
		Player,
		Clans,
		Friends,
		LastSeason
	}
}
