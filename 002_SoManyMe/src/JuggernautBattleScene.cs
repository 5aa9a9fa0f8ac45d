using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Boss battle loop: the boss walks waypoints, turns at the ends, and then sucks, stomps or fires
/// missiles; it ends when mDamages reaches health.
/// </summary>
public class JuggernautBattleScene : ChatScene, JuggernautDelegate, IResettable
{
    /**
     * State enumeration
     */
    private const int STATE_IDLE = 0, STATE_PLAYING = 1, STATE_ENDED = 2;

    /**
     * Missile delay between each 
     */
    public float missileDelay = .5f;

    /**
     * The time length where the player should avoid getting hurt
     */
    public float suckDelay = 1;

    /**
     * How late the trunk should stop sucking
     */
    public float suckTimeout = 4;

    public float suckSpringness = 5;
    public float suckArmLength = 5;
    public float suckRadius = 1;
    public float suckWindSpeed = 10;

    /**
     * Minimum number of trailing children to count as die
     */
    public int suckMinChildren = 1;

    /**
     * The default cooldown time between each flashing
     */
    public float stompCooldownTime = 1;

    /**
     * Cooldown time of crates
     */
    private float mDropTimer = -10;

    /**
     * Execution will break when platform number is less or equal this
     */
    public int stompMinPlatforms = 10;

    /**
     * How strong the ground tremble should be
     */
    public float stompRichter = 5;

    /**
     * Boss health as number of damage to receive
     */
    public int health = 5;

    /**
     * Period before stone is destroyed when it is sucked in (NOTE: Do not set it large than suck time)
     */
    public float stoneSuckTime = .3f;

    /**
     * All blocks
     */
    public GameObject puzzleLevel;

    /**
     * Two corners
     */
    public Transform leftCorner, rightCorner, exitPoint;

    /**
     * Two parts of the crate
     */
    public JuggernautCrate leftCrate, rightCrate;

    /**
     * Boss fight stop point
     */
    public Transform stompPoint;

    /**
     * Breakable blocks used for missiles
     */
    public JuggernautBreakableBlock[] blocks;

    /**
     * Waypoints
     */
    public Transform[] leftWaypoints, rightWaypoints;

    /**
     * Quake sound
     */
    public SFX shortQuakeSound;

    /**
     * The boss
     */
    public Juggernaut juggernaut;

    /**
     * Internal states
     */
    private int mState;

    /**
     * Next scene to go
     */
    public JuggernautDefeatScene nextScene;

    /**
     * Reusable missiles
     */
    public Rocket[] missiles;

    /**
     * Play all hit on the juggernaut
     */
    public SFX orchestralHit;

    /**
     * Wether the boss is already hurt
     */
    private bool mIsHurt = false;

    /**
     * The number of damages the boss has received
     */
    private int mDamages = 0;

    /**
     * Markers for slope parts
     */
    public Transform leftSlopeMarker, rightSlopeMarker;

    /**
     * Wether the boss is about to suck
     */
    private bool mIsSucking = false;

    /**
     * Wether the boss will suck the next time
     */
    private bool mWillSuck = false;

    /**
     * Probability of missile fire
     */
    private float mMissileShotProb = 0;

    /**
     * Reusable sound container
     */
    public SFXSet sound;

    // temp stuffs
    public float waitTimeLeft;
    private bool justFlinched;
    public Transform juggernautDiePoint;
    public BossBooth bossBooth;

    /**
     * Things to deactivate while playing the boss fight
     */
    public GameObject[] disableWhilePlaying;
    public GameObject[] enableWhilePlaying;

    /**
     * Effects
     */
    public ParticleSystem leftSuckEffect, rightSuckEffect;
    private float mSuckTimer;

    //=========================================================================
    // Init
    //=========================================================================
    void Awake()
    {
        // Registered so that a level reset calls OnResetLevel.
        World.current.AddResettable(this);
    }

    void Start()
    {
        // The reusable missiles start despawned, so none is active before the boss fires.
        for (int i = missiles.Length - 1; i >= 0; --i)
        {
            World.current.DespawnAgent(missiles[i]);
        }
    }

