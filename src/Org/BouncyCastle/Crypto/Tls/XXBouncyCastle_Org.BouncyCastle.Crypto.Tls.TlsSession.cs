/*
 * Describes a TLS session by its ID bytes and whether it can be resumed, and supports parameter
 * export and invalidation.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
	public interface TlsSession
	{
		bool IsResumable { get; }

		byte[] SessionID { get; }

		SessionParameters ExportSessionParameters();

		void Invalidate();
	}
}
