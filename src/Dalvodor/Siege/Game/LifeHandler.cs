/*
 * Tracks a unit's hit points and armor and routes damage and healing through them. Incoming damage
 * is scaled by a per-mille damage-taken multiplier and absorbed by armor first; only what remains
 * comes off hit points, after which the unit is notified of the health change and then of either
 * its death or the damage. Healing is cut by the strongest heal-dampen effect on the unit and
 * clamped to max health. Initialize must run before the fraction properties or AddArmorPercent,
 * since they read max health through the stored unit.
 */
using Dalvodor.Lockstep.Math;
using System.Collections.Generic;
using System.Linq;


namespace Dalvodor.Siege.Game
{
	public class LifeHandler : IUnitLife
	{
		public long currentLife
		{
			get
			{
				return this.currentHitPoints;
			}
		}

		public long currentDamageMultiplier
		{
			get
			{
				return this.currentDamageTakenMultiplier;
			}
		}

		/// <summary>
		/// Per-mille of max health: 750 hit points out of 1000 reads 750.
		/// </summary>
		public long currentLifeFraction
		{
			get
			{
				return this.currentHitPoints * 1000 / (long)this.unit.unitStatsModifier.lifeStat.maxHealth;
			}
		}

		public long currentArmor
		{
			get
			{
				return this.currentArmorPoints;
			}
		}

		public long currentArmorFraction
		{
			get
			{
				// Armor is clamped to the range 0 to max health first, so the result stays between
				// 0 and 1000 even when armor exceeds max health.
				long armorFraction = currentArmorPoints.Clamp(0, this.unit.unitStatsModifier.lifeStat.maxHealth);
				return armorFraction * 1000 / (long)this.unit.unitStatsModifier.lifeStat.maxHealth;
			}
		}

		public void Initialize(Unit unit)
        {
			this.unit = unit;
			this.currentHitPoints = (long)this.unit.unitStatsModifier.lifeStat.maxHealth;
        }

		public void TakeDamage(Unit unit, long damage)
        {
			if(!unit.Alive || !unit.doAvoidance || this.isDamageImmune)
            {
				return;
            }
			// The multiplier converts to a per-mille value: after AddDamageMutiplier(500) and
			// AddDamageDivisor(200) it is 1200, so 100 damage becomes 120.
			damage = damage * this.currentDamageTakenMultiplier / 1000;
			// Armor soaks damage before hit points: 120 damage against 50 armor leaves 70 damage
			// and zero armor, while 30 damage against 50 armor leaves 20 armor and no damage.
			if(this.currentArmorPoints > 0)
            {
				if(damage > this.currentArmorPoints)
                {
					damage -= this.currentArmorPoints;
					this.currentArmorPoints = 0;
                } else
                {
					this.currentArmorPoints -= damage;
					damage = 0;
                }
            }
			// A hit fully absorbed by armor changes no hit points and raises no health or damage
			// callbacks.
			if(damage > 0)
            {
				this.currentHitPoints -= damage;
				unit.HandleHealthChange();
				if (this.currentHitPoints <= 0)
				{
					unit.unitDeath.HandleDeath(unit);
				}
				else
				{
					unit.HandleDamage();
				}
			}
        }

		/// <summary>
		/// Skips the damage multiplier, armor and immunity, but still ignores dead units and units
		/// without avoidance.
		/// </summary>
		public void TakeUnresistableDamage(Unit unit, long damage)
		{
			if (!unit.Alive || !unit.doAvoidance)
			{
				return;
			}
			if (damage > 0)
			{
				this.currentHitPoints -= damage;
				unit.HandleHealthChange();
				if (this.currentHitPoints <= 0)
				{
					unit.unitDeath.HandleDeath(unit);
				}
				else
				{
					unit.HandleDamage();
				}
			}
		}

		public void TakeDamageAndKnockback(Unit unit, long damage, Vector2Fixed knockbackDirection, int knockbackSpeed, int knockbackDuration)
        {
			if (!unit.Alive || !unit.doAvoidance || this.isDamageImmune)
			{
				return;
			}
            damage = damage * this.currentDamageTakenMultiplier / 1000;
            if (this.currentArmorPoints > 0)
            {
                if (damage > this.currentArmorPoints)
                {
                    damage -= this.currentArmorPoints;
                    this.currentArmorPoints = 0;
                }
                else
                {
                    this.currentArmorPoints -= damage;
                    damage = 0;
					// When armor takes the whole hit the unit is still knocked back, because the
					// hit-point branch below is skipped with zero damage.
					unit.unitMovement.ForceMovement(unit, knockbackDuration, knockbackDirection.Normalized * knockbackSpeed);
                }
            }
            if (damage > 0)
			{
				this.currentHitPoints -= damage;
				unit.HandleHealthChange();
				if (this.currentHitPoints <= 0)
				{
					// A dying unit is not moved; its visualizer, if it has one, only shows the
					// knockback before death is handled.
					IUnitMovementVisualizer movementVisualizer = unit.unitVisualizer as IUnitMovementVisualizer;
					if (movementVisualizer != null)
					{
						movementVisualizer.ApplyVisualizerKnockback(knockbackDirection.Normalized, knockbackDuration, knockbackSpeed);
					}
					unit.unitDeath.HandleDeath(unit);
				}
				else
				{
					unit.HandleDamage();
					unit.unitMovement.ForceMovement(unit, knockbackDuration, knockbackDirection.Normalized * knockbackSpeed);
				}
			}
		}

