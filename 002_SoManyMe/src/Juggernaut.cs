/*
 * Drives a two-legged walker enemy whose body sits at the midpoint of its two feet and which moves
 * by stepping or leaping one foot at a time. Each frame, Update reads optional gamepad input into
 * the shared cockpit, flips facing while idle, runs the UpdateMovement state machine and then
 * rebuilds the body from the feet. LateUpdate then eases the chassis, legs and trunk toward their
 * targets. Scripted coroutines such as JumpTo, Walk and WalkBackTo only write cockpit fields and
 * wait on mState, so stepping and leaping happen only in UpdateMovement. Landing spots come from
 * downward linecasts on the motor's floor grid, and jump arcs are solved in closed form, then
 * integrated frame by frame.
 */
using UnityEngine;
using System.Collections;

public class Juggernaut : Agent {

	// cockpit control
	public const int MODE_NORMAL = 0;
	/// <summary>
	/// Lands straight back into STATE_IDLE and lowers the chassis from a coroutine, so the next
	/// step can start on the frame after touchdown.
	/// </summary>
	public const int MODE_FAST_RUNNER = 1;
	// Scene modes; only MODE_FAST_RUNNER changes the landing, so these all land like MODE_NORMAL.
	public const int MODE_NONE = 2;
	public const int MODE_PERFORM = 3;
	public const int MODE_CHASE = 4;
	public const int MODE_PHYSICS = 5;
	public const float MOVE_TRUNK_SPEED_LASER = 5f; // MoveTrunk modifier, as the first chase passes

	// state
	private const int STATE_IDLE = 0;
	private const int STATE_WALKING = 1;
	private const int STATE_JUMPING = 2;
	private const int STATE_CROUCHING_BEFORE_JUMP = 3;
	private const int STATE_CROUCHING_AFTER_JUMP = 4;

	// search
	private const float WALK_SEARCH_RADIUS = 1f;
	private const float JUMP_SEARCH_RADIUS = 6f;
	private const float JUMP_SECONDARY_SEARCH_RADIUS = 1f;

	// msg
	private const int MSG_JUMP_TO_LAST_JUMP_POINT = 101;
	
	// movement
	public JuggernautLeg foreLeg;
	public JuggernautLeg backLeg;
	public float stepHeight = 1f;
	public float stepWidth = 2f;
	public float stepSpeed = 6f;
	public float jumpHeight = 6f;
	public float jumpLength = 6f;
	/// <summary>
	/// Must stay negative: CalculateJumpVelocityY takes the square root of -2 * height * gravity.
	/// maxFallSpeed is likewise a negative cap on downward speed.
	/// </summary>
	public float gravity = -10f;
	public float maxFallSpeed = -30f;
	/// <summary>
	/// Vertical window of every ground probe: a probe at y looks from y + maxStepUpHeight down to y
	/// - maxStepDownHeight.
	/// </summary>
	public float maxStepUpHeight = 3f;
	public float maxStepDownHeight = 3f;
	public float crouchSpeed = 1.5f;

	public CharacterMotor motor;
	public Transform chassis;
	public Collider[] colliders;
	private float mInitialJumpVelocity;
	/// <summary>
	/// Foot tilt shown only while in STATE_JUMPING.
	/// </summary>
	private Quaternion mJumpingFootRotation = Quaternion.Euler(0, 0, -70);

	/// <summary>
	/// Output of TryFindLandingTarget, meaningful right after it returns true. Its z is always 0.
	/// </summary>
	private Vector3 mFootLandingTarget;
	/// <summary>
	/// The leg moved by the current step; the other leg stays planted.
	/// </summary>
	private JuggernautLeg mWalkLeg;

	// control
	public int mode;
	private int mState;
	private float mTimer;
	/// <summary>
	/// Duration in seconds of the current step, set when STATE_WALKING begins.
	/// </summary>
	private float mTotalTime;

	// appearance
	public Animation clip;
	public SFXSet sound;
	public SFX shootSound;
	public SFX leapSound;
	public SFX landingSound;
	public SFX engineSound;
	public SFX stepSound;
	public SFX damageSound;

	/// <summary>
	/// Half a floor-grid cell: the offset from a cell's centre to the edges where
	/// TryFindLandingTarget probes.
	/// </summary>
	private float mHalfFloorGrid;
	private AnimationState mIdleClip;
	private AnimationState mBackCannonClip;

	/// <summary>
	/// Caches the grid and jump values and sets up the clips before the agent is added to the
	/// world.
	/// </summary>
	void Awake() {
		ReloadData();
		ReloadClip();
		World.current.AddAgent(this);
	}

	public void SetCollidersEnable(bool value) {
		for (int i = colliders.Length - 1; i >= 0; -- i) {
			colliders[i].enabled = value;
		}
	}

	/// <summary>
	/// Publishes this as the world's juggernaut, then restores clips, white tint and the two shoes'
	/// local offsets one unit either side.
	/// </summary>
	public override void OnRegister() {
		World.current.juggernaut = this;
		ReloadClip();
		SetTintColor(Color.white);
		foreLeg.shoe.localPosition = Vector3.left;
		backLeg.shoe.localPosition = Vector3.right;
	}

	/// <summary>
	/// The world reference is cleared only if it still points here, so another registered
	/// juggernaut is not detached. All coroutines, the beam, smoke, back-cannon flags, delegate and
	/// pending jump point are then reset, and colliders are re-enabled.
	/// </summary>
	public override void OnUnregister() {
		if (World.current.juggernaut == this) {
			World.current.juggernaut = null;
		}
		StopAllCoroutines();
		StopAllActions();

		// dismiss beam
		SMMTools.SetActive(beam.gameObject, false);

		// dismiss smoke
		EmitSmoke(false);
		// EmitSmoke always activates the smoke object, so it is switched off after the emitters
		// stop.
		SMMTools.SetActive(smoke, false);

		mode = MODE_NORMAL;
		mBackCannon = false;
		mLastBackCannon = false;
		mDelegate = null;
		mLastJumpPoint = null;
		
		SetCollidersEnable(true);
	}

	public override int family {
		get { return Family.JUGGERNAUT; }
	}

	/**
	 * Actions:
	 * - dismiss trunk
	 * - reset tint
	 * - reset chassis position
	 */
	public override void StopAllActions() {
		base.StopAllActions();
		// This also ends tint pulses, back-cannon blends and any scripted walk or jump wait.
		StopAllCoroutines();

		StopControlTrunk();
		
		SetTintColor(Color.white);

		chassisPoint = Vector3.zero;
		// Both the target and the chassis itself are zeroed, so the chassis snaps back instead of
		// easing in LateUpdate.
		chassis.localPosition = Vector3.zero;
		
		cockpit.Reset();
		
		// Dropping to idle mid-jump leaves the feet where they are; the next UpdateMovement starts
		// from there.
		mState = STATE_IDLE;
		mTimer = 0;
	}

