/*
 * Shows a boulder that drops in, then rolls across the field and explodes. InitializeFieldEffect
 * spawns the effect at the origin, scales it, pauses the motion components and starts DropIn,
 * which lowers the boulder onto the field over impactDelay. After it lands, Update moves the
 * effect by moveVector times speed for effectDuration, with periodic camera shake.
 * RemoveFieldEffectNow plays the explosion, hides the boulder, destroys the field effect after a
 * delay and then destroys this visualizer. If the gameplay UI's inGameDisabler is inactive, Update
 * cancels the drop and removes the effect at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class BoulderVisualization : MonoBehaviour, ISpellVisualizer
    {
        public GameObject fieldEffectPrefab;

        public GameObject impactEffectPrefab;
        public float impactEffectLifetime;

        public GameObject explodeEffectPrefab;
        public float explodeEffectLifetime;

        public float fieldEffectDestroyDelay;

        public AudioSource fieldEffectAudioSource;
        public AudioClip fieldEffectAudioClip;
        public AudioClip impactAudioClip;
        public AudioClip explodeAudioClip;

        public Vector3 rollingCameraShake;
        public Vector3 explosionCameraShake;
        public float targetReticleRadius = 2f;

        // Drop in animation variables.
        public float baseEffectWidth = 8f;
        public float dropInHeight = 10f;
        public AnimationCurve dropInCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
        // Drop in on forward-back direction
        public float dropInLength = 5f;
        public AnimationCurve dropInMoveCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

        private GameObject fieldEffect;
        private BoulderCardStat boulderStats;
        private Transform fieldEffectTransform;
        private ParticleSystem fieldEffectParticles;
        private RotateObject rotateComponent;
        private FloatingObject floatComponent;
        private Transform boulderRoot;
        /// <summary>
        /// Timers in seconds: moveProgress runs against effectDuration / 1000, and
        /// rollingShakeCooldown counts down to the next rolling shake.
        /// </summary>
        private float moveProgress, moveDuration, rollingShakeCooldown;
        /// <summary>
        /// falling blocks Update's movement until DropIn ends, and exploded blocks it after
        /// removal.
        /// </summary>
        private bool falling, exploded;

        public void InitializeFieldEffect(CardStat cardStats, Dalvodor.Lockstep.Math.Vector2Fixed origin)
        {
            boulderStats = cardStats as BoulderCardStat;

            // Create the field spell effect at the casting location.
            fieldEffect = GameObject.Instantiate(fieldEffectPrefab,
                                                 origin.ToVector3(),
                                                 Quaternion.identity) as GameObject;
            fieldEffectTransform = fieldEffect.transform;
            // Moving the audio source under the field effect keeps the rolling sound with the
            // boulder and removes it when the field effect is destroyed.
            fieldEffectAudioSource.transform.parent = fieldEffectTransform;
            fieldEffectAudioSource.clip = fieldEffectAudioClip;

            if (cardStats.playerIndex == 1) {
                fieldEffectTransform.Rotate(new Vector3(0, 180, 0));
            }

            fieldEffectParticles = fieldEffect.GetComponent<ParticleSystem>();
            // The radius is scaled against baseEffectWidth: a spellRadius of 4000 with a width of
            // 8 gives 4 / 8 = 0.5.
            fieldEffect.transform.localScale = Vector3.one * (boulderStats.spellRadius / 1000f) / baseEffectWidth;

            moveProgress = 0.0f;
            moveDuration = boulderStats.effectDuration / 1000f;

            rotateComponent = fieldEffect.GetComponentInChildren<RotateObject>();
            // Rotation and floating stay off during the drop so they do not fight DropIn's
            // position writes; DropIn turns them back on when it ends.
            rotateComponent.enabled = false;
            floatComponent = fieldEffect.GetComponentInChildren<FloatingObject>();
            floatComponent.enabled = false;

            // DropIn moves the parent of the rotating object.
            boulderRoot = rotateComponent.transform.parent;

            // rollingCameraShake.x is both the first ShakeCameras argument and the interval
            // between rolling shakes.
            rollingShakeCooldown = rollingCameraShake.x;

            falling = true;
            exploded = false;

            StartCoroutine(DropIn());
        }

        public void InitializeUnitEffect(Unit unit)
        {
            // Unsupported Method.
        }

        public void RemoveFieldEffectNow()
        {
            if (fieldEffect != null) {

                if (explodeEffectPrefab != null) {
                    SiegeCameraControl.ShakeCameras(explosionCameraShake.x, explosionCameraShake.y, explosionCameraShake.z);

                    // Play explosion.
                    GameObject explodeInstance = GameObject.Instantiate(explodeEffectPrefab,
                                                                        fieldEffectTransform.position,
                                                                        fieldEffectTransform.rotation) as GameObject;

                    GameObject.Destroy(explodeInstance, explodeEffectLifetime);
                }

                if (explodeAudioClip != null) {
                    AudioManager.instance.PlayCardAudio(explodeAudioClip);
                }

                // Clean up boulder and field effect.
                fieldEffectParticles.Stop();
                // The audio source lives under the field effect, so it is stopped here before the
                // delayed destroy removes it.
                fieldEffectAudioSource.Stop();
                exploded = true;
                boulderRoot.gameObject.SetActive(false);
                // The delay lets already-emitted particles play out. The reference is cleared at
                // once, so DestroyIfNoEffectsRemain removes this visualizer now, and later calls
                // skip the explosion.
                GameObject.Destroy(fieldEffect, fieldEffectDestroyDelay);
                fieldEffect = null;
            }

            DestroyIfNoEffectsRemain();
        }

        public void RemoveUnitEffectNow(Unit unit)
        {
            DestroyIfNoEffectsRemain();
        }

        public void DestroyIfNoEffectsRemain()
        {
            if (fieldEffect == null) {
                GameObject.Destroy(gameObject);
            }
        }

        IEnumerator DropIn()
        {
            float boulderEndY = boulderRoot.localPosition.y;
            float boulderStartY = boulderEndY + dropInHeight;
            float boulderEndZ = boulderRoot.localPosition.z;
            // The drop starts dropInHeight above and dropInLength behind the resting local
            // position. With a rest of (0, 0, 0) and the default values, it starts at (0, 10, -5).
            float boulderStartZ = boulderEndZ - dropInLength;
            float dropDuration = boulderStats.impactDelay / 1000f;
            float dropProgress = 0.0f;
            while (dropProgress <= dropDuration) {
                dropProgress += Time.deltaTime;
                // On the last pass t is clamped to 1, even if dropProgress overshoots.
                float t = Mathf.Clamp01(dropProgress / dropDuration);
                float posY = Mathf.Lerp(boulderStartY, boulderEndY, dropInCurve.Evaluate(t));
                float posZ = Mathf.Lerp(boulderStartZ, boulderEndZ, dropInMoveCurve.Evaluate(t));
                boulderRoot.localPosition = new Vector3(0, posY, posZ);

                yield return null;
            }

            rotateComponent.enabled = true;
            floatComponent.enabled = true;
            // Snaps to the exact resting pose; x is set to 0 here as in every step of the loop.
            boulderRoot.localPosition = new Vector3(0, boulderEndY, boulderEndZ);

            if (impactEffectPrefab != null) {
                // Play explosion.
                GameObject impactInstance = GameObject.Instantiate(impactEffectPrefab,
                                                                    fieldEffectTransform.position,
                                                                    fieldEffectTransform.rotation) as GameObject;

                GameObject.Destroy(impactInstance, impactEffectLifetime);
            }

			// The impact sound plays only when a clip is set and the gameplay UI's inGameDisabler
			// is active in the hierarchy.
			if (impactAudioClip != null && GameMaster.instance != null && GameMaster.instance.pmc != null
			    && GameMaster.instance.pmc.gameplayUI != null && GameMaster.instance.pmc.gameplayUI.inGameDisabler.activeInHierarchy)
	        {
                AudioManager.instance.PlayCardAudio(impactAudioClip);
            }
            fieldEffectParticles.Play();
            fieldEffectAudioSource.Play();

            // Clearing falling hands movement over to Update.
            falling = false;
        }

        public void Update()
        {
            // Movement stops once moveProgress passes moveDuration; the boulder then stays in
            // place until removal.
            if (!falling && !exploded && fieldEffectTransform != null && moveProgress <= moveDuration) {

                rollingShakeCooldown -= Time.deltaTime;

                if (rollingShakeCooldown <= 0.0f) {
                    SiegeCameraControl.ShakeCameras(rollingCameraShake.x, rollingCameraShake.y, rollingCameraShake.z);
                    rollingShakeCooldown = rollingCameraShake.x;
                }

                moveProgress += Time.deltaTime;

                // Velocity per second, converted with ToVector3 and then scaled by the frame time.
                Vector3 v = (boulderStats.moveVector * boulderStats.speed).ToVector3();
                Vector3 displacement = v * Time.deltaTime;

                fieldEffectTransform.position += displacement;
            }

            // Stop spell if camera isn't visible.
            if (GameMaster.instance != null && GameMaster.instance.pmc != null 
                && GameMaster.instance.pmc.gameplayUI != null && !GameMaster.instance.pmc.gameplayUI.inGameDisabler.activeInHierarchy)
            {
                // Stopping the coroutines keeps DropIn from moving the boulder after removal. This
                // runs every frame while the disabler is inactive; after the first time,
                // fieldEffect is null and only the self-destroy repeats.
                StopAllCoroutines();
                RemoveFieldEffectNow();
            }
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }
}
