/*
 * Drives a hopping dog enemy that patrols, spots the player, bites, sleeps in spore areas, and can
 * be stunned, killed and reset. Each frame Update fills the cockpit with a command, from the
 * gamepad or from the bot state machine. UpdateMovement then turns the cockpit's action and
 * message into hops, bites and gravity, while mState tracks standing, airborne, sleeping or
 * stunned. Hops and bites start only from the standing state, so the bot chooses once per landing.
 * OnValidate precomputes jump speeds and clip speeds so each animation spans one hop's airtime.
 */
using UnityEngine;
using System.Collections;

public class Hound : Monster, IResettable {
    /// <summary>
    /// A movement state held in mState. It shares its value with MSG_BITE, but the two live in
    /// different fields and are never compared with each other.
    /// </summary>
    const int STATE_BITING = 0x12D;  // 301

    /// <summary>
    /// Bot states for mBotState; only these three values are handled, and any other value is forced
    /// back to BOT_IDLING inside UpdateBot.
    /// </summary>
    const int BOT_IDLING = 1;
    const int BOT_WALKING = 2;
    const int BOT_ATTACKING = 4; // Walking in the direction of the player

    // Command
    const int MSG_BITE = 0x012D;  // 301

    public bool keyboard;           // Handles user command if set to true
    public float postTime = 2;
    public HoundAI ai;
    public float hopHeight = 0.6f;
    public float biteHopHeight = 0.9f;
    public float biteRange = 2;         // Used for enemy scan
    public float sightRange = 2;        // Used for enemy scan
    public float sightHeight = 3;       // Height limit for sight scan
    public float patrolRadius = 4;      // Used for walk patrol
    public Animation clip;
    public Transform chassis;
    public BoxCollider bodyCollider;

    /// <summary>
    /// Written by OnValidate from hopHeight and biteHopHeight, so changing those heights at runtime
    /// has no effect until validation runs again.
    /// </summary>
    public float cachedStartHopVelocity;
    public float cachedStartBiteVelocity;
    public float cachedHopAnimationSpeed = 1;
    public float cachedBiteAnimationSpeed = 1;

    /// <summary>
    /// Seconds spent idling on standing frames; once it passes postTime the bot may start a patrol
    /// walk.
    /// </summary>
    float mAITimer;

    public SFXSet sound;
    public LayerMask scannerObstacleMask;


    /// <summary>
    /// (New enemy bot AI)
    /// </summary>
    Vector3 mSpawnPoint;

    AnimationState mBiteClip;
    AnimationState mWalkClip;

    int mBotState;
    /// <summary>
    /// Remaining hop budget for the current walk or attack; each standing frame takes one, and a
    /// negative value returns the bot to idling.
    /// </summary>
    int mBotHops;
    Agent mBotTarget;

    protected Vector3 mLastTestVisibleTargetPoint;


    public bool resettable = true;
    public bool happyDog = true;
    public SFX biteSound;
    public SFX smashSound;
    public SFX stepSound;
    public SFX spottedSound;
    public ParticleSystem sleepParticle;
    public float stunTime = 0.2f;
    public bool sleepInSpore = true;

    /// <summary>
    /// Time.time at which a stun ends.
    /// </summary>
    float mTimer;
    /// <summary>
    /// Starts far in the past so the first spring hit always passes the debounce check in
    /// OnHitSpringStone.
    /// </summary>
    float mSpringTimeout = -10;

    public override int family
    {
        get { return Family.HOUND; }
    }

    public enum HoundAI {
        StandStill,
        WalkPatrol,
    }

    /// <summary>
    /// Clips are rebuilt on every enable, which would drop the sleep pose, so a hound still in
    /// STATE_SLEEPING gets its sleep clip faded back in.
    /// </summary>
    void OnEnable() {
        ReloadClip();

        if (mState == STATE_SLEEPING)
        {
            clip.CrossFade("sleep");
            clip.Blend("sleep", 1);
        }
    }

	/// <summary>
	/// Records the spawn point before base.Awake runs, so OnResetLevel has a position to return to.
	/// </summary>
	protected override void Awake () {
        if (resettable) {
            mSpawnPoint = body.position;
            World.current.AddResettable(this);
        }

        base.Awake();
        ReloadClip();
	}

