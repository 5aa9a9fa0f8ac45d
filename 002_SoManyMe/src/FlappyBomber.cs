using UnityEngine;

/// <summary>
/// Bomber of the Flappy Bomber mini-game. Its scene drives it through OnUpdate instead of Update:
/// once boarded, each jump press flaps it up, gravity pulls it down, it flies right at a constant
/// speed and any collision in flight is a crash. Boarding, leaving and FlappyTriggers passed are
/// reported to the delegate.
/// </summary>
public class FlappyBomber : Bomber {
	private const int MSG_FLAP = 101;

	public float forwardSpeed = 5f;

	private FlappyBomberDelegate mDelegate;

	public override int family {
		get { return Family.FLAPPY_BOMBER; }
	}

	void Start() {
		World.current.AddAgent(this);
	}

	public void SetDelegate(FlappyBomberDelegate value) {
		mDelegate = value;
	}

	public override void EnterDinosaur() {
		// The delegate hears of boarding while the family is still the player, so a checkpoint it
		// saves respawns the family on foot.
		if (mDelegate != null) {
			mDelegate.OnPlayerEnterFlappyBomber(this);
		}
		base.EnterDinosaur();
		FaceRight();
	}

	public override void ExitDinosaur() {
		// The base ignores a second exit; the delegate hears of it only once as well.
		if (mState == STATE_ABANDON) {
			return;
		}
		base.ExitDinosaur();
		if (mDelegate != null) {
			mDelegate.OnPlayerExitFlappyBomber(this);
		}
	}

	/// <summary>
	/// Called by a FlappyTrigger the bomber flies into; only a bomber in play reports it.
	/// </summary>
	public void OnEnterFlappyTrigger(FlappyTrigger trigger, Collider collider) {
		if (mState == STATE_DEAD || mState == STATE_ABANDON) {
			return;
		}
		if (mDelegate != null) {
			mDelegate.OnFlappyEnterTrigger(trigger, collider);
		}
	}

	/// <summary>
	/// The scene runs the bomber from its LateUpdate, after its stages have moved, so Update is
	/// left empty.
	/// </summary>
	protected override void Update() {
	}

	public void OnUpdate(float dt) {
		if (!isRegistered) {
			return;
		}
		// A dead bomber tumbles off screen in the base's own coroutine.
		if (mState == STATE_DEAD) {
			return;
		}
		if (mState == STATE_IDLING || mState == STATE_ABANDON) {
			UpdatePlatformMovement(dt);
		}
		if (pilot) {
			UpdateFlappyPilot(dt);
		}
		ResetCollisionFlag();
		UpdateFlappyMovement(dt);
		UpdateAppearance(dt);

		// Falling below y = -7 counts as death, as for the plain bomber.
		if (body.position.y < -7f) {
			OnDead();
		}
	}

	/// <summary>
	/// A jump press becomes a flap message that expires 0.1 s later. Leaving is only possible on
	/// the ground, before the first flap.
	/// </summary>
	private void UpdateFlappyPilot(float dt) {
		if (World.current.IsPausing()) {
			return;
		}
		if (GamePad.level > 0) {
			return;
		}
		if (GamePad.GetButtonDown(GamePad.BUTTON_JUMP, cockpit.gamePadIndex)) {
			cockpit.message = MSG_FLAP;
			cockpit.point = new Vector3(0, 0, Time.time + 0.1f);
			// Speeds up the flap clip, as set in UpdateAppearance.
			mFlyTimer = Time.time + 0.1f;
		}
		if (mState == STATE_IDLING && GamePad.GetButtonDown(GamePad.BUTTON_CALLBACK, cockpit.gamePadIndex)) {
			ExitDinosaur();
		}
	}

	private void UpdateFlappyMovement(float dt) {
		if (mState != STATE_ABANDON && cockpit.message == MSG_FLAP) {
			cockpit.message = Agent.MESSAGE_NORMAL;
			if (Time.time <= cockpit.point.z) {
				velocity.y = mInitialJumpVelocity;
				mState = STATE_FLYING;
				WingPushUp();
				PlayWingUpSound();
			}
		}

		if (mState == STATE_FLYING) {
			FaceRight();
			// While rising, a floor contact only comes from the take-off ground and is ignored.
			int crashFlags = velocity.y > 0f ? ~CharacterMotor.COLLIDE_BOTTOM : ~0;
			Move(Vector3.right, forwardSpeed * dt);
			UpdateGravity(dt);
			// Touching anything else in flight, a pipe, the ground or the ceiling, is a crash; the
			// flags of both moves of this frame are counted.
			if ((mCollisionFlag & crashFlags) != 0) {
				OnDead();
			}
			return;
		}

		// On the ground before the first flap, and riderless, the bomber moves as the plain
		// bomber does.
		UpdateMovement(dt);
	}
}
