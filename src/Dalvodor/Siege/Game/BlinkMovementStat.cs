/*
 * Extends the movement stats with blink values read from the unit rule at the unit's level: target
 * distance, cooldown, initial cooldown and a damage-immunity duration. BlinkMovementStat keeps the
 * raw numbers, and BlinkMovementStatModifier copies each one into a LongModifier whose per-mille
 * multiplier effects can change without touching the base.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class BlinkMovementStat: MovementStat
	{
		public readonly long blinkTargetDistance;
		public readonly long blinkCooldownDuration;
		public readonly long blinkInitialCooldown;
		public readonly long damageImmuneDuration;

		public BlinkMovementStat(UnitRule rule, UnitStats stats)
			: base(rule, stats)
		{
			this.blinkTargetDistance = rule.Stats["blinkTargetDistance"][stats.level];
			this.blinkCooldownDuration = rule.Stats["blinkCooldownDuration"][stats.level];
			this.blinkInitialCooldown = rule.Stats["blinkInitialCooldown"][stats.level];
			this.damageImmuneDuration = rule.Stats["damageImmuneDuration"][stats.level];
		}
	}

	public class BlinkMovementStatModifier: MovementStatModifier
	{
		public LongModifier blinkTargetDistance;
		public LongModifier blinkCooldownDuration;
		public LongModifier blinkInitialCooldown;
		public LongModifier damageImmuneDuration;

		/// <summary>
		/// The base constructor runs first; each blink modifier starts at a multiplier of 1000, so
		/// it reads back as the base value.
		/// </summary>
		public BlinkMovementStatModifier(BlinkMovementStat stat) : base (stat)
		{
			this.blinkTargetDistance = new LongModifier(stat.blinkTargetDistance);
			this.blinkCooldownDuration = new LongModifier(stat.blinkCooldownDuration);
			this.blinkInitialCooldown = new LongModifier(stat.blinkInitialCooldown);
			this.damageImmuneDuration = new LongModifier(stat.damageImmuneDuration);
		}
	}
}
