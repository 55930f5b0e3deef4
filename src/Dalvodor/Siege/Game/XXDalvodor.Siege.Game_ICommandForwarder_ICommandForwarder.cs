/*
 * Forwards player actions, either playing a card at a fixed-point position or spawning a unit, and
 * hands out action IDs for one command player.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public interface ICommandForwarder
	{
		int commandPlayerId { get; }

		int GetNextActionId();

		void PlayerActionPlayCard(int cardIndex, Vector2Fixed gameSpace);

		void PlayerActionSpawnUnit(int unitIndex);
	}
}
