/*
 * A spell that, at card start, gives each unit inside the cast radius a WispEffect lasting
 * effectDuration, first removing any FearEffect on it. Targets are chosen once, by the radius
 * targeting handler at the cast position, and kept in a list so their visual effects can be
 * removed later. Each update only checks the clock. Once accumulated time exceeds effectDuration,
 * the spell removes those unit visuals and the field effect and takes itself out of the
 * simulation.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using UnityEngine;
using System.Collections.Concurrent;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class WispCard : Spell
    {
        /// <summary>
        /// Cached in Initialize; SimulationUpdate reads effectDuration from it on every update.
        /// </summary>
        private RadiusSpellCardStat radiusStats;
        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        private List<Unit> wispedUnits = new List<Unit>();

        public WispCard() { }
        
        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats) {
            this.radiusStats = cardStats as RadiusSpellCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);

            this.visualization = this.gameSimulationContext.spellVisualizerFactory.CreateVisualizer(this.radiusStats.spellId, this);
        }

        public override void CleanupReferences(IList<ILockstepSimulant> others) {
        }

        public override void RemovedFromSimulation() {
            visualization = null;
        }

        public override void SimulationUpdate(long elapsedMilliseconds) {
            // The comparison is strictly greater than, so at exactly effectDuration the spell
            // stays for one more update.
            if (this.accumulatedMilliseconds > this.radiusStats.effectDuration)
            {
                // Only visuals are removed here; each WispEffect carries its own expiry time set
                // when it was applied.
                for (int i = 0; i < wispedUnits.Count; i++)
                {
                    visualization.RemoveUnitEffectNow(wispedUnits[i]);
                }

                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            
            RadiusSpellCardStat radiusCardStats = this.cardStats as RadiusSpellCardStat;

            IEnumerable<Unit> hits = this.targetingHandler.GetInitialTargets(this.gameSimulationContext, this.position, this.cardStats);
            WispUnitsInRadius(hits, radiusCardStats);

            visualization.InitializeFieldEffect(radiusCardStats, position);
        }
        
        private void WispUnitsInRadius(IEnumerable<Unit> hits, RadiusSpellCardStat radiusStats)
        {
            foreach (Unit u in hits)
            {
                // Fear is removed before the wisp is added, so a unit cannot hold both from this
                // cast.
                FearEffect fear = u.GetUnitEffect<FearEffect>();
                if (fear != null)
                {
                    u.RemoveEffect(fear);
                }

                WispEffect effect = new WispEffect();
                effect.millisecondsTillEffectExpires = radiusStats.effectDuration;
                // The cast gives null when the card stats are a RadiusSpellCardStat that is not a
                // WispCardStat.
                effect.cardStats = this.cardStats as WispCardStat;

                u.AddIntrinsicEffect(effect);
                // A unit is listed once per cast, because targets are gathered only in CardStart.
                wispedUnits.Add(u);
            }
        }
    }
}
