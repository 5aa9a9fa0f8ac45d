/*
 * A rideable flying mount that a character boards and then steers with a gamepad. Pressing its
 * trigger runs a coroutine that makes the current fargo jump to the passenger gate and then calls
 * EnterDinosaur, which spawns a passenger costume and sets pilot. Each frame, UpdatePilot turns
 * input into cockpit fields, UpdateMovement runs a state machine over mState that moves the body
 * through the motor and gravity, and UpdateAppearance blends animation weights toward that state.
 * Bomb drops, the death fall and boarding run as coroutines, which OnUnregister stops before
 * returning the instance to an idle, boardable state.
 */
using UnityEngine;
using System.Collections;

public class Bomber : Runner, IResettable {
	public override int family {
		get { return Family.BOMBER; }
	}
				
	/// <summary>
	/// State tags held in mState: STATE_ABANDON is set once the rider leaves and STATE_DEAD once
	/// OnDead has run.
	/// </summary>
	protected const int STATE_IDLING = 0;
	protected const int STATE_WALKING = 1;
	protected const int STATE_TAKING_OFF = 2;
	protected const int STATE_FLYING = 3;
	protected const int STATE_FALLING = 4;
	protected const int STATE_ABANDON = 100;
	protected const int STATE_DEAD = 7;
	
	public bool debug = false;
	public bool saveJellies = false;
	public float maxFlySpeed = 5.0f;
	public float jumpHeight = 2.5f;
	public float jumpRepeatTime = 0.65f;
	
	public bool hasHelmet = false;
	public GameObject helmetPlane;
	public Animation clip;
	public GiantMotor giantMotor;
	public Collider bodyCollider;
	
	public SFXSet sound;
	public Transform center;
	public ButtonTrigger trigger;
	public SFX jumpSound;
	public SFX enterSound;
	public SFX exitSound;
	
	protected AnimationState mWalkClip;
	protected AnimationState mIdleClip;
	protected AnimationState mFlyUpClip;
	protected AnimationState mGlideClip;
	
	public SFX helmetSound;

	/// <summary>
	/// Deadline up to which a fire request stays pending; -10 keeps it in the past, so no shot is
	/// queued.
	/// </summary>
	private float mNeedFireShot = -10.0f;
	/// <summary>
	/// Seconds the jump button has been held since the last repeated jump message.
	/// </summary>
	private float mJumpCounter = 0.0f;
	public Transform bombMouth;
	public Transform bombContainer;
	private bool mFiring = false;
	/// <summary>
	/// Body height when the current bomb drop began; flight stops falling below it while firing,
	/// and the fire loop waits for the body to come back down to it.
	/// </summary>
	private float mBombHeight;
	public float flyAcceleration = 100;
	public SFX dropBombSound;

	private CostumeController mCostume;
	public GameObject seatPlane;
	public Transform passengerContainer;
	/// <summary>
	/// The action button is ignored until this time, which EnterDinosaur sets 0.1 s ahead, so a
	/// press just after boarding cannot reach the exit branch.
	/// </summary>
	private float mEnterCooldown = 0;
	
	public Transform passengerGate;
	public SFX walkSound;
	
	protected int mState = STATE_IDLING;
	/// <summary>
	/// Derived from jumpHeight and gravity by ReloadJumpVelocity, so it must be reloaded when
	/// either changes.
	/// </summary>
	protected float mInitialJumpVelocity;
	public SFX dieSound;
	private float mTimer;
	private float mTotalTime = 0;
	public SFX wingUpSound;
	public SFX chirpSound;

	public Transform wingPoint;
	/// <summary>
	/// With syncVelocityWithAnimation, the height of wingPoint above the body this frame; it is
	/// compared with last frame's value to detect a wing downstroke.
	/// </summary>
	private float mWing;
	private int mFlyState = 0;
	public bool syncVelocityWithAnimation = false;

	public ParticleSystem callbackEffect;
	public Transform callbackEffectBody;
	private bool mIsCallingBack = false;
	
	/// <summary>
	/// Hooks the trigger's press callback and registers for OnResetLevel, then prepares jump
	/// velocity and animation states before the first Update.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		
		trigger.mOnPressButton = OnPressToEnterDinosaur;
		World.current.AddResettable(this);
			
