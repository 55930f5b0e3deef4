/*
 * Serializable records of a match. GameAction holds one player input tied to a target simulation
 * frame, and BattleHeader holds the match outcome. BattleLog gathers the header, the ruleset id,
 * the game seed and the per-frame action, connection and emote event lists. The header and the log
 * each serialize themselves to JSON through ToString.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    [Serializable]
    public class GameAction
    {
        public int playerId;
        public CardId cardId;
        // Position of card lift. Used to calculate if card was successfully deployed.
        public long actionPositionX;
        public long actionPositionY;
        // The frame of simulation that the card should appear / spawn.
        public int targetSimulationFrame;
        /// <summary>
        /// To identify a card deploy action from other action types
        /// </summary>
        public int actionId;
        public int emoteIndex;
    }

    #region BattleLogClasses
    public class BattleHeader
    {
        /// <summary>
        /// Stamped by the constructor. When Newtonsoft deserializes, it sets the stored
        /// headerVersion after construction, so an older header keeps its own number and one
        /// without the field reads as current.
        /// </summary>
        public const int CurrentHeaderVersion = 0;
				
        public BattleHeader()
        {
            this.headerVersion = BattleHeader.CurrentHeaderVersion;
        }

        public int headerVersion { get; set; }

        public DateTime matchTime { get; set; }
        //match bracket the players faught in
        public string matchBracket { get; set; }
        public string matchGUID { get; set; }
        public PlayerProfile[] players { get; set; }
        public BattleCompletedReason completionReason { get; set; }
        public WinningPlayer winningPlayer { get; set; }
        /// <summary>
        /// These score fields cover exactly two players, player 0 and player 1.
        /// </summary>
        public int player0DestructionPoints { get; set; }

        public int player1DestructionPoints { get; set; }
        public int player0VictoryPointDelta { get; set; }
        public int player1VictoryPointDelta { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class BattleLog
    {
        public const int CurrentLogVersion = 1;
        public class LockstepFrameActions
        {
            /// <summary>
            /// Groups a frame's actions under the lockstep frame number they belong to.
            /// </summary>
            public int lockstepFrameNumber { get; set; }
            public List<GameAction> frameActions { get; set; }
        }

        public class PlayerConnectionEvent
        {
            public int lockstepFrameNumber { get; set; }
            public int playerIndex { get; set; }
            public bool disconnect { get; set; }
        }

        public class PlayerEmoteEvent
        {
            public int lockstepFrameNumber { get; set; }
            public int playerIndex { get; set; }
            public int emoteIndex { get; set; }
        }

        public BattleLog()
        {
            // Same scheme as the header: a log read from JSON keeps its stored logVersion and
            // reads as CurrentLogVersion only when the field is absent.
            this.logVersion = BattleLog.CurrentLogVersion;
        }

        public int logVersion { get; set; }

        public BattleHeader header { get; set; }
        public string rulesetId { get; set; }
        public uint gameSeed { get; set; }
        public List<LockstepFrameActions> lockstepFrameActions { get; set; }
        public long lastSimulationFrame { get; set; }
        public List<PlayerConnectionEvent> playerConnectionEvents { get; set; }
        public List<PlayerEmoteEvent> playerEmoteEvents { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    #endregion
}
