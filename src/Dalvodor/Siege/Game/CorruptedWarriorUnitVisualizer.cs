/*
 * Visualizes corrupted warriors, with a special lifecycle for unit id 32 (the corrupted zombie).
 * SetAnimationMode(1) plays a death pose, swaps in the zombie team material and starts a corrupt
 * effect. SetAnimationMode(2) schedules AnimateResurrect. AnimateResurrect swaps the visible
 * renderer to zombieMesh, grows the model from startScale to 1 and fades desaturation to 0. On
 * death, a unit that entered the zombie state sinks, and any other unit is destroyed at once.
 * Units with id 32 skip the spawn effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Dalvodor.Siege.Game
{
    public class CorruptedWarriorUnitVisualizer : UnitVisualizer
    {
        public float resurrectAnimDuration;
        public ParticleSystem resurrectEffectPrefab;
        public ParticleSystem corruptEffectPrefab;

        public Renderer zombieMesh;
        public Material[] zombieMaterials;
        public AudioClip resurrectClip;

        public float startScale = 1f;

        /// <summary>
        /// Animator and shader property IDs resolved once in Init and reused each frame.
        /// </summary>
        public int animResurrectHash { get; set; }
        public int animResurrectSpeedHash { get; set; }
        public int desaturateHash { get; set; }

        /// <summary>
        /// Set only when unit 32 enters mode 1. It decides whether death sinks the unit or destroys
        /// it immediately.
        /// </summary>
        private bool isZombie = false;
        private ParticleSystem corruptEffect;

        public override void Init(Unit unit)
        {
            if(unit.unitStatsModifier.unitStats.unitId == 32) //Corrupted Zombie
            {
                canPlaySpawnEffect = false;
            }
            base.Init(unit);
            animResurrectHash = Animator.StringToHash("Resurrect");
            animResurrectSpeedHash = Animator.StringToHash("ResurrectSpeed");
            desaturateHash = Shader.PropertyToID("_Desaturate");
            // The model starts at startScale; the resurrection grows it back to 1.
            sinkTransform.localScale = Vector3.one * startScale;
        }

        public override void AnimateDeath()
        {
            // Resets the mode parameter before the base death animation, undoing the value of 1
            // set for the zombie pose.
            modelAnimator.SetFloat(animModeHash, 0f);
            base.AnimateDeath();
        }

        public override void RunDeathSequence()
        {

            if(isZombie)
            {
                StartCoroutine(SinkUnit());
            }
            else
            {
                // .material returns a per-renderer instance once it has been accessed, so only
                // that instance is destroyed, never the shared baseMaterial.
                if(teamRenderer.material != baseMaterial)
                {
                    Destroy(teamRenderer.material);
                }
                Destroy(gameObject);
            }
        }

        public override void SetAnimationMode(int mode)
        {
            if (mode == 1 && unit.unitStatsModifier.unitStats.unitId == 32) //Entering
            {
                isZombie = true;
                // A random yaw of up to 45 degrees either way is applied only when the death
                // animation plays slower than normal.
                if (deathAnimMultiplier < 0.99f)
                {
                    transform.Rotate(0f, UnityEngine.Random.Range(-45f, 45f), 0f);
                }

                modelAnimator.SetFloat(animModeHash, 1f);
                // Clears pending idle, run and attack triggers so that the death trigger is the
                // one the animator acts on. It plays at deathAnimMultiplier speed.
                modelAnimator.ResetTrigger(animIdleHash);
                modelAnimator.ResetTrigger(animRunHash);
                modelAnimator.ResetTrigger(animAttackHash);
                modelAnimator.speed = deathAnimMultiplier;
                modelAnimator.SetTrigger(animDeathHash);

                // TeamSide indexes zombieMaterials, so the array needs an entry for each side.
                teamRenderer.sharedMaterial = zombieMaterials[TeamSide];
                PlayCorruptEffect();
            }

            if(mode == 2 && unit.unitStatsModifier.unitStats.unitId == 32) //Acting
            {
                // The delay is the remaining entering time minus the full entering duration. For
                // example, with 2000 ms and 2500 ms remaining, the delay is 0.5 s. The resurrect
                // speed is resurrectAnimDuration divided by 2 s, so a 1 s clip plays at 0.5.
                // enterPlayfieldMilliseconds must be nonzero.
                var enteringDuration = unit.unitStatsModifier.unitStats.lifeStat.enterPlayfieldMilliseconds / 1000f;
                var enteringTimeRemaining = unit.enteringPlayMillisecondsRemaining / 1000f;
                var actingDelay = enteringTimeRemaining - enteringDuration;

                var newSpeed = resurrectAnimDuration/ enteringDuration;
                // Restores normal animator speed after the slowed death pose; the resurrect clip's
                // pace comes from its own speed parameter.
                modelAnimator.speed = 1f;
                modelAnimator.SetFloat(animResurrectSpeedHash, newSpeed);

                StartCoroutine(AnimateResurrect(actingDelay));
            }
        }

        private IEnumerator AnimateResurrect(float delay)
        {
            yield return new WaitForSeconds(delay);
            StopCorruptEffect();
            PlayResurrectEffect();
            
            modelAnimator.SetTrigger(animResurrectHash);
            AudioManager.instance.Play3DAudio(audioSource, resurrectClip);
            // Hides the original renderer, shows zombieMesh with the same material, and repoints
            // teamRenderer. Later desaturation and death cleanup then act on zombieMesh.
            teamRenderer.gameObject.SetActive(false);
            zombieMesh.gameObject.SetActive(true);
            zombieMesh.sharedMaterial = teamRenderer.sharedMaterial;
            teamRenderer = zombieMesh;

            var startDesaturate = 0f;
            // Reading .material makes a per-renderer copy, so changes to desaturation do not touch
            // the shared zombie material. A shader without the property starts at 0 and is
            // skipped.
            if(teamRenderer.material.HasProperty(desaturateHash))
            {
                startDesaturate = teamRenderer.material.GetFloat(desaturateHash);
            }
            var progress = 0f;

            while (progress <= resurrectAnimDuration)
            {
                progress += Time.deltaTime;
                // t can pass 1 on the last frame, but Mathf.Lerp clamps it, and the scale is
                // snapped to 1 after the loop.
                var t = progress / resurrectAnimDuration;
                sinkTransform.localScale = Vector3.one * Mathf.Lerp(startScale, 1f, t);
                if (teamRenderer.material.HasProperty(desaturateHash))
                {
                    teamRenderer.material.SetFloat(desaturateHash, Mathf.Lerp(startDesaturate, 0f, t));
                }
                yield return null;
            }
            sinkTransform.localScale = Vector3.one;
        }

        private void PlayCorruptEffect()
        {
            if(corruptEffectPrefab != null)
            {
                corruptEffect = Instantiate(corruptEffectPrefab, transform.position, transform.rotation);
                corruptEffect.transform.parent = transform;
                corruptEffect.Play();
            }
        }

        private void StopCorruptEffect()
        {
            if(corruptEffect != null)
            {
                corruptEffect.Stop();
                var main = corruptEffect.main;
                // The stopped effect is destroyed after one main duration, which lets particles
                // already emitted fade.
                Destroy(corruptEffect.gameObject, main.duration);
            }
        }

        private void PlayResurrectEffect()
        {
            if(resurrectEffectPrefab != null)
            {
                
                var fx = Instantiate(resurrectEffectPrefab, transform.position, transform.rotation);
                fx.transform.parent = transform;
                fx.Play();
                var main = fx.main;
                // The one-shot effect destroys itself after its main duration.
                Destroy(fx.gameObject, main.duration);

            }
        }
    }
}
