using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Dalvodor.Siege.Game
{
    public class CorruptedPoolUnitVisualizer : UnitVisualizer
    {
        public Transform poolRoot;
        public MeshRenderer poolMesh;
        public float poolBaseRadius;
        public ParticleSystem[] stopOnDeath;
        public AudioClip[] onWarriorSpawnAudioClips;

        public float poolFadeDuration = 1f;

        private int visibilityID;
        private Coroutine visibilityCoroutine;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            var sizeRatio = 1f;
            // The mesh scales relative to its authored radius: unitRadius 1.5 with poolBaseRadius
            // 0.5 gives a scale of 3. poolBaseRadius must be nonzero.
            sizeRatio = unitRadius / poolBaseRadius;
            poolRoot.localScale = Vector3.one * sizeRatio;

            visibilityID = Shader.PropertyToID("_DissolveAmt");
            
            StartFadePool(1f, poolFadeDuration, false);
        }


        /// <summary>
        /// Stops any running fade first so that two coroutines never write the dissolve value at
        /// once. For example, a death during the fade-in replaces it.
        /// </summary>
        private void StartFadePool(float endValue, float duration, bool destroy)
        {
            if(visibilityCoroutine != null)
            {
                StopCoroutine(visibilityCoroutine);
                visibilityCoroutine = null;
            }

            visibilityCoroutine = StartCoroutine(FadePool(endValue, duration, destroy));
        }

        public override void RunDeathSequence()
        {
            foreach (ParticleSystem ps in stopOnDeath)
            {
                ps.Stop();
            }

            StartFadePool(0f, poolFadeDuration, true);
        }

        private IEnumerator FadePool(float endValue, float duration, bool destroy)
        {
            var progress = 0f;
            // The start is inferred from the target: a fade to 1 starts at 0, and a fade to 0 (or
            // below) starts at 1.
            var startValue = endValue > 0f ? 0f : 1f;

            poolMesh.material.SetFloat(visibilityID, startValue);


            while (progress < duration)
            {
                progress += Time.deltaTime;
                // With a duration of 1 and progress 0.25, the value is a quarter of the way from
                // start to end. The clamp stops the last frame from overshooting.
                var transitionValue = Mathf.Lerp(startValue, endValue, Mathf.Clamp01(progress/duration));
                poolMesh.material.SetFloat(visibilityID, transitionValue);
                yield return null;
            }

            // Writes the end value exactly, which also covers a zero or negative duration where
            // the loop never runs.
            poolMesh.material.SetFloat(visibilityID, endValue);
            if (destroy)
            {
                // Accessing .material creates a per-renderer material instance, so that copy is
                // destroyed along with the object.
                Destroy(poolMesh.material);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Ignores the multiplier and only plays a random spawn clip.
        /// </summary>
        public override void HandleAttackSpeedChange(long multiplier)
        {
            var randomAudioClip = UnityEngine.Random.Range(0, onWarriorSpawnAudioClips.Length);
            // The length check guards the array access, because Random.Range(0, 0) still returns
            // index 0.
            if (onWarriorSpawnAudioClips.Length > 0 && null != onWarriorSpawnAudioClips[randomAudioClip])
            {
                AudioManager.instance.Play3DAudio(audioSource, onWarriorSpawnAudioClips[randomAudioClip]);
            }
        }


    }
}
