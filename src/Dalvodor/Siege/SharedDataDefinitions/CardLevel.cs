namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Named display levels of a card, usable as an index into MetaRuleset.CardLevelCounts. A new
	/// card sits at display level 1, so Intermediate (2) is the first upgrade.
	/// </summary>
	public enum CardLevel
	{
		Intermediate = 2,
	}
}
