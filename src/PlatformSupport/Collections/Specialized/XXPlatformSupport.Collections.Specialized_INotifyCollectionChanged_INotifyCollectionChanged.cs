/*
 * Exposes a CollectionChanged event that uses the handler delegate declared in this namespace.
 */
namespace PlatformSupport.Collections.Specialized
{
	public interface INotifyCollectionChanged
	{
		event NotifyCollectionChangedEventHandler CollectionChanged;
	}
}
