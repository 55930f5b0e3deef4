/*
 * Generic contract for reading and writing length-prefixed messages of type T on a stream.
 */
using System.IO;

public interface ISerializer<T>
{
    bool TryReadLengthPrefix(Stream dataStream, out int messageLength);
    void SerializeWithLengthPrefix(Stream dataStream, T message);
    T DeserializeWithLengthPrefix(Stream dataStream);
}
