/*
 * Drives an enemy trooper that scans for targets, fires hitscan shots at them, falls asleep inside
 * spores and is stunned or killed by smashes. Each frame Update runs platform movement, then
 * either keyboard input (UpdatePilot) or the bot logic (UpdateBot), which writes the intended
 * action, facing, aim point and a message into the inherited cockpit. UpdateMovement reads that
 * cockpit, runs the mState machine and fires shots, and UpdateAppearance blends the idle and walk
 * clips. ScanTarget depends on side effects of its helpers: IsTargetValidAndInRange stores
 * distances and IsTargetVisible stores the last aim point in shared fields that ScanTarget and its
 * callers read right after. LateUpdate then applies the smoothed gun rotation that Update
 * computed.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// mState and every STATE_ constant except STATE_ATTACKING are inherited; STATE_ATTACKING extends
/// that set with a value local to this class.
/// </summary>
public class Trooper : Monster {

    // ==================
    // public
    // ==================

    public enum TrooperAI { StandStill, WalkPatrol }

    // states and messages

    private const int STATE_ATTACKING = 404;

    /// <summary>
    /// Bot states are tracked in mBotState, separately from mState. Its default of 0 matches none
    /// of them, so the first UpdateBot pass falls into the final else and switches to BOT_IDLING.
    /// </summary>
    private const int BOT_IDLING = 1;
    private const int BOT_WALKING = 2;
    private const int BOT_ATTACKING = 4;

    /// <summary>
    /// Written to cockpit.message together with an expiry time in cockpit.point.z; UpdateMovement
    /// acts on them only before that time and resets the message to Agent.MESSAGE_NORMAL once
    /// handled.
    /// </summary>
    public const int MSG_FIRE = 101;
    public const int MSG_SIGHT = 102;

    // controls

    public bool keyboard;

    // animations

    public TrooperAI ai;
    /// <summary>
    /// Body animation whose idle, walk, fire, sleep and hit states ReloadClip configures; gunClip
    /// is restarted on each recoil.
    /// </summary>
    public Animation clip;
    public Animation gunClip;
    /// <summary>
    /// Its y scale is stretched toward the aim point while sighting or firing, and OnEnable
    /// collapses it to zero height.
    /// </summary>
    public Transform gunClipBody;
    public Transform gunNeck;

    // sight beams

    public TrooperBeam beam1, beam2;

    // sound

    public SFX gunSound;
    public SFX scannerSound;
    public SFXSet sound;

    // debug

    public bool debugSleep;

    // ==================
    // private
    // ==================

    private AnimationState mWalkClip, mIdleClip;
    /// <summary>
    /// Reset to 0 by every fire message and grown by dt while attacking; once it passes 0.1 s
    /// without a new message, firing stops.
    /// </summary>
    private float mAttackDelayTimer;
    /// <summary>
    /// 1 means pure idle pose and 0 pure walk; eased toward its target each frame in
    /// UpdateAppearance.
    /// </summary>
    private float mIdleWeight = 1f;
    /// <summary>
    /// Absolute Time.time before which ScanTarget returns null; starting at -10 lets the first scan
    /// run at once.
    /// </summary>
    private float mScanSkipTimer = -10f;
    /// <summary>
    /// Used two ways: in STATE_STUNNING it is the absolute time the stun ends, in STATE_ATTACKING
    /// it is the time accumulated since the last shot.
    /// </summary>
    private float mTimer;

    // control properties

    public override Vector3 origin {
        // One unit above the body; this point is used for the spore test and the moon radius test.
        get { return body.position + Vector3.up; }
    }

    public override int family {
        get { return Family.TROOPER; }
    }

    // find targets

    public Transform shadowCaster;
    public Transform scanner;
    /// <summary>
    /// When true, the bot turns its gun toward the nearest candidate with MSG_SIGHT even when no
    /// line of sight was found.
    /// </summary>
    public bool scanObjectBehindObstacle;
    public LayerMask scannerObstacleMask;
    public LayerMask bulletTargetMask;

    public bool sleepInSpore = true;

    /// <summary>
    /// Union of bullet-target and obstacle layers, set in ReloadData, so a shot ray stops at
    /// whichever comes first.
    /// </summary>
    private LayerMask mScannerMask;
    private float mScannerRangeSquared;
    /// <summary>
    /// Set by IsTargetVisible to the flattened point of the last ray that reached its target; the
    /// pilot and bot aim at it right after ScanTarget.
    /// </summary>
    private Vector3 mLastTestVisibleTargetPoint;
    /// <summary>
    /// Best candidate of the last scan even if not visible; UpdateBot uses it for MSG_SIGHT.
    /// </summary>
    private Agent mNearestTarget;
    private Agent mLastTarget;
    /// <summary>
    /// Output of IsTargetValidAndInRange, read by ScanTarget immediately after each call to compare
    /// candidates.
    /// </summary>
    private float mLastTargetLengthSquared;
    /// <summary>
    /// Smallest squared distance seen during one scan, including candidates beyond range; reset to
    /// float.MaxValue at the start of each scan.
    /// </summary>
    private float mNearestTargetLengthSquared;
    /// <summary>
    /// Four times the squared range, so scanning pauses only when every candidate is farther than
    /// twice scannerRange.
    /// </summary>
    private float mSkipLengthSquared;

    private int mBotState;
    /// <summary>
    /// Set when the bot sends MSG_FIRE and cleared by the next FireOneShot.
    /// </summary>
    private Agent mBotTarget;
    private Vector3 mInitialShadowCastScale;

    // sleep

    public ParticleSystem sleepParticle;

    // ==================
    // methods
    // ==================

    protected override void Awake() {

        // ReloadData must run before any scan because it fills mScannerRangeSquared,
        // mSkipLengthSquared and mScannerMask.
        base.Awake ();

        // Saved so OnRegister and waking from sleep can restore the shadow caster's original
        // scale.
        mInitialShadowCastScale = shadowCaster.localScale;

        beam1.SetScale (scannerRange);
        beam2.SetScale (scannerRange);

        ReloadClip ();
        ReloadData ();
    }

    /// <summary>
    /// Re-applies the clip setup each time the object is enabled, and keeps the sleep pose if the
    /// trooper was disabled while asleep.
    /// </summary>
    private void OnEnable() {
        ReloadClip ();
        gunClipBody.localScale = new Vector3(1f, 0f, 1f);

        if(mState == STATE_SLEEPING) {
            clip.Blend("sleep", 1f);
        }
    }

    /// <summary>
    /// Gives each clip its own layer (idle 1 up to hit 5); higher layers take priority, and hit is
    /// additive and plays once so it can overlay any pose.
    /// </summary>
    private void ReloadClip() {

        mWalkClip = clip ["walk"];
        mIdleClip = clip ["idle"];

        // reset ALL 

        clip ["idle"].layer = 1;
        clip ["idle"].wrapMode = WrapMode.Loop;
        clip ["idle"].blendMode = AnimationBlendMode.Blend;

        clip ["walk"].layer = 2;
        clip ["walk"].wrapMode = WrapMode.Loop;
        clip ["walk"].blendMode = AnimationBlendMode.Blend;

        clip ["fire"].layer = 3;
        clip ["fire"].wrapMode = WrapMode.Loop;
        clip ["fire"].blendMode = AnimationBlendMode.Blend;

        clip ["sleep"].layer = 4;
        clip ["sleep"].wrapMode = WrapMode.Loop;
        clip ["sleep"].blendMode = AnimationBlendMode.Blend;

        clip ["hit"].layer = 5;
        clip ["hit"].wrapMode = WrapMode.Once;
        clip ["hit"].blendMode = AnimationBlendMode.Additive;

        // Stops everything before setting defaults, so no pose from a previous life keeps playing.
        clip.Stop ();

        // reset ALL to default

        clip ["idle"].enabled = true;
        clip ["walk"].enabled = true;

        // These weights are only a starting point; UpdateAppearance overwrites both each frame
        // from mIdleWeight.
        clip ["walk"].weight = 1f;
        clip ["idle"].weight = 0f;

        clip.Blend ("sleep", 0f);
        clip.Blend ("fire", 0f);
    }

    /// <summary>
    /// Restores what sleeping, stunning or death changed: shadow scale, beam radius and clip setup.
    /// </summary>
    public override void OnRegister() {

        base.OnRegister ();

        shadowCaster.localScale = mInitialShadowCastScale;

        beam1.radius = scannerRange;
        beam2.radius = scannerRange;

        ReloadClip();
    }

    public override void OnUnregister () {

        // Run before RemoveAllSources so the mIsPlayingGunSound flag is cleared along with the
        // playing source.
        StopGunSound();

        sound.RemoveAllSources ();

        if(sleepParticle != null) {
            sleepParticle.Stop (true);
            sleepParticle.Clear ();
        }

        base.OnUnregister ();
    }

    /// <summary>
    /// Keyboard/gamepad control; writes only cockpit fields, leaving state changes to
    /// UpdateMovement.
    /// </summary>
    private void UpdatePilot(float deltaTime) {

        // No input is read while the world is paused or while GamePad.level is above zero.
        if(World.current.IsPausing()) return;

        if(GamePad.level > 0) return;

        float xa = GamePad.GetAxis (GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
        float ya = GamePad.GetAxis (GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);

        // Horizontal input is snapped to -1, 0 or 1, so a partly tilted stick walks at full speed;
        // vertical input is passed through unchanged.
        cockpit.direction.x = xa == 0f ? 0 : (xa < 0f ? -1 : 1);
        cockpit.direction.y = ya;

        if(xa != 0f) {
            cockpit.action = Agent.ACTION_WALK;
        } else {
            cockpit.action = Agent.ACTION_IDLE;
        }

        Agent oTarget = ScanTarget();

        // Firing needs both the button and a target from ScanTarget; the aim point expires 0.1 s
        // later unless refreshed.
        if(GamePad.GetButton (GamePad.BUTTON_FIRE, cockpit.gamePadIndex) && oTarget != null) {
            cockpit.point = mLastTestVisibleTargetPoint;
            cockpit.point.z = Time.time + 0.1f;
            cockpit.message = MSG_FIRE;
        } else {
            // Facing follows the stick only when not firing, because UpdateMovement turns the
            // trooper toward the gun direction while shooting.
            if(xa < 0f) {
                cockpit.face = Agent.FACE_LEFT;
            } else if(xa > 0f) {
                cockpit.face = Agent.FACE_RIGHT;
            }
        }
    }

    /// <summary>
    /// Eases mIdleWeight with factor 10·dt: at 60 fps (dt ≈ 0.0167) each frame covers about a sixth
    /// of the remaining gap.
    /// </summary>
    private void UpdateAppearance(float dt) {

        if(clip == null) return;

        if(mState == STATE_WALKING) {
            mIdleWeight = Mathf.Lerp (mIdleWeight, 0f, 10f * dt);
        } else {
            mIdleWeight = Mathf.Lerp (mIdleWeight, 1f, 10f * dt);
        }
        float face = cockpit.face == Agent.FACE_LEFT ? -1 : 1;
        // A speed of -1 when facing left plays the walk clip backwards instead of using a mirrored
        // clip.
        mWalkClip.speed = face;
        mWalkClip.weight = 1f - mIdleWeight;
        mIdleClip.weight = mIdleWeight;
    }

    private bool IsTargetValidAndInRange(Agent agent) {
        return IsTargetValidAndInRange (agent, true);
    }

    /// <summary>
    /// Filters candidates and, as a side effect, records their distance for ScanTarget; with
    /// checkRadius false no distance is stored.
    /// </summary>
    private bool IsTargetValidAndInRange(Agent agent, bool checkRadius) {

        if(agent == null) return false;

        if(!SMMTools.GetActive(agent.gameObject)) return false;

        // Dragola, fire dragola, tankie, armor tankie and bomber agents count as targets only when
        // they are the current player.
        if(agent.family == Family.DRAGOLA || agent.family == Family.FIRE_DRAGOLA || 
            agent.family == Family.TANKIE || agent.family == Family.ARMOR_TANKIE
            || agent.family == Family.BOMBER) {

            if(agent != World.current.player) return false;
        }

        Vector3 offset = agent.origin;
        Vector3 ori = scanner.position;
        Vector3 delta = ori - offset;

        // The distance is measured in the x-y plane only, and the nearest distance is recorded
        // before the range test, so out-of-range agents still decide whether scanning pauses.
        if(checkRadius) {
            delta.z = 0f;

            float sqrDist = delta.sqrMagnitude;
            mLastTargetLengthSquared = sqrDist;

            // choose nearest target

            if (mNearestTargetLengthSquared > sqrDist) {
                mNearestTargetLengthSquared = sqrDist;
            }

            if(sqrDist > mScannerRangeSquared) {
                return false;
            }
        }

        // limit range

        float h = 1.5f;

        switch(agent.family) {
        case Family.FARGO:
            h = 0.5f;
            break;
        case Family.MOON_STONE:
            h = 0.5f;
            break;
        }

        // Builds a vertical segment of half-length h along the target's up axis: 1.5 by default,
        // 0.5 for FARGO and MOON_STONE.
        Vector3 adelta = agent.body.up * h;
        Vector3 ypoint1 = offset - adelta;
        Vector3 ypoint2 = offset + adelta;

        // Rejects targets entirely below the scanner. Example: scanner at y 3, target origin at y
        // 1, h 1.5 with an upright body gives ends at -0.5 and 2.5, both below 3, so it is
        // ignored.
        if (ypoint2.y < ori.y && ypoint1.y < ori.y) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Casts from 1.2 units above the body toward the target plus offset with z flattened to 0.
    /// Hitting the target's own collider counts as visible, hitting anything else blocks, and
    /// hitting nothing (or zero distance) also counts as visible.
    /// </summary>
    private bool IsTargetVisible(Agent agent, Vector3 offset) {

        Vector3 ori = body.position + Vector3.up * 1.2f;
        Vector3 dest = agent.origin + offset;
        Vector3 delta = dest - ori;

        dest.z = 0f;
        ori.z = 0f;
        delta.z = 0f;

        Vector3 dir = delta.normalized;
        float distance = delta.magnitude;

        RaycastHit arrived;

        // raycast

        if(distance > 0f && Physics.Raycast(ori, dir, out arrived, distance, scannerObstacleMask)) {

            // find object ?

            if(arrived.collider == agent.GetComponent<Collider>()) {

                if(debug) Debug.DrawLine(ori, ori + dir * arrived.distance, Color.red);

                mLastTestVisibleTargetPoint = dest;
                return true;

            } else {

                if(debug) {
                    Debug.DrawLine(ori, dest, new Color(0f, 1f, 0f, 0.2f));
                    Debug.DrawLine(ori, ori + dir * arrived.distance, Color.green);
                }

                return false;

            }
        }

        // Reached when nothing on the obstacle mask lies between the two points.
        mLastTestVisibleTargetPoint = dest;

        if(debug) Debug.DrawLine(ori, dest, Color.red);

        return true;
    }

    /// <summary>
    /// Tries the centre first, then two points offset across the dominant axis of the line of
    /// sight, so a partly covered target can still be seen.
    /// </summary>
    private bool IsTargetVisible(Agent agent) {

        if(IsTargetVisible (agent, Vector3.zero)) {
            return true;
        }

        Vector3 ori = beam1.origin;
        Vector3 dest = agent.origin;
        // The axis choice is measured from beam1.origin while the rays themselves start at the
        // body. Example: delta (5, 1) has |x| > |y|, so the side rays are shifted up and down.
        Vector3 delta = dest - ori;

        int f = agent.family;
        // Heavy families use wide offsets of one unit (half a unit sideways for dragolas) and
        // count only when they are the player; other agents use 1/8 of a unit.
        if(f == Family.DRAGOLA || f == Family.FIRE_DRAGOLA) {

            if(World.current.player != agent) return false;

            if(Mathf.Abs (delta.x) > Mathf.Abs (delta.y)) {
                return IsTargetVisible(agent, -Vector3.up) || IsTargetVisible(agent, Vector3.up);
            } else {
                return IsTargetVisible(agent, Vector3.left / 2f) || IsTargetVisible(agent, Vector3.right / 2f);
            }
        }

        if(f == Family.BOMBER) {

            if(World.current.player != agent) return false;

            if(Mathf.Abs (delta.x) > Mathf.Abs (delta.y)) {
                return IsTargetVisible(agent, -Vector3.up) || IsTargetVisible(agent, Vector3.up);
            } else {
                return IsTargetVisible(agent, Vector3.left) || IsTargetVisible(agent, Vector3.right);
            }
        }

        if(f == Family.TANKIE || f == Family.ARMOR_TANKIE) {

            if(World.current.player != agent) return false;

            if(Mathf.Abs (delta.x) > Mathf.Abs (delta.y)) {
                return IsTargetVisible(agent, -Vector3.up) || IsTargetVisible(agent, Vector3.up);
            } else {
                return IsTargetVisible(agent, Vector3.left) || IsTargetVisible(agent, Vector3.right);
            }
        }

        if(Mathf.Abs (delta.x) > Mathf.Abs (delta.y)) {
            return IsTargetVisible(agent, Vector3.up/8f) || IsTargetVisible(agent, Vector3.down/8f);
        } else {
            return IsTargetVisible(agent, Vector3.left/8f) || IsTargetVisible(agent, Vector3.right/8f);
        }
    }

    /// <summary>
    /// Candidates are checked in fixed priority: last target, big moons, moons, then the player. A
    /// candidate replaces the current best if it is the first visible one or is closer, and each
    /// stage returns at once when its best is visible.
    /// </summary>
    private Agent ScanTarget() {

        // Returns null without scanning while a pause set by an earlier failed scan is running.
        if(Time.time < mScanSkipTimer) return null;

        Agent targetAgent = null;
        bool targetVisible = false;
        float targetLengthSquared = float.MaxValue;

        mNearestTargetLengthSquared = float.MaxValue;

        // last target

        if(mLastTarget != null && SMMTools.GetActive(mLastTarget.gameObject)) {

            Agent little = mLastTarget;

            if(IsTargetValidAndInRange(little)) {
                bool lVisible = IsTargetVisible(little);

                if(
                    (!targetVisible && lVisible)
                    || (targetLengthSquared > mLastTargetLengthSquared))
                {
                    targetAgent = little;
                    targetVisible = lVisible;
                    targetLengthSquared = mLastTargetLengthSquared;
                }
            }
        }

        if(targetAgent != null && targetVisible) {
            mNearestTarget = targetAgent;
            mLastTarget = targetAgent;
            return targetAgent;
        }

        // scan BigMoons

        for(int i = World.current.mBigMoons.Count - 1; i >= 0; i--) {

            Agent little = World.current.mBigMoons [i];
            if(!IsTargetValidAndInRange(little)) continue;
            bool lVisible = IsTargetVisible(little);

            if(
                (!targetVisible && lVisible)
                || (targetLengthSquared > mLastTargetLengthSquared))
            {
                targetAgent = little;
                targetVisible = lVisible;
                targetLengthSquared = mLastTargetLengthSquared;
            }
        }

        if(targetAgent != null && targetVisible) {
            mNearestTarget = targetAgent;
            mLastTarget = targetAgent;
            return targetAgent;
        }

        // scan moons

        for(int i = World.current.mMoons.Count - 1; i >= 0; i--) {

            MoonStone little = World.current.mMoons [i];
            // Moons use their own IsInRadius test on this trooper's origin instead of the scanner
            // radius.
            if(!little.IsInRadius (origin)) continue;
            if(!IsTargetValidAndInRange (little, false)) continue;
            bool lVisible = IsTargetVisible (little);

            if (
                (!targetVisible && lVisible)
                || (targetLengthSquared > mLastTargetLengthSquared))
            {
                targetAgent = little;
                targetVisible = lVisible;
                targetLengthSquared = mLastTargetLengthSquared;
            }
        }
        if(targetAgent != null && targetVisible) {
            mNearestTarget = targetAgent;
            mLastTarget = targetAgent;
            return targetAgent;
        }


        // find player

        if(World.current.player != null) {

            Agent player = World.current.player;
            if (IsTargetValidAndInRange (player)) {
                bool lVisible = IsTargetVisible(player);

                if (
                    (!targetVisible && lVisible)
                    || (targetLengthSquared > mLastTargetLengthSquared)
                )
                {
                    targetAgent = player;
                    targetVisible = lVisible;
                    targetLengthSquared = mLastTargetLengthSquared;
                }
            }
        }

        // find it

        if(targetAgent != null && targetVisible) {
            mNearestTarget = targetAgent;
            mLastTarget = targetAgent;
            return targetAgent;
        }

        // else

        mNearestTarget = targetAgent;

        // skip

        if(mNearestTargetLengthSquared > mSkipLengthSquared) {
            mScanSkipTimer = Time.time + 0.8f + Random.value * 0.2f;
        }

        return null;
    }

    /// <summary>
    /// Aims and fires when ScanTarget finds a target, otherwise runs a small idle/walk patrol cycle
    /// using mBotState.
    /// </summary>
    private void UpdateBot(float dt) {

        if(mState == STATE_SLEEPING) return;

        Agent target = ScanTarget ();

        if(target != null && SMMTools.GetActive(target.gameObject)) {

            if(debug) {
                Debug.DrawLine (gunNeck.position, mLastTestVisibleTargetPoint, Color.black);
            }

            // The aim point comes from the visibility test and stays valid for 0.1 s, so firing
            // continues only while scans keep succeeding.
            cockpit.point = mLastTestVisibleTargetPoint;
            cockpit.point.z = Time.time + 0.1f;
            cockpit.message = MSG_FIRE;

            mBotTarget = target;
            mBotState = BOT_ATTACKING;

        } else if(scanObjectBehindObstacle && mNearestTarget != null && SMMTools.GetActive(mNearestTarget.gameObject)) {

            cockpit.point = mNearestTarget.origin;
            cockpit.point.z = Time.time + 0.1f;
            cockpit.message = MSG_SIGHT;
        }

        // While attacking the bot stands still, and it returns to idling on the first frame no
        // target is found.
        if(mBotState == BOT_ATTACKING) {
            cockpit.action = Agent.ACTION_IDLE;

            if(target == null || !SMMTools.GetActive(target.gameObject)) {
                mBotState = BOT_IDLING;
            }

            return;
        }

        if(mBotState == BOT_WALKING) {

            // Walking stops when blocked in the walking direction, when a ground sensor finds no
            // floor ahead or when a wall sensor finds a wall; a sensor length of 0 disables that
            // check.
            if(CollidedLeft && cockpit.direction.x < 0f) {
                mBotState = BOT_IDLING;
            } else if(CollidedRight && cockpit.direction.x > 0f) {
                mBotState = BOT_IDLING;
            } else if(groundSensorLength > 0f && !HasGroundAhead()) {
                mBotState = BOT_IDLING;
            } else if(wallSensorLength > 0f && HasWallAhead()) {
                mBotState = BOT_IDLING;
            } else {
                if(cockpit.direction.x == 0f) {
                    cockpit.direction = cockpit.face == Agent.FACE_RIGHT ? Vector3.right : Vector3.left;
                }
                cockpit.action = Agent.ACTION_WALK;
            }

        } else if(mBotState == BOT_IDLING) {

            // On entering idle from another action, the wait timer restarts and direction is
            // rebuilt from the facing.
            if(cockpit.action != Agent.ACTION_IDLE) {
                mBotTimer = 0;
                cockpit.direction = cockpit.face == Agent.FACE_RIGHT ? Vector3.right : Vector3.left;
            }

            mBotTimer += dt;
            cockpit.action = Agent.ACTION_IDLE;

            // After postTime seconds the trooper turns around; StandStill troopers only turn,
            // WalkPatrol troopers also start walking again.
            if (mBotTimer > postTime) {
                mBotTimer = 0f;
                cockpit.UpdateDirection (-cockpit.direction.x);

                if (ai == TrooperAI.WalkPatrol) {
                    mBotState = BOT_WALKING;
                }
            }

        } else {
            mBotState = BOT_IDLING;
        }

    }

    /// <summary>
    /// Coroutine that walks toward x one frame at a time, firing at any scanned target on the way;
    /// it aims at the target's origin rather than the visibility point. If x equals the current
    /// position it only stops.
    /// </summary>
    protected override IEnumerator StepWalkTo(float x) {

        if(x < body.position.x) {

            while(true) {

                Agent target = ScanTarget();

                if(target != null) {

                    cockpit.point = target.origin;
                    cockpit.point.z = Time.time + 0.1f;
                    cockpit.message = MSG_FIRE;

                }

                cockpit.action = Agent.ACTION_WALK;
                cockpit.face = Agent.FACE_LEFT;
                cockpit.direction.x = -1f;

                if(x >= body.position.x) {
                    break;
                }

                yield return null;
            }

        } else if(x > body.position.x) {

            while(true) {

                Agent target = ScanTarget();

                if(target != null) {

                    cockpit.point = target.origin;
                    cockpit.point.z = Time.time + 0.1f;
                    cockpit.message = MSG_FIRE;

                }

                cockpit.action = Agent.ACTION_WALK;
                cockpit.face = Agent.FACE_RIGHT;
                cockpit.direction.x = 1f;

                if(x <= body.position.x) {
                    break;
                }

                yield return null;
            }

        }

        cockpit.action = Agent.ACTION_IDLE;
        cockpit.direction = Vector3.zero;
    }

    /// <summary>
    /// State machine over mState. After each state change it uses continue to re-run the tests in
    /// the same frame, and return ends the frame. No transition sends the state back to the one it
    /// came from in the same pass, so the loop ends.
    /// </summary>
    private void UpdateMovement(float dt) {

        while(true) {

            if(mState == STATE_SLEEPING) {

                // Wakes as soon as the origin leaves the spore, restoring beams and shadow, then
                // re-evaluates as STATE_STANDING.
                if(!World.current.IsInSpore (origin)) {
                    mState = STATE_STANDING;
                    sleepParticle.Stop (true);
                    clip.Blend ("sleep", 0f);

                    beam1.radius = scannerRange;
                    beam2.radius = scannerRange;
                    shadowCaster.localScale = mInitialShadowCastScale;

                    continue;
                }

                beam1.radius = 0f;
                beam2.radius = 0f;

                UpdateGravityWhileStanding (dt);
                return;
            }

            // mTimer holds the absolute stun end time set by OnSmash; beams stay off until then.
            if(mState == STATE_STUNNING) {

                if(Time.time > mTimer) {
                    beam1.radius = scannerRange;
                    beam2.radius = scannerRange;
                    mState = STATE_STANDING;
                    continue;
                }

                beam1.radius = 0f;
                beam2.radius = 0f;
                UpdateGravityWhileStanding (dt);
                return;
            }
            
            if(mState == STATE_FALLING) {
                UpdateGravity (dt);

                if(motor.CollidedBottom) {
                    mState = STATE_STANDING;
                }

                return;
            }

            // face left or right

            if(cockpit.message == MSG_SIGHT && Time.time <= cockpit.point.z) {

                gunDirection = cockpit.point - gunNeck.position;
                gunDirection.z = 0f;
                // The gun body is stretched to the aim distance minus one, at least 1. Example: a
                // point 6 units from the neck gives a scale of 5.
                gunClipBody.localScale = new Vector3 (1f, Mathf.Max (1f, gunDirection.magnitude - 1f));

                cockpit.UpdateDirection (gunDirection.x);
                cockpit.message = Agent.MESSAGE_NORMAL;

            } else if (cockpit.message == MSG_FIRE && Time.time <= cockpit.point.z) {

                gunDirection = cockpit.point - gunNeck.position;
                gunDirection.z = 0f;
                gunClipBody.localScale = new Vector3 (1f, Mathf.Max (1f, gunDirection.magnitude - 1f));

                cockpit.UpdateDirection (gunDirection.x);
                cockpit.message = Agent.MESSAGE_NORMAL;

                // reset timer

                mAttackDelayTimer = 0;

                // start attacking mode

                if(mState != STATE_ATTACKING) {

                    mState = STATE_ATTACKING;
                    // Starting at -0.1 delays the first shot until 0.2 s of attacking, after which
                    // shots come every 0.1 s.
                    mTimer = -0.1f;

                    clip.Blend ("fire", 1f);

                    PlayGunSound ();
                }

            } else {

                // Plays the scanner sound when the gun still points opposite to the new walking
                // direction, i.e. while turning around.
                if(gunDirection.x > 0f && cockpit.direction.x < 0f) {
                    sound.Play (scannerSound);
                } else if(gunDirection.x < 0f && cockpit.direction.x > 0f) {
                    sound.Play (scannerSound);
                }

                gunDirection = cockpit.direction + Vector3.up * 0.01f;
            }

            //
            // mState := STANDING /  WALKING & STATE_ATTACKING
            //

            if (mState == STATE_ATTACKING) {

                // A trooper in a spore stops firing and falls asleep, even in the middle of an
                // attack.
                if(sleepInSpore) {
                    bool isInSpore = World.current.IsInSpore (origin);
                    if(isInSpore) {

                        StopGunSound ();

                        clip.Blend ("fire", 0f);
                        mState = STATE_SLEEPING;

                        sleepParticle.Play (true);
                        clip.Blend ("sleep", 1f);
                        continue;
                    }
                }

                mAttackDelayTimer += dt;

                // No fire message for over 0.1 s ends the attack.
                if(mAttackDelayTimer > 0.1f) {

                    StopGunSound ();

                    // stop firing
                    clip.Blend ("fire", 0f);
                    mState = STATE_STANDING;
                    continue;
                }

                mTimer += dt;

                if(mTimer > 0.1f) {
                    mTimer = 0f;

                    FireOneShot ();
                }

                UpdateGravityWhileStanding (dt);

            } else if (mState == STATE_WALKING) { // no switch

                if(sleepInSpore) {
                    bool isInSpore = World.current.IsInSpore (origin);
                    if(isInSpore) {
                        mState = STATE_SLEEPING;

                        sleepParticle.Play (true);
                        clip.Blend ("sleep", 1f);
                        continue;
                    }
                }

                if(cockpit.action != Agent.ACTION_WALK) {
                    mState = STATE_STANDING;
                    continue;
                }

                UpdateGravity (dt);
                // Horizontal speed is direction.x × runSpeed, so with the pilot's snapped input it
                // is either full speed or zero.
                Move (Vector3.right, cockpit.direction.x * runSpeed * dt);

                // end of STATE_WALKING

            } else if(mState == STATE_STANDING) {

                if(sleepInSpore) {
                    bool isInSpore = World.current.IsInSpore (origin);
                    if(isInSpore) {
                        mState = STATE_SLEEPING;

                        sleepParticle.Play (true);
                        clip.Blend ("sleep", 1f);
                        continue;
                    }
                }

                if(cockpit.action == Agent.ACTION_WALK) {
                    mState = STATE_WALKING;
                    continue;
                }

                UpdateGravityWhileStanding (dt);

                // Losing ground contact while standing switches to falling, which applies full
                // gravity until the motor reports a bottom collision.
                if(!motor.CollidedBottom) {
                    mState = STATE_FALLING;
                }

            } else { // error
                // Any unknown state, including one left over from elsewhere, is normalised to
                // standing.
                mState = STATE_STANDING;
                continue;
            }
            return;
        } // end of while loop
    }

    // Fire!

    public float fireRange = 200f;
    public float stunTime = 0.2f;

    public Transform gunMuzzle;

    public bool holdFire;

    /// <summary>
    /// Caches the last hit collider and its Agent so repeated shots at the same collider skip
    /// GetComponent.
    /// </summary>
    private Collider mLastHitObject;
    private Agent mLastHitAgent;

    [HideInInspector]
    public Vector3 gunDirection;
    /// <summary>
    /// Maximum random recoil in degrees; each kick is uniform in ±gunRecoil/2.
    /// </summary>
    public float gunRecoil;
    private Quaternion mGunRotation;
    /// <summary>
    /// Degrees added to the computed gun angle in Update.
    /// </summary>
    private const float TROOPER_GUN_OFFSET_ANGLE = -1.6f;

    /// <summary>
    /// Shoots along the gun body's up axis from its position. When the bot's current target is the
    /// player, the player is hit directly whatever the ray finds; otherwise only a ray hit on a
    /// bullet-target layer does damage.
    /// </summary>
    public void FireOneShot() {

        Vector3 look = gunClipBody.up;
        Vector3 start = gunClipBody.position;

        if(!holdFire) {

            if(mBotTarget!=null && mBotTarget == World.current.player && !World.current.isResettingLevel) {
                mBotTarget.OnHitTrooperBullet (this);
            }

            RaycastHit hitPoint;
            if(Physics.Raycast (start, look, out hitPoint, fireRange, mScannerMask) && !World.current.isResettingLevel) {
                OnBulletHitObject (hitPoint.collider);
            }
        }

        // remove it

        mBotTarget = null;

        // update fire animation
        if(mRecoilTimer < Time.time) {
            mRecoilTimer = Time.time + 0.2f;

            gunClip.Stop ();
            gunClip.Play ();

            mGunRotation = mGunRotation * Quaternion.Euler(0f,0f,(Random.value-0.5f) * gunRecoil);
        }
    }

    /// <summary>
    /// Empty override: stone explosions do nothing to a trooper, and the base handling is not run.
    /// </summary>
    public override void OnHitStoneExplosion(Agent sender) {
    }

    private void OnBulletHitObject(Collider sender) {

        if(sender == null) return;

        if(mLastHitObject != sender) {

            mLastHitObject = sender;
            mLastHitAgent = null;

            int f = sender.gameObject.layer;
            // Layer index to bit mask: layer 9 gives 512, which is tested against
            // bulletTargetMask.
            int mask = 1 << f;

            if((bulletTargetMask.value & mask) > 0) {
                mLastHitAgent = sender.GetComponent<Agent>();
            }
        }

        if(mLastHitAgent != null) {
            mLastHitAgent.OnHitTrooperBullet (this);
        }
    }

    // ======
    // LASER
    // ======

    private void ReloadData() {
        // Example with scannerRange 10: fireRange 12, mScannerRangeSquared 100 and
        // mSkipLengthSquared 400.
        fireRange = scannerRange + 2f;
        mScannerMask = bulletTargetMask | scannerObstacleMask;

        mScannerRangeSquared = scannerRange * scannerRange;
        mSkipLengthSquared = mScannerRangeSquared * 4f;
    }

    private void Update () {

        // A dead trooper runs none of the per-frame logic, so its gun rotation is left as it was.
        if (mState == STATE_DEATH)
            return;

        float dt = Time.deltaTime;

        // Platform movement runs in every state except falling and death.
        if(mState == STATE_WALKING) {
            UpdatePlatformMovement (dt);
        } else if(mState == STATE_STANDING || mState == STATE_SLEEPING || mState == STATE_ATTACKING || mState == STATE_STUNNING) {
            UpdatePlatformMovement (dt);
        }

        if(pilot) {

            if(keyboard) {
                UpdatePilot (dt);
            } else {
                UpdateBot (dt);
            }
        }

        // Collision flags are cleared before UpdateMovement so CollidedLeft/Right read in
        // UpdateBot reflect the previous frame's movement.
        ResetCollisionFlag ();

        UpdateMovement (dt);

        UpdateAppearance (dt);

        float gunAngle = 0f;
        // A stunned or sleeping trooper lets its gun hang straight down.
        if(mState == STATE_STUNNING || mState == STATE_SLEEPING) {
            gunAngle = -Mathf.PI/2f;
        } else {
            // Uses the reversed direction. Example: gunDirection (1, 0) gives atan2(0, -1) = π,
            // i.e. 180 degrees before the offset.
            gunAngle = Mathf.Atan2 (-gunDirection.y, -gunDirection.x);
        }
        Quaternion gunRotation = Quaternion.Euler (0f, 0f, gunAngle * Mathf.Rad2Deg + TROOPER_GUN_OFFSET_ANGLE);

        // The gun tracks twice as fast while attacking as in other states.
        if(mState == STATE_ATTACKING) {
            mGunRotation = Quaternion.Lerp (mGunRotation, gunRotation, 20f * dt);
        } else {
            mGunRotation = Quaternion.Lerp (mGunRotation, gunRotation, 10f * dt);
        }

        // Falling below y -7 counts as death.
        if(body.position.y < -7f) {
            OnDead ();
        }
    }

    public override void OnHitRocket(Agent rocket, Vector3 hitPoint) {

        sound.Play (smashSound);
        base.OnHitRocket (rocket, hitPoint);
    }

    public override void OnHitTankieBody(Agent sender) {
        sound.Play (smashSound);
        base.OnHitTankieBody (sender);
    }

    /// <summary>
    /// Silences particles and sound and turns off the beams before the base death handling.
    /// </summary>
    public override void OnDead() {

        if(sleepParticle != null) {
            sleepParticle.Stop (true);
        }

        StopGunSound ();

        beam1.radius = 0f;
        beam2.radius = 0f;

        base.OnDead();
    }

    /// <summary>
    /// Applied after the animation has updated, so the animated neck pose is overridden by the
    /// scripted gun rotation.
    /// </summary>
    private void LateUpdate () {

        gunNeck.rotation = mGunRotation;

        // Beams are drawn only when the trooper is within scannerRange of the visible camera area.
        if(World.camera.IsPointVisible (body.position, scannerRange)) {
            beam1.Shine ();
            beam2.Shine ();
        }
    }

    // =====
    // Gun Sound
    // =====

    private bool mIsPlayingGunSound;

    /// <summary>
    /// The flag keeps repeated calls during a burst from restarting the looping gun sound and lets
    /// StopGunSound act only once.
    /// </summary>
    private void PlayGunSound() {
        if(mIsPlayingGunSound) return;
        mIsPlayingGunSound = true;
        sound.Play (gunSound);
    }

    private void StopGunSound() {
        if(!mIsPlayingGunSound) return;
        mIsPlayingGunSound = false;
        sound.Stop (gunSound);
    }

    // =====
    // Smash
    // =====

    public SFX smashSound;
    /// <summary>
    /// Seconds the bot waits while idling before turning around.
    /// </summary>
    public float postTime = 2f;
    private float mBotTimer;
    public float scannerRange = 10f;
    /// <summary>
    /// Absolute time before which no new recoil kick plays; -10 allows the first one at once.
    /// </summary>
    private float mRecoilTimer = -10f;

    /// <summary>
    /// Each smash adds one damage, plays the hit clip over the current pose, cancels firing and
    /// stuns for stunTime. Example: with health 3, the third smash kills.
    /// </summary>
    public override void OnSmash(Agent sender) {

        // avoid call twice.

        if(mState == STATE_DEATH) return;

        ReleaseKey ();

        mHealthDamages++;
        sound.Play (smashSound);

        StopGunSound ();

        clip.Stop ("hit");
        clip.Play ("hit");
        clip.Blend ("fire", 0f);

        mTimer = Time.time + stunTime;

        mState = STATE_STUNNING;

        if(mHealthDamages >= health) {
            OnDead ();
        }
    }

    // =====
    // debug
    // =====

    void OnDrawGizmos() {

        if(!debug) return;
        if(scanner == null) return;

        // While a scan pause runs, the gizmo radius is range × (1 − remaining/0.3): negative, and
        // not drawn, until the last 0.3 s, then growing back. Example: 0.15 s left gives half the
        // range.
        float r = scannerRange;

        if(mScanSkipTimer > Time.time) {
            r *= 1f - (mScanSkipTimer - Time.time)/0.3f;

            if(r < 0f) {
                return;
            }
        }

        if(beam1 != null) {
            Gizmos.color = Color.red;
            beam1.DrawGizmos (r);
        }

        Vector3 ori = scanner.position;
        Vector3 left = Vector3.left * r;

        Color c = Color.red;
        c.a = 0.5f;
        Gizmos.color = c;

        // 32 sectors

        int sectors = 32;
        Vector3 start = left;
        Vector3 end = start;
        Quaternion rotater = Quaternion.Euler(0f, 0f, -180f/sectors);

        for(int i = 0; i < sectors; i++) {
            end = rotater * end;
            Gizmos.DrawLine (ori + start, ori + end);
            start = end;
        }
    }

}
