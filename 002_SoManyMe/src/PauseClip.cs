/*
 * Plays an Animation clip whose time is driven by real time rather than game time, so it keeps
 * looping at normal speed whatever Time.timeScale is. PlayClip records a start time, and Update
 * sets the clip time to the elapsed seconds modulo the clip length.
 */
using UnityEngine;

public class PauseClip : MonoBehaviour 
{
	public Animation clip;
	
	private AnimationState mClipState;
	private float mStartTime;
	private float mStateLength;

	void OnEnable()
	{
		mClipState = null;
		PlayClip(clip[clip.clip.name]);
	}

	void Start()
	{
		PlayClip(clip[clip.clip.name]);
	}

	public void PlayClip(AnimationState state)
	{
		PlayClip(state, 0);
	}

	public void PlayClip(AnimationState state, float dt)
	{
		if(state == null)
			return;

		// A looping state that is already playing is not restarted; OnEnable clears mClipState so
		// this check does not block it.
		if(mClipState == state && mClipState.wrapMode == WrapMode.Loop)
			return;

		mClipState = state;
		mClipState.time = dt;
		mClipState.weight = 1;

		mStateLength = state.length;
		mStartTime = Time.realtimeSinceStartup - dt;
		
		clip.Play(state.name);
	}

	void OnValidate()
	{
		if(clip == null)
			clip = animation;
	}

	void Update () 
	{
		if(mClipState != null)
		{
			float dt = Time.realtimeSinceStartup - mStartTime;
			mClipState.time = dt % mStateLength;
		}
	}
}
