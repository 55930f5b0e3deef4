

/*
 * Empty base for the titan-specific stat classes, held by UnitStats.titanStat.
 */
namespace Dalvodor.Siege.Game
{
	public class TitanStat
	{
		public TitanStat()	{}
	}
}
