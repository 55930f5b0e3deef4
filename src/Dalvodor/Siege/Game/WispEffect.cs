/*
 * Wisp form built on MoveToEnemyCastleEffect. When added, it moves the unit to the wisp layer,
 * makes it seek its default target and replaces its attack verb with a WispAttack linked back to
 * this effect. It also swaps the unit's base move speed for the card's wisp speed plus a
 * multiplier. Removal runs the base removal, restores the saved base speed, subtracts the
 * multiplier and turns the deceleration override back off.
 */
using Dalvodor.Lockstep.Unit;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class WispEffect : MoveToEnemyCastleEffect
	{
        public WispCardStat cardStats;
        public IUnitEffectVisualizer visualizer;

        public float wispDuration;
        public int baseUnitMoveSpeed;

        public WispEffect()
        {
        }

		public override void EffectAdded (Unit unit)
		{
            unit.MoveToWispLayer();
            unit.SetSeekOther(unit.GetDefaultTarget(), 100);
            unit.unitAttack.InterruptAttacks(unit);

            moveToCastleAttack = new WispAttack();
			unit.OverwriteAttackVerb (moveToCastleAttack);

            ((WispAttack) unit.unitAttack).wispEffect = this;

			// Remaining lifetime in seconds, e.g. 4500 ms gives 4.5.
			wispDuration = (float)millisecondsTillEffectExpires / 1000;
            // The base speed is saved before it is overwritten so that EffectRemoved can restore
            // it.
            baseUnitMoveSpeed = unit.unitStatsModifier.movementStat.movementSpeed.GetBaseStat();

            if (unit.unitStatsModifier.movementStat != null)
            {
                unit.unitStatsModifier.movementStat.movementSpeed.SetNewBaseStat(cardStats.wispBaseMoveSpeed);
                unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(cardStats.moveSpeedMultiplierIncrease);
                unit.unitMovement.SetCurrentSpeed(unit, unit.unitStatsModifier.movementStat.movementSpeed);
                unit.unitMovement.overrideDeceleration = true;
            }

			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer
				(GameConstants.UnitEffectId.Wisp, unit); 
		}

		public override void EffectRemoved (Unit unit)
		{
		    base.EffectRemoved(unit);

		    if (unit.unitStatsModifier.movementStat != null)
		    {
                unit.unitStatsModifier.movementStat.movementSpeed.SetNewBaseStat(baseUnitMoveSpeed);
		        unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(cardStats.moveSpeedMultiplierIncrease);
		        unit.unitMovement.overrideDeceleration = false;
            }

            if (visualizer != null)
			{
				visualizer.RemoveEffect ();
			}
		}
	}
}
