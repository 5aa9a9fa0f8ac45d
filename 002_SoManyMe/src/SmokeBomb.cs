/*
 * On Play, sends Explode to the bomb object if one is set and calls Emit on every emitter before
 * the timed despawn.
 */
using UnityEngine;

public class SmokeBomb : TimeoutParticle {
	
	public GameObject bomb;
	public ParticleEmitter[] emitters;
	
	public override void Play ()	{
		if(bomb != null) {
			bomb.SendMessage("Explode");
		}
		for(int i = emitters.Length-1; i>=0; i--) {
			emitters[i].Emit();
		}
		base.Play();
	}
}
