/*
 * Holds four particle systems used by a mana boost effect.
 */
using UnityEngine;

public class ManaBoostEffect : MonoBehaviour
{
	public ParticleSystem primaryStartEffect;
	public ParticleSystem secondaryStartEffect;
	public ParticleSystem trailEffect;
	public ParticleSystem endEffect;
}
