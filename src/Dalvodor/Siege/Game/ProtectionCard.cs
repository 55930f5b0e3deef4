/*
 * Runs a protective circle whose radius moves between minRadius and maxRadius for circleDuration.
 * Each tick it can flip direction at a bound, moves the radius, and gives every unit inside the
 * current radius a protection effect, or resets the timer on the one it already has. CardStart
 * shows the field effect and sets circleOut. After circleDuration, the field effect is removed at
 * most once and the spell removes itself.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;


namespace Dalvodor.Siege.Game
{
    public class ProtectionCard : Spell
    {
        /// <summary>
        /// The radius used for this tick's target query. It starts at spellRadius, clamped into the
        /// range from minRadius to maxRadius.
        /// </summary>
        public long currentRadius;
        /// <summary>
        /// Set only by CardStart, so the field visual is removed once and only if it was shown.
        /// </summary>
        private bool circleOut = false;

        private bool expanding = false;
        private bool contracting = false;
        private long expandPerSecond;
        private long contractPerSecond;

        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public ProtectionCard()
        {
        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            RadiusSpellCardStat stats = cardStats as RadiusSpellCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            ProtectionCardStat protectionCardStat = cardStats as ProtectionCardStat;
            currentRadius = IntExtensions.Clamp(stats.spellRadius, protectionCardStat.minRadius, protectionCardStat.maxRadius);
            // The rates are the full range divided by the sweep time. For example, minRadius 1000,
            // maxRadius 3000 and expandDuration 500 give 2000 * 1000 / 500 = 4000 per second. A
            // zero duration leaves the rate at 0, which disables that direction.
            int animationDiff = protectionCardStat.maxRadius - protectionCardStat.minRadius;
            if(protectionCardStat.expandDuration > 0)
            {
                expandPerSecond = (animationDiff * 1000L) / protectionCardStat.expandDuration;    
            }

            if(protectionCardStat.contractDuration > 0)
            {
                contractPerSecond = (animationDiff * 1000L) / protectionCardStat.contractDuration;    
            }
            // Expanding is tried first; contracting applies only when the radius cannot grow but
            // is above the minimum.
            if(currentRadius < protectionCardStat.maxRadius && expandPerSecond > 0)
            {
                expanding = true;
            }
            else if(currentRadius > protectionCardStat.minRadius && contractPerSecond > 0)
            {
                contracting = true;
            }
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
            ProtectionCardStat spellStats = cardStats as ProtectionCardStat;
            if (accumulatedMilliseconds < spellStats.circleDuration)
            {
                // If we are not contracting, the circle is not small, but can contract, lets Contract now!
                if(!contracting && currentRadius >= spellStats.maxRadius && contractPerSecond > 0)
                {
                    contracting = true;
                    expanding = false;
                }
                else if(!expanding && currentRadius <= spellStats.minRadius && expandPerSecond > 0)
                {
                    contracting = false;
                    expanding = true;
                }

                if (expanding)
                {
                    // Integer step for this tick: at 4000 per second, a 50 ms tick adds 4000 * 50
                    // / 1000 = 200. Rates below 1000 / elapsed truncate to 0 and do not move the
                    // radius that tick.
                    long expandPerUpdate = expandPerSecond * elapsedMilliseconds / 1000;
                    // The radius is capped at the bound. Clearing the flag lets the next tick's
                    // check start contracting.
                    currentRadius = (currentRadius + expandPerUpdate).Min(spellStats.maxRadius);
                    if (currentRadius >= spellStats.maxRadius)
                    {
                        expanding = false;
                    }
                }
                else if (contracting)
                {
                    long contractPerUpdate = contractPerSecond * elapsedMilliseconds / 1000;
                    currentRadius = (currentRadius - contractPerUpdate).Max(spellStats.minRadius);
                    if (currentRadius <= spellStats.minRadius)
                    {
                        contracting = false;
                    }
                }
                ProtectUnitsInCircle();
            }
            else if (circleOut)
            {
                visualization.RemoveFieldEffectNow();
                circleOut = false;
            }

            // This uses the same boundary as the branch above, so the field visual is removed on
            // the same tick the spell leaves the simulation.
            if (accumulatedMilliseconds >= spellStats.circleDuration)
            {
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        private void ProtectUnitsInCircle()
        {
            ProtectionCardStat spellStats = cardStats as ProtectionCardStat;
            // The targets are queried with the animated radius, not with spellRadius.
            IEnumerable<Unit> targetsInAoE = targetingHandler.GetTargetsOverrideRadius(gameSimulationContext, position, currentRadius, cardStats);
            foreach (Unit unit in targetsInAoE)
            {
                // Units with a spell-immunity effect are skipped and never get protection.
                if (unit.GetUnitEffect<SpellImmunityEffect>() != null)
                {
                    continue;
                }
                // Any existing ProtectionUnitSpellEffect is reused, whatever created it. Only its
                // timer is reset, so it keeps the damage decreases it was created with.
                ProtectionUnitSpellEffect protect = unit.GetUnitEffect<ProtectionUnitSpellEffect>();
                if (protect == null)
                {
                    protect = new ProtectionUnitSpellEffect();
                    protect.millisecondsTillEffectExpires = spellStats.effectDuration;
                    protect.damageTakenByBuildingsMultiplierDecrease = spellStats.damageTakenByBuildingsMultiplierDecrease;
                    protect.damageTakenByTitansMultiplierDecrease = spellStats.damageTakenByTitansMultiplierDecrease;
                    protect.damageTakenMultiplierDecrease = spellStats.damageTakenMultiplierDecrease;
                    protect.effectId = GameConstants.UnitEffectId.Protection;
                    unit.AddIntrinsicEffect(protect);
                }
                else
                {
                    protect.millisecondsTillEffectExpires = spellStats.effectDuration;
                }
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            RadiusSpellCardStat spellStats = cardStats as RadiusSpellCardStat;
            visualization.InitializeFieldEffect(spellStats, position);
            circleOut = true;
        }
    }
}
