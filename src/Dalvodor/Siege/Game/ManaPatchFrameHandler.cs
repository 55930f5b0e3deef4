using System;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A mana troll's mana patch. For manaPatchDuration it slows every enemy non-building inside
    /// manaPatchRadius once per manaPatchTickDuration, by manaPatchMoveSpeedDecrease for
    /// manaPatchSlowDuration. A unit already slowed only has its slow timer reset, so slows never
    /// stack. It registers itself and removes itself when it runs out.
    /// </summary>
    public class ManaPatchFrameHandler : ILockstepFrameHandler
    {
        private GameSimulationContext context;
        private Predicate<int> targetVerificationPredicate;
        private OverlapCircle overlapCircle = new OverlapCircle();
        private long lifetimeRemaining;
        private long tickDuration;
        private long tickElapsedMilliseconds;
        private long slowDuration;
        private int moveSpeedMultiplierDecrease;

        public ManaPatchFrameHandler()
        {
        }

        public void Initialize(Unit unit, Vector2Fixed position)
        {
            this.context = unit.gameSimulationContext;
            this.targetVerificationPredicate = unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate;

            ManaTrollStat manaTrollStat = unit.unitStatsModifier.unitStats.titanStat as ManaTrollStat;
            overlapCircle.centerPoint = position;
            overlapCircle.shapeRadius = manaTrollStat.manaPatchRadius;
            lifetimeRemaining = manaTrollStat.manaPatchDuration;
            tickDuration = manaTrollStat.manaPatchTickDuration;
            slowDuration = manaTrollStat.manaPatchSlowDuration;
            moveSpeedMultiplierDecrease = (int)manaTrollStat.manaPatchMoveSpeedDecrease;

            // The first tick comes at the end of the first frame.
            tickElapsedMilliseconds = tickDuration;

            context.lockstepSimulation.AddFrameHandler(this);
        }

        public void FrameBegin()
        {
        }

        /// <summary>
        /// Runs at the end of the frame, when the spatial partition holds this frame's units.
        /// </summary>
        public void FrameEnd()
        {
            if (tickElapsedMilliseconds >= tickDuration)
            {
                tickElapsedMilliseconds -= tickDuration;

                foreach (Unit targetUnit in context.spatialPartition.ListOverlappedObjects(overlapCircle, targetVerificationPredicate))
                {
                    if (targetUnit.unitStatsModifier.lifeStat.isBuilding)
                    {
                        continue;
                    }

                    SlowMovementEffect movementEffect = targetUnit.GetUnitEffect<SlowMovementEffect>();
                    if (movementEffect == null)
                    {
                        movementEffect = new SlowMovementEffect();
                        movementEffect.millisecondsTillEffectExpires = slowDuration;
                        movementEffect.moveSpeedMultiplierDecrease = moveSpeedMultiplierDecrease;
                        targetUnit.AddEffect(movementEffect);
                    }
                    else
                    {
                        movementEffect.millisecondsTillEffectExpires = slowDuration;
                    }
                }
            }
            tickElapsedMilliseconds += GameConstants.GameFrameTurnLength;

            lifetimeRemaining -= GameConstants.GameFrameTurnLength;
            if (lifetimeRemaining <= 0)
            {
                context.lockstepSimulation.RemoveFrameHandler(this);
            }
        }
    }
}
