/*
 * Animates the object around the local position and rotation captured in Awake, rebuilding the
 * pose from them each frame: a sine bob along Y, or, only when bobbing is off, a fresh random
 * offset within jitterMagnitude, plus a sine swing of yaw.
 */
using UnityEngine;

public class FloatingObject : MonoBehaviour
{
	public bool useHeight = true;
	public float heightMagnitude = 1.0f;
	public float heightFrequency = 1;

	public bool useJitter = false;
	public float jitterMagnitude = 0.1f;

	public bool useRotate = true;
	public float rotationAngle;
	public float rotationFrequency;

	public bool useRandomTimeOffset = true;

	private Vector3 startingPosition;
	private Vector3 startingRotation;
	private float timeOffset;

	void Awake()
	{
		startingPosition = transform.localPosition;
		startingRotation = transform.localEulerAngles;
		if (useRandomTimeOffset)
		{
			// A random phase up to π/2 keeps copies from moving in step.
			timeOffset = Random.value * (Mathf.PI / 2.0f);
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (useHeight)
		{
			// heightFrequency scales speed: the sine period is 2 pi / heightFrequency seconds.
			transform.localPosition = startingPosition + Vector3.up * heightMagnitude * Mathf.Sin(Time.time * heightFrequency + timeOffset);
		}
		else if (useJitter)
		{
			transform.localPosition = startingPosition + Random.insideUnitSphere * jitterMagnitude;
		}

		if (useRotate)
		{
			transform.localEulerAngles = startingRotation + Vector3.up * rotationAngle * Mathf.Sin(Time.time * rotationFrequency + timeOffset);
		}
	}
}
