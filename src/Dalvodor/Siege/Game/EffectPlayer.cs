/*
 * Starts and stops a set of assigned effects together: particle systems, texture scrollers, trail
 * emitters and targeted line renderers. Play runs them at once or after startDelay through a
 * coroutine. Stop first cancels that pending start with StopAllCoroutines, then stops each group,
 * and null arrays are skipped. Line renderers are handed targetTransform and targetRadius before
 * playing, and a line is played only when a target is set or the line already has
 * useFixedEndPoint.
 */
using UnityEngine;
using System.Collections;

namespace Dalvodor.Siege.Game
{
	public class EffectPlayer : MonoBehaviour
	{
		public bool playOnStart = false;
		public float startDelay = 0;

		public ParticleSystem[] particleSystems;
		public ScrollTexture[] textureScrollers;
		public TrailEmitter[] trailEmitters;
		public TargetedLineRenderer[] targetedLineRenderers;

		public Transform targetTransform;
		public float targetRadius = 0;

		// Use this for initialization
		void Start()
		{
			if (playOnStart)
			{
				Play();
			}
		}

		public void Play()
		{
			if (startDelay > 0)
			{
				StartCoroutine(StartAfterDelay());
			}
			else
			{
				StartEffects();
			}
		}

		IEnumerator StartAfterDelay()
		{
			yield return new WaitForSeconds(startDelay);
			StartEffects();
		}

		void StartEffects()
		{
			if (particleSystems != null && particleSystems.Length > 0)
			{
				for (var idx = 0; idx < particleSystems.Length; idx++)
				{
					particleSystems[idx].Play();
				}
			}

			if (textureScrollers != null && textureScrollers.Length > 0)
			{
				for (var idx = 0; idx < textureScrollers.Length; idx++)
				{
					textureScrollers[idx].Play();
				}
			}

			if (trailEmitters != null && trailEmitters.Length > 0)
			{
				for (var idx = 0; idx < trailEmitters.Length; idx++)
				{
					trailEmitters[idx].Play();
				}
			}

			if (targetedLineRenderers != null && targetedLineRenderers.Length > 0)
			{
				for (var idx = 0; idx < targetedLineRenderers.Length; idx++)
				{
					if (targetTransform != null)
					{
						targetedLineRenderers[idx].target = targetTransform;
						// targetRadius becomes the line's endPointOffset, so the line ends that
						// far short of the target, on the side facing the line's start.
						targetedLineRenderers[idx].endPointOffset = targetRadius;
					}
					// Without a target and without a fixed end point the line is skipped, since it
					// would only reach a short way along its own forward.
					if (targetTransform != null || targetedLineRenderers[idx].useFixedEndPoint)
					{
						targetedLineRenderers[idx].Play();
					}
				}
			}
		}

		public void Stop()
		{
			StopAllCoroutines();

			if (particleSystems != null && particleSystems.Length > 0)
			{
				for (var idx = 0; idx < particleSystems.Length; idx++)
				{
					particleSystems[idx].Stop();
				}
			}

			if (textureScrollers != null && textureScrollers.Length > 0)
			{
				for (var idx = 0; idx < textureScrollers.Length; idx++)
				{
					textureScrollers[idx].Stop();
				}
			}

			if (trailEmitters != null && trailEmitters.Length > 0)
			{
				for (var idx = 0; idx < trailEmitters.Length; idx++)
				{
					trailEmitters[idx].Stop();
				}
			}

			// Lines are stopped under the same conditions in which they were
			// started.
			if (targetedLineRenderers != null && targetedLineRenderers.Length > 0)
			{
				for (var idx = 0; idx < targetedLineRenderers.Length; idx++)
				{
					if (targetTransform != null || targetedLineRenderers[idx].useFixedEndPoint)
					{
						targetedLineRenderers[idx].Stop();
					}
				}
			}
		}
	}
}
