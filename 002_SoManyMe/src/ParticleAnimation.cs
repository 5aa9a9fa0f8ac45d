/*
 * Plays the assigned particle system together with its child systems.
 */
using UnityEngine;

public class ParticleAnimation : MonoBehaviour {
	public ParticleSystem particle;
	public void PlayParticle()	{
		particle.Play(true);
	}
}
