/*
 * On every enable, plays the configured SFX and, optionally, schedules all of the set's sources to
 * return to the pool.
 */
using UnityEngine;
using SoManyMe;

public class SFXOnEnable : MonoBehaviour
{
	public SFX sfx;
	public SFXSet sound;
	public bool autoRemoveSource = true;
	public float removeSourceAfterSeconds = 2f;
	
	void OnEnable ()
	{
		sound.Play(sfx);
		if (autoRemoveSource) {
			// This must follow Play, because Play stops the set's coroutines and would cancel the
			// scheduled removal.
			sound.RemoveAllSources(removeSourceAfterSeconds);
		}
	}
}
