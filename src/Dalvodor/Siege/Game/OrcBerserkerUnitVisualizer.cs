/*
 * This visualizer adds a two-state animation mode to the base unit visualizer. Mode 1 blends the
 * animator's mode float toward 1, starts the hand and berserk particles and plays a sound; any
 * other mode blends toward 0 and stops the particles. One tracked coroutine does the blend and
 * waits while base animations are paused. Attack index 1 fires a jump-attack trigger instead of
 * the base attack animation, and pause and death clear that trigger. Init creates the hand
 * effects, so it must run before SetAnimationMode.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class OrcBerserkerUnitVisualizer : UnitVisualizer
    {
        public float berserkTransitionDuration;

        /// <summary>
        /// Init picks one prefab by TeamSide, so there must be one for each side.
        /// </summary>
        public ParticleSystem[] handEffectPrefabs; //0-1 index
        public Transform[] handEffectTransforms;
        public Vector3 handEffectOffset;

        public ParticleSystem[] berserkEffects; //0-1 index

        public AudioClip berserkClip;
        
        /// <summary>
        /// This holds the running blend so the next mode change can stop it before starting its
        /// own.
        /// </summary>
        private Coroutine animModeTransition;
        private int jumpAttackHash;

        private ParticleSystem[] handEffects;

        // Called before Start and before unit is visualized.
        public override void Init(Unit unit)
        {
            base.Init(unit);

            jumpAttackHash = Animator.StringToHash("JumpAttack");

            // Init makes one particle instance per hand transform, so handEffectPrefabs only needs
            // entries per team side, not per hand.
            handEffects = new ParticleSystem[handEffectTransforms.Length];
            for (int i = 0; i < handEffectTransforms.Length; i++)
            {
                // Every hand gets the same prefab, chosen by the unit's team side.
                handEffects[i] = Instantiate(handEffectPrefabs[TeamSide]);

                var trans = handEffects[i].GetComponent<Transform>();
                trans.parent = handEffectTransforms[i];
                trans.localRotation = Quaternion.identity;
                // The parent is set first, so the offset and rotation apply in the hand's local
                // space.
                trans.localPosition = handEffectOffset;
            }
        }

        public override void SetAnimationMode(int mode)
        {
            if (mode == 1)
            {
                EnableBerserkMode();
            }
            else
            {
                DisableBerserkMode();
            }
        }

        private void EnableBerserkMode()
        {
            var currentValue = modelAnimator.GetFloat(animModeHash);

            if(animModeTransition != null)
            {
                StopCoroutine(animModeTransition);
            }

            // The duration scales with the distance left to 1; for example, a current value of
            // 0.25 and a transition of 2 s give 1.5 s.
            var duration = (1 - currentValue) * berserkTransitionDuration;

            if (animModeTransition != null)
            {
                StopCoroutine(animModeTransition);
                animModeTransition = null;
            }
            animModeTransition = StartCoroutine(RunTransition(1, duration));


            for (int i = 0; i < handEffects.Length; i++)
            {
                handEffects[i].Play();
            }

            berserkEffects[TeamSide].Play();

            AudioManager.instance.Play3DAudio(audioSource, berserkClip);
        }

        private void DisableBerserkMode()
        {
            var currentValue = modelAnimator.GetFloat(animModeHash);

            if (animModeTransition != null)
            {
                StopCoroutine(animModeTransition);
            }

            // The duration scales with the distance left to 0; for example, a current value of
            // 0.25 and a transition of 2 s give 0.5 s.
            var duration = currentValue * berserkTransitionDuration;

            if (animModeTransition != null)
            {
                StopCoroutine(animModeTransition);
                animModeTransition = null;
            }
            animModeTransition = StartCoroutine(RunTransition(0, duration));

            for (int i = 0; i < handEffects.Length; i++)
            {
                handEffects[i].Stop();
            }

            berserkEffects[TeamSide].Stop();
        }

        IEnumerator RunTransition(float endValue, float duration)
        {
            // The blend does not start until animPauseStack drops back to zero.
            while(animPauseStack > 0)
            {
                yield return null;
            }

            float progress = 0;
            // The blend starts from the opposite end value, 0 when heading to 1 and otherwise 1,
            // over the duration the caller passes.
            float startValue = endValue > 0 ? 0 : 1;
            while (progress < duration)
            {
                progress += Time.deltaTime;
                // Clamp01 keeps the last frame's overshoot of progress from pushing the value past
                // endValue.
                var className = Mathf.Lerp(startValue, endValue, Mathf.Clamp01(progress / duration));

                modelAnimator.SetFloat(animModeHash, className);

                yield return null;
            }

            // This writes the exact end value, also when duration is 0 and the loop never runs.
            modelAnimator.SetFloat(animModeHash, endValue);
        }

        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            PlayWindupEffects(attackIndex, otherUnit);

            // Index 1 is driven by the animator trigger; every other index uses the base attack
            // animation.
            if (attackIndex == 1)
            {
                modelAnimator.SetTrigger(jumpAttackHash);
            }
            else
            {
                AnimateAttack(attackIndex, otherUnit);
            }

            // Passing -1 asks for a random attack clip instead of the one for this index.
            PlayAttackAudio(randomizeAttackAudio ? -1 : attackIndex);
        }

        public override void PauseAnimation()
        {
            // This clears a pending jump trigger so it cannot fire once the animator resumes.
            modelAnimator.ResetTrigger(jumpAttackHash);
            base.PauseAnimation();
        }

        public override void AnimateDeath()
        {
            modelAnimator.ResetTrigger(jumpAttackHash);
            base.AnimateDeath();
        }
    }
}
