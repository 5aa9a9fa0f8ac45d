/*
 * Marks one waypoint span for the final battle, drawing it in the editor as a red line from -width
 * to +width around body, with short ticks at both ends.
 */
using UnityEngine;

public class DuffonFinalBattlePoint : MonoBehaviour
{
    public Transform body;

    public float width;

    void OnDrawGizmos()
    {
        if(body == null) return;

        Gizmos.color = Color.red;

        Vector3 left = body.position - Vector3.right * width;
        Vector3 right = body.position + Vector3.right * width;

        Gizmos.DrawLine(left, right);
        Gizmos.DrawLine(left - Vector3.up * 0.1f, left + Vector3.up * 0.1f);
        Gizmos.DrawLine(right - Vector3.up * 0.1f, right + Vector3.up * 0.1f);
    }
}
