// Stand-in for PlatformSupport.Collections.Specialized (a portable INotifyCollectionChanged):
// the event arguments that src's NotifyCollectionChangedEventHandler names. Nothing in the game
// uses it.
namespace PlatformSupport.Collections.Specialized
{
    public class NotifyCollectionChangedEventArgs
    {
    }
}
