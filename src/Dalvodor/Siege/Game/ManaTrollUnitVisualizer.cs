/*
 * Drives the mana troll's attack visuals and death. Init picks one team-specific punch mover,
 * punch impact and mana patch prefab from the inspector arrays and caches the troll stats.
 * AnimateAttack sets the animation speed, and for attacks 1 and 2 it sets a flag that then blocks
 * outside speed changes. AttackStarted grows the storm particle radii over time for attack 1.
 * AttackHitTarget sends the jittering punch effect out for attack 0, spawns a timed mana patch for
 * attack 1 and plays a jingle for attack 2. Stat values arrive in thousandths and are divided by
 * 1000 before use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class ManaTrollUnitVisualizer : UnitVisualizer
	{
		public AnimationCurve punchEffectJitterCurve = AnimationCurve.Linear(0, 0, 1, 1);
		public AnimationCurve deathDissolveCurve = AnimationCurve.Linear(0, 0, 1, 1);

		public Transform[] punchEffectMovers;
		public Transform[] punchEffectImpacts;
		public float punchEffectMoveDuration;
		public float punchEffectJitterSpeed;
		public float punchEffectJitterMagnitude;
		public ParticleDurationModifier[] stormDurationModifiers;
		public ParticleSystem[] stormRadiusParticles;

		/// <summary>
		/// Index into the per-team arrays. Only material indices 0 and 1 change it; any other value
		/// leaves it as it was, which is 0 on a new object. Every inspector array needs an entry at
		/// each index that can be chosen.
		/// </summary>
		private int teamIndex;

		/// <summary>
		/// World point the punch effect travels to. It is set in AttackHitTarget just before
		/// MovePunchEffect starts.
		/// </summary>
		private Vector3 punchEffectMoveDestination;
		/// <summary>
		/// Handle of the running punch move. It is kept so a new punch can stop the previous one,
		/// leaving only one coroutine moving the shared mover.
		/// </summary>
		private Coroutine punchEffectMoveCoroutine;
		private Transform punchEffectMoveTransform;
		private ParticleSystem punchEffectMovePS;
		private Transform punchEffectImpactTransform;
		private ParticleSystem punchEffectImpactPS;

		public ParticleSystem[] manaPatchPrefabs;
		private ParticleSystem manaPatchPrefab;
		private ManaTrollStat manaTrollStat;

		/// <summary>
		/// True while attack 1 or 2 runs at a fixed speed of 1. AnimateAttack resets it at every
		/// attack.
		/// </summary>
		private bool specialMoveActive;

		public override void Init(Unit unit)
		{
			base.Init(unit);

			switch (GameCoordinator.instance.teamMaterialIndex[pIndex])
			{
				case 0:
					teamIndex = 0;
					break;
				case 1:
					teamIndex = 1;
					break;
				default:
					break;
			}

			punchEffectMoveTransform = punchEffectMovers[teamIndex];
			punchEffectMovePS = punchEffectMovers[teamIndex].GetComponent<ParticleSystem>();
			punchEffectImpactTransform = punchEffectImpacts[teamIndex];
			punchEffectImpactPS = punchEffectImpacts[teamIndex].GetComponent<ParticleSystem>();

			manaPatchPrefab = manaPatchPrefabs[teamIndex];
			manaTrollStat = unit.unitStatsModifier.unitStats.titanStat as ManaTrollStat;
		}

		public override void SetAttackSpeed(float newAttackSpeed)
		{
			// Outside calls are ignored during the special move, so its animation keeps speed 1.
			if (!specialMoveActive)
			{
				base.SetAttackSpeed(newAttackSpeed);
			}
		}

		public override void AnimateAttack(int attackIndex, IUnitVisualizer otherUnit)
		{
			// Cleared first so the SetAttackSpeed calls below are not blocked by the previous
			// attack's flag.
			specialMoveActive = false;
			switch(attackIndex)
			{
				case 0:
					SetAttackSpeed(attackSpeedMultiplier);
					break;
				case 1:
				case 2:
					// This call comes before the flag is set; otherwise the override would discard
					// it.
					SetAttackSpeed(1f);
					specialMoveActive = true;
					break;

				case 3:
					
					break;

				default:
					break;
			}



			base.AnimateAttack(attackIndex, otherUnit);
		}

		public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
			switch (attackIndex)
			{
				case 0:

					break;
				case 1:
					// Storm duration in seconds. The particle durations and the radius growth both
					// use this same span.
					float radiusExpandTime = (unit.unitStatsModifier.unitStats.titanStat as ManaTrollStat).stormDamageDuration / 1000f;
					for (int n = 0; n < stormDurationModifiers.Length; n++)
					{
						stormDurationModifiers[n].SetParticleDuration(radiusExpandTime, false);
					}

					StartCoroutine(ExpandStorm(radiusExpandTime));

					break;
				case 2:

					break;

				default:
					break;
			}

			base.AttackStarted(attackIndex, otherUnit);
		}

		private IEnumerator ExpandStorm(float expandDuration)
		{
			float stormStartRadius = (unit.unitStatsModifier.unitStats.titanStat as ManaTrollStat).stormStartRadius / 1000f;
			float radiusPerTick= (unit.unitStatsModifier.unitStats.titanStat as ManaTrollStat).stormRadiusPerTick / 1000f;

			// Only whole ticks count. A 3 s storm with 0.5 s ticks gives 6 ticks, so a start
			// radius of 2 growing 0.25 per tick ends at 3.5. A partial last tick adds nothing.
			int tickCount = Mathf.FloorToInt(expandDuration / ((unit.unitStatsModifier.unitStats.titanStat as ManaTrollStat).stormTickDuration / 1000f));
			float endRadius = stormStartRadius + (radiusPerTick * tickCount);
			
			SetStormParticleRadius(stormStartRadius);
			float progress = 0;
			// The radius is lerped each frame, with t clamped so the last frame cannot overshoot.
			// After the loop the radius is set to endRadius once more.
			while(progress <= expandDuration)
			{
				progress += Time.deltaTime;
				float t = Mathf.Clamp01(progress / expandDuration);

				SetStormParticleRadius(Mathf.Lerp(stormStartRadius, endRadius, t));
				yield return null;
			}

			SetStormParticleRadius(endRadius);
		}

		private void SetStormParticleRadius(float radius)
		{
			for (int n = 0; n < stormRadiusParticles.Length; n++)
			{
				// Each particle system's shape gets the same radius.
				var sm = stormRadiusParticles[n].shape;
				sm.radius = radius;
			}
		}

		private IEnumerator MovePunchEffect(IUnitVisualizer otherUnit)
		{
			// Snaps the mover back to its parent's origin so each punch starts from the troll,
			// even if the previous punch was cut off midway.
			punchEffectMoveTransform.localPosition = Vector3.zero;

			Vector3 startPos = punchEffectMoveTransform.position;

			punchEffectMovePS.Play();

			IUnityUnitVisualizer targetUnit = otherUnit as IUnityUnitVisualizer;

			// Random offset into the noise field, so consecutive punches wobble differently.
			float randomStart = UnityEngine.Random.Range(-1000f, 1000f);

			float progress = 0;
			Vector3 moveDirection = (punchEffectMoveDestination - startPos).normalized;
			// Crossing with world up gives a horizontal direction perpendicular to the path. The
			// jitter moves along this axis.
			moveDirection = Vector3.Cross(moveDirection, Vector3.up);


			while (progress <= punchEffectMoveDuration)
			{
				progress += Time.deltaTime;
				float t = Mathf.Clamp01(progress / punchEffectMoveDuration);

				float damper = punchEffectJitterCurve.Evaluate(t);
				float alpha = randomStart + punchEffectJitterSpeed * t;

				// Perlin noise, about 0 to 1, is mapped to about -1 to 1. It is then scaled by the
				// magnitude and by the curve-driven damper for this point of the move.
				float x = Mathf.PerlinNoise(0f, alpha) * 2 - 1;
				x *= punchEffectJitterMagnitude * damper;

				Vector3 offset = moveDirection * x;

				punchEffectMoveTransform.position = Vector3.Lerp(startPos, punchEffectMoveDestination, t) + offset;

				yield return null;
			}


			punchEffectMovePS.Stop();

			if (targetUnit != null)
			{
				punchEffectImpactTransform.position = targetUnit.transform.position;
				// Steps from the target's centre back toward the troll by the target's radius plus
				// 0.15, so the impact shows on the near side of the target.
				punchEffectImpactTransform.position += Vector3.Normalize(transform.position - targetUnit.transform.position) * (targetUnit.unitRadius + 0.15f); ;
			}
			else
			{
				// Without a Unity visualizer target, the impact plays where the mover stopped.
				punchEffectImpactTransform.position = punchEffectMoveTransform.position;
			}

			punchEffectImpactPS.Play();
		}

		public override void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
		{
			base.AttackHitTarget(attackIndex, otherUnit);

			switch (attackIndex)
			{
				case 0:
					// Line length is in thousandths; for example, 6000 puts the destination 6
					// units ahead of the troll.
					float stormRange = (unit.unitStatsModifier.damageStat as LineMultiDamageStatModifier).lineLength;
					punchEffectMoveDestination = transform.position + (transform.forward * (stormRange / 1000f));
					// Stops a punch still in flight so two coroutines never drive the same mover.
					if (punchEffectMoveCoroutine != null)
					{
						StopCoroutine(punchEffectMoveCoroutine);
						punchEffectMoveCoroutine = null;
					}

					punchEffectMoveCoroutine = StartCoroutine(MovePunchEffect(otherUnit));

					break;
				case 1:
					if (otherUnit == null)
						break;

					IUnityUnitVisualizer unitViz = otherUnit as IUnityUnitVisualizer;
					if (unitViz != null)
					{
						if (manaPatchPrefab != null)
						{
							// The patch spawns at the target's shake transform, using both its
							// position and rotation.
							var manaParticle = Instantiate(manaPatchPrefab, unitViz.shakeTransform.position, unitViz.shakeTransform.rotation);

							var particleChildren = manaParticle.GetComponentsInChildren<ParticleLifetimeModifier>();

							// Every child lifetime modifier gets the patch duration in seconds,
							// and every child shape gets the patch radius converted from
							// thousandths.
							float particleDuration = manaTrollStat.manaPatchDuration / 1000f;

							for (int n = 0; n < particleChildren.Length; n++)
							{
								particleChildren[n].SetParticleLifetime(particleDuration, true);
								var shape = particleChildren[n].GetComponent<ParticleSystem>().shape;
								shape.radius = manaTrollStat.manaPatchRadius / 1000f;
							}

							manaParticle.Play();

							var main = manaParticle.main;


							// The patch lives for its duration plus the system's own main
							// duration; for example, 5000 ms and 2 s give 7 s.
							Destroy(manaParticle.gameObject, particleDuration + main.duration);
						}
					}

					break;
				case 2:
					if (this.onAttackAudioClips.Length > 3)//finish up jingle is 4th sound
						if (null != this.onAttackAudioClips[3])
						{
							AudioManager.instance.Play3DAudio(this.audioSource, this.onAttackAudioClips[3]);
						}

					break;

				default:
					break;
			}
		}

		public override void RunDeathSequence()
		{
			StartCoroutine(DeathSequence());
		}

		private IEnumerator DeathSequence()
		{
			float deathSequenceProgress = 0f;
			// Fades _DissolveAmount from 1 to 0 over sinkDelay, shaped by deathDissolveCurve.
			while (deathSequenceProgress <= sinkDelay)
			{
				deathSequenceProgress += Time.deltaTime;
				float t = deathDissolveCurve.Evaluate(deathSequenceProgress / sinkDelay);
				teamRenderer.material.SetFloat("_DissolveAmount", Mathf.Lerp(1f, 0f, t));
				yield return null;
			}

			HideUnit();
			// keep the sfx playing, but destroy the object
			AudioCleanUp audioCleanup = this.GetComponent<AudioCleanUp>();
			// Destruction is delayed only when the AudioCleanUp component asks for it and a death
			// clip and sink transform exist. The delay is the clip length minus sinkDuration and
			// never goes below 0; for example, a 4 s clip with sinkDuration 1 waits 3 s.
			if (null != audioCleanup && audioCleanup.shouldIgnoreDestruction && onDeathAudioClips.Length > 0 && null != this.sinkTransform)
			{
				this.sinkTransform.gameObject.SetActive(false);
				float delay = Mathf.Max(this.onDeathAudioClips[0].length - this.sinkDuration, 0f);
				// The renderer's material is destroyed only when it differs from baseMaterial, so
				// the shared base material is left alone.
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
	}
}
