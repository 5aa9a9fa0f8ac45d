/*
 * Starts a camera shake of shakeScale on the first update of each scene run, and sets the shake
 * back to 0 once clip progress reaches 1.
 */
using UnityEngine;

public class CameraShakeClip : SceneItemClip
{
	public float shakeScale = 1;

	bool mHasDone;

	public override string GetSceneItemClipName ()
	{
		return "Shake:\n" + shakeScale;
	}
	
	public override void OnSceneStart ()
	{
		base.OnSceneStart ();
		mHasDone = false;
	}
	
	public override void OnSceneUpdate (float sceneTime)
	{
		if (!mHasDone) {
			mHasDone = true;
			World.camera.Shake(shakeScale);
		}

		if (GetProgress(sceneTime) >= 1) {
			// reset
			World.camera.Shake(0);
		}
	}
}
