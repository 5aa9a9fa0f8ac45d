/*
 * Plays a named animation once per scene run on a directly assigned Animation component, in one of
 * four modes. AgentAnimationClip reuses the ClipMode enum. OnSceneStart clears the done flag, and
 * the first OnSceneUpdate calls PlayAnimation. A null animation makes that call do nothing.
 */
using UnityEngine;

public class AnimationClip : SceneItemClip
{
	public enum ClipMode
	{
		Play = 0,
		CrossFade = 1,
		Blend0 = 2,
		CrossFadeQueued = 3
	}

	public Animation animation;
	public string animationName;
	public ClipMode mode;
	bool mHasDone;

	public override string GetSceneItemClipName ()
	{
		if (mode == ClipMode.Play) {
			return "Play:\n" + animationName;
		} else if (mode == ClipMode.CrossFade) {
			return "Cross Fade:\n" + animationName;
		} else if (mode == ClipMode.CrossFadeQueued) {
			return "Cross Fade Queued:\n" + animationName;
		} else if (mode == ClipMode.Blend0) {
			return "Blend 0:\n" + animationName;
		}
		return animationName;
	}

	public override void OnSceneStart ()
	{
		base.OnSceneStart ();

		mHasDone = false;
	}
	
	public override void OnSceneUpdate (float sceneTime)
	{
		if (mHasDone) {
			return;
		}
		mHasDone = true;

		PlayAnimation();
	}

	public void PlayAnimation () {
		if (animation == null) {
			return;
		}

		if (mode == ClipMode.Play) {
			animation.Play(animationName);
		} else if (mode == ClipMode.CrossFade) {
			animation.CrossFade(animationName);
		} else if (mode == ClipMode.CrossFadeQueued) {
			animation.CrossFadeQueued(animationName);
		} else if (mode == ClipMode.Blend0) {
			// Blend0 fades the animation's weight to 0 over 0.3 seconds, so it eases out rather
			// than starting.
			animation.Blend(animationName, 0, 0.3f);
		}
	}
}
