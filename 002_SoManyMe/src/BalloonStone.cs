/*
 * A stone that floats upward and can carry a rider. Each Update adds upward speed capped at
 * maxFlySpeed, picks the rider again, moves up, slides sideways when the motor reports a slip and
 * then applies smoothed wind. Move drives the balloon's motor. With a rider it first trial-moves
 * the rider's motor, puts the rider back, and moves the balloon by the distance the rider really
 * covered, so a blocked rider also holds the balloon back. Move sets the collision and slip flags
 * that Update reads afterwards, and OnRegister and OnUnregister clear the motion state.
 */
using UnityEngine;

public class BalloonStone : Stone {
  public override int family { get { return Family.BALLOON_STONE; } }

  public Vector3 velocity;

  public float slipSpeed = 1.5f;
  public float flySpeed = 1.5f;

  public float gravity = 1f;
  public float maxFlySpeed = 4f;

  public BalloonMotor motor;
  public BalloonMotor passengerMotor;

  private bool mHitStormyCloud;

  /// <summary>
  /// Starts in the past so the first ninja check is not held back by the cooldown.
  /// </summary>
  private float mNinjaTimer = -10;

  /// <summary>
  /// Zero means no rider; otherwise it is the Family value of the agent being carried.
  /// </summary>
  internal int passengerFamily;

  public override void Awake () {
    base.Awake();
    velocity = Vector3.zero;
  }

  public override void OnRegister () {
    base.OnRegister();
    velocity = Vector3.zero;
    passengerFamily = 0;
    mHitStormyCloud = false;
  }

  public void OnHitStormyCloud (StormyCloud sender) {
    // Guards against repeat hits, so the sound and bomb effect play once until OnRegister clears
    // the flag.
    if (mHitStormyCloud) {
      return;
    }

    mHitStormyCloud = true;
    sound.Play(destroyedSound);
    World.current.SpawnAgent(Family.FX_BALLOON_BOMB, body.position, Quaternion.identity);
  }

  public void ReloadPassenger () {
    int newRider = 0;

    // default passenger is player
    Agent player = World.current.player;
    // The player counts as the rider only inside a box above the balloon's position: x offset in
    // [-1, 1] and y offset in [0, 2]. For example, offset (0.5, 1.5) qualifies, while (1.2, 1) or
    // (0, -0.1) does not.
    if (player != null) {
      Vector3 playerPos = player.body.position;

      Vector3 diffLength = playerPos - body.position;
      float riderHeight = 2f;
      if (-1f <= diffLength.x && diffLength.x <= 1 && 0 <= diffLength.y && diffLength.y <= riderHeight) {
        newRider = player.family;
      }
    }

    // if fargo's magnet => add fargo as a passenger
    if (newRider == 0 && World.current.fargo != null && World.current.fargo.Magnet == magnet) {
      newRider = player.family;
    }

    // The rider motor is switched on or off and resized only when the rider changes, not on every
    // frame.
    if (passengerFamily != newRider) {
      passengerFamily = newRider;
      if (passengerFamily == 0) {
        SMMTools.SetActive(passengerMotor.gameObject, false);
        return;
      }
      else {
        SMMTools.SetActive(passengerMotor.gameObject, true);
        switch (passengerFamily) {
          case Family.FARGO : {
            passengerMotor.height = 0f;
            passengerMotor.radius = 0.6f;
            break;
          }
        }
      }
    }
    // Runs every frame, so the rider collider stays a fixed distance out from the balloon,
    // motor.radius plus 0.5, along the line toward the player.
    switch (passengerFamily) {
      case Family.FARGO : {
        Vector3 fromPos = body.position;
        Vector3 toPos = player.origin;
        Vector3 normDiff = (toPos - fromPos).normalized;
        passengerMotor.body.position = fromPos + normDiff * (motor.radius + 0.5f);
        CheckFlyingNinja(normDiff);
        break;
      }
    }
  }

  private void CheckFlyingNinja (Vector3 direction) {
    // Goes on only when the player lies clearly below the balloon, that is, when the normalized
    // direction points at least half downward.
    if (direction.y > -0.5f) {
      return;
    }

    if ((Time.time <= mNinjaTimer)) {
      return;
    }

    if ((World.current.fargo == null)) {
      return;
    }

    if ((World.current.fargo.costume == null)) {
      return;
    }
    int costume = World.current.fargo.costume.costumeKey;
    if (costume != SoManyMe.Costume.NINJA) {
      return;
    }

    // Sets a 30-second cooldown before the next check, and saves the profile only when the report
    // returns true.
    mNinjaTimer = Time.time + 30;
    if (SoManyMe.Preference.profile.ReportAchievement(SoManyMe.Achievement.FLYING_NINJA)) {
      SoManyMe.Preference.profile.Commit();
    }
  }

