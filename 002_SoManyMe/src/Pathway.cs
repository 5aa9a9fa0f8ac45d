using UnityEngine;

/// <summary>
/// Ordered points of a path, such as the one a TrackerButterfly flies along.
/// </summary>
public class Pathway : MonoBehaviour
{
	public Transform[] points;

	void OnDrawGizmos()
	{
		if (points == null)
			return;

		Gizmos.color = Color.yellow;
		for (int i = 1; i < points.Length; ++i)
		{
			Transform a = points[i - 1];
			Transform b = points[i];
			if (a == null || b == null)
				continue;
			Gizmos.DrawLine(a.position, b.position);
		}
	}
}
