/*
 * Hits the chosen target, then every other unit in a circle around the attacker whose direction
 * from the attacker lies within an arc of the attacker's facing. Initialize sets the circle's
 * radius once from the splash radius stat. ApplyDamage moves the center to the attacker just
 * before the spatial query, which tests each candidate by calling back into ObjectInShape.
 * Buildings and titans take plain damage; other units also get knockback away from the attacker.
 * The stored damage effect follows every hit.
 */
using System;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class ArcSplashDamage : IUnitDamage, IOverlapShape
    {
        /// <summary>
        /// Read by ObjectInShape during the overlap query, so ApplyDamage must set it to the
        /// attacker's position before querying.
        /// </summary>
        public Vector2Fixed centerPoint
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only in Initialize from splashRadius; it stays zero until Initialize runs.
        /// </summary>
        public long shapeRadius
        {
            get;
            private set;
        }

        /// <summary>
        /// One effect for all hits; SetDamageEffect ignores damageIndex, so the last call wins.
        /// </summary>
        private IDamageEffect damageEffect;

        public ArcSplashDamage()
        {
        }

        public void Initialize(Unit unit)
        {
            shapeRadius = (long)unit.unitStatsModifier.damageStat.splashRadius;
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            this.damageEffect = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            // The primary target is hit whatever its angle; only non-building, non-titan targets
            // receive knockback.
            if(toUnit.unitStatsModifier.lifeStat.isBuilding || toUnit.unitStatsModifier.lifeStat.isTitan)
			{
                SimpleDamage.ApplyDamageBasedOnTargetType(unit, toUnit);
            }
            else
			{
                // Knockback points from attacker to target as a unit vector; the velocity and
                // duration stats are cast to int.
                SimpleDamage.ApplyDamageKnockbackBasedOnTargetType(unit, toUnit, (toUnit.Position - unit.Position).Normalized, (int)unit.unitStatsModifier.unitStats.knockbackStat.knockbackVelocity, (int)unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration);
            }

            if (damageEffect != null)
            {
                damageEffect.ApplyDamageEffect(unit, toUnit);
            }

            centerPoint = unit.Position;

            // Candidates are filtered by the attacker's own target verification predicate, then by
            // ObjectInShape.
            var objects = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(this, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
            foreach (Unit targetUnit in objects)
            {
                // Skipping the primary target keeps it from being damaged twice in one call.
                if (targetUnit != null && toUnit != targetUnit)
                {
                    var heading = Vector2Fixed.Heading(unit.Position, targetUnit.Position);
                    // The heading is normalized to 0..360000 like Rotation and the difference is
                    // wrapped, so headings on either side of the 0/360 boundary compare as close.
                    while (heading < 0) heading += 360000;
                    // Example: Rotation 10000 and heading 350000 differ by 340000, which wraps to
                    // 20000, i.e. 20 degrees off the facing.
                    var angleBetween = Math.Abs(unit.Rotation - heading);
                    if (angleBetween > 180000)
                    {
                        angleBetween = 360000 - angleBetween;
                    }

                    // The limit applies to the deviation on either side, so the full arc is twice
                    // arcSplashMillidegrees; the damage stat must be an
                    // ArcSplashDamageStatModifier here.
                    if (angleBetween <= (unit.unitStatsModifier.damageStat as ArcSplashDamageStatModifier).arcSplashMillidegrees)
					{
                        if (targetUnit.unitStatsModifier.lifeStat.isBuilding || targetUnit.unitStatsModifier.lifeStat.isTitan)
						{
                            SimpleDamage.ApplyDamageBasedOnTargetType(unit, targetUnit);
                        }
						else
						{
                            SimpleDamage.ApplyDamageKnockbackBasedOnTargetType(unit, targetUnit, (targetUnit.Position - unit.Position).Normalized, (int)unit.unitStatsModifier.unitStats.knockbackStat.knockbackVelocity, (int)unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration);
						}

                        if (damageEffect != null)
                        {
                            damageEffect.ApplyDamageEffect(unit, targetUnit);
                        }
                    }                    
                }
            }
        }

        public bool ObjectInShape(ISpatialObject spatialObject)
        {
            // Circle test against the center and radius set before the query.
            return SpatialPartition.ObjectInRadius(centerPoint, shapeRadius, spatialObject);
        }
    }
}
