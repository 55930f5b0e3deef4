/*
 * Runs an arrow-storm spell as a lockstep simulant that hits every unit in its radius in a set
 * number of timed waves. CardStart loads the wave count and shows the first volley. Each
 * SimulationUpdate waits until the accumulated time reaches one wave interval, then damages the
 * targets found by the radius handler and either launches the next volley or clears the arrows.
 * When no waves remain, the spell removes itself from the simulation in that same update.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    public class ArrowStormCard : Spell
    {
        /// <summary>
        /// Set only in CardStart; if an update runs before it, the count is still 0 and the spell
        /// removes itself at once.
        /// </summary>
        int wavesRemaining;
        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();
        public ArrowStormCard()
        {

        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            var arrowStormCardStats = cardStats as RadiusSpellCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            this.visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(arrowStormCardStats.spellId, this);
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
            var arrowStormStats = cardStats as ArrowStormCardStat;
            // Interval in ms for each wave; for example, wavesPerMillsecond 2000 gives 1000000 /
            // 2000 = 500 ms. A zero stat throws on this integer division.
            var waveTime = 1000000 / arrowStormStats.wavesPerMillsecond;
            if(accumulatedMilliseconds >= waveTime)
            {
                var targets = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
                DamageUnitsInRadius(targets, arrowStormStats.damage, arrowStormStats.titanDamage, arrowStormStats.damageVsBuilding, arrowStormStats);
                
                // Subtracting instead of resetting keeps the overshoot, so waves stay on schedule;
                // at most one wave fires per update even if several intervals have built up.
                accumulatedMilliseconds -= waveTime;
                wavesRemaining--;
                var arrowStormVisual = visualization as IArrowStormSpellVisualizer;
                // With 3 waves, CardStart shows volley 1, and waves 1 and 2 each damage and then
                // show the next volley. Wave 3 leaves 0 and clears the arrows, so each shown
                // volley comes before its damage.
                if(wavesRemaining > 0)
                {
                    arrowStormVisual.LaunchArrows(arrowStormStats);
                }
                else
                {
                    arrowStormVisual.CleanUpArrows();
                }
            }
            if(wavesRemaining <= 0)
            { 
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            var arrowStormStats = cardStats as ArrowStormCardStat;
            var arrowStormVisual = visualization as IArrowStormSpellVisualizer;
            wavesRemaining = arrowStormStats.numberOfWaves;
            arrowStormVisual.InitializeFieldEffect(arrowStormStats, position);
            arrowStormVisual.LaunchArrows(arrowStormStats);
        }

        void DamageUnitsInRadius(IEnumerable<Unit> hits, int damage, int damageVsTitan, int damageVsBuilding, ArrowStormCardStat arrowStormStats)
        {
            
            foreach (var unit in hits)
            {
                var finalDamage = (long)damage;
                // A unit flagged as both building and titan takes the larger of the two special
                // values; for example, titan 50 and building 80 give 80. Plain units take the base
                // damage.
                if (unit.unitStatsModifier.lifeStat.isBuilding && unit.unitStatsModifier.lifeStat.isTitan)
                {
                    finalDamage = Math.Max(damageVsTitan, damageVsBuilding);
                }
                else if (unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    finalDamage = damageVsBuilding;
                }
                else if (unit.unitStatsModifier.lifeStat.isTitan)
                {
                    finalDamage = damageVsTitan;
                }
                unit.unitLife.TakeDamage(unit, finalDamage);
            }
        }
    }
}
