/*
 * Extends the radius spell visual so its particle timings match the blizzard's effect duration at
 * the current match speed. It then keeps the field effect centered on the blizzard card's moving
 * center every frame. blizzardCard must be assigned by then, because Update reads it as soon as
 * fieldEffectTransform is set.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class BlizzardVisualization : RadiusSpellVisualization
    {
        private Transform fieldEffectTransform;
        private float blizzardProgress;
        private BlizzardCardStat blizzardStats;
        public BlizzardCard blizzardCard { get; set; }
        private float gameSpeedMultiplier = 1f;

        public override void InitializeFieldEffect(CardStat cardStats, Dalvodor.Lockstep.Math.Vector2Fixed origin)
        {
            // The particle children below are looked up on fieldEffect, which is read only after
            // this call.
            base.InitializeFieldEffect(cardStats, origin);

            if (GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.ruleset != null)
            {  
        	    gameSpeedMultiplier = GameCoordinator.instance.gameSimulationContext.ruleset.MatchRuleset
        		    .GameSpeedMultiplier / 1000f;
            }  
            blizzardStats = cardStats as BlizzardCardStat;
            // An effectDuration of 6000 with a GameSpeedMultiplier of 2000 (factor 2) gives 6000 /
            // 2 / 1000 = 3 seconds, and every modifier below receives that value.
            float duration = blizzardStats.effectDuration / gameSpeedMultiplier / 1000f;

            ParticleLifetimeModifier[] lifestimeModifiers = fieldEffect.GetComponentsInChildren<ParticleLifetimeModifier>();
            foreach (ParticleLifetimeModifier modifier in lifestimeModifiers) {
                modifier.SetParticleLifetime(duration, false);
            }

            ParticleDelayModifier[] delayModifiers = fieldEffect.GetComponentsInChildren<ParticleDelayModifier>();
            foreach (ParticleDelayModifier modifier in delayModifiers) {
                modifier.SetParticleStartDelay(duration, false);
            }
            
            ParticleDurationModifier[] durationModifiers = fieldEffect.GetComponentsInChildren<ParticleDurationModifier>();
            foreach (ParticleDurationModifier modifier in durationModifiers) {
                modifier.SetParticleDuration(duration, false);
            }
            
            // The root system starts only after all child timings have been set.
            fieldEffect.GetComponent<ParticleSystem>().Play();
            
            fieldEffectTransform = fieldEffect.transform;
        }

        public void Update()
        {
            if (fieldEffectTransform != null) {
                // Unity's null check on a destroyed transform stops this update once the field
                // effect is gone.
                fieldEffectTransform.position = blizzardCard.blizzardCenter.ToVector3();
            }
        }
    }
}
