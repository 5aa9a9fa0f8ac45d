/*
 * Holds a world-space rect and room flags. In the editor it outlines bounds at z -2, and when
 * selected adds a translucent filled box with an outline at z +2.
 */
using UnityEngine;

public class Room : MonoBehaviour {
  public bool fullWidth;
  public bool fullHeight;
  public bool lockX;
  public bool lockY;

  public Rect bounds;

  void OnDrawGizmos() {
    Gizmos.color = Color.blue;
    Gizmos.DrawWireCube(new Vector3(bounds.center.x, bounds.center.y) - 2.0f * Vector3.forward,
                        new Vector3(bounds.width, bounds.height));
  }

  void OnDrawGizmosSelected() {
    Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.2f);
    Gizmos.DrawCube(new Vector3(bounds.center.x, bounds.center.y) + 2.0f * Vector3.forward,
                    new Vector3(bounds.width, bounds.height));

    Gizmos.color = Color.blue;
    Gizmos.DrawWireCube(new Vector3(bounds.center.x, bounds.center.y) + 2.0f * Vector3.forward,
                        new Vector3(bounds.width, bounds.height));
  }
}
