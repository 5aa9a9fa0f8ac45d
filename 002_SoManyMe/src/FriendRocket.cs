/*
 * Play starts a coroutine that adds a random amount from zero to xRange and yRange to the
 * velocity, faces the body along it, then each frame applies acceleration, moves and spins it
 * until unregistering stops it.
 */
using UnityEngine;
using System.Collections;

public class FriendRocket : TimeoutParticle
{
	public float xRange;
	public float yRange;

	public Vector3 velocity = Vector3.zero;	
	public Vector3 acceleration = new Vector3(0,-10,0);
	
	public bool rotation=true;

	/// <summary>
	/// Z rotation by the angle difference in the XY plane; from up (90°) to (1,1) (45°) gives -45°.
	/// </summary>
	Quaternion FromToRotation(Vector3 a, Vector3 b) {
		float a1 = Mathf.Atan2(a.y, a.x);
		float a2 = Mathf.Atan2(b.y, b.x);
		float a3 = a2-a1;
		return Quaternion.Euler(0,0,a3*Mathf.Rad2Deg); 
	}
	
	public override void OnUnregister() {	
		StopAllCoroutines();
		base.OnUnregister();
	}
	
	IEnumerator StepPlayRocket()
	{
		Vector3 v = velocity;
		Vector3 a = acceleration;
		v.x += xRange*Random.value;
		v.y += yRange*Random.value;
		body.localRotation = FromToRotation(Vector3.up,v);
		
		for(;;) {
			float dt = Time.deltaTime;
			v += a*dt;
			body.position += v*dt;
			body.Rotate(Vector3.forward, Time.deltaTime*360);
			
			yield return null;
		}
	}
	
	public override void Play ()	{
		StartCoroutine(StepPlayRocket());
		base.Play();
	}
}
