/*
 * Base class for area effects centred on their host unit. Every tickDuration it queries the
 * spatial partition for units within effectRadius and reports each target to subclass hooks as
 * entering, staying in or leaving the area. Targets are compared between consecutive ticks through
 * two lists, so enter and leave fire once per change. The aura never ends on its own: UpdateEffect
 * always returns true, and removal only detaches the visualizer.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public abstract class AuraEffect : IUnitEffect
    {
        public long tickDuration;
        public long effectRadius;
        public bool targetsSelf;
        public GameConstants.UnitEffectId effectId;

        //Visualizer
        public IUnitEffectVisualizer visualizer;

        /// <summary>
        /// FlagValidityCheck filters raw object flags inside the spatial query. UnitValidityCheck
        /// then filters the resulting units and is called without a null check, so it must be
        /// assigned before the first tick.
        /// </summary>
        public Predicate<int> FlagValidityCheck;
        public Predicate<Unit> UnitValidityCheck;

        private long accumulatedTickMilliseconds;
        private OverlapCircle overlapCircle = new OverlapCircle();
        protected List<Unit> previousTickTargets = new List<Unit>();
        protected List<Unit> thisTickTargets = new List<Unit>();

        protected AuraEffect() : base()
        {
        }

        public virtual bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            //If no visualizer initialized, initialize it first
            if (visualizer == null && effectId != GameConstants.UnitEffectId.None)
            {
                visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(effectId, unit);
            }

            accumulatedTickMilliseconds += elapsedMilliseconds;
            if (accumulatedTickMilliseconds >= tickDuration)
            {
                // Subtracting keeps the remainder: with tickDuration 500 and 300 ms updates, the
                // second update ticks and leaves 100, and the fourth ticks and leaves 200. Only
                // one tick runs per update, however long the elapsed time.
                accumulatedTickMilliseconds -= tickDuration;

                if (visualizer != null)
                {
                    visualizer.TickEffect();
                }

                overlapCircle.centerPoint = unit.Position;
                overlapCircle.shapeRadius = effectRadius;
                // A fresh list each tick leaves previousTickTargets holding the old set intact for
                // the comparison below.
                thisTickTargets = new List<Unit>();
                foreach (ISpatialObject spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, FlagValidityCheck))
                {
                    Unit targetUnit = spatialObject as Unit;
                    if (targetUnit != null)
                    {
                        if (UnitValidityCheck(targetUnit))
                        {
                            // The host is skipped unless targetsSelf is set. Skipped units never
                            // enter thisTickTargets, so they never reach any hook.
                            if (targetUnit == unit && !targetsSelf)
                            {
                                continue;
                            }

                            thisTickTargets.Add(targetUnit);

                            if (!previousTickTargets.Contains(targetUnit))
                            {
                                // New arrivals get TargetAddedToRadius in the same tick, before
                                // the per-tick update below.
                                TargetAddedToRadius(targetUnit);
                            }
                        }
                    }
                }

                foreach (var target in thisTickTargets)
                {
                    TargetTickUpdateInRadius(target);
                }

                // Units found last tick but not now, whether moved out or now rejected by the
                // checks, get TargetRemovedFromRadius.
                foreach (var prevTarget in previousTickTargets)
                {
                    if (!thisTickTargets.Contains(prevTarget))
                    {
                        TargetRemovedFromRadius(prevTarget);
                    }
                }

                previousTickTargets = thisTickTargets;
            }


            return true;
        }

        protected virtual void TargetAddedToRadius(Unit target)
        {
        }

        protected virtual void TargetTickUpdateInRadius(Unit target)
        {
        }

        protected virtual void TargetRemovedFromRadius(Unit target)
        {
        }

        public virtual void EffectAdded(Unit unit)
        {
        }

        /// <summary>
        /// Only the visualizer is torn down here. Units still in previousTickTargets get no
        /// TargetRemovedFromRadius call.
        /// </summary>
        public virtual void EffectRemoved(Unit unit)
        {
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
        }
    }
}
