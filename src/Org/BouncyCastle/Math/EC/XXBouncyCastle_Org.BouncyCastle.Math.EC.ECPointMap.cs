/*
 * Maps one elliptic curve point to another.
 */
using System;

namespace Org.BouncyCastle.Math.EC
{
	public interface ECPointMap
	{
		ECPoint Map(ECPoint p);
	}
}
