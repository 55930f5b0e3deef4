/*
 * The same rarity names in a different order: Titan is 2 here but 4 in Rarity, so the two enums'
 * values do not line up.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum RarityPriority {
		Common,
		Uncommon,
		Titan,
		Rare,
		Heroic,
		MAX
	}
}
