/*
 * Adds a secondary splash centered on the struck target. When the attacker's extraSplashRadius is
 * positive, every other unit within that radius that passes the attacker's target predicate takes
 * extra splash damage, then the configured damage effect. The primary target itself takes nothing
 * here. Center and radius are written on each call just before the overlap query, which reads them
 * back through ObjectInShape.
 */
using System;
using System.Linq;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class ExtraSplashDamage : IUnitDamage, IOverlapShape
    {
        private IDamageEffect damageEffect;

        public ExtraSplashDamage()
        {
        }

        public Vector2Fixed centerPoint
        {
            get;
            protected set;
        }

        public long shapeRadius
        {
            get;
            protected set;
        }

        /// <summary>
        /// Reads centerPoint and shapeRadius as set by the most recent ApplyDamage call.
        /// </summary>
        public bool ObjectInShape(ISpatialObject spatialObject)
        {
            return SpatialPartition.ObjectInRadius(centerPoint, shapeRadius, spatialObject);
        }

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            this.damageEffect = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            // The damage stat must be an ExtraSplashDamageStatModifier; a radius of zero or less
            // makes the call do nothing.
            var extraSplashAttack = unit.unitStatsModifier.damageStat as ExtraSplashDamageStatModifier;
            if (extraSplashAttack.extraSplashRadius > 0)
            {
                centerPoint = toUnit.Position;
                shapeRadius = extraSplashAttack.extraSplashRadius;

                var objects = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(this, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
                foreach (Unit targetUnit in objects)
                {
                    // The primary target is excluded so the splash does not hit it.
                    if (targetUnit != null && toUnit != targetUnit)
                    {
                        ApplyDamageBasedOnTargetType(unit, targetUnit);

                        if (damageEffect != null)
                        {
                            damageEffect.ApplyDamageEffect(unit, targetUnit);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the raw splash value by target type, scales it through the attacker's
        /// AdjustDamageDealt, and applies it with the attacker recorded as currentAttacker.
        /// </summary>
        public static void ApplyDamageBasedOnTargetType(Unit fromUnit, Unit toUnit)
        {
            // Set only around TakeDamage, so code reached from it can see the attacker; it is
            // reset to null afterwards.
            toUnit.currentAttacker = fromUnit;

            var extraSplash = fromUnit.unitStatsModifier.damageStat as ExtraSplashDamageStatModifier;
            var damageValue = (long)extraSplash.extraSplashDamage;

            if (toUnit.unitStatsModifier.lifeStat.isBuilding && toUnit.unitStatsModifier.lifeStat.isTitan)
			{
                // Example: a unit that is both building and titan, with vs-titan 40 and
                // vs-building 60, takes the larger value, 60, before adjustment.
                damageValue = Math.Max((long)extraSplash.extraSplashDamageVsTitan, (long)extraSplash.extraSplashDamageVsBuilding);
            }
            else if(toUnit.unitStatsModifier.lifeStat.isBuilding)
			{
                damageValue = (long)extraSplash.extraSplashDamageVsBuilding;
            }
            else if(toUnit.unitStatsModifier.lifeStat.isTitan)
			{
                damageValue = (long)extraSplash.extraSplashDamageVsTitan;
            }

            toUnit.unitLife.TakeDamage(toUnit, fromUnit.AdjustDamageDealt(damageValue));

            toUnit.currentAttacker = null;
        }
    }
}
