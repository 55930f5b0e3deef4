/*
 * A timed fear on a unit. On add it sends the unit toward its home base at full movement speed,
 * swaps its attack for NoAttack and marks it as retreating; on removal it stops the unit and
 * restores the attack. In the last stopDuration milliseconds it drops the visual and steers the
 * unit to a short stop point toward home. If the remaining time is raised above stopDuration
 * again, the unit resumes retreating and the visual is recreated.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class FearEffect : TimeLimitedEffect
	{
		/// <summary>
		/// GraveSpawnAndDieEffect adds this on top of the fear duration, so the whole fear time
		/// passes before the stop phase starts.
		/// </summary>
		public long stopDuration = 1000;
		protected IUnitAttack fearAttack;
		public IUnitEffectVisualizer visualizer;
		private bool stopping;

		public FearEffect()
		{
		}

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			if (!stopping && millisecondsTillEffectExpires <= stopDuration)
			{
				stopping = true;
				if (visualizer != null)
				{
					visualizer.RemoveEffect();
					visualizer = null;
				}
				int heading = (int)(Vector2Fixed.Heading (unit.Position, unit.GetHomeBase ().Position) / 1000);
				// The stop point lies half the unit's deceleration distance from its position,
				// along the heading toward home.
				Vector2Fixed stopPosition = unit.Position + new Vector2Fixed ((long)Trig.Sin (heading), (long)Trig.Cos (heading)) * (long)((int)unit.unitStatsModifier.movementStat.decelerationDistance / 2);
				unit.unitMovement.ApproachPosition (unit, stopPosition);
			}

			// This branch runs only after the remaining time was raised during the stop phase. For
			// example, GraveSpawnAndDieEffect resets millisecondsTillEffectExpires on a unit that
			// is already feared.
			if (stopping && millisecondsTillEffectExpires > stopDuration)
			{
				stopping = false;
				// update seek
				unit.SetSeekOther(unit.GetHomeBase(), 100);
				// update movement
				unit.unitMovement.SetCurrentSpeed(unit, (int)unit.unitStatsModifier.movementStat.movementSpeed);
				// show vis effect
				if (visualizer == null)
				{
					visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Fear, unit);
				}
			}
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			// update seek
			unit.SetSeekOther(unit.GetHomeBase(), 100);
			// update movement
			unit.unitMovement.SetCurrentSpeed(unit, (int)unit.unitStatsModifier.movementStat.movementSpeed);
			// interrupt attack
			unit.unitAttack.InterruptAttacks(unit);
			// update attack
			fearAttack = new NoAttack();
			// The same NoAttack instance is kept in fearAttack so that EffectRemoved can revert
			// exactly this overwrite.
			unit.OverwriteAttackVerb(fearAttack);
			unit.unitAttack.retreating = true;
			// show vis effect
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Fear, unit);

		}

		public override void EffectRemoved(Unit unit)
		{
			// update seek
			unit.StopSeeking();
			// update movement
			unit.unitMovement.Stop(unit);
			// revert attack
			unit.RevertAttackVerb(fearAttack);
			// revert vis effect
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
		}
	}
}
