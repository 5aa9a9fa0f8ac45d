/*
 * Sets Unity's global Time.timeScale on every update while the clip is active, which affects all
 * time-scaled game code.
 */
using UnityEngine;

public class DebugTimeScaleClip : SceneItemClip
{
	public float timeScale = 1f;

	public override Color GetSceneItemClipColor () {
		return Color.black;
	}

	public override string GetSceneItemClipName ()
	{
		return "Time Scale:\n" + timeScale;
	}

	public override void OnSceneUpdate (float sceneTime)
	{
		Time.timeScale = timeScale;
	}
}
