/*
 * Counts frames over half-second windows of unscaled time and shows the rate, e.g. 30 frames in
 * 0.5 s shows 60 fps.
 */
using UnityEngine;

public class FrameRate : MonoBehaviour {
	public UILabel label;
	
	public int mCounter;
	float mTimer;
	
	void Update() {
		var delta = Time.deltaTime / Time.timeScale;
		
		++mCounter;
		mTimer += delta;
		
		if (mTimer >= 0.5f) {
			float fps = mCounter;
			fps /= mTimer;
			label.text = string.Format("{0} fps", Mathf.FloorToInt(fps));
			mTimer = 0;
			mCounter = 0;
		}
	}
}
