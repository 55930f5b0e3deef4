using System;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// On death, fears the enemies within fearEffectRange of the dying unit for fearEffectDuration,
    /// with the same rules as a fear hit: buildings, titans and other fear users are never feared.
    /// </summary>
    public class FearDeathHandler : DeathHandler
    {
        private OverlapCircle overlapCircle = new OverlapCircle();
        private FearDamageEffect fearEffect = new FearDamageEffect();
        private Predicate<int> fearTargetVerificationPredicate;
        private int fearTargetSearchFlags;

        public FearDeathHandler() : base()
        {
        }

        public override void HandleDeath(Unit unit)
        {
            base.HandleDeath(unit);

            FearDeathStat fearStat = unit.unitStatsModifier.unitStats.deathStat as FearDeathStat;
            FearDeathStatModifier statMod = unit.unitStatsModifier.deathStat as FearDeathStatModifier;

            // The opposing side's team bit plus ground; air only when the stat allows it.
            fearTargetSearchFlags = (unit.unitStatsModifier.unitStats.playerIndex == 0 ? 2 : 1) | GameConstants.FLAG_GROUND;
            if (fearStat.canTargetAir)
            {
                fearTargetSearchFlags |= GameConstants.FLAG_FLYING;
            }
            fearTargetVerificationPredicate = IsTargetFlagStateValid;

            overlapCircle.centerPoint = unit.Position;
            overlapCircle.shapeRadius = statMod.fearEffectRange;
            fearEffect.effectDuration = statMod.fearEffectDuration;

            foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, fearTargetVerificationPredicate))
            {
                fearEffect.ApplyDamageEffect(unit, targetUnit);
            }
        }

        private bool IsTargetFlagStateValid(int targetObjectFlags)
        {
            return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, fearTargetSearchFlags);
        }
    }
}