	/// <summary>
	/// Sets layers and wrap modes. die sits on layer 5 and clamps on its last frame, so it
	/// overrides the rest. backcannon on layer 3 drives only the Bone_027 subtree, so it can play
	/// over idle.
	/// </summary>
	private void ReloadClip() {
		// animations
		mIdleClip = clip["idle"];
		mIdleClip.layer = 0;
		mIdleClip.wrapMode = WrapMode.Loop;

		clip["atk_1"].layer = 0;
		clip["atk_1"].wrapMode = WrapMode.Once;
		// Plays at 10/7 speed, so a clip 1 s long finishes in 0.7 s.
		clip["atk_1"].speed = 10.0f / 7.0f;

		clip["atk_2"].layer = 0;
		clip["atk_2"].wrapMode = WrapMode.Once;

		clip["hit"].layer = 0;
		clip["hit"].wrapMode = WrapMode.Once;

		clip["die"].layer = 5;
		clip["die"].wrapMode = WrapMode.ClampForever;

		clip["suck"].layer = 0;
		clip["suck"].wrapMode = WrapMode.Loop;

		mBackCannonClip = clip["backcannon"];
		mBackCannonClip.layer = 3;
		mBackCannonClip.wrapMode = WrapMode.Loop;
		mBackCannonClip.AddMixingTransform(clip.transform.Find("Armature/hip/Bone_027"));

		// Stops everything and re-enables only idle at full weight, so a reload starts from one
		// known pose.
		clip.Stop();

		mIdleClip.enabled = true;
		mIdleClip.weight = 1;
	}

	/// <summary>
	/// Launch speed needed to reach height, from v² = -2gh. With height 6 and gravity -10 it gives
	/// √120 ≈ 10.95.
	/// </summary>
	private float CalculateJumpVelocityY(float height) {
		return Mathf.Sqrt(-2 * height * gravity);
	}

	/// <summary>
	/// Time to fall a signed distance (negative is down), with speed capped at maxFallSpeed. t is
	/// the free-fall time from rest, which matches the caller's uy of 0; t0 is when the cap is
	/// reached. With gravity -10 and cap -30, t0 = 3 s. A 5-unit fall gives t = 1 s. A 100-unit
	/// fall exceeds t0: 45 units fall in 3 s, and the remaining 55 take 55/30 ≈ 1.83 s, about 4.83
	/// s in all.
	/// </summary>
	private float CalculateFallingTime(float uy, float distance) {
		float t = Mathf.Sqrt(2 * distance / gravity);
		
		float maxFall = maxFallSpeed;
		float t0 = (maxFall - uy) / gravity;
		
		if (t <= t0) {
			return t;
		}
		
		float d0 = uy * t0 + (maxFall - uy) * t0 / 2;
		float d = distance - d0;
		
		return t0 + d / maxFall;
	}

	/// <summary>
	/// Solves an XY-plane arc from start to end that peaks height above start, raised to dy if end
	/// is higher. It returns horizontal speed in x, launch speed in y and total flight time in z;
	/// callers move z into totalTime and then zero it. Example: start (0,0), end (6,0), height 6,
	/// gravity -10 gives uy ≈ 10.95, a 1.095 s rise and a 1.095 s fall, so ≈ 2.19 s in total and ux
	/// ≈ 2.74.
	/// </summary>
	private Vector3 CalculateJumpVelocity(Vector3 start, Vector3 end, float height) {
		Vector3 d = end - start;
		d.z = 0;

		float dy = d.y;
		float dx = d.x;
		float h = Mathf.Max(dy, height);

		float uy = CalculateJumpVelocityY(h); // from start to top point
		float t1 = -uy / gravity;
		float y2 = h - dy;
		if (y2 < 0) {
			y2 = 0; // can not exceed top
		}
		float t2 = CalculateFallingTime(0, -y2); // from top point to end
		
		float totalTime = t1 + t2;
		// Horizontal speed is constant, chosen so x reaches end exactly when the fall ends.
		float ux = dx / totalTime;
		
		return new Vector3(ux, uy, totalTime);
	}

	void ReloadData() {
		mHalfFloorGrid = motor.floorGrid / 2f;
		mInitialJumpVelocity = CalculateJumpVelocityY(jumpHeight);
	}

	/// <summary>
	/// Turns gamepad input into cockpit commands for a piloted walker. It is skipped while the
	/// world is paused or GamePad.level is above 0.
	/// </summary>
	private void UpdatePilot(float dt) {

		if (World.current.IsPausing()) { return; }

		if (GamePad.level > 0) {return;}

		var moveX = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
		var moveY = GamePad.GetAxis(GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);

		if (moveX < 0) {
			cockpit.face = Agent.FACE_LEFT;
		}else if (moveX > 0) {
			cockpit.face = Agent.FACE_RIGHT;
		}

		// Pressing down keeps the current facing and walks away from it, e.g. facing left it steps
		// right.
		if (moveY < 0) {
			cockpit.action = Agent.ACTION_WALK;
			cockpit.direction.x = (cockpit.face == Agent.FACE_LEFT) ? +1 : -1;
		} else if (moveX != 0) {
			cockpit.action = Agent.ACTION_WALK;
			cockpit.direction.x = (moveX < 0) ? -1 : +1;
		} else {
			cockpit.action = Agent.ACTION_IDLE;
			cockpit.direction.x = 0;
		}

		if (GamePad.GetButtonDown(GamePad.BUTTON_JUMP, cockpit.gamePadIndex)) {
			cockpit.message = Agent.MESSAGE_JUMP;
			// Stores a deadline one second ahead in point.z. UpdateMovement turns the press into a
			// leap only if it reaches STATE_IDLE before then.
			cockpit.point = new Vector3(0, 0, Time.time + 1.0f);
		}

		if (GamePad.GetButtonDown(GamePad.BUTTON_FIRE, cockpit.gamePadIndex)) {
			FireOneRocket();
		}
	}

	/// <summary>
	/// Picks a leg by world x: a negative direction gives the leftmost leg, zero or positive gives
	/// the rightmost. Walking passes the opposite of the walk direction, so the trailing leg steps
	/// past the planted one.
	/// </summary>
	private JuggernautLeg GetLeg(float direction) {
		if (direction < 0) {
			if (foreLeg.position.x < backLeg.position.x) {
				return foreLeg;
			}
			return backLeg;
		}
		if (foreLeg.position.x < backLeg.position.x) {
			return backLeg;
		}
		return foreLeg;
	}

