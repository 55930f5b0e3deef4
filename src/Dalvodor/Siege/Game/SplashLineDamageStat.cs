/*
 * Adds a required line length and width to the damage values DamageStat has already read for the
 * same level.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class SplashLineDamageStat : DamageStat
    {
        public readonly long lineLength;

        public readonly long lineWidth;

        public SplashLineDamageStat(UnitRule rule, UnitStats stats)
            : base(rule, stats)
        {
            lineLength = rule.Stats["lineLength"][stats.level];
            lineWidth = rule.Stats["lineWidth"][stats.level];
        }
    }
}
