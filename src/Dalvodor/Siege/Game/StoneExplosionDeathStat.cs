/*
 * Adds a required stoneEffectDuration to the values ExplosionDeathStat has already read for the
 * same level.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class StoneExplosionDeathStat : ExplosionDeathStat
    {
        public readonly long stoneEffectDuration;

        public StoneExplosionDeathStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            stoneEffectDuration = rule.Stats["stoneEffectDuration"][stats.level];
        }
    }
}