    //=========================================================================
    // Event handler
    //=========================================================================
    public void OnBulletHitJuggernautBlock(JuggernautBreakableBlock sender, Vector3 hitPoint)
    {
        // Do not respond to bullet when it is not battle
        if (mState != STATE_PLAYING) return;
        // A bullet also breaks the block just before this one, so each hit opens a gap two blocks
        // wide.
        if (sender.index > 0)
        {
            blocks[sender.index - 1].Explode();
        }
        sender.Explode();
    }
    public void OnCrateHitJuggernautBlock(JuggernautBreakableBlock sender, Vector3 hitPoint)
    {
        // Do not respond to bullet when it is not battle
        if (mState != STATE_PLAYING) return;
        // Index 17 splits the blocks into two halves; a crate breaks a fixed group of three blocks
        // in the half it landed in.
        if (sender.index > 17)
        {
            blocks[23].Explode();
            blocks[24].Explode();
            blocks[25].Explode();
        }
        else
        {
            blocks[8].Explode();
            blocks[9].Explode();
            blocks[10].Explode();
        }
    }

    /**
     * Callback on crate explode
     */
    public void OnCrateExplode(JuggernautCrate crate)
    {
        StartCoroutine(StepRespawnCrate(crate));
    }

    /**
     * Spawn the crate again
     */
    IEnumerator StepRespawnCrate(JuggernautCrate crate)
    {
        // Wait for cooldown
        yield return new WaitForSeconds(crate.cooldownTime);
        crate.SpawnCrate();
    }

    /**
     * Callback on cable shot
     */
    public void OnBulletHitJuggernautCable(JuggernautCable sender)
    {
        // Cable hits are debounced to one drop every half second. OnResetLevel pushes this timer
        // forward for the same purpose.
        if (Time.time < mDropTimer) return;
        mDropTimer = Time.time + 0.5f;
        if (sender == leftCrate.cable)
        {
            leftCrate.DropCrate();
        }
        else if (sender == rightCrate.cable)
        {
            rightCrate.DropCrate();
        }
    }

    /**
     * Callback on hit by rocket
     */
    public void OnJuggernautHitRocket(Juggernaut sender, Agent rocket, Vector3 hitPoint)
    {
        // Only the first rocket of a hurt window counts; mIsHurt is cleared after the flinch, so
        // rockets that arrive together cost one point of health.
        if (!mIsHurt)
        {
            mIsHurt = true;
            mDamages += 1;
            // The last hit sets no suck, so the dying boss never begins a suck turn.
            if (mDamages < health)
            {
                // Do not suck if it is dead, prevent any suck action
                mWillSuck = true;
            }
            bossBooth.SetDamages(mDamages);
            juggernaut.clip.CrossFade("hit", 0.2f);
            juggernaut.clip.CrossFadeQueued("idle");
            juggernaut.HighlightColor(Color.red, 2.4f);
        }
        // Checked outside the hurt guard, so every rocket after the final blow still plays the hit
        // sound.
        if (mDamages >= health)
        {
            sound.Play(orchestralHit);
        }
        rocket.Explode(hitPoint);
    }

    //=========================================================================
    // Missile scripts
    //=========================================================================
    /**
     * Find a random target for missile launch
     */
    private JuggernautBreakableBlock FindMissileTarget()
    {
        // Generate list of not exploded blocks
        int count = blocks.Length;
        // The number of tries equals the block count. The draws are random with repeats, so null
        // can come back even while valid blocks remain.
        int retry = count;
        if (juggernaut == null)
        {
            return null;
        }
        Vector3 bossPosition = juggernaut.body.position;
        while (true)
        {
            // Choose a random index
            int index = Random.Range(0, count);
            // Randomly get a target from the pool
            var elem = blocks[index];
            --retry;
            if (retry <= 0)
            {
                // Unable to get one
                return null;
            }
            // Always get a random not exploded breakable block
            if (!elem.breakable) continue;
            if (elem.hasExploded) continue;
            // Check proximity with boss
            float dx = elem.body.position.x - bossPosition.x;
            // Blocks less than 4 units either side of the boss are skipped, so missiles never aim
            // at the ground right under it.
            if (-4 < dx && dx < 4) continue;
            return elem;
        }
    }

    /**
     * Get remaining boss health
     */
    private int GetRemainingHealth()
    {
        return this.health - this.mDamages;
    }

