/*
 * This effect shakes the unit's shake transform while a petrify stun lasts. The shake size rises
 * along a curve from 0 to a maximum over the stun duration and then holds at the maximum. Init
 * reads the duration from the unit's Petrify stun effect and records the rest position, and it
 * turns shaking off when there is no transform to move. Update moves the transform every frame,
 * and RemoveEffect puts it back at rest and plays a sound.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class PetrifyUnitEffectVisualizer : UnitEffectVisualizer
    {
        public bool shakeUnit;
        public float maxShakeMagnitude;
        public AnimationCurve shakeCurve = AnimationCurve.Linear(0, 0, 1, 1);

        public AudioSource audioSource;
        private Transform shakeTransform;
        private float elapsedTime;
        private float shakeMagnitude;
        private Vector3 shakeStartPos;

        public AudioClip onRemoveAudioClip;

        private Coroutine shakeCoroutine;

        public float shakeDuration { get; set; }

        public override void Init(Unit unit)
        {
            base.Init(unit);

            // If several Petrify stuns exist, the last one sets the duration. If none exist,
            // shakeDuration keeps its value, and Update does not shake while that value is 0.
            foreach (var effect in unit.GetUnitEffects<StunEffect>())
            {
                if (effect.effectId == GameConstants.UnitEffectId.Petrify)
                {
                    var duration = effect.millisecondsTillEffectExpires;
                    // This converts milliseconds to seconds.
                    shakeDuration = duration / 1000f;
                }
            }

            if (unitV != null)
            {
                shakeTransform = unitV.shakeTransform;
            }

            if (shakeUnit && shakeTransform != null)
            {
                // This is the rest position that each shake offset starts from and that
                // RemoveEffect restores.
                shakeStartPos = shakeTransform.localPosition;
                elapsedTime = 0;
            }
            else
            {
                // Clearing the flag here lets Update and RemoveEffect skip the missing transform.
                shakeUnit = false;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (shakeUnit && shakeDuration > 0)
            {
                elapsedTime += Time.deltaTime;

                if (elapsedTime <= shakeDuration)
                {
                    // For example, with a linear curve, a maximum of 0.2 and half the duration
                    // elapsed, the magnitude is 0.1.
                    shakeMagnitude = Mathf.Lerp(0, maxShakeMagnitude, shakeCurve.Evaluate(elapsedTime / shakeDuration));
                }
                else
                {
                    // Past the stun duration the shake stays at full strength until RemoveEffect
                    // runs.
                    shakeMagnitude = maxShakeMagnitude;
                }

                if(shakeMagnitude > 0)
                {
                    // Each frame takes a fresh random offset from the rest position, so the
                    // offsets do not add up over time.
                    shakeTransform.localPosition = shakeStartPos + Random.insideUnitSphere * shakeMagnitude;
                }
            }
        }

        public override void RemoveEffect()
        {
            if (shakeUnit && shakeTransform != null)
            {
                // This undoes the last frame's offset.
                shakeTransform.localPosition = shakeStartPos;
            }
            AudioManager.instance.Play3DAudio(audioSource, onRemoveAudioClip);
            base.RemoveEffect();
        }
    }
}
