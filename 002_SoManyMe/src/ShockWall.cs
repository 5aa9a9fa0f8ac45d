/*
 * Shocks agents touching this trigger by playing the shock sound and calling OnHitShockWall with
 * body. The Agent lookup is cached until a different collider enters.
 */
using UnityEngine;

public class ShockWall : MonoBehaviour {
  public SFX shockSound;
  public SFXSet sound;

  public Transform body;

  Collider mLastCollider;
  Agent mLastAgent;

  void OnTriggerEnter(Collider collider) {
    if (mLastCollider != collider) {
      mLastCollider = collider;
      mLastAgent = mLastCollider.gameObject.GetComponent<Agent>();
    }

    if (mLastAgent != null) {
      sound.Play(shockSound);
      mLastAgent.OnHitShockWall(body);
    }
  }
}
