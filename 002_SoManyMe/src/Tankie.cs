/*
 * A drivable two-wheeled tank agent. Each Update snapshots both wheel positions, carries the tank
 * with any attributed platform under it, copies gamepad input into the cockpit while piloted,
 * steps a small state machine that drives the wheels, then pulls the wheels back to a fixed
 * spacing and springs the chassis between them. LateUpdate picks a lock-on target from the World's
 * flower, monster and tank-target lists and eases the turret toward it. The fire button spawns a
 * rocket or runs a beam coroutine. Entering and exiting toggle colliders, planes and the pilot
 * flag, and at most one key is held.
 */
using UnityEngine;
using System.Collections;

public class Tankie : Agent, IResettable
{
	//////////////////////// state definition ////////////////////////
	const int STATE_IDLING = 0;

	const int STATE_WALKING = 1;

	const int STATE_FALLING = 3;

	const int STATE_ABANDON = 100;

	const int STATE_DEAD = 7;
	//////////
	const int TOTAL_CATEGORIES = 3;

    public bool debug = false;

    public float runSpeed;

    public Transform chassis;

    public TankieWheel leftWheel;

    public TankieWheel rightWheel;

    public bool armor = false;

    public bool beam = false;

    /// <summary>
    /// Idle-versus-walk blend weight in the range 0 to 1, eased each frame by UpdateAppearance.
    /// Walk gets 1 minus this weight, and the starting value of 1 means fully idle.
    /// </summary>
    float mIdleWeight = 1;

	public float wheelDistance = 1;

	/// <summary>
	/// Offset from the left wheel to the right wheel, always scaled to wheelDistance. It starts
	/// horizontal and UpdateWheels uses it to place one wheel relative to the other.
	/// </summary>
	Vector3 mLastArrangement = Vector3.right;

	/// <summary>
	/// Per-second interpolation factor for tilting the body toward the slope of the wheel line.
	/// </summary>
	public float rotationSpringness = 15f;

	/// <summary>
	/// True only while a callback button is held and the World reports it is calling back.
	/// </summary>
	bool mIsCallingBack = false;

	public ParticleSystem callbackEffect;

	/// <summary>
	/// ScanTarget returns null without scanning until Time.time passes this value. The initial -10
	/// lets the first scan run.
	/// </summary>
	float mScanSkipTimer = -10;

	/// <summary>
	/// After the target is lost, LateUpdate keeps the turret aimed until this time.
	/// </summary>
	float mTargetTimer = -10;

    //////////////////////// state definition ////////////////////////
    int mState;
	//////////////////////// behavior control flow ////////////////////////

	AnimationState mSleepClip;

	/// <summary>
	/// Animation states cached by ReloadClip. Idle is on layer 0 and walk on layer 1, and
	/// UpdateAppearance sets their weights every frame.
	/// </summary>
	AnimationState mIdleClip;

	AnimationState mWalkClip;
	//////////////////////// behavior control flow ////////////////////////

    ////////////////////////////////

    protected Vector3 mLastPlatformPoint;

    /// <summary>
    /// Platform the tank rides. UpdateGravity picks it from the two wheels' contacts, and
    /// UpdatePlatformMovement measures its movement against mLastPlatformPoint.
    /// </summary>
    protected Transform mCurrentPlatform;

    protected AttributedPlatform mCurrentAttributedPlatform;

    /// <summary>
    /// Per-wheel platforms. The Last* fields cache the transform and AttributedPlatform found for
    /// the collider a wheel last touched, so GetComponent runs only when that collider changes.
    /// </summary>
    protected Transform mCurrentLeftPlatform;

    protected Transform mCurrentRightPlatform;

    protected Transform mLastLeftPlatform;

    protected Transform mLastRightPlatform;

    protected Collider mLastLeftPlatformCollider;

    protected Collider mLastRightPlatformCollider;

    protected AttributedPlatform mCurrentLeftAttributedPlatform;

    protected AttributedPlatform mCurrentRightAttributedPlatform;

    protected AttributedPlatform mLastLeftAttributedPlatform;

    protected AttributedPlatform mLastRightAttributedPlatform;

    /// <summary>
    /// Displacement of mCurrentPlatform since the previous frame, or zero when the tank is not on
    /// an attributed platform.
    /// </summary>
    protected Vector3 mPlatformMovement;

    /// <summary>
    /// Wheel positions captured at the start of Update, before any movement. UpdateWheels restores
    /// them or compares against them.
    /// </summary>
    Vector3 mStartLeftWheelPoint;

    Vector3 mStartRightWheelPoint;

    /// <summary>
    /// Set to Time.time plus fireDelay on every shot. Until then LateUpdate scales the lock cursor
    /// out instead of fading it. OnUnregister sets it to -10.
    /// </summary>
    float mFireRocketTime;

    public TankieBeam beamCannon;

    /// <summary>
    /// Layers the beam's sphere cast can hit in StepFireOneBeam.
    /// </summary>
    public LayerMask beamVictimMask;

    public float beamDistance;
    

    //////////////////////// fargo related ////////////////////////////

    public ButtonTrigger trigger;

    public SFXSet sound;

    public SFX enterSound;

    public SFX exitSound;

    public SFX shootSound;

    public SFX deadSound;

    public SFX moveSound1;

    public SFX moveSound2;

    public SFX lockOnSound;

    public SFX lockChangeSound;

    public SFX defenseSound;

    /// <summary>
    /// Flipped after every PlayMoveSound so the two move sounds alternate.
    /// </summary>
    bool moveSoundToggle = false;

    /// <summary>
    /// Passed to World.OnEnterDinosaur when the tank is entered.
    /// </summary>
    public bool saveJellies;

    public Collider headCollider;

    public Collider bodyCollider;

    /// <summary>
    /// UpdatePilot ignores the action button until this time. EnterDinosaur sets it 0.1 s ahead.
    /// </summary>
    float mEnterCooldown;

    /// <summary>
    /// Enabled while piloted and disabled by ExitDinosaur and AbandonDinosaur.
    /// </summary>
    public GameObject[] fargoPlanes;

    public Transform passengerGate;

    public ParticleSystem hoverParticle;

    ////////////////////////
    Transform mTurretContainer;

