/*
 * Animates a patch of broken ground around a tentacle unit. At setup the ground rises from
 * groundHeight below its placed position while its crack decal fades in. At death it sinks back
 * and fades out while the unit sinks too. Both coroutines add frame time, normalize it, shape it
 * through a curve and lerp position and color. The ground root is detached on rise and reattached
 * on sink, so in between it does not follow the unit's transform.
 */
namespace Dalvodor.Siege.Game
{
    using System.Collections;
    using UnityEngine;

    public class TentacleUnitVisualizer : UnitVisualizer
    {
        public Transform brokenGroundRoot;

        public Transform brokenGround;

        public MeshRenderer groundCracks;

        public float groundHeight;

        public float groundRiseDuration;

        public AnimationCurve groundRiseCurve;

        public float groundSinkDuration;

        public AnimationCurve groundSinkCurve;

        public override void Init(Unit unit)
        {
            base.Init(unit);
            base.StartCoroutine(this.RiseBrokenGround());
        }

        protected IEnumerator RiseBrokenGround()
        {
            brokenGroundRoot.parent = null;
            Color startColor = groundCracks.material.color;
            // The material's current color is the fade target; only the start copy gets zero
            // alpha, so the decal fades in to its authored tint.
            Color endColor = groundCracks.material.color;
            startColor.a = 0;
            groundCracks.material.color = startColor;

            Vector3 endPos = this.brokenGround.localPosition;
            this.brokenGround.localPosition -= Vector3.up * groundHeight;

            Vector3 startPos = this.brokenGround.localPosition;
            var riseDelta = 0f;
            // The clamp keeps t at 1 on the overshooting frame: a 0.5 s duration with 0.2 s frames
            // gives t values of 0.4, 0.8 and 1.0. A duration of zero or less skips the loop, and
            // the lines after it snap to the end state.
            while (riseDelta < this.groundRiseDuration)
            {
                riseDelta += Time.deltaTime;
                var t = Mathf.Clamp01(riseDelta / this.groundRiseDuration);
                var lerpValue = this.groundRiseCurve.Evaluate(t);
                this.brokenGround.localPosition = Vector3.Lerp(startPos, endPos, lerpValue);
                groundCracks.material.color = Color.Lerp(startColor, endColor, lerpValue);
                yield return null;
            }
            groundCracks.material.color = endColor;
            this.brokenGround.localPosition = endPos;
        }

        public override void RunDeathSequence()
        {
            base.StartCoroutine(this.SinkBrokenGround());
            base.StartCoroutine(this.SinkUnit());
        }

        protected IEnumerator SinkBrokenGround()
        {
            // From here on the ground follows the unit's transform.
            brokenGroundRoot.parent = transform;

            Vector3 startPos = this.brokenGround.localPosition;
            Vector3 endPos = this.brokenGround.localPosition - Vector3.up * groundHeight;
            Color startColor = groundCracks.material.color;
            Color endColor = startColor;
            endColor.a = 0;

            var sinkDelta = 0f;
            while (sinkDelta < this.groundSinkDuration)
            {
                sinkDelta += Time.deltaTime;
                var t = Mathf.Clamp01(sinkDelta / this.groundSinkDuration);
                var lerpValue = this.groundSinkCurve.Evaluate(t);
                this.brokenGround.localPosition = Vector3.Lerp(startPos, endPos, lerpValue);
                groundCracks.material.color = Color.Lerp(startColor, endColor, lerpValue);
                yield return null;
            }
            this.brokenGround.localPosition = endPos;
            // Reading .material earlier gave this renderer its own material instance, so it is
            // hidden and destroyed once fully faded.
            groundCracks.enabled = false;
            GameObject.Destroy(groundCracks.material);
        }
    }
}
