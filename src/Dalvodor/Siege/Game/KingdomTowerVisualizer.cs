/*
 * Drives what players see and hear from a kingdom tower: team-coloured effects, attack sounds, a
 * hit flash and a one-time destruction sequence. Initialize must run first. It stores the player
 * index that DisplayDeath later uses to pick debris, and it resolves the colour that FlashColor
 * applies. FlashColor and its ResetFlashColor coroutine share the flashMeshes array: the first
 * writes the team colour, and the second writes black after a delay.
 */
using Dalvodor.Lockstep.Math;
using System;
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class KingdomTowerVisualizer : MonoBehaviour
    {
        public Transform projectileLaunchTransform;
        public Transform projectileTargetTransform;

        public GameObject redTowerEffect;
        public GameObject blueTowerEffect;

        public Transform destructionRed;
        public Transform destructionBlue;

        public Animation anim;
        public float animSpeed = 0.3f;


        public ParticleSystem[] playOnDestroy;
        public GameObject[] disableOnDestroy;
        public Rigidbody[] physicsObjects;

        public Transform explosionCenter;
        public float explosionForce;
        public float explosionRadius;

        public MeshRenderer[] flashMeshes;

        public AudioSource audioSource;
        public AudioClip[] attackClips;
        public AudioClip deathClip;

        /// <summary>
        /// Set by Initialize and used by DisplayDeath to index
        /// GameCoordinator.instance.teamMaterialIndex when it chooses debris.
        /// </summary>
        int playerIndex;
        Color flashColor;
        bool hasDied;

        public void Initialize(int playerIndex)
        {
            this.playerIndex = playerIndex;

            if (redTowerEffect != null)
            {
                redTowerEffect.SetActive(0 == GameCoordinator.instance.teamMaterialIndex[playerIndex]);
            }

            if (blueTowerEffect)
            {
                blueTowerEffect.SetActive(1 == GameCoordinator.instance.teamMaterialIndex[playerIndex]);
            }

            // Team material 0 maps to colour slot 0, and any other value maps to slot 1, so 1 and
            // 2 both give 1.
            int damageIndex = GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? 0 : 1;

            // Since we used a list in kingdoms, we get the prefab from the 'factory' monobehavior
            var visualizerFactory = GameCoordinator.instance.unitVisualizerFactory.GetComponent<UnitVisualizerFactory>();
            // The first factory component found supplies the colour. If neither factory is
            // present, the flash colour is black, the same value ResetFlashColor writes.
            if (visualizerFactory != null)
            {
                flashColor = visualizerFactory.towerFlashColor[damageIndex];
                return;
            }

            var resourceLoadingFactory = GameCoordinator.instance.unitVisualizerFactory.GetComponent<ResourceLoadingUnitVisualizerFactory>();
            if (resourceLoadingFactory != null)
            {
                flashColor = resourceLoadingFactory.damageColor[damageIndex];
                return;
            }

            flashColor = Color.black;
        }

        public void DisplayDeath()
        {
            if (hasDied == false)
            {
                hasDied = true;

                if (anim != null)
                {
                    anim.Play("Destroy");
                    // The speed is set on the clip state after Play starts it, so at the default
                    // 0.3 the Destroy clip runs at under a third of normal speed.
                    anim["Destroy"].speed = animSpeed;
                }

                // Team material 1 picks blue debris, and every other value, including 0, picks
                // red.
                var prefab = GameCoordinator.instance.teamMaterialIndex[playerIndex] == 1 ? destructionBlue : destructionRed;
                var debris = Instantiate(prefab, transform.position, transform.rotation);
                debris.parent = transform;

                foreach (var particle in playOnDestroy)
                {
                    particle.Play();
                }

                foreach (var go in disableOnDestroy)
                {
                    go.SetActive(false);
                }

                foreach (var rigidbody in physicsObjects)
                {
                    // Kinematic bodies ignore forces, so each body is made dynamic and affected by
                    // gravity before the explosion impulse from explosionCenter is applied.
                    rigidbody.isKinematic = false;
                    rigidbody.detectCollisions = true;
                    rigidbody.useGravity = true;
                    rigidbody.AddExplosionForce(explosionForce, explosionCenter.position, explosionRadius);
                }

                if (audioSource != null && this.deathClip != null)
                {
                    AudioManager.instance.Play3DAudio(audioSource, this.deathClip);
                }
            }
        }

        public void DisplayAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            if (audioSource != null && attackClips.Length > 0)
            {
                // The int overload of Random.Range excludes its upper bound, so with 3 clips the
                // index is 0, 1 or 2.
                var clipIndex = UnityEngine.Random.Range(0, attackClips.Length);

                AudioManager.instance.Play3DAudio(audioSource, attackClips[clipIndex]);
            }
        }

        public Vector3 GetProjectileOffset(int damageIndex)
        {
            // Returns the launch point relative to its own parent, not a world position.
            return projectileLaunchTransform.localPosition;
        }

        public Vector3 GetProjectileTargetOffset()
        {
            // This is the world-space vector from the tower's pivot to the target point; a target
            // at (2, 5, 10) and a tower at (2, 0, 8) give (0, 5, 2).
            return projectileTargetTransform.position - transform.position;
        }

        public void FlashColor(float resetDelay = 0.25f)
        {
            for (int i = 0; i < flashMeshes.Length; i++)
            {
                // Renderer.material gives each renderer its own material instance, so the flash
                // affects only this tower's meshes.
                flashMeshes [i].material.SetColor ("_FlashColor", flashColor);
            }
            
            // Each call schedules its own reset, so when flashes overlap, the first pending reset
            // turns every mesh black.
            StartCoroutine(ResetFlashColor(resetDelay));
        }
        
        IEnumerator ResetFlashColor(float delay) 
        {
            yield return new WaitForSeconds(delay);

            for (int i = 0; i < flashMeshes.Length; i++)
            {
                flashMeshes[i].material.SetColor("_FlashColor", Color.black);
            }
        }
    }
}
