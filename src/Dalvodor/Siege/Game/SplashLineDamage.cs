using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Damages the target, then splashes every other valid unit in a lineLength by lineWidth
    /// rectangle that starts at the target and runs on in the direction of the hit, away from the
    /// attacker. Each unit hit also gets the damage effect set for the same damage index.
    /// </summary>
    public class SplashLineDamage : LineDamage
    {
        protected override void GetLine(Unit unit, Unit toUnit, out Vector2Fixed start, out long lineLength, out long lineWidth)
        {
            SplashLineDamageStatModifier lineStat = unit.unitStatsModifier.damageStat as SplashLineDamageStatModifier;
            start = toUnit.Position;
            lineLength = lineStat.lineLength;
            lineWidth = lineStat.lineWidth;
        }
    }
}
