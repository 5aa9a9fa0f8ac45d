/*
 * A flying enemy agent. It offers timed movement coroutines that callers can yield on: a straight
 * move, a swaying move, an eased dive and rotations. It also drives its animation, particles and
 * tint. When it collides with another agent, it spawns an impact effect and reports the touch. A
 * rocket hit sets hit, which ends DiveAndStopIfHit early, and goes to the registered
 * DuffonDelegate if there is one, otherwise to the base Agent. The tint coroutines share mTintId,
 * so a newly started one makes older ones stop.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class Duffon : Agent
{
	public override int family { get { return Family.DUFFON; } }
	
	//Animation
	public Animation clip;
	
	//Particle
	public ParticleEmitter   sleepParticle;
	public ParticleSystem    screamParticle;
	public ParticleSystem chargeParticle;
	public ParticleSystem deadParticle;
	
	//Transform
	public Transform   chargeParticleBody;
	
	//Move
	public float flySpeed = 8;
	
	//State
	public bool  hit;
	
	//Collider
	public Collider[] colliders;
	
	//Audio
	public SFXSet sound;
	public SFX    wingUpSound;
	
	//Tint
	int    mTintId;
	public Material material;
	
	Agent    mLastCollisionAgent;
	Collider mLastCollisionCollider;
	Vector3  mLastCollisionPoint;
	
	//delegate
	DuffonDelegate mDelegate;
	
	//logic
	Color mDefaultTintColor = Color.white;
	Color mTintColor;
	
	//MonoBehavir
	void Awake()
	{
		ReloadClip();
		// The agent registers itself with the current World as soon as it wakes.
		World.current.AddAgent(this);
	}
	
	public override void OnRegister()
	{
		ReloadClip();
		SetTintColor(Color.white);
	}
	
	public override void OnUnregister()
	{
		mDelegate = null;
		// Colliders are turned back on here, so one disabled through SetCollidersEnable does not
		// stay disabled after unregistering.
		SetCollidersEnable(true);
	}
	
	void ReloadClip()
	{
		clip["hit"].wrapMode    = WrapMode.Loop;
		clip["attack"].wrapMode = WrapMode.Once;
	}
	
	//Func
	public void SetCollidersEnable(bool value)
	{
		for(int i = colliders.Length - 1; i >= 0; i-- )
		{
			colliders[i].enabled = value;
		}
	}
	
	//Monobehavir
	public void OnCollisionEnter(Collision collision)
	{
		Collider collider = collision.collider;
		// The Agent lookup is cached per collider, so repeated contacts with the same collider
		// skip GetComponent. A null result is cached too.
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
	
	//Sound
	public void PlayWingUpSound()
	{
		sound.Play(wingUpSound);
	}
	
	public void Sleep()
	{
		sleepParticle.emit = true;
		clip.Play("sleep");
	}
	
	public void WakeUp()
	{
		sleepParticle.emit = false;
	}
	
	void Update()
	{
		// A scale x of -1 mirrors the body when facing left. The body and charge particle are
		// updated only when the facing actually changes.
		float scaleX = cockpit.face == Agent.FACE_LEFT ? -1 : 1;

		if(body.localScale.x != scaleX )
		{
			body.localScale = new Vector3(scaleX,1,1);
			if(chargeParticle != null)
			{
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
	}

	//Action
	public Coroutine MoveTo(Vector3 point)
	{
		Vector3 d = point - body.position;
		// The duration comes from distance over flySpeed. For example, 16 units at the default
		// flySpeed of 8 takes 2 seconds.
		return StartCoroutine(StepMoveTo(point,d.magnitude/flySpeed));
	}
	
	public Coroutine MoveTo(Vector3 point,float sec)
	{
		return StartCoroutine(StepMoveTo(point,sec));
	}
	
	IEnumerator StepMoveTo(Vector3 point,float sec)
	{
		float timer = 0;
		Vector3 start = body.position;
		while(true)
		{
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer/sec);
			body.position = Vector3.Lerp(start,point,progress);
			if(progress >= 1)  break;
			yield return null;
		}
	}
	
	public Coroutine SwayTo(Vector3 point,float sec)
	{
		return StartCoroutine(StepSwayTo(point,sec));
	}
	
	IEnumerator StepSwayTo(Vector3 point,float sec)
	{
		float timer = 0;
		Vector3 current = body.position;
		float sway = 0;
		Vector3 start = current;
		while(true)
		{
			float dt = Time.deltaTime;
			timer += dt;
			float progress = Mathf.Clamp01(timer/sec);
			current = Vector3.Lerp(start,point,progress);
			
			// PingPong gives a value from 0 to 1, and times 4 minus 2 gives a target from -2 to 2.
			// Lerping at 5*dt smooths the bob so it does not jump.
			float swayTarget = Mathf.PingPong(Time.time * 3,1) * 4 - 2;
			sway = Mathf.Lerp(sway,swayTarget,5 * dt);
			
			// The sway offset is still added on the last frame, so the final y is point.y plus the
			// current sway. The two-argument Vector3 sets z to 0.
			body.position = new Vector3(current.x,current.y + sway);
			if(progress >= 1)  break;
			yield return null;
		}
	}
	
		//Fly
	public Coroutine FlyTo(Vector3 point,float sec)
	{
		clip.CrossFade("flying");
		FaceTo(point);
		return MoveTo(point,sec);
	}
	
	public Coroutine FlyTo(Vector3 point)
	{
		clip.CrossFade("flying");
		FaceTo(point);
		return MoveTo(point);
	}
	
	IEnumerator StepDiveTo(Vector3 point,float sec)
	{
		float timer = 0;
		Vector3 start = body.position;
		while(true)
		{
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer/sec);
			
			float ix = 1 - progress;
			// This is a cubic ease-out, 1-(1-p)^3, fast at first and slowing near the end. At p =
			// 0.5 the body is already 0.875 of the way.
			body.position = Vector3.Lerp(start,point,1 - ix * ix * ix);
			
			if(progress >= 1)  break;
			yield return null;
		}
	}
	
	public Coroutine DiveTo(Vector3 point,float sec)
	{
		clip.CrossFade("dive");
		FaceTo(point);
		return StartCoroutine(StepDiveTo(point,sec));
	}
	
	public Coroutine DiveAndStopIfHit(Vector3 point,float sec)
	{
		clip.CrossFade("dive");
		FaceTo(point);
		return StartCoroutine(StepDiveAndStopIfHit(point,sec));
	}
	
	IEnumerator StepDiveAndStopIfHit(Vector3 point,float sec)
	{
		float timer = 0;
		Vector3 start = body.position;
		while(true)
		{
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer/sec);
			
			float ix = 1 - progress;
			body.position = Vector3.Lerp(start,point,1 - ix * ix * ix);
			
			if(progress >= 1)  break;
			yield return null;
			// hit is checked after the yield, so even when hit is already true the dive moves for
			// one frame before it stops.
			if(hit)  break;
		}
	}
	
	public override void StopAllActions()
	{
		StopAllCoroutines();
		SetTintColor(Color.white);
		if(chargeParticle != null)
		{
			chargeParticle.Stop(true);
			chargeParticle.Clear();
		}
		
		if(screamParticle != null)
		{
			screamParticle.Stop(true);
			screamParticle.Clear();
		}
		
		if(deadParticle != null)
		{
			deadParticle.Stop(true);
			deadParticle.Clear();
		}
		base.StopAllActions();
	}
	
	//Rotate
	Quaternion FromToRotation(Vector3 a, Vector3 b)
	{
		float a1 = Mathf.Atan2(a.y,a.x);
		float b1 = Mathf.Atan2(b.y,b.x);
		float c1 = b1 - a1;
		return Quaternion.Euler(0,0,c1 * 57.29578f);
	}
	
	public Coroutine RotateTo(Vector3 point,float sec)
	{
		return StartCoroutine(StepRotateTo(point,sec));
	}
	
	IEnumerator StepRotateTo(Vector3 point,float sec)
	{
		Vector3 d = point - body.position;
		
		Quaternion start = body.rotation;
		
		// body.right times the x scale is the visual facing, so a left-facing Duffon aims with its
		// mirrored front. The z-turn toward d is applied on top of the current rotation.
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
	
	public Coroutine RotateTo(Quaternion rotation,float sec)
	{
		return StartCoroutine(StepRotateTo(rotation,sec));
	}
	
	IEnumerator StepRotateTo(Quaternion rotation,float sec)
	{
		Quaternion start = body.rotation;
		float timer = 0;
		while(true)
		{
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer/sec);
			body.rotation = Quaternion.Lerp(start,rotation,progress);
			if(progress >= 1)  break;
			yield return null;
		}
	}
	
	//Tint
	public void SetTintColor(Color color)
	{
		mTintColor = color;
		material.SetColor("_Color",color);
	}
	
	IEnumerator StepLerpColor(Color targetColor,float sec)
	{
		// Each tint coroutine takes a new id, wrapping at 1024. Any older coroutine sees that its
		// pk no longer matches and stops.
		mTintId = (mTintId + 1) % 1024;
		int pk = mTintId;
		float timer = 0;
		while(true)
		{
			if(pk != mTintId)   break;
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer/sec);
			// The lerp starts from the live mTintColor, which each step updates, so the color
			// eases in quickly and still reaches targetColor exactly when progress hits 1.
			SetTintColor(Color.Lerp(mTintColor,targetColor,progress));
			if(progress >= 1)  break;
			yield return null;
		}
	}
	
	/// <summary>
	/// The tint moves toward targetColor for 0.2 seconds, then back toward the default for 0.2
	/// seconds, and repeats until a newer tint coroutine takes the id.
	/// </summary>
	IEnumerator StepHighlightColor(Color targetColor)
	{
		mTintId = (mTintId + 1) % 1024;
		int             pk = mTintId;
		Color c = mTintColor;
		float timer = 0;
		while(true)
		{
			timer = 0;
			while(timer < 0.2f)
			{
				if(pk != mTintId)  yield break;
				c = Color.Lerp(c,targetColor,8 * Time.smoothDeltaTime);
				SetTintColor(c);
				yield return null;
				timer += Time.deltaTime;
			}
			timer = 0;
			while(timer < 0.2f)
			{
				if(pk != mTintId)  yield break;
				c = Color.Lerp(c,mDefaultTintColor,8 * Time.smoothDeltaTime);
				SetTintColor(c);
				yield return null;
				timer += Time.deltaTime;
			}
		}
	}
	
	IEnumerator StepHighlightColor(Color targetColor,float sec)
	{
		// The pulse claims a new id first, and pk then captures that id. After sec seconds,
		// StepLerpColor takes another id, which ends the pulse, and fades back to the default over
		// 0.3 seconds.
		StartCoroutine(StepHighlightColor(targetColor));
		int pk = mTintId;
		float timer = 0;
		while(timer < sec)
		{
			if(pk != mTintId)  yield break;
			yield return null;
			timer += Time.deltaTime;
		}
		yield return StartCoroutine(StepLerpColor(mDefaultTintColor,0.3f));
	}
	
	public Coroutine HighlightColor(Color targetColor,float sec)
	{
		return StartCoroutine(StepHighlightColor(targetColor,sec));
	}
	
	public void SetDelegate(DuffonDelegate value)
	{
		mDelegate = value;
	}
	
	public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
	{
		// Gorilla rockets skip the hit flag and the delegate and always go to the base handling.
		if(rocket.family == Family.GORILLA_ROCKET)
		{
			base.OnHitRocket(rocket,hitPoint);
			return;
		}
		
		hit = true;
		if(mDelegate != null)
		{
			mDelegate.OnDuffonHitRocket(this,rocket,hitPoint);
		}
		else
		{
			base.OnHitRocket(rocket,hitPoint);
		}
	}
}
