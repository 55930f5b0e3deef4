/*
 * Shows a radius spell as one scaled field effect plus a child effect on the visual of each
 * affected unit, with unit effects keyed by that visual. Removing the field effect or a unit
 * effect destroys it and calls DestroyIfNoEffectsRemain, which destroys the visualizer once no
 * effects remain.
 */
using Dalvodor.Lockstep.Math;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class MockRadiusSpellVisualization : MonoBehaviour, ISpellVisualizer
    {
        public GameObject fieldEffectPrefab;
        public GameObject unitEffectPrefab;

        public float fieldEffectDurationOffset;
        public float unitEffectDurationOffset;

        GameObject fieldEffect;

        public float targetReticleRadius = 2.0f;

        Dictionary<MonoBehaviour, GameObject> unitEffects = new Dictionary<MonoBehaviour, GameObject>();

        public void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            // cardStats must be a RadiusSpellCardStat. The scale on each axis is spellRadius
            // divided by 1000, so a radius of 1500 gives 1.5.
            var RadiusSpellCardStat = cardStats as RadiusSpellCardStat;
            fieldEffect = Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);

            // Here we scale it to match the radius you enter
            fieldEffect.transform.localScale = new Vector3(RadiusSpellCardStat.spellRadius / 1000f, RadiusSpellCardStat.spellRadius / 1000f, RadiusSpellCardStat.spellRadius / 1000f);
        }

        public void InitializeUnitEffect(Unit unit)
        {
            // This hard cast throws if the unit's visualizer is not a MonoBehaviour.
            var mb = (MonoBehaviour)unit.unitVisualizer;
            var go = Instantiate(unitEffectPrefab, mb.transform.position, mb.transform.rotation);
            go.transform.SetParent(mb.transform);
            // Set after parenting, so the effect's scale is one relative to the unit's transform.
            go.transform.localScale = Vector3.one;
            // Dictionary.Add throws if the same unit gets a second effect before its first is
            // removed.
            unitEffects.Add(mb, go);
        }

        public void RemoveFieldEffectNow()
        {
            if (fieldEffect != null)
            {
                Destroy(fieldEffect);
                fieldEffect = null;
            }

            DestroyIfNoEffectsRemain();
        }

        public void RemoveUnitEffectNow(Unit unit)
        {
            GameObject go;
            var mb = (MonoBehaviour)unit.unitVisualizer;
            if (unitEffects.TryGetValue(mb, out go))
            {
                if (go != null)
                {
                    Destroy(go);
                }

                unitEffects.Remove(mb);
            }

            DestroyIfNoEffectsRemain();
        }

        public void DestroyIfNoEffectsRemain()
        {
            if (fieldEffect == null && unitEffects.Count == 0)
            {
                Destroy(gameObject);
            }
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }
}
