/*
 * Drives one villager character each frame. Update picks an input source: the gamepad through
 * UpdatePilot, or the patrol-and-shoot bot through UpdateBot. Both only write requests into the
 * shared cockpit, and UpdateBehaviour and UpdateMovement then consume those requests through an
 * integer state machine (mState) that moves the body with the motor and gravity. Timed requests
 * such as jump and fire carry an expiry time in cockpit.point.z, so a press is honoured for 0.1
 * seconds after it is made. Coroutine helpers such as JumpTo and StepWalkAndJumpTo script movement
 * by posting the same cockpit messages and polling mState until the villager lands, while spring,
 * smash, explosion and rocket callbacks feed in further messages or state changes.
 */
using UnityEngine;

public class Villager : Monster {
    public enum VillagerAI {
        StandStill,
        WalkPatrol
    }

    /// <summary>
    /// Bot sub-states used only by UpdateBot; any other value of mBotState, such as its initial 0,
    /// is reset to BOT_IDLING on the next bot update.
    /// </summary>
    private const int BOT_IDLING = 1;
    private const int BOT_WALKING = 2;
    
    /// <summary>
    /// Jump apex in world units above the take-off point. ReloadData turns it into
    /// mInitialJumpVelocity, so a change made after Awake needs a ReloadData call.
    /// StepWalkAndJumpTo also uses it as the threshold for ledges that need a targeted jump.
    /// </summary>
    public float jumpHeight = 2.5f;
    /// <summary>
    /// Seconds the bot stands idle before turning round and, with WalkPatrol, walking again.
    /// </summary>
    public float postTime = 2f;
    public SFXSet sound;
    public SFX shootSound;
    public SFX jumpSound;
    /// <summary>
    /// When pilot is set, true reads the gamepad in UpdatePilot and false runs UpdateBot.
    /// </summary>
    public bool keyboard;
    public VillagerAI ai;
    public Animation clip;
    private AnimationState mWalkGunClip;
    private AnimationState mWalkClip;
    private AnimationState mIdleClip;

    private float mInitialJumpVelocity;
    /// <summary>
    /// Current idle animation weight, eased toward 0 while walking and toward 1 otherwise;
    /// UpdateAppearance and SetGun give the walk clip its complement.
    /// </summary>
    private float mIdleWeight = 1f;
    public SFX walkSound;

    public bool debugSleep;


    // -----------------------------------------------
    // Generic Functions
    // -----------------------------------------------

    public override int family {
        get { return Monster.VILLAGER; }
    }

    protected override void Awake() {
        base.Awake();
        
        // Precomputes the jump velocity and configures the animation layers at creation; OnEnable
        // and OnRegister reapply the clip setup.
        ReloadData();
        ReloadClip();
    }


    public override Vector3 origin
    {
        get { return body.position + Vector3.up; }
    }
    
    public virtual void ReloadData() {
        // Example: with jumpHeight 2.5 and gravity -20 this is sqrt(-2 * 2.5 * -20) = 10 units per
        // second upward.
        mInitialJumpVelocity = CalculateJumpVelocity(jumpHeight);
    }

    protected virtual void ReloadClip() {
        // Caches the states UpdateAppearance reweights each frame; SetGun may later point
        // mWalkClip at walk_gun instead.
        mWalkClip = clip["walk"];
        mIdleClip = clip["idle"];

        // Higher layers receive weight first in Unity's legacy Animation, so idle and walk blend
        // underneath sleep (4) and the additive hit flash (5).
        clip["idle"].layer = 1;
        clip["idle"].wrapMode = WrapMode.Loop;
        clip["idle"].blendMode = AnimationBlendMode.Blend;

        clip["walk"].layer = 2;
        clip["walk"].wrapMode = WrapMode.Loop;
        clip["walk"].blendMode = AnimationBlendMode.Blend;

        // Optional clips are configured only if the model has them, while idle and walk are used
        // unconditionally.
        if (clip["walk_gun"] != null) {
            clip["walk_gun"].layer = 2;
            clip["walk_gun"].wrapMode = WrapMode.Loop;
            clip["walk_gun"].blendMode = AnimationBlendMode.Blend;
        }

        if (clip["sleep"] != null) {
            clip["sleep"].layer = 4;
            clip["sleep"].wrapMode = WrapMode.Loop;
            clip["sleep"].blendMode = AnimationBlendMode.Blend;
        }

        if (clip["hit"] != null) {
            clip["hit"].layer = 5;
            // ClampForever holds the last frame after a one-shot play instead of looping, and
            // additive blending lays the hit on top of the current pose.
            clip["hit"].wrapMode = WrapMode.ClampForever;
            clip["hit"].blendMode = AnimationBlendMode.Additive;
        }

        if (clip["fire"] != null) {
            clip["fire"].layer = 1;
            clip["fire"].wrapMode = WrapMode.ClampForever;
            clip["fire"].blendMode = AnimationBlendMode.Blend;
        }

        // Stops every state and re-enables idle and walk; these starting weights are overwritten
        // on the next frame by UpdateAppearance from mIdleWeight.
        clip.Stop();
        clip["idle"].enabled = true;
        clip["walk"].enabled = true;
        clip["walk"].weight = 1f;
        clip["idle"].weight = 0f;

        if (clip["sleep"] != null) {
            // Fades sleep toward zero weight so a reload leaves the villager visually awake;
            // OnEnable restores it when needed.
            clip.Blend("sleep", 0f);
        }
    }