    //=========================================================================
    // Suck script
    //=========================================================================
    /**
     * Find the nearest stone
     */
    private Stone FindNearestStone(Vector3 point)
    {
        List<Stone> stones = World.current.mStones;
        float dist = float.MaxValue;
        Stone target = null;
        for (int i = stones.Count - 1; i >= 0; --i)
        {
            var stone = stones[i];
            float d = Vector3.SqrMagnitude(stone.body.position - point);
            if (dist > d)
            {
                dist = d;
                target = stone;
            }
        }
        return target;
    }

    /**
     * Find the nearest waypoint
     */
    private Transform FindWaypoint(float x)
    {
        Transform target = null;
        float dist = float.MaxValue;
        // face 0 is treated as facing left throughout this class; each side has its own waypoint
        // list.
        if (juggernaut.cockpit.face == Agent.FACE_LEFT)
        {
            for (int i = leftWaypoints.Length - 1; i >= 0; --i)
            {
                var waypoint = leftWaypoints[i];
                float wayX = waypoint.position.x;
                float d = Mathf.Abs(wayX - x);
                if (d < dist)
                {
                    dist = d;
                    target = waypoint;
                }
            }
        }
        else
        {
            for (int i = rightWaypoints.Length - 1; i >= 0; --i)
            {
                var waypoint = rightWaypoints[i];
                float wayX = waypoint.position.x;
                float d = Mathf.Abs(wayX - x);
                if (d < dist)
                {
                    dist = d;
                    target = waypoint;
                }
            }
        }
        return target;
    }

    /**
     * Get the next waypoint object that fits (actually 7f) ahead distance
     */
    private Transform GetNextWaypoint()
    {
        // Looks 7 units ahead. The right list is searched from its start and the left list from
        // its end, which assumes both lists are ordered by x from left to right.
        int sign = juggernaut.cockpit.face == Agent.FACE_LEFT ? -1 : 1;
        float tx = juggernaut.body.position.x + sign * 7;
        if (sign > 0)
        {
            for (int i = 0; i < rightWaypoints.Length; ++i)
            {
                if (rightWaypoints[i].position.x > tx)
                {
                    return rightWaypoints[i];
                }
            }
        }
        else
        {
            for (int i = leftWaypoints.Length - 1; i >= 0; --i)
            {
                if (leftWaypoints[i].position.x < tx)
                {
                    return leftWaypoints[i];
                }
            }
        }
        // Null means no waypoint lies ahead; the battle loop takes this as the end of the lane and
        // turns around.
        return null;
    }

    /**
     * Acquire closest corner    
     */
    private Transform GetCorner(float dx)
    {
        // dx is passed negated by StepSwapTo, so turning to face right walks to the left corner
        // first.
        return dx > 0 ? rightCorner : leftCorner;
    }

    #region Steps of boss fight

    /**
     * Step for changing direction and go to waypoint or corner
     */
    IEnumerator StepSwapTo(float dir)
    {
        // reset state first
        bool ok = false;
        if (dir < 0 && juggernaut.cockpit.face == Agent.FACE_LEFT)
        {
            ok = true;
        }
        if (dir > 0 && juggernaut.cockpit.face == Agent.FACE_RIGHT)
        {
            ok = true;
        }
        // The same direction has a chance to go to next waypoint
        if (ok)
        {
            Transform waypoint = FindWaypoint(juggernaut.body.position.x);
            if (waypoint)
            {
                yield return juggernaut.WalkTo(waypoint.position.x);
                Debug.Log("step:swapto(Same direction): " + dir);
                yield break;
            }
            Debug.Log("step:swapto(Same direction): " + dir);
            yield break;
        }
        // Find corner to go
        Transform corner = GetCorner(-dir);
        float dx = Mathf.Abs(corner.position.x - juggernaut.body.position.x);
        // A walk is skipped when the boss is already within 1.5 units of the corner.
        if (dx > 1.5f)
        {
            yield return juggernaut.WalkTo(corner.position.x);
            if (mIsHurt)
            {
                float bossPosition = juggernaut.body.position.x;
                // Do not flinch when it is going to face the new direction
                if (bossPosition > leftSlopeMarker.position.x &&
                    bossPosition < rightSlopeMarker.position.x)
                {
                    Debug.Log("bs: Flinch (GoTo Swap)");
                    yield return StartCoroutine(StepFlinch());
                    yield return StartCoroutine(StepGoTo(corner.position.x));
                }
                else
                {
                    Debug.Log("bs: Flinch prevented because boss is on the slope!");
                }
            }
        }
        if (dir < 0)
        {
            juggernaut.FaceLeft();
        }
        else if (dir > 0)
        {            
            juggernaut.FaceRight();
        }

    }

