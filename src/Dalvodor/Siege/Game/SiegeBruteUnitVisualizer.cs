/*
 * Handles a siege brute's detached wrecking balls and its sinking death. Init unparents the balls
 * so that they move independently of the unit's hierarchy. After sinkDelay, the death coroutine
 * gathers chains and balls back under sinkTransform, freezes their physics, lowers sinkTransform
 * for sinkDuration seconds and then destroys the object.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SiegeBruteUnitVisualizer : UnitVisualizer
    {
        public Transform[] chains;
        public Transform[] wreckingBalls;

       

        public override void Init(Unit unit)
        {
            base.Init(unit);

            for (int i = 0; i < wreckingBalls.Length; ++i)
            {
                // A null parent leaves the balls at the scene root, where the unit's transform no
                // longer carries them.
                wreckingBalls[i].parent = null;
            }
        }

        public override void AnimateAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            base.AnimateAttack(attackIndex, otherUnit);

            switch(attackIndex)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
            }
        }

        
        public override void RunDeathSequence()
        {
            StartCoroutine(DeathSequence());
        }

        private IEnumerator DeathSequence()
        {
            yield return new WaitForSeconds(sinkDelay);

            // Ropes are switched off, and chains and balls are reattached to sinkTransform so they
            // sink with the body instead of staying behind.
            for (int i = 0; i < chains.Length; ++i)
            {
                chains[i].GetComponent<UltimateRope>().enabled = false;
                chains[i].parent = sinkTransform;
            }

            for (int i = 0; i < wreckingBalls.Length; ++i)
            {
                wreckingBalls[i].parent = sinkTransform;
            }

            Collider[] allColliders = GetComponentsInChildren<Collider>();
            foreach (Collider col in allColliders)
            {
                col.enabled = false;
            }

            // Kinematic bodies without gravity follow their parent's movement instead of
            // simulating, so the sink carries them along.
            Rigidbody[] allRigidBodies = GetComponentsInChildren<Rigidbody>();
            foreach (Rigidbody rb in allRigidBodies)
            {
                rb.useGravity = false;
                rb.isKinematic = true;
            }

            float sinkDelta = 0.0f;
            while (sinkDelta < sinkDuration)
            {
                sinkDelta += Time.deltaTime;

                // Moves down sinkSpeed units per second; for example, a speed of 0.5 over a 2 s
                // duration sinks about 1 unit.
                sinkTransform.position -= Vector3.up * sinkSpeed * Time.deltaTime;
                yield return null;
            }

            AudioCleanUp audioCleanup = GetComponent<AudioCleanUp>();
            // Either hides the body and waits out the rest of the first death clip before
            // destroying, or destroys at once.
            if (audioCleanup != null && audioCleanup.shouldIgnoreDestruction && onDeathAudioClips.Length > 0)
            {
                sinkTransform.gameObject.SetActive(false);
                float timeLeftInClip = Mathf.Max(onDeathAudioClips[0].length - sinkDuration, 0.0f);
                if (teamRenderer.material != baseMaterial)
                {
                    Destroy(teamRenderer.material, timeLeftInClip);
                }
                Destroy(gameObject, timeLeftInClip);
            }
            else
            {
                if (teamRenderer.material != baseMaterial)
                {
                    Destroy(teamRenderer.material);
                }

                Destroy(gameObject);
            }
        }
    }
}
