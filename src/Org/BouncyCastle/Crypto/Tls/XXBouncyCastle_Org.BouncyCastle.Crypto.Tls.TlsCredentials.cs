/*
 * Exposes the Certificate held by a set of TLS credentials.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
	public interface TlsCredentials
	{
		Certificate Certificate { get; }
	}
}