    /**
     * Count number of platforms that are not exploded
     */
    private int CountPlatforms()
    {
        int n = 0;
        for (int i = blocks.Length - 1; i >= 0; --i)
        {
            var block = blocks[i];
            if (block.hasExploded) continue;
            if (!block.breakable) continue;
            ++n;
        }
        return n;
    }

    /**
     * Restore normal state of blocks
     */
    private void RestoreBlocks()
    {
        for (int i = blocks.Length - 1; i >= 0; --i)
        {
            JuggernautBreakableBlock block = blocks[i];
            block.Restore();
        }
    }

    /**
     * Count two group offset = 0 or 1 then fall down the blocks
     */
    public void FallDownBlocks(int offset)
    {
        for (int i = blocks.Length - 1; i >= 0; --i)
        {
            // Splits the blocks into two groups by (i*i mod 5) mod 2; the two stomps drop one
            // group each, so offsets 1 and 0 together cover every block.
            if ((i * i % 5) % 2 == offset)
            {
                var block = blocks[i];
                // Each block falls after a random delay of up to stompCooldownTime, so they do not
                // all drop together.
                block.FallDown(stompCooldownTime * Random.value);
            }
        }
    }

    /**
     * Start flying step, suck only display the effect and store some actions
     * to be done after suck
     */
    IEnumerator StepSuck()
    {
        Debug.Log("bs:Begin suck");
        juggernaut.StartSuck();
        // The effect opposite to the facing is used: facing left (0) plays the right-side effect.
        ParticleSystem effect = juggernaut.cockpit.face == Agent.FACE_LEFT
            ? rightSuckEffect : leftSuckEffect;
        effect.Play(true);
        // Wind starts only after suckDelay, which gives the player a warning period before being
        // pulled.
        yield return new WaitForSeconds(suckDelay);
        mIsSucking = true;
        // Start sucking update in parallel
        StartCoroutine(StepUpdateSuckingWind());
        // Wait for sucking activities to finish
        yield return new WaitForSeconds(suckTimeout - 0.5f);
        effect.Stop(true);
        yield return new WaitForSeconds(0.5f);
        mIsSucking = false;
        // The trunk stays out for one more suckDelay after the wind ends before it is dismissed.
        yield return new WaitForSeconds(suckDelay);
        juggernaut.StopSuck();
        yield return juggernaut.DismissTrunk();
        Debug.Log("bs:End suck");
    }

    /**
     * Determine whether a point is on the way of boss or not
     */
    private bool IsPointAhead(Vector3 pointPosition)
    {
        if (juggernaut.cockpit.face == Agent.FACE_RIGHT &&
            pointPosition.x < juggernaut.body.position.x)
            return false;
        if (juggernaut.cockpit.face == Agent.FACE_LEFT &&
            pointPosition.x > juggernaut.body.position.x)
            return false;
        return true;
    }

    /**
     * Walk to given position, break if hit
     */
    IEnumerator StepGoTo(float x)
    {
        float tx = juggernaut.body.position.x;
        // The direction is fixed at the start, and the walk ends once the boss passes x or is
        // hurt.
        int dir = x < tx ? -1 : 1;
        while (true)
        {
            tx = juggernaut.body.position.x;
            if (dir > 0)
            {
                if (tx > x) break;
            }
            else
            {
                if (tx < x) break;
            }
            if (mIsHurt)
            {
                break;
            }
            yield return juggernaut.Walk(dir);
        }
    }

