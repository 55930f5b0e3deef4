/*
 * Heals every target in the radius once, when the card starts. It shows a visual on each healed
 * unit and keeps a list of those units. After effectDisplayDuration has elapsed, it removes every
 * unit visual, then the field visual, and then removes the spell from the simulation. The stats
 * are cached when Initialize runs.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;


namespace Dalvodor.Siege.Game
{
    public class HealingRaySpell : Spell
    {
        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        private HealingRayCardStat healStats;
        /// <summary>
        /// Holds the healed units only so that their visuals can be removed at the end.
        /// </summary>
        private List<Unit> unitsHealed = new List<Unit>();

        public HealingRaySpell()
        {
        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            healStats = cardStats as HealingRayCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(healStats.spellId, this);
        }

        public override void CleanupReferences(IList<ILockstepSimulant> others)
        {
        }

        public override void RemovedFromSimulation()
        {
            visualization = null;
        }

        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            // Strictly greater: if the rule has no effectDisplayDuration it stays 0, so the
            // visuals are removed on the first update after any time has accumulated.
            if (accumulatedMilliseconds > healStats.effectDisplayDuration)
            {
                for (int n = 0; n < unitsHealed.Count; n++)
                {
                    visualization.RemoveUnitEffectNow(unitsHealed[n]);
                }
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            IEnumerable<Unit> targetsInAoE = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            visualization.InitializeFieldEffect(healStats, position);
            HealUnitsInRadius(targetsInAoE);
        }

        private void HealUnitsInRadius(IEnumerable<Unit> hits)
        {
            foreach (Unit unit in hits)
            {
                // The heal is applied a single time per unit; later updates never heal again.
                unit.unitLife.HealDamagePercent(unit, healStats.healMultiplier, healStats.maxMillihealthHealed);
                visualization.InitializeUnitEffect(unit);
                unitsHealed.Add(unit);
            }
        }
    }
}
