/*
 * Works like RoomEntrance but calls World.current.ExitRoom for any collider entering the trigger.
 * Its editor outline also carries a yellow cross.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class RoomExit : MonoBehaviour {
  public Room room;

  void OnTriggerEnter(Collider collider) {
    World.current.ExitRoom(room);
  }

  void OnDrawGizmos() {
    if (room == null) {
      Color color = Color.red;
      color.a = 0.5f;
      Gizmos.color = color;
      Gizmos.DrawCube(transform.position + Vector3.up * transform.localScale.y * 0.5f, transform.localScale);
      return;
    }

    Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.5f);
    Transform trans = transform;
    // Same rect as RoomEntrance: centred on the object's x, bottom edge at its y, sized by its
    // local scale.
    Rect bounds = new Rect(trans.position.x - trans.localScale.x / 2.0f,
                           trans.position.y, trans.localScale.x, trans.localScale.y);

    Vector3 p0 = new Vector3(bounds.xMin, bounds.yMax, 0.0f);
    Vector3 p1 = new Vector3(bounds.xMin, bounds.yMin, 0.0f);
    Vector3 p2 = new Vector3(bounds.xMax, bounds.yMax, 0.0f);
    Vector3 p3 = new Vector3(bounds.xMax, bounds.yMin, 0.0f);
    Gizmos.DrawLine(p0, p1);
    Gizmos.DrawLine(p1, p3);
    Gizmos.DrawLine(p3, p2);
    Gizmos.DrawLine(p2, p0);

    Gizmos.color = Color.yellow;
    // The two diagonals join top-left to bottom-right and bottom-left to top-right, drawn at z -1
    // rather than on the outline's z 0.
    Gizmos.DrawLine(p0 - Vector3.forward, p3 - Vector3.forward);
    Gizmos.DrawLine(p1 - Vector3.forward, p2 - Vector3.forward);
  }

  void OnDrawGizmosSelected() {
    if (room == null) { return; }
    Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.5f);
    Gizmos.DrawCube(transform.position + Vector3.up * transform.localScale.y * 0.5f, transform.localScale);
  }
}
