/*
 * A turret the player can board through a button trigger. EnterDinosaur hands control to it,
 * UpdatePilot turns gamepad input into an aim angle and rocket shots, and LateUpdate applies that
 * angle to the turret transform. While unpiloted, the turret eases to turretSleepRotation and the
 * sleep animation layer is blended in. It registers itself as World.current.tankie and tells an
 * optional delegate when the player boards or leaves. Falling below y = -5 triggers OnDead, which
 * resets the level.
 */
using UnityEngine;

/// <summary>
/// Boardable turret. STATE_ABANDON (and STATE_DEAD after a fall) means unpiloted: the turret
/// eases to its sleep pose and ExitDinosaur is ignored.
/// </summary>
public class TankieTurret : Agent
{
    const int STATE_IDLING = 0;
    const int STATE_DEAD = 7;
    const int STATE_ABANDON = 100;

    public bool debug;
    /// <summary>
    /// Holds one of the STATE_ constants; only IDLING, ABANDON and DEAD are assigned in this class.
    /// </summary>
    int mState;

    public Animation clip;
    AnimationState mSleepClip;

    public override int family
    {
        get
        {
            return Family.TURRET_TANKIE;
        }
    }

    AnimationState mIdleClip;
    AnimationState mWalkClip;

    float mIdleWeight = 1f;

    /// <summary>
    /// Sets up animation layers so higher ones override lower ones: idle on 0, walk on 1, shoot on
    /// 3 as an additive one-shot over them, and sleep on 4 on top. Idle and walk are enabled here.
    /// The sleep weight is set later through clip.Blend, to 0 on boarding and 1 on leaving or
    /// registering.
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

    public ButtonTrigger trigger;

    public SFXSet sound;
    public SFX enterSound;
    public SFX exitSound;
    public SFX shootSound;

    public bool saveJellies;
    float mEnterCooldown = 0f;

    public GameObject[] fargoPlanes;
    public Transform passengerGate;

    public override void EnterDinosaur()
    {
        if (mDelegate != null)
        {
            mDelegate.OnPlayerEnterTankieTurret(this);
        }

        mEnterCooldown = Time.time + 0.1f;
        SMMTools.SetActive(trigger.gameObject, false);
        mState = STATE_IDLING;
        for (int i = fargoPlanes.Length - 1; i >= 0; --i)
        {
            SMMTools.SetActive(fargoPlanes[i], true);
        }
        clip.Blend("sleep", 0);
        pilot = true;
        World.current.OnEnterDinosaur(this, saveJellies);

        // Vertical input is ignored after boarding until the stick has once returned near zero, so
        // a stick still held from before does not swing the barrel.
        mHasZeroY = false;

        // Each boarding starts aiming at angle 0, plus turretDegreeOffset.
        turretTargetDegree = 0f;
        ReloadTurretTargetRotation();

        Vector3 p = body.position;
        p.z = -5f;
        body.position = p;
        p.z = 0f;
        body.position = p;
    }

    bool mHasZeroY;

    public override void ExitDinosaur()
    {
        // Leaving twice, or leaving a dead turret, is ignored, so the exit sound, the delegate
        // call and World.OnExitDinosaur run once per boarding.
        if(mState == STATE_ABANDON || mState == STATE_DEAD)
        {
            return;
        }

        mState = STATE_ABANDON;
        if (mDelegate != null)
        {
            mDelegate.OnPlayerExitTankieTurret(this);
        }

        cockpit.Reset();
        sound.Play(exitSound);
        SMMTools.SetActive(trigger.gameObject, true);
        for (int i = fargoPlanes.Length - 1; i >= 0; --i)
        {
            SMMTools.SetActive(fargoPlanes[i], false);
        }
        pilot = false;
        clip.Blend("sleep", 1);
        // The player is released at passengerGate.
        World.current.OnExitDinosaur(this, passengerGate.position);
    }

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
    /// Registration always leaves the turret unpiloted and asleep; OnDead re-registers to restore
    /// the turret, then marks it dead.
    /// </summary>
    public override void OnRegister()
    {
        World.current.tankie = this;

        base.OnRegister();
        
        ReloadClip();

        mState = STATE_ABANDON;
        for (int i = fargoPlanes.Length - 1; i >= 0; --i)
        {
            SMMTools.SetActive(fargoPlanes[i], false);
        }
        pilot = false;
        clip.Blend("sleep", 1);
    }

    public override void OnUnregister()
    {
        if(World.current.tankie ==  this)
        {
            World.current.tankie = null;
        }
        
        SMMTools.SetActive(trigger.gameObject, true);

        // Clears the cooldown so the first shot after the next registration is not delayed.
        mFireTimer = -10f;

        base.OnUnregister();
    }

    void Awake()
    {
        // The trigger's button press is what boards the turret.
        trigger.mOnPressButton = OnPressToEnterDinosaur;
        ReloadClip();
    }

    void Start()
    {
        World.current.AddAgent(this);
    }

    public override void StopAllActions()
    {
        base.StopAllActions();
        cockpit.direction = Vector3.zero;
        cockpit.action = Agent.ACTION_IDLE;
    }

    public float turretTargetDegree;
    public float turretDegreeOffset;
    public Quaternion turretSleepRotation;
    Quaternion mTurretTargetRotation;
    Quaternion mTurretRotation;

