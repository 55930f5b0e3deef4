using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a fixed pool of trails and, while active, activates one idle trail per emission tick; when
/// every trail is busy that tick emits nothing.
/// </summary>
public class TrailEmitter : MonoBehaviour
{
    public bool playOnStart;
    // Time delay before trails should start to emit once emitter starts.
    public float startDelay;
    // Object that is used as a trail for a given emitter.
    public TrailEmitterTrail trailTemplate;
    // Maximum number of trails that the emitter can produce at once.
    public int maxTrails;
    // Total duration that the emitter should emit for.
    public float emitterLifeTime;
    // Number of trails that should be emitted per second.
    public float trailsPerSecond;
    // Duration range of time that trails can exist for.
    public Vector2 trailLifeTime;
    // Radial distance range of trail origin from center of emitter.
    public Vector2 radiusOffset;
    // Shape that trail can from as they emit.
    public TrailEmitterShape shape;
    // Multiplier for radial offset range. 
    public float radiusScale { get; set; }

    /// <summary>
    /// Sphere places the origin anywhere on a sphere whose radius is picked from radiusOffset and
    /// multiplied by radiusScale.
    /// </summary>
    public enum TrailEmitterShape
    {
        Sphere,
        // Origin position is locked to upper hemisphere of given radius
        Hemisphere,
        // Origin position is locked to a flat circle.
        Circle,
        // Origin position is locked to a line passing through the center of the emitter.
        Line
    }

    private bool emitterValid;
    private bool emitterActive;
    private TrailEmitterTrail[] trails;
    private float emissionStopTime;
    private float nextEmissionTime;
    private List<TrailEmitterTrail> availableTrails = new List<TrailEmitterTrail>();
    private Coroutine emissionRoutine;

    void Start()
    {
        if (trailTemplate == null) {
            Debug.LogWarning("TrailEmitter missing reference for trailTemplate");
            emitterValid = false;
            return;
        }

        emitterValid = true;
        radiusScale = 1.0f;

        // The pool size is fixed here; changing maxTrails after Start has no effect, and zero
        // leaves the emitter running with nothing to show.
        trails = new TrailEmitterTrail[maxTrails];

        // Create a pool of tail emitter objects.
        for (int i = 0; i < trails.Length; i++) {
            // Each trail is cloned at the emitter's pose and parented to it, so emission points
            // are in the emitter's local space.
            trails[i] = (TrailEmitterTrail)Instantiate(trailTemplate, transform.position, transform.rotation);
            trails[i].transform.parent = transform;
            trails[i].Initialize(this);
        }
        // The template is hidden after cloning so that a template sitting in the scene does not
        // render as an extra trail.
        trailTemplate.gameObject.SetActive(false);

        if (playOnStart) {
            Play();
        }
    }

    public void Play()
    {
        // Check for delay and if needed launch coroutine.
        if (startDelay > 0.0f) {
            StartCoroutine(StartAfterDelay());
        } else {
            StartEmitter();
        }
    }


    IEnumerator StartAfterDelay()
    {
        yield return new WaitForSeconds(startDelay);
        StartEmitter();
    }

    /// <summary>
    /// Does nothing when Start found no template, so Play is harmless on a broken emitter.
    /// </summary>
    public void StartEmitter()
    {
        if (!emitterValid) {
            return;
        }

        // Start a coroutine to stop emitter after a time.
        if (emitterLifeTime > 0.0f) {
            StartCoroutine(StopAfterDelay());
        }

        // Must be set before EmitTrail, which returns at once while the emitter is inactive.
        emitterActive = true;

        // Only one emission loop may run; a pending tick from an earlier start is dropped.
        if (emissionRoutine != null) {
            StopCoroutine(emissionRoutine);
            emissionRoutine = null;
        }

        EmitTrail();
    }

    IEnumerator StopAfterDelay()
    {
        yield return new WaitForSeconds(emitterLifeTime);
        // Stop only clears the flag; trails already flying finish their own lifetime, and the
        // pending emission tick ends the loop.
        Stop();
    }

    public void Stop()
    {
        if (!emitterValid) {
            return;
        }

        emitterActive = false;
    }

    /// <summary>
    /// With trailsPerSecond at 10 the wait is 0.1 s; zero gives an infinite wait, so only the first
    /// trail is ever emitted.
    /// </summary>
    IEnumerator EmitAfterDelay()
    {
        yield return new WaitForSeconds(1.0f / trailsPerSecond);
        
        EmitTrail();
    }

    /// <summary>
    /// Each call schedules the next one, so this is a self-repeating loop that runs until
    /// emitterActive is false.
    /// </summary>
    private void EmitTrail()
    {
        if (!emitterActive) {
            return;
        }

        // Find all trails that aren't active.
        availableTrails.Clear();
        for (int i = 0; i < trails.Length; i++) {
            if (trails[i].active == false) {
                availableTrails.Add(trails[i]);
            }
        }

        // If a trail is available, have it start its emission.
        if (availableTrails.Count > 0) {
            availableTrails[0].Activate();
        }

        // Wait a small amount of time before trying to emit a new trail.
        emissionRoutine = StartCoroutine(EmitAfterDelay());
    }



    public Vector3 GetEmissionPoint()
    {
        // With radiusOffset (1, 2) and radiusScale 1.5 the point lies 1.5 to 3 units from the
        // center.
        Vector3 point = Random.onUnitSphere * (Random.Range(radiusOffset.x, radiusOffset.y) * radiusScale);

        if (shape == TrailEmitterShape.Hemisphere) {
            if (point.y < 0.0f) {
                // Mirrors points below the horizon instead of rerolling them, so the spread stays
                // even over the upper half.
                point = new Vector3(point.x, point.y * -1.0f, point.z);
            }
        } else if (shape == TrailEmitterShape.Circle) {
            point = new Vector3(point.x, 0.0f, point.z);
        } else if (shape == TrailEmitterShape.Line) {
            // The line length ignores radiusScale, unlike the other shapes.
            point = new Vector3(0.0f, 0.0f, Random.Range(radiusOffset.x, radiusOffset.y));
        }

        return point;
    }
}
