/*
 * Shows a chain lightning spell as a scaled field effect plus one line effect per fork, with each
 * fork's line threaded through its target units. Fork effects are tracked in a dictionary keyed by
 * fork. Each removal destroys the matching effect and then calls DestroyIfNoEffectsRemain, which
 * destroys the whole visualizer once the field effect and every fork effect are gone.
 */
using Dalvodor.Lockstep.Math;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class MockChainLightningVisualization : MonoBehaviour, IChainLightningSpellVisualizer, ISpellVisualizer
    {
        public GameObject fieldEffectPrefab;
        public GameObject forkEffectPrefab;

        GameObject fieldEffect;
        GameObject forkEffect;

        public float targetReticleRadius = 2.0f;

        Dictionary<LightningFork, GameObject> forkEffects = new Dictionary<LightningFork, GameObject>();

        public void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            // cardStats must be a RadiusSpellCardStat; any other type makes the cast null, and the
            // scale line then throws.
            var RadiusSpellCardStat = cardStats as RadiusSpellCardStat;
            // The scale on every axis is spellRadius divided by 1000, so a radius of 2500 gives a
            // uniform scale of 2.5.
            fieldEffect = Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);

            // Here we scale it to match the radius
            fieldEffect.transform.localScale = new Vector3(RadiusSpellCardStat.spellRadius / 1000f, RadiusSpellCardStat.spellRadius / 1000f, RadiusSpellCardStat.spellRadius / 1000f);
        }

        public void InitializeUnitEffect(Unit unit)
        {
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
        }

        public void DestroyIfNoEffectsRemain()
        {
            // Runs after every removal, so whichever removal clears the last remaining effect
            // destroys the visualizer.
            if (fieldEffect == null && forkEffects.Count == 0)
            {
                Destroy(gameObject);
            }
        }

        public void InitializeForkEffect(LightningFork fork, List<Unit> targets)
        {
            // Forks with fewer than two targets get no effect and are never recorded, so
            // RemoveForkEffect on such a fork only runs the emptiness check.
            if (targets != null && targets.Count > 1)
            {
                // The line effect is parented to the first target's visual when that visual is a
                // MonoBehaviour; otherwise it is placed at that unit's simulation position.
                var mb = targets[0].unitVisualizer as MonoBehaviour;
                if (mb != null)
                {
                    forkEffect = Instantiate(forkEffectPrefab, mb.transform.position, Quaternion.identity);
                    forkEffect.transform.parent = mb.transform;
                }
                else
                {
                    forkEffect = Instantiate(forkEffectPrefab, targets[0].Position.ToVector3(), Quaternion.identity);
                }

                var lr = forkEffect.GetComponent<LineRendererMover>();
                lr.SetMaxPositions(targets.Count);

                var j = 0;
                foreach (var unit in targets)
                {
                    if (unit != null)
                    {
                        var mb2 = unit.unitVisualizer as MonoBehaviour;
                        var uv = unit.unitVisualizer as UnitVisualizer;

                        // The anchor is the team renderer for a UnitVisualizer, the visualizer's
                        // own transform for any other MonoBehaviour, and null otherwise, in which
                        // case the point stays at the unit's starting position.
                        if (uv != null)
                        {
                            lr.AddPosition(j, uv.teamRenderer.transform, unit.Position.ToVector3());
                        }
                        else if (mb2 != null)
                        {
                            lr.AddPosition(j, mb2.transform, unit.Position.ToVector3());
                        }
                        else
                        {
                            lr.AddPosition(j, null, unit.Position.ToVector3());
                        }
                    }

                    ++j;
                }

                // Dictionary.Add throws if the same fork is initialized twice.
                forkEffects.Add(fork, forkEffect);
            }
        }

        public void RemoveForkEffect(LightningFork fork)
        {
            GameObject fe;
            if (forkEffects.TryGetValue(fork, out fe))
            {
                if (fe != null)
                {
                    Destroy(fe);
                }

                forkEffects.Remove(fork);
            }

            DestroyIfNoEffectsRemain();
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }
}
