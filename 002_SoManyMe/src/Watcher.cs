/*
 * Drives a monster that idles or patrols, sleeps inside spore areas, jumps (freely, or on a
 * computed arc toward a point), can be stunned and killed, and returns to its spawn when the level
 * resets. Each frame, Update first moves it with any platform it stands on. It then lets either
 * gamepad input or the bot logic write intent into cockpit (direction, action, message, point).
 * UpdateBehaviour and UpdateMovement read that intent and advance the mState machine through
 * motor. JumpTo, Jump and StepWalkAndJumpTo post cockpit messages the same way, then yield until
 * IsJumping reports the jump is over.
 */
using UnityEngine;
using System.Collections;

public class Watcher : Monster, IResettable
{
	private const int BOT_IDLING = 1;
	private const int BOT_WALKING = 2;
	private const int BOT_SLEEPING = 3;

	/// <summary>
	/// These extend the inherited states; IsJumping treats both of them, along with STATE_JUMP, as
	/// airborne.
	/// </summary>
	protected const int STATE_JUMPING_TO_TARGET = 101;
	protected const int STATE_JUMPING_BACK_TO_TARGET = 102;

	public SFXSet sound;
	/// <summary>
	/// When pilot is set, true routes input through UpdatePilot (gamepad) and false through
	/// UpdateBot.
	/// </summary>
	public bool keyboard = false;
	public Villager.VillagerAI ai;
	public Animation clip;
	public bool resettable = true;

	public float jumpHeight = 2.5f;
	/// <summary>
	/// Seconds the bot stays idle before turning around.
	/// </summary>
	public float postTime = 2f;

	private float mInitialJumpVelocity;

	private float mIdleWeight = 1f;

	private Vector3 mSpawnPoint;

	public Transform root;

	public bool sleepInSpore = true;
	public bool debugSleep = false;

	/// <summary>
	/// Starts in the past so that the first spring hit is always accepted.
	/// </summary>
	private float mSpringTimeout = -10f;

	private float mBotTimer;
	private int mBotState;

	/// <summary>
	/// Holds two kinds of value. In STATE_KNOCKED it is an absolute time the stun lasts until;
	/// during target jumps it is elapsed seconds.
	/// </summary>
	private float mTimer;
	public float stunTime = 0.2f;

	public SFX smashSound;

	public override int family
	{
		get
		{
			return Family.WATCHER;
		}
	}

	protected override void Awake()
	{
		// The spawn point is captured here, before anything moves the body, because OnResetLevel
		// teleports back to it.
		if (resettable)
		{
			mSpawnPoint = body.position;
			World.current.AddResettable(this);
		}

		base.Awake();

		ReloadData();
		ReloadClip();
	}

	public virtual void ReloadData()
	{
		// Call again after changing jumpHeight, since the cached launch speed is derived from it.
		mInitialJumpVelocity = CalculateJumpVelocity(jumpHeight);
	}

	protected virtual void ReloadClip()
	{
		// Idle and hit share layer 1, while die sits on layer 6 so it overrides both; ClampForever
		// holds the last death frame.
		clip["idle"].layer = 1;
		clip["idle"].wrapMode = WrapMode.Loop;
		clip["idle"].blendMode = AnimationBlendMode.Blend;

		clip["hit"].layer = 1;
		clip["hit"].wrapMode = WrapMode.Once;
		clip["hit"].blendMode = AnimationBlendMode.Blend;

		clip["die"].layer = 6;
		clip["die"].wrapMode = WrapMode.ClampForever;
		clip["die"].blendMode = AnimationBlendMode.Blend;

		clip.Stop();

		clip["idle"].enabled = true;

		// Starts with a hit flinch that crossfades into the looping idle.
		clip.Play("hit");
		clip.CrossFadeQueued("idle");
	}

	public override void OnRegister()
	{
		base.OnRegister();
		// Re-registration after a level reset passes through here, so the animation state starts
		// fresh.
		ReloadClip();
	}

	public override void OnUnregister()
	{
		sound.RemoveAllSources();
		base.OnUnregister();
	}

