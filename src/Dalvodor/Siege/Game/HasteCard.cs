/*
 * Grants a one-time haste to every target in the radius. CardStart queries the targets once and
 * gives each of them a HasteSpellEffect that lasts effectDuration and carries the attack and move
 * speed increases. SimulationUpdate applies nothing of its own; it only removes the field effect
 * and the spell once effectDuration is reached. The stats object must be a HasteCardStat, because
 * HasteUnitsInRadius uses a hard cast that throws on any other type.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;


namespace Dalvodor.Siege.Game
{
    public class HasteCard : Spell
    {

        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public HasteCard()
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
            // The spell ends when the effects it granted expire, so the field visual matches the
            // buff's duration.
            if (accumulatedMilliseconds >= spellStats.effectDuration)
            {
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            RadiusSpellCardStat spellStats = cardStats as RadiusSpellCardStat;
            IEnumerable<Unit> targetsInAoE = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            HasteUnitsInRadius(targetsInAoE, spellStats);
            visualization.InitializeFieldEffect(spellStats, position);
        }

        /// <summary>
        /// The two multiplier increases are copied into each effect when it is created, so later
        /// changes to the stats object do not reach effects that already exist.
        /// </summary>
        private void HasteUnitsInRadius(IEnumerable<Unit> hits, RadiusSpellCardStat radiusStats)
        {
            HasteCardStat hasteStats = (HasteCardStat)cardStats;
            foreach (Unit unit in hits)
            {
                HasteSpellEffect hasteSpellEffect = new HasteSpellEffect();
                hasteSpellEffect.millisecondsTillEffectExpires = ((RadiusSpellCardStat)cardStats).effectDuration;
                hasteSpellEffect.attackSpeedMultiplierIncrease = hasteStats.attackSpeedMultiplierIncrease;
                hasteSpellEffect.moveSpeedMultiplierIncrease = hasteStats.moveSpeedMultiplierIncrease;
                unit.AddIntrinsicEffect(hasteSpellEffect);
            }
        }
    }
}
