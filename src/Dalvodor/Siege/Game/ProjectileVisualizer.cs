/*
 * This is a pooled visual for one projectile. ProjectileLaunched takes start and target offsets
 * from the source and target visualizers, works out a pierce distance and time for splash-line
 * damage, and turns the renderers on. Each frame, Update places the object either on a quadratic
 * Bezier arc or on the interpolated straight path, with its height blended between the two
 * offsets. ApplyHitEffect spawns a ground effect, plays the hit effect, and either pierces first
 * or ends the main effect at once. DestroyVisualizer deactivates the object after a delay, and
 * OnDisable moves it from the factory's unavailable pool back to its available pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalvodor.Siege.Game
{
    public class ProjectileVisualizer : MonoBehaviour, IProjectileVisualizer
    {
        /// <summary>
        /// OnDisable uses the factory's pools to return this instance.
        /// </summary>
        public ProjectileVisualizerFactory factory;

        /// <summary>
        /// This picks the P0 or P1 pool set; any other value leaves the instance out of both pools.
        /// </summary>
        public int playerIndex;

        /// <summary>
        /// This is the key for this instance's list in the factory pools.
        /// </summary>
        public int sourceUnitId;
        public bool ignoreTargetOffsetY;

        public bool isParabolic;
        public float arcHeight = 0.5f;
        public AnimationCurve arcCurve = AnimationCurve.Linear(0, 0, 1, 1);

        public float destroyDelay = 1f;

        [FormerlySerializedAs("part")] public ParticleSystem placedParticleSystem;
        public float placedParticleSystemDuration = 2f;
        public ParticleSystem mainEffect;
        public ParticleSystem hitEffect;
        public Vector3 camShakeOnExplode;
        public GameObject[] deactivateOnExplode;

        public AudioClip[] audioClipOnExplode;
        public AudioSource audioSource;

        public Projectile projectile;

        /// <summary>
        /// Awake caches these renderers, and launch and disable toggle them.
        /// </summary>
        private LineRenderer[] lineRenderers;
        private TrailRenderer[] trailRenderers;
        private Vector3 startPosition, startOffset, targetOffset;
        private Vector3 pierceDestination;
        private float pierceDuration;
        private bool piercing;

        public void ProjectileLaunched()
        {
            var unitV = projectile.sourceUnit.unitVisualizer as IProjectileUnitVisualizer;
            if (unitV != null)
            {
                // The offset depends on which damage index fired the projectile.
                startOffset = unitV.GetProjectileOffset(projectile.damageIndex);
            }
            else
            {
                startOffset = Vector3.zero;
            }

            startPosition = projectile.Position.ToVector3();

            var targetV = projectile.targetUnit.unitVisualizer as IProjectileUnitVisualizer;
            if (targetV != null)
            {
                targetOffset = targetV.GetProjectileTargetOffset();

                if (ignoreTargetOffsetY == true)
                {
                    // With ignoreTargetOffsetY set, only the horizontal part of the target offset
                    // is kept.
                    targetOffset = new Vector3(targetOffset.x, 0, targetOffset.z);
                }
            }
            else
            {
                targetOffset = Vector3.zero;
            }

            var splashLineDamageStatModifier = projectile.sourceUnit.unitStatsModifier.damageStat as SplashLineDamageStatModifier;
            if (splashLineDamageStatModifier != null)
            {
                // The line length divided by 1000 gives world units; for example, 3000 becomes 3.
                var distance = (long)splashLineDamageStatModifier.lineLength / 1000f;
                // The pierce target lies along local forward, because DoPiercing moves the main
                // effect's localPosition.
                pierceDestination = new Vector3(0, 0, distance);
                // Velocity is also divided by 1000; for example, 3 units at a velocity of 6000
                // take 0.5 s.
                pierceDuration = distance / (projectile.velocity / 1000f);
            }

            for (int i = 0; i < lineRenderers.Length; i++)
            {
                lineRenderers[i].enabled = true;
            }
            for (int i = 0; i < trailRenderers.Length; i++)
            {
                trailRenderers[i].enabled = true;
                // Clear removes trail points left from this pooled object's previous flight.
                trailRenderers[i].Clear();
            }
        }

        private void Awake()
        {
            lineRenderers = GetComponentsInChildren<LineRenderer>();

            trailRenderers = GetComponentsInChildren<TrailRenderer>();
            for (int i = 0; i < trailRenderers.Length; i++)
            {
                // The trails stay off until ProjectileLaunched so they draw nothing before launch.
                trailRenderers[i].enabled = false;
            }
        }

        private void Update()
        {
            if (projectile == null)
            {
                return;
            }

            if (isParabolic == true)
            {
                var targetPos = projectile.targetPosition.ToVector3();
                if (projectile.trackTargetUnit == true)
                {
                    // A tracked target moves, so its interpolated position plus the target offset
                    // replaces the fixed target position each frame.
                    targetPos = GameCoordinator.instance.GetInterpolatedUnitPosition(projectile.targetUnit);
                    targetPos = targetPos + targetOffset;
                }

                var distance = Vector3.Distance(startPosition, targetPos);

                // This is the fraction of the start-to-target distance that the simulated
                // projectile has covered; for example, 4 of 8 units gives 0.5.
                var time = Vector3.Distance(startPosition, GameCoordinator.instance.GetInterpolatedProjectilePosition(projectile)) / distance;

                // The control point is the midpoint raised by distance times arcHeight; for
                // example, 8 units at 0.5 raises it 4 units.
                var arcPosition = (startPosition + startOffset + targetPos) * 0.5f;
                arcPosition += Vector3.up * (distance * arcHeight);

                var arcCurveValue = arcCurve.Evaluate(time);

                var pos = GetQuadraticCoordinates(arcCurveValue, startPosition + startOffset, arcPosition, targetPos);

                // LookAt runs before the move so the object faces its direction of travel; nothing
                // happens when the position is unchanged.
                if (pos != transform.position)
                {
                    transform.LookAt(pos);
                    transform.position = pos;
                }
            }
            else
            {
                var pos = GameCoordinator.instance.GetInterpolatedProjectilePosition(projectile);

                var targetPos = projectile.targetPosition.ToVector3();
                if(projectile.trackTargetUnit == true)
                {
                    targetPos = GameCoordinator.instance.GetInterpolatedUnitPosition(projectile.targetUnit);
                }

                var distance = Vector3.Distance(startPosition, targetPos);
                var time = Vector3.Distance(startPosition, pos) / distance;

                // The simulation supplies only x and z; y blends from the start offset height to
                // the target offset height, and Mathf.Lerp clamps time to 0–1.
                pos = new Vector3(pos.x, Mathf.Lerp(startOffset.y, targetOffset.y, time), pos.z);
                
                if (pos != transform.position)
                {
                    transform.LookAt(pos);
                    transform.position = pos;
                }
            }
        }

        public void OnEnable()
        {
            // Objects hidden by an earlier explosion come back when a pooled instance is reused.
            for (var i = 0; i < deactivateOnExplode.Length; i++)
            {
                if (null != deactivateOnExplode[i])
                {
                    deactivateOnExplode[i].SetActive(true);
                }
            }

            if (mainEffect != null)
                mainEffect.Play();
        }

        public void OnDisable()
        {
            // This stops any pending DisableInSeconds or DoPiercing before the instance goes back
            // to the pool.
            StopAllCoroutines();
            if (playerIndex == 0)
            {
                // The instance returns to the available list only if one exists for this source
                // unit id.
                if(factory.unavailablePoolP0.ContainsKey(sourceUnitId) && factory.unavailablePoolP0[sourceUnitId].Contains(this))
                {
                    factory.unavailablePoolP0[sourceUnitId].Remove(this);
                }
                    
                if(factory.availablePoolP0.ContainsKey(sourceUnitId))
                {
                    factory.availablePoolP0[sourceUnitId].Add(this);
                }
            }
            else if (playerIndex == 1)
            {
                if (factory.unavailablePoolP1.ContainsKey(sourceUnitId) && factory.unavailablePoolP1[sourceUnitId].Contains(this))
                {
                    factory.unavailablePoolP1[sourceUnitId].Remove(this);
                }

                if (factory.availablePoolP1.ContainsKey(sourceUnitId))
                {
                    factory.availablePoolP1[sourceUnitId].Add(this);
                }
            }
        }

        private IEnumerator DisableInSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            for (int i = 0; i < lineRenderers.Length; i++)
            {
                lineRenderers[i].enabled = false;
            }
            for (int i = 0; i < trailRenderers.Length; i++)
            {
                trailRenderers[i].enabled = false;
            }
            if (mainEffect != null)
            {
                mainEffect.transform.localPosition = Vector3.zero;
            }
            // Deactivating the object triggers OnDisable, which returns it to the pool.
            gameObject.SetActive(false);
        }

        Vector3 GetQuadraticCoordinates(float t, Vector3 startPosition, Vector3 arcPosition, Vector3 endPosition)
        {
            // This is a quadratic Bezier curve; for example, t = 0.5 gives 0.25 start + 0.5 arc +
            // 0.25 end.
            return Mathf.Pow(1 - t, 2) * startPosition + 2 * t * (1 - t) * arcPosition + Mathf.Pow(t, 2) * endPosition;
        }

        public void ApplyHitEffect()
        {
            if (placedParticleSystem != null)
            {
                var par = Instantiate(placedParticleSystem, transform.position, placedParticleSystem.transform.rotation);
                // The ground effect is set to a fixed height of 0.33.
                par.transform.position = new Vector3(par.transform.position.x, 0.33f, par.transform.position.z);

                if(projectile.placedParticleSystemDuration > 0)
                {
                    // A positive projectile value in milliseconds overrides the field in seconds,
                    // and the field keeps that value for later hits.
                    placedParticleSystemDuration = projectile.placedParticleSystemDuration / 1000f;
                }

                var particleDestroyDelay = placedParticleSystemDuration;
                var particleStopper = par.GetComponent<ParticleStopAfterDelay>();
                if (particleStopper != null)
                {
                    particleStopper.SetStopDelay(placedParticleSystemDuration);
                    // With a stopper, emission stops after the placed duration, and destruction
                    // waits one more main duration so the particles can fade.
                    particleDestroyDelay = placedParticleSystemDuration + par.main.duration;
                }

                Destroy(par.gameObject, particleDestroyDelay);
            }

            if(hitEffect != null)
            {
                hitEffect.Play();
            }

            // pierceDuration is above zero only when ProjectileLaunched found a splash-line
            // modifier.
            if(pierceDuration > 0)
            {
                StartCoroutine(DoPiercing());
            }
            else
            {
                EndMainEffect();
            }
        }

        void EndMainEffect()
        {
            if (mainEffect != null)
            {
                mainEffect.Stop();
            }

            // An x above 0 turns the shake on, and x, y and z are passed as the three shake
            // arguments.
            if (camShakeOnExplode.x > 0f)
            {
                SiegeCameraControl.ShakeCameras(camShakeOnExplode.x, camShakeOnExplode.y, camShakeOnExplode.z);
            }

            for (var i = 0; i < deactivateOnExplode.Length; i++)
            {
                if (null != deactivateOnExplode[i])
                {
                    deactivateOnExplode[i].SetActive(false);
                }
            }

            if (audioClipOnExplode.Length > 0 && audioSource != null)
            {
                // Random.Range with int bounds excludes the upper bound, so every clip index is
                // valid.
                AudioManager.instance.Play3DAudio(audioSource, audioClipOnExplode[Random.Range(0, audioClipOnExplode.Length)]);
            }
        }

        IEnumerator DoPiercing()
        {
            // The main effect starts at the impact point and slides to pierceDestination over
            // pierceDuration, and the explosion ends after that.
            mainEffect.transform.localPosition = Vector3.zero;
            float progress = 0;
            while (progress <= pierceDuration)
            {
                progress += Time.deltaTime;
                var t = Mathf.Clamp01(progress / pierceDuration);
                mainEffect.transform.localPosition = Vector3.Lerp(Vector3.zero, pierceDestination, t);
                yield return null;
            }
            EndMainEffect();
        }

        public void DestroyVisualizer()
        {
            // The pierce time is added so piercing finishes before the object deactivates.
            StartCoroutine(DisableInSeconds(destroyDelay + pierceDuration));
        }
    }
}
