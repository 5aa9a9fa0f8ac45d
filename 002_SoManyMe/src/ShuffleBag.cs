using System;
using UnityEngine;

/// <summary>
/// Decides hits like drawing tokens from a bag without replacement. Hit chance is the ratio of
/// remaining hit tokens to remaining tokens, and the tokens refill to their initial counts once
/// both run out.
/// </summary>
[Serializable]
public class ShuffleBag {
	int hitToken = 0;
	int missToken = 0;

	[SerializeField] int initialHitToken = 0;
	[SerializeField] int initialMissToken = 0;
	
	/// <summary>
	/// Tokens are loaded on the first call because serialized values are not copied into the
	/// runtime counters beforehand.
	/// </summary>
	bool usedFirstTime = true;
	
	public bool GetResult () {
		if (usedFirstTime) {
			hitToken = initialHitToken;
			missToken = initialMissToken;
			usedFirstTime = false;
		}
		
		// With both initial counts zero, the bag always returns a hit.
		if ((initialHitToken == 0) && (initialMissToken == 0)) {
			return true;
		}
		
		// For example, with 1 hit and 3 miss tokens the chance starts at 0.25, and after one miss
		// it becomes 1/3.
		float hitChance = ((float)hitToken) / ((float)(hitToken + missToken));
		float percentage = UnityEngine.Random.value;
		
		if (percentage <= hitChance) {
			--hitToken;
			RefillTokenIfEmpty();
			return true;
		} else {
			--missToken;
			RefillTokenIfEmpty();
			return false;
		}
	}
	
	void RefillTokenIfEmpty () {
		if ((hitToken <= 0) && (missToken <= 0)) {
			hitToken = initialHitToken;
			missToken = initialMissToken;
		}
	}
}
