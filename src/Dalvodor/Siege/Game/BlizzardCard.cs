/*
 * Drives a blizzard field that wanders around its cast point for a set duration and chills the
 * units under it on each update. Initialize puts the centre at the cast point and picks a first
 * random destination. Every update then turns the heading toward that destination at a limited
 * rate, moves the centre along the heading, and applies or refreshes slow and freeze effects on
 * units in radius. A new destination is drawn when the current one is reached or its time runs
 * out. Once effectDuration has passed, the field effect is removed and the spell leaves the
 * simulation.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class BlizzardCard : Spell
    {
        public Vector2Fixed blizzardCenter;
        /// <summary>
        /// Time spent heading for the current destination; SetDestination resets it to 0.
        /// </summary>
        long moveElapsedMilliseconds;
        Vector2Fixed moveDestination;
        long moveRotation;  // This is in millidegrees
        RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public BlizzardCard()
        {

        }

        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            var blizzardCardStats = cardStats as RadiusSpellCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            this.visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(blizzardCardStats.spellId, this);
            blizzardCenter = position;
            SetDestination();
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
            var stats = (cardStats as BlizzardCardStat);
            if (accumulatedMilliseconds < stats.effectDuration)
            {
                moveElapsedMilliseconds += elapsedMilliseconds;
                var distToDestination = SpatialPartition.GetDnDStyleDistance(blizzardCenter - moveDestination);
                if (moveElapsedMilliseconds >= stats.maxMoveDuration || distToDestination <= stats.minDistToDestination)
                {
                    SetDestination();
                }

                var destinationVector = Vector2Fixed.Heading(blizzardCenter, moveDestination);
                // Brings a negative heading up by whole turns; for example, -90000 becomes 270000.
                while (destinationVector < 0)
                {
                    destinationVector += 360000;
                }

                var turnAmount = destinationVector - moveRotation;
                var absTurnAmount = Math.Abs(turnAmount);
                // A turn of more than half a circle is wrapped to go the short way round, e.g.
                // 350000 - 10000 becomes -20000.
                if (absTurnAmount > 180000)
                {
                    turnAmount = turnAmount > 0 ? turnAmount - 360000 : turnAmount + 360000;
                    absTurnAmount = Math.Abs(turnAmount);
                }

                // Avoid some flip flop
                if (absTurnAmount > 500)
                {
                    // Turns of 500 millidegrees (half a degree) or less are ignored. turnSpeed is
                    // a rate per second, so at 90000 and a 50 ms step the turn is capped at 4500
                    // millidegrees.
                    long turnSpeed = stats.turnSpeed * elapsedMilliseconds / 1000;

                    if (turnAmount > turnSpeed)
                    {
                        turnAmount = turnSpeed;
                    }
                    else if (turnAmount < -turnSpeed)
                    {
                        turnAmount = -turnSpeed;
                    }

                    moveRotation += turnAmount;

                    // Keeps the heading inside one turn after the step is added.
                    if (moveRotation > 360000)
                    {
                        moveRotation = moveRotation - 360000;
                    }

                    if (moveRotation < 0)
                    {
                        moveRotation = moveRotation + 360000;
                    }
                }

                // Trig takes whole degrees, so the millidegree heading is truncated; for example,
                // 45999 gives 45.
                int angle = (int)(moveRotation / 1000);

                var moveVector = new Vector2Fixed(Trig.Sin(angle), Trig.Cos(angle));
                // speed is a rate per second scaled to this step's length; for example, 2000 over
                // 50 ms gives 100.
                long speed = stats.speed * elapsedMilliseconds / 1000;
                blizzardCenter += moveVector * speed;

                // Targets are found around the moving centre, not around the cast point.
                var targets = targetingHandler.GetInitialTargets(gameSimulationContext, blizzardCenter, cardStats);
                SlowUnitsInRadius(targets, stats);
            }
            else
            {
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }


        void SlowUnitsInRadius(IEnumerable<Unit> hits, BlizzardCardStat blizzardStats)
        {
            foreach (var unit in hits)
            {
                // A unit that is already frozen has its freeze timer reset to the full
                // freezeDuration and gets no new blizzard effect. Because this runs every update,
                // the freeze keeps renewing while the unit stays in the field.
                bool shouldApplyEffect = true;
                List<SpellStunEffect> frozenUnitBuffs = unit.GetUnitEffects<SpellStunEffect>();

                foreach (var frozenUnitBuff in frozenUnitBuffs)
                {
                    if (frozenUnitBuff.effectId == GameConstants.UnitEffectId.Frozen)
                    {
                        frozenUnitBuff.millisecondsTillEffectExpires = blizzardStats.freezeDuration;
                        shouldApplyEffect = false;
                        break;
                    }
                }

                // A unit gets only one BlizzardEffect, from whichever blizzard reached it first.
                // The effect keeps a reference to this card, its radius and its stats.
                if (unit.GetUnitEffect<BlizzardEffect>() == null && shouldApplyEffect)
                {
                    BlizzardEffect effect = new BlizzardEffect();
                    effect.blizzardCard = this;
                    effect.blizzardRadius = (cardStats as RadiusSpellCardStat).spellRadius;
                    effect.blizzardStats = blizzardStats;
                    unit.AddIntrinsicEffect(effect);
                }
            }
        }
        public override void CardStart()
        {
            base.CardStart();
            var radiusCardStat = cardStats as RadiusSpellCardStat;
            visualization.InitializeFieldEffect(radiusCardStat, position);

        }
        void SetDestination()
        {
            var blizzardStats = (cardStats as BlizzardCardStat);
            int maxMoveRadius = blizzardStats.moveRadius;
            // The heading comes from the simulation context's random system, and this call
            // advances that generator's sequence.
            int randHeading = gameSimulationContext.randomSystem.genrand_intToN(360);
            Vector2Fixed offset = Vector2Fixed.Zero;
            // The offset is moveRadius scaled by the trig value over 1000, pointing along the
            // random heading.
            offset.X += maxMoveRadius * Trig.Cos(randHeading) / 1000L;
            offset.Y += maxMoveRadius * Trig.Sin(randHeading) / 1000L;
            // The offset is measured from the cast point and not from the current centre, so the
            // field wanders within about moveRadius of where it was cast.
            moveDestination = position + offset;
            moveElapsedMilliseconds = 0;
        }

    }
}
