/*
 * Base behaviour for pooled game characters driven through a Pilot cockpit. Movement coroutines
 * and facing helpers write face, action and direction into cockpit instead of moving body
 * directly. Collision and event callbacks are virtual hooks. By default, spike, trooper bullet,
 * tankie body and smash hits call OnDead, a rocket hit explodes the rocket, and the rest do
 * nothing. StartManualControl and StopManualControl toggle the pilot flag, and the pool properties
 * only hold bookkeeping values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SoManyMe;


public class Agent : MonoBehaviour, ResourcePoolElement, GameObjectPoolElement
{
    // Cockpit codes: cockpit.face, cockpit.action and cockpit.message values (the numbers Fargo,
    // Juggernaut, AgentJumpToClip and StepWalkTo write as literals).
    public const int FACE_LEFT = 0;
    public const int FACE_RIGHT = 1;
    public const int ACTION_IDLE = 0;
    public const int ACTION_WALK = 10;
    public const int MESSAGE_NORMAL = 0;
    public const int MESSAGE_JUMP = 21;                  // jump now; point.z is the deadline
    public const int MESSAGE_JUMP_TO_TARGET = 22;        // jump to point
    public const int MESSAGE_JUMP_TO_HEIGHT = 23;        // bounce up to point.y
    public const int MESSAGE_JUMP_BACK_TO_TARGET = 24;   // jump back to point (or in place)
    public const int MESSAGE_FREEZE = 25;                // body driven from outside; Fargo skips its update

    public bool pilot;
    public Pilot cockpit;
    public Transform body;
    [HideInInspector]
    public bool isRegistered;

    /// <summary>
    /// Base agents report 0; subclasses such as Admiral override it with a Family code.
    /// </summary>
    public virtual int family
    {
        get { return 0x000000; }
    }

    // Pool related member tracking...
    public int poolIndex { get; set; }
    public bool isInPool { get; set; }        // Used to track pool state
    
    // Used to track resource index
    public int resourceIndex { get; set; }

    /// <summary>
    /// Pool interfaces see body, not this component's own transform.
    /// </summary>
    public Transform cachedTransform
    {
        get { return body; }
    }

    public virtual Vector3 origin
    {
        get { return body.position; }
    }

    #region ACTIONS
    /// <summary>
    /// Clearing pilot first, then resetting cockpit, then stopping actions leaves no earlier
    /// command in the cockpit when manual control starts.
    /// </summary>
    public virtual void StartManualControl()
    {
        pilot = false;
        cockpit.Reset();
        StopAllActions();
    }

    public virtual void StopManualControl()
    {
        pilot = true;
    }

    public virtual void OnDead()
    {
    }

    public virtual void OnRegister()
    {
    }

    public virtual void OnUnregister()
    {   
    }

    public virtual void Explode(Vector3 point)
    {
    }

    public virtual void Explode()
    {
        Explode(body.position);
    }

    /// <summary>
    /// Only the rocket is affected: the default leaves this agent alive.
    /// </summary>
    public virtual void OnHitRocket(Agent rocket, Vector3 hitPoint)
    {
        rocket.Explode(hitPoint);
    }

    public virtual void OnHitSpike(Transform sender, Collision collision)
    {
        OnDead();
    }

    public virtual void OnHitMushroomSpring(Transform sender, Transform target, float bounceHeight)
    {
    }

    public virtual void OnHitSpringStone(Agent sender, float bounceHeight)
    {
    }

    public virtual void OnHitTrooperBullet(Agent sender)
    {
        OnDead();
    }

    public virtual void OnHitTankieBeam(Agent sender)
    {
    }

    public virtual void OnHitTankieBody(Agent sender)
    {
        OnDead();
    }

    public virtual void OnHitStoneExplosion(Agent sender)
    {
    }

    public virtual void StopAllActions()
    {
    }

    /// <summary>
    /// The base agent holds no key.
    /// </summary>
    public virtual IKey ReleaseKey()
    {
        return null;
    }

    public virtual void OnTouchKey(IKey keycard)
    {
    }

    public virtual void OnPassKey(IKey keycard)
    {
    }

    public virtual void OnTouchKeyTrigger(KeyTrigger sender)
    {
    }

    public virtual void OnHitShockWall(Transform shockWall)
    {
    }

    public virtual void OnHitWormHat(Transform shockWall)
    {
    }

    public virtual void OnMoonRise(Agent moon)
    {
    }

    public virtual void EnterDinosaur()
    {
    }

    public virtual void ExitDinosaur()
    {
    }

    public virtual void AbandonDinosaur()
    {
    }

    public virtual void OnShadowTag(Agent shadow)
    {
    }

    public virtual void OnHitDragolaWhip(Agent dragola)
    {
    }

    public virtual void OnHitDragolaScream(Agent dragola)
    {
    }

    public virtual void OnSmash(Agent sender)
    {
        OnDead();
    }

    public virtual void OnTouchMonster(Agent sender, Vector3 hitPoint, float smashHeight)
    {
    }
    
    public virtual void OnWind(Vector3 direction, float speed)
    {
    }
    
    public virtual void OnHitLava(Transform lava)
    {
    }

    public Coroutine WalkTo(float x)
    {
        return StartCoroutine(StepWalkTo(x));
    }

    /// <summary>
    /// Steers only through cockpit, rewriting action, face and direction.x every frame until body.x
    /// reaches or passes x. From body.x 3 toward 5 it walks right until body.x &gt;= 5. If x
    /// already equals body.x, neither loop runs and it goes straight to idle.
    /// </summary>
    protected virtual IEnumerator StepWalkTo(float x)
    {
        if (x < body.position.x)
        {
            while (true)
            {
                cockpit.action = Agent.ACTION_WALK;
                cockpit.face = Agent.FACE_LEFT;
                cockpit.direction.x = -1f;

                // The test follows the writes with no yield in between, so the frame in which x is
                // reached ends with the idle command set below.
                if (x >= body.position.x)
                {
                    break;
                }

                yield return null;
            }
        }
        else if (x > body.position.x)
        {
            while (true)
            {
                cockpit.action = Agent.ACTION_WALK;
                cockpit.face = Agent.FACE_RIGHT;
                cockpit.direction.x = 1f;

                if (x <= body.position.x)
                {
                    break;
                }

                yield return null;
            }
        }

        cockpit.action = Agent.ACTION_IDLE;
        // Clears the whole direction vector, not only x.
        cockpit.direction = Vector3.zero;
    }

    public Coroutine WalkAndJumpTo(float x)
    {
        // Half the distance in seconds, but at least 3: a 10-unit walk gets 5 s, a 4-unit walk
        // gets 3 s.
        float timeout = Mathf.Max(Mathf.Abs(x - body.position.x) / 2f, 3f);

        return StartCoroutine(StepWalkAndJumpTo(x, timeout));
    }

    public Coroutine WalkAndJumpTo(float x, float timeout)
    {
        return StartCoroutine(StepWalkAndJumpTo(x, timeout));
    }

    /// <summary>
    /// Here the timeout is unused and the walk has no jumps; overrides can use both.
    /// </summary>
    protected virtual IEnumerator StepWalkAndJumpTo(float x, float timeout)
    {
        return StepWalkTo(x);
    }

    public void FaceLeft()
    {
        cockpit.face = Agent.FACE_LEFT;
    }

    public void FaceRight()
    {
        cockpit.face = Agent.FACE_RIGHT;
    }

    /// <summary>
    /// A 0.1 dead zone leaves facing unchanged for a target almost straight above or below.
    /// </summary>
    public void FaceTo(Vector3 position)
    {
        float dir = position.x - body.position.x;
        if (dir < -0.1f)
        {
            FaceLeft();
        }
        else if (dir > 0.1f)
        {
            FaceRight();
        }
    }
    #endregion
}
