/*
 * Drives a scripted ending character: it swaps its costume and animation, walks it to x positions,
 * and makes it jump with parabolic velocities computed from the base class's gravity and
 * maxFallSpeed. Walks and jumps are coroutines that move through motor and UpdateGravity each
 * frame. They end when the target x is passed or the body lands, so callers chain them with yield
 * return.
 */
using UnityEngine;
using System.Collections;

public class FargoEndRunner : Runner {

  public Animation clip;
  public CostumeController costume;

  /// <summary>
  /// This render queue is reapplied to each new costume, so a value set earlier survives costume
  /// swaps.
  /// </summary>
  private int mRenderQueue = 3000;

  public void SetCostume(int costumeKey) {
    if (costume != null) {
      if (costume.costumeKey == costumeKey) {
        return;
      } else {
        if (costume.costumeKey == 0 && costumeKey == SoManyMe.Costume.DAVE) {
          // 99% transparent
          return;
        }
        // The old costume goes back to the world before the new one is spawned and parented at the
        // body with a reset local transform.
        World.current.DespawnCostume(costume);
        costume = null;
      }
    }
    CostumeController ctrler = World.current.SpawnCostume(costumeKey, 0, body.position, body.rotation);
    ctrler.body.parent = body;
    ctrler.body.localPosition = Vector3.zero;
    ctrler.body.localScale = Vector3.one;
    ctrler.body.localRotation = Quaternion.identity;
    costume = ctrler;
    clip = costume.clip;
    SetRenderQueue(mRenderQueue);
    clip["idle"].time = Random.value;
    clip.Play("idle");
  }

  protected override void Awake() {
    clip["idle"].time = Random.value;
  }

  public void SetRenderQueue(int queue) {
    mRenderQueue = queue;
    costume.SetRenderQueue(mRenderQueue);
  }

  public IEnumerator StepRandomJump() {
    // Each round waits for a jump of height 1 to land, then pauses 0.5 to 2 seconds.
    while (pilot) {
      yield return Jump(1f);
      yield return new WaitForSeconds(Random.value * 1.5f + 0.5f);
    }
  }

  private float CalculateJumpVelocity(float height) {
    // The result is real only when height and gravity have opposite signs: with gravity -20, a
    // height of 1 gives sqrt(40) ≈ 6.32 upward.
    return Mathf.Sqrt(-2 * height * gravity);
  }

  private float CalculateFallingTime(float uy, float distance) {
    // 自由落體的時間
    float t1 = Mathf.Sqrt(2f * distance / gravity);

    // 如果包含跳躍的速度（向上的）先扣掉落下所需的前半段
    // t2 = (最大落下速度 - 現在的速度) / 重力加速度，以得到滿速時間
    float maxFall = maxFallSpeed;
    // uy and maxFall share the sign of gravity here, so t2 stays positive.
    float t2 = (maxFall - uy) / gravity;

    // 如果沒花到滿速的時間，它就會突然變成時間
    if (t1 <= t2) return t1;

    // 這是物體在上升與加速落下的過程花掉的時間，要包含前半段（還在往上的），t2已經是到滿速的時間了
    float accelDistance = uy * t2 + (maxFall - uy) * t2 / 2f;

    // t3為匀速落下所需的時間。拿掉前半段上升後剩下的距離除以最高速，即可以得知。
    float t3 = (distance - accelDistance) / maxFall;
    // With gravity -20, maxFallSpeed -10, uy 0 and distance -5: t1 = 0.707, t2 = 0.5,
    // accelDistance = -2.5 and t3 = 0.25, so the fall takes 0.75 s.
    return t2 + t3;
  }

  public IEnumerator EndingWalkTo(float x) {
    if (cockpit.face == Agent.FACE_LEFT) {
      // Facing left, a target left of 27 first detours by walking to 28 and jumping to (26, 10).
      // The final walk runs only if the body is still right of the target.
      if (x < 27) {
        yield return StartCoroutine(StepWalkTo(28));
        yield return JumpTo(new Vector3(26, 10, 0));
      }
      if (body.position.x > x) {
        yield return StartCoroutine(StepWalkTo(x));
      }
    } else {
      if (x > 6) {
        yield return StartCoroutine(StepWalkTo(5));
        yield return JumpTo(new Vector3(7, 12, 0));
      }
      if (body.position.x < x) {
        yield return StartCoroutine(StepWalkTo(x));
      }
    }
    yield return StartCoroutine(StepStandWaiting(1));
  }

