/*
 * Wraps the line length and width in LongModifier after DamageStatModifier wraps the inherited
 * damage values.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SplashLineDamageStatModifier : DamageStatModifier
    {
        public LongModifier lineLength;

        public LongModifier lineWidth;

        public SplashLineDamageStatModifier(SplashLineDamageStat stat)
            : base(stat)
        {
            lineLength = new LongModifier(stat.lineLength);
            lineWidth = new LongModifier(stat.lineWidth);
        }
    }
}
