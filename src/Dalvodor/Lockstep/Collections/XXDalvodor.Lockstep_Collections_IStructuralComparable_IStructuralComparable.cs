/*
 * Compares this object against another, with the ordering rule supplied by the caller's IComparer.
 */
using System.Collections;

namespace Dalvodor.Lockstep.Collections
{
	public interface IStructuralComparable
	{
		int CompareTo(object other, IComparer comparer);
	}
}