	/// <summary>
	/// Any leg other than foreLeg, including null, maps to foreLeg.
	/// </summary>
	private JuggernautLeg GetAnotherLeg(JuggernautLeg leg) {
		if (leg == foreLeg) {
			return backLeg;
		}
		return foreLeg;
	}

	/// <summary>
	/// Height of the first ground hit within the step window around center, or float.MinValue on a
	/// miss. The hit also stays in motor.lastLinecastHit for callers.
	/// </summary>
	private float CheckY(Vector3 center) {
		if (motor.Linecast(center + Vector3.up * maxStepUpHeight, Vector3.down, maxStepUpHeight + maxStepDownHeight)) {
			return motor.lastLinecastHit.point.y;
		} else {
			return float.MinValue;
		}
	}

	/// <summary>
	/// Finds a foot spot near point and stores it in mFootLandingTarget. x is first snapped to the
	/// nearest grid cell, e.g. grid 2 turns 4.7 into 4. A cell is accepted when probes at both its
	/// edges find ground. The first pass wants equal heights and checks the centre, then cells 1..n
	/// to the right and left alternately. The second pass repeats that order but accepts edges less
	/// than 1 unit apart. The stored y comes from the last probe, the right edge.
	/// </summary>
	private bool TryFindLandingTarget(Vector3 point, float radius) {

		point.x = Mathf.Round(point.x / motor.floorGrid) * motor.floorGrid;

		float l, r;
		// center
		l = CheckY(point - Vector3.right * mHalfFloorGrid);
		// Misses come back as float.MinValue, and ground at or below y = -10 is rejected the same
		// way.
		if (l > -10) {
			r = CheckY(point + Vector3.right * mHalfFloorGrid);
			if (l == r) {
				mFootLandingTarget = new Vector3(point.x, motor.lastLinecastHit.point.y);
				return true;
			}
		}
		// offset
		int offset = Mathf.RoundToInt(radius / motor.floorGrid);
		for (int i = 1; i <= offset; ++ i) {
			var p = point + i * motor.floorGrid * Vector3.right;
			l = CheckY(p - Vector3.right * mHalfFloorGrid);
			if (l > -10) {
				r = CheckY(p + Vector3.right * mHalfFloorGrid);
				if (l == r) {
					mFootLandingTarget = new Vector3(p.x, motor.lastLinecastHit.point.y);
					return true;
				}
			}
			
			p = point - i * motor.floorGrid * Vector3.right;
			l = CheckY(p - Vector3.right * mHalfFloorGrid);
			if (l > -10) {
				r = CheckY(p + Vector3.right * mHalfFloorGrid);
				if (l == r) {
					mFootLandingTarget = new Vector3(p.x, motor.lastLinecastHit.point.y);
					return true;
				}
			}
		}
		
		// lean
		l = CheckY(point - Vector3.right * mHalfFloorGrid);
		if (l > -10) {
			r = CheckY(point + Vector3.right * mHalfFloorGrid);
			// Lets slopes and small ledges pass. Edges at 2.0 and 2.6 fail the exact test but land
			// here at y 2.6.
			if (Mathf.Abs(l - r) < 1) {
				mFootLandingTarget = new Vector3(point.x, motor.lastLinecastHit.point.y);
				return true;
			}
		}
		
		// lean - offset
		offset = Mathf.RoundToInt(radius / motor.floorGrid);
		for (int i = 1; i <= offset; ++ i) {
			var p = point + i * motor.floorGrid * Vector3.right;
			l = CheckY(p - Vector3.right * mHalfFloorGrid);
			if (l > -10) {
				r = CheckY(p + Vector3.right * mHalfFloorGrid);
				if (Mathf.Abs(l - r) < 1) {
					mFootLandingTarget = new Vector3(p.x, motor.lastLinecastHit.point.y);
					return true;
				}
			}
			
			p = point - i * motor.floorGrid * Vector3.right;
			l = CheckY(p - Vector3.right * mHalfFloorGrid);
			if (l > -10) {
				r = CheckY(p + Vector3.right * mHalfFloorGrid);
				if (Mathf.Abs(l - r) < 1) {
					mFootLandingTarget = new Vector3(p.x, motor.lastLinecastHit.point.y);
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Two-piece curve through middle. The first half eases from start via a control point at
	/// (start.x, middle.y); the second half mirrors this from end. The foot therefore lifts mostly
	/// upward, crosses, and sets down from above. Progress 0 gives start, 0.5 gives middle from
	/// both halves, and 1 gives end.
	/// </summary>
	private Vector3 BeizerLerp(Vector3 start, Vector3 middle, Vector3 end, float progress) {
		if (progress < 0.5f) {
			float t = progress * 2;
			Vector3 d = middle;
			d.x = start.x;
			
			Vector3 p = Vector3.Lerp(d, middle, t);
			return Vector3.Lerp(start, p, t);
		} else {
			float t = 1 - (progress - 0.5f) * 2;
			Vector3 d = middle;
			d.x = end.x;
			
			Vector3 p = Vector3.Lerp(d, middle, t);
			return Vector3.Lerp(end, p, t);
		}
	}

	/// <summary>
	/// Chooses where mWalkLeg lands relative to the planted leg. When the planted leg is higher
	/// (climbing), half a stepWidth ahead of it is tried first. Otherwise, or if that fails, a full
	/// stepWidth ahead is tried. On success the step starts from the leg's current position.
	/// </summary>
	private bool TryFindWalkLandingTarget() {
		var another = GetAnotherLeg(mWalkLeg);
		if (another.position.y > mWalkLeg.position.y &&
		    TryFindLandingTarget(another.position + cockpit.direction.x * Vector3.right * stepWidth / 2, WALK_SEARCH_RADIUS)) {
			mWalkLeg.end = mFootLandingTarget;
			mWalkLeg.start = mWalkLeg.position;
			return true;
		} else if (TryFindLandingTarget(another.position + cockpit.direction.x * Vector3.right * stepWidth, WALK_SEARCH_RADIUS)) {
			mWalkLeg.end = mFootLandingTarget;
			mWalkLeg.start = mWalkLeg.position;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Caps only downward speed; upward speed is left as is.
	/// </summary>
	private float ClampVelocityY(float vy) {
		if (vy < maxFallSpeed) {
			vy = maxFallSpeed;
		}
		return vy;
	}
	
	/// <summary>
	/// Advances one leg along its arc and returns whether it is still airborne. The shared mTimer
	/// is compared with this leg's own totalTime, so one foot can touch down first. On timeout the
	/// foot snaps to end, absorbing integration error. Meanwhile x may not pass end.x, and once
	/// falling, y may not drop below end.y.
	/// </summary>
	private bool UpdateJumpingLeg(JuggernautLeg leg, float dt) {
		if (mTimer >= leg.totalTime) {
			leg.position = leg.end;
			return false;
		}

		leg.velocity.y = ClampVelocityY(leg.velocity.y + gravity * dt);

		Vector3 next = leg.position + leg.velocity * dt;

		if (leg.start.x < leg.end.x) {
			next.x = Mathf.Min(next.x, leg.end.x);
		} else if (leg.start.x > leg.end.x) {
			next.x = Mathf.Max(next.x, leg.end.x);
		}

		if (leg.velocity.y < 0) {
			next.y = Mathf.Max(next.y, leg.end.y);
		}

		leg.position = next;
		return true;
	}

	/// <summary>
	/// Picks landing spots for both feet and writes each leg's start and end; on false nothing is
	/// written. If point equals body.position exactly, the feet land where they stand. Otherwise
	/// the primary spot is searched around where foreLeg would be if the body moved to point. The
	/// secondary spot is stepWidth further on the back leg's current side. Fallbacks are half that
	/// distance on the opposite side, then half on the same side, then the primary spot itself.
	/// </summary>
	public bool TryFindJumpLandingTarget(Vector3 point) {
		if (point == body.position) {
			foreLeg.start = foreLeg.position;
			backLeg.start = backLeg.position;
			foreLeg.end = foreLeg.start;
			backLeg.end = backLeg.start;
			return true;
		}
		
		if (TryFindLandingTarget(point + foreLeg.position - body.position, JUMP_SEARCH_RADIUS)) {
			Vector3 primary = mFootLandingTarget;
			Vector3 secondary = primary;
			
			if (foreLeg.position.x < backLeg.position.x) { // search secondary
				secondary = primary + Vector3.right * stepWidth;
			} else {
				secondary = primary - Vector3.right * stepWidth;
			}
			
			if (TryFindLandingTarget(secondary, JUMP_SECONDARY_SEARCH_RADIUS)) { // search 0
				secondary = mFootLandingTarget;
			} else if (TryFindLandingTarget(primary - (secondary - primary) / 2, JUMP_SECONDARY_SEARCH_RADIUS)) { // search 1
				secondary = mFootLandingTarget;
			} else if (TryFindLandingTarget(primary + (secondary - primary) / 2, JUMP_SECONDARY_SEARCH_RADIUS)) { // search 2
				secondary = mFootLandingTarget;
			} else {
				secondary = primary;
			}
			
			// reorder start end
			if (foreLeg.position.x < backLeg.position.x && primary.x > secondary.x || foreLeg.position.x > backLeg.position.x && primary.x < secondary.x) {
				Vector3 t = primary;
				primary = secondary;
				secondary = t;
			}
			
			foreLeg.start = foreLeg.position;
			backLeg.start = backLeg.position;
			foreLeg.end = primary;
			backLeg.end = secondary;
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Used for MODE_FAST_RUNNER landings: lowers the chassis for sec seconds without blocking
	/// movement. Zero is restored only if chassisPoint is still at crouch depth, so a jump's raised
	/// chassis set meanwhile is kept.
	/// </summary>
	private IEnumerator StepCrouchingAfterJump(float sec) {
		chassisPoint = -1.5f * Vector3.up;
		yield return new WaitForSeconds(sec);
		if (chassisPoint.y == -1.5f) {
			chassisPoint = Vector3.zero;
		}
	}

	/// <summary>
	/// Per-frame state machine for the feet, with cockpit action, direction, message and point as
	/// inputs. It handles queued jump-point and jump-to-target requests first, then the crouch
	/// timers, then idle decisions (a double-press leap or a step), then the jump or step in
	/// progress. Each jump path solves both arcs up front and only then enters a crouch or
	/// STATE_JUMPING.
	/// </summary>
	private void UpdateMovement(float dt) {
		
		// A stored jump point fires from idle when the walker is asked to walk toward its left
		// foot or receives MSG_JUMP_TO_LAST_JUMP_POINT. Walking the other way discards it.
		if (mState == STATE_IDLE && mLastJumpPoint != null) {
			bool go = false;
			if (cockpit.action == Agent.ACTION_WALK) {
				if (Mathf.Sign(cockpit.direction.x) == Mathf.Sign(mLastJumpPoint.leftFoot.x - body.position.x)) {
					go = true;
				} else {
					mLastJumpPoint = null;
				}
			}

			if (cockpit.message == MSG_JUMP_TO_LAST_JUMP_POINT) {
				cockpit.message = Agent.MESSAGE_NORMAL;
				go = true;
			}

			if (go && mLastJumpPoint != null) {
				// The leftmost leg goes to rightFoot and the other leg to leftFoot.
				JuggernautLeg leadLeg = GetLeg(-1);
				JuggernautLeg otherLeg = GetAnotherLeg(leadLeg);
				foreLeg.start = foreLeg.position;
				backLeg.start = backLeg.position;
				leadLeg.end = mLastJumpPoint.rightFoot;
				otherLeg.end = mLastJumpPoint.leftFoot;
				// Non-static points are re-projected onto the ground below each foot; if nothing
				// is hit, the stored spot is kept.
				if (!mLastJumpPoint.isStatic) {
					if (motor.Linecast(leadLeg.end + Vector3.up * maxStepUpHeight, Vector3.down, maxStepUpHeight + maxStepDownHeight)) {
						leadLeg.end = motor.lastLinecastHit.point;
					}
					if (motor.Linecast(otherLeg.end + Vector3.up * maxStepUpHeight, Vector3.down, maxStepUpHeight + maxStepDownHeight)) {
						otherLeg.end = motor.lastLinecastHit.point;
					}
				}
				float jumpHeight = mLastJumpPoint.jumpHeight;
				if (jumpHeight == 0) {
					jumpHeight = this.jumpHeight;
				}

				// Shared apex: jumpHeight above the lower foot, but at least half of it above the
				// higher landing. Feet at y 0, ends at y 8 and height 6 give max(6, 11) = 11, and
				// each leg's arc is solved from its own start up to that y.
				float highestY = Mathf.Min(foreLeg.start.y, backLeg.start.y) + jumpHeight;
				highestY = Mathf.Max(highestY, Mathf.Max(foreLeg.end.y, backLeg.end.y) + jumpHeight / 2);
				foreLeg.velocity = CalculateJumpVelocity(foreLeg.start, foreLeg.end, highestY - foreLeg.start.y);
				backLeg.velocity = CalculateJumpVelocity(backLeg.start, backLeg.end, highestY - backLeg.start.y);
				foreLeg.totalTime = foreLeg.velocity.z;
				backLeg.totalTime = backLeg.velocity.z;
				foreLeg.velocity.z = 0;
				backLeg.velocity.z = 0;
				// A crouch state makes the crouch block below return this same frame, so the walk
				// request that triggered the jump is not also taken as a step.
				mState = STATE_CROUCHING_BEFORE_JUMP;
				mTimer = 0.4f;
				mLastJumpPoint = null;
			}
		}

		// mState is not checked here, so a successful search overwrites both legs' start, end and
		// arc in any state.
		if (cockpit.message == Agent.MESSAGE_JUMP_TO_TARGET || cockpit.message == Agent.MESSAGE_JUMP_BACK_TO_TARGET) {
			if (TryFindJumpLandingTarget(cockpit.point)) {
				// The forward jump swaps the two ends, so each foot lands on the other's spot and
				// their order flips. MESSAGE_JUMP_BACK_TO_TARGET keeps the order.
				if (cockpit.message == Agent.MESSAGE_JUMP_TO_TARGET) {
					Vector3 t = foreLeg.end;
					foreLeg.end = backLeg.end;
					backLeg.end = t;
				}
				
				// point.z carries the jump height; zero means the default jumpHeight.
				float jumpHeight = cockpit.point.z;
				if (jumpHeight == 0) {
					jumpHeight = this.jumpHeight;
				}
				
				float highestY = Mathf.Min(foreLeg.start.y, backLeg.start.y) + jumpHeight;
				highestY = Mathf.Max(highestY, Mathf.Max(foreLeg.end.y, backLeg.end.y) + jumpHeight / 2);
				foreLeg.velocity = CalculateJumpVelocity(foreLeg.start, foreLeg.end, highestY - foreLeg.start.y);
				backLeg.velocity = CalculateJumpVelocity(backLeg.start, backLeg.end, highestY - backLeg.start.y);
				foreLeg.totalTime = foreLeg.velocity.z;
				backLeg.totalTime = backLeg.velocity.z;
				foreLeg.velocity.z = 0;
				backLeg.velocity.z = 0;
				
				// Jumps to the same height or higher crouch for 0.4 s first; downward jumps leave
				// at once.
				if (cockpit.point.y >= body.position.y) {
					mState = STATE_CROUCHING_BEFORE_JUMP;
					mTimer = 0.4f;
				} else {
					sound.Play(leapSound);
					mState = STATE_JUMPING;
					mTimer = 0;
				}
			}
			// Cleared whether or not a landing was found, so a failed search simply drops the
			// request.
			cockpit.message = Agent.MESSAGE_NORMAL;
		}

		if (mState == STATE_CROUCHING_BEFORE_JUMP) {
			chassisPoint = -1.5f * Vector3.up; // prepare to jump
			mTimer -= dt;
			if (mTimer < 0) {
				sound.Play(leapSound);
				// Throws the chassis up for the flight. It stays at this target until the landing
				// crouch lowers it.
				chassisPoint = 2f * Vector3.up;
				mTimer = 0;
				mState = STATE_JUMPING;
			}
			return;
		}
		if (mState == STATE_CROUCHING_AFTER_JUMP) {
			chassisPoint = -1.5f * Vector3.up;
			mTimer -= dt;
			if (mTimer < 0) {
				chassisPoint = Vector3.zero;
				mTimer = 0;
				mState = STATE_IDLE;
			}
			return;
		}

		if (mState == STATE_IDLE) {

			if (cockpit.message == Agent.MESSAGE_JUMP && Time.time <= cockpit.point.z) { // 'Double Click'
				cockpit.message = Agent.MESSAGE_JUMP_TO_TARGET;
				// With no horizontal input direction.x is 0, so the point equals body.position and
				// becomes a jump in place.
				cockpit.point = body.position + jumpLength * cockpit.direction.x * Vector3.right;
				return;
			}

			if (cockpit.action == Agent.ACTION_WALK) {
				mWalkLeg = GetLeg(-cockpit.direction.x);
				if (TryFindWalkLandingTarget()) {
					// begin walking
					sound.Play(engineSound);
					mState = STATE_WALKING;
					Vector3 middle = Vector3.zero;
					middle.x = (mWalkLeg.position.x +  mWalkLeg.end.x) / 2;
					// The step's apex is stepHeight above the higher end.
					middle.y = Mathf.Max(mWalkLeg.end.y, mWalkLeg.position.y) + stepHeight;
					mWalkLeg.middle = middle;
					mTimer = 0;
					// Step time comes from horizontal distance, e.g. 2 units at stepSpeed 6 takes
					// about 0.33 s.
					mTotalTime = Mathf.Abs(mWalkLeg.position.x - mWalkLeg.end.x) / stepSpeed;
				} else {
					mState = STATE_IDLE;
				}
			}
		}

		if (mState == STATE_JUMPING) {
			mTimer += dt;
			
			bool jumpingForeLeg = UpdateJumpingLeg(foreLeg, dt);
			bool jumpingBackLeg = UpdateJumpingLeg(backLeg, dt);
			
			// The jump ends only when both legs have reached their own totalTime.
			if (!(jumpingForeLeg || jumpingBackLeg)) {
				sound.Play(landingSound);
				// jump complete
				if (mode == MODE_FAST_RUNNER) {
					StartCoroutine(StepCrouchingAfterJump(0.4f));
					mState = STATE_IDLE;
				} else {
					mTimer = 0.4f;
					mState = STATE_CROUCHING_AFTER_JUMP;
				}
				return;
			}
			return;
		}

		if (mState == STATE_WALKING) {
			// A step with no horizontal distance has zero duration and would divide by zero below,
			// so it ends at once.
			if (mTotalTime <= 0) {
				mState = STATE_IDLE;
				return;
			}
			
			mTimer += dt;
			float progress = Mathf.Clamp01(mTimer / mTotalTime);
			mWalkLeg.position = BeizerLerp(mWalkLeg.start, mWalkLeg.middle, mWalkLeg.end, progress);
			if (progress >= 1.0f) {
				sound.Play(stepSound);
				mState = STATE_IDLE;
			}
			return;
		}
		
		if (mState == STATE_IDLE) {
			return;
		}
		
		// Reached only for an mState value none of the branches recognise; it falls back to idle.
		mState = STATE_IDLE;
	}

	#region back cannon

	private bool mLastBackCannon;
	private bool mBackCannon;

	/// <summary>
	/// Records the wanted back-cannon state. A blend coroutine starts only when this differs from
	/// the applied state; otherwise null is returned.
	/// </summary>
	public Coroutine SetBackCannon(bool value) {
		mBackCannon = value;
		if (mLastBackCannon != mBackCannon) {
			return StartCoroutine(StepSetBackCannon());
		}
		return null;
	}

	/// <summary>
	/// Waits until the looping idle animation is 0.3–0.4 s into its cycle before blending the
	/// back-cannon layer in or out, so the switch lines up with that pose. If the request is
	/// reverted before the window, the loop ends with nothing changed.
	/// </summary>
	private IEnumerator StepSetBackCannon() {
		while (mLastBackCannon != mBackCannon) {
			float tt = mIdleClip.time % mIdleClip.length;
			if (tt > 0.3f && tt < 0.4f) {
				mLastBackCannon = mBackCannon;
				if (mLastBackCannon) {
					mBackCannonClip.time = 0;
					mBackCannonClip.enabled = true;
					clip.Blend("backcannon", 1);
				} else {
					clip.Blend("backcannon", 0);
				}
				break;
			}
			yield return null;
		}
	}

	#endregion
	
	/// <summary>
	/// Places the body at the feet's midpoint, then assigns the feet the values read before the
	/// move, so moving the body does not change where they end up.
	/// </summary>
	private void UpdateAppearance(float dt) {
		Vector3 pf = foreLeg.position;
		Vector3 pb = backLeg.position;
		
		body.position = (pf + pb) / 2;
		foreLeg.position = pf;
		backLeg.position = pb;
		
		if (mState == STATE_JUMPING) {
			foreLeg.footRotation = mJumpingFootRotation;
			backLeg.footRotation = mJumpingFootRotation;
		} else {
			foreLeg.footRotation = Quaternion.identity;
			backLeg.footRotation = Quaternion.identity;
		}
	}

	#region auto

	/// <summary>
	/// Rotation about z from a's direction to b's in the XY plane; right to up gives 90°.
	/// </summary>
	private Quaternion FromToRotation(Vector3 a, Vector3 b) {
		float am = Mathf.Atan2(a.y, a.x);
		float bm = Mathf.Atan2(b.y, b.x);
		float m = bm - am;
		return Quaternion.Euler(0, 0, m * Mathf.Rad2Deg);
	}
	
	/// <summary>
	/// The order matters: pilot input fills the cockpit, facing is applied while idle,
	/// UpdateMovement moves the feet, and UpdateAppearance rebuilds the body from them.
	/// </summary>
	private void Update() {
		float dt = Time.deltaTime;

		if (pilot) {
			UpdatePilot(dt);
		}

		if (mState == STATE_IDLE) {
			float scale = cockpit.face == Agent.FACE_LEFT ? -1 : 1;
			// Facing flips only between moves. After mirroring body and trunk, the legs trade
			// positions, so the feet still occupy the same two ground spots.
			if (body.localScale.x != scale) {
				Vector3 f = foreLeg.position;
				Vector3 b = backLeg.position;
				
				Vector3 s = new Vector3(scale, 1, 1);
				body.localScale = s;
				trunk.localScale = s;
				
				foreLeg.position = b;
				backLeg.position = f;
			}
		}

		UpdateMovement(dt);
		UpdateAppearance(dt);
	}
	#endregion

	#region suck

	public SFX suckingSound;
	public JuggernautBeam beam;
	public Agent trunkMouth;
	public Transform trunk;
	public Transform trunkClip;
	public Transform trunkTarget;
	
	/// <summary>
	/// Trunk blend between trunkTarget (0) and the animated trunkClip (1). LateUpdate eases the
	/// current weight toward the expected one.
	/// </summary>
	private float mTrunkClipExpectWeight = 1;
	private float mTrunkClipWeight = 1;

	/// <summary>
	/// Hands the trunk back to its animation before the suck clip starts.
	/// </summary>
	public void StartSuck() {
		StopControlTrunk();
		sound.Play(suckingSound);
		clip.CrossFade("suck", 0.1f);
	}
	
	public void StopSuck() {
		clip.CrossFade("idle", 0.1f);
	}

	public Coroutine WalkBackTo(float x) {
		return StartCoroutine(StepWalkBackTo(x));
	}

	/// <summary>
	/// Requests a walk toward x every frame until body.position.x reaches or passes it, then idles.
	/// The body moves a whole step at a time, so it can stop past x; if already at x, it idles at
	/// once.
	/// </summary>
	protected virtual IEnumerator StepWalkBackTo(float x) {
		if (x < body.position.x) {
			while (true) {
				cockpit.action = Agent.ACTION_WALK;
				cockpit.direction.x = -1;
				if (x >= body.position.x) {
					break;
				}
				yield return null;
			}
		} else if (x > body.position.x) {
			while (true) {
				cockpit.action = Agent.ACTION_WALK;
				cockpit.direction.x = 1;
				if (x <= body.position.x) {
					break;
				}
				yield return null;
			}
		}
		cockpit.action = Agent.ACTION_IDLE;
		cockpit.direction = Vector3.zero;
	}

	/// <summary>
	/// Consumed by UpdateMovement only from STATE_IDLE. The returned coroutine ends once the walker
	/// leaves its crouch and jump states.
	/// </summary>
	public Coroutine JumpTo(JuggernautJumpPoint point) {
		mLastJumpPoint = point;
		cockpit.message = MSG_JUMP_TO_LAST_JUMP_POINT;
		return StartCoroutine(StepWaitWhileJumping());
	}

	public Coroutine JumpBackTo(JuggernautJumpPoint point) {
		cockpit.message = Agent.MESSAGE_JUMP_BACK_TO_TARGET;
		// Aims at the midpoint of the point's feet and lets the landing search place them, unlike
		// JumpTo(JuggernautJumpPoint), which uses the stored feet.
		cockpit.point = (point.leftFoot + point.rightFoot) / 2;
		return StartCoroutine(StepWaitWhileJumping());
	}

	public Coroutine JumpTo(Vector3 position) {
		cockpit.message = Agent.MESSAGE_JUMP_TO_TARGET;
		cockpit.point = position;
		return StartCoroutine(StepWaitWhileJumping());
	}

	public Coroutine JumpBackTo(Vector3 position) {
		cockpit.message = Agent.MESSAGE_JUMP_BACK_TO_TARGET;
		cockpit.point = position;
		return StartCoroutine(StepWaitWhileJumping());
	}

	public Coroutine JumpBackTo(Vector3 position, float height) {
		cockpit.message = Agent.MESSAGE_JUMP_BACK_TO_TARGET;
		cockpit.point = position;
		cockpit.point.z = height;
		return StartCoroutine(StepWaitWhileJumping());
	}

	public Coroutine Jump(float height) {
		cockpit.message = Agent.MESSAGE_JUMP_BACK_TO_TARGET;
		// The z carries the height. When it differs from body.position.z, the point no longer
		// equals body.position, and the feet are placed by the landing search around their current
		// spot.
		cockpit.point = new Vector3(body.position.x, body.position.y, height);
		return StartCoroutine(StepWaitWhileJumping());
	}

	public Coroutine Jump() {
		cockpit.message = Agent.MESSAGE_JUMP_BACK_TO_TARGET;
		// Passes body.position unchanged, so each foot lands where it stands.
		cockpit.point = body.position;
		return StartCoroutine(StepWaitWhileJumping());
	}

	public Coroutine WaitWhileJumping() {
		return StartCoroutine(StepWaitWhileJumping());
	}

	/// <summary>
	/// The first yield lets UpdateMovement consume the message and enter a jump state before mState
	/// is tested. If no landing was found, the state stays idle and this ends after two frames.
	/// </summary>
	private IEnumerator StepWaitWhileJumping() {
		yield return null;
		while (mState == STATE_JUMPING || mState == STATE_CROUCHING_BEFORE_JUMP || mState == STATE_CROUCHING_AFTER_JUMP) {
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// Walks a number of steps, negative meaning left. It first lets any step in progress finish.
	/// For each step it then requests a walk until a step starts, and waits until that step ends.
	/// If no landing is ever found, the request repeats and the coroutine does not finish.
	/// cockpit.Reset clears the request at the end.
	/// </summary>
	private IEnumerator StepWalk(int steps) {
		Vector3 direction;
		if (steps < 0) {
			direction = Vector3.left;
			steps = -steps;
		} else {
			direction = Vector3.right;
		}

		while (mState == STATE_WALKING) {
			yield return null;
		}

		for (int i = 0; i < steps; ++ i) {
			while (mState != STATE_WALKING) {
				cockpit.direction = direction;
				cockpit.action = Agent.ACTION_WALK;
				yield return null;
			}
			while (mState == STATE_WALKING) {
				yield return null;
			}
		}

		cockpit.Reset();
	}

	public Coroutine Walk(int steps) {
		return StartCoroutine(StepWalk(steps));
	}

	/// <summary>
	/// Returns early when the beam is already in the wanted state.
	/// </summary>
	public void SetBeamVisibled(bool visible) {
		if (SMMTools.GetActive(beam.gameObject) == visible) {
			return;
		}
		
		if (visible) {
			SMMTools.SetActive(beam.gameObject, true);
			StartCoroutine(StepShineBeam());
		} else {
			SMMTools.SetActive(beam.gameObject, false);
		}
	}

	/// <summary>
	/// Calls beam.Shine once per frame while the beam object is active and ends once it is hidden.
	/// </summary>
	private IEnumerator StepShineBeam() {
		while (true) {
			if (!SMMTools.GetActive(beam.gameObject)) {
				break;
			}
			beam.Shine();
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Snaps the target to the trunk's current spot so taking control causes no jump. LateUpdate
	/// then eases the weight to 0, so the trunk follows trunkTarget.
	/// </summary>
	public void StartControlTrunk() {
		trunkTarget.position = trunk.position;
		mTrunkClipExpectWeight = 0;
	}

	public void StopControlTrunk() {
		mTrunkClipExpectWeight = 1;
	}

	public Coroutine MoveTrunk(Vector3 point, float modifier, float sec) {
		return StartCoroutine(StepMoveTrunk(point, sec));
	}

	/// <summary>
	/// Takes control of the trunk and moves trunkTarget linearly in local space, over sec seconds,
	/// to point offset by (2.5, 2).
	/// </summary>
	private IEnumerator StepMoveTrunk(Vector3 point, float sec) {
		StartControlTrunk();
		Vector3 start = trunkTarget.localPosition;
		// record final position
		Vector3 end = point + new Vector3(2.5f, 2);
		
		float timer = 0;
		while (true) {
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer / sec);
			trunkTarget.localPosition = Vector3.Lerp(start, end, progress);
			if (progress >= 1.0f) {
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Returns a 0.3 s wait for callers to yield on while LateUpdate blends the trunk back to its
	/// animation.
	/// </summary>
	public WaitForSeconds DismissTrunk() {
		StopControlTrunk();
		return new WaitForSeconds(0.3f);
	}

	#endregion

	public Transform rocketMouth;
	public SFX shootMissileSound;
	public Transform missileMouth;
	
	/// <summary>
	/// Local offset the chassis eases toward, e.g. -1.5 up while crouching and +2 during a jump.
	/// </summary>
	public Vector3 chassisPoint;

	/// <summary>
	/// When set, takes over rocket-hit handling from the base Agent.
	/// </summary>
	private JuggernautDelegate mDelegate;
	/// <summary>
	/// Pending jump point, set by touching one or by JumpTo. It is cleared when the jump starts or
	/// the walker walks away from it.
	/// </summary>
	private JuggernautJumpPoint mLastJumpPoint;

	#region jump point

	public void OnHitJuggernautJumpPoint(JuggernautJumpPoint point) {
		SetJumpPoint(point);
	}

	public void SetJumpPoint(JuggernautJumpPoint point) {
		mLastJumpPoint = point;
	}

	#endregion

	/// <summary>
	/// Plays atk_1 with idle queued after it, then launches a rocket from rocketMouth with z
	/// flattened to 0. The rocket heads the way the walker faces and targets the player's body.
	/// </summary>
	public void FireOneRocket() {
		sound.Play(shootSound);
		clip.CrossFade("atk_1", 0.1f);
		clip.CrossFadeQueued("idle");
		
		Vector3 p = rocketMouth.position;
		p.z = 0;

		Rocket rocket = World.current.SpawnAgent(Family.JUGGERNAUT_ROCKET, p, Quaternion.identity) as Rocket;

		rocket.direction = cockpit.face == Agent.FACE_LEFT ? Vector3.left : Vector3.right;
		rocket.target = World.current.player.body;
		rocket.ReloadLaunchRotation();
		rocket.Launch();
	}

	public void FireOneMissile(Transform target) {
		sound.Play(shootMissileSound);
		clip.CrossFade("atk_2", 0.1f);
		clip.CrossFadeQueued("idle");
		
		Vector3 p = missileMouth.position;
		p.z = 0;
		
		// Spawned rotated 90° about z to point up, matching its upward direction.
		Rocket rocket = World.current.SpawnAgent(Family.JUGGERNAUT_MISSILE, p, FromToRotation(Vector3.right, Vector3.up)) as Rocket;

		rocket.direction = Vector3.up;
		rocket.target = target;
		rocket.ReloadLaunchRotation();
		rocket.Launch();
	}

	/// <summary>
	/// Eases the chassis toward chassisPoint at rate 5, about 8% of the gap per frame at 60 fps,
	/// then updates each leg. Finally it blends the trunk between its control target and its
	/// animated position, with z flattened to 0.
	/// </summary>
	private void LateUpdate() {
		float dt = Time.deltaTime;
		
		chassis.localPosition = Vector3.Lerp(chassis.localPosition, chassisPoint, 5 * dt);

		foreLeg.OnLateUpdate(dt);
		backLeg.OnLateUpdate(dt);
		
		mTrunkClipWeight = Mathf.Lerp(mTrunkClipWeight, mTrunkClipExpectWeight, 10 * dt);
		
		Vector3 a = trunkTarget.position;
		Vector3 b = trunkClip.position;
		a.z = 0;
		b.z = 0;
		
		trunk.position = Vector3.Lerp(a, b, mTrunkClipWeight);
	}

	/// <summary>
	/// Draws a leg's path with the same arc and per-step rules as UpdateJumpingLeg, using a fixed
	/// 0.016 s step. y is the apex in world space; 0 selects the default apex. A final segment
	/// joins the last point to end, where the real leg snaps on landing. It uses Gizmos, so it must
	/// be called during gizmo drawing.
	/// </summary>
	public void DrawGizmosJumpPath(Vector3 start, Vector3 end, float y) {
		if (y == 0) {
			y = Mathf.Max(start.y + jumpHeight, end.y + jumpHeight / 2);
		}
		Vector3 vv = CalculateJumpVelocity(start, end, y - start.y);
		float tt = vv.z;
		vv.z = 0;

		float xMin = Mathf.Min(start.x, end.x);
		float xMax = Mathf.Max(start.x, end.x);
		Vector3 p = start;

		float b = 0;
		while (true) {
			float dt = 0.016f;
			b += dt;

			vv.y = ClampVelocityY(vv.y + gravity * dt);
		
			Vector3 o = p;
			p += vv * dt;
			p.x = Mathf.Clamp(p.x, xMin, xMax);
			if (vv.y < 0) {
				p.y = Mathf.Max(p.y, end.y);
			}
			Gizmos.DrawLine(o, p);

			if (b >= tt) {
				break;
			}
		}
		Gizmos.DrawLine(p, end);
	}

	public void SetDelegate(JuggernautDelegate value) {
		mDelegate = value;
	}

	#region collision
	private Agent mLastCollisionAgent = null;
	private Collider mLastCollisionCollider = null;
	private Vector3 mLastCollisionPoint;
	#endregion

	/// <summary>
	/// The damage sound always plays. A delegate, if set, handles the hit instead of the base
	/// Agent.
	/// </summary>
	public override void OnHitRocket(Agent rocket, Vector3 hitPoint) {
		sound.Play(damageSound);
		
		if (mDelegate != null) {
			mDelegate.OnJuggernautHitRocket(this, rocket, hitPoint);
		} else {
			base.OnHitRocket(rocket, hitPoint);
		}
	}

	/// <summary>
	/// Looks up the Agent only when the touching collider changes, so repeated contacts with one
	/// collider reuse the cached result, null included. The first contact point is passed on with a
	/// value of 10.
	/// </summary>
	private void OnCollisionEnter(Collision collision) {
		Collider c = collision.collider;
		if (mLastCollisionCollider != c) {
			mLastCollisionCollider = c;
			mLastCollisionAgent = collision.gameObject.GetComponent<Agent>();
		}
		if (mLastCollisionAgent != null) {
			// only when agent != null
			Vector3 hitPoint = collision.contacts[0].point;
			mLastCollisionPoint = hitPoint - body.position;
			mLastCollisionAgent.OnTouchMonster(this, hitPoint, 10);
		}
	}

	#region tint
	public Material material;

	/// <summary>
	/// Token for the tint coroutines: each new one increments it, and older ones stop once they see
	/// a different value. It wraps at 1024.
	/// </summary>
	private int mTintId = 0;
	private Color mTintColor;

	private void SetTintColor(Color color) {
		mTintColor = color;
		material.SetColor("_Color", color);
	}

	/// <summary>
	/// Each frame lerps from the current tint, not the starting one, by the elapsed fraction. The
	/// colour therefore closes in faster than linear and reaches targetColor exactly at sec.
	/// </summary>
	private IEnumerator StepLerpColor(Color targetColor, float sec) {
		mTintId = (mTintId + 1) % 1024;
		int id = mTintId;
		
		float timer = 0;
		while (true) {
			if (id != mTintId) {
				break;
			}

			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer / sec);

			SetTintColor(Color.Lerp(mTintColor, targetColor, progress));

			if (progress >= 1) {
				break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Pulses until another tint coroutine changes the token: 0.2 s easing toward targetColor, then
	/// 0.2 s easing back to the default, at 8 × smoothDeltaTime per frame.
	/// </summary>
	private IEnumerator StepHighlightColor(Color targetColor) {
		mTintId = (mTintId + 1) % 1024;
		int id = mTintId;
		
		Color c = mTintColor;

		while (true) {

			float timer = 0;
			while (timer < 0.2f) {
				if (id != mTintId) {
					yield break;
				}

				c = Color.Lerp(c, targetColor, 8 * Time.smoothDeltaTime);
				SetTintColor(c);

				yield return null;
				timer += Time.deltaTime;
			}

			timer = 0;
			while (timer < 0.2f) {
				if (id != mTintId) {
					yield break;
				}
				
				c = Color.Lerp(c, mDefaultTintColor, 8 * Time.smoothDeltaTime);
				SetTintColor(c);
				
				yield return null;
				timer += Time.deltaTime;
			}
		}
	}

	/// <summary>
	/// The token is read after the pulse has taken its own id, so this coroutine and the pulse
	/// share it. After sec seconds, StepLerpColor takes a new id, which stops the pulse, and fades
	/// to the default over 0.3 s. Any other tint started meanwhile ends both.
	/// </summary>
	private IEnumerator StepHighlightColor(Color targetColor, float sec) {
		StartCoroutine(StepHighlightColor(targetColor));
		
		int id = mTintId;
		float timer = 0;
		while (timer < sec) {
			if (id != mTintId) {
				yield break;
			}

			yield return null;
			timer += Time.deltaTime;
		}
		
		yield return StartCoroutine(StepLerpColor(mDefaultTintColor, 0.3f));
	}

	private Color mDefaultTintColor = Color.white;

	public Coroutine HighlightColor(Color targetColor, float sec) {
		return StartCoroutine(StepHighlightColor(targetColor, sec));
	}
	#endregion

	#region Smoke

	public GameObject smoke;
	public ParticleEmitter[] smokeParticles;

	/// <summary>
	/// Always activates the smoke object, then turns every emitter on or off; hiding the object is
	/// left to the caller.
	/// </summary>
	public void EmitSmoke(bool value) {
		SMMTools.SetActive(smoke, true);
		for (int i = smokeParticles.Length - 1; i >= 0; -- i) {
			smokeParticles[i].emit = value;
		}
	}

	#endregion
}