    void OnEnable() {
        ReloadClip();

        // ReloadClip cleared the sleep blend, so a villager re-enabled while still in
        // STATE_SLEEPING must fade it back in.
        if (mState == STATE_SLEEPING) {
            clip.Blend("sleep", 1f);
        }
    }

    public override void OnRegister() {
        base.OnRegister();
        ReloadClip();

        // Only villagers whose family is exactly VILLAGER take the world's helmet and rifle flags;
        // a subclass reporting another family keeps its current equipment.
        if (family == VILLAGER) {
            SetHelmet(World.current.mNinthHelmet);
            SetGun(World.current.mNinthRifle);
        }
    }

    public void PlayWalkSound() {
        // Called from VillagerWalk; the footstep is dropped unless the state machine is walking.
        if (mState == STATE_WALK) {
            sound.Play(walkSound);
        }
    }

    public override void OnUnregister() {
        // Undoes OnRegister: silences sounds, strips equipment and clears any sleep particles
        // before the base teardown.
        sound.RemoveAllSources();

        if (family == VILLAGER) {
            SetHelmet(false);
            SetGun(false);
        }

        if (sleepParticle != null) {
            sleepParticle.Stop(true);
            sleepParticle.Clear();
        }

        base.OnUnregister();
    }

    public override void OnDead() {
        // Stops emitting without clearing, so particles already emitted can play out.
        if (sleepParticle != null) {
            sleepParticle.Stop(true);
        }
        base.OnDead();
    }

    protected virtual void UpdatePilot(float deltaTime) {
        // Pilot input is ignored while the world is paused or GamePad.level is above zero, and the
        // cockpit keeps its previous values.
        if (World.current.IsPausing()) {
            return;
        }

        if (GamePad.level > 0) {
            return;
        }

        float x = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
        float y = GamePad.GetAxis(GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);

        // Horizontal input is reduced to -1, 0 or 1, so analog magnitude never changes walking
        // speed; vertical keeps its raw value.
        cockpit.direction.x = (x == 0) ? 0 : (x < 0) ? -1 : 1;
        cockpit.direction.y = y;

        // Zero input keeps the last facing.
        if (x < 0) {
            cockpit.face = FACE_LEFT;
        }
        else if (x > 0) {
            cockpit.face = FACE_RIGHT;
        }

        if (x != 0) {
            cockpit.action = ACTION_WALK;
        } else {
            cockpit.action = Agent.ACTION_IDLE;
        }

        if (GamePad.GetButtonDown(GamePad.BUTTON_JUMP, cockpit.gamePadIndex)) {            
            cockpit.message = VILLAGER_MSG_BUTTON_A;
            // The z component stores an expiry time, not a position: UpdateMovement accepts the
            // press only while Time.time <= point.z.
            cockpit.point = new Vector3(0, 0, Time.time + 0.1f); // cache for 0.1 second
        }
    }

    private void UpdateAppearance(float dt) {
        if (this.clip == null) {
            return;
        }

        if (mState == STATE_WALK) {
            // Lerp with 10 * dt closes a fraction of the gap each frame, about 1/6 at 60 fps, so
            // idle weight falls from 1 to roughly 0.16 in ten frames.
            mIdleWeight = Mathf.Lerp(mIdleWeight, 0f, 10 * dt);
        } else {
            mIdleWeight = Mathf.Lerp(mIdleWeight, 1f, 10 * dt);
        }

        // Mirrors the whole body horizontally instead of using separate left and right animations.
        float scaleX = (cockpit.face == FACE_LEFT) ? -1 : 1;
        body.localScale = new Vector3(scaleX, 1f, 1f);

        mWalkClip.weight = 1f - mIdleWeight;
        mIdleClip.weight = mIdleWeight;
    }

    /// <summary>
    /// Only the world's player is considered, and only if it lies inside the fire box and at least
    /// one sight ray reaches it.
    /// </summary>
    protected Agent ScanTarget() {
        Agent player = World.current.player;
        if (player != null && IsTargetInRange(player)) {
            bool visible = IsTargetVisible(player);
            if (visible) {
                return player;
            }
        }
        return null;
    }

    private bool IsTargetInRange(Agent agent) {
        // Axis-aligned box test: with fireRange 12 and fireHeight 3, a player 10 units left and 2
        // up passes, and one 4 units up fails.
        Vector3 d = agent.origin - body.position;
        if (d.x < -fireRange) {
            return false;
        }

        if (d.x > fireRange) {
            return false;
        }

        if (d.y < -fireHeight) {
            return false;
        }

        if (d.y > fireHeight) {
            return false;
        }
        
        return true;
    }
    
    private bool IsTargetVisible(Agent agent) {
        // Here d only decides which pair of side rays to try.
        Vector3 origin = body.position + (Vector3.up / 2f);
        Vector3 agentOrigin = agent.origin;
        Vector3 d = agentOrigin - origin;

        // center
        if (IsTargetVisible(agent, Vector3.zero)) {
            return true;
        }

        // left or right
        if (Mathf.Abs(d.x) > Mathf.Abs(d.y)) {
            return IsTargetVisible(agent, Vector3.up / 3f)
                || IsTargetVisible(agent, Vector3.down / 3f);

        } else {
            return IsTargetVisible(agent, Vector3.left / 3f)
                || IsTargetVisible(agent, Vector3.right / 3f);
        }
    }