		public void HealDamage(Unit unit, long millihealthHealed)
        {
			if(!unit.Alive || !unit.doAvoidance)
            {
				return;
            }
			// Only the single strongest dampen effect counts: effects of 300 and 500 reduce a heal
			// of 100 to 100*500/1000 = 50.
			long percentReduced = 0;
			List<IUnitHealDampenEffect> healDampenEffects = unit.GetUnitEffects<IUnitHealDampenEffect>();
			for (int i = 0; i < healDampenEffects.Count; i++)
			{
				long percent = healDampenEffects[i].GetPercentHealingReduced();
				if (percent > percentReduced)
				{
					percentReduced = percent;
				}
			}
			millihealthHealed = millihealthHealed * (1000 - percentReduced) / 1000;
            this.currentHitPoints = (millihealthHealed + this.currentHitPoints).Clamp(0, unit.unitStatsModifier.lifeStat.maxHealth);
			unit.HandleHealthChange();
		}

		public void HealDamagePercent(Unit unit, long millimultiplierHealed, long maxMillidamageHealed = long.MaxValue)
        {
			if(!unit.Alive || !unit.doAvoidance)
            {
				return;
            }
			long percentReduced = 0;
			List<IUnitHealDampenEffect> healDampenEffects = unit.GetUnitEffects<IUnitHealDampenEffect>();
			for (int i = 0; i < healDampenEffects.Count; i++)
			{
				long percent = healDampenEffects[i].GetPercentHealingReduced();
				if (percent > percentReduced)
				{
					percentReduced = percent;
				}
			}
			// The heal is a per-mille share of max health capped at maxMillidamageHealed: max
			// health 2000 at 250 gives 500, which a cap of 300 cuts to 300 before dampening.
			long milliHealed = (unit.unitStatsModifier.lifeStat.maxHealth * millimultiplierHealed / 1000).Clamp(long.MinValue, maxMillidamageHealed);
			milliHealed = milliHealed * (1000 - percentReduced) / 1000;
			this.currentHitPoints = (milliHealed + this.currentHitPoints).Clamp(0, unit.unitStatsModifier.lifeStat.maxHealth);
			unit.HandleHealthChange();
		}

		public void HealToMaxHealth(Unit unit)
        {
			// Unlike the other heals this checks only Alive. It heals the missing amount reduced
			// by the strongest dampen effect, so a dampened unit does not reach full health.
			if (!unit.Alive)
			{
				return;
			}
			long percentReduced = 0;
			List<IUnitHealDampenEffect> healDampenEffects = unit.GetUnitEffects<IUnitHealDampenEffect>();
			for (int i = 0; i < healDampenEffects.Count; i++)
			{
				long percent = healDampenEffects[i].GetPercentHealingReduced();
				if (percent > percentReduced)
				{
					percentReduced = percent;
				}
			}
			long healedAmount = (unit.unitStatsModifier.lifeStat.maxHealth - this.currentHitPoints) * (1000 - percentReduced) / 1000;
			this.currentHitPoints = (healedAmount + this.currentHitPoints).Clamp(0, unit.unitStatsModifier.lifeStat.maxHealth);
			unit.HandleHealthChange();
		}


		// Damage taken multipliers are down here
		public void AddDamageMutiplier(long multiplier)
        {
			this.currentDamageTakenMultiplier.AddMultiplier(multiplier);
        }

		public void SubtractDamageMultiplier(long multiplier)
        {
			this.currentDamageTakenMultiplier.SubtractMultiplier(multiplier);
		}

		public void AddDamageDivisor(long divisor)
        {
			this.currentDamageTakenMultiplier.AddDivisor(divisor);
        }

		public void SubtractDamageDivisor(long divisor)
        {
			this.currentDamageTakenMultiplier.SubtractDivisor(divisor);
        }

		/// <summary>
		/// Immunity is counted, so each SetDamageImmune needs a matching RemoveDamageImmune; the
		/// unit stays immune until the count drops back to zero.
		/// </summary>
		public void SetDamageImmune()
        {
			this.immunityStackSize++;
			if(this.immunityStackSize > 0)
            {
				this.isDamageImmune = true;
            }
        }

		public void RemoveDamageImmune()
        {
			this.immunityStackSize--;
			if (this.immunityStackSize <= 0)
			{
				this.isDamageImmune = false;
			}
		}

		public void AddArmor(long armorPoints)
        {
			this.currentArmorPoints += armorPoints;
        }

		/// <summary>
		/// armorPercent is per-mille of max health: 200 on a unit with 1500 max health adds 300
		/// armor.
		/// </summary>
		public void AddArmorPercent(long armorPercent)
        {
			long armor = unit.unitStatsModifier.lifeStat.maxHealth * armorPercent / 1000;
			this.currentArmorPoints += armor;
        }

		public void RemoveArmor(long armorPoints)
        {
			this.currentArmorPoints = (this.currentArmorPoints - armorPoints).Max(0);
        }

		private Unit unit;
		private long currentHitPoints;

		/// <summary>
		/// Starts at 1000, which leaves damage unchanged until multipliers or divisors are added.
		/// </summary>
		private LongMultiplicativeModifier currentDamageTakenMultiplier = new LongMultiplicativeModifier(1000);
		private bool isDamageImmune;
		private int immunityStackSize;

		private long currentArmorPoints;
	}
}
