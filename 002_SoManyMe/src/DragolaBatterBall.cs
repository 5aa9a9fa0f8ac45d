/*
 * A flying ball agent with a looping default animation and a trail particle. On death it spawns a
 * big bomb effect above itself, stops its trail and coroutines, then falls from its current
 * velocity under a fixed gravity of -30 for about two seconds before despawning.
 */
using UnityEngine;
using System.Collections;

public class DragolaBatterBall : Agent {

	public ParticleSystem trailParticle;
	public Animation clip;
	public GameObject plane;
	
	/// <summary>
	/// The starting velocity of the death fall in StepFallOffScreen.
	/// </summary>
	public Vector3 velocity;
	
	public override int family {
		get {
			return Family.BATTER_BALL;
		}
	}
	
	void Awake() {
		ReloadClip();
	}
	
	public void ReloadClip() {
		clip["Default Take"].wrapMode = WrapMode.Loop;
		clip["atk"].wrapMode = WrapMode.Once;
		clip["Flying"].wrapMode = WrapMode.Loop;
	}
	
	public override void OnDead () {
		World.current.SpawnAgent(Family.FX_BIG_BOMB, body.position + Vector3.up, Quaternion.identity);
		trailParticle.Stop(true);
		// Stops any running coroutine first, so a repeated death restarts the fall rather than
		// running two at once.
		StopAllCoroutines();
		StartCoroutine(StepFallOffScreen());
	} 
	
	public override void OnRegister () {
		base.OnRegister ();
		SMMTools.SetActive(plane, true);
		trailParticle.Stop(true);
		ReloadClip();
		clip.Play("Default Take");
	}
	
	public override void OnUnregister () {
		trailParticle.Stop(true);
		trailParticle.Clear();
		base.OnUnregister();
	}
	
	IEnumerator StepFallOffScreen() {
		Vector3 v = velocity;
		Vector3 g = new Vector3(0, -30f);
		Vector3 p = body.position;
		float timer = 0;
		while (true) {
			float dt = Time.deltaTime;
			timer += dt;
			v += g * dt;
			p += v * dt;
			body.position = p;
			yield return null;
			if (timer >= 2f) {
				break;
			}
		}
		
		World.current.DespawnAgent(this);
	}
	
	IEnumerator StepDead(float sec) {
		yield return new WaitForSeconds(sec);
		World.current.DespawnAgent(this);
	}
}
