/*
 * Vertical physics for a wheel driven by a GiantMotor. UpdateGravity accelerates velocity.y
 * downwards, caps the fall speed, moves through the motor and then updates ground state from the
 * motor's collisions. Collision bits from each Move are ORed into collisionFlag and stay set until
 * ResetCollisionFlag or Reset clears them, so the Collided properties report everything hit since
 * that clear. Landing on a block-layer collider that carries a Stone spawns a rock-bomb effect and
 * calls World.current.CallbackStone.
 */
using UnityEngine;

public class TankieWheel : MonoBehaviour
{
    public GiantMotor motor;
    
    [HideInInspector]
    public Vector3 velocity;
    
    public Transform body;

    public float gravity = -10f;
    public float maxFallSpeed = -30f;

    [HideInInspector]
    public int collisionFlag = 0;

    void Awake()
    {
        velocity = Vector3.zero;
    }

    public virtual void Move(Vector3 direction, float length)
    {
        motor.Move(direction, length);
        collisionFlag |= motor.CollisionFlag;
    }

    public void ResetCollisionFlag()
    {
        collisionFlag = 0;
    }

    public bool CollidedTop
    {
        get
        {
            return (collisionFlag & CharacterMotor.COLLIDE_TOP) > 0;
        }
    }

    public bool CollidedBottom
    {
        get
        {
            return (collisionFlag & CharacterMotor.COLLIDE_BOTTOM) > 0;
        }
    }

    public bool CollidedLeft
    {
        get
        {
            return (collisionFlag & CharacterMotor.COLLIDE_LEFT) > 0;
        }
    }

    public bool CollidedRight
    {
        get
        {
            return (collisionFlag & CharacterMotor.COLLIDE_RIGHT) > 0;
        }
    }

    /// <summary>
    /// Example: gravity -10 and dt 0.1 take velocity.y from 0 to -1 and move -0.1 along up, that
    /// is, downwards. The speed never goes below maxFallSpeed.
    /// </summary>
    public void UpdateGravity(float dt)
    {
        velocity.y += gravity * dt;
        if (velocity.y < maxFallSpeed)
        {
            velocity.y = maxFallSpeed;
        }
        float length = velocity.y * dt;
        if (length != 0f)
        {
            Move(Vector3.up, length);
        }

        UpdateCurrentPlatform(dt);
    }

    protected bool mIsFalling;
    protected float mGroundTimer;
    protected float mApex;

    /// <summary>
    /// Moves only along x, ignoring the target's y and z, and returns where the body ended up after
    /// collisions.
    /// </summary>
    public Vector3 MoveTo(Vector3 point)
    {
        Vector3 diffpos = point - body.position;
        motor.Move(Vector3.right, diffpos.x);
        return body.position;
    }

    public void Reset()
    {
        collisionFlag = 0;
    }

    Stone mLastStone;
    Collider mLastCollider;

    protected void UpdateCurrentPlatform(float dt)
    {
        mIsFalling = motor.CollidedBottom == false;
        // When grounded, downward speed is dropped and mGroundTimer is refilled to 0.3 s; the
        // timer then counts down while airborne.
        if (motor.CollidedBottom)
        {
            if (velocity.y < 0f)
            {
                velocity.y = 0f;
            }
            mGroundTimer = 0.3f;
        }
        else if (mGroundTimer > 0f)
        {
            mGroundTimer -= dt;
        }

        if (motor.CollidedBottom)
        {
            // mApex is reset to the ground height when grounded and raised to the highest y
            // reached while airborne.
            mApex = body.position.y;

            Collider platform = motor.CurrentPlatform;
            // The platform's Stone is looked up only when the platform collider changes. The
            // effect and callback below run on every grounded call while that Stone stays cached.
            if (platform != null && mLastCollider != platform)
            {
                mLastCollider = platform;
                mLastStone = null;

                GameObject container = platform.gameObject;
                int platformLayer = container.layer;
                if (platformLayer == World.BLOCK_LAYER ||
                    platformLayer == World.BLOCK_HITAREA_LAYER)
                {
                    mLastStone = container.GetComponent<Stone>();
                }
            }

            if (mLastStone != null)
            {
                World.current.SpawnAgent(Family.FX_ROCK_BOMB,
                    mLastStone.body.position, Quaternion.identity);
                World.current.CallbackStone(mLastStone);
            }
        }
        else if (mApex < body.position.y)
        {
            mApex = body.position.y;
        }

        // Hitting a ceiling cancels upward speed.
        if (motor.CollidedTop && velocity.y > 0f)
        {
            velocity.y = 0f;
        }
    }
}
