/*
 * Adds one LongModifier per secondary damage value on top of what DamageStatModifier wraps.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class MultiDamageStatModifier : DamageStatModifier
    {
        public LongModifier secondaryDamage;

        public LongModifier secondaryDamageVsBuilding;

        public LongModifier secondaryDamageVsTitan;

        public LongModifier secondarySplashRadius;

        /// <summary>
        /// The base call wraps the inherited DamageStat values before these four are built from the
        /// same stat object.
        /// </summary>
        public MultiDamageStatModifier(MultiDamageStat stat) : base(stat)
        {
            secondaryDamage = new LongModifier(stat.secondaryDamage);
            secondaryDamageVsBuilding = new LongModifier(stat.secondaryDamageVsBuilding);
            secondaryDamageVsTitan = new LongModifier(stat.secondaryDamageVsTitan);
            secondarySplashRadius = new LongModifier(stat.secondarySplashRadius);
        }
    }
}
