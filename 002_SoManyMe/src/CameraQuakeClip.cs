/*
 * Starts one camera quake of quakeScale, lasting the clip's duration, on the first update of each
 * scene run.
 */
using UnityEngine;

public class CameraQuakeClip : SceneItemClip
{
	public float quakeScale = 1;

	bool mHasDone;

	public override string GetSceneItemClipName ()
	{
		return "Quake:\n" + quakeScale;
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
			World.camera.Quake(quakeScale, duration);
		}
	}
}
