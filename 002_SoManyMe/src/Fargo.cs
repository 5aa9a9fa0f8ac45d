/*
 * Drives one playable character that either leads or follows. The leader turns pad input into
 * cockpit commands (UpdatePilot), runs a per-frame state machine for idling, walking, jumping,
 * falling and clinging to magnets (UpdateMovement), and records each stretch of motion as a
 * FargoLog. Each log is linked into the shared Timeline and stamped with mLogTime. A follower
 * advances its own mLogTime and replays those logs in UpdateFollowerLogMovement, rebuilding jump
 * and fall arcs with the same gravity formulas and flying back when it drifts too far from the
 * recorded path. OnUpdate is the single per-frame entry and fixes the order: platform carry, wind,
 * input and movement or replay, then animation and rotation. Callbacks for magnets, springs, keys,
 * monsters and hazards mostly set cockpit.message and cockpit.point for the next update to
 * consume.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

/// <summary>
/// A leader or follower character. Most state is private and is changed only from OnUpdate, the
/// coroutines started here and the event callbacks below, so a new state value must be handled both
/// in UpdateMovement (leader) and in UpdateFollowerLogMovement (replay).
/// </summary>
public class Fargo: Agent {
    
    public const int JUMP_FREELY = 0;
    public const int JUMP_KEEP_DIRECTION = 1;

    /// <summary>
    /// Action codes written into FargoLog.action by the leader's AddLog calls and matched again by
    /// followers during replay, so a code's meaning must stay the same on both sides.
    /// </summary>
    public const int LOG_IDLE = 0;
    public const int LOG_WALK = 1;
    public const int LOG_JUMP = 2;
    public const int LOG_JUMP_BACK = 3;
    public const int LOG_JUMP_TO_POINT = 4;
    public const int LOG_JUMP_BACK_TO_POINT = 5;
    public const int LOG_FALL = 6;
    public const int LOG_MAGNET = 11;
    public const int LOG_MAGNET_DROP = 12;
    public const int LOG_MAGNET_FALL = 13;
    public const int LOG_MAGNET_WALK = 14;
    public const int LOG_SMASH_MONSTER = 15;

    /// <summary>
    /// Internal movement states.
    /// </summary>
    private const int STATE_IDLING = 0;
    /// <summary>
    /// Values for mState. The three magnet states (20, 21, 23) are tested together in many places,
    /// so a new magnet state has to be added to each of those checks.
    /// </summary>
    private const int STATE_WALKING = 1;
    private const int STATE_JUMPING = 2;
    private const int STATE_FALLING = 3;
    private const int STATE_JUMPING_TO_POINT = 4;
    private const int STATE_JUMPING_BACK_TO_POINT = 5;
    private const int STATE_MAGNETIZING = 20;
    private const int STATE_MAGNETIZED = 21;
    private const int STATE_MAGNETIZED_WALKING = 23;

    /// <summary>
    /// Minimum gap in seconds between two OnSmash calls, enforced through mSmashTimer, so a stomp
    /// that keeps touching the monster for a few frames is delivered once.
    /// </summary>
    private const float SMASH_DELAY = 0.03f;
    
    /// <summary>
    /// Horizontal speed in units per second. Fly-back moves at three times this, and magnet walking
    /// is derived from it in GetMagnetWalkSpeed.
    /// </summary>
    public float runSpeed = 6.0f;
    public float slipSpeed = 0.5f;
    /// <summary>
    /// Height of a normal jump. It is turned into mInitialJumpVelocity only by ReloadJumpVelocity,
    /// so changing it at runtime needs that call to take effect; with gravity -10 a height of 2.5
    /// gives sqrt(50), about 7.07 units per second.
    /// </summary>
    public float jumpHeight = 2.5f;
    /// <summary>
    /// Negative, so adding gravity * dt lowers vertical velocity; every jump formula here (sqrt(-2
    /// * h * gravity), -uy / gravity) depends on the sign being negative.
    /// </summary>
    public float gravity = -10.0f;
    /// <summary>
    /// Terminal velocity: ClampVelocityY never lets velocity.y go below it, and the
    /// falling-distance formulas switch from a parabola to a straight line once it is reached.
    /// </summary>
    public float maxFallSpeed = -30.0f;

    public Collider bodyCollider;
    public CharacterMotor motor;
    public SFXSet sound;
    public Transform chassis;
    public Transform rotator;
    public bool debug = false;

    [HideInInspector]
    public int characterKey;
    [HideInInspector]
    public int friendIndex;
    [HideInInspector]
    public Jelly jelly;
    /// <summary>
    /// velocity.y is integrated by UpdateGravity and UpdateNonGravity; velocity.x is used only by
    /// the jump-to-point states, which move by it each frame, while other states move by
    /// cockpit.direction.x * runSpeed.
    /// </summary>
    public Vector3 velocity;
    
    /// <summary>
    /// The World's shared timeline; the leader appends logs to it and followers look logs up in it
    /// by time.
    /// </summary>
    private Timeline mTimeline;
    /// <summary>
    /// Set by ReloadRenderQueue; the magic wand and ethereal suit are given one less so they draw
    /// just before the costume.
    /// </summary>
    private int mRenderQueue = 3000;
    /// <summary>
    /// True until BecomeLeader; it decides in OnUpdate whether the character replays logs or reads
    /// input, and it also switches off slipping, key pickup, spring bounces and death by monster
    /// touch.
    /// </summary>
    private bool mFollower = true;
    /// <summary>
    /// Index of the log that was started for a walk whose height changed, or -1; it keeps a sloped
    /// stretch from opening a new log every frame.
    /// </summary>
    private int mHasWalkY = -1;
    private Animation mClip;
    
    public Transform center;
    public ParticleSystem callbackEffect;
    public SFX jumpSound;
    public SFX sneezeSound;
    public SFX deadSound;
    public bool rollOnJump = false;
    public float rollSpeed = 15.0f;

    public MagicWand magicWand;

    private const int MSG_ATTACH_TO_MAGNET = 100;
    private bool mHasMagicWand = false;

    public EtherealSuit etherealSuit;
    private bool mHasEtherealSuit = false;
    /// <summary>
    /// Time before which the action button is ignored; OnRegister sets it 0.1 s ahead when the
    /// button is already down at spawn.
    /// </summary>
    private float mActionCooldown = 0.0f;

    public CostumeController costume;
    private bool mIsCallingBack;
    /// <summary>
    /// Position in the follower queue; 0 for the leader. It only feeds the render-queue
    /// calculation.
    /// </summary>
    private int mIndex;
    /// <summary>
    /// Timeline clock for this character. The leader stamps new logs with it, and followers look up
    /// the log for this time, so it must advance once per update.
    /// </summary>
    internal float mLogTime;
    /// <summary>
    /// True only for the leader; every AddLog in UpdateMovement is guarded by it, so followers that
    /// run UpdateMovement never write to the timeline.
    /// </summary>
    private bool mJournal;
    /// <summary>
    /// With mKeepJumpingDirection (-1, 0 or +1) this lets UpdatePilot keep pushing toward an x
    /// target after a jump when the stick is released; the target is only read while the direction
    /// is non-zero.
    /// </summary>
    private float mKeepJumpingDirectionTarget;
    private int mKeepJumpingDirection;
    private FargoLog mLog;
    private float mTimer;
    private float mTotalTime;
    private float mGroundTimer;
    /// <summary>
    /// Horizontal input seen when the current log started; a change splits the log so replay can
    /// lerp x linearly within one log.
    /// </summary>
    private float mLastDirection;
    /// <summary>
    /// Collision flags of the previous walking frame; a change starts a new walk log.
    /// </summary>
    private int mLastCollisionFlag;
    /// <summary>
    /// Where this follower's center was when the current log began. Replay applies the log's
    /// displacement from here, not from the leader's recorded start point.
    /// </summary>
    private Vector3 mLogStartPoint;
    /// <summary>
    /// Launch velocity for the jump being replayed, fixed when the follower enters the jump state
    /// so the arc stays consistent for the whole log.
    /// </summary>
    private float mFollowerJumpVelocity;
    private Vector3 mFollowerVelocity;
    private float mWalkYTimer;
    /// <summary>
    /// Tail of the log chain; AddLog sets its next link so followers can walk from log to log.
    /// </summary>
    private FargoLog mLastLog;
    private VectorFloor mLastVectorFloor;
    private bool mIsFlyingBack;
    /// <summary>
    /// Seconds of fly-back still requested. While above zero, UpdateFollowerMovement moves the
    /// follower toward its replay point at high speed instead of snapping to it.
    /// </summary>
    private float mFlyBackTimer;
    /// <summary>
    /// The replay position the follower should be at, advanced each frame by normal replay.
    /// </summary>
    private Vector3 mFlyBackPoint;
    /// <summary>
    /// Where the follower is actually drawn while flying back; it chases mFlyBackPoint.
    /// </summary>
    private Vector3 mFlyBackActualPoint;
    /// <summary>
    /// Launch speed for a normal jump, cached from jumpHeight by ReloadJumpVelocity.
    /// </summary>
    private float mInitialJumpVelocity;
    /// <summary>
    /// With mAllowJumpApex this forms a window, opened by AllowJumpToHeight, during which a jump
    /// aims at an absolute apex height instead of the normal jump height.
    /// </summary>
    private float mAllowJumpTime;
    private float mAllowJumpApex;
    /// <summary>
    /// Highest body y since the last ground contact; it is reset to the body y on landing and is
    /// read by stomps and springs.
    /// </summary>
    internal float apex;
    /// <summary>
    /// Apex remembered for spring bounces; -10 after landing means no bounce height is remembered
    /// yet.
    /// </summary>
    internal float lastSpringApex;
    private int mState;
    private bool mHasUpdateRotation;
    /// <summary>
    /// Time.time at the moment of attaching, stored in magnet logs' data.z so a follower can tell a
    /// new attachment from a continued one.
    /// </summary>
    private float mMagnetKey;
    private Magnet mMagnet;
    /// <summary>
    /// Becomes true once vertical input has returned near neutral after attaching; until then, up
    /// and down do not release the magnet.
    /// </summary>
    private bool mHasReleaseDropMagnet;
    /// <summary>
    /// Seconds spent walking around a large magnet, used for the achievement report.
    /// </summary>
    private float mBigMoonWalkTime;
    private float mMagnetRadius;
    /// <summary>
    /// Offset from the magnet body's position to this character's center, kept in world axes; its
    /// direction also gives the body rotation.
    /// </summary>
    private Vector3 mMagnetPoint;
    private Vector3 mMagnetStartWalkPoint;
    private float mMagnetWalkAngle;
    private Quaternion mMagnetRotation;
    public Transform keyHolder;
    public IKey key;
    /// <summary>
    /// Stomps since the last ground contact; UpdateCurrentPlatform clears it on landing.
    /// </summary>
    private int mStompCounter;
    /// <summary>
    /// Blend between idle (1) and walk (0) animation, eased each frame in UpdateAppearance.
    /// </summary>
    private float mIdleWeight = 1.0f;
    private bool mAllowMagnetFall = true;
    /// <summary>
    /// Time before which further stomps are ignored; it starts in the past so the first stomp is
    /// always accepted.
    /// </summary>
    private float mSmashTimer = -10.0f;
    /// <summary>
    /// Time before which spring bounces are ignored, giving a 0.3 s debounce.
    /// </summary>
    private float mSpringTimeout = -10.0f;

    /// <summary>
    /// Spawns the wand agent and parents it to the chassis so it flips with the facing scale; a
    /// repeated call with the same value returns at once, so only one wand exists.
    /// </summary>
    public void SetMagicWand(bool value) {
        if (mHasMagicWand == value) {
            return;
        }

        if (value) {
            magicWand = (MagicWand)World.current.SpawnAgent(Family.MAGIC_WAND, chassis.position, Quaternion.identity);
            magicWand.body.parent = chassis;
            magicWand.body.localPosition = Vector3.zero;
            magicWand.body.localScale = Vector3.one;
            magicWand.body.localRotation = Quaternion.identity;
            magicWand.SetRenderQueue(mRenderQueue - 1);
            mHasMagicWand = true;
        } else {
            if (magicWand != null) {
                World.current.DespawnAgent(magicWand);
                magicWand = null;
            }
            mHasMagicWand = false;
        }
    }

    /// <summary>
    /// Same pattern as SetMagicWand, but the suit is parented to body rather than chassis, so the
    /// facing flip in UpdateAppearance does not mirror it.
    /// </summary>
    public void SetEtherealSuit(bool value) {
        if (mHasEtherealSuit == value) {
            return;
        }

        if (value) {
            etherealSuit = (EtherealSuit)World.current.SpawnAgent(Family.ETHEREAL_SUIT, chassis.position, Quaternion.identity);
            etherealSuit.body.parent = body;
            etherealSuit.body.localPosition = Vector3.zero;
            etherealSuit.body.localScale = Vector3.one;
            etherealSuit.body.localRotation = Quaternion.identity;
            etherealSuit.SetRenderQueue(mRenderQueue - 1);
            mHasEtherealSuit = true;
        } else {
            if (etherealSuit != null) {
                World.current.DespawnAgent(etherealSuit);
                etherealSuit = null;
            }
            mHasEtherealSuit = false;
        }
    }

    #region Agent Implementation
    public override int family {
        get {
            return Family.FARGO;
        }
    }

    public void Awake() {
        // Registers with the world as soon as the object wakes; OnRegister then runs the real
        // setup.
        World.current.AddAgent(this);
    }

    public override Vector3 origin {
        get {
            // Reports the center transform rather than the body pivot, which is also the point
            // SetCenter and the replay logic work with.
            return center.position;
        }
    }

    /// <summary>
    /// Puts the character back into its starting state: idle, facing right, follower, not
    /// journaling, on layer 11, with every platform and fly-back field cleared. OnUnregister clears
    /// the rest.
    /// </summary>
    public override void OnRegister() {
        base.OnRegister();
        callbackEffect.Stop();

        mJournal = false;
        mFollower = true;
        mStompCounter = 0;

        mCurrentPlatform = null;
        mLastPlatform = null;
        mLogPlatform = null;
        mLogPlatformFrames = 0;
        
        mLastPlatformCollider = null;
        mCurrentAttributedPlatform = null;
        mLastAttributedPlatform = null;
        
        mKeepJumpingDirection = 0;
        mKeepJumpingDirectionTarget = 0;
        mIsFlyingBack = false;
        mFlyBackTimer = 0.0f;
        // Starting the actual fly-back point at the current center avoids a jump toward a stale
        // position if fly-back begins soon after.
        mFlyBackActualPoint = center.position;

        gameObject.layer = 11;
        bodyCollider.enabled = true;

        mState = STATE_IDLING;
        // Shared timeline reference; it must be set before any AddLog or FindLog call.
        mTimeline = World.current.mTimeline;
        
        cockpit.face = Agent.FACE_RIGHT;
        // Recomputes the launch speed in case jumpHeight or gravity changed since the last
        // registration.
        ReloadJumpVelocity();

        ReloadClip();

        // If the action button is already held at spawn, pressing is blocked for 0.1 s so that
        // press does not also trigger a world button.
        if (GamePad.GetButtonDown(GamePad.BUTTON_ACTION, cockpit.gamePadIndex)) {
            mActionCooldown = Time.time + 0.1f;
        } else {
            mActionCooldown = -10.0f;
        }

        World.current.AddFargo(this);
    }

    /// <summary>
    /// Tears down everything the character spawned or holds: wand, suit, costume, jelly, key and
    /// running coroutines. The world's Fargo list is left before base cleanup runs.
    /// </summary>
    public override void OnUnregister() {
        SetMagicWand(false);
        SetEtherealSuit(false);

        if (costume != null) {
            World.current.DespawnCostume(costume);
            costume = null;
        }
        if (jelly != null) {
            jelly.RestoreJelly();
            jelly = null;
        }
        callbackEffect.Stop();
        
        mIsFlyingBack = false;
        mFlyBackTimer = 0.0f;
        mWindTimer = -10.0f;
        mWindLerpSpeed = 0.0f;

        motor.vectorFloor = null;
        mLastVectorFloor = null;
        apex = 0.0f;
        lastSpringApex = -10.0f;
        velocity = Vector3.zero;
        cockpit.message = Agent.MESSAGE_NORMAL;
        cockpit.Reset();
        
        mRolling = false;
        chassis.localScale = Vector3.one;
        rotator.localRotation = Quaternion.identity;

        sound.RemoveAllSources();
        ReleaseKey();
        StopManualControl();

        StopAllCoroutines();
        World.current.RemoveFargo(this);
        
        base.OnUnregister();
    }
    
    /// <summary>
    /// The death of any one character kills all of them and restarts the level after half a second.
    /// </summary>
    public override void OnDead() {
        World.current.KillAllFargos();
        World.current.ResetLevel(0.5f);
    }

    /// <summary>
    /// Replaces the costume with the one chosen in the player profile, parents it to the chassis so
    /// it follows the facing flip, and reloads animation clips because they live on the costume.
    /// </summary>
    public void ReloadCostume(int jellySkill) {
        if (costume != null) {
            World.current.DespawnCostume(costume);
            costume = null;
        }

        int costumeKey = Preference.profile.GetCharacterCostume(characterKey);
        costume = World.current.SpawnCostume(costumeKey, jellySkill, chassis.position, chassis.rotation);
        
        Transform body = costume.body;
        body.parent = chassis;
        body.localPosition = Vector3.zero;
        body.localRotation = Quaternion.identity;
        body.localScale = Vector3.one;

        ReloadClip();
    }
    
    /// <summary>
    /// Uses the attached jelly's skill when there is one, otherwise 0.
    /// </summary>
    public void ReloadCostume() {
        var jellySkill = 0;
        if (this.jelly != null) {
            jellySkill = this.jelly.jellySkill;
        }
        ReloadCostume(jellySkill);
    }
    
    private AnimationState mWalkClip;
    private AnimationState mIdleClip;
    private AnimationState mSolidClip;
    private AnimationState mSneezeClip;

    /// <summary>
    /// Caches the four required clips and sets their layers: walk 1, idle 2, solid and sneeze 3,
    /// optional sleep and wake 4, so higher layers override lower ones. Walk and idle are left
    /// enabled together because UpdateAppearance blends them by weight.
    /// </summary>
    private void ReloadClip() {
        if (costume == null) {
            return;
        }
        mClip = costume.clip;
        if (mClip == null) {
            return;
        }

        mWalkClip = mClip["walk"];
        mIdleClip = mClip["idle"];
        mSolidClip = mClip["solid"];
        mSneezeClip = mClip["sneeze"];
        
        mWalkClip.layer = 1;
        mIdleClip.layer = 2;
        mSolidClip.layer = 3;
        mSneezeClip.layer = 3;
        
        mWalkClip.wrapMode = WrapMode.Loop;
        mIdleClip.wrapMode = WrapMode.Loop;
        mSolidClip.wrapMode = WrapMode.ClampForever;
        mSneezeClip.wrapMode = WrapMode.Once;

        // Sleep and wake are looked up by name each time and set up only if the costume has them.
        if (mClip["sleep"]) {
            mClip["sleep"].layer = 4;
            mClip["sleep"].wrapMode = WrapMode.Loop;
        }
        if (mClip["wake"]) {
            mClip["wake"].layer = 4;
            mClip["wake"].wrapMode = WrapMode.Once;
        }
        

        mClip.Stop();
        mWalkClip.enabled = true;
        mIdleClip.enabled = true;

        ReloadRenderQueue();
    }

    /// <summary>
    /// Plays the one-shot sneeze on layer 3 over walk and idle; it needs a loaded clip set.
    /// </summary>
    public void Sneeze() {
        mClip.Play("sneeze");
        sound.Play(sneezeSound);
    }
    
    /// <summary>
    /// The leader (index 0) gets 3500; follower n gets 3500 - 10 - ((n + 1) % 100). For example
    /// index 1 gives 3488 and index 5 gives 3484, so later followers sort earlier, and the pattern
    /// repeats every 100 indices.
    /// </summary>
    private void ReloadRenderQueue() {
        int renderQueue = 3500;
        if (mIndex > 0) {
            renderQueue = 3500 - 10 - ((mIndex + 1) % 100);
        }
        mRenderQueue = renderQueue;

        if (costume != null) {
            costume.SetRenderQueue(renderQueue);    
        }
    }

    public void ReloadQueueIndex(int index) {
        this.mIndex = index;
        ReloadRenderQueue();
    }

    /// <summary>
    /// Clears input-driven commands; the state machine itself is left as it is.
    /// </summary>
    public override void StopAllActions() {
        cockpit.direction = Vector3.zero;
        cockpit.action = Agent.ACTION_IDLE;
        cockpit.message = Agent.MESSAGE_NORMAL;
        
        callbackEffect.Stop();
    }
    
    #endregion

    /// <summary>
    /// Maps pad input to cockpit for the leader. A jump press becomes cockpit.message
    /// MESSAGE_JUMP, with the deadline Time.time+0.1 stored in point.z. This buffers the press,
    /// so a press made just before landing still jumps.
    /// </summary>
    private void UpdatePilot(float deltaTime) {
        // Input is ignored while the world is paused or while GamePad.level is above zero.
        if (World.current.IsPausing()) {
            return;
        }
        if (GamePad.level > 0) {
            return;
        }
        // Calling back is active only while a callback button is held and the world allows it; the
        // wand shows the effect if the character has one, otherwise the particle effect does.
        if ((GamePad.GetButton(GamePad.BUTTON_CALLBACK, cockpit.gamePadIndex)
            || GamePad.GetButton(GamePad.BUTTON_ALT_CALLBACK, cockpit.gamePadIndex))
            && World.current.mIsCallingback) {
            // On the first frame of a callback while idling, the current log is closed so the
            // moment of the call starts a fresh log.
            if (!mIsCallingBack && mState == STATE_IDLING && mJournal) {
                ForceNewLog();
            }
            mIsCallingBack = true;
            if (mHasMagicWand) {
                if (callbackEffect.isPlaying) {
                    callbackEffect.Stop();    
                }
                magicWand.StartCasting();
            } else {
                if (!callbackEffect.isPlaying) {
                    callbackEffect.Play();    
                }
            }
        } else {
            mIsCallingBack = false;
            if (callbackEffect.isPlaying) {
                callbackEffect.Stop();    
            }
            if (mHasMagicWand) {
                magicWand.StopCasting();
            }
        }


        var x = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
        var y = GamePad.GetAxis(GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);
        // With no horizontal input, outside magnet clinging, a synthetic direction keeps pushing
        // until the body passes the target. With target 5 and direction +1, a body at x 3 gets x =
        // +1 until x exceeds 5, then 0. Any real input or magnet state cancels it.
        if (mKeepJumpingDirection != 0) {
            if (x == 0 && mState != STATE_MAGNETIZED && mState != STATE_MAGNETIZED_WALKING) {
                float bx = body.position.x;
                if (mKeepJumpingDirection < 0 && mKeepJumpingDirectionTarget <= bx) {
                    x = -1;
                } else if (mKeepJumpingDirection > 0 && bx <= mKeepJumpingDirectionTarget) {
                    x = +1;
                } else {
                    x = 0;
                }
            } else {
                ResetKeepJumpingDirection();
            }
        }
        
        // Horizontal direction is reduced to -1, 0 or +1, while vertical stays analog because
        // magnet drops compare it with 0.2 and 0.5.
        cockpit.direction.x = x == 0 ? 0 : x < 0 ? -1 : +1;
        cockpit.direction.y = y;

        // Facing changes only when there is input, so releasing the stick keeps the last facing.
        if (x < 0) { 
            cockpit.face = Agent.FACE_LEFT;
        } else if (x > 0) {
            cockpit.face = Agent.FACE_RIGHT;
        }
        if (x != 0) {
            cockpit.action = Agent.ACTION_WALK;
        } else {
            cockpit.action = Agent.ACTION_IDLE;
        }

        // The press becomes a message that UpdateMovement consumes; the deadline in point.z lets a
        // press up to 0.1 s early still jump.
        if (GamePad.GetButtonDown(GamePad.BUTTON_JUMP, cockpit.gamePadIndex)) {
            cockpit.message = MESSAGE_JUMP;
            cockpit.point = new Vector3(0, 0, Time.time + 0.1f);
        }

        // The action button presses the world's current button trigger, if any, after the spawn
        // cooldown.
        if (GamePad.GetButtonDown(GamePad.BUTTON_ACTION, cockpit.gamePadIndex) && Time.time > mActionCooldown) {
            ButtonTrigger buttonTrigger = World.current.buttonTrigger;
            if (buttonTrigger != null) {
                buttonTrigger.PressButton();
            }
        }
    }
    #region Follower
    /// <summary>
    /// Turns a follower into the recording leader on layer 10. If it was replaying, the timeline's
    /// skip index and time are set so followers jump over logs recorded before the switch once they
    /// reach this time; new logs then link after the timeline's last log.
    /// </summary>
    public void BecomeLeader() {
        gameObject.layer = 10;
        if (mLog != null) {
            if (mTimeline.LastLog != null) {
                mTimeline.skipIndex = mTimeline.LastLog.index;    
            }
            mTimeline.skipTime = mLogTime;
        }
        mIndex = 0;
        mFollower = false;
        mJournal = true;
        mLastLog = mTimeline.LastLog;
        mLog = null;
        mStompCounter = 0;
    }

    /// <summary>
    /// Turns the character into a replaying follower on layer 11 at the given timeline time. mLog
    /// is cleared so the next replay looks up the log for that time, and the jump state lets the
    /// generic replay set up fresh.
    /// </summary>
    public void BecomeFollower(float time) {
        gameObject.layer = 11;
        callbackEffect.Stop();
        mFollower = true;
        mJournal = false;
        mLogTime = time;
        mLog = null;
        mState = STATE_JUMPING;
    }

    /// <summary>
    /// Vertical displacement after t seconds, starting at speed uy, under gravity capped at
    /// maxFallSpeed. dt is when the cap is reached; before that the parabola applies, after it the
    /// speed stays constant. With uy 0, gravity -10 and cap -30: t 1 gives -5; t 4 gives -45 for
    /// the first 3 s plus -30, so -75.
    /// </summary>
    public float CalculateFallingDistance(float uy, float t) {
        float at = maxFallSpeed;
        float dt = (at - uy) / gravity;
        if (t <= dt) {
            return uy * t + (gravity * t * t / 2);
        }
            
        float height = uy * dt + (at - uy) * dt / 2;
        height += (t - dt) * at;
        return height;
    }

    /// <summary>
    /// Inverse of CalculateFallingDistance for a downward (negative) distance. The first estimate
    /// sqrt(2 * distance / gravity) treats the fall as starting from rest, and each caller here
    /// passes uy 0. Distance -5 with gravity -10 gives 1 s; past the cap the remainder is covered
    /// at maxFallSpeed.
    /// </summary>
    private float CalculateFallingTime(float uy, float distance) {
        float t = Mathf.Sqrt(2 * distance / gravity);
        float at = maxFallSpeed;
        float dt = (at - uy) / gravity;
        if (t <= dt) {
            return t;
        }

        float height = uy * dt + (at - uy) * dt / 2;
        float rest = distance - height;
        return dt + rest / at;
    }
 
    /// <summary>
    /// Predicts where a log puts the character at a given time, used for the debug path and as the
    /// fly-back target. Jump and fall logs rebuild the arc from log.data.y as launch speed, then
    /// add the gap between the log's end point and the ideal arc end, scaled by progress, so the
    /// curve lands on the end point. Other actions use log.GetPoint.
    /// </summary>
    private Vector3 GetLogPoint(FargoLog log, float time) {
        if (log == null) {
            return center.position;
        }
        
        if (log.action == LOG_JUMP ||
            log.action == LOG_JUMP_BACK ||
            log.action == LOG_JUMP_TO_POINT ||
            log.action == LOG_JUMP_BACK_TO_POINT ||
            log.action == LOG_FALL) {
            var startTime = log.startTime;
            var deltaTime = log.deltaTime;
            var t = 0.0f;
            var dt = time - startTime;
            // Elapsed time is clamped to the log's span; a zero-length log counts as not started
            // (t 0) or finished (t 1) by comparing the time with its start.
            if (dt <= 0) {
                dt = 0;
            }
            if (dt >= deltaTime) {
                dt = deltaTime;
            }
            if (deltaTime > 0) {
                t = Mathf.Clamp01(dt / deltaTime);
            } else if (time <= startTime) {
                t = 0;
            } else {
                t = 1;
            }

            var refStartPoint = log.startPoint;
            var refEndPoint = log.endPoint;
            var point = Vector3.zero;
            
            var uy = log.data.y;
            point.x = Mathf.Lerp(refStartPoint.x, refEndPoint.x, t);
            point.y = refStartPoint.y + CalculateFallingDistance(uy, dt);
            
            var NoPlatformEndPoint = Vector3.zero;
            NoPlatformEndPoint.x = refEndPoint.x;
            NoPlatformEndPoint.y = refStartPoint.y + CalculateFallingDistance(uy, deltaTime);
            var deltaPoint = log.GetEndPoint() - NoPlatformEndPoint;
        
            return point + deltaPoint * t;
        }
        return log.GetPoint(time);
    }
    #endregion

    #region Motor
    internal LayerMask collisionMask {
        get {
            return motor.collisionMask;
        }
    }

    /// <summary>
    /// Only the direction is cleared; the stale target stays but is ignored while the direction is
    /// 0.
    /// </summary>
    private void ResetKeepJumpingDirection() {
        if (mKeepJumpingDirection != 0) {
            mKeepJumpingDirection = 0;
        }
    }

    /// <summary>
    /// Fly-back keeps two positions. mFlyBackPoint is the virtual replay position, advanced by
    /// running normal replay from it, and mFlyBackActualPoint chases it at three times runSpeed.
    /// With runSpeed 6 and a 0.02 s frame that is 0.36 units per frame. Once the gap is within one
    /// step it snaps and fly-back ends.
    /// </summary>
    private void UpdateFollowerMovement(float dt) {
        if (mFlyBackTimer > 0.0f) {
            if (!mIsFlyingBack) {
                mIsFlyingBack = true;
                mFlyBackActualPoint = center.position;
                mFlyBackPoint = GetLogPoint(mLog, mLogTime);
            }
            // The body is moved to the virtual point only so replay can advance from there;
            // center.position is read back straight after, then the body is placed at the chasing
            // position.
            SetCenter(mFlyBackPoint);
            UpdateFollowerLogMovement(dt);
            mFlyBackPoint = center.position;
        
            var target = mFlyBackPoint;
            var position = mFlyBackActualPoint;
            var offset = target - position;

            var speed = runSpeed * 3.0f;
            var dist = speed * dt;

            var d = offset.magnitude;
            if (d > dist) {
                var normal = offset.normalized;
                position += normal * dist;

                mFlyBackActualPoint = position;
                cockpit.UpdateDirection(offset.x);
                // While flying, the body tilts so its up axis points along the flight direction.
                body.rotation = FromToRotation(Vector3.up, normal);
                
                SetCenter(position);
            } else {
                position = target;
                mFlyBackTimer = 0;
                mIsFlyingBack = false;
                SetCenter(position);
            }
        } else {
            UpdateFollowerLogMovement(dt);
        }
    }
    
    /// <summary>
    /// Replays the leader's log at mLogTime. The steps run in order: scripted jumps, finding or
    /// advancing the log, stomps, vector floors, the walk end, jump-to-point states, magnet drops
    /// and attachment, then generic interpolation with end correction. Most branches return early,
    /// so their order decides which one wins.
    /// </summary>
    private void UpdateFollowerLogMovement(float dt) {
        var _center = center.position;

        // A scripted jump sent to a follower is played directly. The arc picks apex = max(rise,
        // height) and uy = sqrt(-2 * g * apex), then adds rise time -uy / g and fall time from the
        // apex to the target, and sets ux = dx / total. For dx 4, dy 0, height 2.5 and g -10: uy
        // 7.07, 0.707 s up and 0.707 s down, so ux is about 2.83.
        if (cockpit.message == MESSAGE_JUMP_TO_TARGET || cockpit.message == MESSAGE_JUMP_BACK_TO_TARGET) {
            var height = cockpit.point.z;
            // cockpit.point.z carries the requested jump height; 0 falls back to jumpHeight.
            if (height == 0) {
                height = jumpHeight;
            }
            var d = cockpit.point - body.position;
            d.z = 0;
            var factY = d.y;
            var factX = d.x;
            var apex = Mathf.Max(factY, height);
            var uy = CalculateJumpVelocity(apex);

            var tj = -uy / gravity;

            var startHeight = apex - factY;
            if (startHeight < 0) startHeight = 0;
            var tf = CalculateFallingTime(0, -startHeight);

            var totalTime = tj + tf;
            var ux = factX / totalTime;
            velocity = new Vector3(ux, uy);
            mTimer = 0;
            mTotalTime = totalTime;
            Move(Vector3.right, velocity.x * dt);
            UpdateGravity(dt);

            // A target of ±1000 is far enough that the push never runs out by reaching it; it ends
            // when UpdateCurrentPlatform resets it on touching a platform, or on new input.
            if (factX < 0) {
                mKeepJumpingDirection = -1;
                mKeepJumpingDirectionTarget = -1000;
            } else if (factX > 0) {
                mKeepJumpingDirection = +1;
                mKeepJumpingDirectionTarget = +1000;
            } else {
                ResetKeepJumpingDirection();
            }

            sound.Play(jumpSound);
            if (cockpit.message == MESSAGE_JUMP_TO_TARGET) {
                mState = STATE_JUMPING_TO_POINT;
                
                if (rollOnJump) {
                    Roll();
                }
            } else if (cockpit.message == MESSAGE_JUMP_BACK_TO_TARGET) {
                mState = STATE_JUMPING_BACK_TO_POINT;
            }
            cockpit.message = Agent.MESSAGE_NORMAL;
        }
        
        // Platform carry accumulates from the start of the current log and is added to walk and
        // idle interpolation so a follower stays on a moving platform.
        mLogPlatformMovement += mPlatformMovement;

        // find log
        if (mLog == null) {
            // A negative log time means this follower has not reached the start of the recording
            // yet, so it only falls under gravity.
            if (mLogTime < 0) {
                UpdateGravity(dt);
                return;
            }
            mLog = mTimeline.FindLog(mLogTime, 0);
            if (mLog == null) {
                UpdateGravity(dt);
                return;
            }
            // Each new log is measured from wherever the follower is now, so any offset from the
            // leader's path is kept rather than corrected by a jump.
            mLogStartPoint = _center;
            mLogPlatformMovement = Vector3.zero;
        } else if (mLog.next != null) {
            // Only one log is stepped per frame for normal progress; the while loop below can skip
            // several at once.
            if (mLog.next.startTime <= mLogTime) {
                mLog = mLog.next;
                mLogStartPoint = _center;
                mLogPlatformMovement = Vector3.zero;
            }
            // Logs up to the timeline's skip index are jumped over once this follower reaches the
            // skip time set by BecomeLeader.
            while (mLog.next != null && 
                    (mLog.index <= mTimeline.skipIndex
                    && mTimeline.skipTime <= mLogTime)) {
                mLog = mLog.next;
                mLogStartPoint = _center;
                mLogPlatformMovement = Vector3.zero;
            }
        }
        
        // Draws the predicted path for the next 0.2 s in 0.02 s steps.
        if (debug) {
            var end = _center;
            var start = _center;
            for (var time = mLogTime; time < mLogTime + 0.2f; time += 0.02f) {
                var log1 = mTimeline.FindLog(time, 0);
                end = GetLogPoint(log1, time);
                Debug.DrawLine(start, end, Color.blue);
                start = end;
            }
        }


        // A stomp is replayed only if the monster is still active and at about the squared
        // distance logged in data.z, within 4 of it, and the smash timer allows it. The log is
        // passed straight away and gravity applies.
        if (mLog.action == LOG_SMASH_MONSTER) {
            var agent = mLog.agent;
            if (agent != null && SMMTools.GetActive(agent.gameObject)) {
                var d = (agent.body.position - body.position).sqrMagnitude;
                if (Mathf.Abs(d - mLog.data.z) < 4.0f && mSmashTimer < Time.time) {
                    mSmashTimer = Time.time + SMASH_DELAY;
                    agent.OnSmash(this);
                }
            }
            
            mLog = mLog.next;
            UpdateGravity(dt);
            return;
        }
        // A vector floor may take over replay completely; if it does, only the walk or idle state
        // is mirrored.
        if (mLog.endVectorFloor != null && mLog.endVectorFloor.TryApplyFargoLogToFollower(this, motor, mLog, mLogTime)) {
            if (mLog.action == LOG_WALK) {
                mState = STATE_WALKING;
            } else if (mLog.action == LOG_IDLE) {
                mState = STATE_IDLING;
            }
            return;
        }
        // Near the end of a walk log (within sqrt 2, about 1.41 units) the follower walks straight
        // at the end x through the motor, capped at runSpeed * dt, instead of lerping, so
        // collisions still apply.
        if (mLog.action == LOG_WALK && 
                (mLog.endVectorFloor == null ||
                motor.CurrentPlatform != null)) {
            mState = STATE_WALKING;
            
            var lastPoint = mLog.GetEndPoint();
            var direction = lastPoint - _center;
            var sqrt = direction.sqrMagnitude;
            if (sqrt <= 2.0f) {
                if (_center.x < lastPoint.x) {
                    cockpit.direction = Vector3.right;
                    cockpit.face = Agent.FACE_RIGHT;
                    Move(Vector3.right, Mathf.Min(lastPoint.x - center.position.x, runSpeed * dt));
                } else if (_center.x > lastPoint.x) {
                    cockpit.direction = Vector3.left;
                    cockpit.face = Agent.FACE_LEFT;
                    Move(Vector3.left, Mathf.Min(center.position.x - lastPoint.x, runSpeed * dt));
                }
                UpdateGravity(dt);
                return;
            }
        }
        // A jump-to-point continues on its stored velocity until the log action changes; hitting a
        // wall zeroes horizontal speed for the rest of the arc.
        if (mState == STATE_JUMPING_TO_POINT) {
            if (mLog.action != LOG_JUMP_TO_POINT) {
                mState = STATE_WALKING;
            } else {
                mTimer += dt;
                cockpit.face = mLog.face;
                Move(Vector3.right, velocity.x * dt);
                
                var vel = velocity;
                if (vel.x < 0 && motor.CollidedLeft) {
                    vel.x = 0;
                }
                if (vel.x > 0 && motor.CollidedRight) {
                    vel.x = 0;
                }
                velocity = vel;
                UpdateGravity(dt);
                return;
            }
        }
        if (mState == STATE_JUMPING_BACK_TO_POINT) {
            if (mLog.action != LOG_JUMP_BACK_TO_POINT) {
                mState = STATE_WALKING;
            } else {
                mTimer += dt;
                Move(Vector3.right, velocity.x * dt);
                
                var vel = velocity;
                if (vel.x < 0 && motor.CollidedLeft) {
                    vel.x = 0;
                }
                if (vel.x > 0 && motor.CollidedRight) {
                    vel.x = 0;
                }
                velocity = vel;
                UpdateGravity(dt);
                return;
            }
        }
        // Decodes the direction code the leader wrote in UpdateDropMagnet: data.y 2 is the
        // jump-off, (-1, 1) and (1, 1) are up-left and up-right, (-1, 0) and (1, 0) are sideways
        // with the allowed apex in z, then up, down and zero. Each branch mirrors what the leader
        // did for that input.
        if (mLog.action == LOG_MAGNET_DROP) {
            if (mState == STATE_MAGNETIZED || mState == STATE_MAGNETIZING || mState == STATE_MAGNETIZED_WALKING) {
                if (mLog.data.y > 1.5f) {
                    cockpit.direction = Vector3.zero;
                    velocity = Vector3.zero;
                    ResetKeepJumpingDirection();
                    
                    velocity = new Vector3(0, CalculateJumpToHeightVelocity(mLog.data.z));
                    mState = STATE_JUMPING;
                    
                    StartCoroutineIfActive(DropMagnet());
                } else if (mLog.data.y > 0.5f && mLog.data.x < -0.5f) {
                    velocity = Vector3.zero;
                    ResetKeepJumpingDirection();

                    mState = STATE_IDLING;
                    StartCoroutineIfActive(DropMagnet());
                } else if (mLog.data.y > 0.5f && mLog.data.x > 0.5f) {
                    velocity = Vector3.zero;
                    ResetKeepJumpingDirection();

                    mState = STATE_IDLING;
                    StartCoroutineIfActive(DropMagnet());
                } else if (mLog.data.x < -0.5f) {
                    velocity = Vector3.zero;
                    ResetKeepJumpingDirection();

                    mState = STATE_IDLING;
                    StartCoroutineIfActive(DropMagnet());
                    
                    AllowJumpToHeight(mLog.data.z, 0.2f);
                } else if (mLog.data.x > 0.5f) {
                    velocity = Vector3.zero;
                    ResetKeepJumpingDirection();

                    mState = STATE_IDLING;
                    StartCoroutineIfActive(DropMagnet());
                    
                    AllowJumpToHeight(mLog.data.z, 0.2f);
                } else if (mLog.data.y > 0.5f) {
                    velocity = Vector3.zero;
                    ResetKeepJumpingDirection();

                    velocity = new Vector3(0, mInitialJumpVelocity);
                    mState = STATE_IDLING;
                    StartCoroutineIfActive(DropMagnet());
                    
                } else if (mLog.data.y < -0.5f) {
                    velocity = Vector3.zero;
                    ResetKeepJumpingDirection();
                    
                    mState = STATE_IDLING;
                    StartCoroutineIfActive(DropMagnet());
                } else {
                    ResetKeepJumpingDirection();
                    mState = STATE_IDLING;
                    StartCoroutineIfActive(DropMagnet());
                }
                return;
            }
        }
        // Leader jump-to-point logs hold the target x and y and, in z, the absolute apex y, so the
        // height is taken relative to this follower's own body; the arc math matches the
        // scripted-jump block above.
        if (mLog.action == LOG_JUMP_TO_POINT) {
            var height = mLog.data.z - body.position.y;
            var d = mLog.data - body.position;
            d.z = 0;
            var factY = d.y;
            var factX = d.x;
            var apex = Mathf.Max(factY, height);
            var uy = CalculateJumpVelocity(apex);

            var tj = -uy / gravity;

            var startHeight = apex - factY;
            if (startHeight < 0) startHeight = 0;
            var tf = CalculateFallingTime(0, -startHeight);

            var totalTime = tj + tf;
            var ux = factX / totalTime;
            velocity = new Vector3(ux, uy);
            mTimer = 0;
            mTotalTime = totalTime;
            
            Move(Vector3.right, velocity.x * dt);
            UpdateGravity(dt);
            
            mState = STATE_JUMPING_TO_POINT;
            if (rollOnJump) {
                Roll();
            }
            return;
        }
        if (mLog.action == LOG_JUMP_BACK_TO_POINT) {
            var height = mLog.data.z - body.position.y;
            var d = mLog.data - body.position;
            d.z = 0;
            var factY = d.y;
            var factX = d.x;
            var apex = Mathf.Max(factY, height);
            var uy = CalculateJumpVelocity(apex);

            var tj = -uy / gravity;

            var startHeight = apex - factY;
            if (startHeight < 0) startHeight = 0;
            var tf = CalculateFallingTime(0, -startHeight);

            var totalTime = tj + tf;
            var ux = factX / totalTime;
            velocity = new Vector3(ux, uy);
            mTimer = 0;
            mTotalTime = totalTime;
            
            Move(Vector3.right, velocity.x * dt);
            UpdateGravity(dt);
        
            mState = STATE_JUMPING_BACK_TO_POINT;
            return;
        }
        // During a magnet fall the body eases upright around a fixed center, then the code below
        // does the positional interpolation.
        if (mLog.action == LOG_MAGNET_FALL) {
            mHasUpdateRotation = true;
            body.rotation = Quaternion.Lerp(body.rotation, Quaternion.identity, 5.0f * dt);
            SetCenter(_center);
        }
        // For a magnet log a change of key in data.z means a new attachment and restarts the 0.6 s
        // pull; for a magnet-walk log data.z holds the facing instead.
        if (mLog.action == LOG_MAGNET ||
                mLog.action == LOG_MAGNET_WALK) {
            if (mLog.action == LOG_MAGNET_WALK) {
                cockpit.face = mLog.face;
            } else if (mMagnetKey != mLog.data.z) {
                mState = STATE_MAGNETIZING;
                mMagnetKey = mLog.data.z;
                mTimer = 0.0f;
                mTotalTime = 0.6f;
            }
            
            mMagnetPoint = mLog.data;
            mMagnetPoint.z = 0;
            mMagnetRadius = mMagnetPoint.magnitude;
            mMagnetRotation = FromToRotation(Vector3.up, mMagnetPoint);
            
            // Each frame lerps from the current center toward the attach point by the growing
            // fraction p, so the pull converges and is exact at p 1.
            if (mState == STATE_MAGNETIZING) {
                mTimer += dt;
                var p = Mathf.Clamp01(mTimer / mTotalTime);
                SetCenter(Vector3.Lerp(_center, mLog.endPlatform.position + mMagnetPoint, p));

                if (SMMTools.GetActive(mLog.endPlatform.gameObject)) {
                    mHasUpdateRotation = true;
                    var old = center.position;
                    body.rotation = Quaternion.Lerp(body.rotation, mMagnetRotation, p);
                    SetCenter(old);
                }

                // After the pull completes the follower counts as clinging and gets its collider
                // back.
                if (p >= 1.0f) {
                    mTimer = 0;
                    mState = STATE_MAGNETIZED;
                    RestoreBodyCollider();
                }
            } else if (mState == STATE_MAGNETIZED || mState == STATE_MAGNETIZED_WALKING) {
                if (SMMTools.GetActive(mLog.endPlatform.gameObject)) {
                    mHasUpdateRotation = true;
                    if (mMagnetRotation != body.rotation) {
                        var end = mMagnetPoint;
                        body.rotation = Quaternion.RotateTowards(body.rotation, 
                            mMagnetRotation, 
                            GetMagnetWalkSpeed(mMagnetRadius - motor.radius) * dt);
                        mMagnetPoint = body.rotation * Vector3.up * mMagnetRadius;
                        SetCenter(mLog.endPlatform.position + mMagnetPoint);
                        if ((mMagnetPoint - end).sqrMagnitude > 0.01f) {
                            mMagnetStartWalkPoint = mMagnetPoint;
                            mState = STATE_MAGNETIZED_WALKING;    
                        } else {
                            mState = STATE_MAGNETIZED;    
                        }
                    } else {
                        SetCenter(mLog.endPlatform.position + mMagnetPoint);
                        mState = STATE_MAGNETIZED;
                    }
                } else {
                    SetCenter(mLog.endPlatform.position + mMagnetPoint);
                    mState = STATE_MAGNETIZED;
                }
                RestoreBodyCollider();
            }
            return;
        }

        // Generic replay: t is the fraction of the log's span covered at mLogTime, clamped to 0..1
        // like in GetLogPoint.
        var log = mLog;
        var startTime = log.startTime;
        var deltaTime = log.deltaTime;
        var t = 0.0f;
        var dt1 = mLogTime - startTime;
        if (dt1 <= 0) {
            dt1 = 0;
        }
        if (dt1 >= deltaTime) {
            dt1 = deltaTime;
        }
        if (deltaTime > 0) {
            t = Mathf.Clamp01(dt1 / deltaTime);
        } else if (mLogTime <= startTime) {
            t = 0;
        } else {
            t = 1;
        }

        var refStartPoint = mLogStartPoint;
        // The log's recorded displacement is applied from this follower's own start point, so it
        // reproduces the leader's motion relative to where it began.
        var refEndPoint = mLog.endPoint - mLog.startPoint + mLogStartPoint;
        Vector3 point;
        Vector3 refPreEndPoint;
        
        var logEndPoint = mLog.GetEndPoint();
        // On entering a jump, the launch speed is the normal one, or higher if data.z holds an
        // apex to reach. velocity.y is set to launch + g * (dt1 - dt) so that UpdateNonGravity,
        // which adds g * dt, leaves it at the speed for the current moment of the arc.
        if (mLog.action == LOG_JUMP || mLog.action == LOG_JUMP_BACK) {
            if (mState != STATE_JUMPING) {
                mState = STATE_JUMPING;
                mFollowerJumpVelocity = mInitialJumpVelocity;
                if (mLog.data.z != 0.0f) {
                    mFollowerJumpVelocity = Mathf.Max(mFollowerJumpVelocity, CalculateJumpToHeightVelocity(mLog.data.z));
                }

                if (mLog.action == LOG_JUMP && rollOnJump) {
                    Roll();
                }
                var vel = velocity;
                vel.y = mFollowerJumpVelocity + gravity * (dt1 - dt);
                vel.y = ClampVelocityY(vel.y);
                velocity = vel;
            }
    
            var uy = mFollowerJumpVelocity;
            point.x = Mathf.Lerp(refStartPoint.x, refEndPoint.x, t);
            point.y = refStartPoint.y + CalculateFallingDistance(uy, dt1);
            point.z = 0.0f;
            
            // a no-platform point for relative point.y
            refPreEndPoint.x = refEndPoint.x;
            refPreEndPoint.y = refStartPoint.y + CalculateFallingDistance(uy, deltaTime);
            refPreEndPoint.z = 0.0f;

            // Jump-back keeps its facing instead of turning toward the end point.
            if (mLog.action != LOG_JUMP_BACK) {
                cockpit.UpdateDirection(logEndPoint.x - _center.x);
            }
            cockpit.face = mLog.face;
            UpdateNonGravity(dt);

            var relLogDirection = refPreEndPoint.x - point.x;
            // When data.x is 1 the keep-direction target is set to the ideal arc end, with a
            // 0.05-unit dead zone around it.
            if (mLog.data.x == 1) {
                mKeepJumpingDirectionTarget = refPreEndPoint.x;
                if (relLogDirection < -0.05f) {
                    mKeepJumpingDirection = -1;
                } else if (relLogDirection > 0.05f) {
                    mKeepJumpingDirection = +1;
                } else {
                    ResetKeepJumpingDirection();
                }
            } else {
                ResetKeepJumpingDirection();
            }
        } else if (mLog.action == LOG_WALK || mLog.action == LOG_IDLE) {
            refStartPoint += mLogPlatformMovement;
            refEndPoint += mLogPlatformMovement;
            refPreEndPoint = refEndPoint;
            
            var direction = logEndPoint - _center;
            var distance = direction.magnitude;
            var delta = runSpeed * dt;
            if (distance <= delta) {
                point = logEndPoint;
                SetCenter(point);
                UpdateNonGravity(dt);
                
                mState = STATE_IDLING;
                ResetKeepJumpingDirection();
                return;
            } else if (distance <= 1.0f) {
                point = _center + direction.normalized * delta;
                SetCenter(point);
                cockpit.UpdateDirection(direction.x);
                UpdateNonGravity(dt);
                
                mState = STATE_WALKING;
                ResetKeepJumpingDirection();
                return;
            }

            mState = STATE_WALKING;
            point = Vector3.Lerp(refStartPoint, refEndPoint, t);
            cockpit.UpdateDirection(logEndPoint.x - refStartPoint.x);
            UpdateNonGravity(dt);
            ResetKeepJumpingDirection();
        } else if (mLog.action == LOG_FALL) {
            if (mState != STATE_FALLING) {
                mState = STATE_FALLING;
                velocity = Vector3.zero;
            }

            mState = STATE_FALLING;
            point.x = Mathf.Lerp(refStartPoint.x, refEndPoint.x, t);
            point.y = refStartPoint.y + CalculateFallingDistance(0, dt1);
            point.z = 0.0f;
            
            refPreEndPoint.x = refEndPoint.x;
            refPreEndPoint.y = refStartPoint.y + CalculateFallingDistance(0, deltaTime);
            refPreEndPoint.z = 0.0f;

            cockpit.UpdateDirection(logEndPoint.x - _center.x);
            cockpit.face = mLog.face;

            UpdateNonGravity(dt);
            ResetKeepJumpingDirection();
        } else if (mLog.action == LOG_MAGNET_FALL) {
            mState = STATE_MAGNETIZING;
            point = Vector3.Lerp(refStartPoint, refEndPoint, t);
            refPreEndPoint = refEndPoint;
            
            cockpit.UpdateDirection(logEndPoint.x - _center.x);
            UpdateNonGravity(dt);
            ResetKeepJumpingDirection();

        } else {
            refStartPoint += mLogPlatformMovement;
            refEndPoint += mLogPlatformMovement;
            refPreEndPoint = refEndPoint;
            
            mState = STATE_IDLING;
            point = Vector3.Lerp(refStartPoint, refEndPoint, t);

            cockpit.UpdateDirection(logEndPoint.x - _center.x);
            
            UpdateNonGravity(dt);
            ResetKeepJumpingDirection();
        }

        if (debug) {
            DebugDrawPoint(logEndPoint, Color.red); 
        }

        // Adjust the position
        if (t < 1.0f) {
            var offset = logEndPoint - refPreEndPoint;
            point += offset * t;
            if (mLog.action != LOG_JUMP && 
                mLog.action != LOG_JUMP_BACK && 
                mLog.action != LOG_FALL) {
                point.y = Mathf.Lerp(point.y, logEndPoint.y, t);
            }
        } else {
            point = logEndPoint;    
        }
        
        // A jump of more than 1 unit in one frame, outside jumps, starts a fly-back lasting
        // distance / (3 * runSpeed). A 3-unit gap at runSpeed 6 takes 1/6 s. If fly-back is
        // already running the center just eases toward the end point.
        var jumpOffset = point - _center;
        if (jumpOffset.sqrMagnitude > 1.0f && 
            mLog.action != LOG_JUMP && 
            mLog.action != LOG_JUMP_BACK) {
            if (mFlyBackTimer <= 0) {
                FlyBack(jumpOffset.magnitude / runSpeed / 3.0f);
            } else {
                SetCenter(Vector3.Lerp(_center, logEndPoint, 20 * dt));
            }
        } else {
            // A NaN y, possible from the falling-time square root, would corrupt the transform, so
            // that frame's move is skipped.
            if (!float.IsNaN(point.y) ) {
                SetCenter(point);
            }
        }
    }

    /// <summary>
    /// Unity refuses to start a coroutine on an inactive object, so this returns null instead of
    /// starting one.
    /// </summary>
    private Coroutine StartCoroutineIfActive(System.Collections.IEnumerator enumerator) {
        if (!SMMTools.GetActive(gameObject)) {
            return null;
        }
        return StartCoroutine(enumerator);
    }

    /// <summary>
    /// Checks each frame whether the player detaches from the magnet. Each exit puts the body in a
    /// new state, starts the upright-rotation coroutine and logs LOG_MAGNET_DROP with a direction
    /// code that follower replay decodes. A missing or inactive magnet drops with code zero.
    /// </summary>
    private void UpdateDropMagnet(float dt) {
        if (mMagnet == null || !SMMTools.GetActive(mMagnet.gameObject)) {
            velocity = Vector3.zero;
            mState = STATE_IDLING;
            
            StartCoroutineIfActive(DropMagnet());
            if (mJournal) {
                AddLog(LOG_MAGNET_DROP, Vector3.zero);
            }
            return;
        }

        // The up and down releases stay locked until vertical input has been near neutral once, so
        // a stick still held from approaching the magnet does not detach at once.
        if (!mHasReleaseDropMagnet && Mathf.Abs(cockpit.direction.y) < 0.2f) {
            mHasReleaseDropMagnet = true;
        }
        
        // Control magnet jumping
        if (cockpit.message == MESSAGE_JUMP && Time.time <= cockpit.point.z) {
            cockpit.message = Agent.MESSAGE_NORMAL;

            var apex = mMagnet.GetGroundLevel() + jumpHeight;
            DisableMagnetCollider(mMagnet, 0.25f);

            velocity = new Vector3(0, CalculateJumpToHeightVelocity(apex));
            mState = STATE_JUMPING;

            StartCoroutineIfActive(DropMagnet());

            sound.Play(jumpSound);
            if (rollOnJump) {
                Roll();
            }

            if (mJournal) {
                AddLog(LOG_MAGNET_DROP, new Vector3(0, 2, apex));
                mLog.endPlatform = mMagnet.body;
            }
            return;
        } else if (mMagnet.rounded) {
            if (mHasReleaseDropMagnet && cockpit.direction.y > 0.5f) {
                var apex = mMagnet.GetGroundLevel() + jumpHeight;
                DisableMagnetCollider(mMagnet, 0.25f);
                
                velocity = new Vector3(0, CalculateJumpToHeightVelocity(apex));
                mState = STATE_JUMPING;
                
                StartCoroutineIfActive(DropMagnet());
                if (mJournal) {
                    AddLog(LOG_MAGNET_DROP, new Vector3(0, 2, apex));
                    mLog.endPlatform = mMagnet.body;
                }
                return;
            }
        } else if (mKeepJumpingDirection == 0) {
            if (mHasReleaseDropMagnet && cockpit.direction.y > 0.5f) {
                velocity = new Vector3(0, mInitialJumpVelocity);
                DisableMagnetCollider(mMagnet, 0.3f);
                mState = STATE_IDLING;
                
                StartCoroutineIfActive(DropMagnet());
                if (mJournal) {
                    AddLog(LOG_MAGNET_DROP, Vector3.up);
                    mLog.endPlatform = mMagnet.body;
                }
                return;
            }
            // On the top side, pushing left or right steps off only when standing on a platform,
            // fully clinging or pulling in, or exactly above the center (x 0).
            if (mMagnetPoint.y > 0 && cockpit.direction.x < -0.5f) {
                if (mCurrentPlatform != null ||
                    mState == STATE_MAGNETIZED ||
                    mState == STATE_MAGNETIZING ||
                    mMagnetPoint.x == 0) { // (0, +) is balloon point
                    velocity = Vector3.zero;
                    mState = STATE_IDLING;
                    
                    StartCoroutineIfActive(DropMagnet());
                    if (mJournal) {
                        AddLog(LOG_MAGNET_DROP, Vector3.left + Vector3.up);
                        mLog.endPlatform = mMagnet.body;
                    }
                    return;
                }
            }
            if (mMagnetPoint.y > 0 && cockpit.direction.x > 0.5f) {
                if (mCurrentPlatform != null ||
                    mState == STATE_MAGNETIZED ||
                    mState == STATE_MAGNETIZING ||
                    mMagnetPoint.x == 0) { // (0, +) is balloon point
                    velocity = Vector3.zero;
                    mState = STATE_IDLING;
                    
                    StartCoroutineIfActive(DropMagnet());
                    if (mJournal) {
                        AddLog(LOG_MAGNET_DROP, Vector3.right + Vector3.up);
                        mLog.endPlatform = mMagnet.body;
                    }
                    return;
                }
            }
            // On the left or right face, pushing outward lets go and opens a 0.2 s window in which
            // a jump aims at the magnet's ground level plus jumpHeight; that apex is logged in z
            // so followers reopen the same window.
            if (mMagnetPoint.x < 0 && cockpit.direction.x < -0.5f) {
                velocity = Vector3.zero;
                DisableMagnetCollider(mMagnet, 0.3f);

                mState = STATE_IDLING;
                
                StartCoroutineIfActive(DropMagnet());
                AllowJumpToHeight(mMagnet.GetGroundLevel() + jumpHeight, 0.2f);

                if (mJournal) {
                    AddLog(LOG_MAGNET_DROP, Vector3.left);
                    mLog.data.z = mAllowJumpApex;
                    mLog.endPlatform = mMagnet.body;
                }
                return;
            }
            if (mMagnetPoint.x > 0 && cockpit.direction.x > 0.5f) {
                velocity = Vector3.zero;
                DisableMagnetCollider(mMagnet, 0.3f);

                mState = STATE_IDLING;

                StartCoroutineIfActive(DropMagnet());
                AllowJumpToHeight(mMagnet.GetGroundLevel() + jumpHeight, 0.2f);
                
                if (mJournal) {
                    AddLog(LOG_MAGNET_DROP, Vector3.right);
                    mLog.data.z = mAllowJumpApex;
                    mLog.endPlatform = mMagnet.body;
                }
                return;
            } 
        }

        // Pushing down lets go from any side.
        if (mHasReleaseDropMagnet && cockpit.direction.y < -0.5f) {
            velocity = Vector3.zero;
            DisableMagnetCollider(mMagnet, 0.3f);
            mState = STATE_IDLING;

            StartCoroutineIfActive(DropMagnet());
            if (mJournal) {
                AddLog(LOG_MAGNET_DROP, Vector3.down);
                mLog.endPlatform = mMagnet.body;
            }
            return; 
        }
    }

    /// <summary>
    /// Degrees per second for walking around a circle of the given radius. Full arc speed would be
    /// runSpeed / r radians, or 180 * runSpeed / (PI * r) degrees, so this walks at half runSpeed
    /// along the surface. runSpeed 6 and radius 1 give about 171.9 degrees per second.
    /// </summary>
    private float GetMagnetWalkSpeed(float radius) {
        return 90.0f * runSpeed / (Mathf.PI * radius);
    }

    /// <summary>
    /// Disables, for sec seconds, the collider of every world stone whose y is at or above half a
    /// unit below the magnet; with no magnet the threshold is -10.
    /// </summary>
    private void DisableMagnetCollider(Magnet magnet, float sec) {
        var stoneMinY = -10.0f;
        if (magnet != null) {
            stoneMinY = magnet.transform.position.y - 0.5f; 
        }
        for (var i = World.current.mStones.Count - 1; i >= 0; i--) {
            var stone = World.current.mStones[i];
            if (stone.body.position.y >= stoneMinY) {
                stone.DisableCollider(sec);
            }
        }
    }

    /// <summary>
    /// The leader's state machine, also run by followers that are not piloted. Pending messages are
    /// handled first, and each consumes itself by resetting the message. Then exactly one state
    /// handler moves the body and writes the matching log for this frame.
    /// </summary>
    private void UpdateMovement(float dt) {
        var _center = center.position;

        // Control jumping on the ground
        if (cockpit.message == MESSAGE_JUMP && Time.time <= cockpit.point.z && mState != STATE_MAGNETIZED && mState != STATE_MAGNETIZED_WALKING && mState != STATE_MAGNETIZING && mGroundTimer > 0) {
            cockpit.message = Agent.MESSAGE_NORMAL;

            sound.Play(jumpSound);
            if (rollOnJump) {
                Roll();
            }
            mState = STATE_JUMPING;

            mLastDirection = cockpit.direction.x;
            // Inside the window opened by AllowJumpToHeight the jump uses whichever is larger,
            // normal launch speed or the speed to reach the allowed apex, and logs that apex so
            // followers repeat it; the window is used up.
            if (Time.time < mAllowJumpTime && mAllowJumpApex != 0) {
                var vel = velocity;
                vel.y = Mathf.Max(mInitialJumpVelocity, CalculateJumpToHeightVelocity(mAllowJumpApex));
                velocity = vel;
                UpdateGravity(dt);

                Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
                if (mJournal) {
                    ForceNewLog();
                    AddLog(LOG_JUMP, new Vector3(0, velocity.y, mAllowJumpApex));
                }
                mAllowJumpTime = 0;
                mAllowJumpApex = 0;
            } else {
                var vel = velocity;
                vel.y = mInitialJumpVelocity;
                // On a vector floor in state 1 the jump is 10% stronger.
                if (motor.vectorFloor != null && motor.vectorState == 1) {
                    vel.y *= 1.1f;
                }
                velocity = vel;
                UpdateGravity(dt);
                
                Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
                if (mJournal) {
                    ForceNewLog();
                    AddLog(LOG_JUMP, new Vector3(0, velocity.y, 0));
                }
            }
            return;
        } else if (cockpit.message == MESSAGE_JUMP_TO_TARGET || cockpit.message == MESSAGE_JUMP_BACK_TO_TARGET) {
            var height = cockpit.point.z;
            if (height == 0) {
                height = jumpHeight;
            }
            var d = cockpit.point - body.position;
            d.z = 0;
            var factY = d.y;
            var factX = d.x;
            var apex = Mathf.Max(factY, height);
            var uy = CalculateJumpVelocity(apex);
            
            var tj = -uy / gravity;

            var startHeight = apex - factY;
            if (startHeight < 0) startHeight = 0;
            var tf = CalculateFallingTime(0, -startHeight);

            var totalTime = tj + tf;
            var ux = factX / totalTime;
            velocity = new Vector3(ux, uy);
            mTimer = 0;
            mTotalTime = totalTime;
                 
            Move(Vector3.right, velocity.x * dt);
            UpdateGravity(dt);

            if (cockpit.message == MESSAGE_JUMP_TO_TARGET) {
                sound.Play(jumpSound);
                if (rollOnJump) {
                    Roll();
                }
                mState = STATE_JUMPING_TO_POINT;
                if (mJournal) {
                    // An idle log is written before the jump so the takeoff point is recorded as
                    // its own entry; jump-back only closes the current log.
                    ForceIdleLog();
                    AddLog(LOG_JUMP_TO_POINT, new Vector3(cockpit.point.x, cockpit.point.y, body.position.y + height));
                }
            } else if (cockpit.message == MESSAGE_JUMP_BACK_TO_TARGET) {
                mState = STATE_JUMPING_BACK_TO_POINT;
                if (mJournal) {
                    ForceNewLog();
                    AddLog(LOG_JUMP_BACK_TO_POINT, new Vector3(cockpit.point.x, cockpit.point.y, body.position.y + height));
                }
            }
            cockpit.message = Agent.MESSAGE_NORMAL;
            return;
        } else if (cockpit.message == MESSAGE_JUMP_TO_HEIGHT) {
            cockpit.message = Agent.MESSAGE_NORMAL;

            mState = STATE_JUMPING;

            mLastDirection = cockpit.direction.x;
            var vel = velocity;
            vel.y = Mathf.Max(mInitialJumpVelocity, CalculateJumpToHeightVelocity(cockpit.point.y));
            velocity = vel;
            UpdateGravity(dt);
            
            if (rollOnJump) {
                Roll();
            }

            if (mJournal) {
                ForceIdleLog();
                AddLog(LOG_JUMP, new Vector3(0, velocity.y, cockpit.point.y));
            }
            return;
        } else {
            // The deferred attach from AttachToMagnet: the snap point is pushed out by the motor
            // radius so the body surface, not its center, touches the magnet. The pull then lasts
            // 0.6 s.
            if (cockpit.message == MSG_ATTACH_TO_MAGNET) {
                cockpit.message = Agent.MESSAGE_NORMAL;

                if (mMagnet != null) {
                    var stickPoint = mMagnet.GetSnapPoint(center.position, motor.collisionMask);

                    mMagnetPoint = stickPoint.normalized * (stickPoint.magnitude + motor.radius);
                    mMagnetRotation = FromToRotation(Vector3.up, mMagnetPoint);
                    mTotalTime = 0.6f;
                    mTimer = 0;
                    mState = STATE_MAGNETIZING;
                    
                    if (mJournal) {
                        AddLog(LOG_MAGNET, new Vector3(mMagnetPoint.x, mMagnetPoint.y, mMagnetKey));
                        mLog.endPlatform = mMagnet.body;
                        mLog.endPlatformPoint = center.position - mLog.endPlatform.position;
                    }
                }
            }
        }

        // Each state returns after one step; only idling and walking hand over to each other with
        // continue so the new state runs in the same frame, and an unknown state falls back to
        // idling.
        while (true) {
            if (mState == STATE_JUMPING) {
                // Collision flags from the horizontal and vertical moves are merged; landing goes
                // to walking or idling depending on input.
                var f = 0;
                Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
                f |= motor.CollisionFlag;
                UpdateGravity(dt);
                f |= motor.CollisionFlag;

                if (motor.CollidedBottom) {
                    if (cockpit.action == Agent.ACTION_WALK) {
                        mState = STATE_WALKING;
                        if (mJournal) {
                            AddLog(LOG_JUMP);
                        }
                        return;
                    } else {
                        mState = STATE_IDLING;
                        if (mJournal) {
                            AddLog(LOG_JUMP);
                        }
                        return;
                    }
                }
                // Bit 8 is the flag the walking state tests for ground; with it cleared, any other
                // contact in mid-air, such as a wall or ceiling, turns the jump into a fall and
                // starts a new log.
                f &= ~8;
                if (f > 0) {
                    mState = STATE_FALLING;
                    if (mJournal) {
                        AddLog(LOG_JUMP);
                        ForceNewLog();
                    }
                } else {
                    if (mJournal) {
                        // Reversing direction in mid-air starts a new log, because replay lerps x
                        // linearly within one log and could not reproduce a turn inside it.
                        if (mLastDirection != 0 && mLastDirection == -cockpit.direction.x) {
                            mLastDirection = cockpit.direction.x;
                            ForceNewLog();
                        } else if (mLastDirection == 0 && cockpit.direction.x != 0) {
                            mLastDirection = cockpit.direction.x;
                        }

                        AddLog(LOG_JUMP);
                    }
                }
                return;
            } else if (mState == STATE_JUMPING_TO_POINT) {
                mTimer += dt;
                if (velocity.x < 0) {
                    cockpit.face = Agent.FACE_LEFT;
                } else if (velocity.x > 0) {
                    cockpit.face = Agent.FACE_RIGHT;
                }
                
                var f = 0;
                Move(Vector3.right, velocity.x * dt);
                f |= motor.CollisionFlag;
                UpdateGravity(dt);
                f |= motor.CollisionFlag;

                if (motor.CollidedBottom) {
                    if (cockpit.action == Agent.ACTION_WALK) {
                        mState = STATE_WALKING;
                        if (mJournal) {
                            AddLog(LOG_JUMP_TO_POINT);
                        }
                        return;
                    } else {
                        mState = STATE_IDLING;
                        if (mJournal) {
                            AddLog(LOG_JUMP_TO_POINT);
                        }
                        return;
                    }
                }
                if (f > 0) {
                    mState = STATE_FALLING;
                    if (mJournal) {
                        AddLog(LOG_JUMP_TO_POINT);
                        ForceNewLog();
                    }
                } else {
                    if (mJournal) {
                        AddLog(LOG_JUMP_TO_POINT);
                    }
                }
                
                return;
            } else if (mState == STATE_JUMPING_BACK_TO_POINT) {
                mTimer += dt;

                var f = 0;
                Move(Vector3.right, velocity.x * dt);
                f |= motor.CollisionFlag;
                UpdateGravity(dt);
                f |= motor.CollisionFlag;
            
                if (motor.CollidedBottom) {
                    if (cockpit.action == Agent.ACTION_WALK) {
                        mState = STATE_WALKING;
                        if (mJournal) {
                            AddLog(LOG_JUMP_BACK_TO_POINT);
                        }
                    } else {
                        mState = STATE_IDLING;
                        if (mJournal) {
                            AddLog(LOG_JUMP_BACK_TO_POINT);
                        }
                    }
                    return;
                }
                if (f > 0) {
                    mState = STATE_FALLING;
                    if (mJournal) {
                        AddLog(LOG_JUMP_BACK_TO_POINT);
                        ForceNewLog();
                    }
                } else {
                    if (mJournal) {
                        AddLog(LOG_JUMP_BACK_TO_POINT);
                    }
                }
                
                return;
            } else if (mState == STATE_MAGNETIZING) {
                if (mMagnet != null) {
                    var p = Mathf.Clamp01(mTimer / mTotalTime);
                    var magnetPoint = mMagnet.body.position + mMagnetPoint;
                    if (mAllowMagnetFall && mTimer <= 0 && magnetPoint.y < _center.y && mMagnetPoint.y > 0 && !mMagnet.rounded) {
                        Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
                        UpdateGravity(dt);
                        
                        // Once within 1 unit vertically of the attach point, drifting more than
                        // sqrt 2 units from it cancels the attach.
                        if (magnetPoint.y + 1 >= center.position.y) {
                            var offsetFromCenter = center.position - magnetPoint;

                            if (offsetFromCenter.sqrMagnitude > 2.0f) {
                                mState = STATE_IDLING;
                                StartCoroutineIfActive(DropMagnet());
                                if (mJournal) {
                                    AddLog(LOG_MAGNET_DROP, Vector3.zero);
                                }
                                return;
                            }
                        }
                        
                        // On landing, slipping or resting on the magnet's upper rim without input
                        // holds still and advances the timer, so the next frame takes the pull
                        // branch; any other landing spot cancels the attach.
                        if (!mMagnet.rounded && motor.CollidedBottom) {
                            if (motor.SlipLeft || motor.SlipRight) {
                                velocity = Vector3.zero;
                                mTimer += dt;
                            } else {
                                
                                var stonePos = mMagnet.body.position;
                                var bodyPos = body.position;
                                // Horizontal distance from the magnet in radii; the rim band
                                // accepts 0.8 to 2 radii, at heights from 0.2 below to 1 above the
                                // top.
                                var absRelStone = Mathf.Abs(bodyPos.x - stonePos.x) / mMagnet.radius;
                                if (stonePos.y + mMagnet.radius - 0.2f <= bodyPos.y  && 
                                    bodyPos.y <= stonePos.y + mMagnet.radius + 1.0f && 
                                    0.8f <= absRelStone && 
                                    absRelStone <= 2.0f && 
                                    cockpit.direction.x == 0) {
                                    velocity = Vector3.zero;
                                    mTimer += dt;
                                } else {
                                    velocity = Vector3.zero;
                                    mState = STATE_IDLING;
                                    StartCoroutineIfActive(DropMagnet());
                                    if (mJournal) {
                                        AddLog(LOG_MAGNET_DROP, Vector3.zero);
                                    }
                                } 
                            }
                            return;
                        }
                        
                        mHasUpdateRotation = true;
                        _center = center.position;
                        body.rotation = Quaternion.Lerp(body.rotation, Quaternion.identity, 5.0f * dt);
                        SetCenter(_center);
                        
                        if (mJournal) {
                            AddLog(LOG_MAGNET_FALL);
                        }
                        
                        return;
                    } else {
                        // Pull branch: p grows from 0 to 1 over mTotalTime, and lerping from the
                        // current center each frame reaches the attach point exactly when p is 1.
                        SetCenter(Vector3.Lerp(_center, magnetPoint, p));
                        // On a rounded magnet the player may already walk along it during the
                        // pull, but only if a linecast to the next point finds no wall.
                        if (mMagnet.rounded) {
                            if (cockpit.direction.x < -0.5f) {
                                mMagnetWalkAngle = GetMagnetWalkSpeed(mMagnet.radius);
                                var nextPoint = Quaternion.Euler(0, 0, mMagnetWalkAngle * dt) * mMagnetPoint;
                                var nextPointAbs = nextPoint + mMagnet.body.position;
                                var d = nextPointAbs - center.position;
                                if (!motor.Linecast(center.position, d.normalized, d.magnitude + motor.radius)) {
                                    mMagnetPoint = nextPoint;
                                    mMagnetRotation = FromToRotation(Vector3.up, mMagnetPoint);
                                }
                            } else if (cockpit.direction.x > 0.5f) {
                                mMagnetWalkAngle = -GetMagnetWalkSpeed(mMagnet.radius);
                                var nextPoint = Quaternion.Euler(0, 0, mMagnetWalkAngle * dt) * mMagnetPoint;
                                var nextPointAbs = nextPoint + mMagnet.body.position;
                                var d = nextPointAbs - center.position;
                                if (!motor.Linecast(center.position, d.normalized, d.magnitude + motor.radius)) {
                                    mMagnetPoint = nextPoint;
                                    mMagnetRotation = FromToRotation(Vector3.up, mMagnetPoint);
                                }
                            }
                        }
                        
                        mHasUpdateRotation = true;
                        mTimer += dt;
                        _center = center.position;
                        body.rotation = Quaternion.Lerp(body.rotation, mMagnetRotation, p);
                        SetCenter(_center);
    
                        if (p >= 1.0f) {
                            mState = STATE_MAGNETIZED;
                            RestoreBodyCollider();
                        }

                        if (mJournal) {
                            AddLog(LOG_MAGNET, new Vector3(mMagnetPoint.x, mMagnetPoint.y, mMagnetKey));
                            mLog.endPlatform = mMagnet.body;
                            mLog.endPlatformPoint = _center - mMagnet.body.position;
                        }
                        
                        // Detach input is checked only once the body is within sqrt 0.5 units of
                        // the attach point.
                        if ((_center - magnetPoint).sqrMagnitude <= 0.5f) {
                            UpdateDropMagnet(dt);
                        }
                    }
                } else {
                    UpdateDropMagnet(dt);
                }
                return;
            } else if (mState == STATE_MAGNETIZED) {
                mHasUpdateRotation = true;

                if (mMagnet != null) {
                    if (mMagnet.rounded) {
                        if (cockpit.direction.x < -0.5f) {
                            mMagnetWalkAngle = GetMagnetWalkSpeed(mMagnet.radius);
                            mMagnetPoint = Quaternion.Euler(0, 0, mMagnetWalkAngle * dt) * mMagnetPoint;
                            mMagnetRotation = FromToRotation(Vector3.up, mMagnetPoint);
                            body.rotation = mMagnetRotation;
                            SetCenter(mMagnet.body.position + mMagnetPoint);
                            mMagnetStartWalkPoint = mMagnetPoint;
                            mState = STATE_MAGNETIZED_WALKING;
                            return;
                        } else if (cockpit.direction.x > 0.5f) {
                            mMagnetWalkAngle = -GetMagnetWalkSpeed(mMagnet.radius);
                            mMagnetPoint = Quaternion.Euler(0, 0, mMagnetWalkAngle * dt) * mMagnetPoint;
                            mMagnetRotation = FromToRotation(Vector3.up, mMagnetPoint);
                            body.rotation = mMagnetRotation;
                            SetCenter(mMagnet.body.position + mMagnetPoint);
                            mMagnetStartWalkPoint = mMagnetPoint;
                            mState = STATE_MAGNETIZED_WALKING;
                            return;
                        }
                    }
                    if (mJournal) {
                        AddLog(LOG_MAGNET, new Vector3(mMagnetPoint.x, mMagnetPoint.y, mMagnetKey));
                        mLog.endPlatform = mMagnet.body;
                        mLog.endPlatformPoint = center.position - mMagnet.body.position;
                    }
                    SetCenter(mMagnet.body.position + mMagnetPoint);
                }
                UpdateDropMagnet(dt);

                return;
            } else if (mState == STATE_MAGNETIZED_WALKING) {
                if (mMagnet != null) {
                    if (mMagnet.radius > 1.5f) {
                        mBigMoonWalkTime += dt;
                        if (mBigMoonWalkTime >= 1.0f) {
                            mBigMoonWalkTime = -30.0f;
                            // report achievement
                            if (Preference.profile.ReportAchievement(Achievement.BIG_MOON)) {
                                Preference.profile.Commit();
                            }
                        }
                    }


                    mHasUpdateRotation = true;
                    // Near-neutral input (within 0.1) stops the walk.
                    if (-0.1f <= cockpit.direction.x && cockpit.direction.x <= 0.1f) {
                        mState = STATE_MAGNETIZED;
                        return;
                    }
                    
                    // Steps the attach point around the magnet by the walk angle; a linecast hit
                    // keeps the old point, so walls on the surface block the walk.
                    var nextPoint = Quaternion.Euler(0, 0, mMagnetWalkAngle * dt) * mMagnetPoint;
                    var nextPointAbs = nextPoint + mMagnet.body.position;
                    var d = nextPointAbs - center.position;
                    
                    if (!motor.Linecast(center.position, d.normalized, d.magnitude + motor.radius)) {
                        mMagnetPoint = nextPoint;
                        mMagnetRotation = FromToRotation(Vector3.up, mMagnetPoint);
                    }
                    body.rotation = mMagnetRotation;
                    SetCenter(mMagnet.body.position + mMagnetPoint);
                }
                if (mJournal) {
                    if (mLastDirection != cockpit.direction.x) {
                        ForceNewLog();
                        mLastDirection = cockpit.direction.x;
                    }
                    AddLog(LOG_MAGNET_WALK, new Vector3(mMagnetPoint.x, mMagnetPoint.y, cockpit.face));
                    mLog.endPlatform = mMagnet.body;
                    mLog.endPlatformPoint = center.position - mMagnet.body.position;
                }
                UpdateDropMagnet(dt);
                
                return;
            } else if (mState == STATE_WALKING) {
                if (cockpit.action != Agent.ACTION_WALK) {
                    mState = STATE_IDLING;
                    continue;
                }

                var l1 = center.position;
                var f = 0;
                UpdateGravity(dt);
                f |= motor.CollisionFlag;
                
                Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
                f |= motor.CollisionFlag;
                if ((f & 8) == 0) {
                    mState = STATE_FALLING;
                    if (mJournal) {
                        AddLog(LOG_WALK, Vector3.zero);
                        ForceNewLog();
                    }
                } else {
                    if (mJournal) {
                        // A change in collision flags or direction starts a new walk log.
                        if (mLastCollisionFlag != f || mLastDirection != cockpit.direction.x) {
                            mLastCollisionFlag = f;
                            mLastDirection = cockpit.direction.x;
                            ForceNewLog();
                        }
                        if (mLog != null && mLog.startVectorFloor != null) {
                            AddLog(LOG_WALK);
                        } else if (l1.y != center.position.y) {
                            mWalkYTimer = -0.2f;
                            if (mLog != null && mHasWalkY != mLog.index) {
                                ForceNewLog();
                            }
                            AddLog(LOG_WALK);
                            mHasWalkY = mLog.index;
                        } else {
                            if (mWalkYTimer < 0.0f) {
                                mWalkYTimer += dt;
                                if (mWalkYTimer >= 0.0f) {
                                    mHasWalkY = -1;
                                    ForceNewLog();
                                }
                            }
                            AddLog(LOG_WALK);
                        }
                    }
                }
                return;
            } else if (mState == STATE_FALLING) {
                Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
                UpdateGravity(dt);
                if (motor.CollidedBottom) {
                    if (cockpit.action == Agent.ACTION_WALK) {
                        mState = STATE_WALKING;
                        if (mJournal) {
                            AddLog(LOG_WALK);
                        }
                    } else {
                        mState = STATE_IDLING;
                        if (mJournal) {
                            AddLog(LOG_IDLE);
                        }
                    }
                    return;
                }
                
                if (mJournal) {
                    if (mLastDirection != cockpit.direction.x) {
                        mLastDirection = cockpit.direction.x;
                        ForceNewLog();
                    }
                    AddLog(LOG_FALL);
                }
                mState = STATE_FALLING;
                
                return;
            } else if (mState == STATE_IDLING) {
                if (cockpit.action == Agent.ACTION_WALK) {
                    mState = STATE_WALKING;
                    continue;
                }
                UpdateGravity(dt);
                if (!motor.CollidedBottom) {
                    mState = STATE_FALLING;
                    if (mJournal) {
                        AddLog(LOG_FALL);
                    }
                    return;
                }
                mState = STATE_IDLING;

                if (mJournal) {
                    AddLog(LOG_IDLE);
                }
                return;
            } else {
                mState = STATE_IDLING;
            }
        }
    }

    /// <summary>
    /// Restores the collider and rotates the body upright over 0.3 s around a fixed center. It
    /// stops early if a new attachment is pulling in or walking, so it does not fight that
    /// rotation.
    /// </summary>
    public IEnumerator DropMagnet() {
        RestoreBodyCollider();
        var timer = 0.0f;
        var totalTime = 0.3f;
        while (true) {
            if (mState == STATE_MAGNETIZING || mState == STATE_MAGNETIZED_WALKING) {
                break;
            }
            mHasUpdateRotation = true;

            timer += Time.deltaTime;
            var progress = Mathf.Clamp01(timer / totalTime);
            var old = center.position;
            body.rotation = Quaternion.Lerp(body.rotation, Quaternion.identity, progress);
            SetCenter(old);
            
            if (progress >= 1.0f) {
                break;
            }
            yield return null;
        }
    }
    
    /// <summary>
    /// center is a child offset of body, so the body is moved by the gap between the wanted point
    /// and the current center.
    /// </summary>
    public void SetCenter(Vector3 point) {
        SetPosition(body.position + point - center.position);
    }
    
    private void SetPosition(Vector3 point) {
        if (float.IsNaN(point.y)) {
            return;
        }
        body.position = point;
    }

    private bool MoveTo(Vector3 point, float dt) {
        var x = point.x - body.position.x;
        if (x == 0) {
            return false;
        }
        var direction = Vector3.right;
        if (x < 0) {
            direction = Vector3.left;
            x = -x;
        }
        var l = runSpeed * dt;
        if (x < l) {
            l = x;
        }
        Move(direction, l);
        if (x < 0.02f) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Decides whether the current log can be extended rather than closed. Same action and facing
    /// are required; jump logs always extend, and walks on a different log platform never do. Idle
    /// at the same point, vector-floor logs, and logs shorter than 10 s extend; anything longer
    /// starts a new log.
    /// </summary>
    private bool CanAppendOldLog(int action) {
        if (mLog == null) {
            return false;
        }
        if (mLog.action != action) {
            return false;
        }
        if (mLog.face != cockpit.face) {
            return false;
        }
        if ((mLog.action == LOG_JUMP ||
            mLog.action == LOG_JUMP_BACK ||
            mLog.action == LOG_JUMP_TO_POINT ||
            mLog.action == LOG_JUMP_BACK_TO_POINT)) {
            return true;
        }
        if (mLog.action == LOG_WALK && mLog.endPlatform != mLogPlatform) {
            return false;
        }
        if (mLog.action == LOG_IDLE && mLog.endPoint == center.position) {
            return true;
        }
        if (mLog.startVectorFloor != null) {
            return true;
        }
        if (mLog.deltaTime <= 10.0f) {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// The data is overwritten on every call, including when an existing log is only extended, so
    /// the latest frame's data wins.
    /// </summary>
    private FargoLog AddLog(int action, Vector3 data) {
        AddLog(action);
        mLog.data = data;
        
        return mLog;
    }
    
    /// <summary>
    /// Changing vector floor always closes the current log. An extended log moves its end point and
    /// end platform; a vector floor may refuse the update, which forces a new log. A new log starts
    /// with zero length at mLogTime, records platform-relative points, and is linked after
    /// mLastLog.
    /// </summary>
    private FargoLog AddLog(int action) {
        if (mLastVectorFloor != motor.vectorFloor) {
            mLastVectorFloor = motor.vectorFloor;
            mLog = null;
        }
        var nowPoint = center.position;

        if (CanAppendOldLog(action)) {
            var success = true;
            if (motor.vectorFloor != null && !motor.vectorFloor.TryUpdateFargoLog(motor, mLog, false)) {
                success = false;
            }
            if (success) {
                mLog.endPoint = nowPoint;

                if (mLogPlatform != null) {
                    mLog.endPlatform = mLogPlatform;
                    mLog.endPlatformPoint = nowPoint - mLogPlatform.position;
                } else {
                    mLog.endPlatform = null;
                }
                return mLog;    
            }
        }
        
        var log = new FargoLog();
        log.action = action;

        log.startPoint = nowPoint;
        log.endPoint = nowPoint;
        log.startTime = mLogTime;
        log.endTime = mLogTime;
        log.deltaTime = 0;
        log.face = cockpit.face;
        
        log.agent = null;
        if (mLogPlatform != null) {
            log.startPlatform = mLogPlatform;
            log.startPlatformPoint = nowPoint - mLogPlatform.position;
            log.endPlatform = mLogPlatform;
            log.endPlatformPoint = log.startPlatformPoint;
        }

        if (motor.vectorFloor != null) {
            motor.vectorFloor.TryUpdateFargoLog(motor, log, true);
            log.startVectorFloor = log.endVectorFloor;
            log.startVectorData = log.endVectorData;
        }

        mTimeline.AddLog(log);
        
        if (mLastLog != null) {
            mLastLog.next = log;
        }
        mLastLog = log;
        mLog = log;

        return log;
    }

    /// <summary>
    /// Writes an idle entry at the current position unless the current log is already idle.
    /// </summary>
    public void ForceIdleLog() {
        if (mLog != null && mLog.action == LOG_IDLE) {
            return;
        }
        mLog = AddLog(LOG_IDLE);
    }

    /// <summary>
    /// Only clears the current log; the next AddLog starts a fresh one.
    /// </summary>
    public void ForceNewLog() {
        mLog = null;
    }

    public void OnAcquireNewFriend() {
        ForceNewLog();
    }
    
    #endregion

    #region Jump Calculate
    /// <summary>
    /// Calculate Vi from height of jump.
    /// </summary>
    /// <returns>The jump velocity.</returns>
    /// <param name="height"></param>
    private float CalculateJumpVelocity(float height) {
        // From h = v * v / (2 * -g): a height of 2.5 with gravity -10 gives about 7.07. A height
        // of zero or less returns 0, so the square root never sees a negative value.
        if (height <= 0) {
            return 0;
        }
        return Mathf.Sqrt(-2 * height * gravity);
    }

    private float CalculateJumpToHeightVelocity(float apex) {
        // The apex is an absolute y; subtracting center's local y measures the height from the
        // body pivot rather than from center, as long as the body is upright and unscaled.
        return CalculateJumpVelocity(apex - center.position.y + center.localPosition.y);
    }

    public void ReloadJumpVelocity() {
        mInitialJumpVelocity = CalculateJumpVelocity(jumpHeight);
    }

    /// <summary>
    /// Also makes sure the ground timer lasts at least sec, so the jump is accepted even though the
    /// body has just left the magnet.
    /// </summary>
    private void AllowJumpToHeight(float apex, float sec) {
       if (mGroundTimer < sec) {
           mGroundTimer = sec;
       }
       mAllowJumpTime = Time.time + sec;
       mAllowJumpApex = apex;
    }
    
    /// <summary>
    /// Probes 0.1 units down through the motor. On a hit the body is left snapped down onto the
    /// ground; otherwise it is put back.
    /// </summary>
    private bool IsNearGround() {
        var oldPosition = body.position;
        Move(Vector3.down, 0.1f);
        if (motor.CollidedBottom) {
            return true;
        }
        body.position = oldPosition;
        return false;
    }
    #endregion

    #region Gravity

    /// <summary>
    /// Only the downward speed is limited; upward speed has no cap here.
    /// </summary>
    private float ClampVelocityY(float vy) {
        if (vy < maxFallSpeed) {
            vy = maxFallSpeed;
        }
        return vy;
    }
    
    /// <summary>
    /// Used by replay, where SetCenter places the body. It still integrates velocity and probes 0.2
    /// units down so the ground flags and platform tracking stay current without moving the body by
    /// gravity.
    /// </summary>
    private void UpdateNonGravity(float dt) {
        var vel = velocity;
        vel.y += gravity * dt;
        vel.y = ClampVelocityY(vel.y);
        velocity = vel;

        motor.CheckVertical(Vector3.down, 0.2f);
        UpdateCurrentPlatform(dt);
    }
    
    private void UpdateGravity(float dt) {
        var vel = velocity;
        vel.y += gravity * dt;
        vel.y = ClampVelocityY(vel.y);
        velocity = vel;

        var deltaPosY = velocity.y * dt;
        // On an attributed platform moving down, a small downward step (between -0.1 and 0) while
        // grounded is replaced by IsNearGround's snap, so the body stays on the descending
        // platform instead of falling off it frame by frame.
        if (mLastAttributedPlatform != null && mPlatformMovement.y < 0 && !mIsFalling && -0.1f < deltaPosY && deltaPosY < 0 && IsNearGround()) {
            deltaPosY = 0;
        }
        if (deltaPosY != 0) {
            Move(Vector3.up, deltaPosY);
        }
        
        UpdateCurrentPlatform(dt);
        // Only a leader with no horizontal input slips down slopes, and not when the platform is
        // moving the other way.
        if (!mFollower && cockpit.direction.x == 0.0f) {
            // Slip by gravity
            if (motor.SlipRight && mPlatformMovement.x >= 0) {
                Move(Vector3.left, slipSpeed * dt);
            } else if (motor.SlipLeft && mPlatformMovement.x <= 0) {
                Move(Vector3.right, slipSpeed * dt);
            }
        }
    }

    private Collider mLastMotorPlatform;

    private Vector3 mPlatformMovement;
    private Vector3 mLastPlatformPoint;
    private Transform mCurrentPlatform;
    private Transform mLastPlatform;

    private Transform mLogPlatform;
    private int mLogPlatformFrames;
    private Vector3 mLogPlatformMovement;

    private Collider mLastPlatformCollider;
    private AttributedPlatform mCurrentAttributedPlatform;
    private AttributedPlatform mLastAttributedPlatform;
    private bool mIsFalling;

    /// <summary>
    /// Refreshes ground-related state after each vertical move. Landing clears downward speed,
    /// resets the 0.085 s grace timer, stomp count and apex; in the air the timer runs down and
    /// apex tracks the highest point. A ceiling hit clears upward speed.
    /// </summary>
    private void UpdateCurrentPlatform(float dt) {
        mIsFalling = !motor.CollidedBottom;
        if (motor.CollidedBottom) {
            if (velocity.y < 0) {
                velocity = new Vector3(velocity.x, 0);
            }
            mGroundTimer = 0.085f;
            mStompCounter = 0;
        } else {
            if (mGroundTimer > 0) {
                mGroundTimer -= dt;    
            }
        }
        if (motor.CollidedBottom) {
            apex = body.position.y;
            lastSpringApex = -10;
        } else {
            if (apex < body.position.y) {
                apex = body.position.y;
            }
        }

        if (motor.CollidedTop) {
            if (velocity.y > 0) {
                velocity = new Vector3(velocity.x, 0);
            }
        }

        // The log platform survives 8 updates without an attributed platform, so brief gaps such
        // as small hops keep platform-relative logging.
        if (motor.CurrentPlatform == null) {
            mCurrentPlatform = null;
            mCurrentAttributedPlatform = null;
            mLogPlatformFrames++;
            if (mLogPlatformFrames >= 8) {
                mLogPlatformFrames = 0;
                mLogPlatform = null;
            }
        } else {
            // Attributed platforms are resolved to their root so parts of one platform count as
            // one; this lookup runs only when the collider changes.
            if (mLastPlatformCollider != motor.CurrentPlatform) {
                mLastPlatformCollider = motor.CurrentPlatform;
                mLastPlatform = mLastPlatformCollider.transform;
                mLastAttributedPlatform = null;
                if (CharacterMotor.IsAttributedLayer(mLastPlatform.gameObject.layer)) {
                    mLastAttributedPlatform = mLastPlatform.GetComponent<AttributedPlatform>();
    
                    if (mLastAttributedPlatform != null && mLastAttributedPlatform.root != null) {
                        mLastAttributedPlatform = mLastAttributedPlatform.root;
                        mLastPlatformCollider = mLastAttributedPlatform.collider;
                        mLastPlatform = mLastAttributedPlatform.transform;
                    }
                }   
            }
            
            if (mCurrentPlatform != mLastPlatform) {
                mCurrentPlatform = mLastPlatform;
                mCurrentAttributedPlatform = mLastAttributedPlatform;
                mLastPlatformPoint = mCurrentPlatform.position;
            }

            if (mCurrentAttributedPlatform != null) {
                mLogPlatform = mCurrentPlatform;
                mLogPlatformFrames = 0;
            } else {
                mLogPlatformFrames++;
                if (mLogPlatformFrames >= 8) {
                    mLogPlatformFrames = 0;
                    mLogPlatform = null;
                }
            }
            
            // Touching any platform ends the automatic push from a jump.
            ResetKeepJumpingDirection();
        }
    }

    /// <summary>
    /// Only attributed platforms carry the character. The motor grid origin becomes the fractional
    /// part of the platform position, for example (3.25, -1.5) gives (0.25, -0.5), since C# % keeps
    /// the sign. Only horizontal movement is applied here; vertical is left to UpdateGravity.
    /// </summary>
    private void UpdatePlatformMovement(float dt) {
        if (mCurrentAttributedPlatform != null) {
            var point = mCurrentPlatform.position;
            point.x = point.x % 1.0f;
            point.y = point.y % 1.0f;
            point.z = 0.0f;
            motor.gridOrigin = point;

            mPlatformMovement = mCurrentPlatform.position - mLastPlatformPoint;
            if (mPlatformMovement.x != 0.0f) {
                Move(Vector3.right, mPlatformMovement.x);    
            }
            
            mLastPlatformPoint = mLastPlatform.position;
        } else {
            mPlatformMovement = Vector3.zero;
            motor.gridOrigin = Vector3.zero;
        }
    }
    #endregion

    #region Update
    /// <summary>
    /// Per-frame entry. A freeze message stops everything, including animation, and platform carry
    /// applies only while idling or walking.
    /// </summary>
    public void OnUpdate(float dt) {
        if (cockpit.message == MESSAGE_FREEZE) {
            return;
        }
        
        if (mState == STATE_IDLING || mState == STATE_WALKING) {
            UpdatePlatformMovement(dt);
        }

        UpdateWind(dt);

        if (mFollower) {
            // Followers advance their clock before replay, so they read the log for the new time;
            // non-piloted followers run the normal state machine from cockpit commands.
            mLogTime += dt;
            if (pilot) {
                UpdateFollowerMovement(dt);
            } else {
                UpdateMovement(dt);
            }
        } else {
            if (pilot) {
                UpdatePilot(dt);
            }
            // The leader logs with the current mLogTime and advances it only afterward, so the
            // first log of a frame is stamped with that frame's start time.
            UpdateMovement(dt);
            mTimeline.UpdateLog(mLog, dt);
            mLogTime += dt;
            
            // Falling below y -7 counts as death.
            if (body.position.y < -7.0f) {
                OnFailOffScreen();    
            }
        }

        UpdateAppearance(dt);

        // Handlers that set the rotation themselves raise mHasUpdateRotation for one frame;
        // otherwise the body eases toward the platform's rotation.
        if (!mHasUpdateRotation) {
            body.rotation = Quaternion.Lerp(body.rotation, motor.GetPlatformRotation(), 10.0f * dt);
        }
        mHasUpdateRotation = false;
    }

    private void OnFailOffScreen() {
        OnDead();
    }

    /// <summary>
    /// Facing is shown by mirroring the chassis x scale, which also mirrors the costume and wand;
    /// the wand is told to reload its scale after a flip.
    /// </summary>
    private void UpdateAppearance(float dt) {
        if (mClip == null) {
            return;
        }

        var xScale = cockpit.face == Agent.FACE_LEFT ? -1 : +1;
        if (chassis.localScale.x != xScale) {
            chassis.localScale = new Vector3(xScale, 1, 1);
            if (mHasMagicWand) {
                magicWand.ReloadScale();
            }
        }
        
        // Idle-like states pull the blend toward the idle clip, others toward walk, at 10 per
        // second; at dt 0.02 it moves 20% of the way each frame.
        if (mState == STATE_IDLING || mState == STATE_FALLING || mState == STATE_MAGNETIZING || mState == STATE_MAGNETIZED) {
            mIdleWeight = Mathf.Lerp(mIdleWeight, 1.0f, 10.0f * dt);
        } else {
            mIdleWeight = Mathf.Lerp(mIdleWeight, 0.0f, 10.0f * dt);
        }

        mWalkClip.weight = 1.0f - mIdleWeight;
        mIdleClip.weight = mIdleWeight;
    }
    #endregion

    /// <summary>
    /// Draws a 0.6-unit cross for debugging, lasting one frame when sec is 0.
    /// </summary>
    public void DebugDrawPoint(Vector3 point, Color color) {
        DebugDrawPoint(point, color, 0);
    }

    public void DebugDrawPoint(Vector3 point, Color color, float sec) {
        Debug.DrawLine(point + new Vector3(-0.3f, 0, 0), point + new Vector3(0.3f, 0, 0), color, sec);
        Debug.DrawLine(point + new Vector3(0, -0.3f, 0), point + new Vector3(0, 0.3f, 0), color, sec);
    }
    
    /// <summary>
    /// Ignored while already clinging. Magnets outside the block-observe layer catch the character
    /// only while it is airborne in a jump or fall.
    /// </summary>
    public void OnMagnetize(Magnet magnet) {
        if (mState == STATE_MAGNETIZING || mState == STATE_MAGNETIZED || mState == STATE_MAGNETIZED_WALKING) {
            return;
        }

        if (magnet.gameObject.layer != World.BLOCK_OBSERVE_LAYER && mState != STATE_JUMPING
            && mState != STATE_JUMPING_TO_POINT
            && mState != STATE_JUMPING_BACK_TO_POINT
            && mState != STATE_FALLING) {
            return;
        }

        AttachToMagnet(magnet);
    }
    
    /// <summary>
    /// Static, so one timer is shared by every character; a second magnet event within 0.2 s of the
    /// last attaches without the fall-onto-top approach.
    /// </summary>
    private static float mBurstCastStoneTimer = -10.0f;
    public void OnParentBecomeMagnet(Magnet magnet) {
        var previousTimer = mBurstCastStoneTimer;
        mBurstCastStoneTimer = Time.time + 0.2f;
        
        if (previousTimer > Time.time) {
            AttachToMagnet(magnet, false);
            return;
        }

        if (mState == STATE_MAGNETIZING || mState == STATE_MAGNETIZED || mState == STATE_MAGNETIZED_WALKING) {
            AttachToMagnet(magnet, false);
        } else if (motor.CurrentPlatform != null && magnet.GetSnapPoint(center.position).y == 0) {
            var diffY = (center.position - magnet.transform.position).sqrMagnitude;
            if (diffY < 1.0f) {
                AttachToMagnet(magnet, false);
            }
        } else if (mState == STATE_JUMPING_TO_POINT || mState == STATE_JUMPING_BACK_TO_POINT) {
            magnet.ResetMagnet();
        } else {
            AttachToMagnet(magnet, true);
        }
    }

    public void AttachToMagnet(Magnet magnet) {
        AttachToMagnet(magnet, true);
    }
    
    /// <summary>
    /// Attaching is deferred: the message is consumed by UpdateMovement on the next update, and the
    /// fresh key lets followers see this as a new attachment.
    /// </summary>
    public void AttachToMagnet(Magnet magnet, bool allowMagnetFall) {
        mMagnetKey = Time.time;
        mHasReleaseDropMagnet = false;
        
        mMagnet = magnet;
        cockpit.message = MSG_ATTACH_TO_MAGNET;
        mAllowMagnetFall = allowMagnetFall;
    }

    /// <summary>
    /// A 2D rotation about z by the difference of the two vectors' angles. From up (90 degrees) to
    /// (1, 0) (0 degrees) gives -90 degrees.
    /// </summary>
    private Quaternion FromToRotation(Vector3 a, Vector3 b) {
        var angleA = Mathf.Atan2(a.y, a.x);
        var angleB = Mathf.Atan2(b.y, b.x);
        var angle = angleB - angleA;
        return Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
    }
    
    public bool IsStickingWithMagnet() {
        if (mState == STATE_MAGNETIZING || mState == STATE_MAGNETIZED || mState == STATE_MAGNETIZED_WALKING) {
            // An attach point straight above the center (x 0, y above 0) is the balloon or planet
            // case and does not count.
            if (mMagnetPoint.y > 0 && mMagnetPoint.x == 0) {
                // attach on the balloon or planet
                return false;    
            }
            return true;
        }
        return false;
    }

    public bool IsStickingWithBalloon() {
        if (mState == STATE_MAGNETIZING || mState == STATE_MAGNETIZED || mState == STATE_MAGNETIZED_WALKING) {
            if (mMagnet != null
                && mMagnet.gameObject.layer == World.BLOCK_OBSERVE_LAYER) {
                return true;    
            }
        }
        // Besides clinging to a block-observe magnet, any balloon stone whose passenger family is
        // Fargo also counts.
        for (var i = World.current.mStones.Count - 1; i >= 0; i--) {
            var stone = World.current.mStones[i];
            if (stone.family != Family.BALLOON_STONE) {
                continue;
            }
            var balloon = stone as BalloonStone;
            if (balloon.passengerFamily == Family.FARGO) {
                return true;
            }
        }
        return false;
    }

    public Magnet Magnet {
        get {
            if (mState == STATE_MAGNETIZING || mState == STATE_MAGNETIZED || mState == STATE_MAGNETIZED_WALKING) {
                return mMagnet;
            }
            return null;
        } 
    } 

    /// <summary>
    /// Returns the key it held so callers like OnTouchKeyTrigger can hand it on.
    /// </summary>
    public override IKey ReleaseKey() {
        if (key == null) {
            return null;
        }
        var value = key;
        key.ReleaseKey();
        key = null;
        
        return value;
    }
    
    /// <summary>
    /// Only the leader picks up keys, and only one at a time.
    /// </summary>
    public override void OnTouchKey(IKey sender) {
        if (mFollower) {
            return; 
        }

        if (key != null) {
            return;
        }
        if (sender == null) {
            return;
        }
        key = sender;
        key.PickKey(keyHolder);
    }

    /// <summary>
    /// Unlike pickup, a passed key is accepted by followers too and is placed rather than picked.
    /// </summary>
    public override void OnPassKey(IKey sender) {
        if (key != null) {
            return;
        }
        if (sender == null) {
            return;
        }
        key = sender;
        
        key.PlaceKey(keyHolder);
    }
    
    public override void OnTouchKeyTrigger(KeyTrigger keyTrigger) {
        if (key == null) {
            return;
        }
        if (!keyTrigger.CanAcceptKey(key)) {
            return;
        }
        keyTrigger.InsertKey(ReleaseKey());
    }

    /// <summary>
    /// Bounces away from the wall: 0.8 units horizontally and 1.5 up, as a jump-back. point.z is
    /// the body's z, which UpdateMovement reads as the jump height, and 0 there means jumpHeight.
    /// </summary>
    public override void OnHitShockWall(Transform shockWall) {
        cockpit.message = MESSAGE_JUMP_BACK_TO_TARGET;

        if (shockWall.position.x < body.position.x) {
            cockpit.point = body.position + Vector3.right * 0.8f + Vector3.up * 1.5f;    
        } else {
            cockpit.point = body.position - Vector3.right * 0.8f + Vector3.up * 1.5f;
        }
    }

    /// <summary>
    /// Only when left of the hat: a small in-place jump-back with height 0.3.
    /// </summary>
    public override void OnHitWormHat(Transform hat) {
        if (body.position.x < hat.position.x) {
            cockpit.point = new Vector3(body.position.x, body.position.y, 0.3f);
            cockpit.message = MESSAGE_JUMP_BACK_TO_TARGET;
        }
    }

    public void FlyBack(float sec) {
        mFlyBackTimer = sec;
    }

    public void FlyBackFromStone() {
        mState = STATE_IDLING;
        FlyBack(0.6f);
    }
    
    /// <summary>
    /// Only the world's current leader reacts. A small rocket against the ethereal suit shows a
    /// bubble effect and does no harm; otherwise invincibility only explodes the rocket.
    /// </summary>
    public override void OnHitRocket (Agent rocket, Vector3 hitPoint) {
        if (World.current.fargo != this) {
            return;
        }

        if (rocket.family == Family.SMALL_ROCKET && mHasEtherealSuit) { // Rocket
            World.current.SpawnAgent(Family.FX_FARGO_BUBBLE, hitPoint, Quaternion.Euler(-90, 0, 0));
        } else {
            if (World.current.mInvincible) {
                rocket.Explode(hitPoint);
            } else {
                OnDead();
                rocket.Explode(hitPoint);    
            }
        }
    }
    
    public override void OnHitTrooperBullet(Agent sender) {
        if (World.current.fargo != this) {
            return;
        }
        if (World.current.mInvincible) {
            return;
        }
        OnDead();
    }

    /// <summary>
    /// The four listed families cannot be stomped and go straight to the damage check. Other
    /// monsters are stomped when the hit is within 0.2 of their top, or when the apex since leaving
    /// ground is above their top.
    /// </summary>
    public override void OnTouchMonster(Agent sender, Vector3 hitPoint, float monsterHeight) {
        if (sender.family == Family.DUFFON ||
            sender.family == Family.DUFFLING ||
            sender.family == Family.JUGGERNAUT ||
            sender.family == Family.FOBAN) {
        	
        } else {
            var isStomped = false;
            var my = sender.body.position.y;
            var relHitY = hitPoint.y - my;
            if (relHitY >= monsterHeight - 0.2f) {
                isStomped = true;
            } else if (apex >= (my + monsterHeight)) {
               isStomped = true;
            }

            if (isStomped) {
                if (Time.time <= mSmashTimer) {
                    return;
                }
                // The stomp bounces to 2 units above the monster top through a jump-to-height
                // message.
                var height = monsterHeight + 2.0f;
                cockpit.message = MESSAGE_JUMP_TO_HEIGHT;
                cockpit.point = new Vector3(0.0f, my + height);
                if (!mFollower) {
                    mStompCounter++;
                    mSmashTimer = Time.time + SMASH_DELAY;
                    sender.OnSmash(this);
                    
                    // In that level, stomp chains of 5 to 100 are reported as an achievement
                    // score.
                    if (World.current.levelKey == Level.LVL_X_02 && 5 <= mStompCounter && mStompCounter <= 100 && Preference.profile.ReportAchievementScore(Achievement.SCORE_STOMP, (byte)mStompCounter)) {
                            Preference.profile.Commit();
                        
                    }
                }
                
                // The stomp is logged with the bounce height and the squared distance to the
                // monster; replay accepts a smash only near that distance.
                if (mJournal) {
                    ForceNewLog();
                    var h = (sender.body.position - body.position).sqrMagnitude;
                    AddLog(LOG_SMASH_MONSTER, new Vector3(0, height, h));
                    mLog.agent = sender;
                }
                return;
            }
        }

        // With invincibility the monster is smashed instead; without it, only the leader dies from
        // contact.
        if (World.current.mInvincible) {
            sender.OnSmash(this);
            return;
        }
        if (!mFollower) {
            OnDead();   
        }
    }
    
    // ============================================================================
    // Manual
    // ============================================================================
    public Coroutine JumpTo(Vector3 position) {
        cockpit.message = MESSAGE_JUMP_TO_TARGET;
        cockpit.point = position;
        return StartCoroutine(StepWaitWhileJumping());
    }
    
    public Coroutine JumpBackTo(Vector3 position) {
        sound.Play(jumpSound);
        cockpit.message = MESSAGE_JUMP_BACK_TO_TARGET;
        cockpit.point = position;
        return StartCoroutine(StepWaitWhileJumping());
    }
    
    public Coroutine JumpBackTo(Vector3 position, float height) {
        sound.Play(jumpSound);
        cockpit.message = MESSAGE_JUMP_BACK_TO_TARGET;
        cockpit.point = position;
        cockpit.point.z = height;
        return StartCoroutine(StepWaitWhileJumping());
    }

    /// <summary>
    /// Jump in place to a relative height
    /// </summary>
    /// <param name="height">Height.</param>
    public Coroutine Jump(float height) {
        // The target is the current position, so there is no horizontal travel and z is the height
        // to jump.
        sound.Play(jumpSound);
        cockpit.message = MESSAGE_JUMP_BACK_TO_TARGET;
        cockpit.point = new Vector3(body.position.x, body.position.y, height);
        return StartCoroutine(StepWaitWhileJumping());
    }
    
    /// <summary>
    /// Jump in place
    /// </summary>
    /// <returns>The wait while jump.</returns>
    public Coroutine Jump() {
        // Jumps in place with the body's z read as the height, 0 meaning jumpHeight.
        sound.Play(jumpSound);
        cockpit.message = MESSAGE_JUMP_BACK_TO_TARGET;
        cockpit.point = body.position;
        return StartCoroutine(StepWaitWhileJumping());
    }

    private int mRollingKey = 0;
    private bool mRolling = false;
    
    /// <summary>
    /// A new call bumps the key so a running roll restarts its spin; only one roll coroutine runs
    /// at a time.
    /// </summary>
    private void Roll() {
        mRollingKey = (mRollingKey + 1) % 1024;
        if (mRolling) {
            return;
        }
        mRolling = true;
        StartCoroutine(StepRoll());
    }

    /// <summary>
    /// Spins the rotator at rollSpeed degrees per second for 0.5 s of scaled time, then eases back
    /// upright over 0.2 s. Facing right spins the other way, and rollSpeed 15 turns about 7.5
    /// degrees. Magnet states raise the time factor toward 2 so the roll finishes sooner. A key
    /// change restarts the loop.
    /// </summary>
    private System.Collections.IEnumerator StepRoll() {
        mRolling = true;
        
        while (true) {
            var k = mRollingKey;
            var timer = 0.0f;
            var r = rollSpeed;
            if (cockpit.face == Agent.FACE_RIGHT) {
                r = -r;
            }
            
            // roll one circle
            var factor = 1.0f;
            while (true) {
                if (k != mRollingKey) {
                    break;
                }
                var dt = Time.deltaTime;
                if (mState == STATE_MAGNETIZED ||
                    mState == STATE_MAGNETIZED_WALKING ||
                    mState == STATE_MAGNETIZING) {
                    factor = Mathf.Lerp(factor, 2.0f, dt);
                }
                
                timer += dt * factor;
                rotator.Rotate(0, 0, r * dt);

                if (timer >= 0.5f) {
                    break;
                }
                yield return null;
            }
            
            // back to normal
            timer = 0;
            var startRotation = rotator.localRotation;
            while (true) {
                if (k != mRollingKey) {
                    break;
                }
                var dt = Time.deltaTime;
                if (mState == STATE_MAGNETIZED ||
                    mState == STATE_MAGNETIZED_WALKING ||
                    mState == STATE_MAGNETIZING) {
                    factor = Mathf.Lerp(factor, 2.0f, dt);
                }
                
                timer += dt * factor;
                
                var totalTime =  0.2f;
                var progress = Mathf.Clamp01(timer / totalTime);
                // Lerping from the previous frame's rotation makes the return ease out and reach
                // upright exactly when progress is 1.
                startRotation = Quaternion.Lerp(startRotation, Quaternion.identity, progress);
                
                rotator.localRotation = startRotation;
                if (progress >= 1.0f) {
                    break; // end of roll normal
                }
                yield return null;
            }
            
            if (k == mRollingKey) {
                break;
            }
        }
        
        mRolling = false;
    }
    
    private bool IsJumping() {
        return mState == STATE_JUMPING || mState == STATE_JUMPING_TO_POINT || mState == STATE_JUMPING_BACK_TO_POINT;
    }
    
    /// <summary>
    /// The first yield gives UpdateMovement one update to consume the message and enter a jump
    /// state before the loop checks it; the last yield lets the landing frame finish.
    /// </summary>
    private IEnumerator StepWaitWhileJumping() {
        yield return null;
        while (IsJumping()) {
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Same wait, but it stops at timeoutTime even in mid-air.
    /// </summary>
    private IEnumerator StepWaitWhileJumping(float timeoutTime) {
        yield return null;
        while (IsJumping()) {
            if (Time.time > timeoutTime) {
                break;
            }
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Walks until x is passed or time runs out. If the body's x stays the same for over 0.5 s it
    /// issues a buffered jump and waits for that jump to end.
    /// </summary>
    private IEnumerator StepWalkAndJumpIfStuck(Vector3 direction, float x, float timeoutTime) {
        var timer = 0.0f;
        while (true) {
            float bx = body.position.x;
            if (direction.x < 0 && bx <= x) {
                break;
            } else if (direction.x > 0 && x <= bx) {
                break;
            } else if (Time.time > timeoutTime) {
                // timeout
                break;
            }
            yield return null;
            float px = body.position.x;
            if (bx == px) {
                timer += Time.deltaTime;
                // stuck a bit time, trying to jump
                if (timer > 0.5f) {
                    timer = 0;
                    cockpit.message = MESSAGE_JUMP;
                    cockpit.point = new Vector3(0, 0, Time.time + 0.1f);
                    yield return StartCoroutine(StepWaitWhileJumping(timeoutTime));
                }
            } else {
                timer = 0;
            }
        }
    }

    /// <summary>
    /// Travels to x cell by cell on the floor grid, looking ahead with downward linecasts. A cell
    /// two ahead high enough to need a jump gets a jump; a next cell at about the current level is
    /// walked to; a high next cell is jumped to; otherwise it walks and jumps, which also covers
    /// gaps.
    /// </summary>
    protected override IEnumerator StepWalkAndJumpTo(float x, float timeout) {
        var floorGrid = motor.floorGrid;
        var halfFloorGrid = floorGrid / 2.0f;
        var start = body.position;
        var min = Mathf.Min(start.x, x);
        var max = Mathf.Max(start.x, x);
        
        // find direction
        var sign = -1;
        byte face = Agent.FACE_LEFT;
        Vector3 direction;
        if (x < start.x) {
            sign = -1;
            face = Agent.FACE_LEFT;
            direction = Vector3.left;
        } else if (x > start.x) {
            sign = +1;
            face = Agent.FACE_RIGHT;
            direction = Vector3.right;
        } else {
            yield break;
        }

        // time out
        var timeoutTime = Time.time + timeout;
        while (true) {
            if (Time.time > timeoutTime) {
                break;
            }
            
            // find next grid to jump
            var p = body.position;
            // Nearest grid line plus half a cell in the travel direction, then moved past the body
            // edge and one cell further. With grid 1, x 3.2, radius 0.4 and moving right: 3.5,
            // then 4.5, then 5.5.
            var nextGrid = Mathf.Round(p.x / floorGrid) * floorGrid + sign * halfFloorGrid;
            if (face == Agent.FACE_LEFT) {
                if (p.x <= x) {
                    break;
                }    
                while (p.x - motor.radius <= nextGrid) {
                    nextGrid -= floorGrid;
                }
                nextGrid -= floorGrid;
            } else {
                if (x <= p.x) {
                    break;
                }

                while (nextGrid <= p.x + motor.radius) {
                    nextGrid += floorGrid;
                }
                nextGrid += floorGrid;
            }
            
            // if a platform is found beyond the next grid, jump early
            var checkPoint = nextGrid + 2 * sign * floorGrid;
            if (motor.Linecast(new Vector3(checkPoint, p.y + motor.skin + 1.0f), Vector3.down, motor.skin + 4.0f)) {
                var hit = motor.lastLinecastHit.point;
                // can jump, jump first
                if (hit.y >= p.y + jumpHeight - 0.5f) {
                    cockpit.message = MESSAGE_JUMP_TO_TARGET;
                    cockpit.point = hit;
                    cockpit.point.x = Mathf.Clamp(hit.x, min, max);
                    cockpit.point.y += 0.5f * (hit.y - p.y);

                    while (!IsJumping()) {
                        if (Time.time > timeoutTime) {
                            break;
                        }
                        yield return null;
                    }
                    
                    while (mState != STATE_WALKING && mState != STATE_IDLING) {
                        if (Time.time > timeoutTime) {
                            break;
                        }
                        yield return null;
                    }
                    continue;
                }
            }

            // check the platform at the next grid
            checkPoint = nextGrid;
            if (motor.Linecast(new Vector3(checkPoint, p.y + motor.skin + 1.0f), Vector3.down, motor.skin + 4.0f)) {
                var hit = motor.lastLinecastHit.point;
                // nested next grid, can't jump;
                if (hit.y <= p.y + motor.radius) {
                    cockpit.action = Agent.ACTION_WALK;
                    cockpit.face = face;
                    cockpit.direction = direction;
                    yield return StartCoroutine(StepWalkAndJumpIfStuck(direction, nextGrid - sign * motor.radius, timeoutTime));
                    continue;
                }
                
                // try to jump first
                if (hit.y >= p.y + jumpHeight - 0.5f) {
                    cockpit.message = MESSAGE_JUMP_TO_TARGET;
                    cockpit.point = hit;

                    while (!IsJumping()) {
                        if (Time.time > timeoutTime) {
                            break;
                        }
                        yield return null;
                    }
                    
                    while (mState != STATE_WALKING && mState != STATE_IDLING) {
                        if (Time.time > timeoutTime) {
                            break;
                        }
                        yield return null;
                    }
                    continue;
                }
            }
                
            // No usable floor ahead, or one of middling height: walk and jump in the travel
            // direction.
            cockpit.action = Agent.ACTION_WALK;
            cockpit.face = face;
            cockpit.direction = direction;
            cockpit.message = MESSAGE_JUMP;
            cockpit.point = new Vector3(0, 0, Time.time + 0.1f);

            while (!IsJumping()) {
                if (Time.time > timeoutTime) {
                    break;
                }
                yield return null;
            }
            
            while (mState != STATE_WALKING && mState != STATE_IDLING) {
                if (Time.time > timeoutTime) {
                    break;
                }
                yield return null;
            }
        }
        // Leaves no input behind once travel ends or times out.
        cockpit.action = Agent.ACTION_IDLE;
        cockpit.direction = Vector3.zero;
    }
    
    /// <summary>
    /// Only the leader bounces, at most once per 0.3 s. Without a target it bounces to the higher
    /// of the spring height and the remembered apex; that apex is replaced only when the current
    /// apex differs from it by at least 20%. After landing lastSpringApex is -10, so the first
    /// bounce takes the apex.
    /// </summary>
    public override void OnHitMushroomSpring(Transform sender, Transform target, float bounceHeight) {
        if (mFollower)
            return;

        if (mSpringTimeout >= Time.time) {
            return;
        }
        mSpringTimeout = Time.time + 0.3f;
        
        if (target == null) {
            cockpit.message = MESSAGE_JUMP_TO_HEIGHT;
            if (Mathf.Abs(lastSpringApex - apex) >= 0.2f * apex) {
                lastSpringApex = apex;    
            }
            cockpit.point = new Vector3(0, Mathf.Max(lastSpringApex, sender.position.y + bounceHeight));
        } else {
            cockpit.message = MESSAGE_JUMP_TO_TARGET;
            cockpit.point = target.position;
        }
    }

    /// <summary>
    /// A center within 0.25 of the stone on both axes counts as the middle. Off-centre within 0.75
    /// while moving up from below, upward speed is killed and there is no bounce.
    /// </summary>
    public override void OnHitSpringStone(Agent sender, float bounceHeight) {
        if (mFollower)
            return;


        var stonePos = sender.body.position;
        var bodyPos = center.position;
        var absDiffX = Mathf.Abs(bodyPos.x - stonePos.x);
        if (absDiffX <= 0.25f && Mathf.Abs(stonePos.y - bodyPos.y) <= 0.25f)  {
            // in the middle position
        } else if (absDiffX <= 0.75f) {
            if (stonePos.y > body.position.y && velocity.y > 0) {
                velocity = Vector3.zero;
                return;
            }
        }


        if (mSpringTimeout >= Time.time) {
            return;
        }
        mSpringTimeout = Time.time + 0.3f;
        
        if (Mathf.Abs(lastSpringApex - apex) >= 0.2f * apex) {
            lastSpringApex = apex;    
        }
        cockpit.message = MESSAGE_JUMP_TO_HEIGHT;
        cockpit.point = new Vector3(0, Mathf.Max(lastSpringApex, stonePos.y + bounceHeight));
    }

    private Vector3 mWindDirection;
    private float mWindSpeed;
    private float mWindLerpSpeed;
    public float windFactor = 1.0f;
    public float windSmoothness = 20;
    private float mWindTimer = -10.0f;

    /// <summary>
    /// Only the x component of direction matters: the wind always pushes along +x with a signed
    /// speed, and each call keeps it active for 0.2 s.
    /// </summary>
    public override void OnWind(Vector3 direction, float speed) {
        mWindDirection = Vector3.right;
        mWindSpeed = direction.x * speed * windFactor;
        
        if (mWindSpeed != 0) {
            mWindTimer = Time.time + 0.2f;
        }
    }

    /// <summary>
    /// Wind speed eases toward its target at windSmoothness per second and snaps to 0 once it is at
    /// most 0.1 with no wind; only positive speeds move the body.
    /// </summary>
    private void UpdateWind(float dt) {
        var wind = 0.0f;
        var useWind = Time.time < mWindTimer;
        if (useWind) {
            wind = mWindSpeed;
        }
        mWindLerpSpeed = Mathf.Lerp(mWindLerpSpeed, wind, windSmoothness * dt);
        if (wind <= 0 && mWindLerpSpeed <= 0.1f) {
            mWindLerpSpeed = 0;
        }
        if (mWindLerpSpeed > 0) {
            Move(mWindDirection, mWindLerpSpeed * dt);    
        }
    }
    
    /// <summary>
    /// Invincibility turns lava and spikes into a sneeze sound instead of death.
    /// </summary>
    public override void OnHitLava(Transform lava) {
        if (World.current.mInvincible) {
            sound.Play(sneezeSound);
            return;
        }
        OnDead();
    }
        
    public override void OnHitSpike(Transform sender, Collision collision) {
        if (World.current.mInvincible) {
            sound.Play(sneezeSound);
            return;
        }
        OnDead();
    }

    /// <summary>
    /// All horizontal and vertical movement goes through the motor so collisions and the flags read
    /// afterward stay in step.
    /// </summary>
    private void Move(Vector3 direction, float length) {
        motor.Move(direction, length);
    }

    /// <summary>
    /// Re-enables the body collider, writing the position back afterward so the character stays
    /// where it was.
    /// </summary>
    public void RestoreBodyCollider() {
        if (!bodyCollider.enabled) {
            var oldPosition = body.position;
            bodyCollider.enabled = true;
            body.position = oldPosition;
        }
    }
}
