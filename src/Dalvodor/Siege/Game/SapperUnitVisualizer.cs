/*
 * Drives a sapper's visuals through three stages: a burning fuse when its attack starts, an upward
 * rocket flight when it fires, and an explosion when its death sequence runs. FireAttack sets the
 * flight parameters and the flying flag, and LateUpdate moves the model along a height curve while
 * that flag is set. RunDeathSequence starts the explosion coroutine, which hides the unit, waits,
 * and destroys the object. A sapper still flying when the match ends explodes instead of
 * celebrating.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

using DG.Tweening;

using Random = UnityEngine.Random;

namespace Dalvodor.Siege.Game
{
    public class SapperUnitVisualizer : UnitVisualizer
    {
        public ParticleSystem fuseEffect;
        public ParticleSystem rocketEffect;
        public ParticleSystem wildRocketEffect;
        public ParticleSystem[] explosionEffects;
        public AnimationCurve tallFlyHeightCurve;
        public AnimationCurve shortFlyHeightCurve;
        public AudioClip fuseAudioClip;
        public AudioClip[] launchAudioClips;
        public AudioClip[] wildLaunchAudioClips;
        public AudioClip[] explosionAudioClips;

        /// <summary>
        /// Cached at attack start, and FireAttack reads wildFlight from it, so AttackStarted has to
        /// run before FireAttack.
        /// </summary>
        private SapperAttack sapperAttack;

        private bool flying;
        private float flightDuration;
        private float flightProgress;
        private float flightHeight;
        private float flightNoiseOffset;
        private Vector3 flightStartPos;

        private Coroutine flyCoroutine;

        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            base.AttackStarted(attackIndex, otherUnit);
            fuseEffect.Play();
            if (fuseAudioClip != null)
            {
                AudioManager.instance.Play3DAudio(audioSource, fuseAudioClip);
            }
            sapperAttack = unit.unitAttack as SapperAttack;
        }

        public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            // A second fire while already flying is ignored, so the launch effects and start
            // position are set only once.
            if (flying)
            {
                return;
            }
            flying = true;
            flightProgress = 0.0f;

            flightStartPos = shakeTransform.localPosition;
            // The stat is in milliseconds; for example, 1500 becomes 1.5 seconds of flight.
            flightDuration = ((unit.unitStatsModifier.unitStats.titanStat as SapperStat).flyingDuration / 1000.0f);

            // The flight peaks at the height of the target's effect anchor. If the target isn't a
            // Unity visual, the previous flightHeight (0 at first) is kept.
            IUnityUnitVisualizer unityVisualizer = otherUnit as IUnityUnitVisualizer;
            if (unityVisualizer != null)
            {
                flightHeight = unityVisualizer.effectParentTransform.localPosition.y;
            }

            //pull flight away!
            fuseEffect.Stop();
            if (sapperAttack.wildFlight)
            {
                wildRocketEffect.Play();
                // Random.Range with ints excludes the upper bound, and with an empty array it
                // returns 0, which the length check then rejects, so no clip plays.
                int randomIndex = Random.Range(0, wildLaunchAudioClips.Length);
                if (wildLaunchAudioClips.Length > randomIndex && wildLaunchAudioClips[randomIndex] != null)
                {
                    AudioManager.instance.Play3DAudio(audioSource, wildLaunchAudioClips[randomIndex]);
                }
            }
            else
            {
                rocketEffect.Play();
                int randomIndex = Random.Range(0, launchAudioClips.Length);
                if (launchAudioClips.Length > randomIndex && launchAudioClips[randomIndex] != null)
                {
                    AudioManager.instance.Play3DAudio(audioSource, launchAudioClips[randomIndex]);
                }
            }

            // While airborne, the health bar and shadows are hidden and the model switches to its
            // death animation.
            hideHealthBar = true;
            if (null != shadowMeshes && shadowMeshes.Length > 0)
            {
                for (int i = 0; i < shadowMeshes.Length; ++i)
                {
                    shadowMeshes[i].enabled = false;
                }
            }

            modelAnimator.SetTrigger(animDeathHash);
        }

        public override void AttackInterrupted(int attackIndex)
        {
            fuseEffect.Stop();
        }

        /// <summary>
        /// Advances the flight by frame time while the unit is alive and animations aren't paused,
        /// so a pause also stalls the flight. Progress is scaled to 0..1 and clamped, so after
        /// flightDuration the model holds the curve's end value.
        /// </summary>
        private void LateUpdate()
        {
            if (unit != null && unit.Alive && flying && animPauseStack <= 0)
            {
                flightProgress += Time.deltaTime;
                float time = Mathf.Clamp01(flightProgress / flightDuration);

                // Anchors at height 4 or more use the tall curve. For example, height 5 at half
                // time with a curve value of 0.8 lifts the model 4 units above flightStartPos.
                if(flightHeight >= 4)
                {
                    float y = tallFlyHeightCurve.Evaluate(time) * flightHeight;
                    shakeTransform.localPosition = flightStartPos + (Vector3.up * y);
                }
                else
                {
                    float y = shortFlyHeightCurve.Evaluate(time) * flightHeight;
                    shakeTransform.localPosition = flightStartPos + (Vector3.up * y);
                }
            }
        }

        public override void RunDeathSequence()
        {
            StartCoroutine(Explode());
        }

        private IEnumerator Explode()
        {
            fuseEffect.Stop();
            rocketEffect.Stop();
            wildRocketEffect.Stop();


            HideUnit();

            if (explosionEffects.Length > 0)
            {
                // One random index picks both the explosion and its sound, so the two arrays are
                // paired by position; a missing or null sound is skipped.
                int randomIndex = Random.Range(0, explosionEffects.Length);

                ParticleSystem explosionEffect = Instantiate<ParticleSystem>(explosionEffects[randomIndex], projectileTargetTransform.position, Quaternion.identity);
                var mainParticleModule = explosionEffect.main;
                // The spawned explosion removes itself after its main duration.
                Destroy(explosionEffect.gameObject, mainParticleModule.duration);

                if (explosionAudioClips.Length > randomIndex && explosionAudioClips[randomIndex] != null)
                {
                    AudioManager.instance.Play3DAudio(audioSource, explosionAudioClips[randomIndex]);
                }
            }

            yield return new WaitForSeconds(sinkDelay);

            AudioCleanUp audioCleanup = GetComponent<AudioCleanUp>();
            // When AudioCleanUp asks for the object to outlive its destruction for the death
            // sound, the visible part is hidden and destruction waits for what is left of the
            // first death clip after the sink time. For example, a 3 s clip with sinkDuration 1
            // waits 2 s, and the wait is never negative.
            if(audioCleanup != null && audioCleanup.shouldIgnoreDestruction && onDeathAudioClips.Length > 0 && onDeathAudioClips[0] != null && sinkTransform != null && sinkTransform != transform)
            {
                sinkTransform.gameObject.SetActive(false);
                float timeLeftInClip = Mathf.Max(onDeathAudioClips[0].length - sinkDuration, 0.0f);
                // The team material is destroyed only when it differs from baseMaterial.
                if(teamRenderer.material != baseMaterial)
                {
                    Destroy(teamRenderer.material, timeLeftInClip);
                }
                Destroy(gameObject, timeLeftInClip);
            }
            else
            {
                if (teamRenderer.material != baseMaterial)
                {
                    Destroy(teamRenderer.material);
                }

                Destroy(gameObject);
            }
        }

        public override void PlayCelebration(bool winner)
        {
            // A sapper in flight when celebrations start explodes instead.
            if (flying)
            {
                RunDeathSequence();
                return;
            }

            if (animPauseStack > 0)
            {
                return;
            }

            if (winner)
            {
                if (modelAnimator != null)
                {

                    // Each winner gets a random cycle value before the celebration trigger fires.
                    modelAnimator.SetFloat(animCycleHash, Random.value);
                    modelAnimator.SetTrigger(animCelebrationHash);
                }
            }
            else
            {
                AnimateIdle();
            }
        }
    }
}
