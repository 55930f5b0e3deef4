/*
 * Holds one replay's details as VirtualEntryData: a match identifier, each player's display and
 * clan names, three integer clan background, border and icon values per player, and a send time.
 */
using System;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ReplayEntryData : VirtualEntryData
    {
        public DebugReplayUI DebugReplayUI;

        public string MatchGUID { get; set; }

        public string P1DisplayName { get; set; }

        public string P1ClanName { get; set; }

        public string P2DisplayName { get; set; }

        public string P2ClanName { get; set; }

        /// <summary>
        /// The P1 and P2 values are plain ints that are stored without any range checks here.
        /// </summary>
        public int P1ClanBackground { get; set; }

        public int P1ClanBorder { get; set; }

        public int P1ClanIcon { get; set; }

        public int P2ClanBackground { get; set; }

        public int P2ClanBorder { get; set; }

        public int P2ClanIcon { get; set; }

        public DateTime TimeSent { get; set; }
    }
}
