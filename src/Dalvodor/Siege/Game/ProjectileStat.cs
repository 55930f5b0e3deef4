/*
 * Reads projectile values for the unit's level. Only projectileVelocity is required, and a missing
 * optional key gives a fixed default.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ProjectileStat
    {
        public readonly long projectileVelocity;

        public readonly long projectileSplashRadius;

        public readonly long projectileOffsetRadius;

        public readonly int maxProjectilesPerFrame;

        public ProjectileStat(UnitRule rule, UnitStats stats)
        {
            projectileVelocity = rule.Stats["projectileVelocity"][stats.level];
            if (rule.Stats.ContainsKey("projectileSplashRadius"))
            {
                projectileSplashRadius = rule.Stats["projectileSplashRadius"][stats.level];
            }
            else
            {
                // With no key, the splash radius and offset radius both default to 0.
                projectileSplashRadius = 0L;
            }
            if (rule.Stats.ContainsKey("projectileOffsetRadius"))
            {
                projectileOffsetRadius = rule.Stats["projectileOffsetRadius"][stats.level];
            }
            else
            {
                projectileOffsetRadius = 0L;
            }
            if (rule.Stats.ContainsKey("maxProjectilesPerFrame"))
            {
                maxProjectilesPerFrame = rule.Stats["maxProjectilesPerFrame"][stats.level];
            }
            else
            {
                // The cap defaults to 5 when the rule has no maxProjectilesPerFrame key; a present
                // key overrides it, even if its value is 0.
                maxProjectilesPerFrame = 5;
            }
        }
    }
}
