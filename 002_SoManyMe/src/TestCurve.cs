/*
 * Draws an editor gizmo curve on the XY plane from a to b, shaped by curveA and curveB, and draws
 * the two handle lines while the object is selected. Both gizmo methods draw nothing while any of
 * the four transforms is unassigned, and both set every point's z to 0 first.
 */
using UnityEngine;

public class TestCurve : MonoBehaviour
{
    public Transform a;
    public Transform b;
    public Transform curveA;
    public Transform curveB;

    void OnDrawGizmos()
    {
        if (a == null)
            return;
        if (b == null)
            return;
        if (curveA == null)
            return;
        if (curveB == null)
            return;

        var pointA = a.position;
        var pointB = b.position;
        var pointCurveA = curveA.position;
        var pointCurveB = curveB.position;

        pointA.z = 0.0f;
        pointB.z = 0.0f;
        pointCurveA.z = 0.0f;
        pointCurveB.z = 0.0f;

        Gizmos.color = Color.white;

        // A step of 0.01 gives about 100 segments from t = 0 to t = 1.
        float step = 10.0f / 1000.0f;

        Vector3 lastPoint = pointA;

        // Traced ends: at t = 0, v1 and v3 both equal pointA, so point is pointA; at t = 1, v1 and
        // v3 both equal pointB, so point is pointB.
        for (float t = 0.0f; t <= 1.0f; t += step)
        {
        	// p0 = pointA
        	// p1 = pointB
        	var v0 = Vector3.Lerp(pointCurveA, pointB, t);
        	var v1 = Vector3.Lerp(pointA, v0, t);
        	var v2 = Vector3.Lerp(pointCurveB, pointA, 1.0f - t);
        	var v3 = Vector3.Lerp(pointB, v2, 1.0f - t);
        	var point = Vector3.Lerp(v1, v3, t);

        	Gizmos.DrawLine(lastPoint, point);
            lastPoint = point;
        }

        // Adding step in floats can end the loop just short of t = 1, so this segment makes the
        // curve end exactly at pointB.
        Gizmos.DrawLine(lastPoint, pointB);
    }

    void OnDrawGizmosSelected()
    {
        if (a == null)
            return;
        if (b == null)
            return;
        if (curveA == null)
            return;
        if (curveB == null)
            return;

        var pointA = a.position;
        var pointB = b.position;
        var pointCurveA = curveA.position;
        var pointCurveB = curveB.position;

        pointA.z = 0.0f;
        pointB.z = 0.0f;
        pointCurveA.z = 0.0f;
        pointCurveB.z = 0.0f;

        Gizmos.color = Color.red;
        Gizmos.DrawLine(pointA, pointCurveA);

        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(pointB, pointCurveB);
    }
}
