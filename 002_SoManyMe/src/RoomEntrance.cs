/*
 * Any collider entering this trigger calls World.current.EnterRoom with the assigned room, with no
 * filter on what entered. In the editor an unassigned room shows a red box; otherwise the trigger
 * area is outlined in blue.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class RoomEntrance : MonoBehaviour {
  public Room room;

  void OnTriggerEnter(Collider collider) {
    World.current.EnterRoom(room);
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
    // The rect is centred on x and rises from the object's y: position (4, 1) with scale (2, 3)
    // gives x 3 to 5 and y 1 to 4, the same area as the cube drawn when selected.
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
  }

  void OnDrawGizmosSelected() {
    if (room == null) { return; }
    Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.5f);
    Gizmos.DrawCube(transform.position + Vector3.up * transform.localScale.y * 0.5f, transform.localScale);
  }
}
