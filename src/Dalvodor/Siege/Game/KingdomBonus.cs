/*
 * Three kingdom bonuses raise a stat multiplier on units as they spawn and take the same amount
 * back off when the bonus ends. Each reads its increase from kingdomRule.Stats in Initialize and
 * applies it in OnUnitSpawn. In OnKingdomBonusEnd each walks every simulant in the lockstep
 * simulation and subtracts the increase from this player's matching units, so Initialize must run
 * before either hook. The speed bonus changes movement speed, the tower bonus changes damage and
 * range of towers and the castle unit, and the warrior bonus changes damage of units that are
 * neither towers nor castles. None of them does any work per frame.
 */
using System;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using FNVIncrementalHash = Dalvodor.Lockstep.Math.FNVIncrementalHash;

namespace Dalvodor.Siege.Game
{
	public class SpeedBoostKingdomBonus : KingdomBonusFrameHandler
	{
        /// <summary>
        /// Multiplier amount passed to AddMutiplier at spawn and to SubtractMultiplier at bonus
        /// end, so both calls use the same value.
        /// </summary>
        private int speedMultiplierIncrease;

        public override void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            base.Initialize(context, kingdomId, playerIndex);
            // Read once and copied into the field, so a later change to the rule's stats cannot
            // make the end amount differ from the spawn amount.
            speedMultiplierIncrease = kingdomRule.Stats["speedMultiplierIncrease"];
        }

        public override void OnFrameBegin()
		{
			
		}

        public override void OnKingdomBonusEnd()
        {
            // Process visits every simulant, and the as-cast skips anything that is not a Unit,
            // such as projectiles.
            context.lockstepSimulation.Process((ILockstepSimulant simulant) =>
            {
                Unit unit = simulant as Unit;
                if (unit != null)
                {
                    // Only this player's units are reverted; the other player's units keep their
                    // movement multiplier.
                    if (unit.unitStatsModifier.unitStats.playerIndex == playerIndex)
                    {
                        // Units with a null movement stat are skipped, as in OnUnitSpawn, so
                        // nothing is subtracted that was never added.
                        if (unit.unitStatsModifier.movementStat != null)
                        {
                            unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(speedMultiplierIncrease);
                        }
                    }
                }
            });
        }

