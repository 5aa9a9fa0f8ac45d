/*
 * Logs a smoothed unscaled frame rate once per second of game time, easing 30% toward each frame's
 * rate.
 */
using UnityEngine;

public class FrameRateLogger: MonoBehaviour {
	float mTimer = 0;
	float mFPS = 0;
	
	public void Update() {
		float deltaTime = Time.deltaTime;
		if (deltaTime > 0) {
			mFPS = Mathf.Lerp(mFPS, Time.timeScale / Time.deltaTime, 0.3f);
		}
		mTimer += deltaTime;
		if (mTimer > 1) {
			mTimer = 0;
			Debug.Log(string.Format("fps:log {0}", (int) mFPS));
		}
	}
}
