/*
 * An agent that scripted code moves through timed steps. MoveTo eases its local position toward a
 * point over a set time. RotateTo turns it about z so that its facing points at a target. When it
 * collides with another agent, it spawns an impact effect and reports the touch to that agent.
 * StopAllActions cancels these steps, resets rotation and particles, and deactivates the object.
 */
using UnityEngine;
using System.Collections;

public class Duffling : Agent
{
	public override int family { get { return Family.DUFFLING; } }
	
	//Particle
	public ParticleSystem chargeParticle;
	
	//Transform
	public Transform   chargeParticleBody;
	public Vector3 startPoint;
	
	//Speed
	public float speed;
	
	public DuffonPath path;
	
	//Audio
	public SFXSet          sound;
	
	//logic
	Agent    mLastCollisionAgent;
	Collider mLastCollisionCollider;
	Vector3  mLastCollisionPoint;
	
	//MonoBehaviour
	public void OnCollisionEnter(Collision collision)
	{
		Collider collider = collision.collider;
		// The Agent lookup is cached per collider, so repeated contacts with the same collider
		// skip GetComponent. A null result is cached too, and later contacts with that collider
		// are then ignored.
		if(mLastCollisionCollider != collider)
		{
			mLastCollisionCollider = collider;
			mLastCollisionAgent = collision.gameObject.GetComponent<Agent>();
		}
		
		if(mLastCollisionAgent != null)
		{
			Vector3 point = collision.contacts[0].point;
			World.current.SpawnAgentIfAvailable(Family.FX_DUFFON_IMPACT,point,Quaternion.identity);
			mLastCollisionPoint = point - body.position;
			
			mLastCollisionAgent.OnTouchMonster(this,point,3f);
		}
	}
	
	void Update()
	{
		if(chargeParticle != null)
		{
			// When facing left, the charge particle is mirrored on x and turned 180 degrees, so
			// its effect points backward from the flipped body.
			if(cockpit.face == Agent.FACE_LEFT)
			{
				chargeParticleBody.localScale = new Vector3(-1f,1f,1f);
				chargeParticleBody.localRotation = Quaternion.Euler(0f,0f,180f);
			}
			else
			{
				chargeParticleBody.localScale = new Vector3(1f,1f,1f);
				chargeParticleBody.localRotation =  Quaternion.identity;;
			}
		}
	}
	
	//Move
	public Coroutine MoveTo(Vector3 point,float sec)
	{
		return StartCoroutine(StepMoveTo(point,sec));
	}
	
	IEnumerator StepMoveTo(Vector3 point,float sec)
	{
		float timer = 0;
		Vector3 start = body.localPosition;
		while(true)
		{
			timer += Time.deltaTime;
			// With sec of 0, timer/0 is positive infinity, which clamps to 1, so the move
			// completes in its first frame.
			float progress = Mathf.Clamp01(timer/sec);
			body.localPosition = Vector3.Lerp(start,point,progress);
			if(progress >= 1)  break;
			yield return null;
		}
	}
	
	public Coroutine RotateTo(Vector3 point,float sec)
	{
		return StartCoroutine(StepRotateTo(point,sec));
	}
	
	IEnumerator StepRotateTo(Vector3 point,float sec)
	{
		Vector3 d = point - body.localPosition;
		
		Quaternion start = body.rotation;
		
		// body.right times the x scale is the direction the body visually faces; with scale x of
		// -1 it points left. The z-turn from that direction to d is applied on top of the current
		// rotation.
		Quaternion target = FromToRotation(body.right * body.localScale.x,d) * start;
		float timer = 0;
		while(true)
		{
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer/sec);
			body.rotation = Quaternion.Lerp(start,target,progress);
			if(progress >= 1)  break;
			yield return null;
		}
	}
	
	Quaternion FromToRotation(Vector3 a, Vector3 b)
	{
		float a1 = Mathf.Atan2(a.y,a.x);
		float b1 = Mathf.Atan2(b.y,b.x);
		float c1 = b1 - a1;
		// The angle difference in radians is converted to degrees and used as a rotation about z
		// only. For example, a facing of 0 and a target at 90 degrees gives Euler(0,0,90).
		return Quaternion.Euler(0,0,c1 * 57.29578f);
	}
	
	public override void StopAllActions()
	{
		StopAllCoroutines();
		body.rotation = Quaternion.identity;
		if(chargeParticle != null)
		{
			chargeParticle.Clear();
			chargeParticle.Stop(true);
		}
		SMMTools.SetActive(gameObject,false);
		base.StopAllActions();
	}
}
