using UnityEngine;

public class Spike : MonoBehaviour {
  public Transform body;

  Agent mLastAgent;
  Collider mLastCollider;

  void OnCollisionEnter(Collision collision) {
    Collider coll = collision.collider;
    if (mLastCollider != coll) {
      mLastCollider = coll;
      mLastAgent = null;

      // check layer
      GameObject go = collision.gameObject;
      int layer = go.layer;
      if (layer == 10 || layer == 12 || layer == 9) {
        mLastAgent = go.GetComponent<Agent>();
      }
    }

    if (mLastAgent != null) {
      mLastAgent.OnHitSpike(body, collision);
    }
  }

#if UNITY_EDITOR
  void OnDrawGizmos() {
    Gizmos.DrawIcon(transform.position, "pirate");

    float xSize = transform.lossyScale.x;
    float ySize = transform.lossyScale.y;

    if (xSize <= 0.0f || ySize <= 0.0f) {
      return;
    }

    float minX = transform.position.x - xSize * 0.5f;
    float maxX = minX + xSize;
    float minY = transform.position.y - ySize * 0.5f;
    float maxY = minY + ySize;

    Vector3 posA = new Vector3(minX, minY, transform.position.z);
    Vector3 posB = posA;
    float width = 0.5f;

    Gizmos.color = Color.yellow;
    if (xSize >= ySize) {

      while (posA.x <= maxX) {
        posA.x = Mathf.Clamp(posA.x, minX, maxX);
        Gizmos.DrawLine(posB, posA);
        posB = posA;
        posA.y = minY + maxY - posA.y;
        posA.x += width;
      }
      posA.x = maxX;
      posA.y = minY;
    } else {

      while (posA.y <= maxY) {
        posA.y = Mathf.Clamp(posA.y, minY, maxY);
        Gizmos.DrawLine(posB, posA);
        posB = posA;
        posA.x = minX + maxX - posA.x;
        posA.y += width;
      }
      posA.x = maxX;
      posA.y = maxY;
    }
    Gizmos.DrawLine(posB, posA);


  }
#endif

}
