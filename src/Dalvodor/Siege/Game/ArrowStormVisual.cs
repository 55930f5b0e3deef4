/*
 * Drives a timed arrow-storm visual. InitializeFieldEffect creates one field particle effect under
 * this object and records the landing point. LaunchArrows later plays that effect at the match
 * speed and schedules a single hit effect at the landing point. InitializeFieldEffect must run
 * first, because LaunchArrows reads the particle system it stores. The removal and cleanup members
 * do nothing, so none of them destroys this object.
 */
using UnityEngine;
using System.Collections;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class ArrowStormVisual : MonoBehaviour, IArrowStormSpellVisualizer
    {
        public GameObject fieldEffectPrefab;
        public GameObject hitEffectPrefab;

        public Transform fieldEffectOffset;
        public AudioClip fieldEffectAudioClip;
        public float targetReticleRadius = 2f;

        private ArrowStormArrow[] lastWaveArrows;
        private ArrowStormArrow[] arrows;
        protected GameObject fieldEffect;
        protected ParticleSystem fieldEffectPS;
        protected Vector3 hitPosition;

        private float gameSpeedMultiplier = 1f;


        /// <summary>
        /// The hit delay is the reciprocal of wavesPerMillsecond / 1000, then divided by the speed
        /// multiplier. A value of 500 gives 1 / 0.5 = 2 seconds, and a GameSpeedMultiplier of 2000
        /// (factor 2) turns that into 1 second.
        /// </summary>
        public void LaunchArrows(ArrowStormCardStat cardStats)
        {
            // Setup a timer for when impact should occur.
            float hitDelay = 1.0f / (cardStats.wavesPerMillsecond / 1000f);


            // Unless the coordinator, its context and its ruleset are all present, the multiplier
            // keeps its previous value, which starts at 1.
            if (GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.ruleset != null)
            {  
        	    gameSpeedMultiplier = GameCoordinator.instance.gameSimulationContext.ruleset.MatchRuleset
        		    .GameSpeedMultiplier / 1000f;
            }
            //alter field effect speed
            hitDelay /= gameSpeedMultiplier;  

            // The particles run at the same factor the delay was divided by, so the hit stays in
            // step with the visual.
            var main = fieldEffectPS.main;
            main.simulationSpeed = gameSpeedMultiplier;
            // Start a delay before playing the effect, this is so we can schedule a damage amount
            // to the caster that happens at the same time as the actual damage from the spell.
            fieldEffectPS.Play();
            StartCoroutine(PlayHitAfterDelay(hitDelay));

            AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);
        }

        IEnumerator PlayHitAfterDelay(float hitDelay)
        {
            yield return new WaitForSeconds(hitDelay);
            PlayHitEffect();
        }

        public void PlayHitEffect()
        {
            //Instantiate particle system
            GameObject hitInstance = (GameObject)Instantiate(hitEffectPrefab, hitPosition, Quaternion.identity);
            ParticleSystem hitParticles = hitInstance.GetComponent<ParticleSystem>();
            hitParticles.Play();
            var main = hitParticles.main;
            // The instance is destroyed once the system's main duration has passed.
            Destroy(hitInstance, main.duration);
        }

        public void CleanUpArrows()
        {
        }

        public void InitializeFieldEffect(CardStat cardStats, Dalvodor.Lockstep.Math.Vector2Fixed origin)
        {
            // Only the first call creates and places the effect; later calls leave it and
            // hitPosition unchanged.
            if (fieldEffect == null) {
                // Create the field spell effect at the casting location.
                fieldEffect = GameObject.Instantiate(fieldEffectPrefab) as GameObject;
                fieldEffectPS = fieldEffect.GetComponent<ParticleSystem>();
                fieldEffect.transform.parent = transform;
                fieldEffect.transform.localPosition = fieldEffectOffset.localPosition;
                fieldEffect.transform.localRotation = fieldEffectOffset.localRotation;

                if (cardStats.playerIndex == 1) {
                    // For player index 1, turns the whole visualizer, with the field effect
                    // parented to it, half a turn around Y.
                    transform.Rotate(new Vector3(0, 180, 0));
                }

                // Save origin as the ultimate destination for arrows.
                hitPosition = origin.ToVector3();
            }
        }

        public void InitializeUnitEffect(Unit unit)
        {
            // Unsupported Method.
        }

        public void ScheduleFieldEffectRemoval(CardStat cardStats)
        {
        }

        public virtual void ScheduleUnitEffectRemoval(CardStat cardStats, IUnitVisualizer unitVisualization)
        {

        }

        public void RemoveFieldEffectNow()
        {
        }

        public void RemoveUnitEffectNow(Unit unit)
        {
        }

        public void DestroyIfNoEffectsRemain()
        {
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }
}