    public Transform turret;

    public Transform turretReference;

    public Transform turretMouth;

    public Transform turretNeck;

    /// <summary>
    /// Lock-on cursor, shown at the target or scaled or faded out by LateUpdate.
    /// </summary>
    public TankieMissileLock turretLock;

    public Animation clip;

    /// <summary>
    /// Result of the latest full scan in ScanTarget, or null when that scan found nothing.
    /// </summary>
    Agent mNearestTarget;

    /// <summary>
    /// Current lock. ScanTarget keeps it while it stays valid and visible, and FindRelatedTarget
    /// moves it to a neighbouring candidate.
    /// </summary>
    Agent mLastTarget;

    /// <summary>
    /// Squared distance written by the latest successful IsTargetValid call. ScanTarget reads it
    /// immediately after that call, so nothing may call IsTargetValid in between.
    /// </summary>
    float mLastTargetLengthSquared;

    /// <summary>
    /// Smallest value IsTargetValid has seen for the larger of a target's signed x and y offsets.
    /// ScanTarget resets it to float.MaxValue before each scan.
    /// </summary>
    float mNearestTargetLength;

    /// <summary>
    /// When a scan finds nothing and mNearestTargetLength exceeds this, ScanTarget pauses scanning
    /// for 0.8 to 1.0 s.
    /// </summary>
    float mSkipLengthSquared;

    /// <summary>
    /// Cache for OnCollisionEnter. The Stone lookup is redone only when the colliding collider
    /// differs from mLastCollider.
    /// </summary>
    Stone mLastStone;

    Collider mLastCollider;

    ////////////////////////////

    public float turretAngleOffset;

    /// <summary>
    /// Rotation the turret eases toward while the tank is abandoned.
    /// </summary>
    public Quaternion turretSleepRotation;

    public Vector3 turretNeckAimAngles;

    /// <summary>
    /// Built from turretNeckAimAngles in OnValidate. The neck eases toward it while the beam cannon
    /// is active.
    /// </summary>
    public Quaternion cachedTurretNeckAimRotation;

    /// <summary>
    /// Smoothed turret rotation, written to turret.localRotation at the end of every LateUpdate.
    /// </summary>
    Quaternion mTurretRotation;

    Quaternion mTurretNeckRotation;

    /// <summary>
    /// ScanTarget result from the previous LateUpdate. lockOnSound plays only when a non-null
    /// result differs from it.
    /// </summary>
    Agent previousTarget;

    ////////////////
    public Transform keyHolder;

    /// <summary>
    /// The single key slot. A second key is refused while this is set.
    /// </summary>
    IKey mKey;

    ////////////////
    public override int family
    {
        get
        {
            // An armored tank reports a separate family from a plain one.
            return armor? Family.ARMOR_TANKIE : Family.TANKIE;
        }
    }

    public override Vector3 origin
    {
        get
        {
            // Aim point 1.5 units above the body. Targeting code uses the origin of other agents
            // the same way.
            return body.position + Vector3.up * 1.5f;
        }
    }

    /// <summary>
    /// Hooks the trigger's button to entering the tank and caches the turret's parent for
    /// local-space aiming. It also sets up the clips and registers with the World's resettable
    /// list.
    /// </summary>
    void Awake()
	{
        trigger.mOnPressButton = OnPressToEnterDinosaur;
		mTurretContainer = turret.parent;
		ReloadClip();
		World.current.AddResettable(this);
	}

    /// <summary>
    /// Also clears cockpit input so UpdateMovement stops walking on the next frame.
    /// </summary>
    public override void StopAllActions()
    {
		base.StopAllActions();
		cockpit.direction = Vector3.zero;
		cockpit.action = Agent.ACTION_IDLE;   
    }

    /// <summary>
    /// Copies gamepad input into the cockpit. It does nothing while the World is pausing or
    /// GamePad.level is above 0.
    /// </summary>
    void UpdatePilot(float deltaTime)
    {
        if (World.current.IsPausing())
        {
            return;
        }
        if (GamePad.level > 0)
        {
            return;
        }

        float horizontal = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
        float vertical = GamePad.GetAxis(GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);

        // Horizontal input is reduced to -1, 0 or 1, so -0.3 becomes -1 and walking speed does not
        // scale with the stick. Vertical input is stored raw.
        cockpit.direction.x = horizontal == 0 ? 0 : horizontal < 0? -1 : 1;
		cockpit.direction.y = vertical;
		
		// Facing changes only on nonzero input, so releasing the stick keeps the last facing.
		if(horizontal < 0)
		{
			cockpit.face = Agent.FACE_LEFT;
		}
		else if(horizontal > 0)
		{
			cockpit.face = Agent.FACE_RIGHT;
		}
        if (horizontal != 0)
		{
            cockpit.action = Agent.ACTION_WALK;
        }
        else
        {
        	cockpit.action = Agent.ACTION_IDLE;
        }

        // Once the cooldown has passed, the action button presses the World's current button
        // trigger if one is set. Otherwise it exits the tank and returns, skipping the rest of the
        // input handling.
        if ( GamePad.GetButtonDown(GamePad.BUTTON_ACTION, cockpit.gamePadIndex) ) 
        {
            if (Time.time > mEnterCooldown)
            {
				var triger = World.current.buttonTrigger;
				if(triger != null)
				{
					triger.PressButton();
				}
				else
				{
                	ExitDinosaur();
                	return;
				}
            }
        }

        // Either target button searches with direction 1, candidates to the right of the lock. The
        // jump button searches with direction 0, to the left.
        if (GamePad.GetButtonDown(GamePad.BUTTON_TARGET_RIGHT, cockpit.gamePadIndex) || GamePad.GetButtonDown(GamePad.BUTTON_TARGET_LEFT, cockpit.gamePadIndex)) 
        {
			FindRelatedTarget(1);
        }
		else if(GamePad.GetButtonDown(GamePad.BUTTON_JUMP, cockpit.gamePadIndex))
		{
			FindRelatedTarget(0);
		}
        if (GamePad.GetButtonDown(GamePad.BUTTON_FIRE, cockpit.gamePadIndex))
        {
            // The beam flag alone chooses between the beam coroutine and a rocket.
            if (beam)
            {
                FireOneBeam();
            }
            else
            {
                FireOneRocket();
            }
        }

		// The isPlaying checks keep the callback effect from restarting every frame while the
		// button is held.
		if((GamePad.GetButton(GamePad.BUTTON_CALLBACK, cockpit.gamePadIndex) || GamePad.GetButton(GamePad.BUTTON_ALT_CALLBACK, cockpit.gamePadIndex)) && World.current.mIsCallingback)
		{
			mIsCallingBack = true;
			if(!callbackEffect.isPlaying)
			{
				callbackEffect.Play();
			}
		}
		else
		{
			mIsCallingBack = false;
			if(callbackEffect.isPlaying)
			{
				callbackEffect.Stop();
			}
		}
    }