    private bool IsTargetVisible(Agent agent, Vector3 offset) {
        // Rays start half a unit above the feet and are flattened to z = 0, so depth differences
        // have no effect on the cast.
        Vector3 origin = body.position + (Vector3.up / 2f);
        Vector3 agentOrigin = agent.origin + offset;
        Vector3 d = agentOrigin - origin;

        agentOrigin.z = 0;
        origin.z = 0;
        d.z = 0;
        float distance = d.magnitude;

        RaycastHit hit;
        // Zero distance skips the cast and falls through to visible. A hit on the agent's own
        // collider means clear sight, while a hit on anything else in scannerObstacleMask blocks
        // it.
        if (distance > 0 && Physics.Raycast(origin, d.normalized, out hit, distance, scannerObstacleMask)) {
            if (hit.collider == agent.collider) {
                if (debug) {
                    Debug.DrawLine(origin, origin + d.normalized * hit.distance, Color.red);
                }
                mLastTestVisibleTargetPoint = agentOrigin;
                return true;
            }
            else {
                if (debug) {
                    Debug.DrawLine(origin, agentOrigin, Color.green);
                }
                return false;
            }
        }

        // No collider in the mask lay on the line, so the target counts as visible.
        mLastTestVisibleTargetPoint = agentOrigin;
        if (debug) {
            Debug.DrawLine(origin, agentOrigin, Color.red);
        }
        return true;
    }

    /// <summary>
    /// The bot's own idle or walk phase, kept apart from mState.
    /// </summary>
    private int mBotState;
    /// <summary>
    /// Player last seen by the scan; FireOneShot turns toward it and then clears it.
    /// </summary>
    private Agent mBotTarget;
    protected virtual void UpdateBot(float dt) {
        // A sleeping bot issues no commands and restarts in the idle phase when it wakes.
        if (mState == STATE_SLEEPING) {
            mBotState = BOT_IDLING;
            return;
        }

        Vector3 inLoc = body.position;

        // scan target
        if (mHasGun && mState != STATE_ATTACKING) {
            Agent target = ScanTarget();
            if (target != null) {
                cockpit.UpdateDirection(target.origin - body.position);
                // Same 0.1 second expiry convention as the jump button.
                cockpit.point = new Vector3(0, 0, Time.time + 0.1f); // cache for 0.1 second
                cockpit.message = MSG_FIRE;
                mBotTarget = target;
                return;
            }
        }

        if (mBotState == BOT_WALKING) {
            // Walking stops and the idle timer starts on a side collision in the walking
            // direction, on missing ground ahead when the ground sensor is enabled, or on a wall
            // ahead.
            if (CollidedLeft && cockpit.direction.x < 0) {
                mBotState = BOT_IDLING;
                return;
            }

            if (CollidedRight && cockpit.direction.x > 0) {
                mBotState = BOT_IDLING;
                return;
            }

            if (groundSensorLength > 0 && !HasGroundAhead()) {
                mBotState = BOT_IDLING;
                return;
            }

            // An armed villager checks for walls even with no wall sensor length, because
            // HasWallAhead then looks at least 0.8 units ahead.
            if (wallSensorLength > 0 || mHasGun) {
                if (HasWallAhead()) {
                    mBotState = BOT_IDLING;
                    return;
                }
            }

            // Resumes in the facing direction if the direction was cleared.
            if (cockpit.direction.x == 0) {
                cockpit.direction = (cockpit.face == FACE_RIGHT) ? Vector3.right : Vector3.left;
            }

            cockpit.action = ACTION_WALK;
        }
        else if (mBotState == BOT_IDLING) {
            // On the first idle frame after walking, the timer restarts and the direction is set
            // along the facing, so the reversal below turns the villager round.
            if (cockpit.action != Agent.ACTION_IDLE) {
                mBotTimer = 0;
                cockpit.direction = (cockpit.face == FACE_RIGHT) ? Vector3.right : Vector3.left;
            }

            mBotTimer = mBotTimer + dt;
            cockpit.action = Agent.ACTION_IDLE;
            if (mBotTimer > postTime) {
                mBotTimer = 0;
                // After postTime seconds the negated horizontal direction is passed on; StandStill
                // bots stay in the idle phase and repeat this every postTime.
                cockpit.UpdateDirection(-cockpit.direction.x);
                if (ai == VillagerAI.WalkPatrol) {
                    mBotState = BOT_WALKING;
                }
            }
        } else {
            mBotState = BOT_IDLING;
        }
    }


    private float mBotTimer;

    protected override bool HasWallAhead() {
        bool collided = false;
        // The ray starts radius plus skin ahead of the body centre and ends wallSensorLength from
        // the centre; for example, length 1.5, radius 0.5 and skin 0.05 give a 0.95-unit ray.
        Vector3 origin = body.position + Vector3.up * wallSensorHeight;

        float dx = motor.radius + motor.skin;
        float distance = wallSensorLength - dx;

        // Armed villagers look at least 0.8 units past their edge, even when wallSensorLength is
        // zero or negative.
        if (mHasGun && distance < 0.8f) {
            distance = 0.8f;
        }
        
        // A sensor shorter than the body reports no wall.
        if (distance < 0) {
            return false;
        }
        
        RaycastHit hit;
        if (Physics.Raycast(origin + Vector3.right * cockpit.direction.x * dx, Vector3.right * cockpit.direction.x, out hit, distance, wallSensor)) {
            collided = true;

            if (debug) {
                Debug.DrawLine(origin, origin + Vector3.right * hit.distance, Color.red, 1);
            }
        }
        else {
            if (debug) {
                Debug.DrawLine(origin, origin + Vector3.right * distance, Color.green, 1);
            }
        }
        return collided;
    }
    
