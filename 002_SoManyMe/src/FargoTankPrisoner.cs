/*
 * A Runner that wears a spawned costume inside a tank. On break-out it flies a ballistic arc to
 * breakOutTarget, then keeps hopping in place while pilot holds. CalculateBreakOutVelocity derives
 * the launch velocity from the target, gravity and maxFallSpeed, and StepBreakOut integrates that
 * velocity each frame. The gizmos preview the same integration at a fixed 0.016 s step. The math
 * treats gravity and maxFallSpeed as negative, meaning downward. Walking and jumping are
 * overridden to force facing and to stop on the motor's ground contact.
 */
using UnityEngine;
using System.Collections;

public class FargoTankPrisoner : Runner
{
    public Animation clip;
    public CostumeController costume;

    public float breakOutDelay;
    public Vector3 breakOutTarget;
    public Vector3 breakOutVelocity;

    /// <summary>
    /// Set when the break-out starts; after that, the gizmos stop drawing the preview.
    /// </summary>
    bool mHasBreakOut = false;
    /// <summary>
    /// Stored so a costume spawned later by SetCostume gets the same queue; it stays 3000 until
    /// SetRenderQueue is called.
    /// </summary>
    int mRenderQueue = 3000;

    // INTERFACE

    public void SetCostume(int costumeKey)
    {
        if (costume != null)
        {
            if (costume.costumeKey == costumeKey)
            {
                return;
            }
            else if (costume.costumeKey == 0 && costumeKey == SoManyMe.Costume.DAVE)
            {
                return;
            }

            World.current.DespawnCostume(costume);
            costume = null;
        }

        CostumeController spawned = World.current.SpawnCostume(costumeKey, 0, body.position, body.rotation);
        spawned.body.parent = body;
        spawned.body.localPosition = Vector3.zero;
        spawned.body.localScale = Vector3.one;
        spawned.body.localRotation = Quaternion.identity;

        this.costume = spawned;
        this.clip = this.costume.clip;

        SetRenderQueue(mRenderQueue);

        // Random.value gives a 0 to 1 s start offset, so prisoners do not idle in step.
        clip["idle"].time = Random.value; // Randomize start of animation.
        clip.Play("idle");
    }

    protected override void Awake()
    {
        // Applies the same offset to the clip assigned before any costume swap.
        clip["idle"].time = Random.value; // Randomize start of animation.
    }

    /// <summary>
    /// costume must be set before this call; the value is also kept for later swaps.
    /// </summary>
    public void SetRenderQueue(int queue)
    {
        mRenderQueue = queue;
        this.costume.SetRenderQueue(mRenderQueue);
    }

    // ACTION


    public IEnumerator StepBreakOut()
    {
        mHasBreakOut = true;

        // breakOutDelay staggers the prisoners, since the tank starts them all in the same frame.
        yield return new WaitForSeconds(breakOutDelay);

        Vector3 p = body.position;
        Vector3 v = breakOutVelocity;

        while (true)
        {
            float dt = Time.deltaTime;

            // Gravity is added first and then clamped. For example, with gravity -20 and dt 0.02,
            // v.y goes from 10 to 9.6.
            v.y = ClampVelocityY(v.y + gravity * dt);

            p += v * dt;

            // x stops at the target's x, whichever side it comes from; when v.x is 0, neither
            // clamp applies.
            if (v.x > 0)
            {
                p.x = Mathf.Min(p.x, breakOutTarget.x);
            }
            if (v.x < 0)
            {
                p.x = Mathf.Max(p.x, breakOutTarget.x);
            }

            // Landing depends only on y: the first frame below the target's height snaps to it and
            // ends the arc.
            if (p.y < breakOutTarget.y)
            {
                p.y = breakOutTarget.y;
                body.position = p;
                body.rotation = Quaternion.identity;
                break;
            }

            // Eases any leftover tilt back to upright at a rate of 5 * dt per frame.
            body.rotation = Quaternion.Lerp(body.rotation, Quaternion.identity, 5f * dt);
            body.position = p;

            yield return null;
        }

        yield return new WaitForSeconds(1f + Random.value); // Idle for 1 to 2 seconds.

        // Hops 1 unit facing left every second for as long as pilot evaluates true.
        while (pilot)
        {
            FaceLeft();
            yield return Jump(1);
            yield return new WaitForSeconds(1f);
        }
    }

    // Velocity = sqrt(2 * g * h)
    float CalculateJumpVelocity(float height)
    {
        return Mathf.Sqrt(-2 * height * gravity);
    }

