using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Chain lightning view: the strike on the first target is the field effect, and every jump of
    /// the chain draws a line through the units it hit until the card removes that fork. The object
    /// destroys itself once the strike and every fork are gone.
    /// </summary>
    public class ChainLightningVisualization : RadiusSpellVisualization, IChainLightningSpellVisualizer
    {
        public LineRendererMover forkEffectPrefab;

        private Dictionary<LightningFork, LineRendererMover> forkEffects = new Dictionary<LightningFork, LineRendererMover>();

        /// <summary>
        /// A fork that hit fewer than two units draws nothing. Each point follows its unit's visual;
        /// a unit without one leaves its point where the unit stood.
        /// </summary>
        public void InitializeForkEffect(LightningFork fork, List<Unit> targets)
        {
            if (targets == null || targets.Count < 2 || forkEffects.ContainsKey(fork))
            {
                return;
            }

            LineRendererMover forkEffect = Instantiate(forkEffectPrefab, targets[0].Position.ToVector3(), Quaternion.identity);
            // The point count must be set before AddPosition, which indexes into it.
            forkEffect.SetMaxPositions(targets.Count);
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i] == null)
                {
                    continue;
                }
                IUnityUnitVisualizer visualizer = targets[i].unitVisualizer as IUnityUnitVisualizer;
                forkEffect.AddPosition(i, visualizer != null ? visualizer.effectParentTransform : null, targets[i].Position.ToVector3());
            }

            forkEffects.Add(fork, forkEffect);
        }

        public void RemoveForkEffect(LightningFork fork)
        {
            LineRendererMover forkEffect;
            if (forkEffects.TryGetValue(fork, out forkEffect))
            {
                if (forkEffect != null)
                {
                    Destroy(forkEffect.gameObject);
                }
                forkEffects.Remove(fork);
            }

            DestroyIfNoEffectsRemain();
        }

        public override void DestroyIfNoEffectsRemain()
        {
            if (forkEffects.Count == 0)
            {
                base.DestroyIfNoEffectsRemain();
            }
        }
    }
}
