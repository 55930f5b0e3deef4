// Stand-in for the game's clan chat server: TCP on 127.0.0.1:PORT carrying length-prefixed JSON
// SiegeMessages (the game's ClanChatBinarySerializer). A player who authenticates with the chat
// token from the web API joins the clan's room; chat, donation requests and donations, replays,
// friendly battles and the clan's management messages are relayed to the clan's members.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Siege.Server
{
    public class ClanChat
    {
        /// <summary>History kept per clan, as many as the client keeps.</summary>
        const int HistoryLength = 75;

        class Connection
        {
            public TcpClient Client;
            public Player Player;
            public string ClanId;
        }

        readonly SiegeServer server;
        readonly TcpListener tcp;
        readonly List<Connection> connections = new List<Connection>();
        readonly Dictionary<string, Player> chatGuids = new Dictionary<string, Player>();
        readonly Dictionary<string, List<SiegeMessage>> history = new Dictionary<string, List<SiegeMessage>>();
        readonly Dictionary<string, SiegeMessage> friendlyBattles = new Dictionary<string, SiegeMessage>();
        public readonly int Port;

        MetaRuleset Meta { get { return server.Meta; } }

        public ClanChat(SiegeServer server, int port)
        {
            this.server = server;
            tcp = SiegeServer.Listen(port, "chat", client => Read(new Connection { Client = client }));
            Port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        }

        public void Stop()
        {
            tcp.Stop();
            lock (server.Sync)
            {
                connections.ForEach(c => c.Client.Close());
            }
        }

        /// <summary>The last field of the chat token; the client brings it back when it authenticates.</summary>
        public string NewChatGuid(Player p)
        {
            string guid = server.NewId();
            chatGuids[guid] = p;
            return guid;
        }

        public List<string> OnlineMembers(string clanId)
        {
            return connections.Where(c => c.ClanId == clanId).Select(c => c.Player.PublicProfileID).Distinct().ToList();
        }

        #region Membership

        public void AddMember(Clan clan, Player p, ClanRank rank)
        {
            clan.Members[p.PublicProfileID] = rank;
            clan.InvitedPlayers.Remove(p.PublicProfileID);
            p.ClanID = clan.id;
            p.ClanName = clan.Name;
            Notify(clan, "ClanJoinPlayerMsg", p, null);
            Broadcast(clan.id, Clan.GenerateClanUpdateMessage());
        }

        /// <summary>Takes the player out of their clan; a clan left without a leader gets its first member as leader.</summary>
        public void Leave(Player p)
        {
            Clan clan = server.FindClan(p.ClanID);
            if (clan == null)
            {
                return;
            }
            Notify(clan, "ClanLeavePlayerMsg", p, null);
            Remove(clan, p);
        }

        void Remove(Clan clan, Player p)
        {
            clan.Members.Remove(p.PublicProfileID);
            p.ClanID = null;
            p.ClanName = null;
            p.Inbox.ClearInboxWhenLeavingClan();
            foreach (Connection connection in connections.Where(c => c.Player == p))
            {
                connection.ClanId = null;
            }
            SendTo(p, Clan.GeneratePlayerUpdateMessage(p));
            if (clan.MemberCount == 0)
            {
                server.Clans.Remove(clan.id);
                return;
            }
            if (!clan.Members.ContainsValue(ClanRank.Leader))
            {
                clan.Members[clan.Members.Keys.First()] = ClanRank.Leader;
            }
            Broadcast(clan.id, Clan.GenerateClanUpdateMessage());
        }

        #endregion

        #region Connections

        void Read(Connection connection)
        {
            try
            {
                NetworkStream stream = connection.Client.GetStream();
                while (true)
                {
                    byte[] prefix = new byte[4];
                    stream.ReadExactly(prefix, 0, 4);
                    int length = BitConverter.ToInt32(prefix, 0);
                    byte[] body = new byte[length];
                    stream.ReadExactly(body, 0, length);
                    SiegeMessage message = length == 0 ? new SiegeMessage() : ClanChatBinarySerializer.DeserializeFromBuffer(body, 0, length);
                    lock (server.Sync)
                    {
                        if (connection.Player == null)
                        {
                            if (!Authenticate(connection, message))
                            {
                                break;
                            }
                        }
                        else
                        {
                            Handle(connection, message);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // closed or broken connection
            }
            lock (server.Sync)
            {
                connections.Remove(connection);
                connection.Client.Close();
            }
        }

        /// <summary>
        /// RequestAuthentication must name the session's player, their clan and a chat token given
        /// to them; the answer is ConnectionAccepted, the clan's history, then a HeartBeat.
        /// </summary>
        bool Authenticate(Connection connection, SiegeMessage message)
        {
            Player session, owner;
            if (message.messageType != SiegeMessageType.RequestAuthentication || message.sessionToken == null
                || !server.Sessions.TryGetValue(message.sessionToken, out session) || session.PublicProfileID != message.InitiatingPlayer
                || session.ClanID == null || session.ClanID != message.ClanId
                || message.chatGUID == null || !chatGuids.TryGetValue(message.chatGUID, out owner) || owner != session)
            {
                return false;
            }
            connection.Player = session;
            connection.ClanId = session.ClanID;
            connections.Add(connection);
            Send(connection, new SiegeMessage { messageType = SiegeMessageType.ConnectionAccepted, TargetPlayerId = session.PublicProfileID });
            foreach (SiegeMessage old in History(session.ClanID))
            {
                SiegeMessage copy = JsonConvert.DeserializeObject<SiegeMessage>(JsonConvert.SerializeObject(old));
                copy.isHistoricalMessage = true;
                Send(connection, copy);
            }
            Send(connection, new SiegeMessage { messageType = SiegeMessageType.HeartBeat });
            return true;
        }

        List<SiegeMessage> History(string clanId)
        {
            List<SiegeMessage> list;
            if (!history.TryGetValue(clanId, out list))
            {
                history[clanId] = list = new List<SiegeMessage>();
            }
            return list;
        }

        #endregion

        #region Messages

        void Handle(Connection connection, SiegeMessage message)
        {
            Player sender = connection.Player;
            Clan clan = server.FindClan(sender.ClanID);
            if (clan == null)
            {
                return;
            }
            ClanRank rank = clan.Members[sender.PublicProfileID];
            Player affected = server.FindProfile(message.affectedPlayerId);
            ClanRank affectedRank = affected != null && clan.Members.ContainsKey(affected.PublicProfileID) ? clan.Members[affected.PublicProfileID] : ClanRank.Member;
            switch (message.messageType)
            {
                case SiegeMessageType.HeartBeat:
                    Send(connection, new SiegeMessage { messageType = SiegeMessageType.HeartBeat });
                    break;

                case SiegeMessageType.Chat:
                case SiegeMessageType.ShareReplay:
                    Stamp(message, clan, sender);
                    Broadcast(clan.id, message);
                    break;

                case SiegeMessageType.DonationRequest:
                    RequestDonation(clan, sender, message);
                    break;

                case SiegeMessageType.DonateCardToRequest:
                    Donate(clan, sender, message);
                    break;

                case SiegeMessageType.JoinFriendlyBattle:
                    FriendlyBattle(clan, sender, message);
                    break;

                case SiegeMessageType.LeaveClan:
                    Leave(sender);
                    break;

                case SiegeMessageType.KickPlayer:
                    if (affected != null && clan.Members.ContainsKey(affected.PublicProfileID) && rank <= ClanRank.Moderator && rank < affectedRank)
                    {
                        Notify(clan, "ClanKickPlayerMsg", sender, affected);
                        affected.Inbox.AddKickedNotification(DateTime.UtcNow, sender.DisplayName, clan.Name);
                        Remove(clan, affected);
                    }
                    break;

                case SiegeMessageType.PromotePlayer:
                case SiegeMessageType.DemotePlayer:
                    bool promote = message.messageType == SiegeMessageType.PromotePlayer;
                    ClanRank newRank = promote ? affectedRank - 1 : affectedRank + 1;
                    // a leader who promotes a moderator hands over the lead (the game warns first) and becomes a moderator
                    bool handOver = promote && rank == ClanRank.Leader && affectedRank == ClanRank.Moderator;
                    if (affected != null && clan.Members.ContainsKey(affected.PublicProfileID) && rank <= ClanRank.Moderator && rank < affectedRank
                        && (newRank > rank || handOver) && newRank <= ClanRank.Member)
                    {
                        clan.Members[affected.PublicProfileID] = newRank;
                        if (handOver)
                        {
                            clan.Members[sender.PublicProfileID] = ClanRank.Moderator;
                        }
                        Notify(clan, promote ? "ClanPromotePlayerMsg" : "ClanDemotePlayerMsg", sender, affected);
                        Broadcast(clan.id, Clan.GenerateClanUpdateMessage());
                    }
                    break;

                case SiegeMessageType.InvitePlayer:
                    if (affected != null && sender.CanInviteToClan(affected.PublicProfileID, clan, Meta))
                    {
                        clan.InvitedPlayers.Add(affected.PublicProfileID);
                        affected.Inbox.AddClanInvite(DateTime.UtcNow, clan.Name, clan.id, sender.DisplayName, sender.PublicProfileID);
                        SendTo(affected, Clan.GeneratePlayerUpdateMessage(affected));
                    }
                    break;

                case SiegeMessageType.ChangeClanOptions:
                    if (rank <= ClanRank.Moderator && message.newClanOptions != null)
                    {
                        ClanOptions options = message.newClanOptions;
                        clan.Name = options.Name;
                        clan.Description = options.Description;
                        clan.Icon = options.Icon;
                        clan.Background = options.Background;
                        clan.Border = options.Border;
                        clan.MinimumTier = options.MinimumTier;
                        clan.LocationType = options.LocationType;
                        clan.Location = options.Location;
                        clan.Recruitment = options.Recruitment;
                        foreach (Player member in clan.Members.Keys.Select(server.FindProfile))
                        {
                            member.ClanName = clan.Name;
                        }
                        Broadcast(clan.id, Clan.GenerateClanUpdateMessage());
                    }
                    break;

                case SiegeMessageType.SendClanMessage:
                    foreach (Player member in clan.Members.Keys.Select(server.FindProfile).Where(m => string.IsNullOrEmpty(message.TargetPlayerId) || m.PublicProfileID == message.TargetPlayerId))
                    {
                        if (string.IsNullOrEmpty(message.TargetPlayerId))
                        {
                            member.Inbox.AddClanMessage(DateTime.UtcNow, clan.Name, clan.id, sender.DisplayName, sender.PublicProfileID, message.MessageHeader, message.MessageText);
                        }
                        else
                        {
                            member.Inbox.AddClanMessageDirect(DateTime.UtcNow, clan.Name, clan.id, sender.DisplayName, sender.PublicProfileID, message.MessageHeader, message.MessageText);
                        }
                        SendTo(member, Clan.GeneratePlayerUpdateMessage(member));
                    }
                    break;
            }
        }

        /// <summary>
        /// A request for one rarity's card count the player's tier allows, at most once per the
        /// rarity's donation hours.
        /// </summary>
        void RequestDonation(Clan clan, Player sender, SiegeMessage message)
        {
            ClanRuleset rules = Meta.clanRuleset;
            MetaCardRule card = Meta.GetCardRule(message.CardRequest);
            int tier = sender.PlayerProgress.Tier;
            int allowed = 0, hours = 0;
            switch (card == null ? Rarity.Heroic : card.Rarity)
            {
                case Rarity.Common: allowed = rules.commonCardRequestLimitByTier[tier]; hours = rules.commonDonationHours; break;
                case Rarity.Uncommon: allowed = rules.uncommonCardRequestLimitByTier[tier]; hours = rules.uncommonDonationHours; break;
                case Rarity.Rare: allowed = rules.rareCardRequestLimitByTier[tier]; hours = rules.rareDonationHours; break;
                case Rarity.Titan: allowed = rules.titanCardRequestLimitByTier[tier]; hours = rules.titanDonationHours; break;
            }
            if (allowed <= 0 || DateTime.UtcNow < sender.NextDonationRequestTime)
            {
                return;
            }
            sender.NextDonationRequestTime = DateTime.UtcNow.AddHours(hours);
            Stamp(message, clan, sender);
            message.TotalAllowed = allowed;
            message.TotalDonated = 0;
            Broadcast(clan.id, message);
            // the requester's game takes the new request time (its request panel counts down to it)
            SendTo(sender, Clan.GeneratePlayerUpdateMessage(sender));
        }

        /// <summary>
        /// One card from the donor to the requester, paying the donor the rarity's gold and
        /// experience (Player.CanDonateCard keeps within the daily limit); both get PlayerUpdated.
        /// </summary>
        void Donate(Clan clan, Player donor, SiegeMessage message)
        {
            SiegeMessage request = History(clan.id).FirstOrDefault(m => m.id == message.targetSiegeMessageId && m.messageType == SiegeMessageType.DonationRequest);
            Player requester = request == null ? null : server.FindProfile(request.InitiatingPlayer);
            Card card = donor.GetCardById(request == null ? CardId.None : request.CardRequest, false);
            if (requester == null || requester == donor || card == null || card.Quantity < 1 || request.TotalDonated >= request.TotalAllowed)
            {
                return;
            }
            Rarity rarity = Meta.GetCardRule(card.CardId).Rarity;
            if (!donor.CanDonateCard(Meta, rarity))
            {
                return;
            }
            ClanRuleset rules = Meta.clanRuleset;
            int gold = rarity == Rarity.Common ? rules.commonCardDonationGoldReward : rarity == Rarity.Uncommon ? rules.uncommonCardDonationGoldReward : rarity == Rarity.Rare ? rules.rareCardDonationGoldReward : rules.titanCardDonationGoldReward;
            int experience = rarity == Rarity.Common ? rules.commonCardDonationExperienceReward : rarity == Rarity.Uncommon ? rules.uncommonCardDonationExperienceReward : rarity == Rarity.Rare ? rules.rareCardDonationExperienceReward : rules.titanCardDonationExperienceReward;
            card.Quantity--;
            Card received = requester.GetCardById(card.CardId, true);
            received.Quantity++;
            received.TotalReceived++;
            donor.PlayerProgress.Gold += gold;
            donor.AddExperience(Meta, experience);
            donor.Stats.DonationGoldEarnedToday += gold;
            donor.Stats.CardsDonatedToday++;
            donor.Stats.TotalDonated++;
            requester.Stats.TotalDonationsRecieved++;
            clan.DonationsCount++;
            request.TotalDonated++;
            server.QueueAction(donor, new ProcessedAction { donationGoldReward = gold, donationXPReward = experience, donationRequestID = request.id });
            Broadcast(clan.id, request);
            SiegeMessage donorUpdate = Clan.GeneratePlayerUpdateMessage(donor);
            donorUpdate.targetSiegeMessageId = request.id;
            SendTo(donor, donorUpdate);
            SendTo(requester, Clan.GeneratePlayerUpdateMessage(requester));
        }

        /// <summary>
        /// "create" shows the challenge card to the clan; "join" sends the clan a JoinFriendlyBattle
        /// naming each of the two players with the creator's battle token: each of them joins on the
        /// one naming him, and every hub takes the other as the challenge taken.
        /// </summary>
        void FriendlyBattle(Clan clan, Player sender, SiegeMessage message)
        {
            if (message.MessageHeader == "create")
            {
                Stamp(message, clan, sender);
                // the card names itself: a clan mate's join and the hub's row removal name it back
                message.targetSiegeMessageId = message.id;
                friendlyBattles[message.id] = message;
                Broadcast(clan.id, message);
                return;
            }
            SiegeMessage card;
            if (message.MessageHeader != "join" || message.targetSiegeMessageId == null || !friendlyBattles.TryGetValue(message.targetSiegeMessageId, out card) || card.InitiatingPlayer == sender.PublicProfileID)
            {
                return;
            }
            friendlyBattles.Remove(card.id);
            foreach (Player player in new[] { server.FindProfile(card.InitiatingPlayer), sender })
            {
                Broadcast(clan.id, new SiegeMessage { id = server.NewId(), messageType = SiegeMessageType.JoinFriendlyBattle, ClanId = clan.id, Date = DateTime.UtcNow, TargetPlayerId = player.PublicProfileID, chatGUID = card.chatGUID, targetSiegeMessageId = card.id });
            }
        }

        void Stamp(SiegeMessage message, Clan clan, Player sender)
        {
            message.id = server.NewId();
            message.ClanId = clan.id;
            message.Date = DateTime.UtcNow;
            message.InitiatingPlayer = sender.PublicProfileID;
            message.InitiatingPlayerRank = clan.Members[sender.PublicProfileID];
            message.PlayerName = sender.DisplayName;
            message.sessionToken = null;
        }

        /// <summary>A SystemNotification whose text is the key the client localizes.</summary>
        void Notify(Clan clan, string key, Player actor, Player affected)
        {
            SiegeMessage message = new SiegeMessage { messageType = SiegeMessageType.SystemNotification, MessageText = key };
            Stamp(message, clan, actor);
            if (affected != null)
            {
                message.affectedPlayerId = affected.PublicProfileID;
                message.affectedPlayerName = affected.DisplayName;
                message.affectedPlayerRank = clan.Members.ContainsKey(affected.PublicProfileID) ? clan.Members[affected.PublicProfileID] : ClanRank.Member;
            }
            Broadcast(clan.id, message);
        }

        /// <summary>To every member in the room; persistent messages also go into the clan's history.</summary>
        void Broadcast(string clanId, SiegeMessage message)
        {
            if (SiegeMessage.IsPersistentMessage(message))
            {
                List<SiegeMessage> list = History(clanId);
                list.RemoveAll(m => m.id == message.id);
                list.Add(message);
                if (list.Count > HistoryLength)
                {
                    list.RemoveAt(0);
                }
            }
            foreach (Connection connection in connections.Where(c => c.ClanId == clanId))
            {
                Send(connection, message);
            }
        }

        void SendTo(Player p, SiegeMessage message)
        {
            foreach (Connection connection in connections.Where(c => c.Player == p))
            {
                Send(connection, message);
            }
        }

        static void Send(Connection connection, SiegeMessage message)
        {
            try
            {
                byte[] bytes = ClanChatBinarySerializer.SerializeWithLengthPrefix(message);
                connection.Client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                // its reader notices the broken connection
            }
        }

        #endregion
    }
}
