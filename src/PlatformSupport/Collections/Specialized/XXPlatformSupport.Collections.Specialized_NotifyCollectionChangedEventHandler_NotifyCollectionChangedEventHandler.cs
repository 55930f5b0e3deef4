/*
 * Receives a sender and the change event arguments, and returns nothing.
 */
using System.Runtime.CompilerServices;

namespace PlatformSupport.Collections.Specialized
{
	public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}
