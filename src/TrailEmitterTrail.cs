using UnityEngine;

/// <summary>
/// One pooled trail that moves between the emitter center and a random emission point, fading by
/// fadeCurve.
/// </summary>
public class TrailEmitterTrail : MonoBehaviour
{
    // Flag for denoting this tail is active and moving.
    public bool active { get; set; }
    // Total time the trail should be alive.
    public float lifeTime { get; set; }
    // Current progress (in seconds) the tail has been active for.
    public float lifeProgress { get; set; }
    // Reference to parent emitter.
    public TrailEmitter parentEmitter { get; set; }

    // Direction for trail to move away from the source. False is move towards.
    public bool moveOutward;
    // Curve for fading out the trail.
    public AnimationCurve fadeCurve = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);

    private TrailRenderer trailRenderer;
    private Transform trailTransform;
    private Color trailBaseColor;
    private Color trailFadeColor;
    private Vector3 emitPos;


    /// <summary>
    /// Must run before Activate or Update, because both use the renderer and colors cached here.
    /// </summary>
    public void Initialize(TrailEmitter parent)
    {
        parentEmitter = parent;
        active = false;

        trailRenderer = GetComponentInChildren<TrailRenderer>();
        trailRenderer.sortingLayerName = "Effects";
        trailTransform = trailRenderer.GetComponent<Transform>();
        // Reading material gives this trail its own material instance, so the per-trail color
        // fades do not leak into other trails.
        trailBaseColor = trailRenderer.material.GetColor("_Color");
        // Same color with zero alpha; fading lerps toward it.
        trailFadeColor = new Color(trailBaseColor.r, trailBaseColor.g, trailBaseColor.b, 0.0f);

        trailRenderer.enabled = false;
    }

    void Update()
    {
        if (!active) {
            return;
        }

        // Advance movement and check for completion.
        if (lifeProgress <= lifeTime) {

            // lifeProgress can pass lifeTime by one frame, so trailProgress may go slightly above
            // 1 on the final step.
            lifeProgress += Time.deltaTime;

            // Advance movement from trail source.
            float trailProgress = lifeProgress / lifeTime;
            if (moveOutward) {
                trailTransform.localPosition = Vector3.Lerp(Vector3.zero, emitPos, trailProgress);
            } else {
                trailTransform.localPosition = Vector3.Lerp(emitPos, Vector3.zero, trailProgress);
            }

            // Advance fade.
            trailRenderer.material.SetColor("_Color", Color.Lerp(trailFadeColor, trailBaseColor, fadeCurve.Evaluate(trailProgress)));

        } else {
            // Emission is complete, reset.
            Deactivate();
        }

    }

    public void Activate()
    {
        // Assign needed non-modifiable values.
        lifeTime = Random.Range(parentEmitter.trailLifeTime.x, parentEmitter.trailLifeTime.y);
        lifeProgress = 0.0f;
        transform.parent = parentEmitter.transform;
        emitPos = parentEmitter.GetEmissionPoint();
        // Point trail at destination.
        transform.LookAt(transform.position + emitPos);

        // Move trail to correct initial position.
        float emitDist = Vector3.Distance(Vector3.zero, emitPos);
        if (moveOutward) {
            trailTransform.localPosition = Vector3.zero;
        } else {
            // An inward trail starts at the emission point and moves toward the
            // center.
            trailTransform.localPosition = emitPos;
        }

        trailRenderer.enabled = true;
        trailRenderer.material.SetColor("_Color", trailBaseColor);
        // Clears the old trail geometry so a reused trail does not draw a line from where it last
        // ended.
        trailRenderer.Clear();

        active = true;
    }

    public void Deactivate()
    {
        active = false;
        trailRenderer.enabled = false;
    }
}
