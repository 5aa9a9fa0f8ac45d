/*
 * Drives a fireball that homes in on its target (Foban) until it is deflected. After Launch,
 * Update adds acceleration, pulls the ball toward the target with a force that falls off with the
 * squared distance, caps the speed and spins it. After BounceBack it flies straight instead. Its
 * life is tracked against the camera: it explodes if it is not seen within 5 s, and it despawns 2
 * s after leaving view. Collisions go through OnRocketHitObject, and every explosion leaves the
 * agent in place for 2 s before it despawns.
 */
using UnityEngine;
using System.Collections;

public class FobanFireBall : Rocket, IResettable
{
	public float springness = 10f;
	public float randomRotationSpeed = 360f;
	public float maxSpeed = 20f;
	
	public Vector3 velocity;
	public Vector3 acceleration;

	public SFX volcanoRockHit;
	public SFXSet sound;

	/// <summary>
	/// IDLE and DEAD both make Update do nothing; only Launch and BounceBack make the ball move.
	/// </summary>
	int mState = STATE_IDLE;
	float mRotationSpeed;
	float mMaxSpeedSquared;
	public float rotationDirection = 1f;
	
	public ParticleSystem particle;
	
	const int STATE_IDLE = 0;
	const int STATE_BEFORE_HIT_FOBAN = 1;
	const int STATE_BOUNCE_BACK = 2;
	const int STATE_DEAD = 100;
	
	const int LIFE_ENTERING_CAMERA = 0;
	const int LIFE_IN_CAMERA = 1;
	const int LIFE_OUTSIDE_CAMERA = 2;
	int mLife = LIFE_ENTERING_CAMERA;
	float mLifeTimer = 0;
	
	public GameObject plane;

	public bool debugFoban;
	
	public override int family {
		get { return Family.FOBAN_FIREBALL; }
	}
	
	public LayerMask handlerMask;

	#region MonoBehaviour
	
	void Awake()
	{
		World.current.AddResettable(this);
		// Cached once here, so the cap in Update follows the maxSpeed value at Awake time, while
		// BounceBack reads maxSpeed directly.
		mMaxSpeedSquared = maxSpeed * maxSpeed;
	}
	
	#endregion
	
	#region Rocket
	
	public override void Launch()
	{
		mLife = LIFE_ENTERING_CAMERA;
		mLifeTimer = 0f;
		mState = STATE_BEFORE_HIT_FOBAN;
		// (value+3)/4 lies in [0.75, 1], so a randomRotationSpeed of 360 gives 270 to 360 degrees
		// per second in rotationDirection.
		mRotationSpeed = randomRotationSpeed * ((Random.value + 3) / 4) * rotationDirection;
		particle.Play(true);
	}
	
	public void BounceBack()
	{
		// Only the first deflection counts; later calls are ignored.
		if (mState == STATE_BOUNCE_BACK) return;
		// mLifeTimer is not reset here, so the 5 s limit counts on from the time spent before the
		// ball first became visible.
		mLife = LIFE_ENTERING_CAMERA;
		mState = STATE_BOUNCE_BACK;
		
		// n points from the target's centre to the ball.
		Vector3 d = body.position - target.position;
		Vector3 n = d.normalized;
		float speed = velocity.magnitude;
		Vector3 forward = velocity.normalized;
		
		float f = Vector3.Dot(n, -forward) * 2;
		// This is the mirror reflection forward − 2(n·forward)n; a ball hitting head-on returns
		// along its own path.
		Vector3 reflect = (n * f + forward).normalized;
		
		World.current.SpawnAgent(Family.FX_FIREBALL_REFLECT, target.position + n * 3.7f, Quaternion.identity);
		float s = speed * 0.75f;
		// Speed drops to 75%, capped at maxSpeed: 16 becomes 12, and 30 becomes 22.5, capped to
		// 20.
		velocity = reflect * (s < maxSpeed ? s : maxSpeed);
	}
	
	public override void OnRegister()
	{
		base.OnRegister();
		// Turns the plane back on after Explode turned it off, since the agent is reused.
		SMMTools.SetActive(plane, true);
		debugFoban = false;
	}
	
	public override void OnUnregister ()
	{
		StopAllCoroutines();
		sound.RemoveAllSources();
		// Going back to IDLE stops Update from moving a pooled ball.
		mState = STATE_IDLE;
		target = null;

		particle.Stop(true);
		particle.Clear();

		base.OnUnregister();
	}
	
