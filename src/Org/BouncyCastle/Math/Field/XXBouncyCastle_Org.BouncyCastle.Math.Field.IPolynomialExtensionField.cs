/*
 * Adds a minimal polynomial to an extension field. IFiniteField is already inherited through
 * IExtensionField.
 */
using System;
using Org.BouncyCastle.Math.Field;

namespace Org.BouncyCastle.Math.Field
{
	public interface IPolynomialExtensionField : IExtensionField, IFiniteField
	{
		IPolynomial MinimalPolynomial { get; }
	}
}
