/*
 * Notified when a conversation is shown and when it is dismissed.
 */
using SwrveUnity.Messaging;

namespace SwrveUnity.Messaging
{
	public interface ISwrveConversationListener
	{
		void OnShow ();

		void OnDismiss ();
	}

}