    /// <summary>
    /// Sets up the clips by layer. Idle, walk and bite share layer 1, sleep overrides them on layer
    /// 4, and the additive hit clip on layer 5 adds on top of the rest. The final Stop and Play
    /// leave idle running with the sleep and fire weights at zero.
    /// </summary>
    void ReloadClip() {
        mWalkClip = clip["walk"];
        mBiteClip = clip["bite"];

        clip["idle"].layer = 1;
        clip["idle"].wrapMode = WrapMode.Loop;
        clip["idle"].blendMode = AnimationBlendMode.Blend;

        clip["walk"].layer = 1;
        clip["walk"].wrapMode = WrapMode.Once;
        clip["walk"].blendMode = AnimationBlendMode.Blend;

        clip["bite"].layer = 1;
        clip["bite"].wrapMode = WrapMode.Once;
        clip["bite"].blendMode = AnimationBlendMode.Blend;

        clip["sleep"].layer = 4;
        clip["sleep"].wrapMode = WrapMode.Loop;
        clip["sleep"].blendMode = AnimationBlendMode.Blend;

        clip["hit"].layer = 5;
        clip["hit"].wrapMode = WrapMode.Once;
        clip["hit"].blendMode = AnimationBlendMode.Additive;

        clip.Stop();
        clip.Play("idle");
        clip.Blend("sleep", 0);
        clip.Blend("fire", 0);
    }

    /// <summary>
    /// Launch speed from v² = -2·h·g, so gravity is expected to be negative. For example, height
    /// 0.6 with gravity -20 gives sqrt(24) ≈ 4.9.
    /// </summary>
    float CalculateJumpVelocity(float height) {
        // A height of zero or below gives no upward velocity, and keeps the root off a negative.
        if (height <= 0) {
            return 0;
        }
        return Mathf.Sqrt(-2 * height * gravity);
    }

    /// <summary>
    /// Speed needed to peak at the world-space height apex from the current height; an apex below
    /// the body gives 0.
    /// </summary>
    float CalculateJumpToHeightVelocity(float apex) {
        return CalculateJumpVelocity(apex - body.position.y);
    }

    /// <summary>
    /// Fits each clip to its airtime. Rise time is v/|g| and fall time is the same, so a 4.9 launch
    /// under gravity -20 stays up about 0.49 s, and a 0.5 s walk clip then plays at about 1.02
    /// speed, ending on landing.
    /// </summary>
    void OnValidate() {
        /* Movement */
        cachedStartHopVelocity = CalculateJumpVelocity(hopHeight);
        cachedStartBiteVelocity = CalculateJumpVelocity(biteHopHeight);

        float ascendTime = -cachedStartHopVelocity / gravity;
        float descendTime = ascendTime;
        float totalTime = ascendTime + descendTime;
        cachedHopAnimationSpeed = clip["walk"].length / totalTime;

        ascendTime = -cachedStartBiteVelocity / gravity;
        descendTime = ascendTime;

        totalTime = ascendTime + descendTime;  
        cachedBiteAnimationSpeed = clip["bite"].length / totalTime;
    }

    public override void OnRegister() {
        base.OnRegister();
        ReloadClip();
    }

    /// <summary>
    /// Resets both state machines to their resting values so a later OnRegister starts from
    /// standing and idling.
    /// </summary>
    public override void OnUnregister() {
        sound.RemoveAllSources();
        mState = STATE_STANDING;
        mBotState = BOT_IDLING;

        if (sleepParticle != null) {
            sleepParticle.Stop(true);
            sleepParticle.Clear();
        }

        base.OnUnregister();
    }

