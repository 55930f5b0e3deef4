/*
 * Lets an object expose an integer index that can be both read and written through one property.
 */
using System;
using Dalvodor.Lockstep.Collections.Heaps;

namespace Dalvodor.Lockstep.Collections.Heaps
{
	public interface HasIndex
	{
		int Index { get; set; }
	}
}
