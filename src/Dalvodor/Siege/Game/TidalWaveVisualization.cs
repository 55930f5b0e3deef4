    /*
     * Animates one tidal wave. A field effect fades in, grows and moves along the card's knockback
     * direction, and a separate effect is attached to each affected unit. InitializeFieldEffect
     * must run first, because it stores the card stats and sizes that Update reads. Unit effects
     * are kept per unit in a dictionary and are added and removed one at a time. Both removal
     * paths call DestroyIfNoEffectsRemain, so this visualizer destroys its own GameObject once the
     * field effect and every unit effect are gone, in whatever order they were removed.
     */
    using System.Collections.Generic;
    using UnityEngine;
    using Dalvodor.Siege.SharedDataDefinitions;
    using Dalvodor.Lockstep.Math;

    namespace Dalvodor.Siege.Game
    {
        public class TidalWaveVisualization : MonoBehaviour, ISpellVisualizer
        {
            public GameObject fieldEffectPrefab;
            /// <summary>
            /// The delay Destroy receives in RemoveFieldEffectNow.
            /// </summary>
            public float fieldEffectDestroyDelay;
            public GameObject unitEffectPrefab;
            /// <summary>
            /// The unit radius at which a unit effect is shown at scale 1.
            /// </summary>
            public float unitEffectBaseRadius = 0.75f;
            public float targetReticleRadius = 2f;
            /// <summary>
            /// The field prefab's width at X scale 1. The card's width is divided by this value.
            /// </summary>
            public float baseEffectWidth = 8f;
            /// <summary>
            /// Maps progress from 0 to 1 onto growth and fade. The default eases in and out from 0
            /// to 1.
            /// </summary>
            public AnimationCurve wavePeakCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            public AudioClip fieldEffectAudioClip;

            // Private Fields
            private GameObject fieldEffect;
            /// <summary>
            /// Holds at most one effect per unit. Its count, together with fieldEffect, decides
            /// when this object destroys itself.
            /// </summary>
            private Dictionary<Unit, GameObject> unitEffects = new Dictionary<Unit, GameObject>();
            private TidalWaveCardStat tidalStats;
            private Transform fieldEffectTransform;
            private MeshRenderer fieldEffectMesh;
            private ParticleSystem fieldEffectParticles;
            /// <summary>
            /// Seconds elapsed since initialization. Update stops animating once this passes
            /// waveDuration.
            /// </summary>
            private float waveProgress;
            private float waveDuration;
            private float waveScaleX;
            private Color waveStartColor;
            private Color waveAlpha0;


            // Ubiquitous Methods
            public void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
            {
                // Kept for Update, which reads speed and knockbackVector from these stats every
                // frame.
                tidalStats = cardStats as TidalWaveCardStat;
                fieldEffect = Instantiate(this.fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);
                this.fieldEffectTransform = fieldEffect.transform;

                // For player index 1 the wave is turned 180 degrees about the Y axis, matching the
                // FireStorm fill effect in the factory.
                if(cardStats.playerIndex == 1)
                {
                    this.fieldEffectTransform.Rotate(new Vector3(0f, 180f, 0f));
                }

                this.fieldEffectMesh = fieldEffect.GetComponentInChildren<MeshRenderer>();
                this.fieldEffectParticles = fieldEffect.GetComponent<ParticleSystem>();

                // Only set the color if we found valid renderers
                if(this.fieldEffectMesh != null)
                {
                    // Saves the material's starting color, then sets alpha to 0, so Update can
                    // fade the wave in from transparent.
                    this.waveStartColor = this.fieldEffectMesh.material.GetColor("_Color");
                    this.waveAlpha0 = new Color(this.waveStartColor.r, this.waveStartColor.g, this.waveStartColor.b, 0f);
                        
                    this.fieldEffectMesh.material.SetColor("_Color", this.waveAlpha0);
                }

                // Converts the card's width with the same division by 1000 and then by
                // baseEffectWidth. For example, a width of 12000 gives 12 / 8 = 1.5.
                this.waveScaleX = this.tidalStats.width/1000f/this.baseEffectWidth;
                this.waveProgress = 0f;
                // For example, an effectDuration of 2000 gives a 2 second animation.
                this.waveDuration = this.tidalStats.effectDuration/1000f;

                AudioManager.instance.PlayCardAudio(this.fieldEffectAudioClip);
            }

            /// <summary>
            /// A unit that already has an effect is ignored. A unit whose visualizer is not an
            /// IUnityUnitVisualizer gets no effect and no dictionary entry.
            /// </summary>
            public void InitializeUnitEffect(Unit unit)
            {
                if(!this.unitEffects.ContainsKey(unit))
                {
                    IUnityUnitVisualizer visualizer = unit.unitVisualizer as IUnityUnitVisualizer;

                    if(visualizer != null)
                    {
                        GameObject unitEffectGameObject = Instantiate(this.unitEffectPrefab, visualizer.transform.position, visualizer.transform.rotation);
                        
                        // Scales the effect by the unit's radius relative to the base radius. For
                        // example, a radius of 1.5 over 0.75 gives scale 2.
                        unitEffectGameObject.transform.localScale = Vector3.one*(visualizer.unitRadius/this.unitEffectBaseRadius);
                        // Assigning parent keeps the object's world pose. Setting localPosition to
                        // zero afterwards snaps the effect to the parent's origin.
                        unitEffectGameObject.transform.parent = visualizer.effectParentTransform;
                        unitEffectGameObject.transform.localPosition = Vector3.zero;
                        
                        
                        this.unitEffects.Add(unit, unitEffectGameObject);
                    }
                    
                }
            }

            /// <summary>
            /// Destroy is delayed, but fieldEffect is cleared at once, so DestroyIfNoEffectsRemain
            /// treats the field effect as already gone.
            /// </summary>
            public void RemoveFieldEffectNow()
            {
                if(this.fieldEffect != null)
                {
                    Destroy(this.fieldEffect, fieldEffectDestroyDelay);
                    this.fieldEffect = null;
                }
                
                this.DestroyIfNoEffectsRemain();
            }

            public void RemoveUnitEffectNow(Unit unit)
            {
                GameObject unitEffect;

                if(this.unitEffects.TryGetValue(unit, out unitEffect))
                {
                    // The effect may already have been destroyed elsewhere. Unity's == null
                    // reports that, and the entry is removed either way.
                    if(unitEffect != null)
                    {
                        Destroy(unitEffect);
                    }

                    this.unitEffects.Remove(unit);
                }
                
                this.DestroyIfNoEffectsRemain();
            }

            public void DestroyIfNoEffectsRemain()
            {
                // Destroy the visualizer if there are no effects left
                if(this.fieldEffect == null && this.unitEffects.Count == 0)
                {
                    Destroy(this.gameObject);
                }
            }

            public void Update()
            {
                // Stops once progress passes the duration, or once the field effect has been
                // destroyed, because Unity's == null reports destroyed objects as null.
                if(this.fieldEffectTransform != null && this.waveProgress <= this.waveDuration)
                {
                    this.waveProgress += Time.deltaTime;
                    // For example, with a duration of 2 and progress of 1, the ratio is 0.5. The
                    // default curve gives 0.5, so the height scale is 0.55 and the Z scale is
                    // 0.875.
                    float ratio = Mathf.Clamp01(this.waveProgress / this.waveDuration);
                    float peakRatio = this.wavePeakCurve.Evaluate(ratio);
                    float heightScale = Mathf.Lerp(0.1f, 1f, peakRatio);
                    float angleShrink = Mathf.Lerp(0.75f, 1f, peakRatio);

                    this.fieldEffectTransform.localScale = new Vector3(this.waveScaleX, heightScale, angleShrink);

                    // Only set the color if we found valid renderers
                    if(this.fieldEffectMesh != null)
                    {
                        this.fieldEffectMesh.material.SetColor("_Color", Color.Lerp(waveAlpha0, waveStartColor, Mathf.Clamp01(peakRatio)));
                    }

                    // Multiplies the knockback vector by speed, converts the result to a Vector3
                    // and scales it by frame time, so the wave moves at that rate in units per
                    // second.
                    Vector3 frameDisplacement = (tidalStats.knockbackVector * (long)this.tidalStats.speed).ToVector3() * Time.deltaTime;

                    this.fieldEffectTransform.position += frameDisplacement;

                    // Stops emitting at 90 percent of the duration, so the remaining particles can
                    // fade before the animation ends.
                    if(ratio >= 0.9f && fieldEffectParticles.isPlaying)
                    {        
                        fieldEffectParticles.Stop();
                    }
                }
            }

            public float GetTargetReticleRadius()
            {
                return this.targetReticleRadius;
            }
        }
    }
