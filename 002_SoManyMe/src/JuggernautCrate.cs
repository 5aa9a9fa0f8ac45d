/*
 * Drives a crate hanging on a cable that falls when dropped, smashes or explodes on contact, and
 * respawns. Its state goes from ready to dropped in DropCrate, from dropped to exploded in
 * Explode, and from exploded through spawning back to ready in SpawnCrate. RestoreCrate forces
 * ready from any state. Explode hides the crate and reports to the battle scene.
 */
using UnityEngine;
using System.Collections;

public class JuggernautCrate : Rocket {
	private const int STATE_SPAWNING = 1;
	private const int STATE_READY = 2;
	private const int STATE_DROPPED = 3;
	private const int STATE_EXPLODED = 4;

	public BoxCollider boxCollider;

	public Transform spawnPoint;

	public Transform readyPoint;

	public Animation clip;

	public JuggernautCable cable;

	public JuggernautBattleScene battleScene;

	public RollUpGate gate;

	public SFX cutslingSound;

	public SFXSet sound;

	public SFX spawnCrateSound;

	private Stone mLastStone;

	private Collider mLastCollider;

	private Agent mLastAgent;

	public SFX crateExplodeSound;

	public float gravity = -10f;

	public float enterTime = 0.2f;

	public float cooldownTime = 1f;

	/// <summary>
	/// A crate starts ready, so it can be dropped but not spawned until it has exploded.
	/// </summary>
	private int mState = STATE_READY;

	public override int family {
		get {
			return Family.JUGGERNAUT_CRATE;
		}
	}

	public bool IsReady() {
		return mState == STATE_READY;
	}

	public bool IsSpawning() {
		return mState == STATE_SPAWNING;
	}

	public bool IsExploded() {
		return mState == STATE_EXPLODED;
	}

	/// <summary>
	/// Returns null when the crate is not ready, so a caller yielding on the result waits only one
	/// frame.
	/// </summary>
	public Coroutine DropCrate() {
		if (mState != STATE_READY) {
			return null;
		}
		return StartCoroutine(StepDropCrate());
	}

	private IEnumerator StepDropCrate() {
		if (mState != STATE_READY) {
			yield break;
		}
		mState = STATE_DROPPED;
		cable.SetVisibled(false);
		cable.SetColliderEnabled(false);
		boxCollider.enabled = true;
		sound.Play(cutslingSound);

		Vector3 p = body.position;
		float vy = 0;
		// The fall has no exit of its own and ends only when Explode or RestoreCrate calls
		// StopAllCoroutines. With gravity -10, the speed after one second is -10 units per second,
		// so each step moves the crate down.
		while (true) {
			float dt = Time.deltaTime;
			vy += gravity * dt;
			Move(Vector3.up, vy * dt);
			yield return null;
		}
	}

	public Coroutine SpawnCrate() {
		if (mState != STATE_EXPLODED) {
			return null;
		}
		SMMTools.SetActive(gameObject, true);
		return StartCoroutine(StepSpawnCrate());
	}

	private IEnumerator StepSpawnCrate() {
		if (mState != STATE_EXPLODED) {
			yield break;
		}
		Vector3 start = spawnPoint.position;
		Vector3 target = readyPoint.position;
		body.position = start;
		mState = STATE_SPAWNING;
		mDeactivated = false;
		boxCollider.enabled = false;
		// Polls every half second and holds the crate back while the gate is open and moons
		// remain. It goes on once the gate closes or the moon list is empty.
		while (true) {
			if (!gate.IsOpened()) {
				break;
			}
			if (World.current.mMoons.Count <= 0) {
				break;
			}
			yield return new WaitForSeconds(0.5f);
		}
		clip.Play();
		sound.Play(spawnCrateSound);
		cable.SetVisibled(true);
		cable.SetColliderEnabled(false);
		
		float timer = 0;
		while (true) {
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer / enterTime);
			// Ease-out p = 1 - (1 - t)^2: at half the enter time the crate has covered 0.75 of the
			// way.
			float p = 1 - (1-progress)*(1-progress);
			body.position = Vector3.Lerp(start, target, p);
			yield return null;
			if (progress >= 1) break;
		}
		mState = STATE_READY;
		cable.SetColliderEnabled(true);
	}

	public override void OnHitRocket(Agent rocket, Vector3 hitPoint) {
		
	}
	
	protected override void OnRocketHitObject(Collider collider, Vector3 hitPoint) {
		if (mState != STATE_DROPPED) {
			return;
		}
		// smash small stuffs
		if (mLastCollider != collider) {
			mLastCollider = collider;
			mLastStone = null;
			mLastAgent = null;
			GameObject g = collider.gameObject;
			int layer = g.layer;
			if (layer == World.BLOCK_LAYER || 
			    layer == World.BLOCK_HITAREA_LAYER) {
				mLastStone = g.GetComponent<Stone>();
			} else if (layer == 10) {
				mLastAgent = World.current.fargo;
			} else if (layer == 9) {
				mLastAgent = g.GetComponent<Agent>();
			} else if (layer == World.BREAKABLE_BLOCK_LAYER) {
				mLastAgent = g.GetComponent<Agent>();
			}
		}
		// explode
		if (mDeactivated) {
			Explode(hitPoint);
			return;
		}
		// A stone or agent that is hit is handled without exploding the crate, so the crate keeps
		// falling.
		if (mLastStone != null) {
			World.current.SpawnAgent(Family.FX_ROCK_BOMB, mLastStone.body.position, Quaternion.identity);
			World.current.CallbackStone(mLastStone);
			return;
		}
		if (mLastAgent != null) {
			mLastAgent.OnHitRocket(this, hitPoint);
			return;
		}
		Explode(hitPoint);
	}

	private void OnCollisionEnter(Collision collision) {
		OnRocketHitObject(collision.collider, collision.contacts[0].point);
	}

	/// <summary>
	/// Only a dropped crate can explode, so any call after the first returns at once.
	/// </summary>
	public override void Explode(Vector3 hitPoint) {
		if (mState != STATE_DROPPED) {
			return;
		}
		mState = STATE_EXPLODED;
		sound.Play(crateExplodeSound);
		sound.RemoveAllSources(2);
		StopAllCoroutines();
		boxCollider.enabled = false;
		SMMTools.SetActive(gameObject, false);
		World.current.SpawnAgent(Family.FX_SHOT_EXPLODE, body.position, Quaternion.identity);
		//*** CONNECT TO BATTLE SCENE ***//
		battleScene.OnCrateExplode(this);
	}
	
	/// <summary>
	/// Works from any state, including mid-fall or mid-spawn, because the coroutines are stopped
	/// first.
	/// </summary>
	public void RestoreCrate() {
		StopAllCoroutines();
		boxCollider.enabled = false;
		body.position = readyPoint.position;
		mState = STATE_READY;
		SMMTools.SetActive(gameObject, true);
		cable.SetVisibled(true);
		cable.SetColliderEnabled(true);
	}
}
