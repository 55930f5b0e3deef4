/*
 * Initializes either the game UI, from a command forwarder, a camera and a context, or the menu
 * UI, from a model coordinator and a camera.
 */
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public interface IGameUI
	{
		void InitializeGameUI(ICommandForwarder commandForwarder, Camera cam, GameSimulationContext context);

		void InitializeMenuUI(PlayerModelCoordinator coordinator, Camera cam);
	}
}
