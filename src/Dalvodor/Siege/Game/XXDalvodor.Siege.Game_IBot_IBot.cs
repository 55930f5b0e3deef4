/*
 * Gives a bot a think step and notice of emotes, identified by player index and emote index.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public interface IBot
	{
		void EmoteReceived(int playerIndex, int emoteIndex);

		void Think();
	}
}
