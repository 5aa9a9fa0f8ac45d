/*
 * Starts its particle system on Play and stops it, children included, when unregistered.
 */
using UnityEngine;

public class ShurikenParticle : TimeoutParticle {
	public ParticleSystem particle;
	
	public override void Play () {
		base.Play();
		particle.Play();
	}
	
	public override void OnUnregister ()
	{
		particle.Stop(true);
		base.OnUnregister();
		
	}
}
