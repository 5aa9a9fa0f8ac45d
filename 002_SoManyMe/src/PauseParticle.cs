/*
 * Restarts the particle system on enable and advances it each frame by real elapsed time, so it
 * runs independently of the game's time scale.
 */
using UnityEngine;

public class PauseParticle : MonoBehaviour 
{
	public ParticleSystem particle;
	private float mLastTime;

	void OnEnable()
	{
		particle.Stop(true);
		particle.Clear();
		particle.Play(true);
		mLastTime = Time.realtimeSinceStartup;
	}

	void Update () 
	{
		float realTimeDelta = Time.realtimeSinceStartup - mLastTime;
		particle.Simulate(realTimeDelta, true, false);
		mLastTime = Time.realtimeSinceStartup;
	}
}