	protected virtual void UpdatePilot(float deltaTime)
	{
		// Input is ignored while the world is paused or while GamePad.level is above 0.
		if (World.current.IsPausing())
			return;

		if (GamePad.level > 0)
			return;

		float hz = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
		float vt = GamePad.GetAxis(GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);

		// Horizontal input is snapped to -1, 0 or 1; vertical input is kept raw.
		cockpit.direction.x = hz == 0f ? 0 : (hz < 0f ? -1 : 1);
		cockpit.direction.y = vt;

		if (hz < 0f)
			cockpit.face = Agent.FACE_LEFT;
		else if (hz > 0f)
			cockpit.face = Agent.FACE_RIGHT;

		if (hz != 0f)
			cockpit.action = Agent.ACTION_WALK;
		else
			cockpit.action = Agent.ACTION_IDLE;

		if (GamePad.GetButtonDown(GamePad.BUTTON_JUMP, cockpit.gamePadIndex))
		{
			cockpit.message = Agent.MESSAGE_JUMP;
			// point.z is an expiry time. UpdateMovement honours the jump only until it passes and
			// only while mGroundTimer is above 0, so a press is buffered for 0.1 s.
			cockpit.point = new Vector3(0, 0, Time.time + 0.1f);
		}
	}

	private void UpdateAppearance(float dt)
	{
		if (clip == null)
			return;

		if (mState == STATE_MOVING)
		{
			mIdleWeight = Mathf.Lerp(mIdleWeight, 0f, 10 * dt);
		}
		else
		{
			mIdleWeight = Mathf.Lerp(mIdleWeight, 1f, 10 * dt);
		}
	}

	protected virtual void UpdateBot(float dt)
	{
		// A sleeping monster keeps its bot state and cockpit unchanged.
		if (mState == STATE_SLEEPING)
			return;

		Vector3 p = body.position;

		if (mBotState == BOT_WALKING)
		{
			// While walking, hitting a wall in the walking direction, running out of ground ahead,
			// or sensing a wall ahead switches to idle. The ground and wall checks only run when
			// their sensor lengths are positive.
			if (CollidedLeft && cockpit.direction.x < 0f)
			{
				mBotState = BOT_IDLING;
				return;
			}

			if (CollidedRight && cockpit.direction.x > 0f)
			{
				mBotState = BOT_IDLING;
				return;
			}

			if (groundSensorLength > 0 && !HasGroundAhead())
			{
				mBotState = BOT_IDLING;
				return;
			}

			if (wallSensorLength > 0 && HasWallAhead())
			{
				mBotState = BOT_IDLING;
				return;
			}

			if (cockpit.direction.x == 0f)
			{
				cockpit.direction = cockpit.face == Agent.FACE_RIGHT ? Vector3.right : Vector3.left;
			}

			cockpit.action = Agent.ACTION_WALK;
		}
		else if (mBotState == BOT_IDLING)
		{
			// This condition is only true on the first idle frame after walking: the timer
			// restarts and the direction is rebuilt from the facing.
			if (cockpit.action != Agent.ACTION_IDLE)
			{
				mBotTimer = 0f;
				cockpit.direction = cockpit.face == Agent.FACE_RIGHT ? Vector3.right : Vector3.left;
			}

			mBotTimer += dt;
			cockpit.action = Agent.ACTION_IDLE;

			if (mBotTimer > postTime)
			{
				mBotTimer = 0f;

				// After postTime the direction flips. Only WalkPatrol goes back to walking; any
				// other AI just turns in place and idles again.
				cockpit.UpdateDirection(-cockpit.direction.x);

				if (ai == Villager.VillagerAI.WalkPatrol)
				{
					mBotState = BOT_WALKING;
				}
			}
		}
		else
		{
			// Covers the initial mBotState of 0, which becomes idling on the first frame.
			mBotState = BOT_IDLING;
		}
	}
		
	private float CalculateJumpVelocity(float height)
	{
		// Launch speed to reach a given height is sqrt(-2·h·g), so gravity must be negative. For
		// example, h 2.5 and g -20 give 10.
		return Mathf.Sqrt(-2.0f * height * gravity);
	}

	private float CalculateFallingTime(float uy, float distance)
	{
		// Both distance and gravity are negative, so td is the free-fall time from rest. Falls
		// less than 10 units deep use td directly.
		float td = Mathf.Sqrt(2.0f * distance / gravity);

		if (distance > -10.0f)
			return td;

		float v = maxFallSpeed;
		// For deeper falls the time is split: t1 accelerates to maxFallSpeed and t2 covers the
		// rest at that speed. With uy 0, g -20, maxFallSpeed -15 and distance -20: t1 0.75, d1
		// -5.625, t2 ≈ 0.958, total ≈ 1.71 s instead of td ≈ 1.41.
		float t1 = (v - uy) / gravity;

		if (td <= t1)
			return td;

		float d1 = uy * t1 + ((v - uy) * t1 / 2.0f);
		float d2 = distance - d1;
		float t2 = d2 / maxFallSpeed;

		return t1 + t2;
	}