        public override void OnUnitSpawn(Unit unit)
        {
            if (unit.unitStatsModifier.movementStat != null)
            {
                // Units that have no movement stat get no speed increase.
                unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(speedMultiplierIncrease);
            }
        }
	}

    public class TowerAttackBoostKingdomBonus : KingdomBonusFrameHandler
    {
        private int damageMultiplierIncrease;
        /// <summary>
        /// Applied to every attack range and to the target search radius.
        /// </summary>
        private int rangeMultiplierIncrease;

        public override void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            base.Initialize(context, kingdomId, playerIndex);
            damageMultiplierIncrease = kingdomRule.Stats["damageMultiplierIncrease"];
            rangeMultiplierIncrease = kingdomRule.Stats["rangeMultiplierIncrease"];
        }

        public override void OnFrameBegin()
        {

        }

        public override void OnKingdomBonusEnd()
        {
            context.lockstepSimulation.Process((ILockstepSimulant simulant) =>
            {
                Unit unit = simulant as Unit;
                if (unit != null)
                {
                    // A unit qualifies if it is a tower or its unitId equals the match ruleset's
                    // castle unit. OnUnitSpawn uses the same test, so the units reverted here are
                    // the kind that were boosted.
                    if (unit.unitStatsModifier.unitStats.lifeStat.isTower 
                        || unit.unitStatsModifier.unitStats.unitId == context.ruleset.MatchRuleset.CastleUnit)
                    {
                        if (unit.unitStatsModifier.unitStats.playerIndex == playerIndex)
                        {
                            // Power
                            unit.unitStatsModifier.damageStat.damage.SubtractMultiplier(damageMultiplierIncrease);
                            unit.unitStatsModifier.damageStat.damageVsBuilding.SubtractMultiplier(damageMultiplierIncrease);
                            unit.unitStatsModifier.damageStat.damageVsTitan.SubtractMultiplier(damageMultiplierIncrease);

                            // Range
                            foreach (IntModifier attackRange in (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges)
                            {
                                // Every range entry is reverted, so a unit with several attacks
                                // loses the bonus on all of them.
                                attackRange.SubtractMultiplier(rangeMultiplierIncrease);
                            }
                            unit.unitStatsModifier.targetSearchStat.targetSearchRadius.SubtractMultiplier(rangeMultiplierIncrease);
                        }
                    }
                }
            });
        }

        public override void OnUnitSpawn(Unit unit)
        {
            // Same tower-or-castle test as the end step.
            if (unit.unitStatsModifier.unitStats.lifeStat.isTower
                || unit.unitStatsModifier.unitStats.unitId == context.ruleset.MatchRuleset.CastleUnit)
            {
                // Range
                foreach (IntModifier attackRange in (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges)
                {
                    // Assumes the attackStat of a tower or castle unit is a
                    // MultipleAttackStatModifier; the as-cast gives null for any other type.
                    attackRange.AddMutiplier(rangeMultiplierIncrease);
                }
                // The search radius takes the range increase too, so it grows together with the
                // attack ranges.
                unit.unitStatsModifier.targetSearchStat.targetSearchRadius.AddMutiplier(rangeMultiplierIncrease);

                // Power
                unit.unitStatsModifier.damageStat.damage.AddMutiplier(damageMultiplierIncrease);
                // All three damage figures (plain, versus buildings and versus titans) take the
                // same damageMultiplierIncrease.
                unit.unitStatsModifier.damageStat.damageVsBuilding.AddMutiplier(damageMultiplierIncrease);
                unit.unitStatsModifier.damageStat.damageVsTitan.AddMutiplier(damageMultiplierIncrease);
            }
        }
    }

    public class WarriorAttackBoostKingdomBonus : KingdomBonusFrameHandler
    {
        /// <summary>
        /// Applied to plain, building and titan damage of units that are neither towers nor
        /// castles.
        /// </summary>
        private int damageMultiplierIncrease;

        public override void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            base.Initialize(context, kingdomId, playerIndex);
            damageMultiplierIncrease = kingdomRule.Stats["damageMultiplierIncrease"];
        }

        public override void OnFrameBegin()
        {

        }

        public override void OnKingdomBonusEnd()
        {
            context.lockstepSimulation.Process((ILockstepSimulant simulant) =>
            {
                Unit unit = simulant as Unit;
                if (unit != null)
                {
                    // Castles are detected here by lifeStat.isCastle, not by the ruleset's castle
                    // unitId that the tower bonus uses. The player check leaves the opponent's
                    // units untouched.
                    if (!unit.unitStatsModifier.unitStats.lifeStat.isTower 
                        && !unit.unitStatsModifier.unitStats.lifeStat.isCastle
                        && unit.unitStatsModifier.unitStats.playerIndex == playerIndex)
                    {
                        // Power
                        unit.unitStatsModifier.damageStat.damage.SubtractMultiplier(damageMultiplierIncrease);
                        unit.unitStatsModifier.damageStat.damageVsBuilding.SubtractMultiplier(damageMultiplierIncrease);
                        unit.unitStatsModifier.damageStat.damageVsTitan.SubtractMultiplier(damageMultiplierIncrease);
                    }
                }
            });
        }

        public override void OnUnitSpawn(Unit unit)
        {
            // Same tower and castle exclusion as the end step, so the end step only reverts the
            // kind of unit that was boosted here.
            if (!unit.unitStatsModifier.unitStats.lifeStat.isTower
                && !unit.unitStatsModifier.unitStats.lifeStat.isCastle)
            {
                // Power
                unit.unitStatsModifier.damageStat.damage.AddMutiplier(damageMultiplierIncrease);
                unit.unitStatsModifier.damageStat.damageVsBuilding.AddMutiplier(damageMultiplierIncrease);
                unit.unitStatsModifier.damageStat.damageVsTitan.AddMutiplier(damageMultiplierIncrease);
            }
        }
    }
}
