/*
 * Reinforce spell: at CardStart it queries its circle for targets, raises max health through a
 * multiplier, heals by the same amount, and shows the field and building effects. It leaves the
 * simulation once accumulated time passes effectDisplayDuration, removing the building effect and
 * then the field effect. The visualizer is used through IBuildingSpellVisualizer for the building
 * effect.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class ReinforceCard : Spell
    {
        RadiusSpellCardStat radiusStats;
        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public ReinforceCard() : base()
        {
        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            radiusStats = cardStats as RadiusSpellCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(radiusStats.spellId, this);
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
            // Strictly greater, so nothing is removed while accumulated time is still 0, even with
            // an effectDisplayDuration of 0.
            if (accumulatedMilliseconds > radiusStats.effectDisplayDuration)
            {
                (visualization as IBuildingSpellVisualizer).RemoveBuildingEffect();
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            // Targets are taken once, at the cast; units that enter the circle later are
            // unaffected.
            IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            IncreaseUnitsHealth(hits);
            visualization.InitializeFieldEffect(radiusStats, position);
        }

        void IncreaseUnitsHealth(IEnumerable<Unit> hits)
        {
            ReinforceCardStat reinforceStat = cardStats as ReinforceCardStat;
            IBuildingSpellVisualizer buildingVisual = visualization as IBuildingSpellVisualizer;
            foreach (var targetObject in hits)
            {
                Unit unit = targetObject as Unit;

                // Converts maxMillihealthAdded into a multiplier in thousandths of base max
                // health. The heal below converts it back, so the heal is maxMillihealthAdded
                // minus integer truncation. For example, an added 200 on base 300 gives 200000 /
                // 300 = 666, and the heal is 666 * 300 / 1000 = 199.
                long missingHealth = 1000L * reinforceStat.maxMillihealthAdded / unit.unitStatsModifier.lifeStat.maxHealth.BaseStat();

                unit.unitStatsModifier.lifeStat.maxHealth.AddMutiplier(missingHealth);
                unit.unitLife.HealDamage(unit, missingHealth * unit.unitStatsModifier.lifeStat.maxHealth.BaseStat() / 1000L);
                buildingVisual.InitializeBuildingEffect(unit);
                break;
            }
        }
    }
}
