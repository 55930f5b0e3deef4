
/*
 * A timed grow spell. On add it picks a per-mille grow scale: a siege scale for the listed unit
 * ids, a titan scale, or a default. It turns that scale into damage, max-health and range
 * multipliers, enlarges the unit's radius, heals the unit by the added health and starts the
 * enlarge visual. On removal it recomputes the same scale and multipliers, subtracts them,
 * reconciles current life with the lowered maximum and restores the base radius. The add and
 * remove paths mirror each other, so any change to the scale choice or to which ranges grow must
 * be made in both.
 */
namespace Dalvodor.Siege.Game
{
	public class GrowEffect : TimeLimitedEffect, IUnitSpellEffect, IUnitEffect
	{
		public IUnitEffectVisualizer visualizer;
		public GrowCardStat growStats;
		/// <summary>
		/// Holds the unit that was grown so removal undoes the growth once; it is cleared after the
		/// undo.
		/// </summary>
		private Unit unitEnlarged;
		
		public GrowEffect()
		{
		}

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Grow, unit);
			unitEnlarged = unit;
			IGrowSpellVisualizer growVisual = visualizer as IGrowSpellVisualizer;
			int growScale;
			// The ids in the case list take siegeGrowScale. Any other unit gets the titan or
			// default scale based on its life stat.
			switch (unit.unitStatsModifier.unitStats.unitId)
            {
				case 13:
                case 14:
                case 15:
                case 45:
                case 46:
                case 24:
					growScale = growStats.siegeGrowScale;
					break;
                default:
                    if (unit.unitStatsModifier.lifeStat.isTitan)
                    {
						growScale = growStats.titanGrowScale;
                    }
					else
                    {
						growScale = growStats.defaultGrowScale;
					}
					break;
            }
			// Each growStats multiplier is scaled by growScale over PER_MIL with integer division.
			// If PER_MIL is 1000, a damageGrowMultiplier of 500 with a growScale of 400 gives 200.
			int damageMultiplier = growStats.damageGrowMultiplier * growScale / GameConstants.PER_MIL;
			int healthMultiplier = growStats.healthGrowMultiplier * growScale / GameConstants.PER_MIL;
			int rangeMultiplier = growStats.rangeGrowMultiplier * growScale / GameConstants.PER_MIL;
			unit.AddDamageMultiplier(damageMultiplier);
			if (unit.unitStatsModifier.lifeStat != null)
			{
				unit.unitStatsModifier.lifeStat.maxHealth.AddMutiplier(healthMultiplier);
			}
			
