// Stand-in for RageSpline (Freakow): a vector spline shape. Nothing is drawn; the curve maths that the game's own mesh builder reads is computed from the points.
using UnityEngine;

public class RageSpline : MonoBehaviour {

	/// One sample of the outline, as a mesh builder fills it in.
	public struct RageVertex {
		public Vector3 position;
		public Color color;
		public float splinePosition;
		public float splineSegmentPosition;
		public RageSplinePoint curveStart;
		public RageSplinePoint curveEnd;
	}

	const int VerticesPerSegment = 8;

	/// In perspective mode the faux antialiasing ring sits this far behind the fill.
	public static Vector3 FillAaOffset = new Vector3(0f, 0f, 0.01f);

	public RageCurve spline = new RageCurve();
	public Color fillColor1 = Color.white;
	public bool PerspectiveMode;
	/// The shape's setting: an open spline leaves out the segment from the last point back to the first.
	public bool openEnded;

	public bool SplineIsOpenEnded() {
		return openEnded;
	}

	int Segments() {
		int n = spline.points.Length;
		return openEnded ? n - 1 : n;
	}

	/// Where the drawn curve ends on its RageCurve, whose positions run over the closed loop of all the points.
	public float GetLastSplinePosition() {
		int n = spline.points.Length;
		return n > 0 ? (float)Segments() / n : 0f;
	}

	public int GetVertexCount() {
		return Mathf.Max(Segments(), 0) * VerticesPerSegment;
	}

	public Color GetFillColor1() {
		return fillColor1;
	}

	/// The outward unit normal in local space at a position from 0 to 1 along the drawn curve.
	public Vector3 GetNormal(float splinePosition) {
		float last = GetLastSplinePosition();
		float p = splinePosition * last;
		float a = p - 0.001f;
		float b = p + 0.001f;
		if (openEnded) {
			a = Mathf.Max(a, 0f);
			b = Mathf.Min(b, last);
		}
		Vector3 tangent = spline.GetPoint(b) - spline.GetPoint(a);
		Vector3 normal = new Vector3(tangent.y, -tangent.x, 0f).normalized;
		return SignedArea() < 0f ? -normal : normal;
	}

	/// Positive when the points go round counter-clockwise.
	float SignedArea() {
		RageSplinePoint[] points = spline.points;
		float area = 0f;
		for (int p = points.Length - 1, q = 0; q < points.Length; p = q++) {
			area += points[p].point.x * points[q].point.y - points[q].point.x * points[p].point.y;
		}
		return area;
	}

	/// A length in world units as a local vector: divided by the scale.
	public Vector3 ScaleToLocal(Vector3 vec) {
		Vector3 s = transform.lossyScale;
		return new Vector3(s.x != 0f ? vec.x / s.x : 0f, s.y != 0f ? vec.y / s.y : 0f, s.z != 0f ? vec.z / s.z : 0f);
	}

	/// The fill texture is stretched over the bounds of the points.
	public Vector2 GetFillUV(Vector3 position) {
		RageSplinePoint[] points = spline.points;
		if (points.Length == 0) {
			return Vector2.zero;
		}
		Vector3 min = points[0].point;
		Vector3 max = min;
		foreach (RageSplinePoint point in points) {
			min = Vector3.Min(min, point.point);
			max = Vector3.Max(max, point.point);
		}
		float w = max.x - min.x;
		float h = max.y - min.y;
		return new Vector2(w > 0f ? (position.x - min.x) / w : 0f, h > 0f ? (position.y - min.y) / h : 0f);
	}
}
