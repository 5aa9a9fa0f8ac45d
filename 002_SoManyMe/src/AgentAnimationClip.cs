/*
 * Plays a named animation once per scene run on the agent of the parent scene item. The first
 * OnSceneUpdate after OnSceneStart finds the agent's Animation and caches it on the parent item,
 * so later clips of the same item reuse it. It then calls PlayAnimation. A missing agent or
 * Animation makes the clip do nothing.
 */
using UnityEngine;

public class AgentAnimationClip : AgentItemClip
{
	bool mDone;
	public string animationName;
	public AnimationClip.ClipMode mode;
	Animation animation;

	public override void OnSceneStart ()
	{
		base.OnSceneStart ();
		mDone = false;
	}

	public override string GetSceneItemClipName ()
	{
		if (mode == AnimationClip.ClipMode.Play) {
			return "Play:\n" + animationName;
		} else if (mode == AnimationClip.ClipMode.CrossFade) {
			return "Cross Fade:\n" + animationName;
		} else if (mode == AnimationClip.ClipMode.Blend0) {
			return "Blend 0:\n" + animationName;
		}
		return animationName;
	}

	public void PlayAnimation ()
	{
		if (animation == null) {
			return;
		}

		if (mode == AnimationClip.ClipMode.Play) {
			animation.Play(animationName);
		} else if (mode == AnimationClip.ClipMode.CrossFade) {
			animation.CrossFade(animationName);
		} else if (mode == AnimationClip.ClipMode.Blend0) {
			animation.Blend(animationName, 0, 0.3f);
		}
	}

	public override void OnSceneUpdate (float sceneTime)
	{
		if (mDone) {
			return;
		}
		mDone = true;

		if (parent.agent == null) {
			return;
		}
		if (parent.animation == null) {
			// Fargo agents take the clip from their costume. Any other agent takes the first
			// Animation found in its children.
			if (parent.agent.family == Family.FARGO) {
				Fargo fargo = parent.agent as Fargo;
				parent.animation = fargo.costume.clip;
			} else {
				parent.animation = parent.agent.GetComponentInChildren<Animation>();
			}
		}
		animation = parent.animation;
		PlayAnimation();
	}
}