	protected virtual void UpdateBehaviour(float dt)
	{
		if (sleepInSpore)
		{
			// Sleep follows whether origin is inside a spore area. Waking returns without moving,
			// so movement resumes on the next frame.
			bool canSleep = World.current.IsInSpore(origin);

			if (canSleep && mState != STATE_SLEEPING)
			{
				mState = STATE_SLEEPING;
				clip.Blend("sleep", 1f);
			}

			if (mState == STATE_SLEEPING)
			{
				UpdateGravityWhileStanding(dt);

				if (canSleep == false)
				{
					mState = STATE_STANDING;
					clip.Blend("sleep", 0f);
				}

				return;
			}
		}

		UpdateMovement(dt);
	}

	protected virtual void UpdateMovement(float dt)
	{
		Vector3 p = body.position;

		if (cockpit.message == Agent.MESSAGE_JUMP
			&& Time.time <= cockpit.point.z
			&& mGroundTimer > 0)
		{
			cockpit.message = Agent.MESSAGE_NORMAL;
			mState = STATE_JUMP;
			UpdateGravity(dt);
			motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
			Vector3 v = velocity;
			v.y = mInitialJumpVelocity;
			velocity = v;
			return;
		}

		if (cockpit.message == Agent.MESSAGE_JUMP_TO_TARGET
			|| cockpit.message == Agent.MESSAGE_JUMP_BACK_TO_TARGET)
		{
			// Target jumps read the apex height from point.z and fall back to jumpHeight when it
			// is 0.
			float ceiling = cockpit.point.z;

			if (ceiling == 0f)
				ceiling = jumpHeight;

			Vector3 diff = cockpit.point - p;
			diff.z = 0;

			float dy = diff.y;
			float dx = diff.x;

			// The arc rises to max(dy, ceiling) above the body, then falls dh down to the target;
			// ux spreads dx over rise plus fall time. For example, dx 4, dy 0, ceiling 2.5 and g
			// -20 give uy 10, a 0.5 s rise, a 0.5 s fall and ux 4.
			float top = Mathf.Max(dy, ceiling);
			float uy = CalculateJumpVelocity(top);
			float ty = -uy / gravity;
			float dh = top - dy;

			if (dh < 0f)
				dh = 0f;

			float dt1 = CalculateFallingTime(0f, -dh);

			float duration = ty + dt1;
			float ux = dx / duration;

			velocity = new Vector3(ux, uy, 0);

			mTimer = 0f;
			motor.Move(Vector3.right, velocity.x * dt);
			UpdateGravity(dt);

			if (cockpit.message == Agent.MESSAGE_JUMP_TO_TARGET)
			{
				mState = STATE_JUMPING_TO_TARGET;
			}
			else if (cockpit.message == Agent.MESSAGE_JUMP_BACK_TO_TARGET)
			{
				mState = STATE_JUMPING_BACK_TO_TARGET;
			}

			// There is no return after this, so the matching jumping branch below also runs in
			// this same frame.
			cockpit.message = Agent.MESSAGE_NORMAL;
		}

		if (mState == STATE_KNOCKED)
		{
			UpdateGravityWhileStanding(dt);

			// The monster stays stunned until the absolute time set by OnSmash.
			if (Time.time > mTimer)
			{
				mState = STATE_STANDING;
			}

			return;
		}

		if (mState == STATE_JUMP)
		{
			int flag = 0;

			// Any collision flag from either the horizontal move or gravity, including a side or
			// ceiling hit, ends the jump.
			motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);

			flag |= motor.CollisionFlag;

			UpdateGravity(dt);

			flag |= motor.CollisionFlag;

			if (flag > 0)
			{
				mState = STATE_MOVING;
			}
			return;
		}
		else if (mState == STATE_JUMPING_TO_TARGET)
		{
			mTimer += dt;

			// Only forward target jumps turn to face the direction of travel; the back variant
			// keeps its facing.
			if (velocity.x < 0f)
			{
				cockpit.face = Agent.FACE_LEFT;
			}
			else if (velocity.x > 0f)
			{
				cockpit.face = Agent.FACE_RIGHT;
			}

			int flag = 0;

			motor.Move(Vector3.right, velocity.x * dt);
			flag |= motor.CollisionFlag;

			UpdateGravity(dt);
			flag |= motor.CollisionFlag;

			if (flag > 0)
			{
				mState = STATE_MOVING;
			}
			return;
		}
		else if (mState == STATE_JUMPING_BACK_TO_TARGET)
		{
			mTimer += dt;

			int flag = 0;

			motor.Move(Vector3.right, velocity.x * dt);
			flag |= motor.CollisionFlag;

			UpdateGravity(dt);
			flag |= motor.CollisionFlag;

			if (flag > 0)
			{
				mState = STATE_MOVING;
			}
			return;
		}
		else if (mState == STATE_MOVING)
		{
			if (cockpit.action != Agent.ACTION_WALK)
			{
				mState = STATE_STANDING;
				return;
			}

			UpdateGravity(dt);
			Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
			return;
		}
		else if (mState == STATE_STANDING || mState == STATE_FALLING)
		{
			if (cockpit.action == Agent.ACTION_WALK)
			{
				mState = STATE_MOVING;
				UpdateGravity(dt);
				return;
			}
			else if (mState == STATE_FALLING)
			{
				UpdateGravity(dt);

				if (motor.CollidedBottom)
				{
					mState = STATE_STANDING;
				}
				return;
			}
			else if(mState == STATE_STANDING)
			{
				UpdateGravityWhileStanding(dt);
				if (!motor.CollidedBottom)
				{
					mState = STATE_FALLING;
				}
				return;
			}
		}