    /// <summary>
    /// Makes this the World's tank and rebuilds the clip setup. It also clears cached platforms so
    /// UpdateGravity resolves them again from the wheels, and stops the callback effect.
    /// </summary>
    public override void OnRegister()
    {
        World.current.tankie = this;
        base.OnRegister();
        ReloadClip();
        Reset();
		callbackEffect.Stop();
    }

    public override void OnUnregister()
    {
        // Clears the World's reference only if it still points here, so a different tank
        // registered later keeps its reference.
        if(World.current.tankie == this)
        {
            World.current.tankie = null;
        }
        
        if (beamCannon != null)
        {
            beamCannon.StopAllActions();
        }
		ReleaseKey();
		callbackEffect.Stop();
		callbackEffect.Clear();
		mFireRocketTime = -10;
        turretLock.StopAllActions();
        sound.RemoveAllSources();
        base.OnUnregister();
    }

    /// <summary>
    /// Drops every cached platform reference. The next UpdateGravity rebuilds them from the wheels'
    /// current contacts.
    /// </summary>
    public void Reset()
	{
		mCurrentPlatform = null;
	    mCurrentAttributedPlatform = null;
	    mCurrentLeftPlatform = null;
	    mCurrentRightPlatform = null;
	    mLastLeftPlatform = null;
	    mLastRightPlatform = null;
	    mLastLeftPlatformCollider = null;
	    mLastRightPlatformCollider = null;
	    mCurrentLeftAttributedPlatform = null;
	    mCurrentRightAttributedPlatform = null;
	    mLastLeftAttributedPlatform = null;
	    mLastRightAttributedPlatform = null;
	}

	/// <summary>
	/// Caches clip states and assigns layers; a higher layer takes priority in Unity's Animation.
	/// Sleep on layer 4 overrides everything, and shoot is additive on layer 3, so it plays over
	/// idle and walk. After Stop, idle and walk are re-enabled so both run, weighted by
	/// UpdateAppearance.
	/// </summary>
	void ReloadClip()
    {
		mIdleClip = clip["idle"];
		mIdleClip.layer = 0;
		mIdleClip.wrapMode = WrapMode.Loop;

		mWalkClip = clip["walk"];
		mWalkClip.layer = 1;
		mWalkClip.wrapMode = WrapMode.Loop;

        clip["shoot"].layer = 3;
        clip["shoot"].wrapMode = WrapMode.Once;
        clip["shoot"].blendMode = AnimationBlendMode.Additive;

        mSleepClip = clip["sleep"];
		mSleepClip.layer = 4;
		mSleepClip.wrapMode = WrapMode.Loop;

        clip.Stop();

        clip["idle"].enabled = true;
        clip["walk"].enabled = true;
    }

    ////////////////////////////////////

    public void UpdatePlatformMovement(float dt)
    {
        if (mCurrentAttributedPlatform != null)
        {
            Vector3 origin = mCurrentPlatform.position;
            origin.x %= 1.0f;
            origin.y %= 1.0f;
            origin.z = 0;
            rightWheel.motor.gridOrigin = origin;
            leftWheel.motor.gridOrigin = origin;

            mPlatformMovement = mCurrentPlatform.position - mLastPlatformPoint;
			
            if (mPlatformMovement.x != 0)
            {
                leftWheel.motor.Move(Vector3.right, mPlatformMovement.x);
                rightWheel.motor.Move(Vector3.right, mPlatformMovement.x);
            }

            mLastPlatformPoint = mCurrentPlatform.position;
        }
        else
        {
            mPlatformMovement = Vector3.zero;
            leftWheel.motor.gridOrigin = Vector3.zero;
            rightWheel.motor.gridOrigin = Vector3.zero;
        }
    }

