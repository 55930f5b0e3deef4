/*
 * Describes an elliptic curve endomorphism by its point map and by whether that map is efficient.
 */
using System;
using Org.BouncyCastle.Math.EC;

namespace Org.BouncyCastle.Math.EC.Endo
{
	public interface ECEndomorphism
	{
		bool HasEfficientPointMap { get; }

		ECPointMap PointMap { get; }
	}
}
