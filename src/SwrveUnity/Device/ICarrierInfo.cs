namespace SwrveUnity.Device
{
	/// <summary>
	/// Carrier/provider information. Used by device plugins.
	/// </summary>
	public interface ICarrierInfo
	{
		/// <summary>
		/// Gets the name of the default provider. This is usually an identifier for the carrier which
		/// will correspond to existing carriers/mcc/mnc codes.
		/// </summary>
		/// <returns>The provider name.</returns>
		string GetName ();

		/// <summary>
		/// Gets the ISO country code of the default carrier (or cell provider).
		/// </summary>
		/// <returns>The ISO country code of the default provider.</returns>
		string GetIsoCountryCode ();

		/// <summary>
		/// Gets the mcc/mnc code (Carrier code) of the default carrier or cell provider.
		/// </summary>
		/// <returns>The Carrier code (also referred as MCC+MNC code).</returns>
		string GetCarrierCode ();
	}
}
