/*
 * A rideable dinosaur runner driven by a per-frame state machine held in mState. Awake wires the
 * button trigger to entering, registers for level resets, works out the jump velocity and sets up
 * the animation layers. Each Update runs platform movement in the ground states, reads gamepad
 * input into cockpit fields while piloted, then UpdateMovement consumes cockpit.message and
 * cockpit.point to pick jumps and advance mState, and UpdateAppearance blends idle and walk and
 * mirrors the chassis. Spring, monster and rocket callbacks mostly just write cockpit.message and
 * cockpit.point, so their jumps start inside UpdateMovement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Dragola : Runner, IResettable {
	#region Inspector members
	public SFXSet			sound;
	public bool				debug;
	public bool 			saveJellies;
	public bool 			scream;
	public float 			jumpHeight = 2.5f;
	public Animation		clip;
	public Collider			bodyCollider;
	public Transform		center;
	public ButtonTrigger 	trigger;
	public Transform		chassis;
	public Vector3 			whipOffset = Vector3.zero;
	public float 			whipRadius = 0.5f;
	public float 			whipDistance = 1f;
	public SFX				jumpSound;
	public SFX				whipSound;
	public SFX 				enterSound;
	public SFX 				exitSound;
	public SFX 				dieSound;
	public SFX 				screamSound;
	public SFX 				walkSound;
	AnimationState 			mWalkClip;
	AnimationState 			mIdleClip;
	public ParticleSystem 	leftFire;
	public ParticleSystem 	rightFire;
	public ParticleSystem 	sweat;
	public Transform		shadowCaster;
	public GameObject[] 	fargoPlanes;
	public Transform 		passengerGate;
	public LayerMask		whipMask;
	public ParticleSystem	callbackEffect;
	float					mWhipTimer		= -10f;
	/// <summary>
	/// Starts in the past so the first spring stone hit is never suppressed by the 0.3 s timeout in
	/// OnHitSpringStone.
	/// </summary>
	float 					mSpringTimeout	= -10f;
	
	/// <summary>
	/// Set 0.1 s ahead on entering, so the same action press that entered cannot at once press a
	/// trigger or exit again in UpdatePilot.
	/// </summary>
	protected float 		mEnterCooldown;
	#endregion
	
	#region State and Variables
	/// <summary>
	/// State values must stay unique across subclasses, since DragolaBatter adds 31 and 32 to the
	/// same field.
	/// </summary>
	protected int			mState = STATE_IDLING;
	
	protected const int	STATE_IDLING		= 0;
	protected const int	STATE_WALKING		= 1;
	protected const int	STATE_JUMPING		= 2; // jumping without the target
	protected const int	STATE_FALLING		= 3;
	
	protected const int	STATE_JUMPING_TO_TARGET = 4; // jumping to the target
	protected const int STATE_JUMPING_BACK_TO_TARGET = 5; // jumping back to
	protected const int	STATE_ABANDON		= 100;
	protected const int STATE_DEAD			= 7;
	
	/// <summary>
	/// Derived from jumpHeight by ReloadJumpVelocity, so it goes stale if jumpHeight changes
	/// without a reload.
	/// </summary>
	float		mInitialJumpVelocity;
	/// <summary>
	/// The window end and apex set by AllowJumpToHeight; inside the window a normal jump rises at
	/// least to mAllowJumpApex, and the first such jump clears both.
	/// </summary>
	float 		mAllowJumpTime;
	float 		mAllowJumpApex;
	/// <summary>
	/// Reset to 0 and to the planned flight time when a target jump starts; mTimer then grows by dt
	/// each frame of a target jump.
	/// </summary>
	float 		mTimer;
	float 		mTotalTime;
	bool 		mIsCallingBack;
	/// <summary>
	/// Eases toward 0 while walking and toward 1 otherwise; the walk clip gets the remainder so the
	/// two weights always sum to 1.
	/// </summary>
	float 		mIdleWeight = 1f;
	#endregion
	
	#region Properties
	// WorldCharacter
	public override int family { 
		get {
			// The scream variant reports the fire family, which also selects Scream over Whip and
			// enables the fire particles.
			return scream ? Family.FIRE_DRAGOLA : Family.DRAGOLA;
		}
	}
	
	public override Vector3 origin {
		get {
			// One unit above the body position rather than the body position itself.
			return body.position + Vector3.up;
		}
	}
	#endregion

	#region Monobehaviour
	protected override void Awake() {
		base.Awake();
		// Pressing the world trigger while on foot plays the enter sound and enters this dinosaur.
		trigger.mOnPressButton = OnPressToEnterDinosaur;
		World.current.AddResettable(this);
		ReloadJumpVelocity();
		ReloadClip();
	}
	
	/// <summary>
	/// Higher layers override lower ones in Unity's layered blending, so whip and fire (4) play
	/// over jump (3), walk (2) and idle (1), and on and off (6) win over everything. The walk,
	/// idle, jump, whip and idle_off states must exist, as their indexers are used without a null
	/// check; on and off are optional, and fire is only touched for the scream variant.
	/// </summary>
	protected virtual void ReloadClip() {
		mWalkClip = clip["walk"];
		mIdleClip = clip["idle"];
		
		clip["idle"].layer = 1;
		clip["idle"].wrapMode = WrapMode.Loop;
		clip["idle"].blendMode = AnimationBlendMode.Blend;
		
		clip["walk"].layer = 2;
		clip["walk"].wrapMode = WrapMode.Loop;
		clip["walk"].blendMode = AnimationBlendMode.Blend;
		clip["walk"].speed = 2f;
		
		clip["jump"].layer = 3;
		clip["jump"].wrapMode = WrapMode.Once;
		clip["jump"].blendMode = AnimationBlendMode.Blend;
		
		clip["whip"].layer = 4;
		clip["whip"].wrapMode = WrapMode.Once;
		clip["whip"].blendMode = AnimationBlendMode.Blend;
		
		if (scream) {
			clip["fire"].layer = 4;
			clip["fire"].wrapMode = WrapMode.Once;
			clip["fire"].blendMode = AnimationBlendMode.Blend;
		}
		
		clip["idle_off"].layer = 5;
		clip["idle_off"].wrapMode = WrapMode.Loop;
		clip["idle_off"].blendMode = AnimationBlendMode.Blend;
		
		if (clip["off"] != null) {
			clip["off"].layer = 6;
			clip["off"].wrapMode = WrapMode.Once;
			clip["off"].blendMode = AnimationBlendMode.Blend;
		}
		
		if (clip["on"] != null) {
			clip["on"].layer = 6;
			clip["on"].wrapMode = WrapMode.Once;
			clip["on"].blendMode = AnimationBlendMode.Blend;
		}
		
		// Idle and walk are both left enabled so they can be cross-blended by weight;
		// UpdateAppearance overwrites these starting weights every frame from mIdleWeight.
		clip.Stop();
		clip["idle"].enabled = true;
		clip["walk"].enabled = true;
		clip["walk"].weight = 1f;
		clip["idle"].weight = 0f;
	}

	public override void OnRegister() {
		// Publishes itself as the world's dragola before base registration; each registration also
		// reapplies the clip setup and stops the callback effect.
		World.current.dragola = this;
		base.OnRegister();
		ReloadClip();
		callbackEffect.Stop();
	}
	
	public override void OnUnregister () {
		// Clears the world reference only if it still points here, so a different dragola
		// registered since is left in place.
		if (World.current.dragola == this) {
			World.current.dragola = null;
		}
		sound.RemoveAllSources();
		ReleaseKey();
		mApex				= 0f;
		mLastSpringApex		= -10f;
		if (scream) {
			leftFire.Stop(true);
			rightFire.Stop(true);
			leftFire.Clear();
			rightFire.Clear();
			sweat.Stop(true);
			sweat.Clear();
		}
		callbackEffect.Stop();
		callbackEffect.Clear();
		cockpit.message		= Agent.MESSAGE_NORMAL;
		mState				= STATE_IDLING;
		base.OnUnregister();
	}

	/// <summary>
	/// Clears only the input-driven cockpit fields; mState and velocity are left untouched.
	/// </summary>
	public override void StopAllActions () {
		cockpit.direction		= Vector3.zero;
		cockpit.action			= Agent.ACTION_IDLE;
		cockpit.message			= Agent.MESSAGE_NORMAL;
		callbackEffect.Stop();
	}
	
	/// <summary>
	/// Skipped while paused or while GamePad.level is above 0. The horizontal axis is snapped to
	/// -1, 0 or 1, so walking is always at full runSpeed: an axis of 0.3 becomes 1.
	/// </summary>
	void UpdatePilot(float deltaTime) {
		if (World.current.IsPausing()) {
			return;
		}
		
		if (GamePad.level > 0) {
			return;
		}
		
		float axisX = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
		float axisY = GamePad.GetAxis(GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);
		
		cockpit.direction.x = axisX == 0 ? 0: (axisX < 0 ? -1 : 1);
		cockpit.direction.y = axisY;
		
		if (GamePad.GetButtonDown(GamePad.BUTTON_FIRE, cockpit.gamePadIndex)) {
			if (scream) {
				Scream();
			}
			else {
				Whip();
			}
			
		}
		
		if (GamePad.GetButtonDown(GamePad.BUTTON_JUMP, cockpit.gamePadIndex)) {
			cockpit.message	= Agent.MESSAGE_JUMP;
			// The jump deadline goes in point.z: UpdateMovement honours MESSAGE_JUMP only while
			// Time.time is at most this and mGroundTimer is positive, so a press up to 0.1 s
			// before landing still jumps.
			cockpit.point	= new Vector3(0, 0, Time.time + 0.1f);
		}
		
		if (axisX != 0) {
			cockpit.action = Agent.ACTION_WALK;
		}
		else {
			cockpit.action = Agent.ACTION_IDLE;
		}
		
		// Facing only changes on a nonzero axis, so releasing the stick keeps the last facing.
		if (axisX < 0) {
			cockpit.face = Agent.FACE_LEFT;
		} 
		else if (axisX > 0) {
			cockpit.face = Agent.FACE_RIGHT;
		}
		
		if (GamePad.GetButtonDown(GamePad.BUTTON_ACTION, cockpit.gamePadIndex) && Time.time > mEnterCooldown) {
			ButtonTrigger trigger = World.current.buttonTrigger;
			if (trigger != null) {
				// With a current world button trigger, the action button presses it; otherwise it
				// exits, and the return skips callback handling since the dinosaur is no longer
				// piloted.
				trigger.PressButton();
			}
			else {
				// press to leave
				ExitDinosaur();
				return;
			}
		}
		
		// The callback button only counts while the world reports a callback in progress; the
		// effect is started or stopped to match mIsCallingBack.
		if ((GamePad.GetButton(GamePad.BUTTON_CALLBACK, cockpit.gamePadIndex) || GamePad.GetButton(GamePad.BUTTON_ALT_CALLBACK, cockpit.gamePadIndex)) && World.current.mIsCallingback) {
			mIsCallingBack = true;
			if (!callbackEffect.isPlaying) {
				callbackEffect.Play();
			}
		}
		else {
			mIsCallingBack = false;
			if (callbackEffect.isPlaying) {
				callbackEffect.Stop();
			}
		}
	}
	
	public override void EnterDinosaur() {
		mEnterCooldown = Time.time + 0.1f;
		SMMTools.SetActive(trigger.gameObject, false);
		// The shadow is stretched to 1.4 while ridden and set back to 0.9 whenever the dinosaur is
		// abandoned, exited or killed.
		shadowCaster.localScale = new Vector3(1, 1.4f, 1f);
		mState						= STATE_IDLING;
		bodyCollider.enabled		= true;
		for (int i = fargoPlanes.Length - 1; i >= 0; --i) {
			SMMTools.SetActive(fargoPlanes[i], true);
		}
		
		if (scream) {
			sweat.Play(true);
		}
		
		if (clip["on"] != null) {
			clip.CrossFade("on");
		}
		clip.Blend("idle_off", 0f);
		pilot						= true;
		World.current.OnEnterDinosaur(this, saveJellies);
		Vector3 p = body.position;
		p.z = -5f;		
		body.position = p;
		p.z = 0;
		body.position = p;
	}
	
	public override void AbandonDinosaur() {
		// Repeat calls do nothing once abandoned. This does the same teardown as ExitDinosaur but
		// with no exit sound, no sound fade and no world exit notification, and it snaps to
		// idle_off with Sample so the pose shows at once.
		if (mState == STATE_ABANDON) {
			return;
		}
		mState = STATE_ABANDON;
		callbackEffect.Stop();
		cockpit.Reset();
		SMMTools.SetActive(trigger.gameObject, true);
		shadowCaster.localScale = new Vector3(1, 0.9f, 1f);
		bodyCollider.enabled			= false;
		for (int i = fargoPlanes.Length - 1; i >= 0; --i) {
			SMMTools.SetActive(fargoPlanes[i], false);
		}
		pilot							= false;
		velocity.x						= 0;
		mApex							= 0;
		mLastSpringApex					= 0f;
		clip.Play("idle_off");
		clip.Sample();
		if (scream) {
			sweat.Stop(true);
		}
	}
	
	public override void ExitDinosaur() {
		if (mState == STATE_ABANDON) {
			return;
		}
		// Setting STATE_ABANDON first also makes later Abandon or Exit calls no-ops until
		// EnterDinosaur sets idling again.
		mState = STATE_ABANDON;
		callbackEffect.Stop();
		cockpit.Reset();
		SMMTools.SetActive(trigger.gameObject, true);
		shadowCaster.localScale = new Vector3(1, 0.9f, 1f);
		bodyCollider.enabled			= false;
		for (int i = fargoPlanes.Length - 1; i >= 0; --i) {
			SMMTools.SetActive(fargoPlanes[i], false);
		}
		pilot							= false;
		velocity.x						= 0;
		mApex							= 0;
		mLastSpringApex					= 0f;
		if (scream) {
			sweat.Stop(true);
		}
		sound.Play(exitSound);
		// Sound sources are released over 2 s so the exit sound can finish.
		sound.RemoveAllSources(2f);
		if (clip["off"] != null) {
			clip.CrossFade("off");
		}
		clip.CrossFade("idle_off");
		// The world gets the passenger gate position as the place where the rider leaves.
		World.current.OnExitDinosaur(this, passengerGate.position);
	}
	
	void OnPressToEnterDinosaur() {
		sound.Play(enterSound);
		EnterDinosaur();
	}
	
	public override void OnShadowTag(Agent shadow) {
		base.OnShadowTag (shadow);
	}
	#endregion
	
	#region Interface
	/// <summary>
	/// Each call starts its own coroutine, so rapid presses run overlapping hit checks.
	/// </summary>
	public void Whip() {
		StartCoroutine(StepWhip());
	}
	
	public void PlayWalkSound() {
		if (mState == STATE_WALKING) {
			sound.Play(walkSound);	
		}
	}
	
	/// <summary>
	/// The sound and animation restart only when the whip is not already playing, but the hit check
	/// runs for every call. After 0.2 s a sphere of whipRadius is swept whipDistance along the
	/// current facing, from whipOffset mirrored by that facing; hits on whipMask without an Agent
	/// component are skipped.
	/// </summary>
	IEnumerator StepWhip() {
		if (!clip.IsPlaying("whip")) {
			sound.Play(whipSound);
			clip.Play("whip");
		}
		yield return new WaitForSeconds(0.2f);
		Vector3 direction		= cockpit.face == Agent.FACE_RIGHT ? Vector3.right : Vector3.left;
		Vector3 origin			= body.position + new Vector3(whipOffset.x * direction.x, whipOffset.y);
		RaycastHit[] hits		= Physics.SphereCastAll(origin, whipRadius, direction, whipDistance, whipMask);
		for (int i = hits.Length - 1; i >= 0; --i) {
			GameObject go		= hits[i].collider.gameObject;
			Agent agent			= go.GetComponent<Agent>();
			if (agent == null) {
				continue;
			}
			agent.OnHitDragolaWhip(this);
		}
	}
	
	public void Scream() {
		StartCoroutine(StepScream());
	}
	
	/// <summary>
	/// The fire particle starts on the facing side 0.2 s in. Three sweeps then run at 0.4, 0.5 and
	/// 0.6 s, so an agent standing in range can be hit up to three times per scream.
	/// </summary>
	IEnumerator StepScream() {
		sound.Play(screamSound);
		clip.Play("fire");
		yield return new WaitForSeconds(0.2f);
		
		if (cockpit.face == Agent.FACE_LEFT) {
			leftFire.Play(true);
		} else {
			rightFire.Play(true);
		}
		
		yield return new WaitForSeconds(0.2f);
		for (int i = 0; i < 3; ++i) {
			Vector3 direction		= cockpit.face == Agent.FACE_RIGHT ? Vector3.right : Vector3.left;
			Vector3 origin			= body.position + new Vector3(whipOffset.x * direction.x, whipOffset.y);
			RaycastHit[] hits		= Physics.SphereCastAll(origin, whipRadius, direction, whipDistance, whipMask);
			for (int j = hits.Length - 1; j >= 0; --j) {
				GameObject go		= hits[j].collider.gameObject;
				Agent victim		= go.GetComponent<Agent>();
				if (victim == null) {
					continue;
				}
				victim.OnHitDragolaScream(this);
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	public override void OnTouchMonster(Agent sender, Vector3 hitPoint, float monsterHeight) {
		if (mState == STATE_ABANDON) {
			return;
		}
		// A stomp from more than one unit above bounces the dragola: a monster at y 0 with height
		// 1.5 gives a target apex of 3.5. The monster is smashed and killed in either case.
		if (body.position.y > sender.body.position.y + 1) {
			cockpit.message = Agent.MESSAGE_JUMP_TO_HEIGHT;
			cockpit.point = new Vector3(0, sender.body.position.y + monsterHeight + 2f);
		}
		sender.OnSmash(this);
		sender.OnDead();
	}
	#endregion
	
	#region Helper
	private void OnDrawGizmosSelected() {
		if (center == null) {
			return;
		}
		// The facing comes from the chassis scale sign, the same value UpdateAppearance writes
		// from cockpit.face.
		float facing = Mathf.Sign(chassis.localScale.x);
		Vector3 origin = chassis.position + new Vector3(whipOffset.x * facing, whipOffset.y);
		Gizmos.color = Color.red;
		Gizmos.DrawWireCube(origin + (Vector3.right * facing) * whipDistance / 2f, new Vector3(whipDistance, whipRadius * 2, 0f));
	}
	
	/// <summary>
	/// Uses v = sqrt(-2 h g), which needs gravity to be negative; with gravity -30 a height of 2.5
	/// gives sqrt(150), about 12.25.
	/// </summary>
	float CalculateJumpVelocity(float height) {
		// A height of zero or below gives no upward velocity, and keeps the root off a negative.
		if (height <= 0) {
			return 0;
		}
		return Mathf.Sqrt(-2f * height * gravity);
	}
	
	float CalculateJumpToHeightVelocity(float apex) {
		// The height passed on is apex minus (center world y minus center local y): apex 6 with
		// center at world y 2 and local y 1 gives 5.
		return CalculateJumpVelocity(apex - center.position.y + center.localPosition.y);
	}
	
	public void ReloadJumpVelocity() {
		mInitialJumpVelocity = CalculateJumpVelocity(jumpHeight);
	}
	
	private void AllowJumpToHeight(float apex, float sec) {
		// Raising mGroundTimer to at least sec lets a jump count as grounded for that long, and
		// the apex window lasts the same sec.
		if (mGroundTimer < sec) {
			mGroundTimer = sec;
		}
		mAllowJumpTime	= Time.time + sec;
		mAllowJumpApex = apex;
	}
	#endregion
	
	protected virtual void Update () {
		float deltaTime = Time.deltaTime;

		// Platform movement runs only in the ground and abandoned states, not while jumping,
		// falling or dead.
		if (mState == STATE_IDLING || mState == STATE_WALKING || mState == STATE_ABANDON) {
			UpdatePlatformMovement(deltaTime);
		}

		// Input is read before movement so this frame's presses act this frame; collision flags
		// are reset before UpdateMovement so CollidedBottom reflects only this frame's moves.
		if (pilot) {
			UpdatePilot(deltaTime);
		}

		ResetCollisionFlag();
		UpdateMovement(deltaTime);
		UpdateAppearance(deltaTime);

		// Falling below y -7 kills; the repeat guard in OnDead makes calling it every frame
		// harmless.
		if (body.position.y < -7f) {
			OnDead();
		}
	}
	
	public override void OnDead () {
		// A second call while already dead does nothing, so the death sound and fall coroutine run
		// once.
		if (mState == STATE_DEAD) {
			return;
		}
		mState = STATE_DEAD;
		cockpit.Reset();
		
		sound.Play(dieSound);
		
		shadowCaster.localScale = new Vector3(1, 0.9f, 1f);
		
		pilot = false;
		velocity.x = 0;
		if (clip["off"] != null) {
			clip.CrossFade("off");
		}
		clip.CrossFade("idle_off");
		
		// Only the player's death resets the level, after 0.5 s.
		if (World.current.player == this) {
			World.current.ResetLevel(0.5f);
		}
		
		StartCoroutine(FallOffScreen());
	}
	
	/// <summary>
	/// The collider is turned off first so nothing collides with the corpse. It is then launched 8
	/// units/s along the facing and 10 up, integrated with gravity each frame for about 2 s, and
	/// despawned.
	/// </summary>
	IEnumerator FallOffScreen() {
		if (bodyCollider != null) {
			bodyCollider.enabled = false;
		}
		
		float dx = cockpit.face == Agent.FACE_LEFT ? -1 : 1;
		Vector3 v = new Vector3(dx * 8f, 10f);
		Vector3 g = new Vector3(0, gravity);
		Vector3 p = body.position;
		float timer = 0;
		while (true) {
			float dt = Time.deltaTime;
			timer += dt;
			v += g * dt;
			p += v * dt;
			body.position = p;
			yield return null;
			if (timer >= 2f) {
				break;
			}
		}
		World.current.DespawnAgent(this);
	}
	
	float CalculateFallingTime(float uy, float distance) {
		// Distance is negative (downward), as is gravity, so the root is of a positive number: -20
		// with gravity -30 gives about 1.15 s.
		float t0 = Mathf.Sqrt(2f * distance / gravity);
		// Should recalculate when -distance is too great.
		
		if (distance > -10f) { // max falling height
			return t0;
		}
		
		float maxFallSpeed = this.maxFallSpeed;
		// v = uy + gt
		// t = (v - u) / g
		float t1 = (maxFallSpeed - uy) / gravity;
		if (t0 <= t1) {
			return t0;
		}
		// x1 = uy * t1 + (maxFallSpeed - uy) * t1 / 2
		float x1 = uy * t1 + (maxFallSpeed - uy) * t1 / 2;
		// dx = x1 + v * t2
		// t2 = (dx - x1) / v
		float x = distance - x1;
		return t1 + x / maxFallSpeed;
	}
	
	/// <summary>
	/// Caches the last landing collider and its BreakableBlock, so GetComponent only runs when the
	/// floor changes.
	/// </summary>
	Collider mLastJumpLandingFloor;
	BreakableBlock mLastJumpLandingBlock;
	
	void OnJumpLanded() {
		if (mLastJumpLandingFloor != motor.CurrentPlatform) {
			mLastJumpLandingFloor = motor.CurrentPlatform;
			mLastJumpLandingBlock = null;
			
			if (mLastJumpLandingFloor != null) {
				GameObject go = mLastJumpLandingFloor.gameObject;
				if (go.layer == World.BREAKABLE_BLOCK_LAYER) {
					mLastJumpLandingBlock = go.GetComponent<BreakableBlock>();
				}
			}
		}
		
		if (mLastJumpLandingBlock != null) {
			// Landing on a breakable block after an apex of 7 or more shakes the camera and
			// explodes it; a lower landing only quakes it.
			if (mLastApex >= 7f) {
				World.camera.Quake(0.2f, 0.4f);
				mLastJumpLandingBlock.Explode();
			}
			else {
				mLastJumpLandingBlock.Quake();
			}
		}
	}
		
	void UpdateMovement(float dt) {
		Vector3 position = body.position;
		
		// A dead dragola only falls; no messages are consumed.
		if (mState == STATE_DEAD) {
			UpdateGravity(dt);
			return;
		}
		
		// An expired or airborne jump message is left in place and ignored until input overwrites
		// it.
		if (cockpit.message == Agent.MESSAGE_JUMP && Time.time <= cockpit.point.z && mGroundTimer > 0) {
			
			cockpit.message = Agent.MESSAGE_NORMAL;
			sound.Play(jumpSound);
			clip.Play("jump");
			mState = STATE_JUMPING;
			UpdateGravity(dt);
			motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
			// Inside the AllowJumpToHeight window the jump reaches the higher of the normal apex
			// and the granted one, and the window is cleared so only one jump benefits.
			if (Time.time < mAllowJumpTime && mAllowJumpApex != 0) {
				velocity.y = Mathf.Max( mInitialJumpVelocity, CalculateJumpToHeightVelocity(mAllowJumpApex));
				mAllowJumpTime = 0f;
				mAllowJumpApex = 0;
			}
			else {
				velocity.y = mInitialJumpVelocity;
			}
			return;
		}
		
		// There is no ground check, so springs and stomps launch even in mid-air, and never lower
		// than a normal jump.
		if (cockpit.message == Agent.MESSAGE_JUMP_TO_HEIGHT) {
			cockpit.message = Agent.MESSAGE_NORMAL;
			mState = STATE_JUMPING;
			UpdateGravity(dt);
			motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
			velocity.y = Mathf.Max(mInitialJumpVelocity, CalculateJumpToHeightVelocity(cockpit.point.y));
			return;
		}

		// A ballistic hop that lands on cockpit.point. point.z is the apex above the current
		// height, with 0 meaning jumpHeight. For a target 4 units right at the same height with
		// apex 2.5 and gravity -30: uy is about 12.25, the rise and fall each take about 0.41 s,
		// and ux is about 4.9.
		if (cockpit.message == Agent.MESSAGE_JUMP_TO_TARGET || cockpit.message == Agent.MESSAGE_JUMP_BACK_TO_TARGET) {
			if (cockpit.message == Agent.MESSAGE_JUMP_BACK_TO_TARGET) {
				mState = STATE_JUMPING_BACK_TO_TARGET;
			}
			else {
				mState = STATE_JUMPING_TO_TARGET;
			}
			cockpit.message = Agent.MESSAGE_NORMAL;
			
			float apex = cockpit.point.z;
			if (apex == 0) {
				apex = jumpHeight;
			}
			
			Vector3 d = cockpit.point - position;
			
			// targetX is relative to current position
			d.z = 0;
			float targetY = d.y; 
			float targetX = d.x;
			
			// The peak is never below the target, so the arc can always reach it.
			float peakY = Mathf.Max(targetY, apex);
			
			// t0 = v0 / g
			// v0 = g * t0
			float uy = CalculateJumpVelocity(peakY);
			// uy^2 = 2 * g * (peakY)
			// t0 = uy / g
			float jumpTime = -uy / gravity;
			
			// t1 = falling time
			float dy = peakY - targetY;
			if (dy < 0) {
				dy = 0;
			}
			float t1 = CalculateFallingTime(0, -dy);
			
			// t = t0 + t1
			float t = jumpTime + t1;
			
			float ux = targetX / t;
			
			velocity = new Vector3(ux, uy, 0);
			mTimer = 0f;
			mTotalTime = t;
			motor.Move(Vector3.right, velocity.x * dt);
			UpdateGravity(dt);
		}

		// Abandoned dinosaurs only fall; they take no input-driven movement.
		if (mState == STATE_ABANDON) {
			UpdateGravity(dt);
			return;
		}
		
		if (mState == STATE_WALKING) {
			// Stopping input drops to idle at once, skipping gravity for that frame.
			if (cockpit.action != Agent.ACTION_WALK) {
				mState = STATE_IDLING;
				return;
			}
			
			UpdateGravity(dt);
			motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
		}
		else if (mState == STATE_JUMPING) {
			motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
			UpdateGravity(dt);
			if (motor.CollidedBottom) {
				OnJumpLanded();
				mState = STATE_WALKING;
			}
		}
		else if (mState == STATE_JUMPING_TO_TARGET) {
			// Target jumps keep a fixed ux and turn the face to match it.
			mTimer += dt;
			if (velocity.x < 0) {
				cockpit.face = Agent.FACE_LEFT;
			}
			else if (velocity.x > 0) {
				cockpit.face = Agent.FACE_RIGHT;
			}
			motor.Move(Vector3.right, velocity.x * dt);
			UpdateGravity(dt);
			if (motor.CollidedBottom) {
				OnJumpLanded();
				mState = STATE_WALKING;
			}
		}
		else if (mState == STATE_JUMPING_BACK_TO_TARGET) {
			mTimer += dt;
			motor.Move(Vector3.right, velocity.x * dt);			
			UpdateGravity(dt);
		
			if (motor.CollidedBottom) {
				OnJumpLanded();
				mState = STATE_WALKING;
			}
		}
		else if (mState == STATE_IDLING || mState == STATE_FALLING) {
			if (cockpit.action == Agent.ACTION_WALK) {
				mState = STATE_WALKING;
				UpdateGravity(dt);
			}
			else {
				UpdateGravity(dt);
				if (mState == STATE_FALLING) {
					// detect landing
					if (motor.CollidedBottom) {
						OnJumpLanded();
						mState = STATE_IDLING;
					}
				}
				else if (mState == STATE_IDLING) {
					if (!motor.CollidedBottom) {
						mState = STATE_FALLING;
					}
					else {
						mState = STATE_IDLING;
					}
				}
			}
		}
		else {
			// Any other value, such as a subclass state, is forced back to idle.
			mState = STATE_IDLING;
		}
	}
	
	public override void OnHitMushroomSpring(Transform sender, Transform target, float bounceHeight) {
		if (target == null) {
			// mLastSpringApex only follows mApex when they differ by at least 20%: with mApex 10
			// and 9 stored, 9 is kept, so repeated bounces hold a steady height.
			if (Mathf.Abs(mLastSpringApex - mApex) >= 0.2f * mApex) {
				mLastSpringApex = mApex;
			}
			float message = Mathf.Max(mLastSpringApex, sender.position.y + bounceHeight);
			cockpit.message = Agent.MESSAGE_JUMP_TO_HEIGHT;
			cockpit.point = new Vector3(0, message);
		}
		else {
			// Targeted springs pass the target's position, so its z becomes the apex above the
			// current height, with 0 meaning jumpHeight.
			cockpit.message = Agent.MESSAGE_JUMP_TO_TARGET;
			cockpit.point = target.position;
		}
	}
	
	public override void OnHitSpringStone(Agent sender, float bounceHeight) {
		Vector3 myPoint = center.position;
		Vector3 pivot =  sender.body.position;
		
		// A stone within 0.5 horizontally, more than 0.5 off vertically and above the body while
		// rising is a head bump: motion stops and no bounce follows.
		if (Mathf.Abs(pivot.x - myPoint.x) <= 0.5f && Mathf.Abs(pivot.y - myPoint.y) > 0.5f) {
			if (pivot.y > body.position.y && velocity.y > 0) {
				velocity = Vector3.zero;
				return;
			}
		}
		 
		//always just jump to same height from this stone, does not handle velocity/overall jumps
		if (mSpringTimeout >= Time.time) {
			return;
		}
		mSpringTimeout = Time.time + 0.3f;
		if (Mathf.Abs(mLastSpringApex - mApex) >= 0.2f * mApex) {
			mLastSpringApex = mApex;
		}
		cockpit.message = Agent.MESSAGE_JUMP_TO_HEIGHT;
		// The jumpHeight - 2.5 term scales bounces with the dinosaur's own jump: a jumpHeight of
		// 3.5, a stone at y 1 and a bounceHeight of 4 give an apex of at least 6.
		cockpit.point = new Vector3(0, Mathf.Max(mLastSpringApex, pivot.y + bounceHeight + (jumpHeight - 2.5f)));
		
	}
	
	public override void OnHitRocket(Agent rocket, Vector3 hitPoint) {
		OnDead();
		rocket.Explode(hitPoint);
	}
	
	protected void UpdateAppearance(float dt) {
		if (clip == null) {
			return;
		}
		
		if (mState == STATE_WALKING) {
			// A Lerp factor of 10*dt closes about a sixth of the gap per frame at 60 fps, and
			// snaps outright once dt reaches 0.1.
			mIdleWeight = Mathf.Lerp(mIdleWeight, 0, 10f * dt);
		}
		else {
			mIdleWeight = Mathf.Lerp(mIdleWeight, 1, 10f * dt);
		}
		
		float cs = (cockpit.face == Agent.FACE_LEFT ? -1 : 1);
		// The fire particles are stopped on a flip so a burst is not left pointing the old way.
		if (chassis.localScale.x != cs) {
			if (scream) {
				leftFire.Stop(true);
				rightFire.Stop(true);
			}
			chassis.localScale = new Vector3(cs, 1, 1);
		}
		mWalkClip.weight = 1f - mIdleWeight;
		mIdleClip.weight = mIdleWeight;
	} 

	public void OnResetLevel () {
		ReleaseKey();
		// Only a dead dragola is despawned on reset; a live one stays, with its key released.
		if (mState == STATE_DEAD) {
			World.current.DespawnAgent(this);
		}
	}
}
