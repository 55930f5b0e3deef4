/*
 * Sets the animator's mode parameter to the attack index to pick the attack animation. Attack 1
 * also plays the stone spell clip when one is assigned, and then base handling runs.
 */
using UnityEngine;


namespace Dalvodor.Siege.Game
{
    public class GorgonUnitVisualizer : UnitVisualizer
    {
        public AudioClip stoneSpellClip;
        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            //switch up the attack anim
            modelAnimator.SetFloat(animModeHash, attackIndex);

            if(attackIndex == 1 && stoneSpellClip != null)
            {
                AudioManager.instance.Play3DAudio(audioSource, stoneSpellClip);
            }

            base.AttackStarted(attackIndex, otherUnit);
        }
    }
}