    /**
     * Start walk and stomp action steps
     */
    IEnumerator StepStomp()
    {
        // The stomp is skipped when the stomp point lies behind the boss.
        if (!IsPointAhead(stompPoint.position)) yield break;
        Debug.Log("STOMP: point ahead");
        yield return StartCoroutine(StepGoTo(stompPoint.position.x));
        if (mIsHurt)
        {
            Debug.Log("bs: Flinch (Stomp)");
            yield return StartCoroutine(StepFlinch());
            // After a flinch the boss walks to the stomp point again, so the stomp still happens
            // where it should.
            yield return StartCoroutine(StepGoTo(stompPoint.position.x));
        }
        Debug.Log("STOMP: goto done");
        this.juggernaut.Jump();

        // wait 1.1sec for it to go down
        yield return new WaitForSeconds(1.1f);
        sound.Play(this.shortQuakeSound);
        World.camera.Quake(this.stompRichter, 1f);
        // first group of blocks falls down
        FallDownBlocks(1);

        yield return new WaitForSeconds(0.5f);
        juggernaut.Jump();

        // wait 1.1sec for it to go down
        yield return new WaitForSeconds(1.1f);
        sound.Play(this.shortQuakeSound);
        World.camera.Quake(this.stompRichter, 1f);
        // second group of blocks falls down
        FallDownBlocks(0);

        yield return new WaitForSeconds(stompCooldownTime);
        
        // cooldown of crates
        yield return new WaitForSeconds(1.5f);
        // Clears any shake left from the quakes before the loop goes on.
        World.camera.Shake(0);

        Debug.Log("STOMP: ending");
    }

    /**
     * Wait N seconds until it fires something
     */
    IEnumerator StepWaitForHurt(float seconds)
    {
        waitTimeLeft = seconds;
        while (waitTimeLeft > 0)
        {
            // waitTimeLeft is public so the remaining wait can be watched while the game runs.
            waitTimeLeft -= Time.deltaTime;
            if (mIsHurt)
            {
                Debug.Log("bs:Wait for hurt interrupted");
                // interrupted
                yield return StartCoroutine(StepFlinch());
                // A hit during the wait makes the boss flinch and ends the wait early.
                mIsHurt = false;
                break;
            }
            yield return null;
        }
    }

    /**
     * Shot missile
     */
    IEnumerator StepMissile()
    {
        var block = FindMissileTarget();
        // Three or four missiles, plus one more when fewer than 3 health remain. For example, with
        // 2 health left this gives 4 or 5.
        int missileNumbers = 3 + Mathf.RoundToInt(Random.value) + 
            (GetRemainingHealth() < 3 ? 1 : 0);
        Debug.Log("bs: Launching " + missileNumbers + " missiles");
        if (mIsHurt) yield break;
        for (int k = 0; k < missileNumbers; ++k)
        {
            // A null target stops the volley early, which happens when no block outside the boss's
            // range was found.
            if (!block) yield break;
            juggernaut.FireOneMissile(block.body);
            yield return new WaitForSeconds(missileDelay);
            if (mIsHurt) break;
            block = FindMissileTarget();
        }
    }

    /**
     * Flinch and move back to reset current turn
     */
    IEnumerator StepFlinch()
    {
        int direction = juggernaut.cockpit.face == Agent.FACE_LEFT ? -1 : 1;
        Debug.Log("bs:flinch");
        yield return juggernaut.Walk(-direction);
        yield return juggernaut.Walk(-direction);
        yield return new WaitForSeconds(1f);
        yield return juggernaut.Walk(direction);
        yield return juggernaut.Walk(direction);
        Debug.Log("bs:flinch finished");

        // After flinch there is no missile, so must be stomp
        justFlinched = true;
        mIsHurt = false;
        // Resetting the missile chance to 0 means the next waypoint fires nothing; the following
        // turn sets it to 1 or leaves it at 0 after a stomp.
        mMissileShotProb = 0;
    }
    #endregion

