/*
 * Health, armor and damage-scaling state of one unit. Life and armor are each read as a value plus
 * a fraction, and the damage multiplier as one long. The state changes through damage (plain,
 * unresistable or with knockback), healing, multiplier and divisor adjustments, immunity toggles
 * and armor changes.
 */
using Dalvodor.Lockstep.Math;
namespace Dalvodor.Siege.Game
{
	public interface IUnitLife
	{
		long currentLife { get; }
		long currentLifeFraction { get; }

		long currentArmor { get; }
		long currentArmorFraction { get; }

		long currentDamageMultiplier { get; }

		/// <summary>
		/// Call in unit.Initialize
		/// </summary>
		void Initialize( Unit unit );

		void TakeDamage( Unit unit, long damage );
		void TakeUnresistableDamage ( Unit unit, long damage );
		void TakeDamageAndKnockback( Unit unit, long damage, Vector2Fixed knockbackDirection, int knockbackSpeed, int knockbackDuration );
		void HealDamage( Unit unit, long millihealthHealed );
		/// <summary>
		/// Amounts here use milli-units: HealDamage takes millihealth, and HealDamagePercent takes
		/// a milli-scaled multiplier capped by a maximum amount of millidamage healed.
		/// </summary>
		void HealDamagePercent( Unit unit, long millimultiplierHealed, long maxMillidamageHealed );
		void HealToMaxHealth( Unit unit );

		void AddDamageMutiplier( long multiplier );
		void SubtractDamageMultiplier( long multiplier );

		void AddDamageDivisor( long divisor );
		void SubtractDamageDivisor( long divisor );

		void SetDamageImmune();
		void RemoveDamageImmune();

		void AddArmor( long armorPoints );
		void AddArmorPercent( long armorPercent );
		void RemoveArmor ( long armorPoints );
	}
}
