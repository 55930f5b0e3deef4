/*
 * Turns off play-on-awake and lets callers set the particle system's duration, then play it.
 */
using UnityEngine;

public class ParticleDurationModifier : MonoBehaviour
{
	private ParticleSystem ps;

	public bool subtractLifetime = false;

	private void Awake()
	{
		ps = GetComponent<ParticleSystem>();
		if (ps)
		{
			ParticleSystem.MainModule main = ps.main;
			main.playOnAwake = false;
		}
	}

	public void SetParticleDuration(float duration, bool playNow = true)
	{
		if (ps)
		{
			ParticleSystem.MainModule main = ps.main;
			if (subtractLifetime)
			{
				// E.g. 3 s requested with a constant 1 s lifetime gives 2 s of emission, so
				// particles die by 3 s.
				duration -= main.startLifetime.constant;
			}
			
			main.duration = duration;
			if (playNow)
			{
				ps.Play();
			}
		}
	}
}
