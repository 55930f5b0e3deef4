/*
 * Battle moments named for emotes: a received emote, match start and end, and tower events.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum EmoteEvent
	{
		EmoteReceived,
		MatchBegin,
		MatchEnd,
		LostOwnTower,
		DestroyedEnemyTower,
	}
}
