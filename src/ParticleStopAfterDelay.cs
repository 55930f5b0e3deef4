/*
 * Stops this object's particle system after a delay, started from Start with stopDelay when
 * beginAutomatically is set, or by SetStopDelay; each call runs its own timer.
 */
using UnityEngine;
using System.Collections;

public class ParticleStopAfterDelay : MonoBehaviour
{
	public bool beginAutomatically = false;
	public float stopDelay = 0;

	private ParticleSystem ps;

	private void Awake()
	{
		ps = GetComponent<ParticleSystem>();
	}

	private void Start()
	{
		if (beginAutomatically)
		{
			SetStopDelay(stopDelay);
		}
	}

	public void SetStopDelay(float delay)
	{
		StartCoroutine(StopAfterDelay(delay));
	}

	IEnumerator StopAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (ps != null)
			ps.Stop();
	}
}
