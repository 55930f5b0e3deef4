/*
 * Drives a three-headed unit's visuals. UpdateHeadLivelyness compares each of the freeze and burn
 * head flags with its last known value. Only on a change does it start a coroutine that either
 * shrinks the head to 0.1 with a death effect or regrows it to full size over one second with a
 * regen trigger. The coroutines only write scale fields, and LateUpdate copies them onto the
 * shrink transforms after animation has run, so the Animator cannot override them. Breath effects
 * start only for a living head, and death shrinks the acid head and clears every pending trigger.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class HydraUnitVisualizer : UnitVisualizer, IHydraUnitVisualizer
	{
		public ParticleSystem iceEffect;
		public ParticleSystem fireEffect;

		public ParticleSystem freezeHeadDeathEffect;
		public ParticleSystem freezeHeadRegenEffect;
		public ParticleSystem burnHeadDeathEffect;
		public ParticleSystem burnHeadRegenEffect;
		public ParticleSystem acidHeadDeathEffect;

		public Transform freezeHeadShrinkTransform;
		public Transform burnHeadShrinkTransform;
		public Transform acidHeadShrinkTransform;

		int hashAttack0;
		int hashAttack1;
		int hashAttack2;
		int hashRegen0;
		int hashRegen2;

		protected override void Awake()
		{
			base.Awake();
			hashAttack0 = Animator.StringToHash("Attack0");
			hashAttack1 = Animator.StringToHash("Attack1");
			hashAttack2 = Animator.StringToHash("Attack2");
			hashRegen0 = Animator.StringToHash("Regen0");
			hashRegen2 = Animator.StringToHash("Regen2");
		}

		/// <summary>
		/// Heads start alive at full size, matching the flags that UpdateHeadLivelyness compares
		/// against.
		/// </summary>
		bool freezeHeadAlive = true;
		bool burnHeadAlive = true;
		float freezeHeadScale = 1.0f;
		float burnHeadScale = 1.0f;
		float acidHeadScale = 1.0f;

		public void UpdateHeadLivelyness(bool freezeHeadAlive, bool burnHeadAlive)
		{
			// Acting only on a change keeps repeated calls with the same state from restarting
			// coroutines.
			if (this.freezeHeadAlive != freezeHeadAlive)
			{
				this.freezeHeadAlive = freezeHeadAlive;
				if (freezeHeadAlive)
				{
					StartCoroutine(RegenerateFreezeHead());
				}
				else
				{
					StartCoroutine(KillFreezeHead());
				}
			}
			if (this.burnHeadAlive != burnHeadAlive)
			{
				this.burnHeadAlive = burnHeadAlive;
				if (burnHeadAlive)
				{
					StartCoroutine(RegenerateBurnHead());
				}
				else
				{
					StartCoroutine(KillBurnHead());
				}
			}
		}

		void LateUpdate()
		{
			freezeHeadShrinkTransform.localScale = Vector3.one * freezeHeadScale;
			burnHeadShrinkTransform.localScale = Vector3.one * burnHeadScale;
			acidHeadShrinkTransform.localScale = Vector3.one * acidHeadScale;
		}

		IEnumerator RegenerateFreezeHead()
		{
			freezeHeadDeathEffect.Stop();
			freezeHeadRegenEffect.Play();
			modelAnimator.SetTrigger(hashRegen0);
			float elapsedTime = 0.0f;
			while(elapsedTime < 1.0f)
			{
				elapsedTime += Time.deltaTime;
				// Lerp clamps its factor, so the scale grows from 0.1 at the start to 1 after one
				// second; at half a second it is 0.55.
				freezeHeadScale = Mathf.Lerp(.1f, 1, elapsedTime);
				yield return null;
			}
			// Pins the final scale, since the last frame's elapsed time can overshoot 1.
			freezeHeadScale = 1;
			freezeHeadRegenEffect.Stop();
		}

		IEnumerator KillFreezeHead()
		{
			freezeHeadDeathEffect.Play();
			// Shrinks at once; the one-second wait afterwards changes nothing.
			freezeHeadScale = 0.1f;
			yield return new WaitForSeconds(1f);
		}

		IEnumerator RegenerateBurnHead()
		{
			burnHeadDeathEffect.Stop();
			burnHeadRegenEffect.Play();
			modelAnimator.SetTrigger(hashRegen2);
			float elapsedTime = 0.0f;
			while (elapsedTime < 1.0f)
			{
				elapsedTime += Time.deltaTime;
				burnHeadScale = Mathf.Lerp(.1f, 1, elapsedTime);
				yield return null;
			}
			burnHeadScale = 1;
			burnHeadRegenEffect.Stop();
		}

		IEnumerator KillBurnHead()
		{
			burnHeadDeathEffect.Play();
			burnHeadScale = 0.1f;
			yield return new WaitForSeconds(1f);
		}

		public override void AnimateAttack(int attackIndex, IUnitVisualizer otherUnit)
		{
			if (modelAnimator != null)
			{
				modelAnimator.SetBool(animMovingHash, false);
			}
			playingIdle = false;
			playingRun = false;
			if (modelAnimator == null)
			{
				return;
			}
			// Attack indices map to triggers out of order: 0 fires Attack1, 1 fires Attack0 and 2
			// fires Attack2. Any other index only stops movement.
			switch (attackIndex)
			{
				case 0:
					modelAnimator.SetTrigger(hashAttack1);
					break;
				case 1:
					modelAnimator.SetTrigger(hashAttack0);
					break;
				case 2:
					modelAnimator.SetTrigger(hashAttack2);
					break;
				default: break;
			}
		}

		public void StartFireEffect()
		{
			// A dead burn head never starts fire, even when requested; stopping is unconditional.
			if (fireEffect != null && burnHeadAlive)
			{
				fireEffect.Play();
			}
		}

		public void StopFireEffect()
		{
			if(fireEffect != null)
			{
				fireEffect.Stop();
			}
		}

		public void StartIceEffect()
		{
			if (iceEffect != null && freezeHeadAlive)
			{
				iceEffect.Play();
			}
		}

		public void StopIceEffect()
		{
			if (iceEffect != null)
			{
				iceEffect.Stop();
			}
		}

		public override void RunDeathSequence()
		{
			// The acid head has no regen path and only shrinks when the whole unit dies.
			acidHeadScale = 0.1f;
			acidHeadDeathEffect.Play();
			base.RunDeathSequence();
		}

		public override void AnimateDeath()
		{
			if(modelAnimator != null)
			{
				// Clearing every trigger stops one set earlier from firing after the death
				// trigger, and resetting speed to 1 plays death at normal rate.
				modelAnimator.ResetTrigger(animIdleHash);
				modelAnimator.ResetTrigger(animRunHash);
				modelAnimator.ResetTrigger(hashAttack0);
				modelAnimator.ResetTrigger(hashAttack1);
				modelAnimator.ResetTrigger(hashAttack2);
				modelAnimator.ResetTrigger(hashRegen0);
				modelAnimator.ResetTrigger(hashRegen2);
				modelAnimator.speed = 1f;
				modelAnimator.SetTrigger(animDeathHash);
			}
		}

		public override void AttackInterrupted(int attackIndex)
		{
			StopFireEffect();
			StopIceEffect();
		}
	}
}
