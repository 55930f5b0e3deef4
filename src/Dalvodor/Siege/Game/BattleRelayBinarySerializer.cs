/*
 * Encodes and decodes relay NetworkMessage values in a compact little-endian binary format,
 * framing each message with a 4-byte length prefix. Both serialize paths go through
 * StaticSerializeWithLengthPrefix, which reserves the prefix, writes the body through
 * SerializeMessage and then goes back to fill in the length, so output streams must be seekable.
 * Reading goes through DeserializeMessage, which dispatches on the leading type tag and reads
 * fields in the order SerializeMessage wrote them. The instance methods also keep running packet
 * and byte counts for each direction, while the static UDP helpers write and check a three-string
 * handshake record that comes before framed messages.
 */
using System;
using System.IO;
using System.Text;

using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Only the instance members update the four counters. Static callers such as WriteUDPMessage
    /// frame messages the same way but leave the counts unchanged.
    /// </summary>
    public class BattleRelayBinarySerializer : ISerializer<NetworkMessage>
    {
        public BattleRelayBinarySerializer()
        {
        }

        /// <summary>
        /// Counts messages written through the instance SerializeWithLengthPrefix. bytesSent below
        /// adds each frame's full size, including its 4 prefix bytes.
        /// </summary>
        public int packetsSent { get; private set; }

        public long bytesSent { get; private set; }

        /// <summary>
        /// Received counters follow the same rule as the sent ones, and byte totals also include
        /// the prefix.
        /// </summary>
        public int packetsReceived { get; private set; }

        public long bytesReceived { get; private set; }

        /// <summary>
        /// Skips the 4 prefix bytes, then parses the body from its type tag rather than from the
        /// length value, so the stream must be at a frame start and hold the whole frame. The
        /// counters grow only if the position moved. For example, a KeepAlive frame adds one packet
        /// and 8 bytes.
        /// </summary>
        public NetworkMessage DeserializeWithLengthPrefix(Stream dataStream)
        {
            long startOfMessage = dataStream.Position;
            byte[] lengthBytes = new byte[4];
            dataStream.Read(lengthBytes, 0, 4);
            NetworkMessage message = DeserializeMessage(dataStream);

            if (dataStream.Position > startOfMessage)
            {
                ++this.packetsReceived;
                this.bytesReceived += (dataStream.Position - startOfMessage);
            }

            return message;
        }

        /// <summary>
        /// Position is sampled before and after writing, so the stream must report Position as well
        /// as support Seek for the back-patch.
        /// </summary>
        public void SerializeWithLengthPrefix(Stream dataStream, NetworkMessage message)
        {
            long startOfMessage = dataStream.Position;
            StaticSerializeWithLengthPrefix(dataStream, message);

            if (dataStream.Position > startOfMessage)
            {
                ++this.packetsSent;
                this.bytesSent += (dataStream.Position - startOfMessage);
            }
        }

        /// <summary>
        /// Reads the prefix only when at least 4 bytes remain. On failure the position is unchanged
        /// and messageLength is 0; on success the stream has moved past the prefix. The value is
        /// little-endian: bytes 10 01 00 00 give 16 + 1*256 = 272.
        /// </summary>
        public bool TryReadLengthPrefix(Stream dataStream, out int messageLength)
        {
            if (dataStream.Length - dataStream.Position < 4)
            {
                messageLength = 0;
                return false;
            }

            byte[] lengthBytes = new byte[4];
            dataStream.Read(lengthBytes, 0, 4);
            messageLength = (lengthBytes[0] + (lengthBytes[1] * 256) + (lengthBytes[2] * 256 * 256) + (lengthBytes[3] * 256 * 256 * 256));
            return true;
        }

        /// <summary>
        /// Array form for buffered input: it reads at messageOffset without moving anything, so
        /// callers advance their own offset by 4 plus the returned length. It only checks that 4
        /// bytes exist from the offset, not that the whole body is present.
        /// </summary>
        public static bool TryReadLengthPrefix(byte[] dataArray, int messageOffset, out int messageLength)
        {
            if (dataArray.Length - messageOffset < 4)
            {
                messageLength = 0;
                return false;
            }

            messageLength = (dataArray[messageOffset] + (dataArray[messageOffset + 1] * 256) + (dataArray[messageOffset + 2] * 256 * 256) + (dataArray[messageOffset + 3] * 256 * 256 * 256));
            return true;
        }

        /// <summary>
        /// The prefix holds the body length only, not its own 4 bytes. Example: a KeepAlive body is
        /// just its 4-byte type tag, so the prefix is 4 and 8 bytes are written in all.
        /// </summary>
        private static void StaticSerializeWithLengthPrefix(Stream dataStream, NetworkMessage message)
        {
            long startOfMessage = dataStream.Position;

            // Write the 4 bytes of space for the length value.
            dataStream.WriteByte(0);
            dataStream.WriteByte(0);
            dataStream.WriteByte(0);
            dataStream.WriteByte(0);

            // Now write the message.
            SerializeMessage(dataStream, message);

            // Move backwards to the place where we stored the message length and write that value.
            long endOfMessage = dataStream.Position;
            dataStream.Seek(startOfMessage, SeekOrigin.Begin);

            // Measured from startOfMessage rather than from 0, so several frames can be appended
            // to one stream, each with its own length.
            int length = (int)(endOfMessage - startOfMessage - 4);
            WriteInt32(dataStream, length);

            // Set the position back to the end of what we wrote so that we can append the next message.
            dataStream.Seek(endOfMessage, SeekOrigin.Begin);
        }

        /// <summary>
        /// MemoryStream is seekable, so the back-patch works, and ToArray returns the prefix and
        /// body as one frame starting at offset 0.
        /// </summary>
        public static byte[] SerializeWithLengthPrefix(NetworkMessage message)
        {
            MemoryStream ms = new MemoryStream();
            StaticSerializeWithLengthPrefix(ms, message);
            return ms.ToArray();
        }

        /// <summary>
        /// The handshake record is three length-prefixed UTF-8 strings: a fixed marker, the match
        /// GUID and the client secret, with no outer length prefix. Null or empty arguments are
        /// written as zero-length strings.
        /// </summary>
        public static void WriteUDPStarter(Stream outStream, string matchGUID, string clientSecret)
        {
            WriteString(outStream, "sitw");
            WriteString(outStream, matchGUID);
            WriteString(outStream, clientSecret);
        }

        /// <summary>
        /// Returns false with both outputs null when the marker differs, and the marker has already
        /// been consumed by then. Otherwise it returns the two strings as read, which are empty
        /// where the sender wrote null or empty.
        /// </summary>
        public static bool ReadUDPStarter(Stream readStream, out string matchGUID, out string clientSecret)
        {
            string startMarker = ReadString(readStream);
            if (startMarker != "sitw")
            {
                matchGUID = null;
                clientSecret = null;
                return false;
            }

            matchGUID = ReadString(readStream);
            clientSecret = ReadString(readStream);
            return true;
        }

        /// <summary>
        /// Uses the same length-prefixed frame as the stream path, but as a static call it leaves
        /// the counters untouched.
        /// </summary>
        public static void WriteUDPMessage(Stream outStream, NetworkMessage message)
        {
            StaticSerializeWithLengthPrefix(outStream, message);
        }

        /// <summary>
        /// Checks the three strings in order and stops at the first mismatch, leaving the stream
        /// just after the string that failed. A null expected value never matches, because
        /// ReadString returns empty rather than null.
        /// </summary>
        public static bool VerifyUDPStarter(Stream readStream, string matchGUID, string clientSecret)
        {
            string startMarker = ReadString(readStream);
            if (startMarker != "sitw")
                return false;

            string guid = ReadString(readStream);
            if (guid != matchGUID)
                return false;

            string secret = ReadString(readStream);
            if (secret != clientSecret)
                return false;

            return true;
        }

        /// <summary>
        /// The prefix is read only to step past it, and the body is parsed from its type tag, so
        /// the stream must hold the whole frame.
        /// </summary>
        public static NetworkMessage ReadUDPMessage(Stream dataStream)
        {
            uint messageLength = ReadUInt32(dataStream);
            return DeserializeMessage(dataStream);
        }

        /// <summary>
        /// Writes the type tag as an Int32, then only the fields that type uses, in a fixed order
        /// that DeserializeMessage mirrors case by case. Adding a type or a field means editing
        /// both switches the same way. An unlisted type throws after its 4-byte tag has already
        /// been written.
        /// </summary>
        private static void SerializeMessage(Stream stream, NetworkMessage message)
        {
            WriteInt32(stream, (int)message.messageType);
            switch (message.messageType)
            {
                case NetworkMessage.MessageType.KeepAlive:
                    break;

                case NetworkMessage.MessageType.Identification:
                    WriteString(stream, message.player0Identification);
                    WriteString(stream, message.player1Identification);
                    break;

                case NetworkMessage.MessageType.StartGame:
                    WriteInt32(stream, message.playerIndex);
                    WriteUInt32(stream, message.gameSeed);
                    WriteInt32(stream, message.lockStepTurnID);
                    WriteString(stream, message.player0Identification);
                    WriteString(stream, message.player1Identification);
                    WriteString(stream, message.playerAddress);
                    break;

                case NetworkMessage.MessageType.StartBattle:
                    WriteInt32(stream, message.playerIndex);
                    WriteString(stream, message.playerAddress);
                    WriteInt32(stream, message.lockStepTurnID);
                    break;

                case NetworkMessage.MessageType.RequestConfirmCommand:
                    WriteInt32(stream, message.playerIndex);
                    WriteInt32(stream, message.lockStepTurnID);
                    SerializeCommand(stream, message.command);
                    break;

                case NetworkMessage.MessageType.NotifyConfirmCommand:
                    WriteInt32(stream, message.playerIndex);
                    WriteInt32(stream, message.lockStepTurnID);
                    break;

                case NetworkMessage.MessageType.EndBattle:
                    WriteInt32(stream, message.playerIndex);
                    WriteInt32(stream, message.lockStepTurnID);
                    // Enums travel as their Int32 values, so renumbering BattleCompletedReason or
                    // WinningPlayer changes the wire format.
                    WriteInt32(stream, (int)message.gameCompletionInfo.completedReason);
                    WriteInt32(stream, (int)message.gameCompletionInfo.winner);
                    WriteInt32(stream, message.gameCompletionInfo.player0DestructionPoints);
                    WriteInt32(stream, message.gameCompletionInfo.player1DestructionPoints);
                    break;

                case NetworkMessage.MessageType.HashValueCommand:
                    WriteInt32(stream, message.playerIndex);
                    WriteInt32(stream, message.lockStepTurnID);
                    WriteUInt64(stream, message.simulationHashValue);
                    break;

                case NetworkMessage.MessageType.PlayerActionCommand:
                    WriteInt32(stream, message.playerIndex);
                    // The action is written inline with no count or length, always 36 bytes.
                    SerializeAction(stream, message.playerAction);
                    break;

                case NetworkMessage.MessageType.PlayerDisconnected:
                    WriteInt32(stream, message.playerIndex);
                    break;

                case NetworkMessage.MessageType.PlayerJoined:
                    WriteInt32(stream, message.playerIndex);
                    break;

                case NetworkMessage.MessageType.PlayerActionAcknowledged:
                    WriteInt32(stream, message.playerIndex);
                    SerializeAction(stream, message.playerAction);
                    break;

                case NetworkMessage.MessageType.PlayerHashAcknowledged:
                    WriteInt32(stream, message.playerIndex);
                    WriteInt32(stream, message.lockStepTurnID);
                    break;

                case NetworkMessage.MessageType.CatchUpQuickly:
                    WriteInt32(stream, message.lockStepTurnID);
                    break;

                case NetworkMessage.MessageType.StartGates:
                    break;

                case NetworkMessage.MessageType.BattleExperience:
                    WriteInt32(stream, message.playerIndex);
                    WriteString(stream, message.player0Identification);
                    break;

                case NetworkMessage.MessageType.Emote:
                    WriteInt32(stream, message.playerIndex);
                    WriteInt32(stream, message.lockStepTurnID);
                    // Emote carries its third value in the gameSeed field, and the reader puts it
                    // back into the same field.
                    WriteUInt32(stream, message.gameSeed);
                    break;

                case NetworkMessage.MessageType.InvalidMatch:
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Creates a fresh NetworkMessage and fills only the fields its type uses; the rest keep
        /// their constructor defaults. The tag is cast to the enum without a range check, so an
        /// unknown value reaches the default case and throws.
        /// </summary>
        private static NetworkMessage DeserializeMessage(Stream stream)
        {
            NetworkMessage message = new NetworkMessage();
            message.messageType = (NetworkMessage.MessageType)ReadInt32(stream);

            switch (message.messageType)
            {
                case NetworkMessage.MessageType.KeepAlive:
                    break;

                case NetworkMessage.MessageType.Identification:
                    message.player0Identification = ReadString(stream);
                    message.player1Identification = ReadString(stream);
                    break;

                case NetworkMessage.MessageType.StartGame:
                    message.playerIndex = ReadInt32(stream);
                    message.gameSeed = ReadUInt32(stream);
                    message.lockStepTurnID = ReadInt32(stream);
                    message.player0Identification = ReadString(stream);
                    message.player1Identification = ReadString(stream);
                    message.playerAddress = ReadString(stream);
                    break;

                case NetworkMessage.MessageType.StartBattle:
                    message.playerIndex = ReadInt32(stream);
                    message.playerAddress = ReadString(stream);
                    message.lockStepTurnID = ReadInt32(stream);
                    break;

                case NetworkMessage.MessageType.RequestConfirmCommand:
                    message.playerIndex = ReadInt32(stream);
                    message.lockStepTurnID = ReadInt32(stream);
                    message.command = DeserializeCommand(stream);
                    break;

                case NetworkMessage.MessageType.NotifyConfirmCommand:
                    message.playerIndex = ReadInt32(stream);
                    message.lockStepTurnID = ReadInt32(stream);
                    break;

                case NetworkMessage.MessageType.EndBattle:
                    message.playerIndex = ReadInt32(stream);
                    message.lockStepTurnID = ReadInt32(stream);
                    // gameCompletionInfo is created only here; other types leave it as the
                    // constructor set it.
                    message.gameCompletionInfo = new NetworkMessage.CompletionInfo();
                    message.gameCompletionInfo.completedReason = (BattleCompletedReason)ReadInt32(stream);
                    message.gameCompletionInfo.winner = (WinningPlayer)ReadInt32(stream);
                    message.gameCompletionInfo.player0DestructionPoints = ReadInt32(stream);
                    message.gameCompletionInfo.player1DestructionPoints = ReadInt32(stream);
                    break;

                case NetworkMessage.MessageType.HashValueCommand:
                    message.playerIndex = ReadInt32(stream);
                    message.lockStepTurnID = ReadInt32(stream);
                    message.simulationHashValue = ReadUInt64(stream);
                    break;


                case NetworkMessage.MessageType.PlayerActionCommand:
                    message.playerIndex = ReadInt32(stream);
                    message.playerAction = DeserializeAction(stream);
                    break;

                case NetworkMessage.MessageType.PlayerDisconnected:
                    message.playerIndex = ReadInt32(stream);
                    break;

                case NetworkMessage.MessageType.PlayerJoined:
                    message.playerIndex = ReadInt32(stream);
                    break;

                case NetworkMessage.MessageType.PlayerActionAcknowledged:
                    message.playerIndex = ReadInt32(stream);
                    message.playerAction = DeserializeAction(stream);
                    break;

                case NetworkMessage.MessageType.PlayerHashAcknowledged:
                    message.playerIndex = ReadInt32(stream);
                    message.lockStepTurnID = ReadInt32(stream);
                    break;

                case NetworkMessage.MessageType.CatchUpQuickly:
                    message.lockStepTurnID = ReadInt32(stream);
                    break;

                case NetworkMessage.MessageType.StartGates:
                    break;

                case NetworkMessage.MessageType.BattleExperience:
                    message.playerIndex = ReadInt32(stream);
                    message.player0Identification = ReadString(stream);
                    break;

                case NetworkMessage.MessageType.Emote:
                    message.playerIndex = ReadInt32(stream);
                    message.lockStepTurnID = ReadInt32(stream);
                    message.gameSeed = ReadUInt32(stream);
                    break;

                case NetworkMessage.MessageType.InvalidMatch:
                    break;

                default:
                    throw new NotImplementedException();
            }

            return message;
        }

        /// <summary>
        /// Layout is an 8-byte hash, an Int32 action count, then each action in list order.
        /// Example: two actions take 8 + 4 + 2*36 = 84 bytes.
        /// </summary>
        private static void SerializeCommand(Stream stream, ComboCommand command)
        {
            WriteUInt64(stream, command.simulationHashValue);
            WriteInt32(stream, command.gameActions.Count);
            for (int i = 0; i < command.gameActions.Count; ++i)
            {
                SerializeAction(stream, command.gameActions[i]);
            }
        }

        private static ComboCommand DeserializeCommand(Stream stream)
        {
            ComboCommand command = new ComboCommand();
            command.simulationHashValue = ReadUInt64(stream);
            int actionCount = ReadInt32(stream);
            // Each encoded action takes 36 bytes (five 32-bit and two 64-bit values).
            if (actionCount > (stream.Length - stream.Position) / 36)
            {
                throw new ArgumentOutOfRangeException("Stream does not contain enough bytes for encoded actions");
            }

            for (int i = 0; i < actionCount; ++i)
            {
                command.gameActions.Add(DeserializeAction(stream));
            }

            return command;
        }

        /// <summary>
        /// The field order here is the wire order that DeserializeAction reads back.
        /// </summary>
        private static void SerializeAction(Stream stream, GameAction action)
        {
            WriteInt32(stream, action.playerId);
            WriteInt32(stream, (int)action.cardId);
            WriteInt64(stream, action.actionPositionX);
            WriteInt64(stream, action.actionPositionY);
            WriteInt32(stream, action.targetSimulationFrame);
            WriteInt32(stream, action.actionId);
            WriteInt32(stream, action.emoteIndex);
        }

        /// <summary>
        /// Object initializer members are evaluated in textual order, so the reads happen in the
        /// same order SerializeAction wrote them.
        /// </summary>
        private static GameAction DeserializeAction(Stream stream)
        {
            GameAction action = new GameAction()
            {
                playerId = ReadInt32(stream),
                cardId = (CardId)ReadInt32(stream),
                actionPositionX = ReadInt64(stream),
                actionPositionY = ReadInt64(stream),
                targetSimulationFrame = ReadInt32(stream),
                actionId = ReadInt32(stream),
                emoteIndex = ReadInt32(stream),
            };

            return action;
        }

        /// <summary>
        /// Little-endian, least significant byte first. Casting to uint keeps the bit pattern, so
        /// masking and shifting also work for negatives: -1 is written as FF FF FF FF.
        /// </summary>
        private static void WriteInt32(Stream stream, int value)
        {
            uint toCommit = (uint)value;
            stream.WriteByte((byte)(toCommit & 0x000000FF));
            stream.WriteByte((byte)((toCommit & 0x0000FF00) >> 8));
            stream.WriteByte((byte)((toCommit & 0x00FF0000) >> 16));
            stream.WriteByte((byte)((toCommit & 0xFF000000) >> 24));
        }

        private static void WriteUInt32(Stream stream, uint value)
        {
            stream.WriteByte((byte)(value & 0x000000FF));
            stream.WriteByte((byte)((value & 0x0000FF00) >> 8));
            stream.WriteByte((byte)((value & 0x00FF0000) >> 16));
            stream.WriteByte((byte)((value & 0xFF000000) >> 24));
        }

        /// <summary>
        /// Reinterprets the bits as unsigned, so -2 becomes 0xFFFFFFFFFFFFFFFE and is written low
        /// byte first.
        /// </summary>
        private static void WriteInt64(Stream stream, long value)
        {
            ulong toCommit = (ulong)value;
            WriteUInt64(stream, toCommit);
        }

        private static void WriteUInt64(Stream stream, ulong value)
        {
            stream.WriteByte((byte)(value & 0x00000000000000FF));
            stream.WriteByte((byte)((value & 0x000000000000FF00) >> 8));
            stream.WriteByte((byte)((value & 0x0000000000FF0000) >> 16));
            stream.WriteByte((byte)((value & 0x00000000FF000000) >> 24));

            stream.WriteByte((byte)((value & 0x000000FF00000000) >> 32));
            stream.WriteByte((byte)((value & 0x0000FF0000000000) >> 40));
            stream.WriteByte((byte)((value & 0x00FF000000000000) >> 48));
            stream.WriteByte((byte)((value & 0xFF00000000000000) >> 56));
        }

        /// <summary>
        /// Reassembles four little-endian bytes. The final cast to int restores negatives, so FF FF
        /// FF FF reads as -1 and round-trips WriteInt32.
        /// </summary>
        private static int ReadInt32(Stream stream)
        {
            uint value = 0;
            value = (uint)stream.ReadByte();

            value += (uint)(stream.ReadByte() << 8);
            value += (uint)(stream.ReadByte() << 16);
            value += (uint)(stream.ReadByte() << 24);
            return (int)value;
        }

        private static uint ReadUInt32(Stream stream)
        {
            uint value = 0;
            value = (uint)stream.ReadByte();

            value += (uint)(stream.ReadByte() << 8);
            value += (uint)(stream.ReadByte() << 16);
            value += (uint)(stream.ReadByte() << 24);
            return value;
        }

        private static long ReadInt64(Stream stream)
        {
            return (long)ReadUInt64(stream);
        }

        /// <summary>
        /// Each byte is widened to ulong before shifting, because C# masks an int shift count to
        /// five bits and an int shifted by 32 would not move at all.
        /// </summary>
        private static ulong ReadUInt64(Stream stream)
        {
            ulong value = 0;
            value = (ulong)stream.ReadByte();

            value += (ulong)stream.ReadByte() << 8;
            value += (ulong)stream.ReadByte() << 16;
            value += (ulong)stream.ReadByte() << 24;
            value += (ulong)stream.ReadByte() << 32;
            value += (ulong)stream.ReadByte() << 40;
            value += (ulong)stream.ReadByte() << 48;
            value += (ulong)stream.ReadByte() << 56;
            return value;
        }

        /// <summary>
        /// The length is the UTF-8 byte count, not the character count: "é" writes a length of 2.
        /// Null and empty both encode as length 0, so the reader cannot tell them apart.
        /// </summary>
        private static void WriteString(Stream stream, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                WriteInt32(stream, 0);
                return;
            }

            byte[] stringBytes = Encoding.UTF8.GetBytes(value);
            WriteInt32(stream, stringBytes.Length);
            for (int i = 0; i < stringBytes.Length; ++i)
            {
                stream.WriteByte(stringBytes[i]);
            }
        }

        /// <summary>
        /// A length below 1 or above the whole stream length yields String.Empty with only the 4
        /// length bytes consumed. A length that fits the stream but runs past the data actually
        /// read makes Read return fewer bytes, and the method throws.
        /// </summary>
        private static string ReadString(Stream stream)
        {
            int length = ReadInt32(stream);
            if (length < 1 || length > stream.Length)
            {
                return String.Empty;
            }

            byte[] stringBytes = new byte[length];
            int actuallyRead = stream.Read(stringBytes, 0, length);
            if (length != actuallyRead)
            {
                throw new ArgumentOutOfRangeException("Stream does not contain enough bytes for encoded string");
            }
            return Encoding.UTF8.GetString(stringBytes);
        }
    }
}
