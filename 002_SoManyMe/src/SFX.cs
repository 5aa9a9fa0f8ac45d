/*
 * Data for one sound effect, filled in from Unity's serialized fields. Each play can pick a random
 * clip, volume and pitch, and an optional ShuffleBag decides whether it sounds at all. Cooldown
 * and global-slot fields are read by SFXSet.Play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FloatRange {
	[SerializeField] float rangeFrom = 1f;
	[SerializeField] float rangeTo = 1f;
	
	public float RangeFrom {
		get {
			return rangeFrom;
		}
		set {
			// Only values set through the property are clamped to 0–1. Values serialized from the
			// inspector bypass the setter.
			rangeFrom = Mathf.Clamp01 (value);
		}
	}

	public float RangeTo {
		get {
			return rangeTo;
		}
		set {
			rangeTo = Mathf.Clamp01 (value);
		}
	}
	
	/// <summary>
	/// Unity's float Random.Range can return either end, so a range of 0.8–1 yields values from 0.8
	/// to 1.
	/// </summary>
	public float RandomInRange () {
		return UnityEngine.Random.Range (rangeFrom, rangeTo);
	}
}

[Serializable]
public class SFX {
	[SerializeField] string callingName;
	[SerializeField] List<AudioClip> audioClipPool;
	[SerializeField] FloatRange volume = null;
	[SerializeField] FloatRange pitch = null;
	[SerializeField] bool loop = false;
	public bool persist = false;
	[SerializeField] bool limitInstance = false;
	
	[SerializeField] ShuffleBag probability = null;
	public float delay = 0f;
	/// <summary>
	/// Holds the next Time.time at which SFXSet will allow this effect to play again.
	/// </summary>
	internal float delayTimer = 0f;

	// Global key allocations
	public int globalSlot = 0; // 0 for no global slot
	public int globalSlotLimit;


	public string CallingName {
		get {
			return callingName;
		}
	}
	
	/// <summary>
	/// Each read draws a fresh random value.
	/// </summary>
	public float Volume {
		get {
			return volume.RandomInRange();
		}
	}
	
	public float Pitch {
		get {
			return pitch.RandomInRange();
		}
	}
	
	public bool Loop {
		get {
			return loop;
		}
	}
	
	public bool LimitInstance {
		get {
			return limitInstance;
		}
	}
	
	public bool DecideProbability () {
		// Without a ShuffleBag, every request plays.
		if (probability == null) {
			return true;
		}
		
		return probability.GetResult();
	}
	
	public AudioClip GetAudioClip () {
		int count = audioClipPool.Count;
		// An empty clip list gives a null clip.
		if (count <= 0) {
			return null;
		}
		// The integer Random.Range excludes the upper bound, so any index from 0 to count-1 can be
		// picked.
		return audioClipPool[UnityEngine.Random.Range(0, count)];
	}
	
	public bool ContainsClip (AudioClip audioClip) {
		for (int i = audioClipPool.Count-1; i >= 0; --i) {
			if (audioClipPool[i] == audioClip) {
				return true;
			}
		}
		return false;
	}
}
