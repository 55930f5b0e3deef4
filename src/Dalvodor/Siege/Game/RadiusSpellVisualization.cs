using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Radius spell view: one field effect at the cast point, scaled to the spell radius, plus one
    /// effect on each unit the spell reports. The card decides when each is removed, and the
    /// object destroys itself once the field effect and every unit effect are gone.
    /// </summary>
    public class RadiusSpellVisualization : MonoBehaviour, ISpellVisualizer
    {
        public GameObject fieldEffectPrefab;
        public GameObject unitEffectPrefab;
        public AudioClip fieldEffectAudioClip;
        public float targetReticleRadius = 2f;

        protected GameObject fieldEffect;

        /// <summary>
        /// Keyed by unit so a unit reported twice keeps one effect.
        /// </summary>
        private Dictionary<Unit, GameObject> unitEffects = new Dictionary<Unit, GameObject>();

        public virtual void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            RadiusSpellCardStat radiusStats = cardStats as RadiusSpellCardStat;
            PlaceFieldEffect(origin, radiusStats.spellRadius);
        }

        /// <summary>
        /// spellRadius is in thousandths of a unit, so a radius of 2500 scales the effect to 2.5.
        /// </summary>
        protected void PlaceFieldEffect(Vector2Fixed origin, int spellRadius)
        {
            fieldEffect = Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);
            fieldEffect.transform.localScale = Vector3.one * (spellRadius / 1000f);

            AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);
        }

        /// <summary>
        /// The effect is parented to the unit so it follows it. Units without a Unity visualizer
        /// get none.
        /// </summary>
        public void InitializeUnitEffect(Unit unit)
        {
            IUnityUnitVisualizer visualizer = unit.unitVisualizer as IUnityUnitVisualizer;
            if (visualizer != null && !unitEffects.ContainsKey(unit))
            {
                GameObject unitEffect = Instantiate(unitEffectPrefab, visualizer.transform.position, visualizer.transform.rotation);
                unitEffect.transform.parent = visualizer.effectParentTransform;
                unitEffect.transform.localPosition = Vector3.zero;
                unitEffects.Add(unit, unitEffect);
            }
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

        /// <summary>
        /// The unit's effect may already be gone with the unit, but its entry is removed either
        /// way.
        /// </summary>
        public void RemoveUnitEffectNow(Unit unit)
        {
            GameObject unitEffect;
            if (unitEffects.TryGetValue(unit, out unitEffect))
            {
                if (unitEffect != null)
                {
                    Destroy(unitEffect);
                }
                unitEffects.Remove(unit);
            }

            DestroyIfNoEffectsRemain();
        }

        public virtual void DestroyIfNoEffectsRemain()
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

        /// <summary>
        /// Real seconds that pass while the simulation runs the given milliseconds. The ruleset
        /// holds the game speed in thousandths, so at 1500 a 3000 ms wait lasts 2 s.
        /// </summary>
        protected static float RealSeconds(int gameMilliseconds)
        {
            float gameSpeedMultiplier = 1f;
            if (GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.ruleset != null)
            {
                gameSpeedMultiplier = GameCoordinator.instance.gameSimulationContext.ruleset.MatchRuleset.GameSpeedMultiplier / 1000f;
            }
            return gameMilliseconds / 1000f / gameSpeedMultiplier;
        }
    }
}
