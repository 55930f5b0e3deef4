/*
 * Extends a finite field with a degree and the subfield it extends.
 */
using System;

namespace Org.BouncyCastle.Math.Field
{
	public interface IExtensionField : IFiniteField
	{
		int Degree { get; }

		IFiniteField Subfield { get; }
	}
}
