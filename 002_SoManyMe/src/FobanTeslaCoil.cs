/*
 * Aims a rotator at the foban and emits shock particles while the coil is activated and its device
 * value is 0 or below. Activate starts one StepRun loop, guarded by mIsRunning. The loop handles
 * sounds, aiming and emission each frame and ends itself after a second without activation,
 * clearing the guard so the next Activate restarts it. StopAllActions kills the loop at once and
 * so clears the guard itself.
 */
using UnityEngine;
using System.Collections;

public class FobanTeslaCoil : MonoBehaviour {

  public Device device;
  public Transform body;
  public Transform rotator;
  public ParticleSystem shockParticle;
  public SFXSet sound;
  public SFX shootSound, turnOnSound, turnOffSound;
  private bool mIsRunning;
  private bool mIsEmitting;
  public bool mIsActivated;


  public float springness = 5;

  void Awake() {
    device.OnDeviceValueChanged += OnDeviceValueChanged;
  }

  // ================================================================================
  // Public
  // ================================================================================

  public void StopAllActions() {
    mIsRunning = false;
    mIsEmitting = false;
    StopAllCoroutines();
    shockParticle.Stop();
    shockParticle.Clear();
    rotator.localRotation = Quaternion.identity;
  }

  // ================================================================================
  // Private
  // ================================================================================

  private Quaternion FromRightToRotation(Vector3 b) {
    // Gives the vector's angle from +x as a z rotation: (0, 1) gives 90 degrees.
    float angle = Mathf.Atan2(b.y, b.x);
    return Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
  }

  public bool IsEmitting() {
    return mIsEmitting;
  }
  public void EmitShockParticle(bool value) {
    // Acts only on a change, so calling this every frame neither restarts the particles nor
    // replays the shoot sound.
    if (mIsEmitting == value) return;
    mIsEmitting = value;

    if (mIsEmitting) {
      shockParticle.Play();
      sound.Play(shootSound);
    } else {
      shockParticle.Stop();
    }
  }

  void OnDeviceValueChanged(float value) {
    if (value <= 0) return;
  }

  public void Activate() {
    mIsActivated = true;

    if (!mIsRunning) {
      mIsRunning = true;
      StartCoroutine(StepRun());
    }
  }

  public void Deactivate() {
    mIsActivated = false;
  }

  public bool IsFiring() {
    return mIsActivated && device.value <= 0;
  }

  IEnumerator StepRun() {
    float timeout = 0;
    mIsRunning = true;
    // Seeded from the current state, so a coil that is already firing when the loop starts plays
    // no turn-on sound.
    bool playingShootingSound = mIsActivated && device.value <= 0f;
    Quaternion expect;
    while (true) {
      float dt = Time.deltaTime;

      if (mIsActivated && device.value <= 0) {
        if (!playingShootingSound) {
          sound.Play(turnOnSound);
          sound.Stop(turnOffSound);
          playingShootingSound = true;
        }

        if (World.current.foban != null) {
          expect = FromRightToRotation(World.current.foban.origin - body.position);
          rotator.rotation = Quaternion.Lerp(rotator.rotation, expect, springness * dt);
          // Particles flow only once the rotator is within 5 degrees of the aim.
          EmitShockParticle(Mathf.Abs(Quaternion.Angle(rotator.rotation, expect)) <= 5f);
        } else {
          expect = body.rotation;
          rotator.rotation = Quaternion.Lerp(rotator.rotation, expect, springness * dt);
          EmitShockParticle(false);
        }
      } else {
        if (playingShootingSound) {
          sound.Play(turnOffSound);
          sound.Stop(turnOnSound);
          playingShootingSound = false;
        }

        expect = body.rotation;
        rotator.rotation = Quaternion.Lerp(rotator.rotation, expect, springness * dt);
        EmitShockParticle(false);
      }

      if (mIsActivated) {
        // Any activated frame resets the countdown; one second of uninterrupted deactivation ends
        // the loop.
        timeout = 0;
      } else {
        timeout += dt;
        if (timeout >= 1f) {
          break;
        }
      }

      yield return null;
    }
    mIsRunning = false;
  }
}
