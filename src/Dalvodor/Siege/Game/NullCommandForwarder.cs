/*
 * A command forwarder whose player actions do nothing, so input through it never reaches the
 * simulation or the mana records. It still hands out action ids with the same scheme as the other
 * forwarders: seeded with the player index, stepping by 2.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class NullCommandForwarder : ICommandForwarder
    {
        public int commandPlayerId { get; private set; }
        private int actionId;

        public NullCommandForwarder(GameSimulationContext gameSimulationContext, int playerIndex)
        {
            this.commandPlayerId = playerIndex;
            this.actionId = playerIndex;
        }

        public int GetNextActionId()
        {
            this.actionId += 2;
            return actionId;
        }

        // For playback only - change the index we generate commands for
        public void ChangePlayerIndex(int newPlayerIndex)
        {
            // This changes only the reported player id. The action id counter keeps its old value
            // and parity.
            this.commandPlayerId = newPlayerIndex;
        }

        public void PlayerActionPlayCard(int cardIndex, Vector2Fixed gameSpace) {}

        public void PlayerActionSpawnUnit(int unitIndex) {}
    }
}
