/*
 * Rocket with two flights. The first Launch aims a ballistic arc at the player; any later Launch
 * aims at the juggernaut using the boss collision mask. Each arc is solved from gravity and a
 * chosen peak height, then integrated every frame until a hit. StepHoming also shifts the arc by
 * how far the target has moved. OnRegister puts the rocket back in the idle state, so a reused
 * instance starts again with a player launch.
 */
using UnityEngine;
using System.Collections;

public class JuggernautRocket : Rocket, IResettable {

	private const int STATE_IDLE = 0;
	private const int STATE_TARGET_PLAYER = 1;
	private const int STATE_TARGET_BOSS = 2;

	private int mState = STATE_IDLE;
	public Vector3 velocity = Vector3.zero;

	public float minRange;
	public float projectileHeight = 0;

	public float gravity = -30f;
	public float rotationSpeed = 3f;
	
	public ParticleSystem particle;
	public LayerMask playerCollisionMask;	// player register this rocket
	public LayerMask bossCollisionMask;		// boss register this rocket
	public LayerMask handlerMask;

	private Stone mLastStone = null;
	private Collider mLastCollider = null;
	private Agent mLastAgent = null;
	
	void Awake() {
		World.current.AddResettable(this);
	}
	
	public override void OnRegister() {
		base.OnRegister();
		velocity = Vector3.zero;
		mState = STATE_IDLE;
		collisionMask = playerCollisionMask;
	}
	
	public override void OnUnregister() {
		particle.Clear();
		StopAllCoroutines();
		base.OnUnregister();
	}
	
	void Update() {
		float seconds = Time.smoothDeltaTime;
		// Spins the body at rotationSpeed degrees per second, separately from the flight path.
		body.Rotate(0f, 0f, rotationSpeed * seconds);
	}
	
	public override void Launch() {
		StopAllCoroutines();
		
		if (mState == STATE_IDLE) {
			mState = STATE_TARGET_PLAYER;
			collisionMask = playerCollisionMask;
			StartCoroutine(StepNavigating(World.current.player, Vector3.zero));
		} else {
			mState = STATE_TARGET_BOSS;
			collisionMask = bossCollisionMask;

			Agent jugger = World.current.juggernaut;
			// A juggernaut more than 7 units away in x gets the tracking arc; a nearer one gets
			// the fixed arc. With no juggernaut, StepNavigating gets null and the rocket keeps its
			// current velocity under gravity.
			if (jugger != null) {
				float diff = jugger.origin.x - body.position.x;
				if (diff < -7 || 7 < diff) {
					StartCoroutine(StepHoming(jugger, 2f * Vector3.up));
					return;
				}
			}
			StartCoroutine(StepNavigating(World.current.juggernaut, 2f * Vector3.up));
		}
	}

	IEnumerator StepNavigating(Agent target, Vector3 offset) {
		if (target != null) {
			Vector3 end = target.origin + offset;
			Vector3 d = end - body.position;
			float dx = d.x;
			float dy = d.y;
			// Gaps smaller than minRange are widened to minRange with the same sign; a gap of
			// exactly zero stays zero.
			if (-minRange < dx && dx < 0f) {
				dx = -minRange;
			} else if (0 < dx && dx < minRange) {
				dx = minRange;
			}
			
			// dx와 velocity.x의 방향이 다르면, 완전히 ballistic 하지 않고 비행기처럼 비행하다가 목표물 위치를 향해 떨어진다.
			bool fly = (dx < 0 && velocity.x > 0) || (dx > 0 && velocity.x < 0);
			if (!fly) {
				// 위미 속도의 최소 단위
				// 단위: m/s
				float velocityUnit = 16;
				
				// Gravity must be negative for these roots and divisions. With 16 and -30, tUp2 is
				// 0.533 s and the default peak is 256/60 ≈ 4.27. The peak is raised to 1.4·dy or
				// 0.3·|dx| when either is larger.
				float tUp2 = velocityUnit / -gravity;
				float sUp = 0;
				if (projectileHeight != 0) {
					sUp = projectileHeight;
				} else {
					sUp = velocityUnit * tUp2 + gravity * tUp2 * tUp2 / 2f;
					sUp = Mathf.Max(sUp, dy * 1.4f);
					sUp = Mathf.Max(sUp, Mathf.Abs(dx) * 0.3f);
				}
				
				// Finds the speed that reaches the peak, then the rise time and the fall time to
				// target height. For dx 20 and dy 2 the peak is 6, vertical speed ≈ 18.97, tUp ≈
				// 0.63, tDown ≈ 0.52 and horizontal speed ≈ 17.4.
				float verticalSpeed = Mathf.Sqrt(-2f * sUp * gravity);
				float tUp = -verticalSpeed / gravity;
				float sDown = sUp - dy;
				float tDown = Mathf.Sqrt(-2f * sDown / gravity);
				// A target above the peak makes the fall distance negative and its root NaN; the
				// fall time then counts as zero.
				if (float.IsNaN(tDown)) {
					tDown = 0;
				}
				float t = tUp + tDown;
				float horizontalSpeed = dx / t;
				
				const float constraintMinSpeed = -30;
				const float constraintMaxSpeed = 30;
				if (horizontalSpeed < constraintMinSpeed) {
					horizontalSpeed = constraintMinSpeed;
				} else if (horizontalSpeed > constraintMaxSpeed) {
					horizontalSpeed = constraintMaxSpeed;
				}
				velocity = new Vector3(horizontalSpeed, verticalSpeed);
			}
		}
		
		// Free flight under gravity, ended only when the coroutine is stopped.
		while (true) {
			float dt = Time.deltaTime;
			velocity.y += gravity * dt;
			Vector3 distance = velocity * dt;
			Move(distance.normalized, distance.magnitude);
			
			yield return null;
		}
	}