    /// <summary>
    /// Maps the gamepad onto the cockpit. The horizontal axis is snapped to -1, 0 or 1, the
    /// vertical axis is passed through raw, and facing is left unchanged when the stick is centred.
    /// </summary>
    void UpdatePilot(float deltaTime) {
        if (World.current.IsPausing())
            return;
        if (GamePad.level > 0)
            return;

        float axis = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
        float axisY = GamePad.GetAxis(GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);

        cockpit.direction.x = axis == 0 ? 0 : axis < 0 ? -1 : 1;
        cockpit.direction.y = axisY;

        if (axis != 0) {
            cockpit.action = CMD_RUN;
        }
        else {
            cockpit.action = CMD_IDLE;
        }

        if (axis < 0) {
            cockpit.face = FACE_LEFT;
        }
        else if (axis > 0) {
            cockpit.face = FACE_RIGHT;
        }
    }

    /// <summary>
    /// Mirrors the chassis to the facing side. The collider centre's x is moved to the same side so
    /// the hitbox follows the sprite; the work is done only when the scale actually changes.
    /// </summary>
    void UpdateAppearance(float dt) {
        if (clip == null)
            return;

        float localScaleX = cockpit.face == FACE_LEFT ? -1 : 1;
        if (chassis.localScale.x != localScaleX) {
            Vector3 center = bodyCollider.center;
            center.x = localScaleX * Mathf.Abs(center.x);
            bodyCollider.center = center;
            chassis.localScale = new Vector3(localScaleX, 1, 1);
        }
    }

    // Bot
    void UpdateBot(float dt) {
        if (mState != STATE_STANDING) {
            return;
        }

        Vector3 p = body.position;

        while (true) {
            if (mBotState == BOT_ATTACKING) {
                // After a sighting sets the budget to 4, this branch issues commands at 3, 2, 1
                // and 0, four hops or bites in all, and idles at -1.
                mBotHops--;
                if (mBotHops < 0) {
                    mBotState = BOT_IDLING;
                    continue;
                }

                if (mBotTarget != null) {
                    float dx = mBotTarget.origin.x - p.x;
                    cockpit.UpdateDirection(dx);

                    // Bites when the target is strictly within biteRange on x. For example, with
                    // biteRange 2, dx 1.5 bites and dx 2 only hops toward it.
                    if (-biteRange < dx && dx < biteRange) {
                        // Bite!
                        cockpit.action = CMD_RUN;
                        cockpit.message = MSG_BITE;
                    }
                    else {
                        cockpit.action = CMD_RUN;
                    }
                    return;
                }

                // Lost target
                mBotState = BOT_IDLING;
                return;
            }
            else if (mBotState == BOT_WALKING) {
                // The player is rescanned on every walking hop, so a patrol can switch straight
                // into an attack.
                Agent s = ScanTarget();
                if (s != null) {
                    sound.Play(spottedSound);

                    mBotHops = 4;
                    mBotTarget = s;
                    mBotState = BOT_ATTACKING;

                    if (happyDog) {
                        float r = Random.value;
                        if (r < 0.5f) {
                            World.current.SpawnEmoticon(Family.EMOTICON_ANGRY, this, Vector3.up * 2, 1);
                        }
                        else {
                            World.current.SpawnEmoticon(Family.EMOTICON_HAPPY, this, Vector3.up * 2, 1);
                        }
                    }
                    continue;
                }


                // Idling sets the budget to 0 or 1, and the idle branch already issues the first
                // hop, so a patrol walk lasts one or two hops.
                mBotHops--;
                if (mBotHops < 0) {
                    mBotState = BOT_IDLING;
                    continue;
                }

                // Turns back toward patrolPoint once outside the radius. For example, with
                // patrolRadius 4, x 10 and patrolPoint.x 5 give 5 > 4, so the dog turns left.
                float dx2 = p.x - patrolPoint.x;
                if (dx2 < -patrolRadius) {
                    // turn right
                    cockpit.face = FACE_RIGHT;
                    cockpit.direction = Vector3.right;
                    cockpit.action = CMD_RUN;
                }
                else if (dx2 > patrolRadius) {
                    // turn left
                    cockpit.face = FACE_LEFT;
                    cockpit.direction = Vector3.left;
                    cockpit.action = CMD_RUN;
                }
                else {
                    // collides
                    if (CollidedLeft && cockpit.direction.x < 0 || CollidedRight && cockpit.direction.x > 0) {
                        mBotState = BOT_IDLING;
                    }
                    // is falling
                    else if (groundSensorLength > 0 && !HasGroundAhead()) {
                        mBotState = BOT_IDLING;
                    }
                    // is blocked
                    else if (wallSensorLength > 0 && HasWallAhead()) {
                        mBotState = BOT_IDLING;
                    }

                    // Keep walking
                }
                return;
            }
            else if (mBotState == BOT_IDLING) {
                // Runs on the first idle frame only: it clears the timer and stops the run,
                // keeping the direction in line with the facing.
                if (cockpit.action != CMD_IDLE) {
                    mAITimer = 0;
                    cockpit.action = CMD_IDLE;
                    cockpit.direction = cockpit.face == FACE_RIGHT ? Vector3.right : Vector3.left;
                }

                Agent s = ScanTarget();
                if (s != null) {
                    sound.Play(spottedSound);
                    mBotHops = 4;
                    mBotTarget = s;
                    mBotState = BOT_ATTACKING;

                    if (happyDog) {
                        float r = Random.value;
                        if (r < 0.5f) {
                            World.current.SpawnEmoticon(Family.EMOTICON_ANGRY, this, Vector3.up * 2, 1);
                        }
                        else {
                            World.current.SpawnEmoticon(Family.EMOTICON_HAPPY, this, Vector3.up * 2, 1);
                        }
                    }
                    continue;
                }

                // Time accumulates only on standing frames, because UpdateBot returns early in
                // every other state.
                mAITimer += dt;
                if (mAITimer > postTime) {

                    mAITimer = 0;

                    if (ai == HoundAI.WalkPatrol) {
                        // Set walk

                        mBotHops = Random.Range(0, 2);

                        mBotState = BOT_WALKING;
                        float dx = p.x - patrolPoint.x;
                        if (dx < -patrolRadius) {
                            // turn right
                            cockpit.face = FACE_RIGHT;
                            cockpit.direction = Vector3.right;
                            cockpit.action = CMD_RUN;
                        }
                        else if (dx > patrolRadius) {
                            // turn left
                            cockpit.face = FACE_LEFT;
                            cockpit.direction = Vector3.left;
                            cockpit.action = CMD_RUN;
                        }
                        else {
                            cockpit.UpdateDirection(Random.value < 0.5f ? -1 : 1);
                            cockpit.action = CMD_RUN;
                        }
                    }
                }
                return;
            }
            else {
                // Unknown state. Force reset
                mBotState = BOT_IDLING;
            }
        }
    }

