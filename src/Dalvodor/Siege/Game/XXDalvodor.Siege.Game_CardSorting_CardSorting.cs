/*
 * Lists card sort keys; Max comes last, so its value, 3, equals the number of keys before it.
 */
using System.Runtime.CompilerServices;

namespace Dalvodor.Siege.Game
{
	public enum CardSorting
	{
		Cost,
		Rarity,
		Tier,
		Max
	}
}
