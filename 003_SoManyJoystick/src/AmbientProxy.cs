using UnityEngine;
using System.Collections;

/// <summary>
/// Base of the ambient sounds that Bridge keeps, so that they can be played, stopped and scaled by
/// the master ambient volume together. Left as it is, an ambient plays the AudioSource on its own
/// object: it fades in on Play, fades out on FadeOut, fades off (and turns its object off) on
/// FadeOff, and replays a source that does not loop.
/// </summary>
public abstract class AmbientProxy : MonoBehaviour {

	/// <summary>
	/// Set and cleared by Bridge.AddAmbient and RemoveAmbient. Not serialized, so a copy of a
	/// registered ambient starts unregistered.
	/// </summary>
	[System.NonSerialized]
	public bool isReqistered;

	private const float FADE_IN_TIME = 2f;
	private const float FADE_OFF_TIME = 2f;
	private const float FADE_OUT_TIME = 1f;

	private AudioSource mSource;
	// The source volume set in the inspector, reached at the end of a fade in.
	private float mFullVolume;
	// The level before the master scale; the source plays at mVolume * mVolumeScale.
	private float mVolume;
	private float mVolumeScale = 1f;

	public virtual void Awake () {
		mSource = audio;
		if (mSource != null) {
			mFullVolume = mSource.volume;
			mVolume = mFullVolume;
		}
	}

	/// <summary>
	/// Registers with the scene's Bridge when one is awake already, and again on every enable, so
	/// an ambient turned back on is played and scaled with the others.
	/// </summary>
	public virtual void OnEnable () {
		if (Bridge.shared != null) {
			Bridge.shared.AddAmbient(this);
		}
	}

	/// <summary>
	/// Every Awake has run by now, so the scene's Bridge is known even if it woke after this
	/// ambient was enabled. Adding twice is harmless.
	/// </summary>
	public virtual void Start () {
		if (Bridge.shared != null) {
			Bridge.shared.AddAmbient(this);
		}
	}

	public virtual void Play () {
		BeginAmbient();
	}

	/// <summary>
	/// Starts the source if it is silent and fades it in from its present level, so a Play during a
	/// fade out turns back smoothly.
	/// </summary>
	public virtual void BeginAmbient () {
		if (mSource == null) {
			return;
		}
		StopAllCoroutines();
		if (!mSource.isPlaying) {
			mSource.Play();
		}
		// Coroutines cannot run on an inactive object, so the full level is set at once there.
		if (gameObject.activeInHierarchy) {
			StartCoroutine(FadeInRoutine());
			StartCoroutine(UpdateRoutine());
		} else {
			SetVolume(mFullVolume);
		}
	}

	/// <summary>
	/// Stops at once; the next Play fades in from silence.
	/// </summary>
	public virtual void Stop () {
		StopAllCoroutines();
		if (mSource != null) {
			mSource.Stop();
		}
		SetVolume(0);
	}

	public virtual void FadeOut () {
		StopAllCoroutines();
		if (gameObject.activeInHierarchy) {
			StartCoroutine(StepFadeOut(FADE_OUT_TIME));
		} else {
			Stop();
		}
	}

	/// <summary>
	/// Fades out and then turns the ambient's object off; enabling it again registers it anew.
	/// </summary>
	public virtual void FadeOff () {
		StopAllCoroutines();
		if (gameObject.activeInHierarchy) {
			StartCoroutine(FadeOutRoutine());
		} else {
			Stop();
		}
	}

	public virtual void SetMasterVolumeFactor (float factor) {
		ApplyVolumeScale(factor);
	}

	public virtual void ApplyVolumeScale (float scale) {
		mVolumeScale = scale;
		SetVolume(mVolume);
	}

	void SetVolume (float volume) {
		mVolume = volume;
		if (mSource != null) {
			mSource.volume = mVolume * mVolumeScale;
		}
	}

	/// <summary>
	/// Raises the level from where it is to the inspector volume, over FADE_IN_TIME for the whole
	/// range.
	/// </summary>
	public virtual IEnumerator FadeInRoutine () {
		while (mVolume < mFullVolume) {
			SetVolume(Mathf.MoveTowards(mVolume, mFullVolume, mFullVolume * Time.deltaTime / FADE_IN_TIME));
			yield return null;
		}
	}

	/// <summary>
	/// Fades to silence over FADE_OFF_TIME, stops the source and turns the object off.
	/// </summary>
	public virtual IEnumerator FadeOutRoutine () {
		yield return StartCoroutine(StepFadeOut(FADE_OFF_TIME));
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Lowers the level from where it is to zero over sec seconds of game time, then stops the
	/// source, so the fade stays audible until it ends.
	/// </summary>
	public virtual IEnumerator StepFadeOut (float sec) {
		float startVolume = mVolume;
		float timer = 0;
		while (true) {
			timer += Time.deltaTime;
			// A sec of zero or less cuts to silence at once.
			float progress = sec > 0 ? Mathf.Clamp01(timer / sec) : 1f;
			SetVolume(Mathf.Lerp(startVolume, 0, progress));
			if (progress >= 1) {
				break;
			}
			yield return null;
		}
		if (mSource != null) {
			mSource.Stop();
		}
	}

	/// <summary>
	/// Keeps the ambient going while it plays: a looping source is repeated by the engine, a
	/// single-shot source is started again each time it ends.
	/// </summary>
	public virtual IEnumerator UpdateRoutine () {
		if (mSource == null || mSource.loop) {
			yield break;
		}
		while (true) {
			if (!mSource.isPlaying) {
				mSource.Play();
			}
			yield return null;
		}
	}
}
