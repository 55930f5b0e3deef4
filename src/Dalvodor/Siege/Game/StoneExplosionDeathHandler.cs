/*
 * Death handler that, after the normal death handling, petrifies and damages units around the
 * dying unit. HandleDeath sets up the search circle and target flags first, because the flag
 * predicate used by the spatial query reads stoneTargetSearchFlags. PetrifyUnitsInRadius then
 * stuns and damages each valid unit found, refreshing an existing petrify stun instead of stacking
 * a new one.
 */
using System;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class StoneExplosionDeathHandler : DeathHandler
    {
        private OverlapCircle overlapCirle = new OverlapCircle();
        private Predicate<int> stoneTargetVerificationPredicate;
        private int stoneTargetSearchFlags;

        public StoneExplosionDeathHandler() : base()
        {
        }

        public override void HandleDeath(Unit unit)
        {
            base.HandleDeath(unit);

            StoneExplosionDeathStat stoneStats = unit.unitStatsModifier.unitStats.deathStat as StoneExplosionDeathStat;
            StoneExplosionDeathStatModifier statMod = unit.unitStatsModifier.deathStat as StoneExplosionDeathStatModifier;
            overlapCirle.centerPoint = unit.Position;
            overlapCirle.shapeRadius = statMod.explosionRadius;

            stoneTargetVerificationPredicate = IsTargetFlagStateValid;
            // The side flag depends on whether the dying unit's player index is 0 and is combined
            // with 4; canTargetAir adds 8.
            stoneTargetSearchFlags = (unit.unitStatsModifier.unitStats.playerIndex == 0 ? 2 : 1) |
                                4;
            if (stoneStats.canTargetAir) stoneTargetSearchFlags |= 8;

            PetrifyUnitsInRadius(unit);
        }

        private void PetrifyUnitsInRadius(Unit unit)
        {
            StoneExplosionDeathStat stoneStats = unit.unitStatsModifier.unitStats.deathStat as StoneExplosionDeathStat;
            StoneExplosionDeathStatModifier statMod = unit.unitStatsModifier.deathStat as StoneExplosionDeathStatModifier;

            foreach (Unit ourUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCirle, stoneTargetVerificationPredicate))
            {
                // Dead units are skipped, as are buildings and titans unless the stats allow them.
                if (TargetIsValid(ourUnit, stoneStats))
                {
                    StunEffect foundEffect = null;
                    foreach (StunEffect effect in ourUnit.GetUnitEffects<StunEffect>())
                    {
                        if (effect.effectId == GameConstants.UnitEffectId.Petrify)
                        {
                            foundEffect = (StunEffect) effect;
                        }
                    }

                    // A unit already petrified gets its timer reset to the full duration instead
                    // of a second stun. If several are found, the last one is refreshed.
                    if (foundEffect == null)
                    {
                        StunEffect stun = new StunEffect();
                        stun.millisecondsTillEffectExpires = statMod.stoneEffectDuration;
                        stun.effectId = GameConstants.UnitEffectId.Petrify;
                        ourUnit.AddEffect(stun);
                    }
                    else
                    {
                        foundEffect.millisecondsTillEffectExpires = statMod.stoneEffectDuration;
                    }

                    ourUnit.unitVisualizer.HandleForcedMovement(statMod.stoneEffectDuration);

                    long damage = statMod.explosionDamage;
                    // Building and titan values only raise damage, never lower it: explosionDamage
                    // 100 with explosionDamageVsBuilding 250 gives 250, and with 50 gives 100.
                    if (ourUnit.unitStatsModifier.lifeStat.isBuilding)
                    {
                        damage = Math.Max(damage, statMod.explosionDamageVsBuilding);
                    }
                    if (ourUnit.unitStatsModifier.lifeStat.isTitan)
                    {
                        damage = Math.Max(damage, statMod.explosionTitanDamage);
                    }

                    // The dying unit's damage adjustment is applied to the final amount.
                    ourUnit.unitLife.TakeDamage(ourUnit, unit.AdjustDamageDealt(damage));
                }
            }
        }

        private bool TargetIsValid(Unit unit, StoneExplosionDeathStat stoneStats)
        {
            if (!unit.Alive)
            {
                return false;
            }
            
            if (!stoneStats.canTargetBuildings && unit.unitStatsModifier.lifeStat.isBuilding)
            {
                return false;
            }
            
            if (!stoneStats.canTargetTitans && unit.unitStatsModifier.lifeStat.isTitan)
            {
                return false;
            }

            return true;
        }

        private bool IsTargetFlagStateValid(int targetObjectFlags)
        {
            return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, stoneTargetSearchFlags);
        }
    }
}
