/*
 * Visualizes a unit whose attack 1 is a spin, while its other attacks use the base animation and
 * audio. On index 1, AttackStarted starts the spin effect, sets the Animator's Spinning bool and
 * plays a random clip from the unit's own audio group. FireAttack on index 1 ends the effect and
 * clears the bool, and AnimateDeath does the same so the spin never outlasts the unit. Init must
 * run first to resolve the hash and the audio group.
 */
using System;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class HuntressUnitVisualizer : UnitVisualizer
    {
        /// <summary>
        /// Static, so every instance shares it; each Init recomputes the same hash.
        /// </summary>
        public static int animSpinningHash { get; set; 
        }

        public AudioClip[] spinAttackClips;
        private AudioSourceGroup spinAudioGroup;

        public override void Init(Unit unit)
        {
            base.Init(unit);
           
            animSpinningHash = Animator.StringToHash("Spinning");
                       
            // A separate group for the spin clips, played by each clip's position in
            // spinAttackClips.
            spinAudioGroup = AudioManager.instance.AddToAudioGroup(this, unit.playerIndex, spinAttackClips);
        }

        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            if(attackIndex == 1)
            {
                if (attackEffects != null && attackEffects.Length > attackIndex && attackEffects[attackIndex] != null)
                {
                    // Checks the first particle system so that a spin started while one is still
                    // playing doesn't restart the effect.
                    if(!attackEffects[attackIndex].particleSystems[0].isPlaying)
                    {
                        attackEffects[attackIndex].Play();
                    }
                }                

                AnimateSpin();

                // Random.Range with ints excludes the upper bound, so clip is a valid index when
                // there are clips; with none it is 0, and the length check below skips playback.
                int clip = UnityEngine.Random.Range(0, spinAttackClips.Length);
                if (spinAudioGroup != null && spinAttackClips.Length > 0 && null != spinAttackClips[clip])
                    spinAudioGroup.PlaySound(this, clip);
            }
            else
            {
                AnimateAttack(attackIndex, otherUnit);
                // Passes -1 instead of the attack index when randomizeAttackAudio is set.
                PlayAttackAudio(randomizeAttackAudio ? -1 : attackIndex);
            }
        }

        public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            // Only the spin needs work at fire time; other indices do nothing here.
            if(attackIndex == 1)
            {
                if (attackEffects != null && attackEffects.Length > attackIndex && attackEffects[attackIndex] != null)
                {
                    attackEffects[attackIndex].Stop();
                }
                modelAnimator.SetBool(animSpinningHash, false);
						   
            }
        }

        private void AnimateSpin()
        {
            // A dead unit keeps Spinning unset.
            if (!unit.Alive)
            {
                return;
            }
            modelAnimator.SetBool(animSpinningHash, true);
        }

        public override void AnimateDeath()
        {
            if (attackEffects != null && attackEffects.Length > 1 && attackEffects[1] != null)
            {
                attackEffects[1].Stop();
            }
            modelAnimator.SetBool(animSpinningHash, false);
            base.AnimateDeath();
        }
    }
}