    /// <summary>
    /// Clamps the aim angle to 0..90 before adding the offset, so the offset shifts the range
    /// rather than being clamped. Example: a target of 120 with offset 15 clamps to 90 and yields a
    /// z rotation of 105 degrees.
    /// </summary>
    public void ReloadTurretTargetRotation()
    {
        if(turretTargetDegree < 0f)
        {
            turretTargetDegree = 0f;
        }
        if(turretTargetDegree > 90f)
        {
            turretTargetDegree = 90f;
        }

        mTurretTargetRotation = Quaternion.Euler(0f, 0f, 
            turretTargetDegree + turretDegreeOffset);
    }

    public Transform turretContainer;
    public Transform turret;
    public Transform turretReference;
    public Transform turretMouth;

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
        
        float x = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
        float y = GamePad.GetAxis(GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);
        
        // Horizontal input is reduced to -1, 0 or 1 for the cockpit, while vertical keeps its
        // analogue value.
        cockpit.direction.x = x == 0f ? 0 : x < 0f ? -1 : 1;
        cockpit.direction.y = y;
        if (x < 0f)
        {
            cockpit.face = Agent.FACE_LEFT;
        }
        else if (x > 0f)
        {
            cockpit.face = Agent.FACE_RIGHT;
        }
        
        if (x != 0f)
        {
            cockpit.action = Agent.ACTION_WALK;
        }
        else
        {
            cockpit.action = Agent.ACTION_IDLE;
        }

        if(mHasZeroY == false && -0.1f < y && y < 0.1f)
        {
            mHasZeroY = true;
        }
        // Horizontal input takes priority over vertical. Right (x > 0) lowers the angle and left
        // raises it; once mHasZeroY is set, up raises it and down lowers it. With rotationSpeed 10
        // and a 0.02 s frame, the angle moves 0.2 degrees.
        if(x > 0f)
        {
            turretTargetDegree -= rotationSpeed * deltaTime;
            ReloadTurretTargetRotation();
        }
        else if(x < 0f)
        {
            turretTargetDegree += rotationSpeed * deltaTime;
            ReloadTurretTargetRotation();
        }
        else if(y > 0f && mHasZeroY)
        {
            turretTargetDegree += rotationSpeed * deltaTime;
            ReloadTurretTargetRotation();
        }
        else if(y < 0f && mHasZeroY)
        {
            turretTargetDegree -= rotationSpeed * deltaTime;
            ReloadTurretTargetRotation();
        }

        // mFireTimer holds the earliest time the next shot may fire.
        if(GamePad.GetButtonDown(GamePad.BUTTON_FIRE, cockpit.gamePadIndex) &&
            mFireTimer < Time.time)
        {
            FireOneRocket();
        }
    }

    public float fireCooldownTime = 1f;
    public float rocketLaunchSpeed = 30f;
    float mFireTimer = -10f;

    void FireOneRocket()
    {
        sound.Play(shootSound);

        mFireTimer = Time.time + fireCooldownTime;
        // Stopping first restarts the shoot clip from the beginning even if it is still playing.
        clip.Stop("shoot");
        clip.Play("shoot");
        // The rocket flies along the barrel axis, from turretReference to turretMouth, flattened
        // to z = 0 and normalised. It starts at the mouth with speed rocketLaunchSpeed.
        Vector3 p = turretMouth.position;
        p.z = 0f;
        Vector3 diff = p - turretReference.position;
        diff.z = 0f;
        Vector3 direction = diff.normalized;

        TankieTurretRocket rocket = World.current.SpawnAgent(Family.TANKIE_TURRET_ROCKET, p,
            Quaternion.identity) as TankieTurretRocket;

        rocket.direction = direction; 
        rocket.velocity = direction * rocketLaunchSpeed;
        rocket.ReloadLaunchRotation();
        rocket.Launch();
    }

    public float rotationSpeed = 10f;

    void Update()
    {
        float dt = Time.deltaTime;

        if(pilot)
        {
            UpdatePilot(dt);
        }

        // Checked whether or not the turret is piloted; OnDead's guard keeps the reset from
        // repeating every frame.
        if (body.position.y < -5f)
        {
            OnDead();
        }
    }

    /// <summary>
    /// The STATE_DEAD guard stops repeated falls from resetting the level more than once; the
    /// state stays dead after the re-register until the turret is registered or boarded again.
    /// </summary>
    public override void OnDead()
    {
        if (mState == STATE_DEAD)
        {
            return;
        }
        mState = STATE_DEAD;
        World.current.ResetLevel(0.5f);
        OnUnregister();
        OnRegister();
        mState = STATE_DEAD;
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;

        // Unpiloted, the rotation eases towards the sleep pose by 5 * dt of the gap per frame.
        // Piloted, it takes the target rotation at once.
        if(mState == STATE_ABANDON || mState == STATE_DEAD)
        {
            mTurretRotation = Quaternion.Lerp(mTurretRotation, 
                turretSleepRotation, 5f * dt);
        }
        else
        {
            mTurretRotation = mTurretTargetRotation;
        }
        
        turret.localRotation = mTurretRotation;

        if(debug)
        {
            Vector3 diff = turretMouth.position - turretReference.position;
            Debug.DrawLine(turretReference.position, 
                turretReference.position + diff * 10f, Color.red);
        }
    }

    /// <summary>
    /// Optional listener told when the player enters or exits; both calls are skipped while it is
    /// null.
    /// </summary>
    TankieTurretDelegate mDelegate;
    public void SetDelegate(TankieTurretDelegate sender)
    {
        mDelegate = sender;
    }
}
