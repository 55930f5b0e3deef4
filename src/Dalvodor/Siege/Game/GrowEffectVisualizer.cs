/*
 * Scales a unit's visual up by a factor given in thousandths and later scales it back and removes
 * the effect. Enlarging records the visual's starting scale, and shrinking uses it as the target.
 * StartEnlargeVisualizer must run before ShrinkVisualizer; otherwise the target is the default
 * zero vector. Both animations take secondsToEnlarge, and if the visual is missing, or becomes
 * null during an animation, the effect is removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class GrowEffectVisualizer : UnitEffectVisualizer, IGrowSpellVisualizer
    {
        public ParticleSystem[] playOnShrink;

        public float secondsToEnlarge = 1f;

        /// <summary>
        /// Captured when enlargement begins and used as the target of the shrink.
        /// </summary>
        private Vector3 initialScale;

        public void ShrinkVisualizer(Unit unit)
        {
            StartCoroutine(ShrinkVisualizer(initialScale, unit));
        }

        public void StartEnlargeVisualizer(int growFactor, Unit unit)
        {
            // The grow factor is in thousandths over 1: 500 gives 1.5, 0 gives 1 (no change), and
            // negative values shrink.
            StartCoroutine(EnlargeVisualizer((float)growFactor / 1000f + 1f, unit));
        }

        IEnumerator EnlargeVisualizer(float growFactor, Unit unit)
        {
            IUnityUnitVisualizer unitVisualization = unit.unitVisualizer as IUnityUnitVisualizer;

            if (unitVisualization == null)
            {
                RemoveEffect();
                yield break;
            }

            float timePassed = 0;
            initialScale = unitVisualization.transform.localScale;
            while (timePassed < secondsToEnlarge)
            {
                // Linear growth from 1 to the factor. With a factor of 1.5, halfway through gives
                // 1.25 times the initial scale.
                unitVisualization.transform.localScale = initialScale * ((growFactor - 1) * timePassed / secondsToEnlarge + 1);

                //will wait until the next update to continue
                yield return null;

                // Re-checked after every frame; if it is null, the effect is removed and scaling
                // stops.
                if (unitVisualization == null)
                {
                    RemoveEffect();
                    yield break;
                }

                timePassed += Time.deltaTime;
            }

            // Snaps to the exact target scale, since the loop ends before the last step reaches
            // it.
            unitVisualization.transform.localScale = initialScale * growFactor;
        }

        IEnumerator ShrinkVisualizer(Vector3 growTarget, Unit unit)
        {
            // The shrink particles start before any scaling, even when the visual turns out to be
            // missing.
            for(int i = 0; i < playOnShrink.Length;i++)
            {
                playOnShrink[i].Play();
            }

            IUnityUnitVisualizer unitVisualization = unit.unitVisualizer as IUnityUnitVisualizer;

            if (unitVisualization == null)
            {
                RemoveEffect();
                yield break;
            }


            if (unitVisualization != null)
            {
                float timePassed = 0;
                Vector3 growScale = unitVisualization.transform.localScale;

                while (timePassed < secondsToEnlarge)
                {
                    // Lerps from whatever scale the visual has now back to the recorded initial
                    // scale.
                    unitVisualization.transform.localScale = Vector3.Lerp(growScale, growTarget, timePassed / secondsToEnlarge);

                    //will wait until the next update to continue
                    yield return null;

                    if (unitVisualization == null)
                    {
                        RemoveEffect();
                        yield break;
                    }

                    timePassed += Time.deltaTime;
                }
                unitVisualization.transform.localScale = growTarget;

            }
            // The effect is removed only after the shrink has finished.
            RemoveEffect();

        }

    }
}
