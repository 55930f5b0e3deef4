/*
 * Copies eight per-level tuning values from rule.Stats, each at index stats.level, with no
 * optional keys or defaults; TitanStat runs its parameterless constructor, so neither rule nor
 * stats reach it.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class MortarStat : TitanStat
    {
        public readonly long retreatTickDuration;

        public readonly long retreatStartRadius;

        public readonly long retreatStopRadius;

        public readonly long retreatMaxY;

        public readonly long takedownBufferDuration;

        public readonly long setupBufferDuration;

        public readonly long attackRangeWhileSetup;

        /// <summary>
        /// The only int field here; the other seven are long, though all come from the same
        /// per-level arrays.
        /// </summary>
        public readonly int attackSpeedOffset;

        public MortarStat(UnitRule rule, UnitStats stats)
        {
            retreatTickDuration = rule.Stats["retreatTickDuration"][stats.level];
            retreatStartRadius = rule.Stats["retreatStartRadius"][stats.level];
            retreatStopRadius = rule.Stats["retreatStopRadius"][stats.level];
            retreatMaxY = rule.Stats["retreatMaxY"][stats.level];
            takedownBufferDuration = rule.Stats["takedownBufferDuration"][stats.level];
            setupBufferDuration = rule.Stats["setupBufferDuration"][stats.level];
            attackRangeWhileSetup = rule.Stats["attackRangeWhileSetup"][stats.level];
            attackSpeedOffset = rule.Stats["attackSpeedOffset"][stats.level];
        }
    }
}
