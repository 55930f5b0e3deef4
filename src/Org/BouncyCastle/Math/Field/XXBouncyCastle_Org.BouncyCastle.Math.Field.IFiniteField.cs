/*
 * Describes a finite field by its characteristic and dimension.
 */
using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Math.Field
{
	public interface IFiniteField
	{
		BigInteger Characteristic { get; }

		int Dimension { get; }
	}
}
