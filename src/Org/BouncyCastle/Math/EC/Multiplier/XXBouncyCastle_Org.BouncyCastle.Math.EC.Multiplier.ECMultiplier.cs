/*
 * Multiplies an elliptic curve point by a BigInteger scalar.
 */
using System;
using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Math.EC.Multiplier
{
	public interface ECMultiplier
	{
		ECPoint Multiply(ECPoint p, BigInteger k);
	}
}
