/*
 * Wraps one pooled AudioSource that SFXSet configures and plays. It remembers the unscaled volume
 * and always multiplies it by the pool's volumeFactor when writing to the AudioSource. Fades and
 * the persist watcher are coroutines on this object, and both end by giving it back to
 * World.current.audioPool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SoManyMe;

public class AudioSourceObject : MonoBehaviour, ResourcePoolElement, GameObjectPoolElement
{
	public GameObject parent;
	public AudioCurve curve;
    public float volume;
	public int curveKey;
	public AudioSource sound;
	public Transform body;
	public bool isSystemSound;
	
	public Coroutine RunPersistAudio ()
	{
		return StartCoroutine(StepRunPersistAudio());
	}

	/// <summary>
	/// Polls every 0.1 s rather than every frame, and returns the object to the pool once playback
	/// has ended.
	/// </summary>
	IEnumerator StepRunPersistAudio ()
	{
		while (true) {
			if (!sound.isPlaying) {
				ReturnToPool();
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	public void ReturnToPool ()
	{
		World.current.audioPool.ReturnToPool(this);
	}
	
	public void SetVolume (float target)
	{
		volume = target;
		sound.volume = target * World.current.audioPool.volumeFactor;
	}
	
	public Coroutine FadeOut (float sec)
	{
		return FadeVolumeTo(0f, sec);
	}
	
	public Coroutine FadeIn (float sec)
	{
		float vol = volume;
		SetVolume(0f);
		return FadeVolumeTo(vol, sec);
	}
	
	/// <summary>
	/// StopAllCoroutines also cancels a running persist watcher or an earlier fade on this object,
	/// so only the newest fade drives the volume.
	/// </summary>
	public Coroutine FadeVolumeTo (float volume, float sec)
	{
		StopAllCoroutines();
		return StartCoroutine(StepFadeVolumeTo(volume, sec));
	}

	/// <summary>
	/// Lerps from the volume at start. For example, 1 to 0 over 0.5 s gives 0.5 after 0.25 s. A
	/// fade to zero or below also stops the sound.
	/// </summary>
	IEnumerator StepFadeVolumeTo (float target, float sec)
	{
		float timer = 0f;
		float start = volume;
		while (true) {
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer / sec);
			SetVolume(Mathf.Lerp(start, target, progress));
			if (progress >= 1f) {
				break;
			}
			yield return null;
		}
		if (target <= 0f) {
			sound.Stop();
		}
	}
	
	/// <summary>
	/// Volume is read once, because each read of sfx.Volume draws a new random value.
	/// </summary>
	public void PlayClip (SFX sfx, int priority, float delay)
	{
		volume = sfx.Volume;
		sound.clip = sfx.GetAudioClip();
		sound.volume = volume * World.current.audioPool.volumeFactor;
		sound.pitch = sfx.Pitch;
		sound.loop = sfx.Loop;
		// Unity treats lower AudioSource.priority values as more important, so the value is
		// inverted. For example, priority 10 becomes 245.
		sound.priority = 255 - priority;
		if (priority == (int)AudioPriority.UISounds) {
			isSystemSound = true;
		} else {
			isSystemSound = false;
		}
		SMMTools.SetActive(gameObject, true);
		sound.PlayDelayed(delay);
		if (sfx.persist) {
			RunPersistAudio();
		}
	}

    /// <summary>
    /// The index reported to the pool is the curve key. Assignments to it are ignored.
    /// </summary>
    public int poolIndex {
        get { return curveKey; }
        set { }
    }

    public bool isInPool {
        get; set;
    }

    public int resourceIndex {
        get; set;
    }

    public Transform cachedTransform {
        get { return body; }
    }


}
