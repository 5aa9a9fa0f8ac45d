/*
 * Fades a looping AudioSource in and out in response to SoundOn and SoundOff, and can also ramp
 * pitch between lowestPitch and the source's original pitch. Start records the original volume and
 * pitch and silences the source. Update then either snaps the volume on or off, or steps it at a
 * fixed rate each frame, starting playback when turned on and stopping it once the volume has
 * faded to zero.
 */
using System;
using UnityEngine;

[Serializable]
public class SSContinuousSound : MonoBehaviour {
	
	public bool volumeFadeMode = true;
	public float fadeTime = 1f;
	
	public bool pitchFadeMode = false;
	public float lowestPitch;
	
	private bool activated;
	
	private float originalVolume;
	private float originalPitch;
	
	// Use this for initialization
	void Start()
	{	
		if(audio)
		{
			originalVolume = audio.volume;
			originalPitch = audio.pitch;
			
			audio.loop = true;
			audio.volume = 0f;
			if(pitchFadeMode)
			{
				audio.pitch = lowestPitch;
			}
			
			if(lowestPitch > originalPitch)
			{
				lowestPitch = originalPitch;
			}
		}
		else
		{
			Debug.LogError("Attach an AudioSource!", gameObject);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{	
		if (!audio) {
			return;
		}
		
		if(!volumeFadeMode)
		{	// Check the activated state
			if(activated) 
			{			
				audio.volume = originalVolume;
			}
			else 
			{
				// Reset the audio volume to 0
				audio.volume = 0f;
			}
		}
		else
		{	if(activated) 
			{
				if(audio.isPlaying)
				{	
					// Adds originalVolume/fadeTime per second: with a volume of 0.8 and a fadeTime
					// of 1 at 60 fps, that is about 0.013 per frame, reaching full volume in
					// roughly one second before the clamp below.
					audio.volume += originalVolume * (Time.deltaTime / fadeTime);
					if(pitchFadeMode)
					{
						audio.pitch += (originalPitch - lowestPitch) * (Time.deltaTime / fadeTime);
					}
					
					if(audio.volume >= originalVolume)
					{
						if(pitchFadeMode)
						{
							audio.pitch = originalPitch;
						}
						audio.volume = originalVolume;
					}
				}
				else
				{
					audio.Play();
				}
			}
			else if(!activated && audio.isPlaying)
			{
				audio.volume -= originalVolume * (Time.deltaTime / fadeTime);
				if(pitchFadeMode)
				{
					audio.pitch -= (originalPitch - lowestPitch) * (Time.deltaTime / fadeTime);
				}
				
				if(audio.volume <= 0f)
				{
					audio.volume = 0f;
					if(pitchFadeMode)
					{
						audio.pitch = lowestPitch;
					}
					audio.Stop();
				}
			}
		}
	}
	
	public void SoundOn()
	{
		activated = true;
	}
	
	public void SoundOff()
	{
		activated = false;
	}
}
