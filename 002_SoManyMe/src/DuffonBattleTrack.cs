/*
 * Draws a gizmo polyline in the track's color, joining each non-null waypoint to the next non-null
 * one and skipping null entries.
 */
using UnityEngine;

public class DuffonBattleTrack : MonoBehaviour {
	public Color color;

	public Transform[] waypoints;

	void OnDrawGizmos() {
		if (waypoints != null) {
			Gizmos.color = color;
			int k = waypoints.Length;
			if (k > 0) {
				Transform p = waypoints[0];
				for (int i = 1; i < k; i++) {
					Transform q = waypoints[i];
					if (q == null) continue;
					if (p != null) {
						Gizmos.DrawLine(p.position, q.position);
					}
					p = q;
				}
			}
		}
	}
}
