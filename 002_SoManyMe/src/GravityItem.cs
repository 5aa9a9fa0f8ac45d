/*
 * Gives an item gravity and platform riding through an ItemMotor. Each frame it first carries the
 * item sideways with the attributed platform it stands on. It then applies gravity capped at
 * maxFallSpeed and updates which platform is underneath. OnHitSpike fires on landing on a layer-25
 * platform, and OnFailOffScreen fires below y = -2. When ignoreGravityWhileOnTheFloor is set, the
 * component disables itself once resting on a non-attributed floor; ResetData re-enables it.
 */
using UnityEngine;
public class GravityItem : MonoBehaviour
{
	public delegate void EventHandler(Transform sender);

	public Transform body;

	public ItemMotor motor;

	public float gravity = -10.0f;
	/// <summary>
	/// The most negative vertical velocity allowed, since gravity here is negative.
	/// </summary>
	public float maxFallSpeed = -30.0f;
	public bool ignoreGravityWhileOnTheFloor = true;

	[HideInInspector] public Vector3 velocity;

	public EventHandler OnFailOffScreen;
	public EventHandler OnHitSpike;

	Vector3 mLastPlatformPoint;

	Transform mCurrentPlatform;
	Collider mCurrentAttributedPlatform;

	Transform mLastPlatform;
	Collider mLastPlatformCollider;
	Collider mLastAttributedPlatform;
	protected Vector3 mPlatformMovement;

	public void ResetData()
	{
		velocity = Vector3.zero;
		enabled = true;
	}

	/// <summary>
	/// Probes 0.2 down. On contact, the moved position is kept, which snaps the item to the ground;
	/// otherwise the position is restored.
	/// </summary>
	bool IsNearGround()
	{
		Vector3 position = body.position;
		motor.Move(Vector3.down, 0.2f);
		if (motor.CollidedBottom) {
			return true;
		} else {
			body.position = position;
			return false;
		}
	}

	void UpdateGravity(float dt)
	{
		velocity.y += gravity * dt;
		// Example: velocity -29.9, gravity -10, dt 0.02 gives -30.1, which is clamped to -30.
		if (velocity.y < maxFallSpeed) {
			velocity.y = maxFallSpeed;
		}

		float dy = velocity.y * dt;
		// On an attributed platform, a small downward step between -0.2 and 0 becomes a ground
		// snap instead of a fall. This keeps the item in contact with a moving platform.
		if (mLastAttributedPlatform != null && -.2f < dy && dy < 0.0f && IsNearGround()) {
			dy = 0.0f;
		}

		if (dy != 0.0f) {
			motor.Move(Vector3.up, dy);
		}

		if (motor.CollidedBottom) {
			velocity.y = 0.0f;
		}

		UpdateCurrentPlatform(dt);
	}

	protected void UpdateCurrentPlatform(float dt)
	{
		if (motor.CurrentPlatform == null) {
			mCurrentPlatform = null;
			mCurrentAttributedPlatform = null;
		} else {
			// The transform and attributed-layer check are recomputed only when the motor reports
			// a different collider.
			if (mLastPlatformCollider != motor.CurrentPlatform) {
				mLastPlatformCollider = motor.CurrentPlatform;
				mLastPlatform = mLastPlatformCollider.transform;
				mLastAttributedPlatform = null;
				
				int layer = mLastPlatform.gameObject.layer;
				if (CharacterMotor.IsAttributedLayer(layer)) {
					mLastAttributedPlatform = mLastPlatformCollider;
				}
			}
			
			// A new platform resets the reference point for the movement delta and is checked for
			// layer 25.
			if (mCurrentPlatform != mLastPlatform) {
				// update platform
				mCurrentPlatform = mLastPlatform;
				mCurrentAttributedPlatform = mLastAttributedPlatform;
				mLastPlatformPoint = mCurrentPlatform.position;

				int layer = mCurrentPlatform.gameObject.layer;
				if (layer == 25) {
					if (OnHitSpike != null) {
						OnHitSpike.Invoke(mCurrentPlatform);
					}
				}
			}
		}
	}

	protected void UpdatePlatformMovement(float dt)
	{
		if (mCurrentAttributedPlatform != null) {
			// Only the platform's x movement is applied. Example: the platform moves from x = 3 to
			// 3.5, so the item moves 0.5 right.
			mPlatformMovement = mCurrentPlatform.position - mLastPlatformPoint;
			if (mPlatformMovement.x != 0.0f) {
				motor.Move(Vector3.right, mPlatformMovement.x);
			}
			mLastPlatformPoint = mLastPlatform.position;
		} else {
			mPlatformMovement = Vector3.zero;
		}
	}

	void Update()
	{
		float dt = Time.deltaTime;

		// Platform carry runs before gravity, so the ground probe tests the already shifted
		// position.
		UpdatePlatformMovement(dt);
		UpdateGravity(dt);

		if (body.position.y < -2.0f) {
			// falling off the end of the world
			if (OnFailOffScreen != null) {
				OnFailOffScreen.Invoke(body);
			}
		}

		// Once disabled, Update stops until ResetData, or other code, sets enabled again.
		if (ignoreGravityWhileOnTheFloor && motor.CollidedBottom && mCurrentAttributedPlatform == null) {
			enabled = false;
		}
	}
}
