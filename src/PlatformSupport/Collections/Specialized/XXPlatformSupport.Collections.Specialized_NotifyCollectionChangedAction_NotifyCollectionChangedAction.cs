/*
 * Lists the kinds of collection change, numbered 0 to 4 in declaration order.
 */
using System.Runtime.CompilerServices;

namespace PlatformSupport.Collections.Specialized
{
	public enum NotifyCollectionChangedAction
	{
		Add,
		Remove,
		Replace,
		Move,
		Reset
	}
}
