/*
 * Registers itself with Camcorder.current on Awake, so a Camcorder must already be awake. When
 * several sets exist, its bounds decide whether it and its chambers array are active, and gizmos
 * outline those bounds.
 */
using UnityEngine;

public class ChamberSet : MonoBehaviour
{
    public Rect bounds;
    public Chamber[] chambers;

    void Awake()
    {
        Camcorder.current.AddChamberSet(this);
    }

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
    }
}
