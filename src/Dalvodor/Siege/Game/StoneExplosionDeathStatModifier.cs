/*
 * Wraps stoneEffectDuration in a LongModifier after the base modifier wraps the inherited
 * explosion values.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class StoneExplosionDeathStatModifier : ExplosionDeathStatModifier
    {
        public LongModifier stoneEffectDuration;

        public StoneExplosionDeathStatModifier(StoneExplosionDeathStat stat) : base(stat)
        {
            stoneEffectDuration = new LongModifier(stat.stoneEffectDuration);
        }
    }
}
