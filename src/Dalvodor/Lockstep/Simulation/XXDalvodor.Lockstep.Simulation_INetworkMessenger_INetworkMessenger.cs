/*
 * Sends turn-tagged command confirmation requests, confirmation notices and emotes, and a
 * turn-free prepared signal. It also reports the local player index.
 */
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Lockstep.Simulation
{
	public interface INetworkMessenger
	{
		int localPlayerIndex { get; }

		void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command);

		void NotifyPlayersOfConfirmation(int lockStepTurnID);

		void SendEmoteMessage(int lockstepTurnID, int emoteID);

		void SendGamePreparedMessage();
	}
}
