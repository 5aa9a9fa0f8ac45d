using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays SFX entries on pooled AudioSourceObjects for one game object. Play runs through a series
/// of gates: null, cooldown, probability, camera visibility, pool existence and global-slot limits.
/// It then picks a source and calls PlayClip. Non-persistent sources stay in sourceObjects for
/// reuse until RemoveAllSources returns them. Persistent ones are not tracked and return to the
/// pool themselves when playback ends.
/// </summary>
public class SFXSet : MonoBehaviour
{
	public AudioCurve audioCurve;
	
	const float defaultFadeTime = 0.02f;
	public bool checkBoundary;
	Transform body;
	List<AudioSourceObject> sourceObjects;
	
	public bool isMovableObject;

	public AudioPriority audioPriority = AudioPriority.General;


	void Awake ()
	{
		body = transform;
	}
	
	/// <summary>
	/// Plays without delay.
	/// </summary>
	public AudioSourceObject Play (SFX sfx)
	{
		return Play(sfx, 0f);
	}

	public AudioSourceObject Play (SFX sfx, float delaySeconds) {

		if (sfx == null) {
			Debug.LogError("Null sfx!");
			return null;
		}

		// Works as a cooldown. With delay 0.5, a play at t=10 sets the timer to 10.5, so a call at
		// 10.3 is rejected and one at 10.5 is allowed.
		if (sfx.delay > 0) {
			if (sfx.delayTimer > Time.time) {
				return null;
			}
			sfx.delayTimer = Time.time + sfx.delay;
		}

		if (sfx.DecideProbability() == false) {
			return null;
		}
		
		if (checkBoundary) {
			if (!Camcorder.current.IsPointVisible(body.position, 1.2f)) {
				return null;
			}
		}
	
		if (World.current.audioPool == null) {
			return null;
		}
		
		if (sfx.globalSlot > 0) {
			if (!World.current.audioPool.TryAllocateAndReleaseGlobalSlot(sfx.globalSlot, sfx.globalSlotLimit, 0.05f)) {
				return null;
			}
		}

		// This cancels a pending timed RemoveAllSources, so sources scheduled for removal stay
		// while the set keeps playing.
		StopAllCoroutines();
		
		AudioSourceObject choosenAudioSource = null;
		// The zero value of AudioCurve maps to the AlwaysHeard pool, and every other value maps to
		// the Positional pool.
		int key = (audioCurve == default(AudioCurve) ? (int)AudioCurve.AlwaysHeard : (int)AudioCurve.Positional);
		
		if (sfx.persist) {
			// Put this audio to AudioSourceObjectPool
			choosenAudioSource = World.current.audioPool.RequestAudioSourceObject(key, body.position);
			choosenAudioSource.parent = gameObject;
		} else {
			if (sourceObjects == null) {
				sourceObjects = new List<AudioSourceObject>();
			}
			
			int indexUsedAudioSource = -1;
			// Reuses a source that is idle or, when LimitInstance is set, one already playing a
			// clip of this same SFX, which cuts that instance off.
			for (int i = sourceObjects.Count-1; i >= 0; --i) {
				AudioSourceObject sourceObject = sourceObjects[i];
				AudioSource source = sourceObject.sound;
				if ((source.isPlaying == false) || (sfx.LimitInstance && sfx.ContainsClip(source.clip))) {
					choosenAudioSource = sourceObject;
					indexUsedAudioSource = i;
					choosenAudioSource.body.position = body.position;
					break;
				}
			}
			
			if (indexUsedAudioSource < 0) {
				// Create a new one.
				if (body == null) {
					body = transform;
				}
				// Movable objects get the source parented to their transform so the sound follows
				// them. Otherwise the source stays where it was spawned.
				if (isMovableObject) {
					choosenAudioSource = World.current.audioPool.RequestAudioSourceObject(key, body.position);
					choosenAudioSource.parent = gameObject;
					
					choosenAudioSource.body.parent = body;
				} else {
					choosenAudioSource = World.current.audioPool.RequestAudioSourceObject(key, body.position);
					choosenAudioSource.parent = gameObject;
				}
				sourceObjects.Add(choosenAudioSource);
			}
		}
		
		if (choosenAudioSource == null) {
			UnityEngine.Debug.LogError("No choosenAudioSource! How can this even happened?");
			return null;
		}
		
		choosenAudioSource.PlayClip(sfx, (int)this.audioPriority, delaySeconds);
		
		return choosenAudioSource;
	}
	
	public void RemoveAllSources ()
	{
		if (sourceObjects == null) {
			return;
		}
		// Iterating backwards lets RemoveAt run inside the loop without skipping entries.
		for (int i = sourceObjects.Count-1; i >= 0; --i) {
			sourceObjects[i].ReturnToPool();
			sourceObjects.RemoveAt(i);
		}
	}
	
	/// <summary>
	/// Also cancels any earlier scheduled removal, so only the latest delay applies.
	/// </summary>
	public void RemoveAllSources (float sec)
	{
		StopAllCoroutines();
		StartCoroutine(StepRemoveAllSources(sec));
	}
	
	System.Collections.IEnumerator StepRemoveAllSources (float sec)
	{
		yield return new WaitForSeconds(sec);
		RemoveAllSources ();
	}
	
	/// <summary>
	/// Fades matching clips over 0.02 s. The fade to zero stops the AudioSource, but the source
	/// stays in sourceObjects for reuse.
	/// </summary>
	public void Stop (SFX sfx)
	{
		if (sourceObjects == null) {
			return;
		}
		for (int i = sourceObjects.Count-1; i >= 0; --i) {
			AudioSourceObject sourceObject = sourceObjects[i];
			AudioSource source = sourceObject.sound;
			if (source.isPlaying) {
				if (sfx.ContainsClip(source.clip)) {
					sourceObject.FadeOut(defaultFadeTime);
				}
			}
		}
	}
}
