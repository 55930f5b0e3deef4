/*
 * Pulls units toward a fixed point for a set time. Initialize builds the visualizer and CardStart
 * shows the field effect. Each SimulationUpdate then re-queries the targets in the radius and
 * pushes each movable one toward the centre with a sideways swirl. Once the accumulated time
 * passes effectDuration, the spell removes its field effect and then itself from the lockstep
 * simulation.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;


namespace Dalvodor.Siege.Game
{
    public class GravityWellCard : Spell
    {

        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public GravityWellCard()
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
            GravityWellCardStat spellStats = cardStats as GravityWellCardStat;
            // The comparison is inclusive, so a tick that lands exactly on effectDuration still
            // pulls; removal happens on the first tick after it.
            if (accumulatedMilliseconds <= spellStats.effectDuration)
            {
                // Targets are fetched anew every tick, so units that enter or leave the radius
                // mid-spell gain or lose the pull.
                IEnumerable<Unit> targetsInAoE = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
                GravitateUnitsInRadius(targetsInAoE, spellStats, elapsedMilliseconds);
            }
            else
            {
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            GravityWellCardStat spellStats = cardStats as GravityWellCardStat;
            visualization.InitializeFieldEffect(spellStats, position);
        }

        private void GravitateUnitsInRadius(IEnumerable<Unit> hits, GravityWellCardStat gravityWellStats, long elapsedMilliseconds)
        {
            foreach (Unit unit in hits)
            {
                Vector2Fixed forceDirection;
                // Uses the weaker of two speeds: the rate that would close the gap over
                // effectDuration, and knockbackSpeed divided by the unit's radius. For example,
                // distance 6000 and effectDuration 2000 give 3000 on the left, while
                // knockbackSpeed 500 and radius 250 give 2000 on the right, so the capped branch
                // runs.
                if ((position - unit.Position).Length * 1000L / gravityWellStats.effectDuration >= gravityWellStats.knockbackSpeed * 1000L / unit.RadiusFixed)
                {
                    forceDirection = (position - unit.Position).Normalized * gravityWellStats.knockbackSpeed / unit.RadiusFixed;
                }
                else
                {
                    forceDirection = (position - unit.Position) / gravityWellStats.effectDuration;
                }
                // Adds the pull rotated 90 degrees, scaled by the square of how far the pull's
                // length falls below swirlMagnitude, so strong pulls get no swirl and weak ones
                // get the most.
                forceDirection = forceDirection + new Vector2Fixed(-forceDirection.Y,forceDirection.X) * IntExtensions.Max(0L,gravityWellStats.swirlMagnitude - forceDirection.Length) * IntExtensions.Max(0L,gravityWellStats.swirlMagnitude - forceDirection.Length);

                if (unit.unitMovement != null)
                {
                    // The movement is forced for twice the tick length, so it still covers the
                    // time until the next update applies a new push.
                    unit.unitMovement.ForceMovement(unit, elapsedMilliseconds * 2, forceDirection / 2000);
                    VisualizerEffect visualizerEffect = unit.GetVisualizerEffect(GameConstants.UnitEffectId.GravityWell);
                    // Each unit keeps a single GravityWell visual effect: a new one lasts two
                    // ticks, and an existing one is extended by one tick per update.
                    if (visualizerEffect == null)
                    {
                        VisualizerEffect ve = new VisualizerEffect();
                        ve.effectId = GameConstants.UnitEffectId.GravityWell;
                        ve.millisecondsTillEffectExpires = elapsedMilliseconds * 2;
                        unit.AddIntrinsicEffect(ve);
                    }
                    else
                    {
                        visualizerEffect.millisecondsTillEffectExpires += elapsedMilliseconds;
                    }
                }
            }
        }
    }
}
