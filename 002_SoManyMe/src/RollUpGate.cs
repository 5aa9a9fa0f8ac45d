/*
 * Plays the gate's open animation forward or backward to follow a Device's value. On each change
 * it plays an open or close sound, except during a level reset or in the first 0.2 seconds after
 * Awake.
 */
using UnityEngine;

public class RollUpGate : MonoBehaviour {
  public Animation clip;
  AnimationState mOpenClip;
  public Device device;
  public GameObject gate;
  public SFXSet sound;
  public SFX openSound;
  public SFX closeSound;
  float mOpenTime;
  float mAwakeTime = -10.0f;

  void Awake() {
    ReloadClip();
    mAwakeTime = Time.time + 0.2f;
    device.OnDeviceValueChanged = OnDeviceValueChanged;
    mOpenTime = 1.0f / device.chargeSpeed;
  }

  void ReloadClip() {
    mOpenClip = clip["open"];
    mOpenClip.wrapMode = WrapMode.ClampForever;
    mOpenClip.layer = 0;
    clip.Stop();
    mOpenClip.enabled = true;
    mOpenClip.weight = 1.0f;
    // A clamped clip at time 0 with negative speed holds the closed pose until the device first
    // charges.
    mOpenClip.speed = -1.0f;
  }

  public bool IsOpened() {
    return device.value >= 1.0f;
  }

  void OnDeviceValueChanged(float value) {
    // ClampForever lets normalizedTime run past 0 or 1; clamping first makes a reversal start
    // moving at once.
    mOpenClip.normalizedTime = Mathf.Clamp01(mOpenClip.normalizedTime);

    if (value >= 1.0f) {
      mOpenClip.speed = device.chargeSpeed;
    } else {
      mOpenClip.speed = -device.chargeSpeed;
    }

    if (World.current.isResettingLevel) {
      SMMTools.SetActive(gate, device.value < 1.0f);
      return;
    } else if (!SMMTools.GetActive(gate)) {
      SMMTools.SetActive(gate, true);
    }

    if (mAwakeTime < Time.time) {
      if (value >= 1.0f) {
        sound.Play(openSound);
      } else {
        sound.Play(closeSound);
      }
    }
  }
}
