/*
 * Extends TLS credentials with a signature and hash algorithm, and with signing of a given hash.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
	public interface TlsSignerCredentials : TlsCredentials
	{
		SignatureAndHashAlgorithm SignatureAndHashAlgorithm { get; }

		byte[] GenerateCertificateSignature(byte[] hash);
	}
}
