/*
 * Stays active for a time window set by SetEnabled and then deactivates itself. While active,
 * hitting or overlapping an object on a block layer that has a Stone notifies both that stone and
 * World.current.CallbackStone.
 */
using UnityEngine;

public class StoneBreaker : MonoBehaviour {
  Stone mLastStone;
  Collider mLastCollider;

  bool mIsRunning = false;
  float mTimer = -10.0f;

  public void SetEnabled(float sec) {
    // A later call moves the deadline: SetEnabled(2) at time 10 then SetEnabled(1) at 11.5 ends at
    // 12.5, since StepRun rechecks after each wait.
    mTimer = Time.time + sec;
    if (!mIsRunning) {
      // The object is activated before StartCoroutine, as Unity cannot start a coroutine on an
      // inactive object.
      SMMTools.SetActive(gameObject, true);
      StartCoroutine(StepRun());
    }
  }

  System.Collections.IEnumerator StepRun() {
    mIsRunning = true;
    for (;;) {
      float leftover = mTimer - Time.time;
      if (leftover <= 0.0f) { break; }
      yield return new WaitForSeconds(leftover);
    }
    mIsRunning = false;
    SMMTools.SetActive(gameObject, false);
  }

  void OnCollisionEnter(Collision collision) {
    Collider coll = collision.collider;
    if (mLastCollider != coll) {
      mLastCollider = coll;
      mLastStone = null;

      GameObject go = collision.gameObject;

      int layer = go.layer;
      if (layer == World.BLOCK_LAYER || layer == World.BLOCK_HITAREA_LAYER) {
        mLastStone = go.GetComponent<Stone>();
      }
    }

    if (mLastStone != null) {
      mLastStone.OnHitStoneBreaker(this);
      World.current.CallbackStone(mLastStone);
    }
  }

  void OnTriggerEnter(Collider collider) {
    if (mLastCollider != collider) {
      mLastCollider = collider;
      mLastStone = null;

      GameObject go = collider.gameObject;

      int layer = go.layer;
      if (layer == World.BLOCK_LAYER || layer == World.BLOCK_HITAREA_LAYER) {
        mLastStone = go.GetComponent<Stone>();
      }
    }

    if (mLastStone != null) {
      World.current.CallbackStone(mLastStone);
      mLastStone.OnHitStoneBreaker(this);
    }
  }

}
