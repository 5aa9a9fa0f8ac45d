/*
 * Editor helper that copies the inspector timeScale into Time.timeScale whenever it changes, and
 * can draw a translucent red plane at drawPlainZ.
 */
using UnityEngine;

public class Debugger: MonoBehaviour {
	public bool drawPlain;
	public float drawPlainZ = 0;
    public float timeScale = 1.0f;
	
	float mLastTimeScale = 1.0f;

	void Update() {
		if (mLastTimeScale != timeScale) {
			mLastTimeScale = timeScale;
			Time.timeScale = mLastTimeScale;
		}
	}
	
	void OnDrawGizmos() {
		if (drawPlain) {
			Color color = Color.red;
			color.a = 0.5f;
			Gizmos.color = color;	
			Gizmos.DrawCube(new Vector3(0, 0, drawPlainZ), new Vector3(1000, 1000, 0.1f));
		}
	}
}
