namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Ids of the first-version tier bundles a player bought, kept in PlayerProgress for the
	/// record. Newer bundles are named by the string bundleID of TierBundleRuleV2 instead, so no
	/// value is named here; stored values keep their number.
	/// </summary>
	public enum TierBundleID
	{
	}
}
