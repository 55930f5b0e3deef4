/*
 * A network messenger that always reports local player index 0 and whose send and confirm calls do
 * nothing, so a simulation using it exchanges no messages.
 */
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    public class SideBySideNetworkMessenger : INetworkMessenger
    {
        public GameSimulationContext gameSimulationContext;

        #region INetworkMessenger implementation

        public int localPlayerIndex
        {
            // Fixed at 0 regardless of any context.
            get { return 0; }
        }

        public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
        {
        }

        public void NotifyPlayersOfConfirmation(int lockStepTurnID)
        {
        }

        public void SendGamePreparedMessage()
        {
        }

        public void SendEmoteMessage(int lockStepTurnID, int emoteIndex)
        {
        }
        #endregion
    }
}
