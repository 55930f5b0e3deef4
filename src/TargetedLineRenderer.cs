/*
 * Draws a world-space line from this object to an end point, with an optional effect transform and
 * particle system at that end. Play starts the line now or after startDelay, and while it is
 * visible Update keeps the three points and the end effect on the moving ends. When lineLifeTime
 * is positive a coroutine fades the material colour by lineFadeCurve, stops the end particles part
 * way through and calls Stop at the end. Otherwise the line stays until Stop is called.
 */
using UnityEngine;
using System.Collections;

public class TargetedLineRenderer : MonoBehaviour
{
	public bool playOnStart = false;
	public float startDelay = 0;
	public float lineLifeTime = 1;
	public AnimationCurve lineFadeCurve = AnimationCurve.Linear(0, 1, 1, 1);

	public Transform target;
	public Transform endPointEffect;
	public ParticleSystem endPointParticles;
	public float endPointOffset = 0;

	private bool isVisible = false;

	private LineRenderer lineRenderer;
	private int colorHash;
	private int scrollTimeHash;
	private Color startColor;
	private Color fadeColor;

	public bool useFixedEndPoint { get; set; }
	public Vector3 fixedEndPoint { get; set; }

	// Use this for initialization
	void Awake()
	{
		lineRenderer = GetComponent<LineRenderer>();
		colorHash = Shader.PropertyToID("_Color");
		scrollTimeHash = Shader.PropertyToID("_ScrollTimeOffset");
	}
	void Start()
	{
		if (lineRenderer != null)
		{
			if (lineLifeTime > 0)
			{
				// The faded colour keeps the material's RGB with zero alpha; it is captured only
				// when the line will fade.
				startColor = lineRenderer.material.GetColor(colorHash);
				fadeColor = new Color(startColor.r, startColor.g, startColor.b, 0);
			}

			lineRenderer.enabled = false;
		}

		if (playOnStart)
		{
			Play();
		}
	}

	public void Play()
	{
		if (startDelay > 0)
		{
			StartCoroutine(StartAfterDelay());
		}
		else
		{
			StartLine();
		}
	}

	private IEnumerator StartAfterDelay()
    {
        yield return new WaitForSeconds(startDelay);
        StartLine();
    }

	private void StartLine()
	{
		isVisible = true;

		if(lineRenderer != null && lineRenderer.material.HasProperty(scrollTimeHash))
		{
			// A random scroll offset between 0 and 3 keeps separate lines from scrolling in step.
			lineRenderer.material.SetFloat(scrollTimeHash,Random.Range(0f, 3f));
		}
		if (lineRenderer != null)
		{
			lineRenderer.positionCount = 3;
			lineRenderer.useWorldSpace = true;
			lineRenderer.SetPosition(0, transform.position);
			lineRenderer.SetPosition(2, GetEndPointPosition());
			lineRenderer.SetPosition(1, (lineRenderer.GetPosition(0) + lineRenderer.GetPosition(2)) * 0.5f);
			lineRenderer.enabled = true;
		}

		if (endPointEffect != null)
		{
			endPointEffect.position = GetEndPointPosition();
		}

		if (endPointParticles != null)
		{
			// Burn 0.01 seconds of Burst time in case we were still in a burst from last time we played
			endPointParticles.Simulate(0.01f);
			endPointParticles.Play();
		}

		if (lineLifeTime > 0)
		{
			StartCoroutine(LineSequence());
		}
	}

	IEnumerator LineSequence()
	{
		float lineProgress = 0;
		float particleStopTime = 1;
		if (endPointParticles != null)
		{
			var ma = endPointParticles.main;
			// Fraction of the lifetime after which particles stop: a 0.5 s particle duration and 2
			// s lifetime give (1 - 0.5) / 2 = 0.25, so they stop after 0.5 s; durations of 1 s or
			// more give 0.
			particleStopTime = Mathf.Clamp01((1 - ma.duration) / lineLifeTime);
		}
		while (lineProgress <= lineLifeTime)
		{
			lineProgress += Time.deltaTime;
			float t = Mathf.Clamp01(lineProgress / lineLifeTime);

			// Turn off particles when stop time has been reached, as they are timed to match the line fade
			if (endPointParticles != null && endPointParticles.isPlaying && t >= particleStopTime)
			{
				endPointParticles.Stop();
			}

			if (lineRenderer != null)
			{
				lineRenderer.material.SetColor(colorHash, Color.Lerp(fadeColor, startColor, lineFadeCurve.Evaluate(t)));
			}
			yield return null;
		}
		Stop();
	}

	public void Stop()
	{
		isVisible = false;
		// Clearing useFixedEndPoint means a fixed end point must be set again before each play.
		useFixedEndPoint = false;
		if (lineRenderer != null)
		{
			lineRenderer.enabled = false;
		}
		if (endPointParticles != null)
		{
			endPointParticles.Stop();
		}
	}

	Vector3 GetEndPointPosition()
	{
		// A fixed end point wins over the target, which wins over this default of 0.1 units ahead
		// along forward.
		Vector3 endPointPosition = transform.position + transform.forward * 0.1f;
		if (target != null)
		{
			// Pulls the end back toward this object by endPointOffset, e.g. 0.5 stops the line
			// half a unit before the target's centre.
			endPointPosition = target.position + Vector3.Normalize(transform.position - target.position) * endPointOffset;
		}

		if (useFixedEndPoint)
		{
			endPointPosition = this.fixedEndPoint;
		}

		return endPointPosition;
	}

	// Update is called once per frame
	void Update()
	{
		if (lineRenderer != null && isVisible)
		{
			lineRenderer.SetPosition(0, transform.position);
			lineRenderer.SetPosition(2, GetEndPointPosition());
			lineRenderer.SetPosition(1, (lineRenderer.GetPosition(0) + lineRenderer.GetPosition(2)) * 0.5f);
			if (endPointEffect != null)
			{
				endPointEffect.position = GetEndPointPosition();
				endPointEffect.LookAt(this.transform.position);
			}
		}
	}
}
