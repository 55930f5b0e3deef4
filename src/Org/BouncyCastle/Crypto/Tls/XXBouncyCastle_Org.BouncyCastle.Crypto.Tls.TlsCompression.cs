/*
 * Wraps an output stream for compression, and a stream for decompression, each call returning a
 * Stream.
 */
using System.IO;

namespace Org.BouncyCastle.Crypto.Tls
{
	public interface TlsCompression
	{
		Stream Compress(Stream output);

		Stream Decompress(Stream output);
	}
}
