// Stand-in for Mathfx, the maths helper shipped with RageSpline: only the float comparison the game uses.
using UnityEngine;

public static class Mathfx {
	public static bool Approximately(float a, float b) {
		return Mathf.Abs(a - b) < 0.0001f;
	}
}
