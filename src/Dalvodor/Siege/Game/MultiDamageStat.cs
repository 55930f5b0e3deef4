/*
 * Extends DamageStat with four secondary damage values for the unit's level.
 */
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class MultiDamageStat : DamageStat
    {
        public readonly long secondaryDamage;

        public readonly long secondaryDamageVsBuilding;

        public readonly long secondaryDamageVsTitan;

        public readonly long secondarySplashRadius;

        /// <summary>
        /// The DamageStat constructor runs first and reads its own keys. The four secondary keys
        /// are read after that; all are required and have no default.
        /// </summary>
        public MultiDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            secondaryDamage = rule.Stats["secondaryDamage"][stats.level];
            secondaryDamageVsBuilding = rule.Stats["secondaryDamageVsBuilding"][stats.level];
            secondaryDamageVsTitan = rule.Stats["secondaryDamageVsTitan"][stats.level];
            secondarySplashRadius = rule.Stats["secondarySplashRadius"][stats.level];
        }
    }
}
