/*
 * Draws a healer unit's heal beams. Init clones the serialized healBeam line once per heal target
 * and hides the template. FireAttack binds the beam whose slot matches attackIndex to its target
 * and spawns a heal burst on that target. Update then stretches each active beam from the
 * template's position to the target every frame, until the target dies or the beam times out. All
 * beams share the looping healEffect, which DeactivateHealBeam stops once no beam is left active;
 * interrupts, running and death clear every beam.
 */
using System;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class HealerUnitVisualizer : UnitVisualizer
	{
		public LineRenderer healBeam;
		public Vector3 healBeamOffset;
		public ParticleSystem healEffect;
		public ParticleSystem healUnitEffect;

		HealerStat healerStat;

		/// <summary>
		/// One entry per heal target; attack indices below healTargetCount address these slots
		/// directly.
		/// </summary>
		HealBeam[] healBeams;

		public override void Init(Unit unit)
		{
			base.Init(unit);
			healerStat = unit.unitStatsModifier.unitStats.titanStat as HealerStat;
			// World-space positions with three points let Update place start, midpoint and end in
			// world coordinates; they are set before cloning so every clone inherits them.
			healBeam.useWorldSpace = true;
			healBeam.positionCount = 3;

			healBeams = new HealBeam[healerStat.healTargetCount];
			for (int i = 0; i < healBeams.Length; i++)
			{
				healBeams[i] = new HealBeam();
				healBeams[i].active = false;
				healBeams[i].line = GameObject.Instantiate(healBeam, healBeam.transform.position, healBeam.transform.rotation);
				healBeams[i].line.transform.parent = this.transform;
				healBeams[i].line.transform.localPosition = healBeam.transform.localPosition;
				healBeams[i].line.transform.localRotation = healBeam.transform.localRotation;
				healBeams[i].line.enabled = false;
				// Reading line.material gives each clone its own material instance, so a random
				// scroll offset between 0 and 3 keeps the beams from scrolling in step;
				// RunDeathSequence destroys these instances.
				if(healBeams[i].line.material.HasProperty("_ScrollTimeOffset"))
				{
					healBeams[i].line.material.SetFloat("_ScrollTimeOffset", UnityEngine.Random.Range(0f, 3f));
				}
				healBeams[i].targetUnit = null;
				healBeams[i].targetTransform = null;
			}
			// The template is hidden, but its transform still supplies each beam's start point in
			// Update.
			healBeam.gameObject.SetActive(false);
		}

		public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
			// The index equal to healTargetCount plays the windup, animation and audio of slot 1
			// and drops any beams still showing. Index 0 plays windup and audio 0 without an
			// animation, and other heal indices show nothing at start. If healTargetCount is 0,
			// index 0 takes the first branch.
			if(attackIndex == healerStat.healTargetCount)
			{
				ClearHealBeams();
				PlayWindupEffects(1, otherUnit);
				AnimateAttack(1, otherUnit);
				PlayAttackAudio(1);
			}
			else if(attackIndex == 0)
			{
				PlayWindupEffects(0, otherUnit);
				PlayAttackAudio(0);
			}
		}

		public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
		{
			if(otherUnit != null)
			{
				IUnityUnitVisualizer o = otherUnit as IUnityUnitVisualizer;
				if(o != null)
				{
					if (attackEffects != null && attackEffects.Length > attackIndex && attackEffects[attackIndex] != null)
					{
						attackEffects[attackIndex].targetTransform = o.effectParentTransform;
						attackEffects[attackIndex].targetRadius = o.unitRadius;
						attackEffects[attackIndex].Play();
					}

					// Only indices below healTargetCount own a beam; higher indices get only the
					// attack effect and the camera shake.
					if (attackIndex < healerStat.healTargetCount)
					{
						healBeams[attackIndex].active = true;
						healBeams[attackIndex].timeSinceActivation = 0;
						healBeams[attackIndex].targetUnit = (otherUnit as UnitVisualizer).unit;
						healBeams[attackIndex].targetTransform = o.effectParentTransform;
						healBeams[attackIndex].line.enabled = true;

						if (!healEffect.isPlaying)
						{
							healEffect.Play();
						}
						ParticleSystem unitHealEffect = GameObject.Instantiate(healUnitEffect, o.transform.position, o.transform.rotation);
						// Scales the burst with the target's radius, capped at 2.5: a radius of
						// 1.5 gives 2, and a radius of 3 would give 4 and is clamped to 2.5.
						unitHealEffect.transform.localScale = Vector3.one * Mathf.Min(2.5f, o.unitRadius / 0.75f);
						// The burst is parented after spawning so it follows the target, then
						// moved to the target's shake offset; it is destroyed once its main
						// duration has elapsed.
						unitHealEffect.transform.parent = o.transform;
						unitHealEffect.transform.localPosition = o.shakeTransform.localPosition;
						ParticleSystem.MainModule healEffectModule = unitHealEffect.main;
						GameObject.Destroy(unitHealEffect.gameObject, healEffectModule.duration);
					}
				}
			}

			if(attackCamShakes != null && attackCamShakes.Length > attackIndex)
			{
				// The shake runs only when the first component is positive; all three components
				// are passed through.
				if(attackCamShakes[attackIndex].x > 0)
				{
					SiegeCameraControl.ShakeCameras(attackCamShakes[attackIndex].x, attackCamShakes[attackIndex].y, attackCamShakes[attackIndex].z);
				}
			}
		}

		public override void AttackInterrupted(int attackIndex)
		{
			ClearHealBeams();
		}

		protected override void Update()
		{
			base.Update();
			if (!unit.Alive)
			{
				return;
			}
			// Buffer increased to mitigate the heal beam sometimes lingering for a split second too long
			float time = (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[0] / 1000f * 1.5f;
			for (int i = 0; i < healBeams.Length; i++)
			{
				if (healBeams[i].active)
				{
					healBeams[i].timeSinceActivation += Time.deltaTime;
					// A beam ends when its target dies or when it outlives that window; otherwise
					// its three points are refreshed.
					if (!healBeams[i].targetUnit.Alive || healBeams[i].timeSinceActivation > time)
					{
						DeactivateHealBeam(i);
					}
					else
					{
						healBeams[i].line.SetPosition(0, healBeam.transform.position);
						healBeams[i].line.SetPosition(2, healBeams[i].targetTransform.position);
						// The middle point is the average of the two ends, which keeps the line
						// straight.
						healBeams[i].line.SetPosition(1, (healBeams[i].line.GetPosition(0) + healBeams[i].line.GetPosition(2)) * .5f);
					}
				}
			}
		}

		public override void RunDeathSequence()
		{
			ClearHealBeams();
			for (int i = 0; i < healBeams.Length; i++)
			{
				// Frees the per-beam material instances that Init created by reading
				// line.material.
				GameObject.Destroy(healBeams[i].line.material);
			}
			StartCoroutine(SinkUnit());
		}

		public override void AnimateRun()
		{
			// Beams are cleared before running so none stays attached while the healer moves.
			ClearHealBeams();
			base.AnimateRun();
		}

		void ClearHealBeams()
		{
			for (int i = 0; i < healBeams.Length; i++)
			{
				DeactivateHealBeam(i);
			}
		}

		void DeactivateHealBeam(int index)
		{
			healBeams[index].active = false;
			healBeams[index].timeSinceActivation = 0;
			healBeams[index].line.enabled = false;
			healBeams[index].targetUnit = null;
			healBeams[index].targetTransform = null;

			//see if anyone else is healing, and stop the heal effect if not
			bool anyActive = true;
			// anyActive stays true only when no beam is still active; finding an active one sets
			// it false, and the shared healEffect keeps playing.
			for (int i = 0; i < healBeams.Length; i++)
			{
				if (healBeams[i].active)
				{
					anyActive = false;
					break;
				}
			}

			if (anyActive)
			{
				healEffect.Stop();
			}
		}
	}
}