    /// <summary>
    /// Steps gravity on both wheels, then resolves each wheel's platform from its motor's current
    /// collider. AttributedPlatform is fetched only when the layer is an attributed one.
    /// </summary>
    void UpdateGravity(float dt)
    {
        leftWheel.UpdateGravity(dt);
        rightWheel.UpdateGravity(dt);

        if (leftWheel.motor.CurrentPlatform == null)
        {
            mCurrentLeftPlatform = null;
            mCurrentLeftAttributedPlatform = null;
        }
        else
        {
            if (mLastLeftPlatformCollider != leftWheel.motor.CurrentPlatform)
            {
                mLastLeftPlatformCollider = leftWheel.motor.CurrentPlatform;
                mLastLeftPlatform = mLastLeftPlatformCollider.transform;

                mLastLeftAttributedPlatform = null;
                if (CharacterMotor.IsAttributedLayer(mLastLeftPlatform.gameObject.layer))
                {
                    mLastLeftAttributedPlatform = mLastLeftPlatform.GetComponent<AttributedPlatform>();
                }
            }

            if (mCurrentLeftPlatform != mLastLeftPlatform)
            {
                mCurrentLeftPlatform = mLastLeftPlatform;
                mCurrentLeftAttributedPlatform = mLastLeftAttributedPlatform;
            }
        }

        if (rightWheel.motor.CurrentPlatform == null)
        {
            mCurrentRightPlatform = null;
            mCurrentRightAttributedPlatform = null;
        }
        else
        {
            if (mLastRightPlatformCollider != rightWheel.motor.CurrentPlatform)
            {
                mLastRightPlatformCollider = rightWheel.motor.CurrentPlatform;
                mLastRightPlatform = mLastRightPlatformCollider.transform;
                mLastRightAttributedPlatform = null;
                if (CharacterMotor.IsAttributedLayer(mLastRightPlatform.gameObject.layer))
                {
                    mLastRightAttributedPlatform = mLastRightPlatform.GetComponent<AttributedPlatform>();
                }
            }

            if (mCurrentRightPlatform != mLastRightPlatform)
            {
                mCurrentRightPlatform = mLastRightPlatform;
                mCurrentRightAttributedPlatform = mLastRightAttributedPlatform;
            }
        }

        // Picks the ridden platform. An attributed platform beats a plain one. When both wheels
        // qualify, the current choice is kept if it matches either wheel, otherwise the left wheel
        // wins, so the choice does not switch while both wheels stay supported.
        if (mCurrentLeftAttributedPlatform != null && mCurrentRightAttributedPlatform != null)
        {
            if (mCurrentAttributedPlatform == mCurrentLeftAttributedPlatform)
            {

            }
            else if (mCurrentAttributedPlatform == mCurrentRightAttributedPlatform)
            {

            }
            else
            {
                mCurrentAttributedPlatform = mCurrentLeftAttributedPlatform;
                mCurrentPlatform = mLastLeftPlatform;
            }
        }
        else if (mCurrentLeftAttributedPlatform != null)
        {
            mCurrentAttributedPlatform = mCurrentLeftAttributedPlatform;
            mCurrentPlatform = mCurrentLeftPlatform;
        }
        else if (mCurrentRightAttributedPlatform != null)
        {
            mCurrentAttributedPlatform = mCurrentRightAttributedPlatform;
            mCurrentPlatform = mCurrentRightPlatform;
        }
        else
        {
            mCurrentAttributedPlatform = null;

            if (mCurrentLeftPlatform != null && mCurrentRightPlatform != null)
            {
                if (mCurrentPlatform == mCurrentLeftPlatform)
                {

                }
                else if (mCurrentPlatform == mCurrentRightPlatform)
                {

                }
                else
                {
                    mCurrentPlatform = mCurrentLeftPlatform;
                }
            }
            else if (mCurrentLeftPlatform != null)
            {
                mCurrentPlatform = mCurrentLeftPlatform;
            }
            else if (mCurrentRightPlatform != null)
            {
                mCurrentPlatform = mCurrentRightPlatform;
            }
            else
            {
                mCurrentPlatform = null;
            }
        }

        // Sets the baseline for the next frame's platform movement delta in
        // UpdatePlatformMovement.
        if(mCurrentPlatform != null)
        {
            mLastPlatformPoint = mCurrentPlatform.position;
        }
    }

    /// <summary>
    /// Steps the movement state machine. Walking moves both wheels by direction.x times runSpeed
    /// times dt; with runSpeed 5, dt 0.02 and direction -1 that is -0.1 along x. Changing between
    /// idling and walking uses up that frame: leaving walking skips gravity and movement, and
    /// entering walking applies gravity only.
    /// </summary>
    void UpdateMovement(float dt)
    {
        if(mState == STATE_WALKING)
        {
            if(cockpit.action != Agent.ACTION_WALK)
			{
            	mState = STATE_IDLING;
                return;
			}

			UpdateGravity(dt);
			float distance = cockpit.direction.x * runSpeed * dt;
		    leftWheel.Move(Vector3.right, distance);
		    rightWheel.Move(Vector3.right, distance);
		}
        else if(mState == STATE_IDLING || mState == STATE_FALLING)
        {
            if(cockpit.action == Agent.ACTION_WALK)
            {
                mState = STATE_WALKING;
                UpdateGravity(dt);
                return;
            }

			UpdateGravity(dt);
        }
		else if(mState == STATE_ABANDON)
        {
			// An abandoned tank still falls and rides platforms, but ignores input.
			UpdateGravity(dt);
        }
		else
		{
			mState = STATE_IDLING;
		}
    }

    /// <summary>
    /// Height difference above which one wheel counts as higher and leads in UpdateWheels.
    /// </summary>
    const float SIMILAR_HEIGHT_TOLERANCE = 0.15f;

    /// <summary>
    /// Minimum x gap between the wheels for their current arrangement to be trusted.
    /// </summary>
    const float JOINT_TOLERANCE = 0.5f;

    /// <summary>
    /// Compared against a squared length, so the wheels must be more than about 0.39 apart.
    /// </summary>
    const float distanceLimitSquared = 0.15f;

