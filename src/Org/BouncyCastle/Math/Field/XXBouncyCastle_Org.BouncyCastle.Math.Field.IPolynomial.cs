/*
 * Describes a polynomial by its degree and the exponents it contains.
 */
using System;

namespace Org.BouncyCastle.Math.Field
{
	public interface IPolynomial
	{
		int Degree { get; }

		int[] GetExponentsPresent();
	}
}
