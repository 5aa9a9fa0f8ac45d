// Stand-in for RageSpline (Freakow): the curve through a spline's points. A cubic Bezier per segment, from a point and its outCtrl to the next point and its inCtrl.
using System;
using UnityEngine;

[Serializable]
public class RageCurve {
	public RageSplinePoint[] points = new RageSplinePoint[0];

	/// Positions from 0 to 1 run over the loop of all the points: one segment per point, the last one back to the first.
	public Vector3 GetPoint(float splinePosition) {
		int n = points.Length;
		if (n == 0) {
			return Vector3.zero;
		}
		RageSplinePoint a = points[GetFloorIndex(splinePosition)];
		RageSplinePoint b = points[GetCeilIndex(splinePosition)];
		float t = GetSegmentPosition(splinePosition);
		float u = 1f - t;
		return u * u * u * a.point
			+ 3f * u * u * t * (a.point + a.outCtrl)
			+ 3f * u * t * t * (b.point + b.inCtrl)
			+ t * t * t * b.point;
	}

	float Scaled(float splinePosition) {
		int n = points.Length;
		float s = splinePosition * n;
		return splinePosition < 0f || splinePosition > 1f ? Mathf.Repeat(s, n) : s;
	}

	/// The point where the segment holding this position starts.
	public int GetFloorIndex(float splinePosition) {
		int n = points.Length;
		return n == 0 ? 0 : Math.Min((int)Mathf.Floor(Scaled(splinePosition)), n - 1);
	}

	/// The point where the segment holding this position ends.
	public int GetCeilIndex(float splinePosition) {
		int n = points.Length;
		return n == 0 ? 0 : (GetFloorIndex(splinePosition) + 1) % n;
	}

	/// How far along its segment the position is, from 0 to 1.
	public float GetSegmentPosition(float splinePosition) {
		return points.Length == 0 ? 0f : Scaled(splinePosition) - GetFloorIndex(splinePosition);
	}
}
