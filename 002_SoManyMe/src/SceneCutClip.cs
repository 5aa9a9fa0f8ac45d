/*
 * Magenta clip that calls Cut on its scene once per scene run, on the first update after
 * OnSceneStart.
 */
using UnityEngine;

public class SceneCutClip : SceneItemClip {

	bool mHasDone;

	public override Color GetSceneItemClipColor () {
		return new Color(1, 0, 1);
	}

	public override string GetSceneItemClipName ()
	{
		return "Cut:\n" + gameObject.name;
	}

	public override void OnSceneStart () {
		base.OnSceneStart ();
		mHasDone = false;
	}


	public override void OnSceneUpdate (float sceneTime)
	{
		if (mHasDone) {
			return;
		}
		mHasDone = true;
		scene.Cut();
	}
}
