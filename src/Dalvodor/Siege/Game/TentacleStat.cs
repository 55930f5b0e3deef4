/*
 * Reads no values from rule or stats; only TitanStat's parameterless constructor runs.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class TentacleStat : TitanStat
    {
        public TentacleStat(UnitRule rule, UnitStats stats)
        {
        }
    }
}
