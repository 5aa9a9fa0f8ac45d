/*
 * Plays one-shot SFX on a single AudioSourceObject after checking the clip's throttle, probability
 * and global slot limits, and stops it by deactivating its GameObject.
 */
using UnityEngine;
using System.Collections;

public class TurntableSFXSet : MonoBehaviour
{
	public AudioSourceObject audioSourceObject;
	
	public AudioPriority audioPriority = AudioPriority.General;	
	
	public void StopAllSounds (float sec)
	{
		this.StopAllCoroutines();
		
		// Coroutines can't start on an inactive object, so a set that is already stopped is left
		// as is.
		if(this.gameObject.activeInHierarchy)
			this.StartCoroutine(this.StepStopAllSounds(sec));
	}
	
	public void StopAllSounds ()
	{
		this.audioSourceObject.sound.Stop();
		
		this.gameObject.SetActive(false);
	}
	
	private IEnumerator StepStopAllSounds (float sec)
	{
		yield return new WaitForSeconds(sec);
		this.StopAllSounds();
	}
	
	public Coroutine FadeIn (float sec)
	{
		return this.audioSourceObject.FadeIn(sec);
	}
	
	public Coroutine FadeOut (float sec)
	{
		return this.audioSourceObject.FadeOut(sec);		
	}
	
	public AudioSourceObject Play (SFX sfx)
	{
		return this.Play(sfx, 0f);
	}
	
	public AudioSourceObject Play (SFX sfx, float delaySeconds)
	{
		if(sfx == null) {
			Debug.LogError("Null sfx!");
			return null;
		}
		
		// Throttle example: with delay 0.5 and a play at Time.time 10, plays before 10.5 are
		// dropped.
		if(sfx.delay > 0) {
			if(sfx.delayTimer > Time.time)
				return null;
			
			sfx.delayTimer = Time.time + sfx.delay;
		}
		
		if(sfx.DecideProbability () == false)
			return null;
		
		if(World.current.audioPool == null)
			return null;
		
		if(sfx.globalSlot > 0) {
			if(World.current.audioPool.TryAllocateAndReleaseGlobalSlot (sfx.globalSlot, sfx.globalSlotLimit, 0.05f) == false)
				return null;
		}
		
		// Cancels any pending delayed stop so it can't cut off this new sound.
		this.StopAllCoroutines();
		this.gameObject.SetActive(true);
		
		sfx.persist = false;
		this.audioSourceObject.PlayClip (sfx, (int)this.audioPriority, delaySeconds);
		
		return this.audioSourceObject;
	}
}
