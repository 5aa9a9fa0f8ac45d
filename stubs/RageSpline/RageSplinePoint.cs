// Stand-in for RageSpline (Freakow): one point of a spline with its control handles, both relative to the point.
using System;
using UnityEngine;

[Serializable]
public class RageSplinePoint {
	public Vector3 point;
	public Vector3 inCtrl;
	public Vector3 outCtrl;

	public RageSplinePoint Clone() {
		return (RageSplinePoint)MemberwiseClone();
	}
}