			// The radius comes from the base spatial stat, not the current radius, so it does not
			// compound. With a growScale of 400 and a PER_MIL of 1000, a base radius of 500
			// becomes 700.
			unit.RadiusFixed = (long)unit.unitStatsModifier.spatialStat.unitRadius * (growScale + GameConstants.PER_MIL) / GameConstants.PER_MIL;
            if (unit.unitStatsModifier.unitStats.attackStat != null)
            {
                if (unit.unitStatsModifier.unitStats.attackStat is MultipleAttackStat)
                {
                    MultipleAttackStat attackStatZero = unit.unitStatsModifier.unitStats.attackStat as MultipleAttackStat;
                    // The modifier is cast to the type that matches the base attack stat checked
                    // above, and the two arrays are indexed in step.
                    MultipleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
                    for (int i = 0; i < attackStatZero.attackRanges.Length; i++)
                    {
                        // A range grows only if its reach beyond the unit's own radius is under
                        // meleeUnitRangeCutOff. For example, range 600, radius 400 and cutoff 300
                        // gives 200, so it grows. The test reads the unmodified unitStats, so
                        // removal selects the same ranges.
                        if (attackStatZero.attackRanges[i] - unit.unitStatsModifier.unitStats.spatialStat.unitRadius < growStats.meleeUnitRangeCutOff)
                        {
                            attackStat.attackRanges[i].AddMutiplier(rangeMultiplier);
                        }
                    }
                    if(attackStatZero.attackRange - unit.unitStatsModifier.unitStats.spatialStat.unitRadius < growStats.meleeUnitRangeCutOff)
                    {
                        attackStat.attackRange.AddMutiplier(rangeMultiplier);
                    }
                }
                else if (unit.unitStatsModifier.unitStats.attackStat is RangeDependentAttackStat)
                {
                    RangeDependentAttackStat attackStatZero = unit.unitStatsModifier.unitStats.attackStat as RangeDependentAttackStat;
                    RangeDependentAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as RangeDependentAttackStatModifier;
                    if (attackStatZero.attackRange - unit.unitStatsModifier.unitStats.spatialStat.unitRadius < growStats.meleeUnitRangeCutOff)
                    {
                        attackStat.attackRange.AddMutiplier(rangeMultiplier);
                    }
                    if (attackStatZero.secondaryAttackRange - unit.unitStatsModifier.unitStats.spatialStat.unitRadius < growStats.meleeUnitRangeCutOff)
                    {
                        attackStat.secondaryAttackRange.AddMutiplier(rangeMultiplier);
                    }
                }
                else if (unit.unitStatsModifier.unitStats.attackStat.attackRange - unit.unitStatsModifier.unitStats.spatialStat.unitRadius < growStats.meleeUnitRangeCutOff)
                {
                    unit.unitStatsModifier.attackStat.attackRange.AddMutiplier(rangeMultiplier);
                }
            }
			if(unit.unitLife != null)
            {
				// Heals by the amount the multiplier adds on top of base max health. For example,
				// a base of 1000 with a multiplier of 200 heals 200 if PER_MIL is 1000.
				unit.unitLife.HealDamage(unit, unit.unitStatsModifier.lifeStat.maxHealth.BaseStat() * healthMultiplier / GameConstants.PER_MIL);
            }
			growVisual.StartEnlargeVisualizer(growScale,unit);
			unitEnlarged = unit;

		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				IGrowSpellVisualizer growVisual = visualizer as IGrowSpellVisualizer;
				growVisual.ShrinkVisualizer(unit);
			}
			// Skips the undo when EffectAdded never ran or the growth was already removed.
			if (unitEnlarged != null)
			{
				int growScale;
				// This must match the scale choice in EffectAdded, or the subtracted multipliers
				// will differ from the ones that were added.
				switch (unitEnlarged.unitStatsModifier.unitStats.unitId)
				{
					case 13:
					case 14:
					case 15:
					case 45:
					case 46:
					case 24:
						growScale = growStats.siegeGrowScale;
						break;
					default:
						if (unitEnlarged.unitStatsModifier.lifeStat.isTitan)
						{
							growScale = growStats.titanGrowScale;
						}
						else
						{
							growScale = growStats.defaultGrowScale;
						}
						break;
				}
				int damageMultiplier = growStats.damageGrowMultiplier * growScale / GameConstants.PER_MIL;
				int healthMultiplier = growStats.healthGrowMultiplier * growScale / GameConstants.PER_MIL;
				int rangeMultiplier = growStats.rangeGrowMultiplier * growScale / GameConstants.PER_MIL;
				if (unitEnlarged.unitStatsModifier.lifeStat != null)
                {
					LongModifier maxModifier = unitEnlarged.unitStatsModifier.lifeStat.maxHealth;
					maxModifier.SubtractMultiplier(healthMultiplier);
					// When the lowered maximum is below current life, HealToMaxHealth is used to
					// bring the two back in line.
					if (unitEnlarged.unitStatsModifier.lifeStat.maxHealth < unitEnlarged.unitLife.currentLife)
                    {
						unitEnlarged.unitLife.HealToMaxHealth(unitEnlarged);
                    }
                }
				unit.SubtractDamageMultiplier(damageMultiplier);
				if (unit.unitStatsModifier.unitStats.attackStat != null)
				{
					if (unit.unitStatsModifier.unitStats.attackStat is MultipleAttackStat)
					{
						MultipleAttackStat attackStatZero = unit.unitStatsModifier.unitStats.attackStat as MultipleAttackStat;
						MultipleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
						for (int i = 0; i < attackStatZero.attackRanges.Length; i++)
						{
							// The same cut-off test on unmodified stats as in EffectAdded, so only
							// ranges that were grown are shrunk.
							if (attackStatZero.attackRanges[i] - unit.unitStatsModifier.unitStats.spatialStat.unitRadius < growStats.meleeUnitRangeCutOff)
							{
								attackStat.attackRanges[i].SubtractMultiplier(rangeMultiplier);
							}
						}
						if (attackStatZero.attackRange - unit.unitStatsModifier.unitStats.spatialStat.unitRadius < growStats.meleeUnitRangeCutOff)
						{
							attackStat.attackRange.SubtractMultiplier(rangeMultiplier);
						}
					}
					else if (unit.unitStatsModifier.unitStats.attackStat is RangeDependentAttackStat)
					{
						RangeDependentAttackStat attackStatZero = unit.unitStatsModifier.unitStats.attackStat as RangeDependentAttackStat;
						RangeDependentAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as RangeDependentAttackStatModifier;
						if (attackStatZero.attackRange - unit.unitStatsModifier.unitStats.spatialStat.unitRadius < growStats.meleeUnitRangeCutOff)
						{
							attackStat.attackRange.SubtractMultiplier(rangeMultiplier);
						}
						if (attackStatZero.secondaryAttackRange - unit.unitStatsModifier.unitStats.spatialStat.unitRadius < growStats.meleeUnitRangeCutOff)
						{
							attackStat.secondaryAttackRange.SubtractMultiplier(rangeMultiplier);
						}
					}
					else if (unit.unitStatsModifier.unitStats.attackStat.attackRange - unit.unitStatsModifier.unitStats.spatialStat.unitRadius < growStats.meleeUnitRangeCutOff)
					{
						unit.unitStatsModifier.attackStat.attackRange.SubtractMultiplier(rangeMultiplier);
					}
				}
				// Resets to the base radius rather than to a value saved before growing.
				unit.RadiusFixed = (long)unit.unitStatsModifier.spatialStat.unitRadius;
				// Cleared so that a second removal call does nothing.
				unitEnlarged = null;
			}
			
		}
	}
}