    private float CalculateJumpVelocity(float height) {
        // Non-positive heights give no upward speed, for example a JumpTo apex at or below zero.
        if (height <= 0) {
            return 0;
        }
        return Mathf.Sqrt(-2 * height * gravity);
    }

    private float CalculateJumpToHeightVelocity(float apex) {
        // Height is measured from the current feet position, so an apex below the villager gives
        // zero.
        return CalculateJumpVelocity(apex - body.position.y);
    }

    private float CalculateFallingTime(float uy, float distance) {        
        // Time to fall a distance from rest under constant gravity, with distance and gravity both
        // negative for a fall: -3 and -20 give sqrt(0.3) ≈ 0.55 s.
        float t = Mathf.Sqrt(2f * distance / gravity);

        // Falls shorter than 10 units skip the terminal-speed correction, and the uy argument then
        // goes unused.
        if (distance > -10) {
            return t;
        }
        
        // For longer falls, vt is the time at which speed would reach maxFallSpeed starting from
        // uy; after that the remaining distance is covered at that constant speed.
        float vy = maxFallSpeed;
        float vt = (vy - uy) / gravity;
        if (t <= vt) {
            return t;
        }
        
        // Distance covered while accelerating, as average speed times time; the rest is divided by
        // the capped speed.
        float distanceInMaxVelocity = uy * vt + (vy - uy) * vt / 2;
        float restDistance = distance - distanceInMaxVelocity;
        return vt + restDistance / vy;
    }

    /// <summary>
    /// When true, entering a spore area puts the villager to sleep and leaving it wakes it.
    /// </summary>
    public bool sleepInSpore = true;
    public ParticleSystem sleepParticle;

    private float mTimer;

    public GameObject gunPlane;
    /// <summary>
    /// Enables scanning, firing and the walk_gun clip; set through SetGun.
    /// </summary>
    private bool mHasGun;
    public GameObject helmetPlane;
    private bool mHasHelmet;

    public SFX smashSound;

    protected virtual void UpdateBehaviour(float dt) {
        // Spore checks run before movement, so a villager that falls asleep this frame already
        // takes the sleeping branch of UpdateMovement.
        if (sleepInSpore) {
            bool isInSpore = World.current.IsInSpore(origin);
            if (isInSpore && mState != STATE_SLEEPING) {
                mState = STATE_SLEEPING;
                // Clears pending input so no command survives into the sleep.
                cockpit.Reset();
                if (sleepParticle != null) {
                    sleepParticle.Play(true);
                }
                clip.Blend("sleep", 1f);
            }

            if (mState == STATE_SLEEPING && !isInSpore) {
                mState = STATE_IDLE;
                if (sleepParticle != null) {
                    sleepParticle.Stop(true);
                }
                clip.Blend("sleep", 0f);
            }
        }

        UpdateMovement(dt);
    }

    /// <summary>
    /// Earliest Time.time at which a new spring may fire; starting at -10 lets the first spring
    /// through.
    /// </summary>
    float mSpringTimeout = -10;
    /// <summary>
    /// Seconds a smash keeps the villager in STATE_HIT.
    /// </summary>
    public float stunTime = 0.2f;

