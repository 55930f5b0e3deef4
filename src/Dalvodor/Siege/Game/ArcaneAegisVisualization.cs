/*
 * Spawns one field effect at the cast origin, scaled to the spell radius, and plays its clip; unit
 * effects create nothing. The visualizer's own GameObject is destroyed as soon as it holds no
 * field effect, so RemoveFieldEffectNow ends the whole visual. RemoveUnitEffectNow does the same
 * if no field effect was ever created.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ArcaneAegisVisualization : MonoBehaviour, ISpellVisualizer
    {
        public GameObject fieldEffectPrefab;
        public float fieldEffectDurationOffset;
        public AudioClip fieldEffectAudioClip;
        public float targetReticleRadius;
        private GameObject fieldEffect;

        public void InitializeFieldEffect(CardStat cardStats, Dalvodor.Lockstep.Math.Vector2Fixed origin)
        {
            RadiusSpellCardStat radiusSpellCardStats = cardStats as RadiusSpellCardStat;
            // Create the field spell effect at the casting location.
            fieldEffect = GameObject.Instantiate(fieldEffectPrefab,
                                                 origin.ToVector3(),
                                                 Quaternion.identity) as GameObject;
            // The radius is divided by 1000 on all three axes, so a spellRadius of 2500 gives a
            // uniform scale of 2.5.
            fieldEffect.transform.localScale = new Vector3(radiusSpellCardStats.spellRadius / 1000f,
                                                           radiusSpellCardStats.spellRadius / 1000f,
                                                           radiusSpellCardStats.spellRadius / 1000f);

            AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);
        }

        public virtual void InitializeUnitEffect(Unit unit)
        {

        }

        public void RemoveFieldEffectNow()
        {
            if (fieldEffect != null) {
                GameObject.Destroy(fieldEffect);
                // Clearing the reference lets the null check in DestroyIfNoEffectsRemain pass.
                fieldEffect = null;
            }

            DestroyIfNoEffectsRemain();
        }

        public virtual void RemoveUnitEffectNow(Unit unit)
        {
            DestroyIfNoEffectsRemain();
        }

        public void DestroyIfNoEffectsRemain()
        {
            if (fieldEffect == null) {
                GameObject.Destroy(gameObject);
            }
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }
}
