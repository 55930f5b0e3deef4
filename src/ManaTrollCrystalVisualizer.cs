/*
 * Switches a mana crystal from its idle look to its consumed look: it hides the mesh, stops the
 * idle particles and plays the consume particles.
 */
using UnityEngine;

public class ManaTrollCrystalVisualizer : MonoBehaviour
{
	public TrailRenderer trail;
	public MeshRenderer mesh;
	public ParticleSystem[] particles;
	public ParticleSystem[] consumeParticles;
	public Transform consumeEffectRoot;

	public Vector3 startPosition { get; set; }

	public void ConsumeCrystal(int teamIndex)
	{
		mesh.enabled = false;
		foreach(ParticleSystem particle in particles)
		{
			particle.Stop();
		}
		foreach (ParticleSystem particle in consumeParticles)
		{
			particle.Play();
		}
		// Multiplies the trail width by the object's x scale, so a scale of 2 doubles it; repeated
		// calls compound.
		trail.widthMultiplier *= transform.localScale.x;
	}
}