    /// <summary>
    /// uy is the starting vertical speed and distance is signed like gravity, so negative means
    /// down. ts is the free-fall time without a speed cap and ignores uy; both callers pass 0. tm
    /// is the time to reach terminal speed. For example, g = -20, terminal -10 and distance -10
    /// give ts = 1 and tm = 0.5. Then Sm = -2.5 and SRest = -7.5, so the result is 0.5 + 0.75 =
    /// 1.25 s.
    /// </summary>
    float CalculateFallingTime(float uy, float distance)
    {
        float ts = Mathf.Sqrt(2f * distance / gravity); // uy = 0

        float terminalSpeed = maxFallSpeed;
        float tm = (terminalSpeed - uy) / gravity;

        if (ts <= tm)
        {
            return ts;
        }
        else // It has reached it's terminal velocity
        {
            float Sm = uy * tm + (terminalSpeed - uy) * tm / 2;
            float SRest = distance - Sm;
            return tm + SRest / terminalSpeed;
        }
    }

    /// <summary>
    /// The apex is at least 1.5 above the start and never below the target. The total time is the
    /// rise plus the fall from the apex, and the horizontal speed covers dx in that time. For
    /// example, a start at (0,0), a target at (4,-2), g = -20 and a cap above 15 give sUp = 1.5,
    /// vUp = 7.75 and tUp = 0.39. Then sDown = 3.5 and tDown = 0.59, so t = 0.98 and vRight = 4.09.
    /// </summary>
    public void CalculateBreakOutVelocity()
    {
        Vector3 d = breakOutTarget - body.position; // !target - tank
        d.z = 0;

        float dy = d.y;
        float dx = d.x;

        float sUp = Mathf.Max(dy, 1.5f); // sUp > 0 and sUp > dy
        float vUp = CalculateJumpVelocity(sUp); // vUp < 0
        float tUp = -vUp / gravity; // tUp > 0

        float sDown = sUp - dy; // sDown > 0
        // Since sUp is at least dy, sDown is already 0 or more; this check only guards it.
        if (sDown < 0)
        {
            sDown = 0;
        }
        float tDown = CalculateFallingTime(0, -sDown); // vDown = 0

        float t = tUp + tDown;

        float vRight = dx / t;

        breakOutVelocity = new Vector3(vRight, vUp, 0);
    }

    /// <summary>
    /// maxFallSpeed is a lower bound on downward speed; upward speeds pass through unchanged.
    /// </summary>
    float ClampVelocityY(float vy)
    {
        if (vy < maxFallSpeed)
        {
            vy = maxFallSpeed;
        }
        return vy;
    }

    // ACTION: WALK

    protected override IEnumerator StepWalkTo(float x)
    {
        clip.CrossFade("walk");

        if (x < body.position.x)
        {
            // Cheap way to update the face_direction
            cockpit.action = Agent.ACTION_WALK;
            cockpit.face = Agent.FACE_LEFT;
            cockpit.direction.x = -1;

            body.localScale = new Vector3(-1, 1, 1); // Force tank face.
            while (true)
            {
                if (x >= body.position.x)
                {
                    break;
                }

                float dt = Time.deltaTime;
                // Each frame moves runSpeed * dt along the facing direction, then applies gravity.
                motor.Move(cockpit.direction, runSpeed * dt);

                UpdateGravity(dt);

                yield return null;
            }
        }
        else if (x > body.position.x)
        {
            // Cheap way to update the face_direction
            cockpit.action = Agent.ACTION_WALK;
            cockpit.face = Agent.FACE_RIGHT;
            cockpit.direction.x = 1;

            body.localScale = new Vector3(1, 1, 1); // Force tank face.
            while (true)
            {
                if (x <= body.position.x)
                {
                    break;
                }

                float dt = Time.deltaTime;
                motor.Move(cockpit.direction, runSpeed * dt);

                UpdateGravity(dt);

                yield return null;
            }
        }

        clip.CrossFade("idle");
        cockpit.action = Agent.ACTION_IDLE;
        cockpit.direction = Vector3.zero;
    }

    // ACTION: JUMP

    public Coroutine Jump(float height)
    {
        return StartCoroutine(StepJump(height));
    }