		// Any state not handled above is forced to standing.
		mState = STATE_STANDING;
	}

	void Update()
	{
		if (mState == STATE_GONE)
			return;

		bool isStatic = gameObject.isStatic;
		float deltaTime = Time.deltaTime;

		// Riding platforms only applies to grounded, sleeping or stunned states.
		if (mState == STATE_STANDING || mState == STATE_MOVING || mState == STATE_SLEEPING || mState == STATE_KNOCKED)
		{
			UpdatePlatformMovement(deltaTime);
		}

		if (pilot)
		{
			if (keyboard)
			{
				UpdatePilot(deltaTime);
			}
			else
			{
				UpdateBot(deltaTime);
			}
		}

		// Flags are cleared before UpdateBehaviour, so its collision checks see only this frame's
		// contacts.
		ResetCollisionFlag();
		UpdateBehaviour(deltaTime);
		UpdateAppearance(deltaTime);

		// Falling below y -7 kills the monster.
		if (body.position.y < -7f)
		{
			OnDead();
			return;
		}
	}

	public override void OnDead()
	{
		// This guard keeps repeated kills from firing the event or the death coroutine twice.
		if (mState == STATE_GONE)
			return;

		mState = STATE_GONE;
		ReleaseKey();
		mSpawnTime = Time.time + spawnDelay;

		if (OnMonsterDead != null)
			OnMonsterDead(this);

		StartCoroutine(StepPlayDead());
	}

	IEnumerator StepPlayDead()
	{
		if (mCollider != null)
			mCollider.enabled = false;

		clip["die"].speed = 1f;
		clip.Play("die");

		yield return new WaitForSeconds(0.4f);

		// Resettable monsters are only deactivated, which lets OnResetLevel bring them back;
		// others are despawned through the world.
		if (resettable)
			SMMTools.SetActive(gameObject, false);
		else
			World.current.DespawnAgent(this);
	}

	public Coroutine JumpTo(Vector3 position)
	{
		cockpit.message = Agent.MESSAGE_JUMP_TO_TARGET;
		cockpit.point = position;
		return StartCoroutine(StepWaitWhileJumping());
	}

	public Coroutine JumpBackTo(Vector3 position)
	{
		cockpit.message = Agent.MESSAGE_JUMP_BACK_TO_TARGET;
		cockpit.point = position;
		return StartCoroutine(StepWaitWhileJumping());
	}

	public Coroutine Jump(float height)
	{
		// Jumps in place. point.z carries the apex height, so a height of 0 falls back to
		// jumpHeight.
		cockpit.message = Agent.MESSAGE_JUMP_BACK_TO_TARGET;
		cockpit.point = new Vector3(body.position.x, body.position.y, height);
		return StartCoroutine(StepWaitWhileJumping());
	}

	public Coroutine Jump()
	{
		cockpit.message = Agent.MESSAGE_JUMP_BACK_TO_TARGET;
		// Jump() uses body.position.z as the apex height, so jumpHeight is used only when z is 0.
		cockpit.point = body.position;
		return StartCoroutine(StepWaitWhileJumping());
	}

	private bool IsJumping()
	{
		return mState == STATE_JUMP
			|| mState == STATE_JUMPING_TO_TARGET
			|| mState == STATE_JUMPING_BACK_TO_TARGET;
	}

	IEnumerator StepWaitWhileJumping()
	{
		// The first yield gives Update a frame to consume the message and enter a jump state;
		// without it, IsJumping would still be false and the wait would end at once.
		yield return null;

		while (IsJumping())
		{
			yield return null;
		}
	}

	/// <summary>
	/// If the x position does not change for more than 0.5 s, a short hop is requested to get past
	/// the obstacle. The loop ends once x is reached or passed, or once the deadline passes.
	/// </summary>
	IEnumerator StepWalkAndJumpIfStuck(Vector3 direction, float x, float deadline)
	{
		float timer = 0f;

		while (true)
		{
			// X is sampled before the yield and compared after it, so the check sees one frame's
			// movement. Any progress clears the stuck timer.
			float pastX = body.position.x;

			if (direction.x < 0f && pastX <= x)
				break;

			if (direction.x > 0f && x <= pastX)
				break;

			if (Time.time > deadline)
				break;

			yield return null;

			float presentX = body.position.x;

			if (pastX == presentX)
			{
				timer += Time.deltaTime;

				if (timer > 0.5f)
				{
					timer = 0f;
					cockpit.message = Agent.MESSAGE_JUMP;
					cockpit.point = new Vector3(0, 0, Time.time + 0.1f);
					yield return StartCoroutine(StepWaitWhileJumping());
				}

				continue;
			}

			timer = 0f;
		}
	}

	protected override IEnumerator StepWalkAndJumpTo(float x, float timeout)
	{
		float floorGrid = motor.floorGrid;
		float halfFloorGrid = floorGrid / 2f;

		Vector3 start = body.position;
		float deadline = Time.time + timeout;

		float min = Mathf.Min(start.x, x);
		float max = Mathf.Max(start.x, x);

		int sign;
		byte face;
		Vector3 direction;

		if (x < start.x)
		{
			sign = -1;
			face = Agent.FACE_LEFT;
			direction = Vector3.left;
		}
		else if (x > start.x)
		{
			sign = 1;
			face = Agent.FACE_RIGHT;
			direction = Vector3.right;
		}
		else
		{
			// the agent is the position
			yield break;
		}

		while (true)
		{
			if (Time.time > deadline)
				break;

			Vector3 p = body.position;

			// Finds the grid boundary past the body's leading edge, then one more tile. For
			// example, with floorGrid 1, radius 0.4 and x 3.2 moving right, 3.5 becomes 4.5 and
			// then 5.5.
			float nextGrid = Mathf.Round(p.x / floorGrid) * floorGrid;

			nextGrid += sign * halfFloorGrid;

			if (face == Agent.FACE_LEFT)
			{
				if (p.x <= x)
					break;

				while (p.x - motor.radius <= nextGrid)
					nextGrid -= floorGrid;

				nextGrid -= floorGrid;
			}
			else
			{
				if (x <= p.x)
					break;

				while (nextGrid <= p.x + motor.radius)
					nextGrid += floorGrid;

				nextGrid += floorGrid;
			}

			// The first probe looks two tiles further ahead. Each linecast starts 4 units above
			// the feet and reaches a few units below them.
			float cursor = nextGrid + 2f * sign * floorGrid;

			if (motor.Linecast(new Vector3(cursor, p.y + motor.skin + 4), Vector3.down, motor.skin + 7))
			{
				Vector3 ground = motor.lastLinecastHit.point;

				// enough gap to jump
				if (ground.y >= p.y + jumpHeight - 0.5f)
				{
					cockpit.message = Agent.MESSAGE_JUMP_TO_TARGET;
					cockpit.point = ground;
					cockpit.point.x = Mathf.Clamp(ground.x, min, max);
					cockpit.point.y += (ground.y - p.y) * 0.5f;

					// It waits for the jump to begin, then for landing, and both waits give up at
					// the deadline.
					while (!IsJumping() && Time.time <= deadline)
						yield return null;

					while (mState != STATE_STANDING && mState != STATE_MOVING && Time.time <= deadline)
						yield return null;

					continue;
				}
			}

			cursor = nextGrid;

			if (motor.Linecast(new Vector3(cursor, p.y + motor.skin + 4), Vector3.down, motor.skin + 7))
			{
				Vector3 ground = motor.lastLinecastHit.point;

				// not enough height to continue walk
				if (ground.y <= p.y + motor.radius)
				{
					cockpit.action = Agent.ACTION_WALK;
					cockpit.face = face;
					cockpit.direction = direction;
					yield return StartCoroutine(StepWalkAndJumpIfStuck(direction, nextGrid - sign * motor.radius, deadline));
					continue;
				}
				// enough gap to jump
				else if (ground.y >= p.y + jumpHeight - 0.5f)
				{
					cockpit.message = Agent.MESSAGE_JUMP_TO_TARGET;
					cockpit.point = ground;

					while (!IsJumping() && Time.time <= deadline)
						yield return null;

					while (mState != STATE_STANDING && mState != STATE_MOVING && Time.time <= deadline)
						yield return null;

					continue;
				}
			}

			// With no hit or a mid-height step, it keeps walking and requests a hop. The start
			// wait uses the hop's 0.1 s expiry because an unused message is ignored after that.
			cockpit.action = Agent.ACTION_WALK;
			cockpit.face = face;
			cockpit.direction = direction;
			cockpit.message = Agent.MESSAGE_JUMP;
			float hopExpiry = Time.time + 0.1f;
			cockpit.point = new Vector3(0, 0, hopExpiry);

			while (!IsJumping() && Time.time <= hopExpiry)
				yield return null;

			while (mState != STATE_STANDING && mState != STATE_MOVING && Time.time <= deadline)
				yield return null;
		}

		// The agent is left idle with no direction whether the goal was reached or the deadline
		// passed.
		cockpit.action = Agent.ACTION_IDLE;
		cockpit.direction = Vector3.zero;
	}

	public override void OnHitMushroomSpring(Transform sender, Transform target, float bounceHeight)
	{
		// Spring hits within 0.3 s of the last accepted one are ignored.
		if (mSpringTimeout >= Time.time)
			return;

		mSpringTimeout = Time.time + 0.3f;

		if (target == null)
		{
			cockpit.message = Agent.MESSAGE_JUMP_TO_HEIGHT;

			// The remembered apex only changes when the current one differs by 20% or more, so
			// repeated bounces keep a steady height of at least sender height plus bounceHeight.
			if (Mathf.Abs(mLastSpringApex - mApex) >= 0.2f * mApex)
			{
				mLastSpringApex = mApex;
			}

			cockpit.point = new Vector3(0, Mathf.Max(mLastSpringApex, sender.position.y + bounceHeight));
		}
		else
		{
			cockpit.message = Agent.MESSAGE_JUMP_TO_TARGET;
			cockpit.point = target.position;
		}
	}

	public override void OnHitSpike(Transform sender, Collision collision)
	{

	}

	public override void OnSmash(Agent sender)
	{
		if (mState == STATE_GONE)
			return;

		// Each smash adds one damage and restarts the flinch. The stun ends at now plus stunTime,
		// and death comes once damage reaches health.
		mHealthDamages++;

		sound.Play(smashSound);
		sound.RemoveAllSources(2f);

		clip.Stop("hit");
		clip.Play("hit");
		clip.CrossFadeQueued("idle");

		mTimer = Time.time + stunTime;
		mState = STATE_KNOCKED;

		if (mHealthDamages >= health)
		{
			OnDead();
		}
	}

	#region IResettable implementation

	public void OnResetLevel()
	{
		// Stopping coroutines cancels any pending walk, jump wait or death sequence before the
		// monster is moved back to its spawn point.
		StopAllCoroutines();

		if (isRegistered)
		{
			OnUnregister();
			isRegistered = false;
		}

		SMMTools.SetActive(gameObject, false);

		body.position = mSpawnPoint;

		SMMTools.SetActive(gameObject, true);

		OnRegister();
	}

	#endregion
}