    /// <summary>
    /// Keeps the wheels wheelDistance apart. After sorting them by x, it trusts their current
    /// direction only when they are spread enough, and otherwise eases that direction back toward
    /// horizontal as a jam.
    /// </summary>
    void UpdateWheels(float dt)
    {
        Vector3 left = leftWheel.body.position;
		
        Vector3 right = rightWheel.body.position;
        
        if(left.x > right.x)
        {
            Vector3 tmp = left;
            left = right;
            right = tmp;
        }

        Vector3 arrangement = right - left;

        bool isCollidingWall = false;

        if(arrangement.x > JOINT_TOLERANCE && arrangement.sqrMagnitude > distanceLimitSquared)
        {
        	mLastArrangement = arrangement.normalized * wheelDistance;
        }
        else
        {
            isCollidingWall = true;
            mLastArrangement = Vector3.Lerp(mLastArrangement, Vector3.right * wheelDistance, dt);
        }

        // Decides which wheel anchors the other. If both are blocked by walls, both return to
        // their start-of-frame positions. If one is blocked, the other is placed from it.
        // Otherwise the higher wheel anchors, or, at similar heights, the wheel that moved less
        // this frame. Example: left (0,0), right (1.2,0.3) and wheelDistance 1 give an arrangement
        // of (0.970,0.243), so left becomes (0.230,0.057).
        if (rightWheel.CollidedRight && leftWheel.CollidedLeft)
        {
            left = mStartLeftWheelPoint;
            right = mStartRightWheelPoint;
        }
        else if (rightWheel.CollidedRight)
        {
            left = right - mLastArrangement;
            left = leftWheel.MoveTo(left);
        }
        else if (leftWheel.CollidedLeft)
        {
            right = left + mLastArrangement;
            right = rightWheel.MoveTo(right);
        }
        else if (right.y > left.y + SIMILAR_HEIGHT_TOLERANCE)
        {
            left = right - mLastArrangement;
            // In a jam the placed wheel's velocity is zeroed so it does not keep pushing.
            if(isCollidingWall)
            {
                leftWheel.velocity = Vector3.zero;
            }
        }
        else if(left.y > right.y + SIMILAR_HEIGHT_TOLERANCE)
        {
            right = left + mLastArrangement;
            if(isCollidingWall)
            {
                rightWheel.velocity = Vector3.zero;
            }
        }
        else
        {
            float leftDelta = (left - mStartLeftWheelPoint).sqrMagnitude;
            float rightDelta = (right - mStartRightWheelPoint).sqrMagnitude;

            if (leftDelta < rightDelta)
            {
                right = left + mLastArrangement;
                right = rightWheel.MoveTo(right);
            }
            else if(rightDelta < leftDelta)
            {
                left = right - mLastArrangement;
                left = leftWheel.MoveTo(left);
            }
            else
            {

            }
        }
        
        // Uses the arrangement measured before the wheels were repositioned above.
        if(arrangement.sqrMagnitude > distanceLimitSquared && arrangement.x > JOINT_TOLERANCE)
        {
        	mLastArrangement = arrangement.normalized * wheelDistance;
        } 
        else
        {
            mLastArrangement = Vector3.Lerp(mLastArrangement, Vector3.right * wheelDistance, dt);
        }

        // The point one unit up the body's up axis is pulled toward one unit above the wheel
        // midpoint at 15 times dt. The body tilts toward the wheel line's angle; for an
        // arrangement of (0.970,0.243) that is about 14.1 degrees.
        Vector3 mid = (left + right) / 2;

		Vector3 chassisCenter = body.position + body.up;
        
        //中间弹簧
        Vector3 expectPosition = mid + Vector3.up;
        expectPosition = Vector3.Lerp(chassisCenter, expectPosition, 15 * dt);

        Vector3 arrange = right - left;
        float angle = Mathf.Atan2(arrange.y, arrange.x);
        Quaternion expectRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
        body.rotation = Quaternion.Lerp(body.rotation, expectRotation, rotationSpringness * dt);

        body.position = expectPosition - body.up;
        
        leftWheel.body.position = left;

        rightWheel.body.position = right;

        // Collision flags are cleared after use so each frame's wall tests start fresh.
        rightWheel.ResetCollisionFlag();
        leftWheel.ResetCollisionFlag();
    }

    /// <summary>
    /// One second. It sets the cursor scale-out window after a shot, and half of it sets the turret
    /// hold time.
    /// </summary>
    const float fireDelay = 1f;

    /// <summary>
    /// Aims along the turret reference-to-mouth line flattened to z 0. The rocket spawns 2 units
    /// toward -z from the mouth, rotated to that direction. After Launch it is moved 4 along +z and
    /// its body is then set to the mouth point.
    /// </summary>
    public void FireOneRocket()
    {
        sound.Play(shootSound);
        clip.Stop("shoot");
        clip.Play("shoot");
        mFireRocketTime = Time.time + fireDelay;
        Vector3 origin = turretReference.position;
        Vector3 startPoint = turretMouth.position;

        startPoint.z = 0;
        origin.z = 0;

        Vector3 direction = startPoint - origin;
        direction.z = 0;

        Vector3 normalizedDirection = direction.normalized;
        var rocket = World.current.SpawnAgent(Family.SMALL_ROCKET, startPoint - 2 * Vector3.forward, FindRotationAccordingVector(normalizedDirection)) as Rocket;
		rocket.direction = normalizedDirection;
		rocket.Launch();
        rocket.Move(Vector3.forward, 4);
        rocket.body.position = startPoint;
    }
    //射向向量

