/*
 * Frames clan-chat messages as UTF-8 JSON behind a four-byte little-endian length, and runs one
 * TCP clan-chat session on top of that framing. ClanChatBinarySerializer encodes and decodes the
 * frames and counts the packets and bytes that pass through its instance methods.
 * ClanChatConnector hands its own serializer instance to its TcpClientSerializedConnection, so the
 * connector's traffic properties read those same counters. The connector parses a token into
 * server and chat ids, connects, and sends an authentication request once the link is up. It then
 * waits for a ConnectionAccepted naming the local profile and passes other messages to the event
 * handler and into a SiegeMessageHistory. The owner calls StartConnectionProcess first and then
 * Process repeatedly, because heartbeats are sent only from Process.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using UnityEngine;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    public class ClanChatBinarySerializer : ISerializer<SiegeMessage>
    {
        public int packetsSent { get; private set; }
        public long bytesSent { get; private set; }
        public int packetsReceived { get; private set; }
        public long bytesReceived { get; private set; }

        /// <summary>
        /// Expects the stream to be positioned at the length prefix, not after it, because
        /// DeserializeMessage reads the prefix itself. The counters move only when the stream
        /// advanced, and they include the prefix: a 10-byte JSON body adds one packet and 14 bytes.
        /// </summary>
        public SiegeMessage DeserializeWithLengthPrefix(System.IO.Stream dataStream)
        {
            long startPos = dataStream.Position;
            SiegeMessage message = DeserializeMessage(dataStream);
            if (dataStream.Position > startPos)
            {
                ++packetsReceived;
                bytesReceived += dataStream.Position - startPos;
            }
            return message;
        }

        /// <summary>
        /// Counts the whole frame, prefix included, so a 10-byte JSON body adds one packet and 14
        /// bytes to the sent totals.
        /// </summary>
        public void SerializeWithLengthPrefix(System.IO.Stream dataStream, SiegeMessage message)
        {
            long startPos = dataStream.Position;
            StaticSerializeWithLengthPrefix(dataStream, message);
            if( dataStream.Position > startPos )
            {
                ++packetsSent;
                bytesSent += dataStream.Position - startPos;
            }
        }

        /// <summary>
        /// Needs a stream that reports Length. On success the four prefix bytes are consumed and
        /// Position moves past them. With fewer than four bytes left nothing is read and
        /// messageLength is 0. The bytes are little-endian: 2C 01 00 00 gives 44 + 1 * 256 = 300.
        /// </summary>
        public bool TryReadLengthPrefix(System.IO.Stream dataStream, out int messageLength)
        {
            if (dataStream.Length - dataStream.Position < 4)
            {
                messageLength = 0;
                return false;
            }
            byte[] temp = new byte[4];
            dataStream.Read(temp, 0, 4);
            messageLength = (int)temp[0] + (int)temp[1] * 256 + (int)temp[2] * 256 * 256 + (int)temp[3] * 256 * 256 * 256;
            return true;
        }

        /// <summary>
        /// Decodes like the stream version but reads at messageOffset without moving anything. The
        /// JSON body then begins at messageOffset + 4, which is the offset DeserializeFromBuffer
        /// needs.
        /// </summary>
        public static bool TryReadLengthPrefix(byte[] dataArray, int messageOffset, out int messageLength)
        {
            if (dataArray.Length - messageOffset < 4)
            {
                messageLength = 0;
                return false;
            }
            messageLength = (int)dataArray[messageOffset] + (int)dataArray[messageOffset + 1] * 256 + (int)dataArray[messageOffset + 2] * 256 * 256 + (int)dataArray[messageOffset + 3] * 256 * 256 * 256;
            return true;
        }

        /// <summary>
        /// Writes the byte length of the UTF-8 text rather than its character count, lowest byte
        /// first: a 300-byte body goes out as 2C 01 00 00 followed by the body.
        /// </summary>
        static void StaticSerializeWithLengthPrefix(System.IO.Stream dataStream, SiegeMessage message)
        {
            string serialized = JsonConvert.SerializeObject(message);
            byte[] serializedBytes = Encoding.UTF8.GetBytes(serialized);
            uint messageLength = (uint)serializedBytes.Length;
            dataStream.WriteByte((byte)(messageLength & 0xFF));
            dataStream.WriteByte((byte)((messageLength & 0xFF00) >> 8));
            dataStream.WriteByte((byte)((messageLength & 0xFF0000) >> 16));
            dataStream.WriteByte((byte)((messageLength & 0xFF000000) >> 24));
            dataStream.Write(serializedBytes, 0, serializedBytes.Length);
        }

        /// <summary>
        /// Builds a complete frame, prefix included, in a fresh MemoryStream, and leaves the
        /// counters unchanged.
        /// </summary>
        public static byte[] SerializeWithLengthPrefix(SiegeMessage message)
        {
            System.IO.MemoryStream dataStream = new System.IO.MemoryStream();
            StaticSerializeWithLengthPrefix(dataStream, message);
            return dataStream.ToArray();
        }

        /// <summary>
        /// Decodes exactly messageLength bytes starting at offset and does nothing with a prefix,
        /// so offset must point at the body itself.
        /// </summary>
        public static SiegeMessage DeserializeFromBuffer(byte[] buffer, int offset, int messageLength)
        {
            string deserializedString = Encoding.UTF8.GetString(buffer, offset, messageLength);
            SiegeMessage deserialized = JsonConvert.DeserializeObject<SiegeMessage>(deserializedString);

            return deserialized;
        }

        /// <summary>
        /// Reads the prefix one byte at a time, low byte first, and then the body. A zero length
        /// still consumes the four prefix bytes and returns an empty SiegeMessage without parsing
        /// any JSON. A top prefix byte of 128 or more turns negative in the int cast. Such a
        /// length, like one longer than the bytes left in the stream, is rejected with
        /// ArgumentOutOfRangeException.
        /// </summary>
        static SiegeMessage DeserializeMessage(System.IO.Stream stream)
        {
            uint length = 0;
            length = (uint)stream.ReadByte();
            length += (uint)stream.ReadByte() << 8;
            length += (uint)stream.ReadByte() << 16;
            length += (uint)stream.ReadByte() << 24;

            int resolvedLength = (int)length;

            if (resolvedLength == 0)
            {
                return new SiegeMessage();
            }

            if (resolvedLength < 0 || resolvedLength > stream.Length - stream.Position)
            {
                throw new ArgumentOutOfRangeException("Stream does not contain enough bytes for encoded string");
            }

            byte[] stringBytes = new byte[resolvedLength];
            int readBytes = stream.Read(stringBytes, 0, resolvedLength);

            // A short read is rejected in the same way, so a partial body is never handed to the
            // JSON parser.
            if (resolvedLength != readBytes)
            { 
                throw new ArgumentOutOfRangeException("Stream does not contain enough bytes for encoded string");
            }

            string deserializedString = Encoding.UTF8.GetString(stringBytes);
            SiegeMessage deserialized = JsonConvert.DeserializeObject<SiegeMessage>(deserializedString);

            return deserialized;
        }
    }

    public class ClanChatConnector
    {
        string clanGUID;
        string publicProfileId;
        string clanChatGUID;
        string clanChatAddress = "127.0.0.1";
        int clanChatPort = 14000;
        string sessionToken;
        /// <summary>
        /// Measured in milliseconds because Process compares it with Stopwatch.ElapsedMilliseconds.
        /// </summary>
        const float heartBeatInterval = 10000; // 10 seconds

        IClanChatEventHandler eventHandler;
        TcpClientSerializedConnection<SiegeMessage> clanChatConnection;
        /// <summary>
        /// Replaced with a new, empty history on each completed connection, so a caller holding the
        /// old reference keeps the old list.
        /// </summary>
        public SiegeMessageHistory messageHistory = new SiegeMessageHistory();
        private ClanChatBinarySerializer serializer = new ClanChatBinarySerializer();
        Stopwatch heartbeatTimer = new Stopwatch();

        /// <summary>
        /// Starts as StartingUp, the enum's default value. StartConnectionProcess sets Connecting,
        /// a ConnectionAccepted for this profile sets Connected, and OnConnectionFailed sets
        /// Disconnected.
        /// </summary>
        public ConnectionState state { get; private set; }

        public int packetsSent { get {  return serializer.packetsSent; } }
        public long bytesSent { get { return serializer.bytesSent; } }
        public int packetsReceived { get { return serializer.packetsReceived; } }
        public long bytesReceived { get { return serializer.bytesReceived; } }

        public enum ConnectionState
        {
            StartingUp,
            Connecting,
            Connected,
            Disconnected
        }

        /// <summary>
        /// Any earlier connection is disconnected and disposed first. The token must split on ':'
        /// into at least four parts: clan id, server address, port and chat id, in that order. For
        /// example "clan:host:14000:chat" targets host on port 14000, and any parts after the
        /// fourth are ignored. With fewer parts the method returns after storing the handler and
        /// ids, without connecting. A non-numeric port makes int.Parse throw.
        /// </summary>
        public void StartConnectionProcess(IClanChatEventHandler eventHandler, string clanChatToken, string sessionToken, string publicProfileId)
        {
            if (clanChatConnection != null)
            {
                clanChatConnection.Disconnect();
                clanChatConnection.Dispose();
            }

            this.eventHandler = eventHandler;
            this.publicProfileId = publicProfileId;
            this.sessionToken = sessionToken;

            string[] split = clanChatToken.Split(':');
            if (split.Length < 4)
            {
                return;
            }

            clanGUID = split[0];
            clanChatAddress = split[1];
            clanChatPort = int.Parse(split[2]);
            clanChatGUID = split[3];

            clanChatConnection = new TcpClientSerializedConnection<SiegeMessage>();
            clanChatConnection.serializer = serializer;
            clanChatConnection.serverAddress = clanChatAddress;
            clanChatConnection.serverPort = clanChatPort;
            clanChatConnection.tcpNoDelay = true;
            clanChatConnection.bufferSize = 4096;

            clanChatConnection.onConnectionComplete += OnConnectionComplete;
            clanChatConnection.onConnectionFailed += OnConnectionFailed;
            clanChatConnection.onConnectionError += OnConnectionError;
            clanChatConnection.onReadMessage += OnReadMessage;
            clanChatConnection.onConnectionLog += (string message) =>
            {
                eventHandler.ConnectionLogMessage(message);
            };

            if (!clanChatConnection.isConnected)
            {
                state = ConnectionState.Connecting;
                clanChatConnection.Connect();
            }
        }

        /// <summary>
        /// A heartbeat goes out only while connected and once more than heartBeatInterval has
        /// passed since the timer was last started. The timer is restarted before sending, so the
        /// next heartbeat comes a full interval later. Until OnConnectionComplete starts the timer,
        /// ElapsedMilliseconds stays 0 and no heartbeat is sent.
        /// </summary>
        public void Process()
        {
            if( clanChatConnection != null )
            {
                clanChatConnection.ProcessMessages();

                if(clanChatConnection.isConnected && heartbeatTimer.ElapsedMilliseconds > heartBeatInterval)
                {
                    heartbeatTimer.Reset();
                    heartbeatTimer.Start();

                    this.SendMessage(new SiegeMessage
                    {
                        messageType = SiegeMessageType.HeartBeat,
                    });
                }
            }
        }

        /// <summary>
        /// Closes the connection without first removing the event handlers, unlike Disconnect.
        /// </summary>
        public void Destroy()
        {
            if (clanChatConnection != null)
            {
                clanChatConnection.Disconnect();
                clanChatConnection.Dispose();
                clanChatConnection = null;
            }
        }

        public void CarefulDisconnect()
        {
            clanChatConnection.ShutdownSend();
        }

        /// <summary>
        /// The named handlers are removed before the connection is closed. Failures or errors
        /// raised from then on no longer reach the connector, and they cannot move state to
        /// Disconnected.
        /// </summary>
        public void Disconnect()
        {
            if (clanChatConnection != null)
            {
                clanChatConnection.onConnectionFailed -= OnConnectionFailed;
                clanChatConnection.onConnectionError -= OnConnectionError;
                clanChatConnection.onConnectionComplete -= OnConnectionComplete;
                clanChatConnection.onReadMessage -= OnReadMessage;

                clanChatConnection.Disconnect();
                clanChatConnection.Dispose();
                clanChatConnection = null;
            }
        }

        private void OnConnectionComplete()
        {
            this.messageHistory = new SiegeMessageHistory();

            // start this here because if we got connection complete for sure we're not disconnected
            heartbeatTimer.Start();

            // Carries the clan id, chat id, profile id and session token stored by
            // StartConnectionProcess. State stays Connecting until the server's reply arrives.
            SiegeMessage auth = new SiegeMessage
            {
                messageType = SiegeMessageType.RequestAuthentication,
                id = String.Empty, // the server will assign this
                ClanId = clanGUID,
                InitiatingPlayer = publicProfileId, // the server will do authentication using this
                chatGUID = clanChatGUID,
                sessionToken = sessionToken, // the server will do authentication using this
            };
            clanChatConnection.WriteMessage(auth);
        }
        
        private void OnConnectionFailed()
        {
            // stop this here because we definitely disconnected
            heartbeatTimer.Reset();

            switch (state)
            {
                case ConnectionState.StartingUp:
                    break;

                // Only a pending or live connection reports to the handler. Moving to Disconnected
                // makes any later failure silent, and failures in StartingUp are silent as well.
                case ConnectionState.Connecting:
                case ConnectionState.Connected:
                    state = ConnectionState.Disconnected;
                    eventHandler.ConnectionFailed();
                    break;

                case ConnectionState.Disconnected:
                    break;
            }
        }

        private void OnConnectionError(string error)
        {
            eventHandler.ConnectionError(error);
        }

        /// <summary>
        /// ConnectionAccepted is handled here and is never forwarded or stored. One addressed to
        /// this profile moves Connecting to Connected. A second one, or one for another player id,
        /// is reported through ConnectionError. Every other message type goes to the handler first
        /// and then to the history.
        /// </summary>
        private void OnReadMessage(SiegeMessage message)
        {
            if( message.messageType == SiegeMessageType.ConnectionAccepted)
            {
                if (message.TargetPlayerId == publicProfileId)
                {
                    if (state == ConnectionState.Connecting)
                    {
                        state = ConnectionState.Connected;
                    }
                    else
                    {
                        eventHandler.ConnectionError("Got connection accepted more than once!");
                    }
                }
                else // do nothing because this is a person other than the authenticated player who is connecting
                {
                    eventHandler.ConnectionError("Got connection accepted for somebody else!");
                }
            }
            else
            {
                eventHandler.HandleSiegeMessage(message);
                messageHistory.AddMessage(message);
            }
        }

        /// <summary>
        /// Writes straight to the current connection with no state check, so StartConnectionProcess
        /// must have created a connection before this is called.
        /// </summary>
        public void SendMessage(SiegeMessage message)
        {
            clanChatConnection.WriteMessage(message);
        }
    }

    /// <summary>
    /// Holds at most 75 persistent messages in arrival order, oldest first.
    /// </summary>
    public class SiegeMessageHistory
    {
        private List<SiegeMessage> messageHistory = new List<SiegeMessage>();

        /// <summary>
        /// Messages that IsPersistentMessage rejects are dropped. A message whose id matches a
        /// stored one replaces it in place, keeping its position and the count. A new id is
        /// appended and the oldest entries are trimmed from the front: with 75 stored, the 76th
        /// causes RemoveRange(0, 1).
        /// </summary>
        public void AddMessage(SiegeMessage message)
        {
            if (SiegeMessage.IsPersistentMessage(message))
            {
                for( int i = 0; i < messageHistory.Count; i++ )
                {
                    if (messageHistory[i].id == message.id)
                    {
                        messageHistory[i] = message;
                        return;
                    }
                }

                messageHistory.Add(message);

                if (messageHistory.Count > 75)
                {
                    messageHistory.RemoveRange(0, messageHistory.Count - 75);
                }
            }
        }

        /// <summary>
        /// Yields lazily by index over the live list, so changes made between steps of an
        /// enumeration show up in it.
        /// </summary>
        public IEnumerable<SiegeMessage> GetMessageHistory()
        {
            for (int i = 0; i < messageHistory.Count; ++i)
            {
                yield return messageHistory[i];
            }
        }
    }
}
