/*
 * Named wave patterns, numbered 0 to 8 in declaration order.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum WavePattern
	{
		AtCasteEdge,
		Single,
		Footman,
		Archer,
		Horseman,
		Siege,
        Ninjutsu,
		Bramble,
		Landmine,
	}
}