    Quaternion FindRotationAccordingVector(Vector3 right)
    {
        float angle = Mathf.Atan2(right.y, right.x);
        return Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Returns the coroutine so a caller can yield on it.
    /// </summary>
    public Coroutine FireOneBeam()
    {
        return StartCoroutine(StepFireOneBeam());
    }

    /// <summary>
    /// Triggers the beam's visual shot, then after 0.2 s re-reads the cannon pose, since the tank
    /// may have moved. It sphere-casts from two direction-lengths behind the muzzle over the beam's
    /// last length plus 2, and calls OnHitTankieBeam on every hit collider that has an Agent; other
    /// hits are skipped.
    /// </summary>
    IEnumerator StepFireOneBeam()
    {
        clip.Stop("shoot");
        clip.Play("shoot");
        mFireRocketTime = Time.time + fireDelay;
        Vector3 origin = beamCannon.body.position;
        Vector3 direction = beamCannon.right.position - origin;
        origin.z = 0;
        direction.z = 0;
        beamCannon.FireOneShot();
        yield return new WaitForSeconds(0.2f);
        origin = beamCannon.body.position;
        direction = beamCannon.right.position - origin;
        origin.z = 0;
        direction.z = 0;
		float length = beamCannon.lastBeamLength;
        RaycastHit[] hits = Physics.SphereCastAll(origin - direction * 2, beamCannon.radius, direction, length + 2, beamVictimMask);
        for (int i = hits.Length - 1; i >= 0; --i)
        {
            GameObject victimBody = hits[i].collider.gameObject;
            Agent victim = victimBody.GetComponent<Agent>();
            if (victim == null)
            {
                continue;
            }
            victim.OnHitTankieBeam(this);
        }
    }

    /// <summary>
    /// Step order matters. Wheel start points are captured before anything moves, platform carry
    /// runs before input and movement, UpdateWheels reconciles the wheels after they move, and
    /// appearance comes last. Falling below y -7 calls OnDead, which only acts once.
    /// </summary>
    void Update()
    {
        float dt = Time.deltaTime;

        mStartLeftWheelPoint = leftWheel.body.position;

        mStartRightWheelPoint = rightWheel.body.position;
		
		if(mState == STATE_IDLING || mState == STATE_WALKING || mState == STATE_ABANDON)
		{
			UpdatePlatformMovement(dt);
		}
        if(beamCannon != null)
        {
            beamCannon.muzzleParticleBody.position = beamCannon.footer.position;
        }
		if(pilot)
		{
			UpdatePilot(dt);
		}
        UpdateMovement(dt);

        UpdateWheels(dt);

        UpdateAppearance(dt);
        if(body.position.y < -7)
        {
            OnDead();
        }
    }

    /// <summary>
    /// Does nothing unless the tank is walking. Otherwise it alternates between the two move
    /// sounds.
    /// </summary>
    public void PlayMoveSound()
    {
        if (mState != STATE_WALKING)
        {
            return;
        }
        if (moveSoundToggle)
        {
            sound.Play(moveSound1);
        }
        else
        {
            sound.Play(moveSound2);
        }
        moveSoundToggle = !moveSoundToggle;
    }

    /// <summary>
    /// Hides the entry trigger and turns on colliders and planes. It fades the sleep clip out,
    /// gives control to the pilot and notifies the World. Body z is written as -5 and then as 0
    /// within the same call.
    /// </summary>
    public override void EnterDinosaur()
    {
        mEnterCooldown = Time.time + 0.1f;
        SMMTools.SetActive(trigger.gameObject, false);
        mState = STATE_IDLING;
        headCollider.enabled = true;
        bodyCollider.enabled = true;
        
        for(int i = fargoPlanes.Length - 1; i >= 0; --i)
        {
            SMMTools.SetActive(fargoPlanes[i], true);
        }

        clip.Blend("sleep", 0);
        pilot = true;
        World.current.OnEnterDinosaur(this, saveJellies);
        Vector3 position = body.position;
        position.z = -5;
        body.position = position;
        position.z = 0;
        body.position = position;
		
		if(armor)
		{
            hoverParticle.Play(true);
		}
    }
    
    /// <summary>
    /// The abandon-state check makes a second exit a no-op, so the exit sound and World
    /// notification happen once. The World receives the passenger gate position.
    /// </summary>
    public override void ExitDinosaur()
    {
        //下车
        if(mState == STATE_ABANDON)
        {
            return;
        }
        mState = STATE_ABANDON;
		callbackEffect.Stop();
        cockpit.Reset();
        sound.Play(exitSound);
        SMMTools.SetActive(trigger.gameObject, true);
        headCollider.enabled = false;
        bodyCollider.enabled = false;
		
        for(int i = fargoPlanes.Length - 1; i >= 0; --i)
        {
            SMMTools.SetActive(fargoPlanes[i], false);
        }

        pilot = false;
		
		if(armor)
		{
            hoverParticle.Stop(true);
		}
        clip.Blend("sleep", 1);
        World.current.OnExitDinosaur(this, passengerGate.position);
        sound.RemoveAllSources(2);
    }

    /// <summary>
    /// Like ExitDinosaur but with no guard, no exit sound and no World notification. The sleep clip
    /// is played and sampled immediately, so its pose applies at once instead of blending in.
    /// </summary>
    public override void AbandonDinosaur()
    {
        //打回
        mState = STATE_ABANDON;
		callbackEffect.Stop();
        cockpit.Reset();
        SMMTools.SetActive(trigger.gameObject, true);
        headCollider.enabled = false;
        bodyCollider.enabled = false;
        
        for(int i = fargoPlanes.Length - 1; i >= 0; --i)
        {
            SMMTools.SetActive(fargoPlanes[i], false);
        }

        pilot = false;
        
        clip.Play("sleep");
		clip.Sample();
		
		if(armor)
		{
            hoverParticle.Stop(true);
		}
    }

    /// <summary>
    /// Callback assigned to the trigger in Awake.
    /// </summary>
    void OnPressToEnterDinosaur()
    {
        sound.Play(enterSound);
        EnterDinosaur();
    }

    public override void OnShadowTag(Agent shadow)
    {
        base.OnShadowTag(shadow);
    }

    /// <summary>
    /// Trooper bullets have no effect on the tank.
    /// </summary>
    public override void OnHitTrooperBullet(Agent sender)
    {
    }

    /// <summary>
    /// Eases the idle weight toward 1 when idle and toward 0 otherwise, at 10 times dt; at dt 0.02
    /// it goes 1, 0.8, 0.64 while walking. Facing mirrors the chassis through its x scale. The walk
    /// clip runs backwards at 1.5 when the cockpit's move direction opposes the facing.
    /// </summary>
    void UpdateAppearance(float dt)
    {
        if(clip == null)
        {
            return;
        }

        if(mState == STATE_IDLING || mState == STATE_FALLING)
        {
            mIdleWeight = Mathf.Lerp(mIdleWeight, 1, 10 * dt);
        }
        else
        {
            mIdleWeight = Mathf.Lerp(mIdleWeight, 0, 10 * dt);
        }
		
		float targetScaleX = cockpit.face == Agent.FACE_LEFT ? -1 : 1;
		if(chassis.localScale.x != targetScaleX)
		{
			
			chassis.localScale = new Vector3(targetScaleX, 1, 1);
            // A flip stops the beam and turns its particle body 90 degrees times the new scale
            // about y to match the new side.
            if (beamCannon != null)
            {
                beamCannon.StopAllActions();
                beamCannon.beamParticleBody.localRotation = Quaternion.Euler(0, 90 * targetScaleX, 0);
            }
		}

        if (targetScaleX < 0 && cockpit.direction.x > 0)
        {
            mWalkClip.speed = -1.5f;
        }
        else if (targetScaleX > 0 && cockpit.direction.x < 0)
        {
            mWalkClip.speed = -1.5f;
        }
        else
        {
            mWalkClip.speed = 1.5f;
        }

        mWalkClip.weight = 1 - mIdleWeight;
        mIdleClip.weight = mIdleWeight;
    }

    /// <summary>
    /// Acts only once. It plays the death sound, spawns a big explosion, despawns the tank and asks
    /// the World to reset the level with 0.5.
    /// </summary>
    public override void OnDead()
    {
        if(mState == STATE_DEAD)
        {
            return;
        }
        mState = STATE_DEAD;
        sound.Play(deadSound);
        World.current.SpawnAgent(Family.FX_BIG_BOMB, body.position, Quaternion.identity);

        World.current.DespawnAgent(this);

        World.current.ResetLevel(0.5f);
    }

    /// <summary>
    /// An abandoned tank does not hit monsters; otherwise the monster is told it touched the tank
    /// body.
    /// </summary>
    public override void OnTouchMonster(Agent sender, Vector3 hitPoint, float monsterHeight)
    {
        if (mState == STATE_ABANDON)
        {
            return;
        }
        sender.OnHitTankieBody(this);
    }


    /// <summary>
    /// Rockets explode at the hit point with a defense sound and no other effect on the tank.
    /// </summary>
    public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
    {
        sound.Play(defenseSound);
        rocket.Explode(hitPoint);
    }

    public bool IsTargetVisible(Agent target)
    {
        // True when the target's origin is visible to the camera with a margin of 1.
        return World.camera.IsPointVisible(target.origin, 1f);
    }

    /// <summary>
    /// Besides filtering, it lowers mNearestTargetLength and, on success, writes the squared
    /// distance to mLastTargetLengthSquared. It rejects fume-less plants, dead monsters, exploded
    /// blocks, targets behind the facing and targets more than 45 degrees below: offset (3,-2)
    /// passes with 0.67, (2,-3) fails with 1.5. Straight below gives infinity and fails.
    /// </summary>
    public bool IsTargetValid(Agent target)
    {
        Vector3 delta = target.origin - body.position;

        float length = delta.x > delta.y ? delta.x : delta.y;

        if(mNearestTargetLength > length)
        {
            mNearestTargetLength = length;
        }
        if (target.family == Family.MOONY_PLANT || target.family == Family.SHADY_PLANT)
        {
            ShadyPlant flower = target as ShadyPlant;
            if (!flower.IsEmittingFume())
            {
                return false;
            }
        }
        else if (target.family == Family.HOUND || target.family == Family.TROOPER || target.family == Family.WATCHER)
        {
            Monster monster = target as Monster;
            if (!monster.IsAlive())
            {
                return false;
            }
        }
        else if (target.family == Family.BREAKABLE_BLOCK)
        {
            BreakableBlock bomb = target as BreakableBlock;
            if (bomb.HasExploded())
            {
                return false;
            }
        }
        if (delta.x < 0 && cockpit.face == Agent.FACE_RIGHT)
        {
            return false;
        }
        if (delta.x > 0 && cockpit.face == Agent.FACE_LEFT)
        {
            return false;
        }
        if (delta.y < 0 && -delta.y / Mathf.Abs(delta.x) > 1)
        {
            return false;
        }
        mLastTargetLengthSquared = delta.sqrMagnitude;
        return true;
    }

    int GetTargetCount(int category)
    {
        // Category order here must match GetTarget.
        if(category == 0)
        {
            return World.current.mFlowers.Count;
        }
        if(category == 1)
        {
            return World.current.mMonsters.Count;
        }
        if(category == 2)
        {
            return World.current.mTankTargets.Count;
        }
        return 0;
    }

    Agent GetTarget(int category, int index)
    {
        if(category == 0)
        {
            return World.current.mFlowers[index];
        }
        if(category == 1)
        {
            return World.current.mMonsters[index];
        }
        if(category == 2)
        {
            // A tank target supplies the Agent that represents it.
            ITankTarget target = World.current.mTankTargets[index];
            return target.GetTankTarget();
        }
        return null;
    }

    /// <summary>
    /// Cycles the lock. Candidates skip the current lock and must be visible and valid. With a
    /// lock, the candidate nearest the lock on the requested side wins, with equal x allowed on
    /// both sides. Otherwise it wraps around: direction 1 takes the leftmost candidate and 0 the
    /// rightmost. For example, with a lock at x 5 and candidates at 2 and 3, direction 1 selects 2.
    /// If nothing qualifies the lock is unchanged.
    /// </summary>
    void FindRelatedTarget(int direction)
    {
        Agent target = null;
        float target_length = float.MaxValue;
        Agent fallbackTarget = null;
        float fallbackLocation = 0;
		Vector3 location = Vector3.zero;
        if(mLastTarget != null)
        {
			location = mLastTarget.origin;
        }
        for(int category = 0; category < TOTAL_CATEGORIES; ++category)
        {
            for(int index = GetTargetCount(category)-1; index >= 0; --index)
            {
                Agent itr = GetTarget(category, index);
                if(itr == null)
                {
                    continue;
                }

				if(itr == mLastTarget)
				{
					continue;
				}

                if(!IsTargetVisible(itr))
                {
                    continue;
                }

                if(!IsTargetValid(itr))
                {
                    continue;
                }

                if(target == null)
                {
                    float delta = itr.origin.x;
                    if(fallbackTarget == null || direction == 1 && delta < fallbackLocation || direction == 0 && fallbackLocation < delta)
                    {
                        fallbackTarget = itr;
                        fallbackLocation = delta;
                    }
                }

                if (mLastTarget == null)
                {
                    continue;
                }
                Vector3 vector = itr.origin - location;
                if(direction == 0 && vector.x > 0)
                {
                    continue;
                }

                if(direction == 1 && vector.x < 0)
                {
                    continue;
                }

                float sqr = vector.sqrMagnitude;
                if (sqr < target_length)
                {
                    target_length = sqr;
                    target = itr;
                }
            }
        }
        if (target != null)
        {
            if (target != mLastTarget)
            {
                sound.Play(lockChangeSound);
            }
            mLastTarget = target;
            return;
        }
		if(fallbackTarget != null)
		{
			if(fallbackTarget != mLastTarget)
			{
				sound.Play(lockChangeSound);
			}
			mLastTarget = fallbackTarget;
			return;
		}
    }

    /// <summary>
    /// Throttled by mScanSkipTimer. An active, valid and visible lock is kept without scanning.
    /// Otherwise all categories are scanned for the smallest squared distance, which becomes the
    /// new lock. When nothing is found and mNearestTargetLength exceeds mSkipLengthSquared,
    /// scanning pauses for 0.8 to 1.0 s.
    /// </summary>
    Agent ScanTarget()
    {
        if(mScanSkipTimer > Time.time)
        {
            return null;
        }

        Agent target = null;
        float target_length = float.MaxValue;
        mNearestTargetLength = float.MaxValue;

        if (mLastTarget != null && SMMTools.GetActive(mLastTarget.gameObject))
        {

            Agent itr = mLastTarget;

			if(IsTargetValid(itr) && IsTargetVisible(itr))
			{
				target = itr;
				target_length = mLastTargetLengthSquared;
                return target;
			}
                
        }

        for(int category = 0; category < TOTAL_CATEGORIES; ++category)
        {
            for(int index = GetTargetCount(category)-1; index >= 0; --index)
            {
                Agent itr = GetTarget(category, index);
                if(itr == null)
                {
                    continue;
                }

                if(!IsTargetVisible(itr))
				{
					continue;
				}

                if(!IsTargetValid(itr))
                {
                    continue;
                }

                if(target_length > mLastTargetLengthSquared)
                {
                    target = itr;
                    target_length = mLastTargetLengthSquared;
                }
            }
        }

        if (target != null)
        {
            mNearestTarget = target;
			mLastTarget = target;
            return target;
        }
        mNearestTarget = target;
        if(mNearestTargetLength > mSkipLengthSquared)
        {
            mScanSkipTimer = Time.time + 0.8f + Random.value * 0.2f;
        }
        return null;
    }

    /// <summary>
    /// Collisions with a Stone on a block layer spawn a rock effect and hand the stone to
    /// World.CallbackStone on every contact.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        Collider itr = collision.collider;


        if (mLastCollider != itr)
        {
            mLastCollider = itr;
            mLastStone = null;
            GameObject body = collision.gameObject;
            int layer = body.layer;
            if (layer == World.BLOCK_LAYER || layer == World.BLOCK_HITAREA_LAYER)
            {
                mLastStone = body.GetComponent<Stone>();
            }
        }

        if (mLastStone != null)
		{
			World.current.SpawnAgent(Family.FX_ROCK_BOMB, mLastStone.body.position, Quaternion.identity);
			World.current.CallbackStone(mLastStone);
		}
    }

