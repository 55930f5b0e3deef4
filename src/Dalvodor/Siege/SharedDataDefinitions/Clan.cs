/*
 * Holds a clan's stored state (settings, score, members mapped to their ClanRank, and pending
 * invitations) and builds the SiegeMessage objects that announce clan changes. The factory methods
 * only set the message type plus, for actions aimed at one player, that player's id. None of them
 * reads or changes the clan's own fields.
 */
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class Clan
    {
        /// <summary>
        /// Both collections start empty, so MemberCount and invite lookups work on a freshly built
        /// clan.
        /// </summary>
        public Clan()
        {
            Members = new Dictionary<string, ClanRank>();
            InvitedPlayers = new HashSet<string>();
        }

        public string id { get; set; }
        public int Version { get; set; }
        public ClanLocationType LocationType { get; set; }
        public string Location { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Icon { get; set; }
        public int Background { get; set; }
        public int Border { get; set; }
        public int MinimumTier { get; set; }
        public ClanRecruitmentType Recruitment { get; set; }
        public int Score { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// Keyed by string id with one ClanRank each; InvitedPlayers, as a HashSet, ignores
        /// duplicate adds.
        /// </summary>
        public Dictionary<string, ClanRank> Members { get; set; }
        public HashSet<string> InvitedPlayers { get; set; }
        /// <summary>
        /// Derived from Members rather than stored, so it always matches the dictionary; it throws
        /// if Members has been set to null.
        /// </summary>
        public int MemberCount
        {
            get
            {
                return Members.Count;
            }
        }
        public int DonationsCount { get; set; }
        public string ClanTag { get; set; }
        public int RandomizationNumber { get; set; }

        /// <summary>
        /// Puts the player's PublicProfileID in TargetPlayerId, not in affectedPlayerId as the
        /// action messages below do.
        /// </summary>
        public static SiegeMessage GeneratePlayerUpdateMessage(Player player)
        {
            SiegeMessage message = new SiegeMessage()
            {
                messageType = SiegeMessageType.PlayerUpdated,
                TargetPlayerId = player.PublicProfileID,
            };
            return message;
        }

        public static SiegeMessage GenerateClanUpdateMessage()
        {
            SiegeMessage message = new SiegeMessage()
            {
                messageType = SiegeMessageType.ClanUpdated,
            };
            return message;
        }

        public SiegeMessage GenerateLeaveClanMessage(Player leavingPlayer)
        {
            var leaveMessage = new SiegeMessage()
            {
                messageType = SiegeMessageType.LeaveClan,
            };
            return leaveMessage;
        }

        /// <summary>
        /// The kick, promote, demote and invite builders copy the given id string into
        /// affectedPlayerId as is, without checking it against Members or InvitedPlayers.
        /// </summary>
        public SiegeMessage GenerateKickPlayerMessage(Player kickingPlayer, string kickeeID)
        {
            var message = new SiegeMessage()
            {
                messageType = SiegeMessageType.KickPlayer,
                affectedPlayerId = kickeeID,
            };
            return message;
        }

        public SiegeMessage GeneratePromotePlayerMessage(Player promotingPlayer, string promoted)
        {
            var message = new SiegeMessage()
            {
                messageType = SiegeMessageType.PromotePlayer,
                affectedPlayerId = promoted,
            };
            return message;
        }

        public SiegeMessage GenerateDemotePlayerMessage(Player demotingPlayer, string demoted)
        {
            var message = new SiegeMessage()
            {
                messageType = SiegeMessageType.DemotePlayer,
                affectedPlayerId = demoted,
            };
            return message;
        }

        public SiegeMessage GenerateInvitePlayerMessage(Player invitingPlayer, string invited)
        {
            var message = new SiegeMessage()
            {
                messageType = SiegeMessageType.InvitePlayer,
                affectedPlayerId = invited,
            };
            return message;
        }

        /// <summary>
        /// Newtonsoft.Json also writes public get-only properties, so MemberCount appears in the
        /// output alongside Members.
        /// </summary>
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
