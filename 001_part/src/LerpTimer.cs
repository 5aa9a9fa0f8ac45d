using UnityEngine;

/// <summary>
/// Counts game time over a span of seconds for fades: call Step once a frame while it returns true
/// and read Smooth for the eased value. The step that reaches the end still returns true, so the
/// last value read is the target.
/// </summary>
public class LerpTimer
{
	private float mDuration;
	private float mTime;
	private bool mFinished;

	public LerpTimer (float sec)
	{
		mDuration = sec;
		mTime = 0f;
		mFinished = false;
	}

	/// <summary>
	/// 0 at the start, 1 at the end; a span of 0 or less is over at once.
	/// </summary>
	private float progress
	{
		get
		{
			if (mDuration <= 0f)
				return 1f;
			return Mathf.Clamp01(mTime / mDuration);
		}
	}

	/// <summary>
	/// Advances by Time.deltaTime; false once the end has been reached on an earlier step.
	/// </summary>
	public bool Step ()
	{
		if (mFinished)
			return false;
		mTime += Time.deltaTime;
		if (progress >= 1f)
			mFinished = true;
		return true;
	}

	/// <summary>
	/// Eased (smooth step) value between from and to at the current progress.
	/// </summary>
	public float Smooth (float from, float to)
	{
		return Mathf.SmoothStep(from, to, progress);
	}
}