    /// <summary>
    /// Runs after Update has moved the tank. An abandoned tank eases its turret to the sleep pose
    /// and fades the cursor out.
    /// </summary>
    void LateUpdate()
    {
        float dt = Time.deltaTime;
        
        if(mState == STATE_ABANDON)
        {
            mTurretRotation = Quaternion.Lerp(mTurretRotation, turretSleepRotation, 5 * dt);
            turretLock.FadeOutCursor();
        }
        else
        {
            Agent target = ScanTarget();

            if(target != null && previousTarget != target)
            {
                sound.Play(lockOnSound);
            }
            previousTarget = target;

            if(target != null)
            {
                // The target is converted into the turret parent's local space, so the angle is
                // relative to the chassis, including its mirrored scale.
                Vector3 dir = mTurretContainer.InverseTransformPoint(target.origin) - turret.localPosition;

                float angle = Mathf.Atan2(dir.y, dir.x);

                Quaternion expectRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg + turretAngleOffset);

                mTurretRotation = Quaternion.Lerp(mTurretRotation, expectRotation, 20 * dt);

                turretLock.ShowCursor(target.origin);

                // Locking a target starts a half-fireDelay hold, so the turret keeps aiming
                // briefly after the target is lost.
                mTargetTimer = Time.time + fireDelay / 2;
            }
            else
            {
                if (Time.time < mTargetTimer)
                {

                }
                else
                {
                    mTurretRotation = Quaternion.Lerp(mTurretRotation, Quaternion.identity, 5 * dt);
                }

                if (Time.time < mFireRocketTime)
                {
                    turretLock.ScaleOutCursor();
                }
                else
                {
                    turretLock.FadeOutCursor();
                }
            }
        }
        turret.localRotation = mTurretRotation;

