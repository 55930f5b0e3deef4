/*
 * Keeps a healing zone running for circleDuration. Every tick, it gives each unit inside a
 * regeneration effect tagged HealingCircle. Units that stay inside keep one shared effect whose
 * timer is reset, so repeated ticks do not stack regeneration. When circleDuration passes, the
 * spell removes its field effect and itself. A unit that leaves the circle keeps healing until its
 * last reset timer runs out.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;


namespace Dalvodor.Siege.Game
{
    public class HealingCircleCard : Spell
    {

        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public HealingCircleCard()
        {
        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            RadiusSpellCardStat stats = cardStats as RadiusSpellCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(stats.spellId, this);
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
            HealingCircleCardStat spellStats = cardStats as HealingCircleCardStat;
            // The spell's lifetime is governed by circleDuration, not effectDuration;
            // effectDuration only sets how long each unit's regeneration lasts after its latest
            // reset.
            if (accumulatedMilliseconds <= spellStats.circleDuration)
            {
                HealUnitsInRadius(spellStats);
            }
            else
            {
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        private void HealUnitsInRadius(HealingCircleCardStat healingCircleStats)
        {
            IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            foreach (Unit unit in hits)
            {
                RegenerationWithVisualEffect regen = null;
                long healthPerSecond = healingCircleStats.healthPerSecond;
                // Titans use their own heal rate in place of the default one.
                if ((bool)unit.unitStatsModifier.lifeStat.isTitan)
                {
                    healthPerSecond = healingCircleStats.healthPerSecondTitan;
                }
                List<RegenerationWithVisualEffect> unitEffects = unit.GetUnitEffects<RegenerationWithVisualEffect>();
                // Only an effect tagged HealingCircle is reused; other regeneration effects on the
                // unit are left untouched.
                foreach (RegenerationWithVisualEffect r in unitEffects)
                {
                    if (r.unitEffectId == GameConstants.UnitEffectId.HealingCircle)
                    {
                        regen = r;
                        break;
                    }
                }
                if (regen == null)
                {
                    regen = new RegenerationWithVisualEffect();
                    regen.millisecondsTillEffectExpires = healingCircleStats.effectDuration;
                    regen.unitEffectId = GameConstants.UnitEffectId.HealingCircle;
                    regen.millihealthPerSecond = healthPerSecond;
                    unit.AddIntrinsicEffect(regen);
                }
                else
                {
                    // Resetting both the timer and the rate keeps a single effect per unit, and it
                    // also lets a unit's titan status or the card's stats change the rate on later
                    // ticks.
                    regen.millisecondsTillEffectExpires = healingCircleStats.effectDuration;
                    regen.millihealthPerSecond = healthPerSecond;
                }
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            RadiusSpellCardStat spellStats = cardStats as RadiusSpellCardStat;
            visualization.InitializeFieldEffect(spellStats, position);
        }
    }
}
