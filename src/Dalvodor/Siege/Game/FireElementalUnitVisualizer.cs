/*
 * Visualizes a fire elemental with fireballs orbiting a rotator. Fireballs are clones of a hidden
 * template, spaced evenly around Y. Attack 0 pulls the fireballs inward and moves the rotator to
 * the projectile launch point. Attack 1 is a level-up: it pulls them into the body, then adds one
 * fireball. After Init, an attack or a level-up, ResetFireballs cancels every running fireball
 * coroutine and starts FireballsReset, which pushes the fireballs back out to fireballRoot. Team
 * material index 0 selects the red effects and 1 the blue ones. Death stops everything and
 * dissolves the body before the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class FireElementalUnitVisualizer : UnitVisualizer
    {
        public Transform fireballRoot;
        public Transform fireballRotator;

        public FireElementalFireballVisualizer fireballTemplate;

        public ParticleSystem bodyEffectRed;
        public ParticleSystem bodyEffectBlue;

        public ParticleSystem levelUpEffectRed;
        public ParticleSystem levelUpEffectBlue;

        public ParticleSystem eruptEffectRed;
        public ParticleSystem eruptEffectBlue;

        public AudioClip powerUpClip;

        public float fireballOffset = 1.8f;

        public float fireballLevelUpDurationIn = 1f;
        public AnimationCurve fireballLevelUpIn = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        public float fireballLevelUpDurationOut = 1f;
        public AnimationCurve fireballLevelUpOut = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        public float fireballAttackDuration = 1f;
        public AnimationCurve fireballAttackIn = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        public AnimationCurve deathDissolveCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        /// <summary>
        /// One entry per fireball. It gains one on each level-up and is not trimmed here.
        /// </summary>
        private List<FireElementalFireballVisualizer> fireballs = new List<FireElementalFireballVisualizer>();
        /// <summary>
        /// Handles kept so that ResetFireballs and DeathSequence can stop whichever animation is
        /// running. They are not cleared after stopping.
        /// </summary>
        private Coroutine levelUpCoroutine;
        private Coroutine attackCoroutine;
        private Coroutine resetCoroutine;
        private int currentLevel = 0;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            // Material index 0 plays the red body effect and 1 the blue one; any other index plays
            // none.
            switch(GameCoordinator.instance.teamMaterialIndex[pIndex])
            {
                case 0:
                    bodyEffectRed.Play();
                    break;
                case 1:
                    bodyEffectBlue.Play();
                    break;

            }
            // Without a template, Init returns before any fireball exists. The fireball coroutines
            // repeat this check.
            if(fireballTemplate == null)
            {
                Debug.LogError("Fire elemental missing fireball template");
                return;
            }

            // The template is hidden so it never shows as an extra fireball; AddFireball shows it
            // only while cloning.
            fireballTemplate.gameObject.SetActive(false);
            currentLevel = 1;
            AddFireball();
            ResetFireballs();
        }

        public override void AnimateAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            base.AnimateAttack(attackIndex, otherUnit);
            // Index 0 animates the fireballs toward the launch point. Index 1 plays the team
            // level-up effect and grows the fireball count. Other indexes only run the base
            // behaviour.
            switch(attackIndex)
            {
                case 0:
                    attackCoroutine = StartCoroutine(FireballsAttack());
                    break;
                case 1:

                    switch (GameCoordinator.instance.teamMaterialIndex[pIndex])
                    {
                        case 0:
                            levelUpEffectRed.Play();
                            break;
                        case 1:
                            levelUpEffectBlue.Play();
                            break;
                    }

                    levelUpCoroutine = StartCoroutine(FireballsLevelUp());
                    break;
            }
        }

        public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            // Index 0 needs nothing at fire time because the fireball motion began in
            // AnimateAttack. Index 1 plays the team erupt effect.
            switch(attackIndex)
            {
                case 0:

                    break;
                case 1:
                    switch (GameCoordinator.instance.teamMaterialIndex[pIndex])
                    {
                        case 0:
                            eruptEffectRed.Play();
                            break;
                        case 1:
                            eruptEffectBlue.Play();
                            break;
                    }

                    break;
            }
        }

        private void AddFireball()
        {
            // The template is activated so the clone is created active, then hidden again at the
            // end.
            fireballTemplate.gameObject.SetActive(true);
            var newFireball = Instantiate(fireballTemplate, fireballRotator.position, fireballRotator.rotation);
            
            newFireball.transform.parent = fireballRotator;

            fireballs.Add(newFireball);

            for(int i = 0; i < fireballs.Count; i++)
            {
                // Re-spaces every fireball evenly. With 3 fireballs the angles are 0, 120 and 240
                // degrees.
                fireballs[i].transform.localRotation = Quaternion.Euler(0f, (float)i / (float)fireballs.Count * 360f, 0f);
            }

            fireballTemplate.gameObject.SetActive(false);
        }

        private IEnumerator FireballsLevelUp()
        {
            if (fireballTemplate == null)
            {
                Debug.LogError("Fire elemental missing fireball template");
                yield break;
            }

            currentLevel++;

            // The duration is divided by the attack speed multiplier: 1 s at a multiplier of 2
            // takes 0.5 s.
            var levelUpDurationIN = fireballLevelUpDurationIn * (1f/attackSpeedMultiplier);
            var levelUpProgressIN = 0f;

            while(levelUpProgressIN <= levelUpDurationIN)
            {
                levelUpProgressIN += Time.deltaTime;
                var t = fireballLevelUpIn.Evaluate(Mathf.Clamp01(levelUpProgressIN / levelUpDurationIN));

                for(int i = 0; i < fireballs.Count; i++)
                {
                    // Each fireball slides along local Z from fireballOffset to 0 while the
                    // rotator moves from the root to the body centre.
                    fireballs[i].fireballTrans.localPosition = new Vector3(0f, 0f, Mathf.Lerp(fireballOffset, 0f, t));
                }

                fireballRotator.position = Vector3.Lerp(fireballRoot.position, transform.position, t);

                yield return null;
            }
            // Snaps to the body centre whatever value the curve ends on.
            fireballRotator.position = transform.position;

            for(int i = 0; i < fireballs.Count; i++)
            {
                // Stops the main effects of the existing fireballs; FireballsReset restarts them
                // on every fireball, including the new one.
                fireballs[i].mainEffect.Stop();
            }
            AddFireball();
            ResetFireballs();
            AudioManager.instance.Play3DAudio(audioSource, powerUpClip);
        }

        private IEnumerator FireballsAttack()
        {
            if (fireballTemplate == null)
            {
                Debug.LogError("Fire elemental missing fireball template");
                yield break;
            }

            // Same speed scaling as the level-up, with fireballAttackDuration as the base.
            var moveDuration = fireballAttackDuration * (1f / attackSpeedMultiplier);
            var moveProgress = 0f;

            while (moveProgress <= moveDuration)
            {
                moveProgress += Time.deltaTime;
                var t = fireballAttackIn.Evaluate(Mathf.Clamp01(moveProgress / moveDuration));

                for (int i = 0; i < fireballs.Count; i++)
                {
                    fireballs[i].fireballTrans.localPosition = new Vector3(0f, 0f, Mathf.Lerp(fireballOffset, 0f, t));
                }

                // Unlike the level-up, the rotator heads for the projectile launch transform
                // rather than the body centre.
                fireballRotator.position = Vector3.Lerp(fireballRoot.position, projectileLaunchTransform.position, t);

                yield return null;
            }

            ResetFireballs();
        }

        /// <summary>
        /// Stops all three fireball coroutines so that only the reset moves the fireballs
        /// afterwards, then starts a fresh reset.
        /// </summary>
        private void ResetFireballs()
        {
            if (attackCoroutine != null)
            {
                StopCoroutine(attackCoroutine);
            }
            if (levelUpCoroutine != null)
            {
                StopCoroutine(levelUpCoroutine);
            }
            if(resetCoroutine != null)
            {
                StopCoroutine(resetCoroutine);
            }
            resetCoroutine = StartCoroutine(FireballsReset());
        }

        private IEnumerator FireballsReset()
        {
            

            for (int i = 0; i < fireballs.Count; i++)
            {
                // Zeroes each fireball object relative to the rotator, separately from the inner
                // fireballTrans that the loops slide along Z.
                fireballs[i].transform.localPosition = Vector3.zero;
                fireballs[i].mainEffect.Play();
            }
            fireballRotator.position = transform.position;

            
            var levelUpDurationOUT = fireballLevelUpDurationOut * (1f / attackSpeedMultiplier);
            var levelUpProgressOUT = 0f;

            while (levelUpProgressOUT <= levelUpDurationOUT)
            {
                levelUpProgressOUT += Time.deltaTime;
                var t = fireballLevelUpOut.Evaluate(Mathf.Clamp01(levelUpProgressOUT / levelUpDurationOUT));

                for (int i = 0; i < fireballs.Count; i++)
                {
                    // The reverse of the pull-in: fireballs move out from 0 to fireballOffset, and
                    // the rotator goes from the body to fireballRoot.
                    fireballs[i].fireballTrans.localPosition = new Vector3(0f, 0f, Mathf.Lerp(0f, fireballOffset, t));
                }

                fireballRotator.position = Vector3.Lerp(transform.position, fireballRoot.position, t);

                yield return null;
            }
            fireballRotator.position = fireballRoot.position;

            for (int i = 0; i < fireballs.Count; i++)
            {
                // Every fireball plays its level-up effect at the end of each reset, including
                // after Init and after plain attacks.
                fireballs[i].levelUpEffect.Play();
            }
            
        }

        public override void RunDeathSequence()
        {
            // Runs as a coroutine so the dissolve can play out over several frames.
            StartCoroutine(DeathSequence());
        }

        private IEnumerator DeathSequence()
        {
            if (attackCoroutine != null)
            {
                StopCoroutine(attackCoroutine);
            }
            if (levelUpCoroutine != null)
            {
                StopCoroutine(levelUpCoroutine);
            }
            if (resetCoroutine != null)
            {
                StopCoroutine(resetCoroutine);
            }

            //stop all particle effects
            bodyEffectBlue.Stop();
            // Both body effects are stopped whichever team colour was playing.
            bodyEffectRed.Stop();

            for(int i = 0; i < fireballs.Count; i++)
            {
                fireballs[i].mainEffect.Stop();
                fireballs[i].levelUpEffect.Stop();
                fireballs[i].gameObject.SetActive(false);
            }

            // Moves the body onto the Effects sorting layer while it dissolves.
            teamRenderer.sortingLayerName = "Effects";

            var deathSequenceProgress = 0f;
            while (deathSequenceProgress <= sinkDelay)
            {
                deathSequenceProgress += Time.deltaTime;
                // Over sinkDelay seconds, _DissolveAmount goes from 1 to 0 as the curve moves from
                // 0 to 1. Mathf.Lerp clamps t if the curve overshoots.
                var t = deathDissolveCurve.Evaluate(deathSequenceProgress / sinkDelay);
                teamRenderer.material.SetFloat("_DissolveAmount", Mathf.Lerp(1f, 0f, t));
                yield return null;
            }


            var audioCleanup = GetComponent<AudioCleanUp>();
            // When an AudioCleanUp component asks to keep the object and death clips exist, the
            // model is hidden and destruction waits for the part of the first clip longer than
            // sinkDuration. A 2.5 s clip with sinkDuration 1 waits 1.5 s; a shorter clip waits 0.
            if (audioCleanup != null && audioCleanup.shouldIgnoreDestruction && onDeathAudioClips.Length > 0 && sinkTransform != null)
            {
                sinkTransform.gameObject.SetActive(false);
                var extraTime = Mathf.Max(onDeathAudioClips[0].length - sinkDuration, 0f);
                if (teamRenderer.material != baseMaterial)
                {
                    Destroy(teamRenderer.material, extraTime);
                }
                Destroy(gameObject, extraTime);
            }
            else
            {
                // Otherwise the material instance, if it is not the shared baseMaterial, and the
                // object are destroyed at once.
                if (teamRenderer.material != baseMaterial)
                {
                    Destroy(teamRenderer.material);
                }
                Destroy(gameObject);
            }


        }
    }
}