        if(turretNeck != null)
        {
            // While the beam cannon is active the neck eases toward its cached aim pose. Otherwise
            // it eases toward the rotation the neck holds when LateUpdate runs.
            if(SMMTools.GetActive(beamCannon.gameObject))
            {
                mTurretNeckRotation = Quaternion.Lerp(mTurretNeckRotation, cachedTurretNeckAimRotation, 5 * dt);
            }
            else
            {
                mTurretNeckRotation = Quaternion.Lerp(mTurretNeckRotation, turretNeck.localRotation, 5 * dt);
            }
            turretNeck.localRotation = mTurretNeckRotation;
        }

        if(debug)
        {
            // Debug only: draws the turret line extended ten times the reference-to-mouth offset.
            Vector3 direction = turretMouth.position - turretReference.position;
            Debug.DrawLine(turretReference.position, turretReference.position + direction*10, Color.red);
        }
    }

    void OnValidate()
    {
        // Unity calls OnValidate when inspector values change, which keeps the cached quaternion
        // in step with the Euler angles.
        cachedTurretNeckAimRotation = Quaternion.Euler(turretNeckAimAngles);
    }

    /// <summary>
    /// Calls the held key's ReleaseKey, empties the slot and returns the key, or returns null when
    /// no key is held.
    /// </summary>
    public override IKey ReleaseKey()
    {
        if(mKey == null)
        {
            return null;
        }
        IKey key = mKey;
        mKey.ReleaseKey();
        mKey = null;
        return key;
    }

    public override void OnTouchKey(IKey sender)
    {
        // Picks up a key only into an empty slot.
        if(mKey != null)
        {
            return;
        }
        if(sender == null)
        {
            return;
        }
        mKey = sender;
        mKey.PickKey(keyHolder);
    }
    
    public override void OnPassKey(IKey sender)
    {
        // Like OnTouchKey, but the key is placed on the holder instead of picked up.
        if(mKey != null)
        {
            return;
        }
        if(sender == null)
        {
            return;
        }
        mKey = sender;
        mKey.PlaceKey(keyHolder);
    }

    public override void OnTouchKeyTrigger(KeyTrigger keyTrigger)
    {
        if(mKey == null)
        {
            return;
        }
        // The key is inserted only if the trigger accepts it, and ReleaseKey both frees the slot
        // and supplies the key.
        if(!keyTrigger.CanAcceptKey(mKey))
        {
            return;
        }
        keyTrigger.InsertKey(ReleaseKey());
    }

    public void OnResetLevel()
    {
        // Drops any held key, then despawns the tank if it is dead.
        ReleaseKey();
        if(mState == STATE_DEAD)
        {
            World.current.DespawnAgent(this);
        }
    }
}
