/*
 * Plays animations on an Animation component by setting each state's time from real time rather
 * than game time, so clips keep moving while Time.timeScale is zero. Play starts a clip from zero
 * and PlayQueued stores one clip to follow. Update advances the time and, once the current clip
 * reaches its length, switches to the queued clip, loops a Loop clip, or stops.
 */
using UnityEngine;

[System.Serializable]
public class PauseAnimation : MonoBehaviour
{
    [System.NonSerialized]
    public AnimationState state;
    private AnimationState nextState;

    public Animation body;
    private float timer;
    private float lastRealTime;
	
	public PauseAnimation() {}
	
    public void Awake ()
    {
        if (!body) body = animation;
        body.Stop();
    }

    public void Start()
    {
        lastRealTime = Time.realtimeSinceStartup;
        if (!body) body = animation;
		if (!body) return;
        Play(body.clip.name);
    }
	
    public void Play(string animationName)
    {
		if (animationName==null) return;
        Play(body[animationName]);
    }

    public void Play(AnimationState animationState)
    {
		if (animationState==null) return;
		// Replaying the looping clip that is already running is ignored, so it is not restarted
		// from zero.
		if (state==animationState&&state.wrapMode == WrapMode.Loop) return;
        state = animationState;
        state.time = 0.0f;
        timer = 0.0f;
        body.Play(state.name);
    }

    public void PlayQueued(string animationName)
    {
		if (animationName==null) return;
        PlayQueued(body[animationName]);
    }

    public void PlayQueued(AnimationState animationState)
    {
		if (animationState==null) return;
        // Only one clip can be queued; a second call replaces the first.
        nextState = animationState;
        nextState.time = 0.0f;
    }

    public bool IsQueueEmpty()
    {
        return nextState==null;
    }

    public void Update()
    {
        if (state != null)
        {
            float deltaTime = Time.realtimeSinceStartup - lastRealTime;
            state.weight = 1.0f;
            state.enabled = true;
            // time is set from the timer before the timer advances, so the end check uses the
            // value from the previous frame.
            state.time = timer;
            timer += deltaTime;
            if (state.time >= state.length)
            {
                if (nextState != null)
                {
                    state = nextState;
                    nextState = null;
                    body.Play(state.name);
                    // The timer resumes from the queued state's time, which PlayQueued set to 0.
                    timer = state.time;
                }
                else if (state.wrapMode == WrapMode.Loop)
                {
                    state.time = 0.0f;
                    timer = 0.0f;
                }
                else
                {
                    state = null;
                }
            }
        }
        lastRealTime = Time.realtimeSinceStartup;
    }
}