    /**
     * The boss faight scene
     */
    public override IEnumerator StepPlay()
    {
        // Turn on only platforms
        mState = STATE_PLAYING;
        // The camera shake is cleared both before and after the half-second wait.
        World.camera.Shake(0);

        // Disable 2D platformers
        for (int i = enableWhilePlaying.Length - 1; i >= 0; --i)
        {
            SMMTools.SetActive(enableWhilePlaying[i], true);
        }
        for (int i = disableWhilePlaying.Length - 1; i >= 0; --i)
        {
            SMMTools.SetActive(disableWhilePlaying[i], false);
        }

        // Initialize states
        mIsHurt = false;
        mWillSuck = false;
        bossBooth.SetDamages(0);
        bossBooth.ShowHealth();

        leftCrate.SpawnCrate();
        rightCrate.SpawnCrate();

        // wait a bit more than suck delay for the animation to finish
        yield return new WaitForSeconds(0.5f);

        World.camera.Shake(0);
        // The intro normally hands its boss over; when it does not, one is spawned 3 units right
        // of the right corner, facing left.
        if (juggernaut == null)
        {
            juggernaut = World.current.SpawnAgent(Family.JUGGERNAUT,
            rightCorner.position + Vector3.right * 3, Quaternion.identity) as Juggernaut;
            juggernaut.StartManualControl();
            juggernaut.FaceLeft();
        }
        
        juggernaut.SetDelegate(this);
        juggernaut.SetCollidersEnable(true);
        
        // walk a bit round and take it off
        yield return new WaitForSeconds(1);

        Debug.Log("bs:Begin loop");
        while (true)
        {
            // Get next waypoint
            Transform waypoint = GetNextWaypoint();
            if (waypoint == null)
            {
                Debug.Log("bs:swap");
                // step 0: swap direction
                int direction = juggernaut.cockpit.face == Agent.FACE_LEFT ? -1 : 1;
                // Change into counter direction coming faults
                yield return StartCoroutine(StepSwapTo(-direction));
                // So that it won't be hurt when about to flinch from missile
                mIsHurt = false;
                yield return juggernaut.Walk(-direction);

                // Sucking system
                if (mWillSuck)
                {
                    yield return StartCoroutine(StepSuck());
                    mWillSuck = false;
                    Debug.Log("bs: Will suck = false (after sucking)");
                }

                Debug.Log("bs:Missile prob resetted to 1");
                // Count number of platforms remaining
                int totalPlatforms = CountPlatforms();
                // Once stompMinPlatforms or fewer breakable blocks remain, the boss stomps instead
                // of firing missiles so that more blocks drop.
                if (totalPlatforms <= this.stompMinPlatforms)
                {
                    Debug.Log("bs:stomp");
                    // step 1: stomp
                    yield return StartCoroutine(StepStomp());
                    Debug.Log("bs:Step Stomped");
                    yield return new WaitForSeconds(1);
                    Debug.Log("bs:Missile prob set to 0");
                    mMissileShotProb = 0f;
                }
                else
                {
                    mMissileShotProb = 1f;
                }
                // Fetched again after the turn; it can still be null, and then this pass does not
                // walk.
                waypoint = GetNextWaypoint();
            }
            if (waypoint != null)
            {
                Debug.Log("bs:walk");
                // step 2: goto waypoint
                yield return juggernaut.WalkTo(waypoint.position.x);
            }

            // Wait for possibly hurt
            yield return StartCoroutine(StepWaitForHurt(1f));
            // The only way out of the loop is the boss losing all its health.
            if (this.mDamages >= this.health)
            {
                // The juggernaut is already dead, no missile
                break;
            }

            // step 3: missile for random probability
            float randomMissileProb = Random.value;
            Debug.Log("bs:Randomed " + randomMissileProb + " vs " + mMissileShotProb);
            if (randomMissileProb <= mMissileShotProb)
            {
                Debug.Log("bs:missile");
                // Execute missile then continue
                yield return StartCoroutine(StepMissile());
                
                if (mIsHurt)
                {
                    // A hit during the volley lowers the missile chance to 0.35. A flinch in the
                    // wait that follows sets it to 0.
                    mMissileShotProb = 0.35f;
                }
                yield return StartCoroutine(StepWaitForHurt(1f));
            }

            Debug.Log("bs:advance after missile");
        }
        bossBooth.HideHealth();

        // The boss is about to die, wait for platform down
        Debug.Log("bs:victory");

        // Report victory achievement
        if (SoManyMe.Preference.profile.ReportAchievement(SoManyMe.Achievement.BOSS_03))
        {
            // The profile is committed only when the report returns true.
            SoManyMe.Preference.profile.Commit();
        }

        // Die scene
        StartCoroutine(StepEnd());

        // Boss fall off on the ground
        yield return juggernaut.WalkTo(juggernautDiePoint.position.x);
        yield return new WaitForSeconds(1f);
        sound.Play(this.shortQuakeSound);
        juggernaut.clip.CrossFade("die");
        // Quit play
        mState = STATE_ENDED;

        // clean before passing
        if (nextScene != null)
        {
            nextScene.juggernaut = this.juggernaut;
            this.juggernaut = null;
            nextScene.Play();
        }
    }

