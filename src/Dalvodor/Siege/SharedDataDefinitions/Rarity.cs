/*
 * Rarities declared from Common at 0 to Titan at 4; MAX is 5, their count.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum Rarity {
		Common,
		Uncommon,
		Rare,
		Heroic,
		Titan,
		MAX
	}
}
