using UnityEngine;

/// <summary>
/// Base for agents that walk and fall through a CharacterMotor: gravity capped at maxFallSpeed,
/// the apex of the current air time, a short ground timer and the carry of moving (attributed)
/// platforms, as Fargo does for the hero.
/// </summary>
public class Runner : Agent
{
	public CharacterMotor motor;
	public float runSpeed = 6.0f;
	/// <summary>
	/// Negative: the jump formulas of the subclasses take the square root of -2 * height * gravity.
	/// </summary>
	public float gravity = -20.0f;
	public float maxFallSpeed = -30.0f;
	public Vector3 velocity;

	/// <summary>
	/// Highest body y of the current air time; set to the body y on every grounded frame.
	/// </summary>
	protected float mApex;
	/// <summary>
	/// How far the last air time peaked above the point where it landed, for example 7 after a
	/// spring bounce that rose 7 units above the landing floor. Set on the landing frame only.
	/// </summary>
	protected float mLastApex;
	/// <summary>
	/// Apex kept by the spring handlers of the subclasses; -10 on the ground means none.
	/// </summary>
	protected float mLastSpringApex = -10.0f;
	/// <summary>
	/// 0.085 seconds on every grounded frame, counting down in the air, so a jump asked for just
	/// after leaving a ledge still counts as grounded.
	/// </summary>
	protected float mGroundTimer;
	/// <summary>
	/// Motor collision flags of every Move since the last ResetCollisionFlag. The motor itself only
	/// keeps the flags of its latest move.
	/// </summary>
	protected int mCollisionFlag;

	private bool mIsFalling;
	private Vector3 mPlatformMovement;
	private Vector3 mLastPlatformPoint;
	private Transform mCurrentPlatform;
	private Transform mLastPlatform;
	private Collider mLastPlatformCollider;
	private AttributedPlatform mCurrentAttributedPlatform;
	private AttributedPlatform mLastAttributedPlatform;

	/// <summary>
	/// Finds the motor when the scene has not wired it and gives it the agent's body. Subclasses
	/// that override this without calling it must have the motor wired.
	/// </summary>
	protected virtual void Awake()
	{
		if (motor == null)
		{
			motor = GetComponent<CharacterMotor>();
		}

		if (motor == null)
		{
			motor = GetComponentInChildren<CharacterMotor>();
		}

		if (motor != null && motor.body == null)
		{
			motor.body = body;
		}

		if (body != null)
		{
			mApex = body.position.y;
		}
	}

	protected void Move(Vector3 direction, float length)
	{
		motor.Move(direction, length);
		mCollisionFlag |= motor.CollisionFlag;
	}

	/// <summary>
	/// Called once a frame before the movement, so the collision checks that follow see only the
	/// contacts of this frame.
	/// </summary>
	protected void ResetCollisionFlag()
	{
		mCollisionFlag = 0;
		motor.ResetCollisionFlag();
	}

	/// <summary>
	/// Falls by the velocity, speeding up by gravity down to maxFallSpeed, then updates the ground
	/// state. Standing on a platform that moves down, a small step down snaps to the platform
	/// instead, so the runner does not flicker between standing and falling.
	/// </summary>
	protected void UpdateGravity(float dt)
	{
		velocity.y += gravity * dt;
		if (velocity.y < maxFallSpeed)
		{
			velocity.y = maxFallSpeed;
		}

		float dy = velocity.y * dt;
		if (mLastAttributedPlatform != null && mPlatformMovement.y < 0.0f && !mIsFalling && -0.1f < dy && dy < 0.0f && IsNearGround())
		{
			dy = 0.0f;
		}

		if (dy != 0.0f)
		{
			Move(Vector3.up, dy);
		}

		UpdateCurrentPlatform(dt);
	}

	/// <summary>
	/// Moves 0.1 down when there is ground within that reach; otherwise stays where it was.
	/// </summary>
	private bool IsNearGround()
	{
		Vector3 oldPosition = body.position;
		Move(Vector3.down, 0.1f);
		if (motor.CollidedBottom)
		{
			return true;
		}

		body.position = oldPosition;
		return false;
	}

	/// <summary>
	/// Reads the motor's latest move: stops the fall on the ground and the rise at a ceiling, keeps
	/// the ground timer and the apex, and follows the platform stood on. A child platform counts as
	/// its root, so the carry is measured from one transform.
	/// </summary>
	protected void UpdateCurrentPlatform(float dt)
	{
		bool wasFalling = mIsFalling;
		bool grounded = motor.CollidedBottom;
		mIsFalling = !grounded;

		if (grounded)
		{
			if (velocity.y < 0.0f)
			{
				velocity.y = 0.0f;
			}
			mGroundTimer = 0.085f;

			if (wasFalling)
			{
				mLastApex = mApex - body.position.y;
			}
			mApex = body.position.y;
			mLastSpringApex = -10.0f;
		}
		else
		{
			if (mGroundTimer > 0.0f)
			{
				mGroundTimer -= dt;
			}

			if (mApex < body.position.y)
			{
				mApex = body.position.y;
			}
		}

		if (motor.CollidedTop && velocity.y > 0.0f)
		{
			velocity.y = 0.0f;
		}

		Collider platform = motor.CurrentPlatform;
		if (platform == null)
		{
			mCurrentPlatform = null;
			mCurrentAttributedPlatform = null;
			return;
		}

		if (mLastPlatformCollider != platform)
		{
			mLastPlatformCollider = platform;
			mLastPlatform = platform.transform;
			mLastAttributedPlatform = null;

			if (CharacterMotor.IsAttributedLayer(mLastPlatform.gameObject.layer))
			{
				mLastAttributedPlatform = mLastPlatform.GetComponent<AttributedPlatform>();

				if (mLastAttributedPlatform != null && mLastAttributedPlatform.root != null)
				{
					mLastAttributedPlatform = mLastAttributedPlatform.root;
					mLastPlatformCollider = mLastAttributedPlatform.collider;
					mLastPlatform = mLastAttributedPlatform.transform;
				}
			}
		}

		if (mCurrentPlatform != mLastPlatform)
		{
			mCurrentPlatform = mLastPlatform;
			mCurrentAttributedPlatform = mLastAttributedPlatform;
			mLastPlatformPoint = mCurrentPlatform.position;
		}
	}

	/// <summary>
	/// Carries the runner sideways with the attributed platform it stands on; up and down come
	/// from gravity and the ground contact. The motor's grid follows the platform's fraction of a
	/// unit.
	/// </summary>
	protected void UpdatePlatformMovement(float dt)
	{
		if (mCurrentAttributedPlatform != null)
		{
			Vector3 point = mCurrentPlatform.position;
			point.x = point.x % 1.0f;
			point.y = point.y % 1.0f;
			point.z = 0.0f;
			motor.gridOrigin = point;

			mPlatformMovement = mCurrentPlatform.position - mLastPlatformPoint;
			if (mPlatformMovement.x != 0.0f)
			{
				Move(Vector3.right, mPlatformMovement.x);
			}

			mLastPlatformPoint = mCurrentPlatform.position;
		}
		else
		{
			mPlatformMovement = Vector3.zero;
			motor.gridOrigin = Vector3.zero;
		}
	}
}
