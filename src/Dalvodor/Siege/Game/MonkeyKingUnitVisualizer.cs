/*
 * Drives the monkey king's animator parameters, particles, audio and death exit. Init caches
 * animator hashes, stats, movement and attack. AnimateAttack maps indices 0 to 6 to base, taunt,
 * heal, leap, push and spin animations, while AttackHitTarget uses its own indices 0 to 8 for hit
 * effects. Those hit effects include tractor beams, whose LineRenderers LateUpdate keeps aimed at
 * this unit while it also scales the staff during stretchStaff. ResetAttackVisuals clears
 * triggers, spin state and effects on interrupt, on the death animation and on the death sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class MonkeyKingUnitVisualizer : UnitVisualizer
	{
		public Transform staffRoot;
		public float maxStaffScale;

		public EffectPlayer lineSlashEffect;
		public ParticleSystem lineHitEffect;
		public Vector3 lineHitCamShake;

		public ParticleSystem healEffect;
		public ParticleSystem pullEffect;
		public ParticleSystem pullDamageEffect;
		public ParticleSystem pullTitanEffectPrefab;
		public Vector3 pullDamageCamShake;
		public ParticleSystem spinEffect;
		public ParticleSystem spinHitTitanPrefab;
		public ParticleSystem staffSpinEffect;
		public Transform staffSpinParent;

		public ParticleSystem cloudEffect;
		public Transform cloudRoot;
		public Transform cloudParent;

		public AnimationCurve deathExitCurve;

		/// <summary>
		/// Number of taunt or heal animation variants. A random integer from 0 to count minus 1 is
		/// sent to the animator, and a count of 0 always sends 0.
		/// </summary>
		public int tauntVariationCount = 0;
		public int healVariationCount = 0;

		public AudioClip[] tauntClips;
		public AudioClip healClip;
		public AudioClip lineAttackClip;
		public AudioClip pushAttackClip;
		public AudioClip spinAttackClip;

		private int tauntVariationHash;
		private int jumpTauntHash;
		private int jumpMoveSpeedHash;
		private int isHealingHash;
		private int healVariationHash;
		private int jumpAttackHash;
		private int staffStretchHash;
		private int pushAttackHash;
		private int spinHash;

		private MonkeyKingStat monkeyKingStat;
		private MonkeyKingAttack monkeyKingAttack;
		private WalkMovement unitWalkMovement;
		/// <summary>
		/// LineRenderers from spawned tractor effects. LateUpdate moves their end points and drops
		/// the ones already destroyed.
		/// </summary>
		private List<LineRenderer> tractorBeams = new List<LineRenderer>();

		public bool stretchStaff { get; set; }

		public override void Init(Unit unit)
		{
			base.Init(unit);

			monkeyKingStat = unit.unitStatsModifier.unitStats.titanStat as MonkeyKingStat;

			// Hashes are computed once, so later animator writes avoid string lookups.
			tauntVariationHash = Animator.StringToHash("TauntVariation");
			jumpTauntHash = Animator.StringToHash("JumpTaunt");
			jumpMoveSpeedHash = Animator.StringToHash("JumpMoveSpeed");
			isHealingHash = Animator.StringToHash("isHealing");
			healVariationHash = Animator.StringToHash("HealVariation");
			jumpAttackHash = Animator.StringToHash("JumpAttack");
			staffStretchHash = Animator.StringToHash("StaffStretch");
			pushAttackHash = Animator.StringToHash("PushAttack");
			spinHash = Animator.StringToHash("Spin");
			unitWalkMovement = unit.unitMovement as WalkMovement;
			monkeyKingAttack = unit.unitAttack as MonkeyKingAttack;

			stretchStaff = false;

			// Moves the staff spin particles under staffSpinParent, at its origin.
			staffSpinEffect.transform.parent = staffSpinParent;
			staffSpinEffect.transform.localPosition = Vector3.zero;
		}

		public override void AnimateAttack(int attackIndex, IUnitVisualizer otherUnit)
		{
			// Every attack first stops the cloud effect and hands it back to this transform.
			StopCloudEffect();

			switch (attackIndex)
			{
				case 0:
					base.AnimateAttack(0, otherUnit);
					break;

				case 1:
					base.AnimateAttack(1, otherUnit);
					break;

				case 2:
					// taunt
					if (unitWalkMovement != null)
					{
						// jumpSpeedMultiplier is in thousandths, so 1500 gives 1.5. It is applied
						// only when the movement is a WalkMovement.
						moveSpeedMultiplier = (float)monkeyKingAttack.jumpSpeedMultiplier / 1000f;
						modelAnimator.SetFloat(jumpMoveSpeedHash, moveSpeedMultiplier);
					}
					modelAnimator.SetFloat(tauntVariationHash, (float)UnityEngine.Random.Range(0, tauntVariationCount));
					modelAnimator.SetBool(isHealingHash, false);
					// Taunt and heal share the JumpTaunt trigger. They differ only in isHealing,
					// false here and true in the heal case, and in their variation parameter.
					modelAnimator.SetTrigger(jumpTauntHash);

					if (tauntClips.Length > 0)
					{
						AudioManager.instance.Play3DAudio(audioSource, tauntClips[UnityEngine.Random.Range(0, tauntClips.Length)]);
					}
					break;

				case 3:
					// heal
					if (unitWalkMovement != null)
					{
						moveSpeedMultiplier = (float)monkeyKingAttack.jumpSpeedMultiplier / 1000f;
						modelAnimator.SetFloat(jumpMoveSpeedHash, moveSpeedMultiplier);
					}
					modelAnimator.SetFloat(healVariationHash, (float)UnityEngine.Random.Range(0, healVariationCount));
					modelAnimator.SetBool(isHealingHash, true);
					modelAnimator.SetTrigger(jumpTauntHash);

					AudioManager.instance.Play3DAudio(audioSource, healClip);
					break;

				case 4:
					// leap
					if (unitWalkMovement != null)
					{
						moveSpeedMultiplier = (float)monkeyKingAttack.jumpSpeedMultiplier / 1000f;
						modelAnimator.SetFloat(jumpMoveSpeedHash, moveSpeedMultiplier);
					}
					modelAnimator.SetTrigger(jumpAttackHash);

					AudioManager.instance.Play3DAudio(audioSource, lineAttackClip);
					break;

				case 5:
					//push
					modelAnimator.SetTrigger(pushAttackHash);
					pullEffect.Play();
					staffSpinEffect.Play();

					AudioManager.instance.Play3DAudio(audioSource, pushAttackClip);
					break;

				case 6:
					//spin
					modelAnimator.SetBool(spinHash, true);
					spinEffect.Play();
					staffSpinEffect.Play();

					AudioManager.instance.Play3DAudio(audioSource, spinAttackClip);
					break;

				default:
					break;
			}
		}

		public void PlaySlashEffect()
		{
			lineSlashEffect.Play();
		}

		/// <summary>
		/// Indices here differ from AnimateAttack. 4 shakes with lineHitCamShake, 5 shakes with
		/// pullDamageCamShake and stops the staff spin, 6 ends the spin, and 7 and 8 spawn
		/// per-target effects.
		/// </summary>
		public override void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
		{
			switch (attackIndex)
			{
				// line attack
				case 0:
					// Both the line hit and the spear hit use hit sound 0.
					FireAttack(0, otherUnit);
					PlayHitAudio(0);

					break;

				// spear attack
				case 1:
					FireAttack(1, otherUnit);
					PlayHitAudio(0);
					break;

				// taunt
				case 2:

					break;

				// heal
				case 3:
					healEffect.Play();
					break;

				// damage to knockback
				case 4:
					SiegeCameraControl.ShakeCameras(lineHitCamShake.x, lineHitCamShake.y, lineHitCamShake.z);
					lineHitEffect.Play();
					break;

				// damage knockback - stop animation
				case 5:
					SiegeCameraControl.ShakeCameras(pullDamageCamShake.x, pullDamageCamShake.y, pullDamageCamShake.z);
					pullDamageEffect.Play();
					staffSpinEffect.Stop();
					break;

				// spin - stop animation
				case 6:
					modelAnimator.SetBool(spinHash, false);
					spinEffect.Stop();
					staffSpinEffect.Stop();
					break;

				// push tractor beam
				case 7:
					if (otherUnit != null)
					{
						IUnityUnitVisualizer unitViz = otherUnit as IUnityUnitVisualizer;
						if (unitViz != null)
						{
							// Parented to the target so the beam moves with it, with its
							// LookAtTransform aimed at this unit.
							var tractorEffect = Instantiate(pullTitanEffectPrefab, unitViz.transform.position, unitViz.transform.rotation);
							tractorEffect.transform.parent = unitViz.transform;
							var l = tractorEffect.GetComponent<LookAtTransform>();
							if (l != null)
							{
								l.targetTransform = transform;
							}

							var line = tractorEffect.GetComponentInChildren<LineRenderer>();
							if (line != null)
							{
								tractorBeams.Add(line);
							}

							// The beam lasts pushMoveDuration, given in thousandths of a second.
							// Its LineRenderer stays in tractorBeams until LateUpdate sees it
							// destroyed.
							Destroy(tractorEffect.gameObject, monkeyKingStat.pushMoveDuration / 1000f);
						}
					}
					break;

				// hit during spin
				case 8:
					if (otherUnit != null)
					{
						IUnityUnitVisualizer unitViz = otherUnit as IUnityUnitVisualizer;
						if (unitViz != null)
						{
							var spinEffect = Instantiate(spinHitTitanPrefab);
							spinEffect.transform.position = unitViz.transform.position;
							spinEffect.transform.LookAt(transform.position);
							// Placed on the target and turned toward this unit. It is then pushed
							// forward by the target's radius and raised by a random 1 to 2.5
							// units.
							spinEffect.transform.position += spinEffect.transform.forward * unitViz.unitRadius;
							spinEffect.transform.position += Vector3.up * UnityEngine.Random.Range(1f, 2.5f);

							var main = spinEffect.main;

							Destroy(spinEffect.gameObject, main.duration);
						}
					}
					break;

				default:
					break;
			}
		}

		void LateUpdate()
		{
			if (unit.Alive && stretchStaff)
			{
                // The animator float StaffStretch, clamped to 0..1, scales the staff on x only.
                // With maxStaffScale 4, a value of 0.5 gives 2.5.
                float staffScale = Mathf.Lerp(1f, maxStaffScale, Mathf.Clamp01(modelAnimator.GetFloat(staffStretchHash)));
                staffRoot.localScale = new Vector3(staffScale, 1f, 1f);
			}
			else
			{
                // On every other frame, including after death, the scale returns to 1.
                staffRoot.localScale = Vector3.one;
			}

			if (tractorBeams.Count > 0)
			{
				for(int n = 0; n < tractorBeams.Count; n++)
				{
					if (tractorBeams[n] != null)
					{
						// Endpoint 1 goes to a point 3 units above this unit, expressed in the
						// beam's local space.
						Vector3 target = tractorBeams[n].transform.InverseTransformPoint(transform.position + (Vector3.up * 3f));
						tractorBeams[n].SetPosition(1, target);
					}
				}

				// Removing backwards keeps the indices not yet visited valid. Destroyed beams
				// compare equal to null through Unity's object check.
				for(int n = tractorBeams.Count-1; n >= 0; n--)
				{
					if (tractorBeams[n] == null)
					{
						tractorBeams.RemoveAt(n);
					}
				}
			}
		}

		/// <summary>
		/// Shared by AttackInterrupted, AnimateDeath and RunDeathSequence, so no stretch, trigger
		/// or spin effect keeps going after them.
		/// </summary>
		private void ResetAttackVisuals()
		{
			staffRoot.transform.localScale = Vector3.one;
			stretchStaff = false;

			modelAnimator.ResetTrigger(jumpTauntHash);
			modelAnimator.ResetTrigger(jumpAttackHash);
			modelAnimator.ResetTrigger(pushAttackHash);

			modelAnimator.SetBool(spinHash, false);

			spinEffect.Stop();
			staffSpinEffect.Stop();
			lineSlashEffect.Stop();
		}

		public override void AttackInterrupted(int attackIndex)
		{
			ResetAttackVisuals();
		}

		public override void AnimateDeath()
		{
			ResetAttackVisuals();
			base.AnimateDeath();
		}

		public override void RunDeathSequence()
		{
			ResetAttackVisuals();
			StartCoroutine(MoveOffScreen());
		}

		protected IEnumerator MoveOffScreen()
		{
			// Waits out the death animation: sinkDelay divided by deathAnimMultiplier.
			yield return new WaitForSeconds(this.sinkDelay / deathAnimMultiplier);

			if (teamRenderer != null)
			{
				teamRenderer.material.SetColor("_RimColor", new Color(0f, 0f, 0f, 0f));
			}
			float sinkDelta = 0f;
			// Without a sinkTransform, sinkDelta starts at sinkDuration, so the loop below is
			// skipped and the unit does not move.
			if (this.sinkTransform == null)
			{
				sinkDelta = this.sinkDuration;
			}

			Vector3 startPosition = this.transform.position;
			Vector3 targetPosition = startPosition;
			// x becomes an absolute position. Units left of x = 1 go to x = sinkSpeed, others to
			// -sinkSpeed; for example, x = 0 with sinkSpeed 30 ends at 30.
			targetPosition.x = this.transform.position.x < 1f ? this.sinkSpeed : -this.sinkSpeed;

			while (sinkDelta < this.sinkDuration)
			{
				sinkDelta += Time.deltaTime;
				float t = Mathf.Clamp01(sinkDelta / this.sinkDuration);

				this.transform.position = Vector3.Lerp(startPosition, targetPosition, deathExitCurve.Evaluate(t));
				yield return null;
			}

			// keep the sfx playing, but destroy the object
			AudioCleanUp audioCleanup = this.GetComponent<AudioCleanUp>();
			// Destruction is delayed by clip length minus sinkDuration, never below 0. This needs
			// the cleanup component to ask for it, a non-null first death clip, and a
			// sinkTransform that is a different object from this one, since that object is
			// deactivated.
			if (null != audioCleanup && audioCleanup.shouldIgnoreDestruction && this.onDeathAudioClips.Length > 0 &&
				null != this.onDeathAudioClips[0] && null != this.sinkTransform && this.sinkTransform != this.transform)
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

		public void StartCloudEffect()
		{
			// Attaches the cloud to cloudParent with zero local offset and rotation before playing
			// it.
			cloudRoot.parent = cloudParent;
			cloudRoot.localPosition = Vector3.zero;
			cloudRoot.localRotation = Quaternion.identity;
			cloudEffect.Play();
		}

		public void StopCloudEffect()
		{
			// Reparents the cloud to this unit; the Transform.parent setter keeps its world pose.
			cloudRoot.parent = transform;
			cloudEffect.Stop();
		}
	}
}
