/*
 * Sets the sender object active or inactive once per scene run: OnSceneStart clears the done flag,
 * and the first OnSceneUpdate after it calls SMMTools.SetActive with on.
 */
using UnityEngine;

public class ActivateClip : SceneItemClip
{
	public GameObject sender;
	public bool on = true;

	bool mHasDone;

	public override string GetSceneItemClipName () {
		string gname = null;
		if (sender != null) {
			gname = item.name;
		}
		if (on) {
			return "Activate:\n" + gname;
		}
		return "Deactivate:\n" + gname;
	}

	public override void OnSceneStart () {
		base.OnSceneStart ();
		mHasDone = false;
	}

	public override void OnSceneUpdate (float sceneTime)
	{
		if (!mHasDone) {
			mHasDone = true;

			SMMTools.SetActive(sender, on);
		}
	}
}