    /**
     * Fall down more blocks
     */
    IEnumerator StepEnd()
    {
        World.camera.Quake(0.5f, 0.5f);
        FallDownBlocks(1);
        yield return new WaitForSeconds(0.7f);
        World.camera.Quake(0.5f, 0.5f);
        FallDownBlocks(0);
    }

    /**
     * Restore boss fight
     */
    public void OnResetLevel()
    {
        // Reset to only if it is playing
        if (mState != STATE_PLAYING) return;

        StopAllCoroutines();
        if (juggernaut != null)
        {
            World.current.DespawnAgent(juggernaut);
            juggernaut = null;
        }

        // prevent crate dropping for a short while
        mDropTimer = Time.time + 0.2f;
        leftCrate.RestoreCrate();
        rightCrate.RestoreCrate();
        World.camera.Shake(0);
        mIsSucking = false;
        RestoreBlocks();

        // Stop all effects
        leftSuckEffect.Stop(true);
        rightSuckEffect.Stop(true);
        leftSuckEffect.Clear();
        rightSuckEffect.Clear();

        mDamages = 0;
        bossBooth.SetDamages(mDamages);
        bossBooth.HideHealth(false);
        // The fight restarts from the beginning. No boss is kept, so StepPlay spawns a new one.
        StartCoroutine(StepPlay());
    }

    #region Sucking wind update
    /**
     * Update sucking wind
     */
    void UpdateSuckingWind()
    {
        Agent p = World.current.player;
        if (p == null) return;
        Vector3 target = juggernaut.trunk.position;
        // The pull target is at least 3 units above the first block, so followers are drawn
        // upward.
        target.y = Mathf.Max(target.y, blocks[0].body.position.y + 3);
        target.z = 0;
        float dt = Time.deltaTime;
        // Move all followers
        for (int i = World.current.mFargos.Count - 1; i >= 0; --i)
        {
            // Move this child
            Fargo child = World.current.mFargos[i];
            Vector3 childPosition = child.origin;
            Vector3 diff = target - childPosition;
            // Horizontal pull runs at a fixed suckWindSpeed; when the target is higher, vertical
            // pull matches it, giving a 45-degree lift.
            diff.x = Mathf.Sign(diff.x) * suckWindSpeed;
            if (diff.y > 0)
            {
                diff.y = Mathf.Abs(diff.x);
            }
            if (child.IsStickingWithMagnet())
            {
                continue;
            }
            child.motor.Move(diff.normalized, diff.magnitude * dt);
        }
        // Only the last follower is taken, and only while more than suckMinChildren plus one
        // remain.
        if (World.current.mFargos.Count > suckMinChildren + 1)
        {
            // move the last child to trunk
            Fargo last = World.current.mFargos[World.current.mFargos.Count - 1];
            if ((last.origin - target).magnitude < suckRadius &&
                World.current.mFargos.Count > 1)
            {
                World.current.CallLastFargoToAgent(juggernaut.trunkMouth);
                // The follower count drops by one for each follower taken.
                --World.current.countFargos;
            }
        }

        // Move stones towards the trunk
        float time = Time.time - stoneSuckTime;
        for (int i = World.current.mStones.Count - 1; i >= 0; --i)
        {
            var stone = World.current.mStones[i];
            if (stone.mSpawnTime <= time)
            {
                World.current.SpawnAgent(Family.FX_ROCK_BOMB,
                    stone.body.position, Quaternion.identity);
                World.current.CallbackStone(stone);
            }
        }
    }

    /**
     * Update sucking wind (Routine)
     */
    IEnumerator StepUpdateSuckingWind()
    {
        // mSuckTimer is set here but not read elsewhere in this class.
        mSuckTimer = Time.time;
        while (true)
        {
            // Ends when the boss is gone or when StepSuck clears mIsSucking.
            if (juggernaut == null) break;
            if (!mIsSucking) break;
            UpdateSuckingWind();
            yield return null;
        }
    }
    #endregion
}
