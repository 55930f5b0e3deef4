/*
 * Turns off play-on-awake on this object's particle system so it starts only when
 * SetParticleStartDelay sets a new start delay and plays it.
 */
using UnityEngine;

public class ParticleDelayModifier : MonoBehaviour
{
	private ParticleSystem ps;

	private void Awake()
	{
		ps = GetComponent<ParticleSystem>();
		if (ps)
		{
			ParticleSystem.MainModule main = ps.main;
			main.playOnAwake = false;
		}
	}

	public void SetParticleStartDelay(float delay, bool playNow = true)
	{
		if (ps)
		{
			ParticleSystem.MainModule main = ps.main;
			main.startDelay = delay;
			if (playNow)
			{
				ps.Play();
			}
		}
	}
}
