using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Outcome of the version check. OKAY is 0, so an unset status reads as OKAY; the error
	/// statuses come last.
	/// </summary>
	public enum VersionCeckStatus
	{

		/// <summary>
		/// Versions match do nothing
		/// </summary>
		OKAY,

		/// <summary>
		/// Version messed up, but can update
		/// </summary>
		CAN_UPDATE,

		/// <summary>
		/// Version messed up, must update
		/// </summary>
		MUST_UPDATE,

		/// <summary>
		/// Local version ahead of server!
		/// </summary>
		VERSION_AHEAD,

		/// <summary>
		/// Unity player needs to allow the passcode, as their IP was rejected in Chaperone
		/// </summary>
		PASSCODE_FAIL,

		/// <summary>
		/// An error occurred while processing config strings, try again later.
		/// </summary>
		ERROR_CONFIG_STRINGS,

		/// <summary>
		/// An error occurred while processing client string, try again later.
		/// </summary>
		ERROR_CLIENT_STRING,
	}
}
