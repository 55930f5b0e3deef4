/*
 * Adds decomposition of a scalar into an array of BigIntegers to the endomorphism contract.
 */
using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Math.EC.Endo
{
	public interface GlvEndomorphism : ECEndomorphism
	{
		BigInteger[] DecomposeScalar(BigInteger k);
	}
}
