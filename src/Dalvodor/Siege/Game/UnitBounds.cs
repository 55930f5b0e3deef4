using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The playable area: GameConstants.unitBounds are its half-extents, so it spans
    /// -10000..10000 by -80000..80000, edges included.
    /// </summary>
    public class UnitBounds
    {
        public UnitBounds()
        {
        }

        public void Initialize(GameSimulationContext context)
        {
        }

        public bool PositionInBounds(Vector2Fixed position)
        {
            return System.Math.Abs(position.X) <= GameConstants.unitBounds.X && System.Math.Abs(position.Y) <= GameConstants.unitBounds.Y;
        }
    }
}