    /// <summary>
    /// Only the current player is ever considered; it must pass the range box and then the
    /// line-of-sight test.
    /// </summary>
    protected Agent ScanTarget() {

        Agent agent = World.current.player;
        if (agent != null) {
            if (IsTargetInRange(agent)) {
                bool visible = IsTargetVisible(agent);
                if (visible) {
                    // Bark!
                    return agent;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Axis-aligned box test with inclusive bounds. For example, with sightRange 2 and sightHeight
    /// 3, an offset of (2, -3) is in range and (2.1, 0) is not.
    /// </summary>
    bool IsTargetInRange(Agent agent) {
        Vector3 dpos = agent.origin - body.position;
        if (dpos.x < -sightRange) {
            return false;
        }

        if (dpos.x > sightRange) {
            return false;
        }

        if (dpos.y < -sightHeight) {
            return false;
        }

        if (dpos.y > sightHeight) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Casts up to three rays: first straight at the target, then two offsets of 1/3 unit across
    /// the main direction (up and down for a mostly horizontal line, left and right otherwise), so
    /// a target half hidden behind an edge can still be seen.
    /// </summary>
    bool IsTargetVisible(Agent agent) {        
        Vector3 origin = body.position + Vector3.up / 2;
        Vector3 target = agent.origin;
        Vector3 dir = target - origin;

        if (IsTargetVisible(agent, Vector3.zero)) {
            return true;
        }

        if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y)) {
            return IsTargetVisible(agent, Vector3.up / 3) ||
                IsTargetVisible(agent, Vector3.down / 3);
        }
        else {
            return IsTargetVisible(agent, Vector3.left / 3) ||
                IsTargetVisible(agent, Vector3.right / 3);
        }
    }

    /// <summary>
    /// One ray from half a unit above the body, flattened to z = 0. Only the first hit on
    /// scannerObstacleMask counts. If that hit is the agent's own collider the target is visible;
    /// any other collider blocks it. No hit at all, or zero distance, also counts as visible.
    /// </summary>
    bool IsTargetVisible(Agent agent, Vector3 offset) {
        Vector3 origin = body.position + Vector3.up / 2;
        Vector3 target = agent.origin + offset;
        Vector3 dir = target - origin;

        target.z = 0;
        origin.z = 0;
        dir.z = 0;

        float distance = dir.magnitude;

        RaycastHit hitInfo;

        if (distance > 0) {
            if (Physics.Raycast(origin, dir.normalized, out hitInfo, distance, scannerObstacleMask)) {

                if (hitInfo.collider == agent.collider) {
                    if (debug)
                        Debug.DrawLine(origin, origin + dir.normalized * hitInfo.distance, Color.red);
                    // Remembers the last point judged visible, including the offset that
                    // succeeded.
                    mLastTestVisibleTargetPoint = target;
                    return true;
                }
                else {
                    if (debug)
                        Debug.DrawLine(origin, target, Color.green);
                    return false;
                }
            }
        }

        mLastTestVisibleTargetPoint = target;
        if (debug)
            Debug.DrawLine(origin, target, Color.red);
        return true;
    }

    public override void OnHitSpike(Transform sender, Collision collision) {
        sound.Play(smashSound);
        base.OnHitSpike(sender, collision);
    }

    /// <summary>
    /// Each smash adds one damage, silences the ongoing sounds, wakes a sleeping hound and restarts
    /// the hit clip. The hound is then stunned for stunTime, and it dies once mHealthDamages
    /// reaches health.
    /// </summary>
    public override void OnSmash(Agent sender) {
        if (mState == STATE_DEAD) {
            return;
        }

        mHealthDamages++;
        sound.Stop(spottedSound);
        sound.Stop(biteSound);
        sound.Stop(stepSound);
        sound.Play(smashSound);
        if (mState == STATE_SLEEPING) {
            sleepParticle.Stop(true);
            clip.Blend("sleep", 0);
        }
        // Stopping first makes the hit clip restart from its beginning even if it is already
        // playing.
        clip.Stop("hit");
        clip.Play("hit");
        mTimer = Time.time + stunTime;
        mState = STATE_STUNNED;

        if (mHealthDamages >= health) {
            OnDead();
        }
    }

    /// <summary>
    /// Called through HoundAnimation; footsteps are silent while airborne.
    /// </summary>
    public void StepSound() {
        if (mState != STATE_AIRBORNE) {
            sound.Play(stepSound);
        }
    }

    public void BiteSound() {
        sound.Stop(spottedSound);
        sound.Play(biteSound);
    }

    /// <summary>
    /// Movement state machine over mState. A continue re-runs the loop after a state change so the
    /// new state acts in the same frame.
    /// </summary>
    void UpdateMovement(float dt) {
        while (true) {
            // A spring jump overrides every state. It takes the larger of a normal hop and the
            // speed needed to reach cockpit.point.y; for example, an apex 3 above the body under
            // gravity -20 gives sqrt(120) ≈ 10.95.
            if (cockpit.message == MESSAGE_JUMP_TO_HEIGHT) {
                cockpit.message = Agent.MESSAGE_NORMAL;
                mState = STATE_WALKING;
                Vector3 v = velocity;
                v.y = Mathf.Max(cachedStartHopVelocity, CalculateJumpToHeightVelocity(cockpit.point.y));
                velocity = v;
                UpdateGravity(dt);
                return;
            }

            // While stunned the hound only falls; once mTimer passes it returns to standing and is
            // processed again at once.
            if (mState == STATE_STUNNED) {
                if (Time.time > mTimer) {
                    mState = STATE_STANDING;
                    continue;
                }

                UpdateGravityWhileStanding(dt);
                return;
            }

            // Wakes up as soon as the origin leaves the spore area.
            if (mState == STATE_SLEEPING) {

                // Spore... :P
                if (!World.current.IsInSpore(origin)) {
                    sleepParticle.Stop(true);
                    mState = STATE_STANDING;
                    clip.Blend("sleep", 0);
                    continue;
                }
                
                UpdateGravityWhileStanding(dt);
                return;
            }

            if (mState == STATE_AIRBORNE) {
                UpdateGravity(dt);

                if (motor.CollidedBottom) {
                    mState = STATE_STANDING;
                }
                return;
            }

            // Walking and biting both carry the hound sideways at runSpeed until it lands, which
            // ends the hop.
            if (mState == STATE_WALKING || mState == STATE_BITING) {
                Move(cockpit.direction, runSpeed * dt);
                UpdateGravity(dt);

                if (motor.CollidedBottom) {
                    mState = STATE_STANDING;
                }
                return;
            }

            // The only state that starts actions. Spore sleep is checked first, then a bite
            // message, then a run command; each sets an upward velocity and a clip speed fitted to
            // that hop's airtime.
            if (mState == STATE_STANDING) {
                if (sleepInSpore) {
                    bool inside = World.current.IsInSpore(origin);
                    if (inside) {
                        mState = STATE_SLEEPING;
                        sleepParticle.Play(true);
                        clip.CrossFade("sleep");
                        clip.Blend("sleep", 1);
                        return;
                    }
                }

                // Check if we can start biting
                if (cockpit.message == MSG_BITE) {
                    cockpit.message = Agent.MESSAGE_NORMAL;
                    mState = STATE_BITING;
                    velocity.y = cachedStartBiteVelocity;
                    mBiteClip.speed = cachedBiteAnimationSpeed;
                    clip.Stop("bite");
                    clip.Play("bite");
                    // Idle is queued so the pose returns to it once the one-shot clip ends.
                    clip.PlayQueued("idle");
                    return;
                }
                else {
                    // Check if we can start hopping
                    if (cockpit.action == CMD_RUN) {
                        mState = STATE_WALKING;
                        velocity.y = cachedStartHopVelocity;
                        mWalkClip.speed = cachedHopAnimationSpeed;
                        clip.Stop("walk");
                        clip.Play("walk");
                        clip.PlayQueued("idle");
                        return;
                    }
                }

                UpdateGravityWhileStanding(dt);

                // Walking off a ledge without jumping turns the hound airborne.
                if (!motor.CollidedBottom) {
                    mState = STATE_AIRBORNE;
                }
                return;
            }

            // Unknown state detected!
            mState = STATE_STANDING;
        }
    }

    /// <summary>
    /// Order matters: platform carrying applies only when standing or walking, the command source
    /// fills the cockpit, collision flags are reset before UpdateMovement reads
    /// motor.CollidedBottom, and the flip comes after movement.
    /// </summary>
    void Update() {
        if (mState == STATE_DEAD)
            return;
        bool isStatic = gameObject.isStatic;
        float dt = Time.deltaTime;

        if (mState == STATE_STANDING || mState == STATE_WALKING) {
            UpdatePlatformMovement(dt);
        }

        if (pilot) {
            if (keyboard) {
                UpdatePilot(dt);
            }
            else {
                UpdateBot(dt);
            }
        }

        ResetCollisionFlag();
        UpdateMovement(dt);
        UpdateAppearance(dt);

        // Dead zone
        if (body.position.y < -7) {
            OnDead();
        }
    }

    /// <summary>
    /// Idempotent: a second call while dead does nothing, so the event fires and the coroutine
    /// starts only once.
    /// </summary>
    public override void OnDead() {
        if (mState == STATE_DEAD) {
            return;
        }


        mState = STATE_DEAD;
        ReleaseKey();
        if (sleepParticle != null) {
            sleepParticle.Stop(true);
        }
        mSpawnTime = Time.time + spawnDelay;

        if (OnMonsterDead != null) {
            OnMonsterDead.Invoke(this);
        }

        StartCoroutine(StepPlayDead());
    }

    /// <summary>
    /// Death fling. The collider is disabled, then the body is launched with velocity (8·dx, 10)
    /// and gravity is integrated by hand each frame for two seconds. After that the object is
    /// deactivated when resettable, or despawned otherwise.
    /// </summary>
    IEnumerator StepPlayDead() {

        if (mCollider != null) {
            mCollider.enabled = false;
        }

        // Fall down with a direction
        float dx = -cockpit.direction.x;

        if (mLastCollisionPoint.x != 0) {
            dx = -Mathf.Sign(mLastCollisionPoint.x);
        }
        else if (World.current.player != null) {
            float playerX = body.position.x - World.current.player.origin.x;
            if (playerX < 0) {
                dx = -1;
            }
            else if (playerX > 0) {
                dx = 1;
            }
        }

        Vector3 velocity = new Vector3(dx * 8, 10);
        Vector3 velocityG = new Vector3(0, gravity);

        Vector3 p = body.position;

        float timer = 0;
        while(true) {
            float dt = Time.deltaTime;
            timer += dt;
            // Velocity is updated before position each frame; the timer is checked after the
            // yield, so at least one frame is always shown.
            velocity += velocityG * dt;
            p += velocity * dt;  
            body.position = p;

            yield return null;

            if (timer >= 2) {
                break;
            }
        }

        // Deactivate
        if (resettable) {
            SMMTools.SetActive(gameObject, false);
        }
        else {
            World.current.DespawnAgent(this);
        }

    }

    /// <summary>
    /// Marks the two patrol bounds with 1-unit vertical red lines; outside play mode they are
    /// centred on the transform.
    /// </summary>
    void OnDrawGizmos() {
        Vector3 p = patrolPoint;
        if (!Application.isPlaying) {
            p = transform.position;
        }

        Gizmos.color = Color.red;
        Gizmos.DrawLine(
            p - Vector3.right * patrolRadius - Vector3.up / 2,
            p - Vector3.right * patrolRadius + Vector3.up / 2);

        Gizmos.DrawLine(
            p + Vector3.right * patrolRadius - Vector3.up / 2,
            p + Vector3.right * patrolRadius + Vector3.up / 2);
    }

    /// <summary>
    /// Stops any running death fling, moves the body back to its spawn point while the object is
    /// inactive, then reactivates it and registers it again. OnRegister reloads the clips and
    /// OnUnregister clears the bot and movement states.
    /// </summary>
    public void OnResetLevel() {
        StopAllCoroutines();
        SMMTools.SetActive(gameObject, false);

        if (isRegistered) {
            OnUnregister();
            isRegistered = false;
        }
        body.position = mSpawnPoint;
        SMMTools.SetActive(gameObject, true);

        OnRegister();
    }

    public override void OnHitSpringStone(Agent sender, float bounceHeight) {

        Vector3 origin = body.position;
        Vector3 stone = sender.body.position;

        // Meeting a stone from below while rising, nearly aligned on x and more than 0.5 below it,
        // only cancels velocity instead of bouncing.
        if (Mathf.Abs(stone.x - origin.x) <= 0.5f &&  
            Mathf.Abs(stone.y - origin.y) > 0.5f && stone.y > body.position.y && velocity.y > 0) {
            velocity = Vector3.zero;
            return;
        }

        // Debounces repeated contacts from the same stone for 0.3 seconds.
        if (mSpringTimeout >= Time.time) {
            return;
        }

        mSpringTimeout = Time.time + 0.3f;

        // Keeps the remembered apex unless the current one differs by 20% or more. For example, 5
        // against 5.5 differs by 0.5, below 1.0, so 5 is kept.
        if (Mathf.Abs(mLastSpringApex - mApex) >= 0.2f * mApex) {
            mLastSpringApex = mApex;
        }

        cockpit.message = MESSAGE_JUMP_TO_HEIGHT;
        // The target height is at least the remembered apex. For example, stone y 1, bounceHeight
        // 3 and biteHopHeight 0.9 give 1 + 3 - 1.6 = 2.4. UpdateMovement consumes this message on
        // its next run.
        cockpit.point = new Vector3(0, Mathf.Max(mLastSpringApex, stone.y + bounceHeight + (biteHopHeight - 2.5f)));
        ignoreGravityWhileStanding = false;
    }
}
