/*
 * Shows a mine that stays hidden except for brief reveals. For team side 0, or in offline mode,
 * spawning and damage reveal it for a set time. During a reveal the dissolve amount falls from 1
 * to 0 and the shadow fades to clear, then the mine is hidden again. SetAnimationMode arms it for
 * good: it stays visible, plays the team's triggered effect and repeats its triggered sound until
 * a celebration clears activated or death stops the loop. Offline, hiding moves the renderers to a
 * per-team minimap layer instead of disabling them.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class LandmineUnitVisualizer : UnitVisualizer
	{
		public ParticleSystem[] triggeredEffects;
		public AudioClip triggeredAudioClip;
		public float triggeredAudioLoopDuration;
		public MeshRenderer shadow;
		public float spawnShowTime;
		public float damageShowTime;

		/// <summary>
		/// Set by SetAnimationMode; once it is true, ShowUnit ignores reveals and the audio loop
		/// keeps running.
		/// </summary>
		private bool activated;
		private Coroutine showUnitCoroutine;
		private Coroutine triggeredAudioCoroutine;
		/// <summary>
		/// Static, and reassigned by each Init to the same property ID.
		/// </summary>
		public static int dissolveHash;
		/// <summary>
		/// The shadow's starting colour, restored after each reveal and on activation.
		/// </summary>
		private Color shadowColor;

        private ParticleSystem triggeredEffect;

		public override void Init(Unit unit)
		{
			base.Init(unit);
			dissolveHash = Shader.PropertyToID("_DissolveAmount");
			shadowColor = shadow.material.GetColor(colorHash);

            // triggeredEffects is indexed by TeamSide, so it needs an entry for each side.
            triggeredEffect = triggeredEffects[TeamSide];

			if (TeamSide == 0 || GameMaster.instance.offlineMode)
			{
				ShowUnit(spawnShowTime);
			}
		}

		public override void RunDeathSequence()
		{
			HideUnit();
            
            if (triggeredEffect != null)
            {
                triggeredEffect.Stop();
            }

			if (triggeredAudioCoroutine != null)
			{
				StopCoroutine(triggeredAudioCoroutine);
			}
			base.RunDeathSequence();
		}

		void ShowUnit(float showDuration)
		{
			if (activated)
			{
				return;
			}
			// A new reveal restarts the timer instead of stacking a second coroutine that could
			// hide the unit early.
			if (showUnitCoroutine != null)
			{
				StopCoroutine(showUnitCoroutine);
				showUnitCoroutine = null;
			}
			showUnitCoroutine = StartCoroutine(ShowUnitForDuration(showDuration));
		}

		IEnumerator ShowUnitForDuration(float showDuration)
		{
			UnhideUnit();
			float progress = 0;
			while(progress <= showDuration)
			{
				progress += Time.deltaTime;
				// t runs from 1 down to 0 across the reveal. With a 2 second duration, 0.5 seconds
				// in gives t = 0.75, so dissolve is 0.75 and the shadow is 75% of the way from
				// clear to its colour.
				float t = 1 - Mathf.Clamp01(progress / showDuration);
				teamRenderer.material.SetFloat(dissolveHash, t);
                shadow.material.SetColor(colorHash, Color.Lerp(Color.clear, shadowColor, t));
                yield return null;
			}
			// After hiding, dissolve and shadow go back to their full values, so the next reveal
			// or activation starts from them.
			HideUnit();
			teamRenderer.material.SetFloat(dissolveHash, 1);
			shadow.material.SetColor(colorHash, shadowColor);
		}

		public override void HideUnit()
		{
			// Offline, the mine stays rendered and only changes layer, so the per-team minimap
			// layer decides where it shows.
			if(GameMaster.instance.offlineMode)
			{
				if(TeamSide == 0)
				{
					teamRenderer.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer1");
					shadow.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer1");
				}
				else
				{
					teamRenderer.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer2");
					shadow.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer2");
				}
			}
			else
			{
				base.HideUnit();
				shadow.gameObject.SetActive(false);
			}
		}

		public override void UnhideUnit()
		{
			if(GameMaster.instance.offlineMode)
			{
				teamRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
				shadow.gameObject.layer = LayerMask.NameToLayer("Default");
			}
			else
			{
				base.UnhideUnit();
				shadow.gameObject.SetActive(true);
			}
		}

		public override void SetAnimationMode(int mode)
		{
			// mode is not read; any call activates the mine.
			UnhideUnit();

            if (triggeredEffect != null)
            {
                triggeredEffect.Play();
            }

            activated = true;
			triggeredAudioCoroutine = StartCoroutine(PlayTriggeredAudio(triggeredAudioLoopDuration));

			// Cancels a running reveal so it cannot hide the mine after activation.
			if (showUnitCoroutine != null)
			{
				StopCoroutine(showUnitCoroutine);
				showUnitCoroutine = null;
			}

			teamRenderer.material.SetFloat(dissolveHash, 1);
			shadow.material.SetColor(colorHash, shadowColor);

		}

		IEnumerator PlayTriggeredAudio(float loopDuration)
		{
			// Checked only after each wait, so clearing activated ends the loop at its next
			// iteration.
			while (activated)
			{
				AudioManager.instance.Play3DAudio(audioSource, triggeredAudioClip);
				yield return new WaitForSeconds(loopDuration);
			}
		}

		public override void HandleDamage()
		{
			// Uses the same reveal rule as spawning, with damageShowTime as the duration.
			if(TeamSide == 0 || GameMaster.instance.offlineMode)
			{
				ShowUnit(damageShowTime);
			}
		}

		public override void PlayCelebration(bool winner)
		{
			base.PlayCelebration(winner);
			activated = false;

            if (triggeredEffect != null)
            {
                triggeredEffect.Stop();
            }
		}
	}
}