    protected virtual void UpdateMovement(float dt) {
        Vector3 inLoc = body.position;

        // Sleeping villagers only settle under gravity.
        if (mState == STATE_SLEEPING) {
            UpdateGravityWhileStanding(dt);
            return;
        }

        if (mHasGun) {
            // A fire request is consumed only while its 0.1 s window is open, and the attack timer
            // restarts only when not already attacking.
            if (cockpit.message == MSG_FIRE && Time.time <= cockpit.point.z) {
                cockpit.message = Agent.MESSAGE_NORMAL;
                if (mState != STATE_ATTACKING) {
                    mState = STATE_ATTACKING;
                    mAttackTimer = 0;
                }
            } 

            // Attacking and cooldown both return early, so an armed villager cannot walk or jump
            // until the cooldown ends.
            if (mState == STATE_ATTACKING) {
                UpdateGravityWhileStanding(dt);
                mAttackTimer += dt;
                // The shot comes fireDelay seconds after the request (0.2 by default), followed by
                // a one-second cooldown.
                if (mAttackTimer > fireDelay) {
                    FireOneShot();
                    mAttackTimer = 0;
                    mState = STATE_ATTACK_COOLDOWN;
                }
                return;
            } 

            if (mState == STATE_ATTACK_COOLDOWN) {
                UpdateGravityWhileStanding(dt);
                mAttackTimer += dt;
                if (mAttackTimer > 1) {
                    mState = STATE_IDLE;
                }
                return;
            }
        }

        // The press is consumed only when mGroundTimer is positive; otherwise the message stays
        // and can still trigger a jump if that becomes true before the window closes.
        if (cockpit.message == VILLAGER_MSG_BUTTON_A && Time.time <= cockpit.point.z) {
            if (mGroundTimer > 0) {
                cockpit.message = Agent.MESSAGE_NORMAL;
                mState = STATE_JUMP;

                // Gravity and horizontal motion run before the upward speed is set, so this
                // frame's gravity does not reduce the take-off speed.
                UpdateGravity(dt);
                motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
                Vector3 vn = velocity;
                vn.y = mInitialJumpVelocity;
                velocity = vn;
                return;
            }
        }

        // Ballistic jump toward cockpit.point, whose z holds the apex height, with 0 meaning
        // jumpHeight. For dx 4, dy 1, height 2.5 and gravity -20: apex 2.5, uy 10, a 0.5 s rise, a
        // 1.5-unit fall of about 0.39 s, so ux ≈ 4 / 0.89 ≈ 4.5.
        if (cockpit.message == VILLAGER_MSG_JUMP_TO ||
            cockpit.message == VILLAGER_MSG_JUMP_BACK) {

            float height = cockpit.point.z;
            if (height == 0) {
                height = this.jumpHeight;
            }

            Vector3 vd = cockpit.point - inLoc;
            vd.z = 0;
            float dy = vd.y;
            float dx = vd.x;
            // A target above the requested height raises the apex to the target, making f zero so
            // the villager arrives at the top of the arc.
            float apex = Mathf.Max(dy, height);
            float uy = CalculateJumpVelocity(apex);
            float jumpTime = -uy / gravity;
            float f = apex - dy;
            if (f < 0) {
                f = 0;
            }

            float t2 = CalculateFallingTime(0f, -f);
            float totalTime = jumpTime + t2;
            float ux = dx / totalTime;

            this.velocity = new Vector3(ux, uy, 0);
            // mTimer now counts elapsed jump time; OnSmash uses the same field as a stun deadline.
            mTimer = 0f;

            this.motor.Move(Vector3.right, this.velocity.x * dt);
            this.UpdateGravity(dt);

            // No return follows, so the new jumping state is also advanced by the branch below in
            // this same frame.
            if (cockpit.message == VILLAGER_MSG_JUMP_TO) {
                mState = STATE_JUMPING_TO_TARGET;
            }
            else if (cockpit.message == VILLAGER_MSG_JUMP_BACK) {
                mState = STATE_JUMPING_BACK_TO_TARGET;
            }
            cockpit.message = Agent.MESSAGE_NORMAL;
        }
        else if (cockpit.message == VILLAGER_MSG_SPRING) {
            cockpit.message = Agent.MESSAGE_NORMAL;

            mState = STATE_JUMP;

            Vector3 v = velocity;
            // The spring lifts at least as high as a normal jump, or high enough to reach the
            // requested world height if that is higher.
            v.y = Mathf.Max(mInitialJumpVelocity, CalculateJumpToHeightVelocity(cockpit.point.y));
            velocity = v;
            UpdateGravity(dt);
            return;
        }

        // Stun: mTimer holds the Time.time at which OnSmash's stun ends.
        if (mState == STATE_HIT) {
            UpdateGravityWhileStanding(dt);
            if (Time.time > mTimer) {
                mState = STATE_IDLE;
            }
        } else {
            // Any nonzero motor collision flag during the airborne move ends the jump in
            // STATE_WALK, which drops to idle next frame if no walk is requested.
            if (mState == STATE_JUMP) {
                int flag = 0;
                motor.Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
                flag |= motor.CollisionFlag;
                UpdateGravity(dt);
                flag |= motor.CollisionFlag;

                if (flag > 0) {
                    mState = STATE_WALK;
                }
            }
            else if (mState == STATE_JUMPING_TO_TARGET) {
                mTimer += dt;

                // Facing follows the horizontal speed, while jumping back keeps the current
                // facing.
                if (velocity.x < 0) {
                    cockpit.face = FACE_LEFT;
                } else if (velocity.x > 0) {
                    cockpit.face = FACE_RIGHT;
                }

                int flag = 0;
                motor.Move(Vector3.right, velocity.x * dt);
                flag |= motor.CollisionFlag;
                UpdateGravity(dt);
                flag |= motor.CollisionFlag;

                if (flag > 0) {
                    mState = STATE_WALK;
                }
            }
            else if (mState == STATE_JUMPING_BACK_TO_TARGET) {
                mTimer += dt;

                int flag = 0;
                motor.Move(Vector3.right, velocity.x * dt);
                flag |= motor.CollisionFlag;
                UpdateGravity(dt);
                flag |= motor.CollisionFlag;

                if (flag > 0) {
                    mState = STATE_WALK;
                }
            }
            else if (mState == STATE_WALK) {
                if (cockpit.action != ACTION_WALK) {
                    mState = STATE_IDLE;
                    return;
                }

                UpdateGravity(dt);
                Move(Vector3.right, cockpit.direction.x * runSpeed * dt);
            }
            else if (mState == STATE_IDLE || mState == STATE_FALL) {
                // Walking can start from idle or mid-fall; idle with no ground below becomes a
                // fall, and a fall becomes idle once the motor reports ground below.
                if (cockpit.action == ACTION_WALK) {
                    mState = STATE_WALK;
                    UpdateGravity(dt);
                }
                else if (mState == STATE_FALL) {
                    UpdateGravity(dt);

                    if (motor.CollidedBottom) {
                        mState = STATE_IDLE;
                    }
                }
                else if (mState == STATE_IDLE) {
                    UpdateGravityWhileStanding(dt);
                    if (!motor.CollidedBottom) {
                        mState = STATE_FALL;
                    }
                }
            } else {
                // Any other state, for example attacking after the gun was removed, returns to
                // idle.
                mState = STATE_IDLE;
            }
        }
    }

