/*
 * Describes one message exchanged between game peers: a MessageType tag plus a flat set of
 * optional fields. These include seed, player index, lockstep turn, a ComboCommand, a single
 * GameAction, a simulation hash value and end-of-battle CompletionInfo. Which fields carry meaning
 * depends on the message type, and the class itself enforces no pairing between them.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class NetworkMessage
    {
        /// <summary>
        /// End-of-battle result: the reason the battle ended, the winner and each player's
        /// destruction points.
        /// </summary>
        public class CompletionInfo
        {
            public BattleCompletedReason completedReason;
            public WinningPlayer winner;
            public int player0DestructionPoints;
            public int player1DestructionPoints;
            public CompletionInfo()
            {
            }
        }

        /// <summary>
        /// Members take the values 0, 1, 2 and so on in declaration order, so inserting or
        /// reordering members changes those values.
        /// </summary>
        public enum MessageType
        {
            KeepAlive,
            Identification,
            StartGame,
            StartBattle,

            RequestConfirmCommand,
            NotifyConfirmCommand,
            EndBattle,

            HashValueCommand,
            PlayerActionCommand,
            
            PlayerDisconnected,
            
            PlayerJoined,
            PlayerActionAcknowledged,
            PlayerHashAcknowledged,
            CatchUpQuickly,
            StartGates,
            BattleExperience,
            Emote,
            InvalidMatch,
        }
        
        public NetworkMessage()
        {
        }

        public NetworkMessage.MessageType messageType { get; set; }
        public uint gameSeed { get; set; }
        public int playerIndex { get; set; }
        public int lockStepTurnID { get; set; }
        public ComboCommand command { get; set; }

        public string player0Identification { get; set; }
        public string player1Identification { get; set; }
        public string playerAddress { get; set; }

        public ulong simulationHashValue { get; set; }

        public GameAction playerAction { get; set; }

        public CompletionInfo gameCompletionInfo { get; set; }
    }
}