		ReloadJumpVelocity();
		ReloadClip();
	}
	
	/// <summary>
	/// Gives each clip its own layer; in legacy Animation higher layers take weight first, so a
	/// playing "bomb" (5) or "sleep" (10) overrides the locomotion clips.
	/// </summary>
	private void ReloadClip() {
		mWalkClip = clip["walking"];
		mIdleClip = clip["idle"];
		mFlyUpClip = clip["fly-up"];
		mGlideClip = clip["flying"];
		
		mIdleClip.layer = 1;
		mIdleClip.wrapMode = WrapMode.Loop;
		mIdleClip.blendMode = AnimationBlendMode.Blend;
		
		mWalkClip.layer = 2;
		mWalkClip.wrapMode = WrapMode.Loop;
		mWalkClip.blendMode = AnimationBlendMode.Blend;
			
		mGlideClip.layer = 3;
		mGlideClip.wrapMode = WrapMode.Loop;
		mGlideClip.blendMode = AnimationBlendMode.Blend;
			
		mFlyUpClip.layer = 4;
		mFlyUpClip.wrapMode = WrapMode.Once;
		mFlyUpClip.blendMode = AnimationBlendMode.Blend;
			
		clip["bomb"].layer = 5;
		clip["bomb"].speed = 0.6f;
		clip["bomb"].wrapMode = WrapMode.Once;
		clip["bomb"].blendMode = AnimationBlendMode.Blend;

		clip["sleep"].layer = 10;
		clip["sleep"].wrapMode = WrapMode.Loop;
		clip["sleep"].blendMode = AnimationBlendMode.Blend;
			
		// Stops everything, then re-enables the three looping base clips so they run together and
		// are mixed only by weight. UpdateAppearance overwrites these starting weights on its
		// first call.
		clip.Stop();
			
		mIdleClip.enabled = true;
		mWalkClip.enabled = true;
		mGlideClip.enabled = true;
		
		mIdleClip.weight = 0;
		mWalkClip.weight = 1;
		mGlideClip.weight = 0;
	}
	
	/// <summary>
	/// With a helmet, one extra layer bit is added to giantMotor's ceiling mask; the flag is also
	/// read by OnHitSpike.
	/// </summary>
	public void SetHelmet(bool value) {
		hasHelmet = value;
		
		if (hasHelmet) {
			giantMotor.additionalCollisionCeilingMask = 1 << 25;
		}
		else {
			giantMotor.additionalCollisionCeilingMask = 0;
		}
		
		SMMTools.SetActive(helmetPlane, hasHelmet);
	}

	public void ReloadMods() {
		SetHelmet(SoManyMe.Preference.profile.Mod(SoManyMe.Artifact.RED_BARON));
	}	

	/// <summary>
	/// Claims the world's bomber slot before base registration, then resets animation, helmet and
	/// the callback particles.
	/// </summary>
	public override void OnRegister() {
		World.current.bomber = this;
		
		base.OnRegister();
		
		ReloadClip();
		
		ReloadMods();
		
		callbackEffect.Stop();
	}
	
	/// <summary>
	/// Coroutines are stopped first so a fire loop or death fall cannot keep moving a despawned
	/// body. The world slot is cleared only if it still points here.
	/// </summary>
	public override void OnUnregister() {
		StopAllCoroutines();
		
		pilot = false;
		ReleaseKey();
		
		if (World.current.bomber == this) {
			World.current.bomber = null;
		}
		
		if (mCostume != null) {
			World.current.DespawnCostume(mCostume);
			mCostume = null;	
		}
		
		callbackEffect.Stop();
		callbackEffect.Clear();
		
		sound.RemoveAllSources();
		
		mNeedFireShot = -10.0f;
		mFiring = false;
		
		// A pooled bomber comes back idle and free to board, as a new one starts.
		mState = STATE_IDLING;
		SMMTools.SetActive(trigger.gameObject, true);
		SMMTools.SetActive(seatPlane, true);
		SMMTools.SetActive(bombContainer.gameObject, false);
		
		base.OnUnregister();
	}
	
	/// <summary>
	/// Runs only while pilot is true and is skipped while paused or when GamePad.level is above
	/// zero. Horizontal input is reduced to -1, 0 or 1; vertical input passes through unchanged.
	/// </summary>
	protected virtual void UpdatePilot(float deltaTime) {
		if (World.current.IsPausing()) {
			return;
		}
		if (GamePad.level > 0) {
			return;
		}
		
		float hAxis = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
		float vAxis = GamePad.GetAxis(GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);
		
		cockpit.direction.x = hAxis == 0 ? 0 : (hAxis < 0 ? -1 : 1);
		cockpit.direction.y = vAxis;
		
		if (GamePad.GetButtonDown(GamePad.BUTTON_FIRE, cockpit.gamePadIndex)) {
			FireOneShot();
		}
		// A jump message stores its expiry in point.z, and UpdateMovement ignores it 0.1 s later.
		// Holding jump grows mJumpCounter, and each time it passes jumpRepeatTime a new message is
		// sent: with 0.65, a 1.4 s hold gives jumps at about 0, 0.65 and 1.3 s.
		if (GamePad.GetButtonDown(GamePad.BUTTON_JUMP, cockpit.gamePadIndex)
		    || mJumpCounter > jumpRepeatTime) {
			cockpit.message = Agent.MESSAGE_JUMP;
			cockpit.point = new Vector3(0, 0, Time.time + 0.1f);
			mJumpCounter = 0;
		}
		if (GamePad.GetButton(GamePad.BUTTON_JUMP, cockpit.gamePadIndex)) {
			mJumpCounter += deltaTime;
			// Keeps mFlyTimer 0.1 s ahead while jump is held, which speeds up the fly-up clip in
			// UpdateAppearance.
			mFlyTimer = Time.time + 0.1f;
		}
		else {
			mJumpCounter = 0;
		}
		
		
		if (hAxis != 0) {
			cockpit.action = Agent.ACTION_WALK;
		}
		else {
			cockpit.action = Agent.ACTION_IDLE;
		}
		
		if (hAxis < 0) {
			cockpit.face = Agent.FACE_LEFT;
		}
		else if (hAxis > 0) {
			cockpit.face = Agent.FACE_RIGHT;
		}
		
		// If the world has an active button trigger it is pressed; otherwise the rider leaves and
		// the callback handling below is skipped this frame.
		if (GamePad.GetButtonDown(GamePad.BUTTON_ACTION, cockpit.gamePadIndex) && Time.time > mEnterCooldown) {
			var button = World.current.buttonTrigger;
			if (button != null) {
				button.PressButton();
			}
			else {
				ExitDinosaur();
				return;
			}
		}
		// The callback particles play only while a callback button is held and the world is
		// calling back.
		if ((GamePad.GetButton(GamePad.BUTTON_CALLBACK, cockpit.gamePadIndex)
		    || GamePad.GetButton(GamePad.BUTTON_ALT_CALLBACK, cockpit.gamePadIndex))
		    && World.current.mIsCallingback) {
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
	
	/// <summary>
	/// Each press renews a 0.3 s request window. If the fire coroutine is already running it picks
	/// the request up on its next loop, so fast presses queue bombs rather than start parallel
	/// coroutines.
	/// </summary>
	public void FireOneShot() {
		mNeedFireShot = Time.time + 0.3f;
		if (mFiring) {
			return;
		}
		mFiring = true;
		StartCoroutine(StepFireOneShot());
	}
	
	/// <summary>
	/// Each loop drops one bomb. It kicks the body up by half the jump velocity (unless
	/// animation-synced), shows the bomb, and after 0.2 s spawns a BomberRocket at bombMouth with
	/// this body's height and facing scale. It then waits until the bomb clip ends and the body is
	/// back at mBombHeight, for at most 1 s.
	/// </summary>
	IEnumerator StepFireOneShot() {
		mFiring = true;
		mBombHeight = body.position.y;
		while (Time.time < mNeedFireShot) {
			if (!syncVelocityWithAnimation) {
				velocity.y = mInitialJumpVelocity * 0.5f;
			}
			sound.Play(dropBombSound);
			var timeout = Time.time + 1.0f;
			SMMTools.SetActive(bombContainer.gameObject, true);
			// Clearing the request here means only presses made after this point trigger another
			// drop.
			mNeedFireShot = -10.0f;
			bombContainer.localScale = Vector3.zero;
			clip.CrossFade("bomb", 0.1F);
			yield return new WaitForSeconds(0.2f);
			SMMTools.SetActive(bombContainer.gameObject, false);
			var bullet = World.current.SpawnAgent(Family.BOMBER_ROCKET, bombMouth.position, Quaternion.identity) as BomberRocket;
			bullet.effectiveHeight = body.localPosition.y;
			bullet.body.localScale = body.localScale;
			while (clip.IsPlaying("bomb") || body.position.y > mBombHeight) {
				// On timeout the current height becomes the new baseline, so the flight clamp no
				// longer holds the body at the old level.
				if (Time.time > timeout) {
					mBombHeight = body.position.y;
					break;
				}
				yield return null;
			}
		}
		mFiring = false;
	}
	
	/// <summary>
	/// The passenger's look comes from the current fargo's costume (its ASSET bits) when one
	/// exists. Otherwise it comes from the profile's chapter leader, wrapped by countFargos: leader
	/// 5 with 3 fargos picks index 2. A jelly skill is carried only when saveJellies is set.
	/// </summary>
	public override void EnterDinosaur() {
		mEnterCooldown = Time.time + 0.1f;
		
		SMMTools.SetActive(trigger.gameObject, false);
		
		if (mCostume != null) {
			World.current.DespawnCostume(mCostume);
			mCostume = null;
		}
		
		Fargo fargo = World.current.fargo;
		int costumekey = 0;
		int saveJellySkill = 0;
		if (fargo != null && fargo.costume != null) {
			costumekey = fargo.costume.costumeKey & SoManyMe.Costume.ASSET;
			if (saveJellies && fargo.jelly != null) {
				saveJellySkill = fargo.jelly.jellySkill;
			}
		}
		else {
			var leader = SoManyMe.Preference.profile.GetChapterLeader(World.current.chapterKey) % World.current.countFargos;
			var character = SoManyMe.Level.GetChapterCharacter(World.current.chapterKey, leader);
			costumekey = SoManyMe.Preference.profile.GetCharacterCostume(character);
			saveJellySkill = World.current.GetFargoLeaderSaveJellySkill();
		}
		
		
		if (!saveJellies) {
			saveJellySkill = 0;
		}
		
		mCostume = World.current.SpawnCostume(costumekey, saveJellySkill, body.position, body.rotation);
		Transform costumeBody = mCostume.body;
		
		// The scale is set while the costume is detached, then it is placed at zero local offset
		// and rotation inside passengerContainer.
		costumeBody.parent = null;
		costumeBody.localScale = body.localScale;
		costumeBody.parent = passengerContainer;
		costumeBody.localPosition = Vector3.zero;
		costumeBody.localRotation = Quaternion.identity;
		
		Animation costumeClip = mCostume.clip;
		if (costumeClip != null) {
			costumeClip.Stop();
			costumeClip.Play("idle");
			mCostume.SetRenderQueue(3000);
		}
		
		SMMTools.SetActive(seatPlane, false);
		
		// Resets a bomber left in STATE_ABANDON so it moves again and ExitDinosaur's guard
		// re-arms.
		mState = STATE_IDLING;
		
		bodyCollider.enabled = true;

		// Fades the unmanned sleep pose out to zero weight.
		clip.Blend(clip["sleep"].name, 0);
		pilot = true;
		World.current.OnEnterDinosaur(this, saveJellies);
	}
	
	/// <summary>
	/// The STATE_ABANDON guard makes repeated exits do nothing. The seat and trigger come back so
	/// the mount can be boarded again, and the world receives the gate point with z flattened to 0.
	/// </summary>
	public override void ExitDinosaur() {
		if (mState == STATE_ABANDON) {
			return;
		}
		
		mState = STATE_ABANDON;
		sound.Play(exitSound);
		SMMTools.SetActive(trigger.gameObject, true);
		SMMTools.SetActive(seatPlane, true);
		
		if (mCostume != null) {
			World.current.DespawnCostume(mCostume);
			mCostume = null;
		}
		bodyCollider.enabled = false;
		pilot = false;
		velocity.x = 0;
		
		clip.CrossFade(clip["sleep"].name);
		var point = passengerGate.position;
		point.z = 0;
		World.current.OnExitDinosaur(this, point);
	}
	
	public void PlayWalkSound() {
		// Walking steps are heard only in the walking state while grounded.
		if (mState == STATE_WALKING && giantMotor.CollidedBottom) {
			sound.Play(walkSound);
		}
	}
	
	public void PlayWingUpSound() {
		sound.Play(wingUpSound);	
		sound.Play(chirpSound);
	}

	void OnPressToEnterDinosaur() {
		StartCoroutine(StepJumpIntoDinosaur());
	}
	
	/// <summary>
	/// Polls each frame until the fargo's origin is within about 0.45 units of the gate (squared
	/// distance 0.2), or the fargo is gone; boarding happens in either case.
	/// </summary>
	IEnumerator StepJumpIntoDinosaur() {
		var point = passengerGate.position;
		point.z = 0;
		World.current.fargo.JumpTo(point);
		while (true) {
			var fargo = World.current.fargo;
			if (fargo == null) {
				break;
			}
			var delta = fargo.origin - point;
			if (delta.sqrMagnitude < 0.2f) {
				break;
			}
			yield return null;
		}
		sound.Play(enterSound);
		EnterDinosaur();
	}
	
	public override void OnShadowTag(Agent shadow) {
		base.OnShadowTag(shadow);
	}

	/// <summary>
	/// Duffons and Duffling kill the bomber; any other monster is smashed, unless the bomber is
	/// unmanned.
	/// </summary>
	public override void OnTouchMonster(Agent sender, Vector3 hitPoint, float monsterHeight) {
		if (sender.family == Family.DUFFON || sender.family == Family.DUFFLING) {
			OnDead();
		}
		else { // 敌人由自己吃掉
			if (mState == STATE_ABANDON) {
				return;
			}
			sender.OnSmash(this);
			sender.OnDead();
		}
	}
	
	/// <summary>
	/// From v² = -2gh with gravity negative: height 2.5 and gravity -20 give sqrt(100) = 10.
	/// </summary>
	protected float CalculateJumpVelocity(float height) {
		return Mathf.Sqrt(-2.0f * height * gravity);
	}
	
	protected float CalculateJumpToHeightVelocity(float apex) {
		// Subtracts center's world height and adds back its local offset, so the rise is measured
		// from the level of center's parent.
		return CalculateJumpVelocity(apex - center.position.y + center.localPosition.y);
	}
	
	public void ReloadJumpVelocity() {
		mInitialJumpVelocity = CalculateJumpVelocity(jumpHeight);
	}
	
	public override Vector3 origin {
		get {
			return body.position + Vector3.up * 2;
		}
	}
	
	/// <summary>
	/// Platform carrying applies only in idle, walking and abandon states. Input runs before
	/// movement so the cockpit is current, and collision flags are reset so CollidedBottom reflects
	/// this frame's moves.
	/// </summary>
	protected virtual void Update() {
		float dt = Time.deltaTime;
		if (mState == STATE_IDLING
		    || mState == STATE_WALKING
		    || mState == STATE_ABANDON) {
			UpdatePlatformMovement(dt);
		}
		if (pilot) {
			UpdatePilot(dt);
		}
		ResetCollisionFlag();
		UpdateMovement(dt);
		UpdateAppearance(dt);
		
		if (body.position.y < -7) {
			OnDead();
		}
	}
	/// <summary>
	/// STATE_DEAD makes repeat calls harmless. The level is reset after 0.5 s only when this bomber
	/// is the world's player.
	/// </summary>
	public override void OnDead() {
		if (mState == STATE_DEAD) {
			return;
		}
		mState = STATE_DEAD;
		cockpit.Reset();
		sound.Play(dieSound);
		pilot = false;
		velocity.x = 0;
		clip.CrossFade(clip["sleep"].name);
		
		if (World.current.player == this) {
			World.current.ResetLevel(0.5f);
		}
		
		StartCoroutine(FallOffScreen());
	}
	
	/// <summary>
	/// With the collider off, the body follows a scripted arc for 2 s: 8 units/s sideways toward
	/// the facing, 10 up, pulled by gravity each frame. It then despawns.
	/// </summary>
	IEnumerator FallOffScreen() {
		if (bodyCollider != null) {
			bodyCollider.enabled = false;	
		}
		
		var direction = cockpit.face == Agent.FACE_LEFT ? -1 : 1;
		var v = new Vector3(direction * 8, 10f);
		var gravity = new Vector3(0, this.gravity);
		var p = body.position;
		var timer = 0f;
		while (true) {
			float dt = Time.deltaTime;
			timer += dt;
			v += gravity * dt;
			p += v * dt;
			body.position = p;
			yield return null;
			if (timer >= 2f) {
				break;
			}
		}
		
		World.current.DespawnAgent(this);		
	}
	
	/// <summary>
	/// Restarts the flap only if it has not begun or is past 60% of its length: with a 1 s clip, a
	/// press at 0.5 s continues and one at 0.7 s restarts.
	/// </summary>
	protected void WingPushUp() {
		mFlyUpClip.speed = 4;
		float time = mFlyUpClip.time;
		if (time <= 0) {
			clip.CrossFade("fly-up", 0.1f);
		}
		else if (time > mFlyUpClip.length * 0.6f) {
			mFlyUpClip.time = 0;
			clip.CrossFade("fly-up", 0.1f);
		}
	}

	/// <summary>
	/// hWing keeps last frame's wing height. Without sync both are 0, so the lift test never
	/// passes, and flight relies only on jump kicks.
	/// </summary>
	protected void UpdateMovement(float dt) {
		if (mState == STATE_DEAD) {
			UpdateGravity(dt);
			return;
		}
		float hWing = mWing;
		if (syncVelocityWithAnimation) {
			mWing = (wingPoint.position - body.position).y;
		}
		else {
			mWing = 0;
		}
		if (mState == STATE_ABANDON) {
			// Unmanned, the bomber only falls, capped at -15 units/s, and follows its platform.
			velocity.y += gravity * dt;
			if (velocity.y < -15f) {
				velocity.y = -15f;
			}
			float dy = velocity.y * dt;
			if (dy != 0) {
				Move(Vector3.up, dy);
			}
			UpdateCurrentPlatform(dt);
			return;
		}
		var origin = body.position;
		
		// With sync, only a grounded body gets launch velocity and airborne presses just flap.
		// Without sync, every press resets upward velocity. A flying state is kept either way.
		if (cockpit.message == Agent.MESSAGE_JUMP && Time.time <= cockpit.point.z) {
			cockpit.message = Agent.MESSAGE_NORMAL;
			if (syncVelocityWithAnimation) {
				if (mState != STATE_FLYING) {
					if (motor.CollidedBottom) {
						velocity.y = mInitialJumpVelocity;
					}
					mState = STATE_TAKING_OFF;
				}
			}
			else {
				velocity.y = mInitialJumpVelocity;
				if (mState != STATE_FLYING) {
					mState = STATE_TAKING_OFF;
				}
			}
			WingPushUp();
			UpdateGravity(dt);
			motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
		}
		else if (mState == STATE_TAKING_OFF) {
			motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
			UpdateGravity(dt);
			// Takeoff becomes flight at the apex, when upward velocity runs out.
			if (velocity.y <= 0) {
				mTimer = 0;
				mState = STATE_FLYING;
			}			
		}
		else if (mState == STATE_FLYING) {
			if (mFiring) {
				// Lift is added only when the wing dropped more than 0.1 since last frame, growing
				// by flyAcceleration·dt up to maxFlySpeed.
				if (mWing + 0.1f < hWing) {
					velocity.y = Mathf.Min(maxFlySpeed, velocity.y + flyAcceleration * dt);
				}
				// While firing, the body hovers instead of sinking below the height where the drop
				// began.
				if (body.position.y < mBombHeight && velocity.y < 0) {
					velocity.y = 0f; 
				}
				motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
				UpdateGravity(dt);
			}
			else {
				if (mWing + 0.1f < hWing) {
					velocity.y = Mathf.Min(maxFlySpeed, velocity.y + flyAcceleration * dt);
				}
				motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
				UpdateGravity(dt);
			}
			if (motor.CollidedBottom) {
				mState = STATE_IDLING;
			}
		}
		else if (mState == STATE_WALKING) {
			if (cockpit.action != Agent.ACTION_WALK) {
				mState = STATE_IDLING;
			}
			else {
				motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
				UpdateGravity(dt);
			}
		}
		else if (mState == STATE_IDLING) {
			if (cockpit.action == Agent.ACTION_WALK) {
				mState = STATE_WALKING;
				motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
				UpdateGravity(dt);
			}
			else {
				UpdateGravity(dt);
			}
		}
		else {
			// Any other state value falls back to idling.
			mState = STATE_IDLING;
		}
	}
	
	public override void OnHitRocket(Agent rocket, Vector3 hitPoint) {
		OnDead();
		rocket.Explode(hitPoint);
	}
	
	/// <summary>
	/// The helmet only helps when the first contact point is above center; side or low hits still
	/// kill.
	/// </summary>
	public override void OnHitSpike(Transform sender, Collision collision) {
		if (hasHelmet) {
			if (collision.contacts[0].point.y > center.position.y) {
				sound.Play(helmetSound);
				return;
			}
		}
		OnDead();
	}
	
	protected float mFlyTimer = 0.0f;
	protected float mWalkWeight = 0.0f;
	protected float mFlyUpWeight = 0.0f;
	protected float mIdleWeight = 1.0f;
	/// <summary>
	/// Each weight moves toward its state's target by 5·dt per frame. Once the target clip passes
	/// 0.99, lerp becomes 1 and all weights snap exactly, which lets the flap weight reach 0.
	/// </summary>
	public void UpdateAppearance(float dt) {
		if (clip == null) {
			return;
		}
		var face = cockpit.face == Agent.FACE_LEFT ? -1 : 1;
		if (body.localScale.x != face) {
			body.localScale = new Vector3(face, 1, 1);
			callbackEffectBody.localScale = new Vector3(face, 1, 1);
		}
		float lerp = 5 * dt;
		// The flap plays toward speed 2 shortly after jump is held, and otherwise eases toward
		// 0.5.
		if (Time.time < mFlyTimer) {
			mFlyUpClip.speed = Mathf.Lerp(mFlyUpClip.speed, 2, 3 * dt);
		}
		else {
			mFlyUpClip.speed = Mathf.Lerp(mFlyUpClip.speed, 0.5f, 3 * dt);
		}
		// The airborne look is also used when mGroundTimer has run out, even in idle or walking
		// states.
		if (mState == STATE_TAKING_OFF || mState == STATE_FLYING || mGroundTimer <= 0) {
			if (mFlyUpWeight >= 0.99f) {
				lerp = 1;
			}
			mFlyUpWeight = Mathf.Lerp(mFlyUpWeight, 1, lerp);
			mWalkWeight = Mathf.Lerp(mWalkWeight, 0, lerp);
			mIdleWeight = Mathf.Lerp(mIdleWeight, 0, lerp);
		}
		else if (mState == STATE_WALKING) {
			if (mWalkWeight >= 0.99f) {
				lerp = 1;
			}
			mFlyUpWeight = Mathf.Lerp(mFlyUpWeight, 0, lerp);
			mWalkWeight = Mathf.Lerp(mWalkWeight, 1, lerp);
			mIdleWeight = Mathf.Lerp(mIdleWeight, 0, lerp);
		}
		else {
			if (mIdleWeight >= 0.99f) {
				lerp = 1;
			}
			mFlyUpWeight = Mathf.Lerp(mFlyUpWeight, 0, lerp);
			mWalkWeight = Mathf.Lerp(mWalkWeight, 0, lerp);
			mIdleWeight = Mathf.Lerp(mIdleWeight, 1, lerp);
		}
		if (mFlyUpWeight <= 0 && mFlyUpClip.enabled) {
			// CrossFade re-enables the fly-up clip when the next flap starts.
			mFlyUpClip.enabled = false;	
		}
		mWalkClip.weight = mWalkWeight;
		mIdleClip.weight = mIdleWeight;
		// Flight weight is split 70/30 between flap and glide: 0.5 gives 0.35 and 0.15.
		mFlyUpClip.weight = mFlyUpWeight * 0.7f;
		mGlideClip.weight = mFlyUpWeight * 0.3f;
	}

	/// <summary>
	/// On a level reset a dead bomber despawns; a live one only releases its key.
	/// </summary>
	public void OnResetLevel() {
		ReleaseKey();
		if (mState == STATE_DEAD) {
			World.current.DespawnAgent(this);
		}
	}
}
