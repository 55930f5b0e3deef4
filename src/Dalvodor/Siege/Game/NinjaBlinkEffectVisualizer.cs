/*
 * When the unit blinks, this plays a sound and spawns a depart effect at the unit's position. It
 * also spawns an immunity effect that follows the unit's visualizer, and sets the team renderer's
 * rim colour until a coroutine clears it after the immunity time. Start then spawns an arrive
 * effect whose trail collapses toward a point above this object. This object and every spawned
 * effect share one lifetime, effectDuration, which Init raises to at least the immunity length.
 * Start reads unit and effectDuration, so Init must run first.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class NinjaBlinkEffectVisualizer : MonoBehaviour, IUnitEffectVisualizer
    {
        public float effectDuration;
        public GameObject blinkDepartEffectPrefab;
        public GameObject blinkArriveEffectPrefab;
        public GameObject blinkImmuneEffectPrefab;
        public Color invulnerableColor;

        public AudioClip blinkClip;

        private Unit unit;
        private UnitVisualizer viz;

        private int rimColorHash;

        public void Init(Unit unit)
        {
            this.unit = unit;

            rimColorHash = Shader.PropertyToID("_VisibleRimColor");

            var blinkModifier = unit.unitStatsModifier.movementStat as BlinkMovementStatModifier;
            // damageImmuneDuration is in milliseconds, so dividing by 1000f gives seconds; for
            // example, 1500 becomes 1.5 s.
            var immunityDuration = (long)blinkModifier.damageImmuneDuration / 1000f;

            // This keeps this object and the spawned effects alive for at least the immunity
            // window; for example, effectDuration 1 and immunity 1.5 give 1.5.
            effectDuration = Mathf.Max(effectDuration, immunityDuration);

            viz = unit.unitVisualizer as UnitVisualizer;
            if (viz != null)
            {
                AudioManager.instance.Play3DAudio(viz.audioSource, blinkClip);
            }
            // ResetRimColor runs on this object, and its delay of immunityDuration is never longer
            // than this destroy delay.
            Destroy(gameObject, effectDuration);

            var departEffect = Instantiate(blinkDepartEffectPrefab, unit.Position.ToVector3(), Quaternion.identity);
            Destroy(departEffect, effectDuration);

            var immunityEffect = Instantiate(blinkImmuneEffectPrefab, unit.Position.ToVector3(), Quaternion.identity);
            // Parenting to the visualizer and zeroing the local transform makes the immunity
            // effect follow the unit, not stay where the blink began.
            immunityEffect.transform.parent = viz.transform;
            immunityEffect.transform.localPosition = Vector3.zero;
            immunityEffect.transform.localRotation = Quaternion.identity;

            var particleDurators = immunityEffect.GetComponentsInChildren<ParticleDurationModifier>();
            foreach (var particleDurator in particleDurators)
            {
                // The particles run for the immunity time, while the object itself lives for
                // effectDuration.
                particleDurator.SetParticleDuration(immunityDuration, true);
            }

            Destroy(immunityEffect, effectDuration);

            // The rim tint marks invulnerability and stays until ResetRimColor runs.
            viz.teamRenderer.material.SetColor(rimColorHash, invulnerableColor);
            StartCoroutine(ResetRimColor(immunityDuration));
        }

        void Start()
        {
            // Start uses unit and effectDuration, which Init sets.
            var arriveEffect = Instantiate(blinkArriveEffectPrefab, unit.Position.ToVector3(), Quaternion.identity);

            var trail = arriveEffect.GetComponentInChildren<CollapsingTrail>();
            if (trail != null)
            {
                // The trail collapses toward a point 1.5 units above this component's object.
                trail.StartCollapse(transform.position + Vector3.up * 1.5f);
            }

            Destroy(arriveEffect, effectDuration);
        }

        public void UpdateEffect(Unit unit, long accumulatedMilliseconds)
        {
            // NOOP: This effect has an instant duration
        }

        public void TickEffect()
        {
            // NOOP: This effect has an instant duration
        }

        public void RemoveEffect()
        {
            // NOOP: This effect has an instant duration
        }

        IEnumerator ResetRimColor(float delay)
        {
            yield return new WaitForSeconds(delay);
            // Black is the value written to clear the rim tint.
            viz.teamRenderer.material.SetColor(rimColorHash, Color.black);
        }
    }
}
