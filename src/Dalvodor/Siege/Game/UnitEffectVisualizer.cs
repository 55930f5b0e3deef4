/*
 * Attaches a status effect's visuals to a unit. Init scales the effect and parents it under the
 * unit visualizer, binds skinned-mesh particle shapes to the unit's mesh and plays the add
 * particles. It can also register the effect with the visualizer so the unit can be hidden, tinted
 * or given a new material. TickEffect replays the tick particles, and UpdateEffect does nothing
 * here. RemoveEffect unregisters, plays the removal particles, stops the stop-on-remove ones and
 * destroys the object after destroyVisualDelay. Subclasses may replace the particle arrays, color
 * and material before calling Init.
 */
namespace Dalvodor.Siege.Game
{
    using UnityEngine;

    public class UnitEffectVisualizer : MonoBehaviour, IUnitEffectVisualizer
    {
        public bool hideUnitMeshes;

        public bool pauseUnitAnimation;

        public bool changeUnitColor;

        public bool changeUnitMaterial;
        public bool useUnitTexture;

        public Material unitEffectMaterial;
        public Color meshColor = Color.white;

        public ParticleSystem[] playOnAdd;
        public ParticleSystem[] playOnRemove;
        public ParticleSystem[] stopOnRemove;

        public ParticleSystem[] playOnTick;

        /// <summary>
        /// Moved onto the unit's effect parent in Init, then put back under this object on removal
        /// so they are destroyed with it.
        /// </summary>
        public Transform[] parentToEffectTransform;

        protected IUnityUnitVisualizer unitV;

        public float destroyVisualDelay;
        public float baseRadius = 1;
        public float maxScale = 2.5f;

        /// <summary>
        /// True when any of the three look-changing flags is set; it decides whether the unit
        /// visualizer hears about this effect.
        /// </summary>
        bool changeUnitVisualizer;


        // Responsibilities: Take effect data and the unit and adjust the visualizer
        public virtual void Init(Unit unit)
        {
            unitV = unit.unitVisualizer as IUnityUnitVisualizer;
            changeUnitVisualizer = this.hideUnitMeshes || changeUnitColor || changeUnitMaterial;
            // Buildings are never registered, so their look stays unchanged even when the flags
            // are set.
            if (unitV != null && changeUnitVisualizer)
            {
                if (!unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    unitV.OnEffectVisualizerAdded(this);
                }
            }
            var ps = GetComponent<ParticleSystem>();
            if (ps != null)
            {
                var shape = ps.shape;
                // A shape that emits from a skinned mesh is bound to the unit's skinned mesh. If
                // the team renderer has none, the shape becomes a sphere of the unit's radius.
                // Nothing changes when there is no team renderer.
                if (shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
                {
                    if (unitV.unitTeamRenderer != null)
                    {
                        var smr = unitV.unitTeamRenderer.GetComponent<SkinnedMeshRenderer>();
                        if (smr != null)
                        {
                            shape.skinnedMeshRenderer = smr;
                        }
                        else
                        {
                            shape.shapeType = ParticleSystemShapeType.Sphere;
                            shape.radius = unitV.unitRadius;
                        }
                    }
                }
            }

            MonoBehaviour mono = unit.unitVisualizer as MonoBehaviour;
            if (null != mono)
            {
                float scaleBeforeCap = 1.0f;
                if (null != unitV)
                {
                    // Scale grows with unit size up to a cap: radius 3 over baseRadius 1 gives 3,
                    // capped to 2.5, while radius 0.5 gives 0.5. Without an IUnityUnitVisualizer
                    // the scale stays 1.
                    scaleBeforeCap = unitV.unitRadius / this.baseRadius;
                }
                this.transform.localScale = Vector3.one * Mathf.Min(scaleBeforeCap, this.maxScale);
                // SetParent keeps the world scale just set; local position and rotation are then
                // zeroed so the effect sits on the unit's origin.
                this.transform.SetParent(mono.transform, true);
                this.transform.localPosition = Vector3.zero;
                this.transform.localRotation = Quaternion.identity;
                foreach (var t in this.parentToEffectTransform)
                {
                    t.position = unitV.effectParentTransform.position;
                    t.SetParent(unitV.effectParentTransform, true);
                }
            }

            for (int i = 0; i < this.playOnAdd.Length; ++i)
            {
                var shape = playOnAdd[i].shape;
                if (shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
                {
                    if (unitV.unitTeamRenderer != null)
                    {
                        var smr = unitV.unitTeamRenderer.GetComponent<SkinnedMeshRenderer>();
                        if (smr != null)
                        {
                            shape.skinnedMeshRenderer = smr;
                        }
                        else
                        {
                            shape.shapeType = ParticleSystemShapeType.Sphere;
                            shape.radius = unitV.unitRadius;
                        }
                    }
                }
                this.playOnAdd[i].Play();
            }
        }

        public virtual void RemoveEffect()
        {
            if (unitV != null && changeUnitVisualizer)
            {
                unitV.OnEffectVisualizerRemoved(this);
            }

            for (int i = 0; i < this.playOnRemove.Length; ++i)
            {
                this.playOnRemove[i].Play();
            }

            for (int i = 0; i < this.stopOnRemove.Length; ++i)
            {
                if (stopOnRemove[i] != null)
                {
                    this.stopOnRemove[i].Stop();
                }
            }
            // Unity's overloaded null check skips the teardown once this component has already
            // been destroyed.
            if (this != null)
            {
                foreach (var t in this.parentToEffectTransform)
                {
                    t.SetParent(this.transform, true);
                }
                // Detaching means destroying the unit does not also destroy this object early, so
                // removal particles can play for destroyVisualDelay.
                this.transform.SetParent(null, true);
                Destroy(gameObject, destroyVisualDelay);
                Destroy(this);
            }
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void UpdateEffect(Unit unit, long accumulatedMilliseconds)
        {
        }

        public virtual void TickEffect()
        {
            for (int i = 0; i < this.playOnTick.Length; ++i)
            {
                this.playOnTick[i].Play();
            }
        }
    }
}
