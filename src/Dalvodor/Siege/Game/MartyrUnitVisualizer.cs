/*
 * Plays the martyr's attack particles, audio, camera shakes and death dissolve. For attack 2,
 * AnimateAttack starts the take-off effect and sets healMoveActive. That flag blocks outside speed
 * changes until the next AnimateAttack or a FireAttack with index 3. FireAttack plays one effect
 * per index. AttackStarted runs AnimateAttack and then PlayAttackAudio itself, and two animation
 * events reach PlayRingBellEffect and PlaySpearEffect through the event handler.
 */
using Dalvodor.Siege.Game;
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class MartyrUnitVisualizer : UnitVisualizer
	{
		public AnimationCurve deathDissolveCurve = AnimationCurve.Linear(0, 0, 1, 1);

		public ParticleSystem groundAttackEffect;
		public ParticleSystem towerAttackEffect;
		public ParticleSystem takeOffEffect;
		public ParticleSystem ringBellEffect;
		public ParticleSystem healEffect;
		public ParticleSystem radiusDamageEffect;
		public ParticleSystem spearEffect;

		/// <summary>
		/// Set during the heal move; while it is true, SetAttackSpeed ignores outside calls.
		/// </summary>
		private bool healMoveActive;

		public override void SetAttackSpeed(float newAttackSpeed)
		{
			if (!healMoveActive)
			{
				base.SetAttackSpeed(newAttackSpeed);
			}
		}

		public override void AnimateAttack(int attackIndex, IUnitVisualizer otherUnit)
		{
			healMoveActive = false;
			switch (attackIndex)
			{
				case 0:
					SetAttackSpeed(attackSpeedMultiplier);
					break;
				case 1:
					SetAttackSpeed(attackSpeedMultiplier);
					break;
				case 2:
					takeOffEffect.Play();
					// Runs before the flag is set; otherwise the override would drop it.
					SetAttackSpeed(1f);
					healMoveActive = true;
					break;

				case 3:

					break;

				default:
					break;
			}

			base.AnimateAttack(attackIndex, otherUnit);
		}

		public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
		{
			switch (attackIndex)
			{
				case 0:
					groundAttackEffect.Play();
					break;
				case 1:
					towerAttackEffect.Play();
					break;
				case 2:
					healEffect.Play();
					break;

				case 3:
                    			radiusDamageEffect.Play();
					// Index 3 ends the heal move, so later speed changes apply again.
					healMoveActive = false;
					break;

				default:
					break;
			}

			// Shakes only when a vector exists for this index and its x component is above 0. The
			// three components are passed to ShakeCameras in order.
			if (attackCamShakes != null && attackCamShakes.Length > attackIndex)
				if (attackCamShakes[attackIndex].x > 0)
				{
					SiegeCameraControl.ShakeCameras(attackCamShakes[attackIndex].x, attackCamShakes[attackIndex].y, attackCamShakes[attackIndex].z);
				}
		}

		public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
			// Starts the animation and the sound together, without calling the base AttackStarted.
			AnimateAttack(attackIndex, otherUnit);
			PlayAttackAudio(attackIndex);
		}

		public override void PlayAttackAudio(int ndx = -1)
		{
			switch (ndx)
			{
				case 2:
					// The heal sound and the air-attack sound play after fixed delays of 1.5 s and
					// 0.3 s, read from clips 2 and 3.
					StartCoroutine(PlayHealAudio());
					break;

				case 3:
					StartCoroutine(PlayAirAttackAudio());
					break;

				default:
					// Covers the default ndx of -1; a negative index plays no clip.
					if (ndx >= 0 && this.onAttackAudioClips.Length > ndx)
						if (null != this.onAttackAudioClips[ndx])
						{
							AudioManager.instance.Play3DAudio(this.audioSource, this.onAttackAudioClips[ndx]);
						}
					break;
			}
		}

		private IEnumerator PlayHealAudio()
		{
			yield return new WaitForSeconds(1.5f);

			AudioManager.instance.Play3DAudio(this.audioSource, this.onAttackAudioClips[2]);
		}

		private IEnumerator PlayAirAttackAudio()
		{
			yield return new WaitForSeconds(0.3f);

			AudioManager.instance.Play3DAudio(this.audioSource, this.onAttackAudioClips[3]);
		}

		public override void RunDeathSequence()
		{
			StartCoroutine(DeathSequence());
		}

		private IEnumerator DeathSequence()
		{
			float deathSequenceProgress = 0f;

			// Renderer.materials returns the per-renderer instances, so every material on a
			// multi-material renderer fades together.
			Material[] dissolveMaterials = teamRenderer.materials;
			while (deathSequenceProgress <= sinkDelay)
			{
				deathSequenceProgress += Time.deltaTime;
				float t = deathDissolveCurve.Evaluate(deathSequenceProgress / sinkDelay);
				for (int n = 0; n < dissolveMaterials.Length; n++)
				{
					dissolveMaterials[n].SetFloat("_DissolveAmount", Mathf.Lerp(1f, 0f, t));
				}
				yield return null;
			}

			// keep the sfx playing, but destroy the object
			AudioCleanUp audioCleanup = this.GetComponent<AudioCleanUp>();
			// The object outlives the dissolve by the death clip length minus sinkDuration, never
			// below 0. This happens only when the cleanup component, a death clip and a sink
			// transform are all present.
			if (null != audioCleanup && audioCleanup.shouldIgnoreDestruction && onDeathAudioClips.Length > 0 && null != this.sinkTransform)
			{
				this.sinkTransform.gameObject.SetActive(false);
				float delay = Mathf.Max(this.onDeathAudioClips[0].length - this.sinkDuration, 0f);
				if (teamRenderer.material != baseMaterial)
				{
					Destroy(teamRenderer.material, delay);
				}
				Destroy(this.gameObject, delay);
			}
			else
			{
				if (teamRenderer.material != baseMaterial)
				{
					Destroy(teamRenderer.material);
				}

				Destroy(this.gameObject);
			}
		}

		public void PlayRingBellEffect()
		{
			ringBellEffect.Play();
		}

		public void PlaySpearEffect()
		{
			spearEffect.Play();
		}
	}
}
