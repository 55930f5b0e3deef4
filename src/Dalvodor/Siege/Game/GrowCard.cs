/*
 * Applies a timed GrowEffect to every target in the radius once, when the card starts. The spell
 * object then only waits out effectDuration before it removes its field effect and itself from the
 * simulation. Any changes to the units come from the GrowEffect objects, each of which holds a
 * reference to this card's GrowCardStat.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;


namespace Dalvodor.Siege.Game
{
    public class GrowCard : Spell
    {

        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public GrowCard()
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
            RadiusSpellCardStat spellStats = cardStats as RadiusSpellCardStat;

            // The spell's own lifetime matches the duration given to each GrowEffect, so the field
            // visual ends when the applied effects expire.
            if (accumulatedMilliseconds >= spellStats.effectDuration)
            {
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            GrowCardStat spellStats = cardStats as GrowCardStat;
            IEnumerable<Unit> targetsInAoE = targetingHandler.GetInitialTargets(gameSimulationContext, position, spellStats);
            // A null target set skips the growth step, but the field effect below is still shown.
            if (targetsInAoE != null)
            {
                GrowUnit(targetsInAoE, spellStats);
            }
            visualization.InitializeFieldEffect(spellStats, position);
        }

        /// <summary>
        /// Every hit unit gets a new GrowEffect object, and all of these share the same
        /// GrowCardStat reference rather than copies of its values.
        /// </summary>
        private void GrowUnit(IEnumerable<Unit> hits, RadiusSpellCardStat radiusStats)
        {
            foreach (Unit unit in hits)
            {
                GrowEffect growEffect = new GrowEffect();
                growEffect.millisecondsTillEffectExpires = ((RadiusSpellCardStat)cardStats).effectDuration;
                growEffect.growStats = cardStats as GrowCardStat;
                unit.AddIntrinsicEffect(growEffect);
            }
        }
    }
}
