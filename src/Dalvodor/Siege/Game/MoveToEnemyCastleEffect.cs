namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Sends the unit straight to its default target on the wisp layer, with no attacks.
	/// </summary>
	public class MoveToEnemyCastleEffect : TimeLimitedEffect, IUnitSpellEffect, IUnitEffect
	{
		protected IUnitAttack moveToCastleAttack;

		public MoveToEnemyCastleEffect()
		{
		}

		public override void EffectAdded(Unit unit)
		{
			// move to wisp layer
			unit.MoveToWispLayer();

			// update seek
			unit.SetSeekOther(unit.GetDefaultTarget(), 100);
			// update movement
			unit.unitMovement.SetCurrentSpeed(unit, (int)unit.unitStatsModifier.movementStat.movementSpeed);
			// Deceleration is overridden while marching. It is reset on removal.
			unit.unitMovement.overrideDeceleration = true;
			// interrupt attack
			unit.unitAttack.InterruptAttacks(unit);
			// update attack
			moveToCastleAttack = new NoAttack();
			unit.OverwriteAttackVerb(moveToCastleAttack);
		}

		/// <summary>
		/// Seeking is stopped rather than restored, so the unit has to pick a new target
		/// afterwards.
		/// </summary>
		public override void EffectRemoved(Unit unit)
		{
			// move to default layer
			unit.MoveToDefaultLayer();

			// revert seek
			unit.StopSeeking();
			// revert movement
			unit.unitMovement.overrideDeceleration = false;
			// revert attack
			unit.RevertAttackVerb(moveToCastleAttack);
		}
	}
}
