/*
 * Missile that flies straight along its launch direction for launchHeight units, then turns toward
 * a point captured from target at launch, then keeps flying straight until it hits something.
 * Launch restarts this chain of coroutines, and OnUnregister stops it and hides the aimer. Hit
 * handling classifies each new collider once. It then destroys a stone, passes the hit to an
 * agent, or explodes.
 */
using UnityEngine;
using System.Collections;

public class JuggernautMissile : Rocket, IResettable {

	public override int family {
		get {
			return Family.JUGGERNAUT_MISSILE;
		}
	}
	
	public float launchHeight = 5f;
	public float springness = 10f;

	private Vector3 mAimerPoint;
	public Transform aimer;
	public LayerMask handlerMask;

	private Stone mLastStone = null;
	private Collider mLastCollider = null;
	private Agent mLastAgent = null;
	private bool mLastIgnore = false;

	public SFXSet sound;
	public SFX missileImpactSound;

	void Awake() {
		World.current.AddResettable(this);
	}
	
	public override void OnUnregister() {
		SMMTools.SetActive(aimer.gameObject, false);

		StopAllCoroutines();
		base.OnUnregister();
	}
	
	public override void Launch() {
		StopAllCoroutines();
		StartCoroutine(StepNavigating());
	}
	
	private Quaternion FromRightToRotation(Vector3 b) {
		float a = Mathf.Atan2(b.y, b.x);
		return Quaternion.Euler(0f, 0f, a * 57.29578f);
	}
	
	IEnumerator StepNavigating() {
		// The aim point is taken once; later target movement does not move it.
		mAimerPoint = target.position;
		aimer.position = mAimerPoint;
		SMMTools.SetActive(aimer.gameObject, true);

		// Time to cover launchHeight at speed: 5 at speed 10 gives 0.5 seconds.
		yield return StartCoroutine(StepRunLine(direction, launchHeight / speed));

		if (target) {
			yield return StartCoroutine(StepRunHoming());
		}
		
		// Passes the field direction, which homing left along the missile's last heading.
		yield return StartCoroutine(StepRunLine(direction, 100f));
	}
	
	IEnumerator StepRunHoming() {
		while (true) {
			float dt = Time.deltaTime;
			Vector3 delta = mAimerPoint - body.position;
			float squaredLength = delta.sqrMagnitude;
			// Homing ends within 2 units of the aim point (4 squared).
			if (squaredLength <= 4f) {
				break;
			}

			Quaternion expect = FromRightToRotation(delta);
			// Turns a springness*dt fraction of the way toward the aim point each frame, then
			// moves along the new heading.
			body.rotation = Quaternion.Lerp(body.rotation, expect, springness * dt);

			direction = body.right;
			Move(direction, speed * dt);
			
			aimer.position = mAimerPoint;
			aimer.rotation = Quaternion.identity;
			
			yield return null;
		}
	}
	
	IEnumerator StepRunLine(Vector3 direction, float sec) {
		float timer = 0f;
		while (timer < sec) {
			float dt = Time.deltaTime;
			timer += dt;
			Move(direction, speed * dt);
			aimer.position = mAimerPoint;
			
			float y = body.position.y;
			// Leaving the height band -10..100 explodes the missile.
			if (y < -10 || y > 100) {
				Explode();
				break;
			}
			
			yield return null;
		}
	}

	protected override void OnRocketHitObject(Collider collider, Vector3 hitPoint) {
		if (mLastCollider != collider) {
			mLastCollider = collider;
			mLastStone = null;
			mLastAgent = null;
			mLastIgnore = true;

			GameObject go = collider.gameObject;
			int layer = go.layer;
			if (layer == World.BLOCK_LAYER || layer == World.BLOCK_HITAREA_LAYER) {
				mLastStone = go.GetComponent<Stone>();
			} else if ((handlerMask.value & (1 << layer)) > 0) {
				mLastAgent = go.GetComponent<Agent>();
			}

			// Layers outside collisionMask keep mLastIgnore true, so the final fallback below does
			// not explode on them.
			if ((collisionMask.value & (1 << layer)) > 0) {
				mLastIgnore = false;
			}
		}

		if (mDeactivated) {
			Explode(hitPoint);
			return;
		}
		
		if (mLastStone != null) {
			World.current.SpawnAgent(Family.FX_ROCK_BOMB, mLastStone.body.position, Quaternion.identity);
			World.current.CallbackStone(mLastStone);
			Explode(hitPoint);
			return;
		}
		
		if (mLastAgent != null) {
			// The agent decides the outcome; the missile does not explode here.
			mLastAgent.OnHitRocket(this, hitPoint);
			return;
		}

		if (!mLastIgnore) {
			Explode(hitPoint);
		}
	}
	
	public override void Explode(Vector3 hitPoint) {
		sound.Play(missileImpactSound);
		sound.RemoveAllSources(2f);
		World.current.SpawnAgent(Family.FX_SHOT_EXPLODE, hitPoint, Quaternion.identity);
		base.Explode(hitPoint);
	}
	
	public void OnResetLevel() {
		World.current.DespawnAgent(this);
	}
}
