/*
 * Raises the maximum health of eligible units spawned while the kingdom bonus window is open and
 * heals them to full. When the window closes, it removes the same multiplier from the player's
 * surviving units. Castles, towers, and units without a life stat modifier or unitLife are
 * skipped.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class HealthBoostKingdomBonus : KingdomBonusFrameHandler
    {
        private int healthMultiplierIncrease;

        public HealthBoostKingdomBonus() : base()
        {
        }

        public override void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            base.Initialize(context, kingdomId, playerIndex);

            healthMultiplierIncrease = kingdomRule.Stats["healthMultiplierIncrease"];
        }

        public override void OnFrameBegin()
        {
        }

        /// <summary>
        /// Walks every simulant, keeps only this player's eligible units, and subtracts the
        /// multiplier added at spawn. HealToMaxHealth is called only when current life now exceeds
        /// the lowered maximum; a unit already below it keeps its life.
        /// </summary>
        public override void OnKingdomBonusEnd()
        {
            context.lockstepSimulation.Process(delegate (ILockstepSimulant simulant)
            {
                Unit unit = simulant as Unit;

                if (unit != null && 
                    unit.unitStatsModifier.unitStats.unitId != context.ruleset.MatchRuleset.CastleUnit &&
                    !unit.unitStatsModifier.unitStats.lifeStat.isTower &&
                    unit.unitStatsModifier.unitStats.playerIndex == playerIndex &&
                    unit.unitStatsModifier.lifeStat != null &&
                    unit.unitLife != null)
                {
                    unit.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(healthMultiplierIncrease);

                    if((long)unit.unitStatsModifier.lifeStat.maxHealth < unit.unitLife.currentLife)
                    {
                        unit.unitLife.HealToMaxHealth(unit);
                    }
                }
            });
        }

        public override void OnUnitSpawn(Unit unit)
        {
            if (unit.unitStatsModifier.unitStats.unitId != context.ruleset.MatchRuleset.CastleUnit &&
                !unit.unitStatsModifier.unitStats.lifeStat.isTower &&
                unit.unitStatsModifier.lifeStat != null &&
                unit.unitLife != null)
            {
                // Healing right after raising the maximum lets a newly spawned unit start at the
                // boosted value.
                unit.unitStatsModifier.lifeStat.maxHealth.AddMutiplier(healthMultiplierIncrease);
                unit.unitLife.HealToMaxHealth(unit);
            }
        }
    }
}
