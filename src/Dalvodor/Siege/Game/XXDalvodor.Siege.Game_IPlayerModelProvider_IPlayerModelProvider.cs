/*
 * Maps an integer player ID to a Player model.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public interface IPlayerModelProvider
	{
		Player GetPlayerModel(int playerId);
	}
}