    private void Update() {
        if (mState == STATE_DEAD) {
            return;
        }
        float dt = Time.deltaTime;
        // Platform carry-over applies only in walk, idle, sleeping and hit states; airborne and
        // attacking states skip it.
        if (mState == STATE_WALK) {
            UpdatePlatformMovement(dt);
        }
        else if (mState == STATE_IDLE || mState == STATE_SLEEPING || mState == STATE_HIT) {
            UpdatePlatformMovement(dt);
        }

        // Input runs before movement so this frame's requests are handled by UpdateBehaviour
        // below.
        if (pilot) {
            if (keyboard) {
                UpdatePilot(dt);
            }
            else {
                UpdateBot(dt);
            }
        }

        // Collision flags are reset after input, whose walking checks read them, and before
        // movement sets them again.
        ResetCollisionFlag();

        UpdateBehaviour(dt);
        UpdateAppearance(dt);
        
        // Falling below y = -7 kills the villager.
        if (body.position.y < -7) {
            OnDead();
        }
    }

    private Quaternion FromRightToRotation(Vector3 b) {
        // Angle of b measured from +x; for example, Vector3.left gives 180 degrees about z.
        float angle = Mathf.Atan2(b.y, b.x);
        return Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
    }

    public float fireRange = 12f;
    public float fireHeight = 3f;
    public float fireDelay = 0.2f;
	protected float mAttackTimer;
    
    /// <summary>
    /// Turns toward the remembered target first, then forgets it, so the rocket leaves on the side
    /// the player is on at firing time.
    /// </summary>
    public virtual void FireOneShot() {
        if (mBotTarget != null) {
            cockpit.UpdateDirection(mBotTarget.origin.x - body.position.x);
            mBotTarget = null;
        }

        Vector3 d = Vector3.right;
        if (cockpit.face == FACE_LEFT) {
            d = Vector3.left;
        }

        // Spawned two units ahead and half a unit up along the facing, so the shot is always
        // horizontal.
        Vector3 origin = body.position + (d * 2f) + (Vector3.up / 2);
        Rocket o = World.current.SpawnAgent(Monster.ROCKET, origin, FromRightToRotation(d)) as Rocket;
        o.direction = d;
        o.Launch();
            
        // Fire plays on layer 1, then idle is cross-faded in once it finishes.
        clip.Play("fire");
        clip.CrossFadeQueued("idle");

        sound.Play(shootSound);
    }

    public LayerMask scannerObstacleMask;
    /// <summary>
    /// Last point a sight ray tested as visible.
    /// </summary>
    protected Vector3 mLastTestVisibleTargetPoint;

    /// <summary>
    /// Extra mState values beside the inherited ones; MSG_FIRE is a cockpit message, not a state.
    /// </summary>
    protected const int STATE_JUMPING_TO_TARGET = 101;
    protected const int STATE_JUMPING_BACK_TO_TARGET = 102;
    protected const int STATE_ATTACKING = 201;
    protected const int STATE_ATTACK_COOLDOWN = 202;

    protected const int MSG_FIRE = 101;

    // api

    public Coroutine JumpTo(Vector3 position) {
        // JumpTo and JumpBackTo differ only in whether facing follows horizontal velocity; the
        // returned coroutine finishes when the villager leaves all jumping states.
        cockpit.message = VILLAGER_MSG_JUMP_TO;
        cockpit.point = position;
        return StartCoroutine(StepWaitWhileJumping());
    }
    
    public Coroutine JumpBackTo(Vector3 position) {
        cockpit.message = VILLAGER_MSG_JUMP_BACK;
        cockpit.point = position;
        return StartCoroutine(StepWaitWhileJumping());
    }
    
    public Coroutine Jump(float height) {
        cockpit.message = VILLAGER_MSG_JUMP_BACK;
        // Vertical jump in place: the target is the current x and y, so dx and dy are zero and z
        // carries the height.
        cockpit.point = new Vector3(body.position.x, body.position.y, height);
        return StartCoroutine(StepWaitWhileJumping());
    }

    public Coroutine Jump() {
        sound.Play(jumpSound);
        cockpit.message = VILLAGER_MSG_JUMP_BACK;
        // The body's own z is read as the height, with zero meaning jumpHeight.
        cockpit.point = body.position;
        return StartCoroutine(StepWaitWhileJumping());
    }

    private bool IsJumping() {
        return mState == STATE_JUMP || mState == STATE_JUMPING_TO_TARGET
            || mState == STATE_JUMPING_BACK_TO_TARGET;
    }


    // step
    
    private System.Collections.IEnumerator StepWaitWhileJumping() {
        // The first frame is skipped so UpdateMovement can turn the message into a jumping state
        // before IsJumping is checked.
        yield return null;
        while (IsJumping()) {
            yield return null;
        }
    }

    /// <summary>
    /// Walks toward x until it is reached or the deadline passes. If x stays exactly unchanged for
    /// over half a second, it presses jump and waits for the jump to end before walking on. Walking
    /// itself must already be requested in the cockpit.
    /// </summary>
    private System.Collections.IEnumerator StepWalkAndJumpIfStuck(Vector3 direction, float x, float deadline) {
        float timer = 0;
        while (true) {
            float bx = body.position.x;
            if (direction.x < 0 && bx <= x) {
                break;
            }
            else if (direction.x > 0 && x <= bx) {
                break;
            }
            else if (Time.time > deadline) {
                break;
            }
            yield return null;

            // detect blockage
            float px = body.position.x;
            // bx was read before the yield and px after, so equality means no horizontal progress
            // in one frame.
            if (bx == px) {
                timer += Time.deltaTime;
                if (timer > 0.5f) {
                    timer = 0;
                    // jump
                    cockpit.message = VILLAGER_MSG_BUTTON_A;
                    cockpit.point = new Vector3(0, 0, Time.time + 0.1f); // cache for 0.1 second
                    yield return StartCoroutine(StepWaitWhileJumping());
                }
            } else {                    
                timer = 0;
            }
        }
    }

