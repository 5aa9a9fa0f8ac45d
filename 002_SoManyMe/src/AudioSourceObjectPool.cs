using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SoManyMe;

/// <summary>
/// Keeps pooled AudioSourceObjects in two sub-pools keyed by AudioCurve (AlwaysHeard and
/// Positional), with LoadPrefab supplying each sub-pool's blueprint. SFXSet requests objects
/// through RequestAudioSourceObject, and objects come back through ReturnToPool. Master volume,
/// pause and resume walk the used items of both sub-pools and pass the same change on to Bridge's
/// ambient audio. A per-key counter dictionary limits how many sounds sharing a global slot may
/// start within a short window.
/// </summary>
public class AudioSourceObjectPool : MonoBehaviour {
	public Transform body;
	public GameObject AlwaysHeardBlueprint;
	public GameObject PositionalBlueprint;
	public AudioSourceObject[] preloads;
	
	int exceedCountAlwaysHeard;
	int exceedCountPositional;
	
	GameObjectPool<AudioSourceObject> mPool;
	/// <summary>
	/// Maps a global slot key to the number of its allocations that have not yet been released.
	/// </summary>
	Dictionary<int, int> mGlobalKeyAllocations;
	/// <summary>
	/// Filled by PauseAll with only the sources that were playing, so ResumeAll does not restart
	/// sounds that had already finished.
	/// </summary>
	List<AudioSource> pausedSources;
    bool soundPaused = false;
	static AudioSourceObjectPool instance;
	
	public float volumeFactor = 1f;
	
	/// <summary>
	/// Starts at 255 so the first SetMasterVolume call with any other value takes effect.
	/// </summary>
	byte mMasterVolume = 255;
	/// <summary>
	/// volumeFactor is volume/100, so 80 gives 0.8. Every in-use source is rescaled from its stored
	/// unscaled volume, so repeated changes do not compound.
	/// </summary>
	public void SetMasterVolume (byte volume) {
		if (mMasterVolume == volume) {
			return;
		}
		mMasterVolume = volume;
		volumeFactor = mMasterVolume / 100f;
		if (mPool != null) {
			ResourcePool<AudioSourceObject> pool;
			int i;
			AudioSourceObject aso;
			pool = mPool.GetPool((int)AudioCurve.AlwaysHeard);
			for (i = pool.CountUsedItems()-1; i >= 0; --i) {
				aso = pool.Items[i];
				aso.sound.volume = volumeFactor * aso.volume;
			}
			pool = mPool.GetPool((int)AudioCurve.Positional);
			for (i = pool.CountUsedItems()-1; i >= 0; --i) {
				aso = pool.Items[i];
				aso.sound.volume = volumeFactor * aso.volume;
			}
		}
		Bridge.shared.SetAmbientVolumeFactor(volumeFactor);
	}
	
	public void PauseAll () {
        if (soundPaused) {
            Debug.LogWarning ("Paused SFX when already paused?");
        }
        // The list is cleared here rather than in ResumeAll, so it only ever holds the sources
        // from the latest pause.
        pausedSources.Clear();
		if (mPool != null) {
			ResourcePool<AudioSourceObject> pool;
			int i;
			AudioSourceObject aso;
			pool = mPool.GetPool((int)AudioCurve.AlwaysHeard);
			for (i = pool.CountUsedItems()-1; i >= 0; --i) {
				aso = pool.Items[i];
                if (aso.sound.isPlaying) {
                    aso.sound.Pause();
                    pausedSources.Add(aso.sound);
                }
			}
			pool = mPool.GetPool((int)AudioCurve.Positional);
			for (i = pool.CountUsedItems()-1; i >= 0; --i) {
				aso = pool.Items[i];
                if (aso.sound.isPlaying) {
                    aso.sound.Pause();
                    pausedSources.Add(aso.sound);
                }
			}
		}
        Bridge.shared.StopAllAmbient();
        soundPaused = true;
	}
	
	public void ResumeAll () {
        if (soundPaused == false) {
            Debug.LogWarning ("Resume SFX when not paused?");
        }
        for (int i = 0; i < pausedSources.Count; ++i) {
            // Sources whose objects were deactivated while paused, for example returned to the
            // pool, are skipped.
            if (pausedSources[i].gameObject.activeInHierarchy) {
                pausedSources[i].Play();
            }
        }
        Bridge.shared.PlayAllAmbient();
        soundPaused = false;
	}
	
	/// <summary>
	/// A missing key reads as 0. For example, with limit 2 the first two calls take the count 0→1→2
	/// and succeed, and the third returns false until a release happens.
	/// </summary>
	public bool TryAllocateGlobalSlot (int globalSlot, int globalSlotLimit) {
		int count;
		mGlobalKeyAllocations.TryGetValue(globalSlot, out count);
		if (count >= globalSlotLimit) {
			return false;
		} else {
			mGlobalKeyAllocations[globalSlot] = count + 1;
			return true;
		}
	}
	
	public void ReleaseGlobalSlot (int globalSlot) {
		int count;
		mGlobalKeyAllocations.TryGetValue(globalSlot, out count);
		mGlobalKeyAllocations[globalSlot] = count - 1;
	}

	/// <summary>
	/// Each success frees its slot again after the delay. With SFXSet's 0.05 s, at most
	/// globalSlotLimit sounds sharing a slot can start in any 0.05 s window.
	/// </summary>
	public bool TryAllocateAndReleaseGlobalSlot(int globalSlot, int globalSlotLimit, float delay) {
		if (TryAllocateGlobalSlot(globalSlot, globalSlotLimit)) {
			StartCoroutine(StepReleaseGlobalSlot(globalSlot, delay));
			return true;
		}
		return false;
	}

	private IEnumerator StepReleaseGlobalSlot(int globalSlot, float delay) {
		yield return new WaitForSeconds(delay);
		ReleaseGlobalSlot(globalSlot);
	}

	void Awake () {
		// LoadPrefab is the factory the pool uses to get the blueprint for a curve index.
		mPool = new GameObjectPool<AudioSourceObject>(16, LoadPrefab);
		mGlobalKeyAllocations = new Dictionary<int, int>();
		pausedSources = new List<AudioSource>();
		
		// Scene-placed preloads go through Despawn, the same call ReturnToPool uses, so they join
		// the pool before the first Spawn.
		for (int i = preloads.Length-1; i >= 0; --i) {
			mPool.Despawn(preloads[i]);
		}
	}
	
	public GameObject LoadPrefab (int poolIndex) {
		if (poolIndex == (int)AudioCurve.AlwaysHeard) {
			return AlwaysHeardBlueprint;
		}
		if (poolIndex == (int)AudioCurve.Positional) {
			return PositionalBlueprint;
		}
		// Indices other than the two curves have no blueprint.
		return null;
	}
	
	public AudioSourceObject RequestAudioSourceObject (int curveKey, Vector3 position) {
		AudioSourceObject sourceObject = mPool.Spawn (curveKey, position, Quaternion.identity);
		// Objects that already have a parent keep it. Unparented ones are put under this pool's
		// transform.
		if (sourceObject.body.parent == null) {
			sourceObject.body.parent = body;
		}
		
		return sourceObject;
	}
	
	public void ReturnToPool (AudioSourceObject sourceObject)
	{
		sourceObject.parent = null;
		// Reparenting undoes the attachment SFXSet makes for movable objects, so the source stops
		// following its former owner.
		sourceObject.body.parent = body;
		mPool.Despawn(sourceObject);
		SMMTools.SetActive(sourceObject.gameObject, false);
	}
}
