/*
 * Extends TLS credentials with decryption of an encrypted pre-master secret, taking bytes in and
 * returning bytes.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
	public interface TlsEncryptionCredentials : TlsCredentials
	{
		byte[] DecryptPreMasterSecret(byte[] encryptedPreMasterSecret);
	}
}