  protected override IEnumerator StepWalkTo(float x) {
    clip.CrossFade("walk");
    // Each leg ends once the body reaches or passes x. If x already equals the position, neither
    // branch runs and only the idle reset below happens.
    if (x < body.position.x) {
      cockpit.action = Agent.ACTION_WALK;
      cockpit.face = Agent.FACE_LEFT;
      cockpit.direction.x = -1;
      body.localScale = new Vector3(-1, 1, 1);
      while (true) {
        if (x >= body.position.x) {
          break;
        }
        float dt = Time.deltaTime;
        motor.Move(cockpit.direction, runSpeed * dt);
        UpdateGravity(dt);
        yield return null;
      }
    } else if (x > body.position.x) {
      cockpit.action = Agent.ACTION_WALK;
      cockpit.face = Agent.FACE_RIGHT;
      cockpit.direction.x = 1;
      body.localScale = new Vector3(1, 1, 1);
      while (true) {
        if (x <= body.position.x) {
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

  private IEnumerator StepStandWaiting(float sec) {
    float t = sec;
    while (true) {
      float dt = Time.deltaTime;
      t -= dt;
      UpdateGravity(dt);
      if(t <= 0) break;
      yield return null;
    }
  }

  public Coroutine Jump(float height) {
    return StartCoroutine(StepJump(height));
  }

  private IEnumerator StepJump(float height) {
    // The jump starts with the computed upward velocity and ends on the first frame the motor
    // reports ground below, zeroing velocity.
    velocity = new Vector3(0, CalculateJumpVelocity(height));
    while (true) {
      float dt = Time.deltaTime;
      UpdateGravity(dt);
      if (motor.CollidedBottom) {
        velocity = Vector3.zero;
        break;
      }
      yield return null;
    }
  }

  public Coroutine JumpTo(Vector3 point) {
    return StartCoroutine(StepJumpTo(point));
  }

  private IEnumerator StepJumpTo(Vector3 point) {
    Vector3 d = point - body.position;
    d.z = 0;
    
    float dy = d.y;
    float dx = d.x;
    // In order to let the agent be easy to jump on top of stones, there is a minimum jumping height.
    float sUp = Mathf.Max(dy, 1.5f);

    // Calculate the parameters of parabolic curve by jump highness.
    // 因為物體受重力影響，它又會一直加速。所以一開始要給一個很大的向上速度，
    // 利用自由落體來算出需要的初速值
    float vUp = CalculateJumpVelocity(sUp);

    // 推算上升到最高點的時間
    float tUp = - vUp / gravity;
    // When we supposed to go 0 and the destination point is 20. If the jumping position is 10,
    // then there is the necessity to compute the distance from there to 0, which it will be 10.
    // Or else, the distance will keep on 0, and the data will be totally wrong.
    float sDown = sUp - dy;
    if (sDown < 0) sDown = 0;
    // The drop from the apex is passed as a negative distance, so 2·distance/gravity stays
    // positive with negative gravity. When dy exceeds 1.5 the drop is 0 and the arc is timed to
    // its apex only.
    float tDown = CalculateFallingTime(0f, -sDown);

    float t = tUp + tDown;
    // Horizontal speed is spread over the whole arc time, so x arrives as the body lands. The loop
    // still stops on ground contact rather than at the point.
    float vRight = dx / t;

    velocity = new Vector3(vRight, vUp, 0);

    while (true) {
      float dt = Time.deltaTime;
      Move(Vector3.right, velocity.x * dt);
      UpdateGravity(dt);
      if (motor.CollidedBottom) {
        velocity = Vector3.zero;
        break;
      }
      yield return null;
    }
  }
}
