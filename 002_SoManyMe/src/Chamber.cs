/*
 * Holds a world-space rectangle that Camcorder's chamber loop uses to switch this GameObject on
 * while the rectangle overlaps the camera view. Gizmos draw the rectangle at a z offset of -2,
 * faint normally and filled when selected.
 */
using UnityEngine;

public class Chamber : MonoBehaviour
{
    public Rect bounds;

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1f, 0.6f, 0f, 0.2f);

        // SET
        Gizmos.DrawWireCube(new Vector3(bounds.center.x, bounds.center.y) - 2f * Vector3.forward, new Vector3(bounds.width, bounds.height));
    }


    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.6f, 0f);

        // SET
        Gizmos.DrawWireCube(new Vector3(bounds.center.x, bounds.center.y) - 2f * Vector3.forward, new Vector3(bounds.width, bounds.height));
        Gizmos.color = new Color(1f, 0.6f, 0f, 0.3f);
        Gizmos.DrawCube(new Vector3(bounds.center.x, bounds.center.y) - 2f * Vector3.forward, new Vector3(bounds.width, bounds.height));
    }
}
