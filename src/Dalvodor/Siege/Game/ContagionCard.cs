/*
 * Infects units near the cast point with a ContagionEffect and lets the infection spread on later
 * calls to SpreadContagion. The first spread, from CardStart over spellRadius, infects every
 * returned target; later spreads infect each new candidate only on a random roll. Every infection
 * expires at the same moment, maxDuration after the cast. The spell leaves the simulation only
 * after effectDisplayDuration has passed and unitsInfected is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class ContagionCard : Spell
    {
        public List<Unit> hitThisActivation = new List<Unit> { };
        /// <summary>
        /// Units given the effect by this cast; it stops a unit being infected twice and keeps the
        /// spell alive while it is not empty.
        /// </summary>
        public List<Unit> unitsInfected = new List<Unit> { };
        ContagionCardStat contagionStats;
        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        /// <summary>
        /// True only until the end of the first SpreadContagion call.
        /// </summary>
        bool isInitalHit = true;

        public ContagionCard()
        {
            
        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            ContagionCardStat contagionStats = (ContagionCardStat)cardStats;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(contagionStats.spellId, this);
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
            ContagionCardStat contagionStats = (ContagionCardStat)this.cardStats;
            if (accumulatedMilliseconds > contagionStats.effectDisplayDuration && unitsInfected.Count == 0)
            {
                visualization.RemoveFieldEffectNow();

                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            // Stored in the field before spreading, because SpreadContagion reads spreadChance and
            // maxDuration from it.
            contagionStats = (ContagionCardStat)cardStats;
            base.CardStart();

            SpreadContagion(this.position, contagionStats.spellRadius, true);
            visualization.InitializeFieldEffect(contagionStats, position);
        }

        /// <summary>
        /// A roll is drawn for every uninfected candidate, even on the initial hit where it is
        /// ignored, so each one uses a value from the shared random system. On later spreads a
        /// candidate is infected only when the roll is below spreadChance: with 250, rolls under
        /// 250 infect.
        /// </summary>
        public void SpreadContagion(Vector2Fixed origin, long radius, bool shouldTriggerInitalTick)
        {
            IEnumerable<Unit> contagionTargets = targetingHandler.GetTargetsOverrideRadius(this.gameSimulationContext, origin, radius, cardStats);
            foreach (Unit unit in contagionTargets)
            {
                if (unit == null)
                {
                    continue;
                }
                if (unitsInfected.Contains(unit))
                {
                    continue;
                }
                int contagionRoll = gameSimulationContext.randomSystem.genrand_intToN(1000);
                if (!isInitalHit && contagionRoll >= contagionStats.spreadChance)
                {
                    continue;
                }
                ContagionEffect contagionEffect = new ContagionEffect();
                unitsInfected.Add(unit);
                // Remaining time is taken from the cast's own clock, so late infections end
                // together with early ones: maxDuration 8000 and a spread at 3000 ms gives an
                // effect lasting 5000 ms.
                contagionEffect.millisecondsTillEffectExpires = contagionStats.maxDuration - this.accumulatedMilliseconds;
                contagionEffect.gameSimulationContext = this.gameSimulationContext;
                contagionEffect.shouldTriggerInitalTick = shouldTriggerInitalTick;
                contagionEffect.spell = this;
                unit.AddIntrinsicEffect(contagionEffect);
            }
            isInitalHit = false;
        }


    }
}
