// Stand-in for the game's battle relay: TCP on 127.0.0.1:PORT plus a UDP side channel on the same
// port number, speaking the game's own BattleRelayBinarySerializer format. It pairs the two
// players of a match by the match id of their battle tokens, starts the game, then sends one turn
// of 400 ms every 400 ms (or faster, see TurnMilliseconds) carrying every action of that turn, and
// keeps the battle log for replays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Siege.Server
{
    public class BattleRelay
    {
        /// <summary>One lockstep turn: 8 simulation frames of 50 ms.</summary>
        public const int DefaultTurnMilliseconds = 400;
        /// <summary>Between StartGates and StartBattle, the turns the gates take to open (4.8 s).</summary>
        const int GateTurns = 12;
        /// <summary>Wait for the second player's EndBattle once the first has arrived.</summary>
        const int EndWaitMilliseconds = 5000;
        /// <summary>A started battle with nobody connected for this long ends as a draw.</summary>
        const int AbandonMilliseconds = 60000;

        class Seat
        {
            public TcpClient Client;
            public string Secret;
            public IPEndPoint Udp;
            public bool Connected, Ready;
            public NetworkMessage End;
            public DateTime LeftAt;
        }

        class Battle
        {
            public Match Match;
            public readonly Seat[] Seats = new Seat[2];
            public bool Battling;
            public DateTime GatesOpen = DateTime.MaxValue, FirstEnd = DateTime.MaxValue;
            public int Turn;
            public long EndFrame;
            public List<GameAction> Pending = new List<GameAction>();
            public readonly HashSet<long> SeenActions = new HashSet<long>();
            public readonly List<ComboCommand> Turns = new List<ComboCommand>();
            public readonly Dictionary<int, ulong[]> Hashes = new Dictionary<int, ulong[]>();
        }

        readonly SiegeServer server;
        readonly TcpListener tcp;
        readonly UdpClient udp;
        readonly Timer ticker;
        readonly Dictionary<string, Battle> battles = new Dictionary<string, Battle>();
        int ticks;
        int turnMilliseconds = DefaultTurnMilliseconds;
        public readonly int Port;

        public BattleRelay(SiegeServer server, int port)
        {
            this.server = server;
            tcp = SiegeServer.Listen(port, "relay", Read);
            Port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(SiegeServer.Host), Port));
            new Thread(ReceiveUdp) { IsBackground = true, Name = "relay udp" }.Start();
            ticker = new Timer(Tick, null, turnMilliseconds, turnMilliseconds);
        }

        /// <summary>
        /// How often a turn goes out, in real milliseconds (400: the game's own pace). Shorter
        /// runs the relay's clock faster, as a client's loop ticked faster runs its own; the
        /// turns stay the same.
        /// </summary>
        public int TurnMilliseconds
        {
            get { return turnMilliseconds; }
            set
            {
                turnMilliseconds = value;
                ticker.Change(value, value);
            }
        }

        public void Stop()
        {
            ticker.Dispose();
            tcp.Stop();
            udp.Close();
            lock (server.Sync)
            {
                foreach (Seat seat in battles.Values.SelectMany(b => b.Seats).Where(s => s != null))
                {
                    seat.Client.Close();
                }
            }
        }

        void Read(TcpClient client)
        {
            Battle battle = null;
            int seat = -1;
            BattleRelayBinarySerializer serializer = new BattleRelayBinarySerializer();
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte[] length = new byte[4];
                    stream.ReadExactly(length, 0, 4);
                    int bodyLength = BitConverter.ToInt32(length, 0);
                    byte[] frame = new byte[4 + bodyLength];
                    Array.Copy(length, frame, 4);
                    stream.ReadExactly(frame, 4, bodyLength);
                    NetworkMessage message = serializer.DeserializeWithLengthPrefix(new MemoryStream(frame));
                    lock (server.Sync)
                    {
                        if (battle == null)
                        {
                            if (!Identify(client, message, out battle, out seat))
                            {
                                Send(client, new NetworkMessage { messageType = NetworkMessage.MessageType.InvalidMatch });
                                client.Close();
                                return;
                            }
                        }
                        else
                        {
                            Handle(battle, seat, message);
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
                if (battle != null && battle.Seats[seat].Client == client)
                {
                    Disconnected(battle, seat);
                }
            }
        }

        /// <summary>
        /// Identification is "profileKey:publicProfileId:bracket:matchGUID:rulesetVersion" plus the
        /// client secret; the seat is the player's place in the match. A reconnect must bring the
        /// same secret.
        /// </summary>
        bool Identify(TcpClient client, NetworkMessage message, out Battle battle, out int seatIndex)
        {
            battle = null;
            seatIndex = -1;
            string[] fields = (message.player0Identification ?? string.Empty).Split(':');
            Match match;
            if (message.messageType != NetworkMessage.MessageType.Identification || fields.Length < 5
                || !server.Matches.TryGetValue(fields[3], out match) || match.Settled || match.Bracket != fields[2])
            {
                return false;
            }
            seatIndex = match.Seat(fields[1]);
            if (seatIndex < 0 || match.ProfileKeys[seatIndex] != fields[0])
            {
                return false;
            }
            if (!battles.TryGetValue(match.Guid, out battle))
            {
                battles[match.Guid] = battle = new Battle { Match = match };
            }
            Seat seat = battle.Seats[seatIndex];
            if (seat != null && seat.Secret != message.player1Identification)
            {
                return false;
            }
            if (seat != null && seat.Connected)
            {
                seat.Client.Close();
            }
            bool rejoin = seat != null && match.Started;
            battle.Seats[seatIndex] = seat = new Seat { Client = client, Secret = message.player1Identification, Connected = true, Udp = seat == null ? null : seat.Udp, End = seat == null ? null : seat.End };
            if (rejoin)
            {
                SendStartGame(battle, seatIndex, battle.Turn);
                Send(battle, 1 - seatIndex, new NetworkMessage { messageType = NetworkMessage.MessageType.PlayerJoined, playerIndex = seatIndex });
                match.Log.playerConnectionEvents.Add(new BattleLog.PlayerConnectionEvent { lockstepFrameNumber = battle.Turn, playerIndex = seatIndex, disconnect = false });
            }
            else if (!match.IsWaiting && battle.Seats.All(s => s != null && s.Connected))
            {
                match.Started = true;
                match.Log.header.players = match.Players.Select(id => server.FindProfile(id).GetPlayerProfile()).ToArray();
                SendStartGame(battle, 0, 0);
                SendStartGame(battle, 1, 0);
            }
            return true;
        }

        void SendStartGame(Battle battle, int seat, int turn)
        {
            Send(battle, seat, new NetworkMessage
            {
                messageType = NetworkMessage.MessageType.StartGame,
                playerIndex = seat,
                gameSeed = battle.Match.Seed,
                lockStepTurnID = turn,
                player0Identification = battle.Match.Players[0],
                player1Identification = battle.Match.Players[1],
                playerAddress = battle.Seats[seat].Client.Client.RemoteEndPoint.ToString()
            });
        }

        void Handle(Battle battle, int seatIndex, NetworkMessage message)
        {
            Seat seat = battle.Seats[seatIndex];
            switch (message.messageType)
            {
                case NetworkMessage.MessageType.StartBattle:
                    seat.Ready = true;
                    if (battle.Battling)
                    {
                        // a rejoining client: go, then every turn it still needs, on TCP only (behind
                        // the go: a datagram could overtake it)
                        Send(battle, seatIndex, new NetworkMessage { messageType = NetworkMessage.MessageType.StartBattle, playerIndex = seatIndex, lockStepTurnID = battle.Turn });
                        for (int turn = Math.Max(0, message.lockStepTurnID); turn < battle.Turns.Count; ++turn)
                        {
                            SendTurn(battle, seatIndex, turn, false);
                        }
                    }
                    else if (battle.Seats.All(s => s != null && s.Ready) && battle.GatesOpen == DateTime.MaxValue)
                    {
                        Send(battle, 0, new NetworkMessage { messageType = NetworkMessage.MessageType.StartGates });
                        Send(battle, 1, new NetworkMessage { messageType = NetworkMessage.MessageType.StartGates });
                        battle.GatesOpen = DateTime.UtcNow.AddMilliseconds(GateTurns * turnMilliseconds);
                    }
                    break;

                case NetworkMessage.MessageType.PlayerActionCommand:
                    Act(battle, seatIndex, message.playerAction);
                    break;

                case NetworkMessage.MessageType.HashValueCommand:
                    ulong[] hashes;
                    if (!battle.Hashes.TryGetValue(message.lockStepTurnID, out hashes))
                    {
                        battle.Hashes[message.lockStepTurnID] = hashes = new ulong[2];
                    }
                    hashes[seatIndex] = message.simulationHashValue;
                    if (hashes[0] != 0 && hashes[1] != 0 && hashes[0] != hashes[1])
                    {
                        Console.WriteLine("relay: match " + battle.Match.Guid + " hashes differ at turn " + message.lockStepTurnID);
                    }
                    Send(battle, seatIndex, new NetworkMessage { messageType = NetworkMessage.MessageType.PlayerHashAcknowledged, playerIndex = seatIndex, lockStepTurnID = message.lockStepTurnID });
                    break;

                case NetworkMessage.MessageType.Emote:
                    // kept in turn order: a replay shows the events of each turn as it comes up
                    List<BattleLog.PlayerEmoteEvent> emotes = battle.Match.Log.playerEmoteEvents;
                    emotes.Insert(emotes.FindLastIndex(e => e.lockstepFrameNumber <= message.lockStepTurnID) + 1, new BattleLog.PlayerEmoteEvent { lockstepFrameNumber = message.lockStepTurnID, playerIndex = seatIndex, emoteIndex = (int)message.gameSeed });
                    Send(battle, 0, message);
                    Send(battle, 1, message);
                    break;

                case NetworkMessage.MessageType.EndBattle:
                    seat.End = message;
                    battle.EndFrame = Math.Max(battle.EndFrame, message.lockStepTurnID);
                    battle.FirstEnd = battle.FirstEnd == DateTime.MaxValue ? DateTime.UtcNow : battle.FirstEnd;
                    Seat other = battle.Seats[1 - seatIndex];
                    if (other.End != null || !other.Connected)
                    {
                        SettleFromReports(battle);
                    }
                    break;
            }
        }

        /// <summary>An action joins the turn being collected once, whether it came by TCP or UDP.</summary>
        void Act(Battle battle, int seatIndex, GameAction action)
        {
            if (battle.Battling && battle.SeenActions.Add(((long)seatIndex << 32) | (uint)action.actionId))
            {
                battle.Pending.Add(action);
            }
        }

        void Disconnected(Battle battle, int seatIndex)
        {
            Seat seat = battle.Seats[seatIndex];
            seat.Connected = false;
            seat.LeftAt = DateTime.UtcNow;
            if (battle.Match.Started && !battle.Match.Settled)
            {
                Send(battle, 1 - seatIndex, new NetworkMessage { messageType = NetworkMessage.MessageType.PlayerDisconnected, playerIndex = seatIndex });
                battle.Match.Log.playerConnectionEvents.Add(new BattleLog.PlayerConnectionEvent { lockstepFrameNumber = battle.Turn, playerIndex = seatIndex, disconnect = true });
                if (battle.Seats[1 - seatIndex].End != null)
                {
                    SettleFromReports(battle);
                }
            }
        }

        void ReceiveUdp()
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try
                {
                    datagram = udp.Receive(ref from);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                try
                {
                    MemoryStream stream = new MemoryStream(datagram);
                    string matchGuid, secret;
                    Battle battle;
                    lock (server.Sync)
                    {
                        if (!BattleRelayBinarySerializer.ReadUDPStarter(stream, out matchGuid, out secret) || !battles.TryGetValue(matchGuid, out battle))
                        {
                            continue;
                        }
                        int seatIndex = Array.FindIndex(battle.Seats, s => s != null && s.Secret == secret);
                        if (seatIndex < 0)
                        {
                            continue;
                        }
                        battle.Seats[seatIndex].Udp = from;
                        while (stream.Position < stream.Length)
                        {
                            NetworkMessage message = BattleRelayBinarySerializer.ReadUDPMessage(stream);
                            if (message.messageType == NetworkMessage.MessageType.PlayerActionCommand)
                            {
                                Act(battle, seatIndex, message.playerAction);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // a broken datagram
                }
            }
        }

        /// <summary>Every turn: open the gates that are due, send each running battle its next turn, end stalled ones.</summary>
        void Tick(object state)
        {
            lock (server.Sync)
            {
                bool keepAlive = ++ticks % 5 == 0;
                foreach (Battle battle in battles.Values.ToList())
                {
                    if (battle.Match.Settled)
                    {
                        // cancelled while waiting
                        battles.Remove(battle.Match.Guid);
                        continue;
                    }
                    if (!battle.Battling && DateTime.UtcNow >= battle.GatesOpen)
                    {
                        battle.Battling = true;
                        Send(battle, 0, new NetworkMessage { messageType = NetworkMessage.MessageType.StartBattle, playerIndex = 0 });
                        Send(battle, 1, new NetworkMessage { messageType = NetworkMessage.MessageType.StartBattle, playerIndex = 1 });
                    }
                    else if (battle.Battling)
                    {
                        ComboCommand command = new ComboCommand { gameActions = battle.Pending };
                        battle.Pending = new List<GameAction>();
                        battle.Turns.Add(command);
                        if (command.gameActions.Count > 0)
                        {
                            battle.Match.Log.lockstepFrameActions.Add(new BattleLog.LockstepFrameActions { lockstepFrameNumber = battle.Turn, frameActions = new List<GameAction>(command.gameActions) });
                        }
                        for (int seat = 0; seat < 2; ++seat)
                        {
                            if (battle.Seats[seat].Ready)
                            {
                                SendTurn(battle, seat, battle.Turn);
                            }
                        }
                        battle.Turn++;
                    }
                    if (keepAlive)
                    {
                        Send(battle, 0, new NetworkMessage { messageType = NetworkMessage.MessageType.KeepAlive });
                        Send(battle, 1, new NetworkMessage { messageType = NetworkMessage.MessageType.KeepAlive });
                    }
                    if (battle.FirstEnd != DateTime.MaxValue && DateTime.UtcNow > battle.FirstEnd.AddMilliseconds(EndWaitMilliseconds))
                    {
                        SettleFromReports(battle);
                    }
                    else if (battle.Match.Started && battle.Seats.All(s => !s.Connected && DateTime.UtcNow > s.LeftAt.AddMilliseconds(AbandonMilliseconds)))
                    {
                        SettleNow(battle.Match, new NetworkMessageCompletion { Reason = BattleCompletedReason.LostConnection, Winner = WinningPlayer.Draw });
                    }
                }
            }
        }

        void SendTurn(Battle battle, int seat, int turn, bool udpToo = true)
        {
            NetworkMessage message = new NetworkMessage { messageType = NetworkMessage.MessageType.RequestConfirmCommand, playerIndex = 0, lockStepTurnID = turn, command = battle.Turns[turn] };
            Send(battle, seat, message);
            Seat target = battle.Seats[seat];
            if (udpToo && target.Udp != null)
            {
                MemoryStream datagram = new MemoryStream();
                BattleRelayBinarySerializer.WriteUDPStarter(datagram, battle.Match.Guid, target.Secret);
                BattleRelayBinarySerializer.WriteUDPMessage(datagram, message);
                try
                {
                    udp.Send(datagram.ToArray(), (int)datagram.Length, target.Udp);
                }
                catch (Exception)
                {
                    // UDP is best effort; TCP carries the same turn
                }
            }
        }

        /// <summary>Both players' reports agree, or one report stands alone; reports that differ end as a draw by bad state.</summary>
        void SettleFromReports(Battle battle)
        {
            NetworkMessage.CompletionInfo[] reports = battle.Seats.Where(s => s != null && s.End != null).Select(s => s.End.gameCompletionInfo).ToArray();
            NetworkMessage.CompletionInfo info = reports[0];
            bool agree = reports.All(r => r.winner == info.winner && r.completedReason == info.completedReason);
            SettleNow(battle.Match, new NetworkMessageCompletion
            {
                Reason = agree ? info.completedReason : BattleCompletedReason.BadState,
                Winner = agree ? info.winner : WinningPlayer.Draw,
                Points0 = info.player0DestructionPoints,
                Points1 = info.player1DestructionPoints
            });
        }

        /// <summary>Settles the match (once) and tells both clients their results are ready.</summary>
        public void SettleNow(Match match, NetworkMessageCompletion completion)
        {
            if (match.Settled)
            {
                return;
            }
            Battle battle;
            battles.TryGetValue(match.Guid, out battle);
            server.Settle(match, completion, battle == null ? 0 : battle.EndFrame);
            if (battle == null)
            {
                return;
            }
            battles.Remove(match.Guid);
            for (int seat = 0; seat < 2; ++seat)
            {
                Send(battle, seat, new NetworkMessage
                {
                    messageType = NetworkMessage.MessageType.EndBattle,
                    playerIndex = seat,
                    lockStepTurnID = (int)battle.EndFrame,
                    gameCompletionInfo = new NetworkMessage.CompletionInfo { completedReason = completion.Reason, winner = completion.Winner, player0DestructionPoints = completion.Points0, player1DestructionPoints = completion.Points1 }
                });
            }
        }

        void Send(Battle battle, int seat, NetworkMessage message)
        {
            Seat target = battle.Seats[seat];
            if (target != null && target.Connected)
            {
                Send(target.Client, message);
            }
        }

        static void Send(TcpClient client, NetworkMessage message)
        {
            try
            {
                byte[] bytes = BattleRelayBinarySerializer.SerializeWithLengthPrefix(message);
                client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                // its reader notices the broken connection
            }
        }
    }
}
