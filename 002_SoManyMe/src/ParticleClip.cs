/*
 * Starts the particle system and the emitter, whichever of the two are set, on the first update of
 * each scene run. It stops them once clip progress reaches 1.
 */
using UnityEngine;

public class ParticleClip : SceneItemClip {

	public ParticleSystem particle;
	public ParticleEmitter emitter;

	bool mHasDone;

	public override void OnSceneStart () {
		base.OnSceneStart ();
		mHasDone = false;
	}

	public override void OnSceneUpdate (float sceneTime)
	{
		if (!mHasDone) {
			mHasDone = true;

			if (particle != null) {
				particle.Play();
			}
			if (emitter != null) {
				emitter.emit = true;
			}
		}

		if (GetProgress(sceneTime) >= 1) {
			if (particle != null) {
				particle.Stop();
			}
			if (emitter != null) {
				emitter.emit = false;
			}
		}
	}
}