	IEnumerator StepHoming(Agent target, Vector3 offset) {
		Vector3 start = body.position;
		Vector3 end = target.origin + offset;
		Vector3 d = end - start;
		
		float dx = d.x;
		float dy = d.y;

		// 위미 속도의 최소 단위
		// 단위: m/s
		float velocityUnit = 16;
		
		float tUp2 = velocityUnit / -gravity;
		float sUp = 0;
		if (projectileHeight != 0) {
			sUp = projectileHeight;
		} else {
			sUp = velocityUnit * tUp2 + gravity * tUp2 * tUp2 / 2f;
			sUp = Mathf.Max(sUp, dy * 1.4f);
			sUp = Mathf.Max(sUp, Mathf.Abs(dx) * 0.3f);
		}
		
		float verticalSpeed = Mathf.Sqrt(-2f * sUp * gravity);
		float tUp = -verticalSpeed / gravity;
		float sDown = sUp - dy;
		float tDown = Mathf.Sqrt(-2f * sDown / gravity);
		if (float.IsNaN(tDown)) {
			tDown = 0;
		}
		float totalTime = tUp + tDown;
		float horizontalSpeed = dx / totalTime;
		
		const float constraintMinSpeed = -30;
		const float constraintMaxSpeed = 30;
		if (horizontalSpeed < constraintMinSpeed) {
			horizontalSpeed = constraintMinSpeed;
		} else if (horizontalSpeed > constraintMaxSpeed) {
			horizontalSpeed = constraintMaxSpeed;
		}
		velocity = new Vector3(horizontalSpeed, verticalSpeed);

		float timer = 0;
		Vector3 current = start;
		while (true) {
			float dt = Time.deltaTime;
			timer += dt;
			
			velocity.y += gravity * dt;
			Vector3 expect = target.origin + offset;
			// diff is how far the target has moved since launch.
			Vector3 diff = expect - end;
			current += velocity * dt;
			
			float progress = Mathf.Clamp01(timer / totalTime);
			// The arc is shifted by the target's movement in proportion to elapsed time, so the
			// full shift applies at the planned landing time; a target that moved 3 units adds 1.5
			// halfway.
			Vector3 n = current + diff * progress;
			Vector3 distance = n - body.position;
			Move(distance.normalized, distance.magnitude);
			
			if (progress >= 1) {
				break;
			}
			
			yield return null;
		}

		// After the planned time, the rocket keeps its velocity under gravity with no further
		// tracking.
		while (true) {
			float dt = Time.deltaTime;
			velocity.y += gravity * dt;
			Vector3 distance = velocity * dt;
			Move(distance.normalized, distance.magnitude);
			
			yield return null;
		}
	}

	protected override void OnRocketHitObject(Collider collider, Vector3 hitPoint) {
		if (mLastCollider != collider) {
			mLastCollider = collider;
			mLastStone = null;
			mLastAgent = null;
			
			GameObject go = collider.gameObject;
			int layer = go.layer;
			if (layer == World.BLOCK_LAYER || layer == World.BLOCK_HITAREA_LAYER) {
				mLastStone = go.GetComponent<Stone>();
			} else if ((handlerMask.value & (1 << layer)) > 0) {
				mLastAgent = go.GetComponent<Agent>();
			}
		}
		
		if (mDeactivated) {
			Explode(hitPoint);
			return;
		}
		
		if (mLastStone != null) {
			// Spring stones are destroyed but the rocket keeps flying; any other stone also
			// explodes it.
			if (mLastStone.family == Family.SPRING_STONE) {
				mLastStone.OnHitRocket(this, hitPoint);
				World.current.SpawnAgent(Family.FX_ROCK_BOMB, mLastStone.body.position, Quaternion.identity);
				World.current.CallbackStone(mLastStone);
			} else {
				World.current.SpawnAgent(Family.FX_ROCK_BOMB, mLastStone.body.position, Quaternion.identity);
				World.current.CallbackStone(mLastStone);
				Explode(hitPoint);
			}
			return;
		}
		
		if (mLastAgent != null) {
			mLastAgent.OnHitRocket(this, hitPoint);
			return;
		}

		Explode(hitPoint);
	}

	void OnCollisionEnter(Collision collision) {
		if (mState == STATE_TARGET_BOSS) {
			// In the boss flight only layer 9 contacts count; if a contact has no points, the
			// previous hit point is reused.
			if (collision.gameObject.layer != 9) {
				return;
			}

			if (collision.contacts.Length > 0) {
				mLastHitPoint = collision.contacts[0].point;
			}
			
			OnRocketHitObject(collision.collider, mLastHitPoint);
		}
	}

	public override void Explode(Vector3 hitPoint) {
		World.current.SpawnAgent(Family.FX_SHOT_EXPLODE, hitPoint, Quaternion.identity);
		base.Explode(hitPoint);
	}

	public void OnResetLevel() {
		World.current.DespawnAgent(this);
	}
}
