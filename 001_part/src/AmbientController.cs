using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class AmbientController: AmbientProxy
{

	public bool playOnAwake = true;  //start up ambience on awake
	public float playIntervalFrom; // time from which to repeat 
	public float playIntervalTo; // time to which to repeat
	public bool volDecreaseEnabled; // random volume decrease enabled
	public float volDecreaseBy; // value by which to decrease the volume randomly
	public bool volRampEnabled; // volume ramp enabled, 
	public float volRampIntervalFrom; // time from which to ramp the volume 
	public float volRampIntervalTo; // time to which to ramp the volume 
	public float volRampGain; // value of volume gain 
	public float volRampLength; // length of volume gain from min to max to min value
	public float originalVolume; // original volume from the source
	public float waitTime; // simple wait time between playing the source
	public float rampWaitTime; // random ramp time
	public float rampingTime; // actual volume ramping time
	public bool isRamping; // is the volume ramping
	public float volumeScale = 1; // volume scale from the master volume
	private float sourceVolume; // actual source volume
	private float startTime = 2; // initial timing 
	private float stopTime; // stop timing
	private bool awoke;  // block the OnEnable during startup
	private AudioSource audioSource; // cached audio source
	private float nonLoopingResponsiveness = 0.3f;
	private float rampResponsiveness = 0.2f;

	// sets the actual source volume
	void SetSourceVolume(float volume)
	{
		sourceVolume = volume;
		audioSource.volume = volume * volumeScale;
	}

	// simple scale of the volume
	public override void ApplyVolumeScale(float scale)
	{
		volumeScale = scale;
		SetSourceVolume(sourceVolume);
	}

	// awake stuffs
	public override void Awake()
	{
		// The inspector volume is taken as the target, then the source is silenced so the fade in
		// starts from zero.
		audioSource = audio;
		originalVolume = audioSource.volume;
		SetSourceVolume(0);

		// add self to the audio manager
		Bridge.shared.AddAmbient(this);

		// BeginAmbient already fades looping sources in, so a looping source starts two fade
		// coroutines here; both write the same startTime.
		if(playOnAwake)
		{
			BeginAmbient();
			StartCoroutine(FadeInRoutine());
		}
	}

	//handling the loop, start the ramping here
	public override void BeginAmbient()
	{
		if(audioSource.loop)
		{
			audioSource.Play();
			StartCoroutine(FadeInRoutine());
			if(volRampEnabled)StartCoroutine(UpdateRoutine());
		}
		else StartCoroutine(UpdateRoutine());
	}

	// randomize the ramp time
	public override void Start()
	{
		rampWaitTime = Random.Range(volRampIntervalFrom,volRampIntervalTo);
		// Set here, after the OnEnable that follows Awake, so startup does not start a second fade in.
		awoke = true;
	}

	// initiate watting and fade off routine
	public override void FadeOff()
	{
		stopTime = 2f;
		StartCoroutine(FadeOutRoutine());
	}

	// change the volume factor accordingly
	public override void SetMasterVolumeFactor(float factor)
	{
		ApplyVolumeScale(factor);
	}

	// simple full stop of the source sound
	public override void Stop()
	{
		StopAllCoroutines();
		audioSource.Pause();
	}


	public override void FadeOut()
	{
		StopAllCoroutines();
		StartCoroutine(StepFadeOut(1));
	}

	// play the ambience
	public override void Play()
	{
		BeginAmbient();
	}

	// start it up again if the object was turned off and on again
	public override void OnEnable()
	{
		if(!awoke) return;
		if(playOnAwake)StartCoroutine(FadeInRoutine());
	}

	// initial volume fade in
	public override IEnumerator FadeInRoutine()
	{
		// startTime counts 2 down to 0 in 0.2 steps, so volume climbs over about 2 seconds, e.g.
		// 1.2 left gives 0.4 of originalVolume. Stepping 0.2 from 2 may end just below zero,
		// giving slightly more than originalVolume.
		while(startTime > 0)  
		{
			startTime -= rampResponsiveness;
			SetSourceVolume((2-startTime)/2*originalVolume);
			yield return new WaitForSeconds(rampResponsiveness);
		}
	}

	// stop volume fade off
	public override IEnumerator FadeOutRoutine()
	{
		while(stopTime > 0)  
		{
			// Mirrors the fade in: 1.0 left gives half of originalVolume. Deactivating at zero
			// stops the coroutines and resets startTime so the next enable fades in again.
			stopTime -= rampResponsiveness;
			SetSourceVolume(stopTime/2*originalVolume);

			if(stopTime <= 0) 
			{
				gameObject.SetActive(false);
				startTime = 2;
				break;
			}

			yield return new WaitForSeconds(rampResponsiveness);
		}
	}
	
	public override IEnumerator StepFadeOut (float sec) 
	{
		float timer = 0;
		var startSourceVolume = sourceVolume;
		while(true) 
		{ 
			timer += Time.deltaTime;
			// Time based, so the fade lasts sec seconds regardless of frame rate; progress is
			// clamped so the last step lands on exactly zero.
			var progress = Mathf.Clamp01(timer/sec);

			SetSourceVolume(Mathf.Lerp(startSourceVolume, 0, progress));

			if(progress >= 1) 
				break;
			yield return null;
		}
	}

	// handling all the routines, repetition, volume decrease, ramping
	public override IEnumerator UpdateRoutine () 
	{
		// Waits out the fade in before the first repeat or ramp.
		yield return new WaitForSeconds(startTime);

		while(true) 
		{
			if(!audioSource.loop) 
			{
				yield return new WaitForSeconds(waitTime);
				audioSource.Play();

				while(audioSource.isPlaying) 
				{
					yield return new WaitForSeconds(nonLoopingResponsiveness);
				}
				waitTime = Random.Range(playIntervalFrom,playIntervalTo);
				
				// Only lowers the level for the next play, within 0 to volDecreaseBy below
				// originalVolume.
				if(volDecreaseEnabled)
					SetSourceVolume(originalVolume - Random.Range(0,volDecreaseBy));
			}
			else if(volRampEnabled)
			{
				// With loop on and ramping off the while loop never yields, so UpdateRoutine is
				// only started for loops when ramping is enabled.
				yield return new WaitForSeconds(rampWaitTime);
				rampingTime = volRampLength;
				while(rampingTime >= 0) 
				{ 
					float stepPercent;
					float halfLength = volRampLength/2;
					
					// Maps rampingTime to 0 at both ends and 1 at the middle, e.g. length 4: time
					// 1 gives 0.5, time 2 gives 1.
					if(rampingTime <= halfLength)
						stepPercent = Mathf.InverseLerp(0, halfLength, rampingTime);
					else
						stepPercent = 1 - Mathf.InverseLerp(halfLength, volRampLength, rampingTime);
					
					float volumeGained = Mathf.SmoothStep(0, volRampGain, stepPercent);
					
					SetSourceVolume(originalVolume + volumeGained);
					rampingTime -= rampResponsiveness;
					yield return new WaitForSeconds(rampResponsiveness);
				}
				rampWaitTime = Random.Range(volRampIntervalFrom,volRampIntervalTo);
			}
		}
	}

}
