/*
 * A round area of the given radius around the moon, with two Moonlight layers. On register it
 * joins the world's moon list, plays the ring animations and grows both light radii from zero to
 * full over 0.3 seconds. In LateUpdate, while the moon is on screen, it finds the colliders inside
 * the sphere and compares the squared distances to their bounds corners with cached values.
 * mNeedUpdateMesh is the shared dirty flag, and the lights are redrawn through Shine only when it
 * has been set.
 */
using UnityEngine;
using System.Collections;

public class BigMoon : Agent {
  public override int family { get { return Family.BIG_MOON; } }

  public Animation ringClip;
  private Transform mRingBody;
  public float radius = 8f;
  private float mSquaredRadius;
  public Moonlight backLight;
  public Moonlight foreLight;

  private int mPreviousTotalObjects;
  private Collider[] mStoreObjects;
  private float[] mDistanceMin;
  private float[] mDistanceMax;
  private bool mNeedUpdateMesh;

  public void ReloadData () {
    // Call again after changing radius so that IsInRadius uses the matching squared value.
    mSquaredRadius = radius * radius;
    mNeedUpdateMesh = true;
  }

  public bool IsInRadius (Vector3 point) {
    return (point - body.position).sqrMagnitude <= mSquaredRadius;
  }

  private void Awake () {
    ReloadData();
    backLight.SetScale(radius);
    foreLight.SetScale(radius);
    mDistanceMax = new float[1024];
    mDistanceMin = new float[1024];
    mRingBody = ringClip.transform;
    // The pulsing clip loops, and the expand and reduce clips play once.
    ringClip["Moon_ring_pulsing"].layer = 0;
    ringClip["Moon_ring_pulsing"].wrapMode = WrapMode.Loop;
    ringClip["Moon_ring_small_expand"].layer = 0;
    ringClip["Moon_ring_small_expand"].wrapMode = WrapMode.Once;
    ringClip["Moon_ring_small_reduce"].layer = 0;
    ringClip["Moon_ring_small_reduce"].wrapMode = WrapMode.Once;
    World.current.AddAgent(this);
  }

  public override void OnRegister () {
    base.OnRegister();

    World.current.AddBigMoon(this);
    ringClip.Stop();
    mRingBody.localScale = Vector3.zero;
    // The ring starts at scale zero, expands once, then goes on into the looping pulse.
    ringClip.CrossFade("Moon_ring_small_expand");
    ringClip.CrossFadeQueued("Moon_ring_pulsing");

    // Stops any ScaleOut still running from an earlier registration, so only one grows the lights.
    StopAllCoroutines();
    StartCoroutine(ScaleOut());

    mNeedUpdateMesh = true;
  }

  public override void OnUnregister () {
    World.current.RemoveBigMoon(this);
    base.OnUnregister();
  }

  private IEnumerator ScaleOut () {
    float timer = 0;
    while (true) {
      float dt = Time.deltaTime;
      timer += dt;
      // Reaches full size after 0.3 seconds; for example, at 0.15 seconds both lights are at half
      // the radius.
      float progress = Mathf.Clamp01(timer / 0.3f);
      backLight.radius = progress * radius;
      foreLight.radius = progress * radius;
      mNeedUpdateMesh = true;

      if (progress >= 1f) {
        break;
      }
      yield return null;
    }
  }

  private void LateUpdate () {
    if (!World.camera.IsPointVisible(body.position, radius)) {
      return;
    }
    mStoreObjects = Physics.OverlapSphere(body.position, radius, foreLight.collisionMask);
    int nearbyObjectsLength = mStoreObjects.Length;
    // A change in the number of nearby colliders always means the lights must be rebuilt.
    if (mPreviousTotalObjects != nearbyObjectsLength) {
      mPreviousTotalObjects = nearbyObjectsLength;
      mNeedUpdateMesh = true;
    }

    float sqrDistance;
    Vector3 bodyPosition = body.position;
    for (int i = 0; i < nearbyObjectsLength; ++i) {
      Collider collider = mStoreObjects[i];
      Bounds bounds = collider.bounds;

      // Caches are indexed by overlap order, and any change in a corner's squared distance marks
      // the lights dirty.
      sqrDistance = (bodyPosition - bounds.min).sqrMagnitude;
      if (mDistanceMin[i] != sqrDistance) {
        mDistanceMin[i] = sqrDistance;
        mNeedUpdateMesh = true;
      }

      sqrDistance = (bodyPosition - bounds.max).sqrMagnitude;
      if (mDistanceMax[i] != sqrDistance) {
        mDistanceMax[i] = sqrDistance;
        mNeedUpdateMesh = true;
      }
    }

    if (mNeedUpdateMesh) {
      backLight.Shine();
      foreLight.Shine();
      mNeedUpdateMesh = false;
    }
  }
}