	public void ExplodeWithoutSound(Vector3 hitPoint)
	{
		// The DEAD guard keeps a second hit from spawning another impact or starting another
		// despawn timer.
		if (mState == STATE_DEAD) return;
		mState = STATE_DEAD;
		
		sound.Play(volcanoRockHit);
		World.current.SpawnAgent(Family.FX_ROCKET_IMPACT, hitPoint, Quaternion.identity);
		SMMTools.SetActive(plane, false);
		
		particle.Stop(true);
		
		StartCoroutine(StepDead());
	}
	
	public override void Explode (Vector3 hitPoint)
	{
		if (mState == STATE_DEAD) return;
		mState = STATE_DEAD;
		
		sound.Play(volcanoRockHit);
		World.current.SpawnAgent(Family.FX_ROCKET_IMPACT, hitPoint, Quaternion.identity);
		SMMTools.SetActive(plane, false);
		
		particle.Stop(true);
		
		StartCoroutine(StepDead());
	}

	IEnumerator StepDead() {
		yield return new WaitForSeconds(2f);
		World.current.DespawnAgent(this);
	}
	
	protected override void OnRocketHitObject (Collider sender, Vector3 hitPoint)
	{
		int layer = sender.gameObject.layer;
		if (layer == World.AGENT_LAYER) {
			Rocket rocket = sender.GetComponent<Rocket>();
			
			// Hitting another rocket on the agent layer explodes both.
			rocket.Explode(hitPoint);
			Explode(hitPoint);
		}else if (mDeactivated) {
			Explode(hitPoint);
		}else {
			// A layer number becomes its mask bit; layer 9 gives 512, which is tested against
			// handlerMask.
			int layermask = (1 << layer);
			if ((handlerMask.value & layermask) > 0) {
				Agent a = sender.GetComponent<Agent>();
				if (a != null) {
					// Agents on a handler layer decide what happens to the ball (a deflection or
					// an explosion) instead of it exploding here.
					a.OnHitRocket(this, hitPoint);
				}else {
					Explode(hitPoint);
				}
			}else {
				Explode(hitPoint);
			}
		}
	}
	
	#endregion
	
	#region MonoBehaviour
	
	void Update()
	{
		if (mState == STATE_DEAD) return;
		if (mState == STATE_IDLE) return;
		
		float dt = Time.deltaTime;
		
		if (mLife == LIFE_ENTERING_CAMERA) {
			if (World.camera.IsPointVisible(body.position)) {
				mLife = LIFE_IN_CAMERA;
			}
			mLifeTimer += dt;
			// A ball that never becomes visible within 5 s explodes.
			if (mLifeTimer > 5f) {
				Explode();
			}
		} else if (mLife == LIFE_IN_CAMERA) {
			if (!World.camera.IsPointVisible(body.position, 3f)) {
				mLife = LIFE_OUTSIDE_CAMERA;
				mLifeTimer = 0f;
				particle.Stop(true);
				// Returns before moving, so once out of view the ball stays still until it
				// despawns 2 s later.
				return;
			}
		} else if(mLife == LIFE_OUTSIDE_CAMERA) {
			mLifeTimer += dt;
			if (mLifeTimer > 2f) {
				World.current.DespawnAgent(this);
			}
			return;
		}
		
		velocity += acceleration * dt;
		
		if (mState == STATE_BEFORE_HIT_FOBAN) {
			if (target != null) {
				Vector3 minus = target.position - body.position;
				float distSqr = minus.sqrMagnitude;
				if (distSqr > 0f) {
					// The pull is added once per frame without dt: with springness 10 at distance
					// 2, each frame adds 2.5 toward the target.
					velocity += springness/distSqr * minus.normalized;
				}
			}
			if (velocity.sqrMagnitude > mMaxSpeedSquared) {
				velocity = velocity.normalized * maxSpeed;
			}
			
			body.Rotate(0f, 0f, mRotationSpeed * dt);
			
			Vector3 translate = velocity * dt;
			Move(translate.normalized, translate.magnitude);
		} else if (mState == STATE_BOUNCE_BACK) {
			Vector3 translate = velocity * dt;
			Move(translate.normalized, translate.magnitude);
		}
	}
	
	#endregion
		
	public void OnResetLevel()
	{
		StopAllCoroutines();
		// On a level reset every fireball is despawned outright, whatever its state.
		World.current.DespawnAgent(this);
	}
}
