/*
 * Runs a vertical chase: the first trigger entry while idle starts a camera target at fargo's body
 * position and makes it climb, speeding up to a cap. Each LateUpdate moves the target, keeps its x
 * on the player and kills the player when they fall too far below it. At y 110 the climb stops,
 * but the fall check goes on. OnResetLevel, registered in Awake, returns to idle at the start
 * point and removes all sound sources.
 */
using System.Collections;
using UnityEngine;

public class BonusChaseScene : MonoBehaviour, IResettable {
	public const int STATE_IDLE = 0;
	public const int STATE_CHASE = 1;
	public const int STATE_VICTORY = 2;

	public Transform target;
	public float maxSpeed = 4f;
	public float acceleration = 2f;
	public float startSpeed = 0f;
	public float deadOffset = -2f;

	Vector3 mStartPoint;
	float mSpeed;
	int mState;
	Vector3 mPoint;

	public SFX shortQuake;
	public SFX earthQuakeLoop;
	public SFXSet sound;
	
	void Awake() {
		mStartPoint = target.position;
		World.current.AddResettable(this);
	}

	public void OnResetLevel() {
		mState = STATE_IDLE;
		mPoint = mStartPoint;
		target.position = mStartPoint;
		sound.RemoveAllSources();
	}

	public void OnTriggerEnter(Collider collider) {
		// Only the idle state starts a chase, so further trigger entries do nothing until a level
		// reset.
		if (mState != STATE_IDLE) {
			return;
		}
		mPoint = World.current.fargo.body.position;
		mSpeed = startSpeed;
		target.position = mPoint;
		mState = STATE_CHASE;
		StartCoroutine(StepChase());
	}

	IEnumerator StepChase() {
		sound.Play(shortQuake);
		sound.Play(earthQuakeLoop);
		World.camera.Shake(3f);
		// Shake strength goes 3, 6, 3, then 0 over two seconds, while the quake loop keeps
		// playing.
		yield return new WaitForSeconds(0.5f);
		World.camera.Shake(6f);
		yield return new WaitForSeconds(1f);
		World.camera.Shake(3f);
		yield return new WaitForSeconds(0.5f);
		World.camera.Shake(0f);
	}

	public void LateUpdate() {
		if (mState == STATE_CHASE) {
			float dt = Time.deltaTime;

			// With startSpeed 0, acceleration 2 and maxSpeed 4, the speed reaches its cap after 2
			// seconds.
			if (mSpeed < maxSpeed) {
				mSpeed += acceleration * dt;
				if (mSpeed >= maxSpeed) {
					mSpeed = maxSpeed;
				}
			}
			mPoint.y += mSpeed * dt;
			if (mPoint.y >= 110f) {
				// ENDED!
				mState = STATE_VICTORY;
				return;
			}
			var player = World.current.player;
			if (player != null) {
				var point = player.body.position;
				mPoint.x = point.x;
				// With camera size 5, deadOffset -2 and the target at y 20, the player dies below
				// y 13.
				if (point.y < mPoint.y - World.camera.size + deadOffset) {
					player.OnDead();
					return;
				}
			}
			target.position = mPoint;
			World.camera.SetTarget(target);
		} else if (mState == STATE_VICTORY) {
			var player = World.current.player;
			if (player != null) {
				var point = player.body.position;
				mPoint.x = point.x;
				if (point.y < mPoint.y - World.camera.size + deadOffset) {
					player.OnDead();
					return;
				}
			}
			target.position = mPoint;
			World.camera.SetTarget(target);
		} else {
			var fargo = World.current.fargo;
			if (fargo != null) {
				World.camera.SetTarget(fargo.body);
			}
		}
	}
}
