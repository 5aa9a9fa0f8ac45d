/*
 * Plays one song through two sources: an intro and a loop clip that the intro crossfades into.
 * Each source's output is mVolumeFactor from Turntable × songVolume × playerVolume × the source's
 * own crossfade weight, recomputed by each method that changes a part. Playback runs as a
 * coroutine on loopSource while fades run on this component, so FadeTo can cancel a fade without
 * cancelling playback. Turntable drives it through PlaySong, FadeTo, SetVolumeFactor and StopSong.
 */
using UnityEngine;
using System.Collections;

public class TurntablePlayer : MonoBehaviour
{
	private const int STATE_STOPPED = 0;
	private const int STATE_PLAYING = 1;
	
	public TurntableSource introSource;
	public TurntableSource loopSource;
	
	/// <summary>
	/// Fade level set by FadeTo and reset to 0 by StopSong.
	/// </summary>
	public float playerVolume;
	
	public float songVolume = 1f;
	
	private float mVolumeFactor = 1f;
	
	private int mState = STATE_STOPPED;
	
	public bool IsPlaying ()
	{
		return this.mState == STATE_PLAYING;
	}
	
	public void StopSong ()
	{
		StopAllCoroutines();
		// Coroutines are stopped on all three components because playback and world-volume fades
		// run on the sources.
		loopSource.StopAllCoroutines();
		introSource.StopAllCoroutines();
		
		introSource.StopClip();
		loopSource.StopClip();
		
		playerVolume = 0;
		
		introSource.SetOutputVolume(0f);
		loopSource.SetOutputVolume(0f);
		
		this.mState = STATE_STOPPED;
	}
	
	public void SetVolumeFactor (float factor)
	{
		this.mVolumeFactor = factor;
		
		// Example: factor 0.4, songVolume 0.5, playerVolume 1 and source weight 1 give an output
		// of 0.2.
		float v = this.mVolumeFactor * this.songVolume * playerVolume;
		
		introSource.SetOutputVolume(v * introSource.volume);
		loopSource.SetOutputVolume(v * loopSource.volume);
	}
	
	public void PlaySong (Song song, bool playIntro)
	{
		StopAllCoroutines();
		
		// Marked playing at once, before the clips start, so Turntable's next song change sees
		// this player as active and fades it out.
		this.mState = STATE_PLAYING;
		
		loopSource.StopAllCoroutines();
		loopSource.StartCoroutine(StepPlaySong (song, playIntro));
	}
	
	public Coroutine FadeTo (float volume, float sec)
	{
		StopAllCoroutines();
		return StartCoroutine(StepFadeTo (volume, sec));
	}
	
	private IEnumerator StepFadeTo (float volume, float sec)
	{
		// A zero or negative length jumps straight to the target volume.
		if(sec <= 0f) {
			this.playerVolume = volume;
			
			float finalLoopVolume = this.mVolumeFactor * this.songVolume * this.playerVolume;
			introSource.SetOutputVolume(finalLoopVolume * introSource.volume);
			loopSource.SetOutputVolume(finalLoopVolume * loopSource.volume);
			
		} else {
			
			float timer = 0f;
			float start = playerVolume;
			
			while (true) {
				
				float dt = Time.deltaTime / Time.timeScale;
				timer += dt;
				
				float progress = Mathf.Clamp01(timer / sec);
				
				this.playerVolume = Mathf.Lerp(start, volume, progress);
				
				float finalLoopVolume = this.mVolumeFactor * this.songVolume * this.playerVolume;
				introSource.SetOutputVolume(finalLoopVolume * introSource.volume);
				loopSource.SetOutputVolume(finalLoopVolume * loopSource.volume);
				
				if(progress >= 1f) {
					break;
				}
				yield return null;
			}
		}
		
		// Fading to 0 ends in StopSong, which stops the clips and marks the player stopped.
		if(volume <= 0) {
			this.StopSong();
		}
	}
	
	private IEnumerator StepWaitForRealSeconds (float sec)
	{
		float endTime = Time.realtimeSinceStartup + sec;
		while(true) {
			if(endTime <= Time.realtimeSinceStartup)
				break;
			yield return null;
		}
	}
	
	private IEnumerator StepPlaySong (Song song, bool playIntro)
	{
		this.songVolume = song.volume;
		
		introSource.source.clip = song.introClip;
		loopSource.source.clip = song.clip;
		
		// StopClip also clears AudioSource.loop, so the loop clip plays once; repeating it is left
		// to Turntable.
		introSource.StopClip();
		loopSource.StopClip();
		
		if(playIntro && song.introClip != null) {
			// Play intro
			introSource.volume = 1f;
			introSource.SetOutputVolume(this.mVolumeFactor * playerVolume * songVolume * introSource.volume);
			introSource.source.Play();
			// trimHead is applied after Play to skip the start of the intro.
			introSource.source.time = song.trimHead;
			
			// The loop clip starts duplicateDuration seconds before the intro ends, so the two
			// overlap during the crossfade.
			yield return loopSource.StartCoroutine(StepWaitForRealSeconds(song.introClip.length - song.duplicateDuration));

			loopSource.volume = 0f;
			loopSource.SetOutputVolume(this.mVolumeFactor * playerVolume * songVolume * loopSource.volume);
			loopSource.source.Play();
			yield return loopSource.StartCoroutine(this.StepFadeIntroToLoop(song.fadeDuration));
		} else {
			loopSource.volume = 1f;
			loopSource.SetOutputVolume(this.mVolumeFactor * playerVolume * songVolume * loopSource.volume);
			loopSource.source.Play();
			loopSource.source.time = song.trimHead;
		}
	}
	
	private IEnumerator StepFadeIntroToLoop (float sec)
	{
		if(sec <= 0f) {
			introSource.volume = 0f;
			loopSource.volume = 1f;
			
			float t = this.mVolumeFactor * songVolume * playerVolume;
			introSource.SetOutputVolume(t * introSource.volume);
			loopSource.SetOutputVolume(t * loopSource.volume);			
		} else {
		
			float timer = 0f;
			
			while (true) {
				
				float dt = Time.deltaTime / Time.timeScale;
				timer += dt;
				
				float progress = Mathf.Clamp01(timer / sec);
				
				// Weights move linearly in opposite directions; halfway through a 2 s fade both
				// are 0.5, each scaled by the player volume.
				loopSource.volume = progress;
				introSource.volume = 1f - progress;
	
				float t = this.mVolumeFactor * songVolume * playerVolume;
				introSource.SetOutputVolume(t * introSource.volume);
				loopSource.SetOutputVolume(t * loopSource.volume);
	
				if(progress >= 1f) {
					break;
				}
				yield return null;
			}
		}
	}
}
