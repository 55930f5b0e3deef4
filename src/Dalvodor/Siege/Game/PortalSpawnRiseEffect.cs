/*
 * Holds a freshly spawned unit in place while it rises. On add it moves the unit to the wisp
 * layer, swaps its attack for NoAttack, stops it and shows a PortalSpawn visual. Removal returns
 * the unit to the default layer, stops seeking, clears the deceleration override and reverts the
 * attack.
 */
namespace Dalvodor.Siege.Game
{
	public class PortalSpawnRiseEffect : TimeLimitedEffect 
	{
		public IUnitEffectVisualizer visualizer;

		public long riseDelayRemaining;
		protected IUnitAttack portalRiseAttack;
		protected long effectTriggerTime;
		protected bool effectTriggered;

		public PortalSpawnRiseEffect()
		{
		}

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			if (!effectTriggered)
			{
				// The base update is not called while the rise delay runs.
				riseDelayRemaining -= elapsedMilliseconds;
				if (riseDelayRemaining <= 0)
				{
					effectTriggered = true;
					// Tells the visual the rise has started; this happens only once because
					// effectTriggered stays true.
					visualizer.TickEffect();
				}
				// The update that triggers the rise also returns here, so the base update first
				// runs on the next update.
				return true;
			}
			
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			// move to wisp layer
			unit.MoveToWispLayer();

			// interrupt attack
			unit.unitAttack.InterruptAttacks(unit);
			// update attack
			portalRiseAttack = new NoAttack();
			// The NoAttack is kept in portalRiseAttack so removal can revert this same overwrite.
			unit.OverwriteAttackVerb(portalRiseAttack);
			// update movement
			unit.unitMovement.Stop(unit);

			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.PortalSpawn, unit);
		}

		public override void EffectRemoved(Unit unit)
		{
			// move to default layer
			unit.MoveToDefaultLayer();

			// revert seek
			unit.StopSeeking();
			// revert movement
			unit.unitMovement.overrideDeceleration = false;
			// revert attack
			unit.RevertAttackVerb(portalRiseAttack);
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
		}
	}
}
