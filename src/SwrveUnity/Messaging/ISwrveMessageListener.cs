namespace SwrveUnity.Messaging
{
	/// <summary>
	/// Kind of action a message button performs. Install and Custom each have a dedicated listener
	/// interface below.
	/// </summary>
	public enum SwrveActionType
	{
		/// <summary>
		/// Goes to ISwrveInstallButtonListener, which can suppress the default action by returning
		/// false.
		/// </summary>
		Install,
		Dismiss,
		/// <summary>
		/// Goes to ISwrveCustomButtonListener, which receives the action string carried in the
		/// message.
		/// </summary>
		Custom
	}

	/// <summary>
	/// A ISwrveMessageListener listens for messages showing, dismissing
	/// or custom action pressed events.
	/// </summary>	
	public interface ISwrveMessageListener
	{
		/// <summary>
		/// A message is about to be shown.
		/// </summary>
		/// <param name="format">The format to be displayed.</param>
		void OnShow (SwrveMessageFormat format);

		/// <summary>
		/// A message is about to be shown. You will not get a chance to override the display if this method is used.
		/// </summary>
		/// <param name="format">The format to be displayed.</param>
		void OnShowing (SwrveMessageFormat format);

		/// <summary>
		/// A message has been dismissed.
		/// </summary>
		/// <param name="format">The format that had been displayed.</param>
		void OnDismiss (SwrveMessageFormat format);

	}

	/// <summary>
	/// A ISwrveCustomButtonListener listens for messages custom actions pressed events.
	/// </summary>
	public interface ISwrveCustomButtonListener
	{
		/// <summary>
		/// A custom action was pressed in a message.
		/// </summary>
		/// <param name="customAction">The custom action that was passed in the message.</param>
		void OnAction (string customAction);

	}

	/// <summary>
	/// A ISwrveInstallButtonListener listens for messages install button pressed events.
	/// </summary>
	public interface ISwrveInstallButtonListener
	{
		/// <summary>
		/// An install action is about to be executed. Return true if you want to execute the
		/// default action, and false if you want to suppress it.
		/// </summary>
		/// <param name="appStoreUrl">App store URL.</param>
		bool OnAction (string appStoreUrl);
	}

	/// <summary>
	/// A ISwrveTriggeredMessageListener is notified when messages are triggered.
	/// </summary>
	public interface ISwrveTriggeredMessageListener
	{
		/// <summary>
		/// A message has been triggered.
		/// </summary>
		/// <param name="message">Message that was triggered.</param>
		void OnMessageTriggered (SwrveMessage message);

		/// <summary>
		/// A flag for signalling that a dismiss has occurred.
		/// </summary>
		void DismissCurrentMessage();
	}

	/// <summary>
	/// A in-app message or conversation may be rotated depending on the 
	/// Orientation received back from Swrve. If the Swrve Orientation will
	/// allow any type of orientation it will use the orientation associated with 
	/// the current screen orientation.
	/// </summary>
	public enum SwrveOrientation
	{

		/// <summary>
		/// The orientation will always be portrait.
		/// </summary>
		Portrait,

		/// <summary>
		/// The orientation will always be landscape.
		/// </summary>
		Landscape,

		/// <summary>
		/// The orientation will be either portrait or landscape depending on the screen
		/// orientation.
		/// </summary>
		Both

	}


}
