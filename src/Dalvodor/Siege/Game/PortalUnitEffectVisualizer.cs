/*
 * When a unit spawns through a portal, this effect makes it rise out of the ground. Init sinks the
 * unit's shake transform by a depth chosen from its height, deeper or shallower for flying units,
 * and reads the rise time from PortalSpawnRiseEffect. TickEffect plays the tick particles and
 * starts the coroutine that lifts the transform back up. RemoveEffect stops the coroutine and
 * snaps the transform to its start position. The calls are expected in the order Init, then
 * TickEffect, then RemoveEffect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class PortalUnitEffectVisualizer : UnitEffectVisualizerTeamColor
    {
        public float riseDepthGround;
        public float riseDepthFlying;
        private float riseDepth;

        private float riseDuration;
        private Transform riseTransform;
        private Vector3 startPosition;
        private Vector3 undergroundPosition;

        private Coroutine riseCoroutine;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            riseTransform = (unit.unitVisualizer as IUnityUnitVisualizer).shakeTransform;

            // A local height above 2 counts as flying and uses riseDepthFlying.
            riseDepth = riseTransform != null && riseTransform.localPosition.y > 2f ? riseDepthFlying : riseDepthGround;
            // This converts milliseconds to seconds.
            riseDuration = unit.GetUnitEffect<PortalSpawnRiseEffect>().millisecondsTillEffectExpires / 1000f;

            if (riseTransform != null)
            {
                startPosition = riseTransform.localPosition;
                riseTransform.localPosition = startPosition - Vector3.up * riseDepth;
                // The sunken and start positions are fixed here so the rise moves between two
                // fixed points.
                undergroundPosition = riseTransform.localPosition;
            }
        }

        public override void RemoveEffect()
        {
            base.RemoveEffect();

            if(riseCoroutine != null)
            {
                StopCoroutine(riseCoroutine);
            }

            if (riseTransform != null)
            {
                riseTransform.localPosition = startPosition;
            }
        }

        public override void TickEffect()
        {
            for (int i = 0; i < playOnTick.Length; i++)
            {
                playOnTick[i].Play();
            }

            if (riseTransform != null)
            {
                // riseCoroutine keeps only the most recently started rise.
                riseCoroutine = StartCoroutine(RiseUnit());
            }
        }

        IEnumerator RiseUnit()
        {
            float progress = 0;
            // The <= test runs one more frame with t clamped at 1.
            while (progress <= riseDuration)
            {
                progress += Time.deltaTime;
                var t = Mathf.Clamp01(progress / riseDuration);
                riseTransform.localPosition = Vector3.Lerp(undergroundPosition, startPosition, t);
                yield return null;
            }
            // This snaps to the exact start position after the last interpolated step.
            riseTransform.localPosition = startPosition;
        }
    }
}
