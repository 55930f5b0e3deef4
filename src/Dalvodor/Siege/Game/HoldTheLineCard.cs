/*
 * Gives every target in the radius a timed HoldTheLineEffect when the card starts, and then
 * removes its field effect and itself once effectDuration is reached. Each effect holds a
 * reference to the shared HoldTheLineCardStat and takes its duration from effectDuration.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;


namespace Dalvodor.Siege.Game
{
    public class HoldTheLineCard : Spell
    {
        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public HoldTheLineCard()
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
            // The spell ends when the effects it granted expire.
            if (accumulatedMilliseconds >= spellStats.effectDuration)
            {
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            HoldTheLineCardStat spellStats = cardStats as HoldTheLineCardStat;
            IEnumerable<Unit> targetsInAoE = targetingHandler.GetInitialTargets(gameSimulationContext, position, spellStats);
            HasteUnitsInRadius(targetsInAoE, spellStats);
            visualization.InitializeFieldEffect(spellStats, position);
        }

        /// <summary>
        /// The stats object must be a HoldTheLineCardStat; the hard cast throws on any other type.
        /// </summary>
        private void HasteUnitsInRadius(IEnumerable<Unit> hits, RadiusSpellCardStat radiusStats)
        {
            HoldTheLineCardStat holdTheLineStats = (HoldTheLineCardStat)cardStats;
            foreach (Unit unit in hits)
            {
                HoldTheLineEffect holdTheLineEffect = new HoldTheLineEffect();
                holdTheLineEffect.millisecondsTillEffectExpires = ((RadiusSpellCardStat)cardStats).effectDuration;
                holdTheLineEffect.holdTheLineStats = holdTheLineStats;
                unit.AddIntrinsicEffect(holdTheLineEffect);
            }
        }
    }
}