    /// <summary>
    /// A jump straight up that ends when the motor reports ground below; velocity is zeroed on
    /// landing.
    /// </summary>
    IEnumerator StepJump(float height)
    {
        velocity = new Vector3(0, CalculateJumpVelocity(height));

        while (true)
        {
            float dt = Time.deltaTime;

            UpdateGravity(dt);
            if (motor.CollidedBottom)
            {
                velocity = Vector3.zero;
                break;
            }

            yield return null;
        }
    }

    public Coroutine JumpTo(Vector3 point)
    {
        return StartCoroutine(StepJumpTo(point));
    }

    /// <summary>
    /// Uses the same arc setup as CalculateBreakOutVelocity but moves through the motor. It ends on
    /// ground contact rather than at the point's height, and x is not clamped to the point.
    /// </summary>
    IEnumerator StepJumpTo(Vector3 point)
    {
        Vector3 d = point - body.position; // !target - agent
        d.z = 0;

        float dy = d.y;
        float dx = d.x;

        float sUp = Mathf.Max(dy, 1.5f); // sUp > 0 and sUp > dy
        float vUp = CalculateJumpVelocity(sUp); // vUp < 0
        float tUp = -vUp / gravity; // tUp > 0

        float sDown = sUp - dy; // sDown > 0
        if (sDown < 0)
        {
            sDown = 0;
        }
        float tDown = CalculateFallingTime(0, -sDown); // vDown = 0

        float t = tUp + tDown;

        float vRight = dx / t;
        velocity = new Vector3(vRight, vUp, 0);

        while (true)
        {
            float dt = Time.deltaTime;

            Move(Vector3.right, velocity.x * dt);
            UpdateGravity(dt);

            if (motor.CollidedBottom)
            {
                velocity = Vector3.zero;
                break;
            }
            yield return null;
        }
    }

    // Gizmos

    void OnDrawGizmos()
    {
        if (mHasBreakOut)
        {
            return;
        }

        // Target

        Gizmos.color = new Color(0, 1, 0, 0.8f);
        Gizmos.DrawWireSphere(breakOutTarget + Vector3.up / 2, 0.5f);
        Gizmos.DrawWireCube(breakOutTarget + Vector3.up * 0.75f, new Vector3(1, 0.5f, 1));

        // Trajectory

        Gizmos.color = new Color(0, 1, 0, 0.5f);

        Vector3 p0 = body.position;
        Vector3 v0 = breakOutVelocity;

        float time = 3f; // seconds to forecast

        Vector3 p = p0;
        while (true)
        {
            float dt = 0.016f;
            time -= dt;

            if (time < 0)
            {
                break;
            }

            v0.y = ClampVelocityY(v0.y + gravity * dt);
            p += v0 * dt;

            if (v0.x > 0)
            {
                p.x = Mathf.Min(p.x, breakOutTarget.x);
            }
            if (v0.x < 0)
            {
                p.x = Mathf.Max(p.x, breakOutTarget.x);
            }

            if (p.y < breakOutTarget.y)
            {
                p.y = breakOutTarget.y;
                Gizmos.DrawLine(p0, p);
                break;
            }

            Gizmos.DrawLine(p0, p);

            p0 = p;
        }
    }

    /// <summary>
    /// Same preview as OnDrawGizmos, drawn fully opaque when the object is selected.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (mHasBreakOut)
        {
            return;
        }

        // Target

        Gizmos.color = new Color(0, 1, 0, 1f);
        Gizmos.DrawWireSphere(breakOutTarget + Vector3.up / 2, 0.5f);
        Gizmos.DrawWireCube(breakOutTarget + Vector3.up * 0.75f, new Vector3(1, 0.5f, 1));

        // Trajectory

        Gizmos.color = new Color(0, 1, 0, 1f);

        Vector3 p0 = body.position;
        Vector3 v0 = breakOutVelocity;

        float time = 3f; // seconds to forecast

        Vector3 p = p0;
        while (true)
        {
            float dt = 0.016f;
            time -= dt;

            if (time < 0)
            {
                break;
            }

            v0.y = ClampVelocityY(v0.y + gravity * dt);
            p += v0 * dt;

            if (v0.x > 0)
            {
                p.x = Mathf.Min(p.x, breakOutTarget.x);
            }
            if (v0.x < 0)
            {
                p.x = Mathf.Max(p.x, breakOutTarget.x);
            }

            if (p.y < breakOutTarget.y)
            {
                p.y = breakOutTarget.y;
                Gizmos.DrawLine(p0, p);
                break;
            }

            Gizmos.DrawLine(p0, p);

            p0 = p;
        }
    }
}
