using System.Collections.Generic;

namespace SwrveUnity
{
	/// <summary>
	/// An interface for handling push notification events.
	/// </summary>
	public interface ISwrvePushNotificationListener
	{
		/// <summary>
		/// Callback when notification is received in the foreground.
		/// </summary>
		/// <param name="notificationJson">The notification converted into a Dictionary</param>
		void OnNotificationReceived (Dictionary<string, object> notificationJson);

		/// <summary>
		/// Callback when the notification is clicked on.
		/// </summary>
		/// <param name="notificationJson">The notification converted into a Dictionary</param>
		void OnOpenedFromPushNotification (Dictionary<string, object> notificationJson);
	}
}
