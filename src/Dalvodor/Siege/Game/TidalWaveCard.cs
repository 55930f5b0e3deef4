/*
 * A spell that sweeps a rectangle across the field for effectDuration milliseconds and pushes
 * every unit inside it along the caster's knockback direction. Each simulation update moves the
 * rectangle away from the cast position by knockbackVector times speed times the accumulated time.
 * It then asks the rect targeting handler for the units under the rectangle and forces their
 * movement. Units hit for the first time get a visual effect and are remembered. Once the duration
 * passes, those effects and the field effect are removed and the spell removes itself from the
 * simulation. CardStart uses the visualizer that Initialize creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using UnityEngine;
using System.Collections.Concurrent;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class TidalWaveCard : Spell
    {
        private List<Unit> unitsHit = new List<Unit>();
        /// <summary>
        /// This list runs parallel to unitsHit: entry i is how many milliseconds unit i has spent
        /// in the wave since its first hit.
        /// </summary>
        private List<long> timeInWave = new List<long>();

        private RectSpellTargetingHandler targetingHandler = new RectSpellTargetingHandler();

        public TidalWaveCard() {}
        
        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            TidalWaveCardStat tidalWaveStats = cardStats as TidalWaveCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);

            this.visualization = this.gameSimulationContext.spellVisualizerFactory.CreateVisualizer(tidalWaveStats.spellId, this);
        }

        public override void CleanupReferences(IList<ILockstepSimulant> others)
        {
            
        }

        public override void RemovedFromSimulation()
        {
            visualization = null;

            // Only unitsHit is cleared and dropped here; timeInWave keeps its entries.
            unitsHit.Clear();
            unitsHit = null;
        }

        public override void SimulationUpdate(long elapsedMilliseconds) {
            TidalWaveCardStat tidalWaveStats = cardStats as TidalWaveCardStat;

            // Lerp knockback
            if (this.accumulatedMilliseconds < tidalWaveStats.effectDuration)
            {
                // The rectangle travels from the cast point. For example, with speed 2 and
                // knockbackVector Up, after 300 ms it sits at the cast position plus Up times 600.
                Vector2Fixed rectPosition = this.position + tidalWaveStats.knockbackVector * tidalWaveStats.speed * this.accumulatedMilliseconds;
                IEnumerable<Unit> hits = this.targetingHandler.GetInitialTargets(this.gameSimulationContext, rectPosition, this.cardStats);
                KnockbackUnitsInRect(hits, tidalWaveStats, elapsedMilliseconds);
            }
            else
            {
                // Cleanup happens on the first update at or after effectDuration; the units'
                // visuals are removed before the field effect.
                for (int i = 0; i < unitsHit.Count; i++)
                {
                    visualization.RemoveUnitEffectNow(unitsHit[i]);
                }

                visualization.RemoveFieldEffectNow();

                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();

            TidalWaveCardStat tidalWaveStats = cardStats as TidalWaveCardStat;
            visualization.InitializeFieldEffect(tidalWaveStats, position);
        }
        
        private void KnockbackUnitsInRect(IEnumerable<Unit> hits, TidalWaveCardStat tidalWaveStats, long elapsedMilliseconds)
        {
            foreach (Unit u in hits)
            {
                // Get the correct multiplier!
                long multiplier = u.unitStatsModifier.lifeStat.isTitan ? tidalWaveStats.titanKnockbackFactor : tidalWaveStats.knockbackFactor;
                // The forced move lasts twice this update's elapsed time and uses knockbackVector
                // times speed times the factor times 500. Titans use titanKnockbackFactor instead
                // of knockbackFactor.
                u.unitMovement.ForceMovement(u, elapsedMilliseconds * 2, tidalWaveStats.knockbackVector * tidalWaveStats.speed * multiplier * 500L);

                // Contains and IndexOf scan the list linearly. A unit hit again on later updates
                // only gains time and gets no second visual.
                if (!unitsHit.Contains(u))
                {
                    visualization.InitializeUnitEffect(u);

                    unitsHit.Add(u);
                    // The first hit adds 0, so time in the wave starts counting from the next
                    // update that hits the unit.
                    timeInWave.Add(0);
                }
                else
                {
                    timeInWave[unitsHit.IndexOf(u)] += elapsedMilliseconds;
                }
            }
        }
    }
}
