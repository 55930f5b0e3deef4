/*
 * Time-limited slow that only lowers movement speed by moveSpeedMultiplierDecrease. It has no
 * visualizer, and removal adds the same multiplier back.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
    public class SlowMovementEffect : TimeLimitedEffect, IUnitSpellEffect
    {
        public int moveSpeedMultiplierDecrease;

        public SlowMovementEffect()
        {
        }

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

        public override void EffectAdded(Unit unit)
        {
            if (unit.unitStatsModifier.movementStat != null)
                unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(moveSpeedMultiplierDecrease);
        }

        /// <summary>
        /// Must use the same value as EffectAdded. Units lacking a movement stat are skipped here
        /// and in EffectAdded alike.
        /// </summary>
        public override void EffectRemoved(Unit unit)
        {
            if (unit.unitStatsModifier.movementStat != null)
                unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(moveSpeedMultiplierDecrease);
        }
    }

    
}
