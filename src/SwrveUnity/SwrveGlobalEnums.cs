using System;
using System.Collections.Generic;
using UnityEngine;

namespace SwrveUnity
{
	/// <summary>
	/// Enum defining the stack location options.
	/// </summary>
	public enum Stack
	{
		/// <summary>
		/// Host located in the United States.
		/// Default option.
		/// </summary>
		US,

		/// <summary>
		/// Host located in Europe.
		/// </summary>
		EU
	}

	/// <summary>
	/// Specifies the Android Push Provider used for the custom build
	/// of the app.
	/// </summary>
	public enum AndroidPushProvider {
		/// <summary>
		/// Specifies that the app should use Google's Google Cloud Messaging
		/// as the Push Provider.
		/// </summary>
		GOOGLE_GCM,
		/// <summary>
		/// Specifies that the app should use the Amazon Device Messaging
		/// as the Push Provider. This is intended for Amazon devices e.g. Kindle.
		/// </summary>
		AMAZON_ADM,
		/// <summary>
		/// Specifies that the app should use Google's Firebase Cloud Messaging (FCM)
		/// as the Push Provider.
		/// </summary>
		GOOGLE_FIREBASE,
		/// <summary>
		/// Specifies that the app should not include any push providers.
		/// </summary>
		NONE
	}
}
