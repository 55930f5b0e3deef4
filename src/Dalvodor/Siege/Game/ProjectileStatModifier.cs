/*
 * Wraps each ProjectileStat value in a modifier: the three long values in LongModifier and the
 * per-frame cap in IntModifier, each built from the stat's already-defaulted value.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class ProjectileStatModifier
    {
        public LongModifier projectileVelocity;

        public LongModifier projectileSplashRadius;

        public LongModifier projectileOffsetRadius;

        public IntModifier maxProjectilesPerFrame;

        public ProjectileStatModifier(ProjectileStat stat)
        {
            projectileVelocity = new LongModifier(stat.projectileVelocity);
            projectileSplashRadius = new LongModifier(stat.projectileSplashRadius);
            projectileOffsetRadius = new LongModifier(stat.projectileOffsetRadius);
            maxProjectilesPerFrame = new IntModifier(stat.maxProjectilesPerFrame);
        }
    }
}