  private bool mCollidedTop;
  private bool mSlipLeft;
  private bool mSlipRight;
  public void Update () {
    float dt = Time.deltaTime;

    // Positive gravity pushes velocity upward, so the balloon speeds up as it rises until it
    // reaches maxFlySpeed.
    velocity.y += gravity * dt;
    if (velocity.y > maxFlySpeed) {
      velocity.y = maxFlySpeed;
    }

    ReloadPassenger();
    Move(Vector3.up, (flySpeed + velocity.y) * dt);

    // The flags come from the upward Move just above, so rising speed is lost only when that move
    // hits something overhead.
    if (mCollidedTop) {
      velocity.y = 0;
    }

    if (mSlipRight) {
      Move(Vector3.left, slipSpeed * dt);
    }
    else if (mSlipLeft) {
      Move(Vector3.right, slipSpeed * dt);
    }

    UpdateWind(dt);
  }

  public void Move (Vector3 direction, float distance) {
    // The flags are reset on each call, so they only describe the most recent move, wind moves
    // included.
    mCollidedTop = false;
    mSlipLeft = false;
    mSlipRight = false;

    if (passengerFamily != 0) {
      // The balloon's own collider is turned off during the move, so neither motor collides with
      // it.
      bodyCollider.enabled = false;
      Vector3 backupLocalPosition = passengerMotor.body.localPosition;
      Vector3 backupPosition = passengerMotor.body.position;

      // Ask ppassenger to move to prefered place
      passengerMotor.Move(direction, distance);
      Vector3 afterPosition = passengerMotor.body.position;

      // calculate diff from move => use it to move me
      Vector3 diff = afterPosition - backupPosition;

      // Restore passenger position, so that holding and me moving are done simultanously
      passengerMotor.body.localPosition = backupLocalPosition;

      // If the rider met nothing, the balloon takes the full requested move; otherwise it follows
      // the rider's real displacement. For example, a request of 0.5 where the rider stops after
      // 0.3 moves the balloon 0.3 along that displacement.
      if (passengerMotor.CollisionFlag == 0) {
        motor.Move(direction, distance);
      }
      else {
        float diffLength = diff.magnitude;
        if (diffLength > 0f) {
          motor.Move(diff.normalized, diffLength);
        }
        else {
          // A zero-length move still runs, so the motor's collision flags are updated.
          motor.Move(direction, 0);
        }
      }

      mCollidedTop = motor.CollidedTop || passengerMotor.CollidedTop;
      mSlipLeft = motor.SlipLeft || passengerMotor.SlipLeft;
      mSlipRight = motor.SlipRight || passengerMotor.SlipRight;

      bodyCollider.enabled = true;
    }
    else {
      bodyCollider.enabled = false;
      motor.Move(direction, distance);
      bodyCollider.enabled = true;
      mCollidedTop = motor.CollidedTop;
      mSlipLeft = motor.SlipLeft;
      mSlipRight = motor.SlipRight;
    }
  }

  // Wind Action
  private float mWindSpeed;
  private float mWindLerpSpeed;
  private Vector3 mWindDirection;
  private float mWindTimer = -10;

  public float windFactor = 1f;
  public float windSmoothness = 2f;

  public override void OnWind (Vector3 direction, float speed) {
    // The direction is always right; the sign of direction.x, carried in the speed, decides left
    // or right.
    mWindDirection = Vector3.right;
    mWindSpeed = (direction.x * speed) * windFactor;
    if (mWindSpeed != 0) {
      // Wind counts as blowing for 0.2 seconds after each call, so it has to be sent again and
      // again to keep going.
      mWindTimer = Time.time + 0.2f;
    }
  }

  private void UpdateWind (float dt) {
    float actualWindSpeed = 0f;
    if (Time.time < mWindTimer) {
      actualWindSpeed = mWindSpeed;
    }
    // Eases the current speed toward the target. With smoothness 2 and dt 0.02 it closes 4% of the
    // gap each frame, and it snaps to zero within ±0.1 once the wind has stopped.
    mWindLerpSpeed = Mathf.Lerp(mWindLerpSpeed, actualWindSpeed, windSmoothness * dt);
    if (actualWindSpeed == 0f && -0.1f <= mWindLerpSpeed && mWindLerpSpeed <= 0.1f) {
      mWindLerpSpeed = 0f;
    }
    if (mWindLerpSpeed != 0f) {
      Move(mWindDirection, mWindLerpSpeed * dt);
    }
  }

  public override void DisableCollider (float sec) {
    if (World.current.player != null) {
      // With a player present, the collider is switched off only while the player is below the
      // balloon.
      if ((World.current.player.body.position.y < body.position.y)) {
        base.DisableCollider(sec);
      }
    }
    else {
      base.DisableCollider(sec);
    }
  }

  public override void OnUnregister () {
    mWindTimer = -10;
    mWindSpeed = 0;
    mWindLerpSpeed = 0;
    velocity = Vector3.zero;
    base.OnUnregister();
  }
}
