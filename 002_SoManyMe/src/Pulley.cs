using UnityEngine;
using System.Collections;

public class Pulley : MonoBehaviour, IResettable {

  public bool resettable = false;

  public PulleyPlatform left;
  public PulleyPlatform right;
  public float speed;
  public float delay = 0.3f;
  [HideInInspector] public float value;

  float mInitialValue = 0.0f;
  float mTurnOffTime = -10.0f;
  float mChargeSpeed = 0.0f;
  float mLastValue = 0.0f;

  public SFX movingSound;

  bool mCountingDown;
  int mSign;

  void Awake() {
    mInitialValue = value;
    if (resettable) {
      World.current.AddResettable(this);
    }
    mChargeSpeed = speed / (left.a.position - left.b.position).magnitude;
    ReloadPlatformPositions();
  }

  public void ReloadPlatformPositions() {
    mLastValue = value;
    left.ReloadPosition();
    if (right != null) {
      right.ReloadPosition();
    }
  }

  public void Report(int sign) {
    mTurnOffTime = Time.time + delay;
    mSign = sign;

    if (!mCountingDown) {
      mCountingDown = true;
      StartCoroutine(CountDown());
    }
  }

  IEnumerator CountDown() {
    mCountingDown = true;
    while (true) {
      if (mTurnOffTime < Time.time) { break; }
      float dt = Time.deltaTime;
      value = Mathf.Clamp01(value + mSign * dt * mChargeSpeed);
      if (mLastValue != value) {
        left.clip.Blend("loaded_down", mSign == left.sign ? 1 : 0);
        if (right != null) {
          right.clip.Blend("loaded_down", mSign == right.sign ? 1 : 0);
        }
        mLastValue = value;
        left.sound.Play(movingSound);
        if (right != null) {
          right.sound.Play(movingSound);
        }
        ReloadPlatformPositions();
      } else {
        left.clip.Blend("loaded_down", 0.0f);
        if (right != null) {
          right.clip.Blend("loaded_down", 0.0f);
        }
      }
      yield return null;
    }
    left.sound.Stop(movingSound);
    if (right != null) {
      right.sound.Stop(movingSound);
    }
    left.clip.Blend("loaded_down", 0.0f);
    if (right != null) {
      right.clip.Blend("loaded_down", 0.0f);
    }
    mCountingDown = false;
  }

  public void OnResetLevel() {
    StopAllCoroutines();
    mCountingDown = false;
    value = mInitialValue;
    ReloadPlatformPositions();
    left.clip.Blend("loaded_down", 0.0f);
    if (right != null) {
      right.clip.Blend("loaded_down", 0.0f);
    }
  }

#if UNITY_EDITOR
  public void OnDrawGizmos() {
    if (left == null) { return; }
    if (right == null) { return; }
    Gizmos.color = Color.white;

    Vector3 ap, bp;
    ap = left.a.position;
    bp = right.b.position;
    float nodeSize = 0.5f;

    Vector3 pivot = transform.position;
    Vector3 source;

    source = pivot - ap;
    float angleA = Mathf.Atan2(nodeSize, source.magnitude);
    Vector3 na = Quaternion.Euler(0.0f, 0.0f, angleA * Mathf.Rad2Deg) * source + ap;

    source = pivot - bp;
    float angleB = Mathf.Atan2(nodeSize, source.magnitude);
    Vector3 nb = Quaternion.Euler(0.0f, 0.0f, -angleB * Mathf.Rad2Deg) * source + bp;

    Gizmos.DrawLine(na, ap);
    Gizmos.DrawLine(nb, bp);
    Gizmos.DrawWireSphere(pivot, nodeSize);

  }
#endif

}
