/*
 * Turns off play-on-awake on this object's particle system so it starts only when
 * SetParticleLifetime sets a constant start lifetime and plays it.
 */
using UnityEngine;

public class ParticleLifetimeModifier : MonoBehaviour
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

	public void SetParticleLifetime(float lifeTime, bool playNow = true)
	{
		if (ps)
		{
			ParticleSystem.MainModule main = ps.main;
			main.startLifetime = lifeTime;
			if (playNow)
			{
				ps.Play();
			}
		}
	}
}
