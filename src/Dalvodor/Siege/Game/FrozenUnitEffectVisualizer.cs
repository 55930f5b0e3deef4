/*
 * Places an ice effect at the frozen unit's effect anchor with a random roll, then grows it from
 * zero to full size over iceScaleDuration. The effect stays hidden until the growth starts, and
 * again once the effect is removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class FrozenUnitEffectVisualizer : UnitEffectVisualizer
    {
        public Transform iceEffect;
        public float iceScaleDuration;

        public override void Init(Unit unit)
        {
            base.Init(unit);
            // Hidden first, so a unit without a Unity visual never shows the ice.
            iceEffect.gameObject.SetActive(false);
            var unitVisual = unit.unitVisualizer as IUnityUnitVisualizer;

            if (unitVisual != null)
            {
                iceEffect.transform.position = unitVisual.effectParentTransform.position;
                iceEffect.transform.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f));

                StartCoroutine(ScaleIce());
                
            }
            
        }

        public override void RemoveEffect()
        {
            // The ice is hidden before base removal runs.
            iceEffect.gameObject.SetActive(false);
            base.RemoveEffect();
        }

        private IEnumerator ScaleIce()
        {
            iceEffect.gameObject.SetActive(true);
            iceEffect.localScale = Vector3.zero;
            var progress = 0f;
            while (progress <= iceScaleDuration)
            {
                progress += Time.deltaTime;
                // With a duration of 0.5 and progress 0.25, the ice is at half scale. Vector3.Lerp
                // clamps the overshoot on the last frame.
                iceEffect.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, progress/ iceScaleDuration);
                yield return null;
            }
            iceEffect.transform.localScale = Vector3.one;
        }
    }
}