    /// <summary>
    /// Moves toward x one floor-grid cell at a time, probing ground two cells ahead and at the next
    /// cell boundary. It walks when the next cell is level or lower, makes targeted jumps onto high
    /// ledges and presses a plain jump otherwise. Each action is awaited by polling mState, and
    /// reaching x or the deadline clears walking.
    /// </summary>
    protected override System.Collections.IEnumerator StepWalkAndJumpTo(float x, float timeout) {
        float floorGrid = motor.floorGrid;
        float halfFloorGrid = floorGrid / 2;

        Vector3 start = body.position;
        float deadline = Time.time + timeout;
        float min = Mathf.Min(start.x, x);
        float max = Mathf.Max(start.x, x);
        int sign;
        byte face;
        Vector3 direction;
        if (x < start.x) {
            sign = -1;
            face = FACE_LEFT;
            direction = Vector3.left;
        }
        else if (x > start.x) {
            sign = 1;
            face = FACE_RIGHT;
            direction = Vector3.right;
        }
        else {
            // Already at x: nothing is requested and the cockpit is left untouched.
            yield break;
        }

        while (true) {
            if (Time.time > deadline) {
                break;
            }
            Vector3 p = body.position;

            // nextGrid
            float nextGrid = Mathf.Round(p.x / floorGrid) * floorGrid + sign * halfFloorGrid;
            if (face == FACE_LEFT) {
                // less than x
                if (p.x <= x) {
                    break;
                }

                while (p.x - motor.radius <= nextGrid) {
                    nextGrid -= floorGrid;
                }
                nextGrid -= floorGrid;
            }
            else {
                // larger than x
                if (x <= p.x) {
                    break;
                }

                while (nextGrid <= p.x + motor.radius) {
                    nextGrid += floorGrid;
                }
                nextGrid += floorGrid;
            }

            // First probe two cells beyond nextGrid, cast down from 4 units above the feet over
            // skin + 7, so ground from about 4 above to 3 below the feet is found.
            float cursor = nextGrid + 2 * sign * floorGrid;
            if (motor.Linecast(new Vector3(cursor, p.y + motor.skin + 4f), Vector3.down, motor.skin + 7f)) {
                Vector3 ground = motor.lastLinecastHit.point;
                // A far ledge at least jumpHeight - 0.5 above the feet is jumped to directly, with
                // the landing x kept between start and target and the aim raised by half the
                // climb.
                if (ground.y >= p.y + jumpHeight - 0.5f) {
                    // jump
                    cockpit.message = VILLAGER_MSG_JUMP_TO;
                    cockpit.point = ground;
                    cockpit.point.x = Mathf.Clamp(ground.x, min, max); ;
                    cockpit.point.y += 0.5f * (ground.y - p.y);
                    
                    // Waits for the jump to start, then for landing in idle or walk, each bounded
                    // by the deadline.
                    while (!IsJumping() && Time.time <= deadline) {
                        yield return null;
                    }
                    while (mState != STATE_IDLE && mState != STATE_WALK && Time.time <= deadline) {
                        yield return null;
                    }

                    continue;
                }
            }

            // check next point
            cursor = nextGrid;
            if (motor.Linecast(new Vector3(cursor, p.y + motor.skin + 4f), Vector3.down, motor.skin + 7f)) {
                Vector3 ground = motor.lastLinecastHit.point;
                // Next cell no higher than one radius above the feet: walk until the body's
                // leading edge reaches that boundary.
                if (ground.y <= p.y + motor.radius) {
                    cockpit.action = ACTION_WALK;
                    cockpit.face = face;
                    cockpit.direction = direction;

                    yield return StartCoroutine(StepWalkAndJumpIfStuck(direction, nextGrid - sign * motor.radius, deadline));
                    continue;
                }
                else if (ground.y >= p.y + jumpHeight - 0.5f) {
                    // jump
                    cockpit.message = VILLAGER_MSG_JUMP_TO;
                    cockpit.point = ground;
                    while (!IsJumping() && Time.time <= deadline) {
                        yield return null;
                    }
                    while (mState != STATE_IDLE && mState != STATE_WALK && Time.time <= deadline) {
                        yield return null;
                    }
                    continue;
                }
            }

            // No walkable cell or high ledge was found, such as a gap or a step between radius and
            // jumpHeight - 0.5 high, so it keeps walking and presses jump.
            cockpit.action = ACTION_WALK;
            cockpit.face = face;
            cockpit.direction = direction;

            // jump
            cockpit.message = VILLAGER_MSG_BUTTON_A;
            cockpit.point = new Vector3(0, 0, Time.time + 0.1f); // cache for 0.1 second
            while (!IsJumping() && Time.time <= deadline) {
                yield return null;
            }
            while (mState != STATE_IDLE && mState != STATE_WALK && Time.time <= deadline) {
                yield return null;
            }
            continue;
        }

        // stop walk
        cockpit.action = Agent.ACTION_IDLE;
        cockpit.direction = Vector3.zero;
    }

