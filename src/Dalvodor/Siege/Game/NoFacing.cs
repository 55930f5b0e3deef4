/*
 * Facing strategy that leaves a unit's rotation untouched: it sets zero facing parameters at
 * initialization and does nothing on each facing update.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
    public class NoFacing : IUnitFacing
    {
        public void Initialize(Unit unit)
        {
            unit.SetFacingParameters(0);
        }

        public void DoFacing(Unit unit, long elapsedMilliseconds, GameUnit.SeekBehaviors seekBehavior,
            Vector2Fixed velocity)
        {
        }
    }
}
