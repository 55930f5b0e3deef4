/*
 * Animates a single arrow in three stages: an optional takeoff delay, flight along a quadratic
 * Bezier curve from startPosition, bent toward arcPosition, to endPosition, and a short settle
 * into a slightly tilted resting pose. The caller sets the position and timing properties and then
 * calls Initialize, which either starts flight at once or starts a delay coroutine. Update then
 * moves one way through waitingForTakeoff, inFlight, landed and landingProgress.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ArrowStormArrow : MonoBehaviour
    {
        public ParticleSystem landingEffect;
        public float halfLength = 0.8f;
        public float landingDuration = 0.25f;
        public float landedRotationOffset = 0.3f;
        public float landedHeightOffset = 0.7f;
        public AnimationCurve landingCurve = AnimationCurve.Linear(0.0f, 0.0f, 1f, 1f);

        public float takeoffDelay { get; set; }
        public float flightDuration { get; set; }
        public Vector3 startPosition { get; set; }
        public Vector3 arcPosition { get; set; }
        public Vector3 endPosition { get; set; }
        public Vector3 landedTarget { get; set; }
        public Vector3 landedPosition { get; set; }

        private bool waitingForTakeoff, inFlight;
        private float flightProgress;
        private bool landed;
        private float landingProgress;

        public void Initialize()
        {
            if (takeoffDelay <= 0.0f) {
                inFlight = true;
                waitingForTakeoff = false;
            } else {
                waitingForTakeoff = true;
                StartCoroutine(DelayTakeoff());
            }
            flightProgress = 0.0f;

            landed = false;
            landingProgress = 0.0f;

            // Faces the point one tenth of the way along the curve, so the arrow is aimed along
            // its path before the first Update moves it.
            transform.LookAt(GetQuadraticCoordinates(0.1f, startPosition, arcPosition, endPosition));
        }

        IEnumerator DelayTakeoff()
        {
            yield return new WaitForSeconds(takeoffDelay);
            waitingForTakeoff = false;
            inFlight = true;
        }

        public void Update()
        {
            if (waitingForTakeoff) {
                return;
            }

            if (inFlight) {
                flightProgress += Time.deltaTime;
                // The clamp to 1 means the frame that overshoots flightDuration still places the
                // arrow exactly on endPosition before flight ends.
                float progressToTarget = Mathf.Clamp01(flightProgress / flightDuration);

                // Orient properly.
                Vector3 arrowPosition = GetQuadraticCoordinates(progressToTarget, startPosition, arcPosition, endPosition);
                transform.LookAt(arrowPosition);
                transform.position = arrowPosition;

                if (flightProgress > flightDuration) {
                    inFlight = false;
                }
            } else if (!landed) {
                // Runs once, on the first frame after flight ends.
                landed = true;
                landingProgress = 0.0f;

                // Determine actual position to land in
                landedTarget = transform.position + (transform.forward * halfLength);
                Vector3 placementPosition = new Vector3(landedTarget.x, landedTarget.y, landedTarget.z);
                placementPosition.y += halfLength;
                placementPosition.x += Random.Range(-landedRotationOffset, landedRotationOffset);
                placementPosition.z += Random.Range(-landedRotationOffset, landedRotationOffset);
                landedPosition = placementPosition;

                if (landingEffect != null) {
                    landingEffect.Play();
                }

            } else if (landingProgress < landingDuration) {
                landingProgress += Time.deltaTime;
                float t = landingProgress / landingDuration;
                // Vector3.Lerp clamps t, so a last step that overshoots landingDuration still
                // stops at landedPosition.
                transform.position = Vector3.Lerp(endPosition, landedPosition, t);
                transform.LookAt(landedTarget);
            }
        }

        Vector3 GetQuadraticCoordinates(float t, Vector3 startPosition, Vector3 arcPosition, Vector3 endPosition)
        {
            // At t 0.5 the start, arc and end points are weighted 0.25, 0.5 and 0.25.
            return Mathf.Pow((1 - t), 2) * startPosition +
                    2f * t * (1 - t) * arcPosition +
                    Mathf.Pow(t, 2) * endPosition;
        }
    }
}
