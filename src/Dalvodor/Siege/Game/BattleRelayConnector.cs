/*
 * Connects one battle client to a relay server and passes lockstep commands, confirmations and
 * battle milestones between it and the game's event handler. StartConnectionProcess parses a
 * colon-separated token, opens a serialized TCP connection and, once it connects, sends an
 * identification message and opens a UDP socket to the same relay endpoint. Process must be called
 * regularly: it pumps TCP messages, drains UDP datagrams, sends keep-alives when nothing else went
 * out, and drops the connection when the relay goes silent. The state value gates which send
 * methods act, and incoming StartGame and StartBattle messages move it forward. Hash
 * acknowledgements feed round-trip ping statistics.
 */
#define CONNECTION_LOGGING
using Dalvodor.Lockstep.Simulation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// This class manages battle relay connections that send commands between battle clients and
    /// serialization of those commands. OnConnectionComplete(), OnConnectionError(), and
    /// OnReadMessage() may be called from a worker thread. We don't have to lock on message
    /// passing variables because we never read values from the worker thread, since messages are
    /// only sent between Update(). For state variables, it doesn't matter because only the worker
    /// thread will read/write them.
    /// </summary>
    public class BattleRelayConnector : INetworkMessenger
    {
        /// <summary>
        /// Counters come from the serializer instance that StartConnectionProcess hands to the TCP
        /// connection, so they track what that serializer reports for the relay traffic.
        /// </summary>
        public int packetsSent
        {
            get { return serializer.packetsSent; }
        }

        public long bytesSent
        {
            get { return serializer.bytesSent; }
        }

        public int packetsReceived
        {
            get { return serializer.packetsReceived; }
        }

        public long bytesReceived
        {
            get { return serializer.bytesReceived; }
        }

        /// <summary>
        /// Lowest ping recorded by AddPingTime since the last ClearPingStatistics; 0 until the
        /// first hash acknowledgement arrives.
        /// </summary>
        public int minimumPing { get; private set; }

        /// <summary>
        /// Highest ping recorded since the last ClearPingStatistics; starts at 0, which any
        /// recorded sample replaces.
        /// </summary>
        public int maximumPing { get; private set; }

        /// <summary>
        /// Mean round trip in milliseconds over all acknowledged hash messages.
        /// </summary>
        public int averagePing {
            get {
                // No samples yet, so report 0 instead of dividing by zero.
                if (pingCount == 0)
                {
                    return 0;
                }

                // Integer division truncates: a total of 650 over 3 samples gives 216.
                return (int)(pingTotal / pingCount);
            }
        }

        /// <summary>
        /// Share of acknowledged pings above warningPingThreshold, from 0 to 1; for example 1 slow
        /// sample out of 4 gives 0.25.
        /// </summary>
        public float overThresholdFraction {
            get {
                if (pingCount == 0)
                {
                    return 0f;
                }

                // The cast to float keeps the division from truncating to 0.
                return (overThresholdCount / (float)pingCount);
            }
        }

        /// <summary>
        /// Defaults only; StartConnectionProcess overwrites the address and port with fields 1 and
        /// 2 of the token.
        /// </summary>
        private string relayAddress = "127.0.0.1";
        private int relayPort = 14000;
        /// <summary>
        /// Bracket, match id and ruleset version are replaced from token fields 3 to 5 and are
        /// echoed back to the relay in the identification message.
        /// </summary>
        public string matchBracket = "dummyBracket";
        public string matchGUID = "dummy";
        public string matchRulesetVersion = string.Empty;
        public string clientSecret = string.Empty;

        public string profileKey;
        public string publicProfileId;
        /// <summary>
        /// Milliseconds without any TCP message from the relay before Process disconnects; at twice
        /// this value it raises a connection error instead.
        /// </summary>
        public int millisecondsSinceLastRelayMessageTimeout = 30000;

        /// <summary>
        /// Milliseconds of outgoing TCP silence after which Process sends a KeepAlive; compared
        /// with a strict greater-than.
        /// </summary>
        public int heartbeatSendInterval = 2000;

#region Connection state
        /// <summary>
        /// Order matters only as a name set here; the code compares states by equality and switch
        /// cases, never by value ranges.
        /// </summary>
        public enum ConnectionState {
            /// <summary>
            /// First member, so it is the default value of state before StartConnectionProcess
            /// runs.
            /// </summary>
            StartingUp,
            Connecting,
            WaitingForOpponent,
            Setup,
            ReadyForBattle,
            Battling,
            BattleComplete,
            Disconnected
        }

        /// <summary>
        /// Written by StartConnectionProcess, the connection callbacks, OnReadMessage,
        /// NotifyBattleCompleted and DisconnectFromBattleRelay; send methods check it before
        /// writing.
        /// </summary>
        public ConnectionState state {
            get;
            private set;
        }
        /// <summary>
        /// Assigned from the StartGame message; stays 0 until then and is stamped on every outgoing
        /// command.
        /// </summary>
        public int localPlayerIndex {
            get;
            private set;
        }
        public string localPlayerAddress {
            get;
            private set;
        }

        /// <summary>
        /// Null before StartConnectionProcess and after Destroy or DisconnectFromBattleRelay;
        /// Process and ProcessUDPMessages skip their work while it is null.
        /// </summary>
        private SerializedConnection<NetworkMessage> relayConnection;

        /// <summary>
        /// Times the UDP heartbeat; restarted after each UDP heartbeat send so one goes out roughly
        /// every UDPHeartbeatInterval.
        /// </summary>
        private System.Diagnostics.Stopwatch UDPHeartbeat = new System.Diagnostics.Stopwatch();
        private const long UDPHeartbeatInterval = 2000L;
        /// <summary>
        /// Restarted by every incoming TCP message, keep-alives included; Process measures relay
        /// silence with it.
        /// </summary>
        private Stopwatch lastRelayMessageStopwatch = new Stopwatch();
        /// <summary>
        /// Restarted after each outgoing TCP message; not running until OnConnectionComplete, so no
        /// keep-alive can be sent before the connection exists.
        /// </summary>
        private Stopwatch lastSentHeartbeatStopwatch = new Stopwatch();

        /// <summary>
        /// Bound to the TCP socket's local port and connected to the relay's TCP endpoint; null
        /// when UDP setup failed or after a connection failure.
        /// </summary>
        private UdpClient udpclient;
        private IPEndPoint remoteUdpEndPoint;

        private IRelayConnectionEventHandler eventHandler;
        /// <summary>
        /// Ping above this many milliseconds counts toward overThresholdFraction; set to 400 in
        /// StartConnectionProcess.
        /// </summary>
        private int warningPingThreshold;
        private int pingCount;
        private int overThresholdCount;
        private long pingTotal;

        /// <summary>
        /// Maps a lockstep turn id to the responseTimingStopwatch reading when its hash was sent;
        /// entries are removed when the matching acknowledgement arrives.
        /// </summary>
        private Dictionary<int, long> hashSentTimestamps = new Dictionary<int, long>();

        private BattleRelayBinarySerializer serializer = new BattleRelayBinarySerializer();
        /// <summary>
        /// Only the UDP starter header for this match and secret, built once in
        /// OnConnectionComplete and resent as the UDP heartbeat.
        /// </summary>
        private byte[] udpHeartbeatBytes;

        /// <summary>
        /// Shared clock for ping measurement; both send and acknowledgement times are read from it,
        /// so their difference is the round trip.
        /// </summary>
        private Stopwatch responseTimingStopwatch = new Stopwatch();
#endregion
        public void RegisterEventHandler(IRelayConnectionEventHandler eventHandler)
        {
            this.eventHandler = eventHandler;
        }

        /// <summary>
        /// Expects a token of at least six colon-separated fields: profile key, relay address,
        /// port, bracket, match id and ruleset version; fields after the sixth are ignored.
        /// </summary>
        public void StartConnectionProcess(string battleRelayToken, string publicProfileId,
            string clientSecret)
        {
            // For example "K:relay:14001:B:G:V" gives profileKey K, relayAddress relay, relayPort
            // 14001, bracket B, match id G and ruleset V.
            string[] fields = battleRelayToken.Split(':');
            // A short token reports failure to the handler and leaves state and all fields
            // unchanged.
            if (fields.Length < 6)
            {
                LogConnectionError("Bad battle relay token");
                eventHandler.RelayConnectionFailed();
                return;
            }

            this.publicProfileId = publicProfileId;
            this.profileKey = fields[0];
            this.relayAddress = fields[1];
            // int.Parse throws on a non-numeric port, so a malformed port field escapes this
            // method instead of taking the failure path above.
            this.relayPort = int.Parse(fields[2]);

            this.matchBracket = fields[3];
            this.matchGUID = fields[4];
            this.matchRulesetVersion = fields[5];

            this.clientSecret = clientSecret;

            relayConnection = new SerializedConnection<NetworkMessage>();
            // Sharing one serializer instance is what makes the packet and byte properties reflect
            // this connection.
            relayConnection.serializer = this.serializer;
            relayConnection.serverAddress = this.relayAddress;
            relayConnection.serverPort = this.relayPort;
            relayConnection.tcpNoDelay = true;
            relayConnection.bufferSize = 100000;
            relayConnection.onConnectionComplete += new SerializedConnection<NetworkMessage>.OnConnectionComplete(OnConnectionComplete);
            relayConnection.onConnectionFailed += new SerializedConnection<NetworkMessage>.OnConnectionFailed(OnConnectionFailed);
            relayConnection.onConnectionError += new SerializedConnection<NetworkMessage>.OnConnectionError(OnConnectionError);
            relayConnection.onReadMessage += new SerializedConnection<NetworkMessage>.OnReadMessage(OnReadMessage);

            // Restarts responseTimingStopwatch and clears any hash send times already stored in
            // hashSentTimestamps, since they were measured against the old clock.
            ClearPingStatistics();

            // Threshold for overThresholdFraction, applied in AddPingTime.
            warningPingThreshold = 400;

            LogConnectionStatus(string.Format("StartConnectionProcess")); 

            // State moves to Connecting before Connect so a failure reported during connection
            // lands in the Connecting branch of OnConnectionFailed or OnConnectionError.
            if (!relayConnection.isConnected)
            {
                state = ConnectionState.Connecting;
                relayConnection.Connect();
            }
        }

        /// <summary>
        /// Per-frame pump; TCP messages go first so a state change they cause, such as StartGame,
        /// already holds for the UDP, heartbeat and timeout steps below.
        /// </summary>
        public void Process()
        {
            if (relayConnection != null)
            {
                relayConnection.ProcessMessages();
            }
            // Runs even when relayConnection is null, but its own guard returns early in that
            // case.
            ProcessUDPMessages();

            if (relayConnection != null)
            {
                // Fires only when more than heartbeatSendInterval ms passed since the last
                // outgoing TCP message; every send method restarts that stopwatch, so steady
                // traffic suppresses keep-alives.
                if(lastSentHeartbeatStopwatch.IsRunning &&
                    lastSentHeartbeatStopwatch.ElapsedMilliseconds > heartbeatSendInterval)
                {
                    SendHeartbeatMessage();
                }

                // The silence check applies only after the connection has completed; Connecting,
                // StartingUp and Disconnected are skipped.
                switch (state)
                {
                    case ConnectionState.WaitingForOpponent:
                    case ConnectionState.Setup:
                    case ConnectionState.ReadyForBattle:
                    case ConnectionState.Battling:
                    case ConnectionState.BattleComplete:

                        // With the heartbeat functionality, this shouldn't usually happen.
                        if (lastRelayMessageStopwatch.IsRunning &&
                            lastRelayMessageStopwatch.ElapsedMilliseconds >
                            millisecondsSinceLastRelayMessageTimeout &&
                            relayConnection.isConnected)
                        {
                            // extended timeout - never react to incoming messages - so disconnect
                            if (lastRelayMessageStopwatch.IsRunning &&
                                lastRelayMessageStopwatch.ElapsedMilliseconds >
                                millisecondsSinceLastRelayMessageTimeout * 2)
                            {
                                // Past twice the timeout, for example more than 60000 ms with the
                                // default 30000, the connection is treated as failed through the
                                // normal error path, which reports to the handler.
                                this.OnConnectionError("Extended timeout issue");
                            }
                            else
                            {
                                eventHandler.log.LogError(string.Format(
                                    "RelayConnector:Disconnect No incoming message from relay server in {0} ms",
                                    millisecondsSinceLastRelayMessageTimeout));
                                // Between one and two timeouts, for example 45000 ms, only the TCP
                                // connection is dropped; the handler hears about it only through
                                // whatever callback the disconnect produces.
                                relayConnection.Disconnect();
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Tears down the TCP connection without changing state; UDP fields are left as they are.
        /// </summary>
        public void Destroy()
        {
            if (relayConnection != null)
            {
                eventHandler.log.Log("RelayConnector:Disconnect Destroying connection");
                // The coordinator has left, so a close still pending on this connection must not
                // restart matchmaking.
                relayConnection.onConnectionFailed -= new SerializedConnection<NetworkMessage>.OnConnectionFailed(OnConnectionFailed);
                // The completion and read handlers stay subscribed until Dispose; only failure and
                // error callbacks are cut off here.
                relayConnection.onConnectionError -= new SerializedConnection<NetworkMessage>.OnConnectionError(OnConnectionError);
                relayConnection.Disconnect();
                relayConnection.Dispose();
                relayConnection = null;
            }
        }

        /// <summary>
        /// Sends a local lockstep command to the relay; only valid while Battling or
        /// BattleComplete, otherwise it logs and drops the command.
        /// </summary>
        public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
        {
            if (state != ConnectionState.Battling && state != ConnectionState.BattleComplete)
            {
                LogConnectionError(string.Format("AskPlayersToConfirmCommand in bad state: {0}", state));
                return;
            }

            // Hash commands go over TCP only and start a ping measurement keyed by their turn id.
            HashValueCommand hashCommand = command as HashValueCommand;
            if (hashCommand != null)
            {
                NetworkMessage networkMessage = new NetworkMessage();
                networkMessage.messageType = NetworkMessage.MessageType.HashValueCommand;
                networkMessage.playerIndex = localPlayerIndex;
                networkMessage.lockStepTurnID = lockstepTurnID;
                networkMessage.simulationHashValue = hashCommand.simulationHashValue;

                // Dictionary.Add throws if the same turn id is still waiting for an
                // acknowledgement, so each turn's hash may be pending only once.
                hashSentTimestamps.Add(lockstepTurnID, responseTimingStopwatch.ElapsedMilliseconds);

                relayConnection.WriteMessage(networkMessage);

                // Any outgoing TCP message counts as activity, postponing the next keep-alive.
                lastSentHeartbeatStopwatch.Reset();
                lastSentHeartbeatStopwatch.Start();

                return;
            }

            PlayerActionCommand playerActionCommand = command as PlayerActionCommand;
            if (playerActionCommand != null)
            {
                NetworkMessage networkMessage = new NetworkMessage();
                networkMessage.messageType = NetworkMessage.MessageType.PlayerActionCommand;
                networkMessage.playerIndex = localPlayerIndex;
                networkMessage.playerAction = playerActionCommand.gameAction;

                relayConnection.WriteMessage(networkMessage);

                lastSentHeartbeatStopwatch.Reset();
                lastSentHeartbeatStopwatch.Start();

                // Also send the action over UDP
                try
                {
                    // Player actions are sent twice: over TCP above and as a UDP datagram here,
                    // framed with the same starter header the relay checks on the heartbeat.
                    System.IO.MemoryStream udpMemoryStream = new System.IO.MemoryStream(256);
                    BattleRelayBinarySerializer.WriteUDPStarter(udpMemoryStream, matchGUID, clientSecret);
                    BattleRelayBinarySerializer.WriteUDPMessage(udpMemoryStream, networkMessage);
                    byte[] messageBytes = udpMemoryStream.ToArray();
                    // If UDP setup failed, udpclient is null and the resulting exception is caught
                    // below; the TCP copy has already been sent either way.
                    udpclient.Send(messageBytes, messageBytes.Length);
                }
                catch (Exception ex)
                {
                    // Tells the handler about the UDP problem; the TCP connection and state are
                    // unaffected.
                    eventHandler.UdpException();
                    LogConnectionError(string.Format("Exception sending player action command on UDP: {0}", ex));
                }

                return;
            }

            LogConnectionError(string.Format("AskPlayersToConfirmCommand got an unknown lockstep command: {0}",
                command.ToString()));
        }
        
        /// <summary>
        /// Tells the relay that the local client confirmed the given turn; same state gate as
        /// AskPlayersToConfirmCommand.
        /// </summary>
        public void NotifyPlayersOfConfirmation(int lockstepTurnID)
        {
            if (state != ConnectionState.Battling && state != ConnectionState.BattleComplete)
            {
                LogConnectionError(string.Format("NotifyPlayersOfConfirmationCalled in bad state: {0}", state));
                return;
            }

            NetworkMessage networkMessage = new NetworkMessage();
            networkMessage.messageType = NetworkMessage.MessageType.NotifyConfirmCommand;
            networkMessage.playerIndex = localPlayerIndex;
            networkMessage.lockStepTurnID = lockstepTurnID;
            relayConnection.WriteMessage(networkMessage);

            lastSentHeartbeatStopwatch.Reset();
            lastSentHeartbeatStopwatch.Start();
        }

        public void SendGamePreparedMessage()
        {
        }

        /// <summary>
        /// Silently ignored outside Battling and BattleComplete, unlike the command methods, which
        /// log an error.
        /// </summary>
        public void SendEmoteMessage(int lockstepTurnID, int emoteID)
        {
            if (state != ConnectionState.Battling && state != ConnectionState.BattleComplete)
            {
                // not connected yet - can't do anything
                return;
            }

            NetworkMessage networkMessage = new NetworkMessage();
            networkMessage.messageType = NetworkMessage.MessageType.Emote;
            networkMessage.playerIndex = localPlayerIndex;
            networkMessage.lockStepTurnID = lockstepTurnID;
            // The emote id travels in the gameSeed field; OnReadMessage casts it back to int for
            // incoming emotes.
            networkMessage.gameSeed = (uint)emoteID;
            relayConnection.WriteMessage(networkMessage);

            lastSentHeartbeatStopwatch.Reset();
            lastSentHeartbeatStopwatch.Start();
        }

        // when you expect a normal disconnect, but the connection isn't officially closed quite yet
        public void CarefulDisconnectFromBattleRelay()
        {
            // Unlike DisconnectFromBattleRelay, all handlers stay subscribed and relayConnection
            // is kept, so a later close still reaches OnConnectionFailed or OnConnectionError;
            // requires StartConnectionProcess to have run, as relayConnection is used without a
            // null check.
            LogConnectionStatus("Carefully Disconnecting from Battle Relay");
            relayConnection.ShutdownSend();
        }
        
        /// <summary>
        /// Ends the relay session on request; all four handlers are removed first so no callback
        /// can change state or forward messages after this point.
        /// </summary>
        public void DisconnectFromBattleRelay()
        {
            if (relayConnection != null)
            {
                LogConnectionStatus(string.Format("DisconnectFromBattleRelay"));

                // We expect the relay server to close immediately, so disconnect handlers don't matter much
                relayConnection.onConnectionFailed -= new SerializedConnection<NetworkMessage>.OnConnectionFailed(OnConnectionFailed);
                relayConnection.onConnectionError -= new SerializedConnection<NetworkMessage>.OnConnectionError(OnConnectionError);

                // But we do need to stop passing on messages
                relayConnection.onConnectionComplete -= new SerializedConnection<NetworkMessage>.OnConnectionComplete(OnConnectionComplete);
                relayConnection.onReadMessage -= new SerializedConnection<NetworkMessage>.OnReadMessage(OnReadMessage);

                // Setting relayConnection to null below also stops Process from reading UDP
                // datagrams, since ProcessUDPMessages requires a connection.
                eventHandler.log.Log("RelayConnector:Disconnect Disconnecting by code request");
                relayConnection.Disconnect();
                relayConnection.Dispose();
                relayConnection = null;
            }
            // Set even when no connection existed, so the connector always ends in Disconnected.
            state = ConnectionState.Disconnected;
        }

        /// <summary>
        /// Writes a KeepAlive only once the connection has completed; in StartingUp, Connecting or
        /// Disconnected nothing is sent and the stopwatch is not restarted.
        /// </summary>
        void SendHeartbeatMessage()
        {
            switch (state)
            {
                case ConnectionState.WaitingForOpponent:
                case ConnectionState.Setup:
                case ConnectionState.ReadyForBattle:
                case ConnectionState.Battling:
                case ConnectionState.BattleComplete:

                    NetworkMessage networkMessage = new NetworkMessage();
                    networkMessage.messageType = NetworkMessage.MessageType.KeepAlive;
                    relayConnection.WriteMessage(networkMessage);

                    lastSentHeartbeatStopwatch.Reset();
                    lastSentHeartbeatStopwatch.Start();

                    break;
            }
        }

        /// <summary>
        /// Called from ProcessUDPMessages on every Process pass; resends the starter header when
        /// more than UDPHeartbeatInterval ms have elapsed.
        /// </summary>
        void SendUDPHeartbeat()
        {
            if (udpclient == null)
            {
                return;
            }

            // The stopwatch is restarted before sending, so a failed send still waits a full
            // interval before the next try.
            if (UDPHeartbeat.ElapsedMilliseconds > UDPHeartbeatInterval)
            {
                UDPHeartbeat.Reset();
                UDPHeartbeat.Start();

                try
                {
                    udpclient.Send(udpHeartbeatBytes, udpHeartbeatBytes.Length);
                }
                catch (Exception ex)
                {
                    eventHandler.UdpException();
                    LogConnectionError(string.Format("Exception sending heartbeat on UDP: {0}", ex));
                }
            }

        }

        /// <summary>
        /// Drains every pending datagram and forwards confirmed commands found in it; does nothing
        /// until both the UDP socket and the TCP socket exist.
        /// </summary>
        void ProcessUDPMessages()
        {
            // remoteUdpEndPoint is null when UDP setup or the connection failed, which also
            // disables UDP heartbeats.
            if (udpclient == null || remoteUdpEndPoint == null || relayConnection == null ||
                relayConnection.clientSocket == null)
            {
                return;
            }

            SendUDPHeartbeat();

            try
            {
                // Loops until the socket has no more queued data, so one Process call may handle
                // several datagrams.
                while (udpclient.Available > 0)
                {
                    // Receive writes the sender's endpoint into remoteUdpEndPoint.
                    byte[] datagram = udpclient.Receive(ref remoteUdpEndPoint);
                    // Datagrams shorter than four bytes are dropped without reading.
                    if (datagram.Length >= 4)
                    {
                        // can be multiple messages in one datagram
                        System.IO.MemoryStream datagramStream = new System.IO.MemoryStream(datagram, false);

                        // Datagrams whose header does not match this match id and client secret
                        // are dropped whole.
                        if (BattleRelayBinarySerializer.VerifyUDPStarter(datagramStream,
                            matchGUID, clientSecret))
                        {
                            // Reads messages back to back until the datagram is used up, as one
                            // datagram may carry several.
                            while (datagramStream.Position < datagramStream.Length)
                            {
                                // We have one good message - read it
                                NetworkMessage message = BattleRelayBinarySerializer.ReadUDPMessage(datagramStream);

                                // Only RequestConfirmCommand is acted on over UDP; any other
                                // message type read here is discarded.
                                switch (message.messageType)
                                {
                                    case NetworkMessage.MessageType.RequestConfirmCommand:
                                        // The final true marks the command as received over UDP;
                                        // the TCP path in OnReadMessage passes false for the same
                                        // message type.
                                        eventHandler.CommandReceived(message.command,
                                            message.playerIndex, message.lockStepTurnID, true);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                eventHandler.UdpException();
                eventHandler.log.LogError(string.Format("Exception handling UDP packets: {0}", ex));
            }
        }

        /// <summary>
        /// Only valid in Setup, which OnReadMessage enters on StartGame; state stays Setup until
        /// the relay answers with StartBattle.
        /// </summary>
        public void NotifyReadyForBattleStart(string rulesetVersion, int lockStepTurnID)
        {
            if (state != ConnectionState.Setup)
            {
                LogConnectionError(string.Format("NotifyReadyForBattleStart when connector in bad state: {0}",
                    state));
                return;
            }

            NetworkMessage networkMessage = new NetworkMessage();
            networkMessage.messageType = NetworkMessage.MessageType.StartBattle;
            networkMessage.playerIndex = localPlayerIndex;
            // The ruleset version is carried in the playerAddress field of the message.
            networkMessage.playerAddress = rulesetVersion;
            networkMessage.lockStepTurnID = lockStepTurnID;
            relayConnection.WriteMessage(networkMessage);

            lastSentHeartbeatStopwatch.Reset();
            lastSentHeartbeatStopwatch.Start();
        }

        /// <summary>
        /// Acts only while Battling; the state moves to BattleComplete first, so a second call
        /// sends nothing.
        /// </summary>
        public void NotifyBattleCompleted(NetworkMessage.CompletionInfo completionInfo,
            int endingSimulationFrame)
        {
            LogConnectionStatus(string.Format("Notify Battle Completed called"));
            
            // Outside Battling the call only logs and sends nothing.
            if (state == ConnectionState.Battling)
            {
                LogConnectionStatus(string.Format("Marking us done with the battle and sending the message."));
                state = ConnectionState.BattleComplete;

                NetworkMessage networkMessage = new NetworkMessage();
                networkMessage.messageType = NetworkMessage.MessageType.EndBattle;
                networkMessage.playerIndex = localPlayerIndex;
                networkMessage.lockStepTurnID = endingSimulationFrame;
                networkMessage.gameCompletionInfo = completionInfo;
                relayConnection.WriteMessage(networkMessage);
                lastSentHeartbeatStopwatch.Reset();
                lastSentHeartbeatStopwatch.Start();
            }
        }
        
        /// <summary>
        /// Sent only while Battling; the outgoing-message stopwatch is not restarted here.
        /// </summary>
        public void SendBattleExperience(string experience)
        {
            if (state == ConnectionState.Battling)
            {
                NetworkMessage networkMessage = new NetworkMessage();
                networkMessage.messageType = NetworkMessage.MessageType.BattleExperience;
                networkMessage.playerIndex = localPlayerIndex;
                // The experience text travels in the player0Identification field.
                networkMessage.player0Identification = experience;
                relayConnection.WriteMessage(networkMessage);
            }
        }

        #region Connection events from network thread or connector
        /// <summary>
        /// Moves to WaitingForOpponent, identifies the client to the relay over TCP, then opens the
        /// UDP path to the same relay.
        /// </summary>
        private void OnConnectionComplete()
        {
            state = ConnectionState.WaitingForOpponent;
            LogConnectionStatus(string.Format("Connection Complete"));
            // Marks the handler's received-message time so its own tracking starts from the moment
            // of connection.
            eventHandler.MarkMessageReceivedTime();
            eventHandler.MarkWaitForBattleStartTime();

            // Starting this timer here is what lets Process's silence check begin counting from
            // the connect.
            lastRelayMessageStopwatch.Reset();
            lastRelayMessageStopwatch.Start();
            
            NetworkMessage networkMessage = new NetworkMessage();
            networkMessage.messageType = NetworkMessage.MessageType.Identification;
            // Five colon-separated values, for example "K:P:B:G:V" for profile key, public profile
            // id, bracket, match id and ruleset version; the order differs from the incoming
            // token, which has the address and port in second and third place.
            networkMessage.player0Identification = string.Format("{0}:{1}:{2}:{3}:{4}",
                this.profileKey, this.publicProfileId, this.matchBracket, this.matchGUID,
                this.matchRulesetVersion);
            // The client secret is sent in its own field, separate from the identification string.
            networkMessage.player1Identification = this.clientSecret;
            relayConnection.WriteMessage(networkMessage);

            lastSentHeartbeatStopwatch.Reset();
            lastSentHeartbeatStopwatch.Start();

            // Set up thie UDP socket for taking player actions directly to the relay server
            try
            {
                // The UDP target is the same address and port as the relay's TCP end.
                remoteUdpEndPoint = new IPEndPoint(
                    ((IPEndPoint)relayConnection.clientSocket.RemoteEndPoint).Address,
                    ((IPEndPoint)relayConnection.clientSocket.RemoteEndPoint).Port);
                
                // Binding to the TCP socket's local port and address family keeps both transports
                // on one local port.
                udpclient = new UdpClient(((IPEndPoint)relayConnection.clientSocket.LocalEndPoint).Port,
                    relayConnection.clientSocket.AddressFamily);
                // Limits the operating system receive buffer for incoming datagrams to 10 KB.
                udpclient.Client.ReceiveBufferSize = 10 * 1024; // 10K OS-side receive buffer
                udpclient.Connect(remoteUdpEndPoint);

                System.IO.MemoryStream udpMemoryStream = new System.IO.MemoryStream();
				BattleRelayBinarySerializer.WriteUDPStarter(udpMemoryStream, matchGUID, clientSecret);
                // The heartbeat datagram is only the starter header, so the relay can match it to
                // this match and secret.
                udpHeartbeatBytes = udpMemoryStream.ToArray();

                // Send a heartbeat to wake up the relay listener
                try
                {
                    // A failure here is reported but leaves the UDP socket open; the periodic
                    // heartbeat will retry.
                    udpclient.Send(udpHeartbeatBytes, udpHeartbeatBytes.Length);
                }
                catch (Exception ex)
                {
                    eventHandler.UdpException();
                    LogConnectionError(string.Format("Exception sending heartbeat on UDP: {0}", ex));
                }


                // Starts the interval that SendUDPHeartbeat compares against UDPHeartbeatInterval.
                UDPHeartbeat.Reset();
                UDPHeartbeat.Start();
            }
            catch (Exception ex)
            {
                eventHandler.UdpException();
                LogConnectionError(string.Format("Exception establishing UDP socket: {0}", ex));
                // Clearing both fields makes ProcessUDPMessages skip UDP from then on; the TCP
                // connection continues normally.
                udpclient = null;
                remoteUdpEndPoint = null;
            }
        }

        /// <summary>
        /// Reports a failed connection attempt to the handler only while still starting up or
        /// connecting; other states log it or, during Battling, pass silently.
        /// </summary>
        private void OnConnectionFailed()
        {
            // Battling stays Battling here, so play continues and any loss is left to the error
            // path or the silence timeout.
            switch (state)
            {
                case ConnectionState.StartingUp:
                case ConnectionState.Connecting:
                    LogConnectionStatus(string.Format("Going from {0} to disconnected because of OnConnectionFailed", state));
                    state = ConnectionState.Disconnected;
                    eventHandler.RelayConnectionFailed();
                    break;

                case ConnectionState.Battling:
                    break;
                
                default:
                    LogConnectionError(string.Format("Got OnConnectionFailed in incorrect state: {0}", state));
                    break;
            }

            // Runs in every state: the UDP socket is closed and cleared whenever the TCP
            // connection fails.
            if (udpclient != null)
            {
                try
                {
                    udpclient.Close();
                }
                catch
                {
                }

                udpclient = null;
                remoteUdpEndPoint = null;
            }
        }

        /// <summary>
        /// Maps a connection error to a state change; every state except Disconnected reports
        /// failure to the handler.
        /// </summary>
        private void OnConnectionError(string error)
        {
            switch (state)
            {
                case ConnectionState.StartingUp:
                case ConnectionState.Connecting:
                case ConnectionState.WaitingForOpponent:
                    LogConnectionError(error);
                    LogConnectionStatus(string.Format(
                        "OnConnectionError: {1}, game hasn't been set up, so cancelling attempt at state: {0}",
                        state, error));
                    state = ConnectionState.Disconnected;
                    eventHandler.RelayConnectionFailed();
                    break;

                case ConnectionState.Setup:
                case ConnectionState.ReadyForBattle:
                    LogConnectionError(error);
                    LogConnectionStatus(string.Format("Going from {0} to disconnected because of OnConnectionError: {1}",
                        state, error));
                    state = ConnectionState.Disconnected;
                    eventHandler.RelayConnectionFailed();
                    break;

                case ConnectionState.Battling:
                    LogConnectionError(error);
                    LogConnectionStatus(string.Format("Going from {0} to disconnected because of OnConnectionError: {1}",
                        state, error));
                    state = ConnectionState.Disconnected;
                    eventHandler.RelayConnectionFailed();
                    break;

                // After the battle the failure is still reported but state stays BattleComplete.
                case ConnectionState.BattleComplete:
                    eventHandler.RelayConnectionFailed();
                    break;

                // Once Disconnected, further errors are ignored, so a failure is reported only
                // once per connection.
                case ConnectionState.Disconnected:
                    break;
            }
        }

        /// <summary>
        /// Dispatches each incoming TCP message by type; every message, keep-alive included, resets
        /// the silence timer first.
        /// </summary>
        private void OnReadMessage(NetworkMessage message)
        {
            lastRelayMessageStopwatch.Reset();
            lastRelayMessageStopwatch.Start();

            // Keep-alives count as relay activity for the timeout but are not passed to the
            // handler as game traffic.
            if (message.messageType != NetworkMessage.MessageType.KeepAlive)
            {
                eventHandler.MarkMessageReceivedTime();
            }

            switch (message.messageType)
            {
                case NetworkMessage.MessageType.KeepAlive:
                    break;

                case NetworkMessage.MessageType.Identification:
                    break;

                case NetworkMessage.MessageType.StartGame:
                    // StartGame assigns this client's player index and address before the game is
                    // initialized with them.
                    localPlayerIndex = message.playerIndex;
                    localPlayerAddress = message.playerAddress;
                    eventHandler.SetPlayerIds(new string[] { message.player0Identification,
                        message.player1Identification });
                    // State becomes Setup before InitializeGame so the handler can call
                    // NotifyReadyForBattleStart, which requires Setup, from within initialization.
                    state = ConnectionState.Setup;
                    // Initializes the game with the relay's seed, then catches up to the turn the
                    // relay reports.
                    eventHandler.InitializeGame(this, message.gameSeed);
                    eventHandler.CatchUpToLockstepTurn(message.lockStepTurnID);
                    break;

                case NetworkMessage.MessageType.RequestConfirmCommand:
                    // The final false marks the command as received over TCP.
                    eventHandler.CommandReceived(message.command,
                        message.playerIndex, message.lockStepTurnID, false);
                    break;

                case NetworkMessage.MessageType.NotifyConfirmCommand:
                    eventHandler.NotifyConfirmCommand(message.playerIndex, message.lockStepTurnID);
                    break;

                case NetworkMessage.MessageType.StartBattle:
                    LogConnectionStatus("Starting battle");
                    // Battling is entered only here, which unlocks AskPlayersToConfirmCommand,
                    // NotifyPlayersOfConfirmation and emotes.
                    state = ConnectionState.Battling;
                    eventHandler.ReallyStartBattle();
                    break;

                case NetworkMessage.MessageType.EndBattle:
                    LogConnectionStatus("Battle ended");
                    eventHandler.AwardsAvailable();

                    break;

                case NetworkMessage.MessageType.PlayerDisconnected:
                    eventHandler.NotifyOpponentLeftGame();
                    break;

                case NetworkMessage.MessageType.PlayerJoined:
                    eventHandler.NotifyOpponentJoinedGame();
                    break;

                case NetworkMessage.MessageType.PlayerActionAcknowledged:
                    break;

                case NetworkMessage.MessageType.PlayerHashAcknowledged:
                    // Acknowledgements for turns with no stored send time, including repeats, are
                    // ignored; removing the entry stops one turn from being counted twice.
                    if (hashSentTimestamps.ContainsKey(message.lockStepTurnID))
                    {
                        long sendTime = hashSentTimestamps[message.lockStepTurnID];
                        long delta = responseTimingStopwatch.ElapsedMilliseconds - sendTime;
                        hashSentTimestamps.Remove(message.lockStepTurnID);
                        // For example a hash sent at 5000 ms and acknowledged at 5180 ms adds a
                        // 180 ms sample.
                        AddPingTime((int)delta);
                    }
                    break;

                case NetworkMessage.MessageType.CatchUpQuickly:
                    eventHandler.CatchUpToLockstepTurn(message.lockStepTurnID);
                    break;

                case NetworkMessage.MessageType.StartGates:
                    eventHandler.StartOpeningGates();
                    break;

                case NetworkMessage.MessageType.Emote:
                    // The emote id comes back out of the gameSeed field where SendEmoteMessage put
                    // it.
                    eventHandler.EmoteReceived(message.playerIndex, message.lockStepTurnID,
                        (int)message.gameSeed);
                    break;

                case NetworkMessage.MessageType.InvalidMatch:
                    eventHandler.InvalidMatch();
                    break;

                default:
                    LogConnectionError("Unknown connection message type: " + message.messageType);
                    break;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Calls are removed at compile time unless CONNECTION_LOGGING is defined, which the
        /// directive at the top of this file does; errors always go through LogConnectionError.
        /// </summary>
        [System.Diagnostics.Conditional("CONNECTION_LOGGING")]
        private void LogConnectionStatus(string message)
        {
            eventHandler.log.Log(message);
        }

        /// <summary>
        /// Not conditional, so errors are logged even when status logging is compiled out.
        /// </summary>
        private void LogConnectionError(string error)
        {
            eventHandler.log.LogError(error);
        }
        #endregion

        #region Ping timing
        /// <summary>
        /// Resets all ping counters and restarts the timing clock; called from
        /// StartConnectionProcess before connecting.
        /// </summary>
        private void ClearPingStatistics()
        {
            responseTimingStopwatch.Reset();
            responseTimingStopwatch.Start();
            hashSentTimestamps.Clear();

            minimumPing = 0;
            maximumPing = 0;
            pingCount = 0;
            overThresholdCount = 0;
            pingTotal = 0;
        }

        /// <summary>
        /// Folds one round-trip sample into the running min, max, total, count and over-threshold
        /// count.
        /// </summary>
        private void AddPingTime(int pingTime)
        {
            // The first sample sets the minimum outright, since the reset value 0 would otherwise
            // stay the minimum; for samples 120, 80 and 450 the minimum goes 120 then 80.
            minimumPing = pingCount == 0 ? pingTime : Math.Min(minimumPing, pingTime);
            maximumPing = Math.Max(maximumPing, pingTime);

            pingCount++;
            // Strictly greater: a ping of exactly 400 ms is not counted as over the default
            // threshold, while 450 is.
            if (pingTime > warningPingThreshold)
            {
                overThresholdCount++;
            }
            pingTotal += pingTime;
        }
        #endregion
    }
}