    // -----------------------------------------------
    // Helmet & Gun
    // -----------------------------------------------

    public void SetGun(bool value) {
        // Does nothing when unchanged; otherwise it swaps which walk state UpdateAppearance
        // weights and carries over the current walk weight.
        if (mHasGun == value) {
            return;
        }
        mHasGun = value;

        if (mHasGun) {
            clip["walk"].enabled = false;
            clip["walk"].weight = 0f;
            mWalkClip = clip["walk_gun"];
        }
        else {
            clip["walk_gun"].enabled = false;
            clip["walk_gun"].weight = 0f;
            mWalkClip = clip["walk"];
        }

        mWalkClip.weight = 1f - mIdleWeight;
        mWalkClip.enabled = true;

        SMMTools.SetActive(gunPlane, value);
    }

    public void SetHelmet(bool value) {
        if (mHasHelmet == value) {
            return;
        }

        mHasHelmet = value;

        SMMTools.SetActive(helmetPlane, value);
    }

    // -----------------------------------------------
    // Call-backs
    // -----------------------------------------------

    public override void OnHitMushroomSpring(Transform sender, Transform target, float bounceHeight) {
        // Springs are debounced for 0.3 s, so contacts on consecutive frames trigger once.
        if (mSpringTimeout >= Time.time) {
            return;
        }

        mSpringTimeout = Time.time + 0.3f;

        // spring to height
        if (target == null) {
            cockpit.message = VILLAGER_MSG_SPRING;
            // mLastSpringApex is replaced by mApex only when they differ by at least 20% of mApex,
            // so small apex variations keep bounces at a steady height.
            if (Mathf.Abs(mLastSpringApex - mApex) >= 0.2f * mApex) {
                mLastSpringApex = mApex;
            }
            // Only y is set, and UpdateMovement reads it as a world height to reach.
            cockpit.point = new Vector3(0, Mathf.Max(mLastSpringApex, sender.position.y + bounceHeight));
        }
        // spring to target
        else {
            // With a target, the jump is aimed at its position; its z doubles as the height, with
            // 0 meaning jumpHeight.
            cockpit.message = VILLAGER_MSG_JUMP_TO;
            cockpit.point = target.position;
        }
    }

    public override void OnSmash(Agent sender) {
        if (mState == STATE_DEAD) {
            return;
        }

        ReleaseKey();
        
        // helmet
        if (mHasHelmet && sender.family == HERO) {
            sound.Play(smashSound);
            sound.RemoveAllSources(2);

            clip.Stop("hit");
            clip.Play("hit");
            return;
        }

        ++mHealthDamages;
        sound.Play(smashSound);
        sound.RemoveAllSources(2);

        clip.Stop("hit");
        clip.Play("hit");

        // mTimer becomes the stun end time checked by the STATE_HIT branch.
        mTimer = Time.time + stunTime;
        mState = STATE_HIT;

        // Dies once the damage count reaches health.
        if (mHealthDamages >= health) {
            OnDead();
        }
    }

    public override void OnHitStoneExplosion(Agent sender) {
        // Achievement progress counts only for VILLAGER-family villagers wearing both world items
        // outside the ANDROMEDA chapter, and only while the ACQUIRED bit is clear; each qualifying
        // hit stores status + 1 and commits the profile.
        if (World.current.mNinthHelmet && World.current.mNinthRifle && World.current.chapterKey != World.ANDROMEDA) {
            if (family == Monster.VILLAGER) {
                byte status = SoManyMe.Preference.profile.GetAchievementStatus(SoManyMe.Achievement.SCORE_BOMBER);
                if ((status & SoManyMe.Achievement.ACQUIRED) <= 0) {
                    SoManyMe.Preference.profile.ReportAchievementScore(SoManyMe.Achievement.SCORE_BOMBER, (byte) (status + 1));
                    SoManyMe.Preference.profile.Commit();
                }
            }
        }

        base.OnHitStoneExplosion(sender);
    }

    public override void OnHitSpringStone(Agent sender, float bounceHeight) {
        Vector3 loc = body.position;
        Vector3 ssLoc = sender.body.position;

        // Stone nearly straight above or below: if it is above and the villager is rising,
        // velocity is zeroed as a head bump and no spring happens.
        if (Mathf.Abs(ssLoc.x - loc.x) <= 0.5f && Mathf.Abs(ssLoc.y - loc.y) > 0.5f) {
            if (ssLoc.y > body.position.y && velocity.y > 0) {
                velocity = Vector3.zero;
                return;
            }
        }

        if (mSpringTimeout >= Time.time) {
            return;
        }

        mSpringTimeout = Time.time + 0.3f;
        if (Mathf.Abs(mLastSpringApex - mApex) >= 0.2f * mApex) {
            mLastSpringApex = mApex;
        }
        cockpit.message = VILLAGER_MSG_SPRING;
        // Bounce height is raised by how much jumpHeight exceeds 2.5, or lowered if it is less;
        // for example, a jumpHeight of 3.5 adds one unit.
        cockpit.point = new Vector3(0, Mathf.Max(mLastSpringApex, ssLoc.y + bounceHeight + (jumpHeight - 2.5f)));
        ignoreGravityWhileStanding = false;
    }

    public override void OnHitRocket(Agent rocket, Vector3 hitPoint) {
        base.OnHitRocket(rocket, hitPoint);
        sound.Play(smashSound);
    }
}
