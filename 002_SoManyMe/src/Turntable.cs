/*
 * Persistent music and sound hub: the first instance survives scene loads and is reached through
 * Turntable.shared. Songs alternate between two TurntablePlayer objects, so one can fade in while
 * the other fades out. Looping songs repeat by restarting the clip on the idle player
 * duplicateDuration seconds before the active copy ends. Master volume (0–100) and a 0–1 world
 * volume combine into one factor pushed to both players, and one-shot sounds alternate between two
 * TurntableSFXSet objects.
 */
using UnityEngine;
using System.Collections;

public class Turntable : MonoBehaviour
{
	public static Turntable shared;
	
	private byte mMasterVolume = 100; // 0 to 100
	
	private float mVolumeFactor = 1f;	
	private float mWorldVolume = 1f;
	
	public Transform body;
	
	private const int PLAYER_A = 0;
	private const int PLAYER_B = 1;
	
	/// <summary>
	/// Which player the next song or loop repeat will use; flipped on every start so the two
	/// players alternate.
	/// </summary>
	private int mNextPlayer = PLAYER_A;
	
	public TurntablePlayer playerA;
	public TurntablePlayer playerB;	
	
	// StateConstants
	private const int STATE_STOPPED = 0;
	private const int STATE_PLAYING = 1;
	
	private int mState = STATE_STOPPED;		
	
	/// <summary>
	/// songId of the current song, 0 after a stop or fade-out; PlaySong compares against it to
	/// ignore requests for the song already running.
	/// </summary>
	private int mSongId = 0;
	
	private int mNextSoundPlayer = PLAYER_A;
	public TurntableSFXSet soundSourceA;
	public TurntableSFXSet soundSourceB;
	
	public float fadeLength = 1f;
	
	void Awake ()
	{
		if(Turntable.shared == null) { // If shared doesn't exist, then this is the first one.
			body.parent = null;
			DontDestroyOnLoad(gameObject);
			Turntable.shared = this;				
		} else {
			// Later instances, such as one in a scene loaded again, are switched off so only the
			// shared one drives the audio.
			SMMTools.SetActive(gameObject, false);
		}
	}

	private void ReloadVolume ()
	{
		// Example: master 50 and world 0.8 give 0.5 * 0.8 = 0.4, which each player multiplies by
		// its song and fade volumes.
		this.mVolumeFactor = ((float)this.mMasterVolume / 100f) * this.mWorldVolume;

		this.playerA.SetVolumeFactor (this.mVolumeFactor);
		this.playerB.SetVolumeFactor (this.mVolumeFactor);
	}
	
	public void SetMasterVolume (byte volume)
	{
		if(this.mMasterVolume == volume)
			return;
		
		this.mMasterVolume = volume;
		
		this.ReloadVolume ();
	}
	
	public float GetWorldVolume ()
	{
		return this.mWorldVolume;
	}
	
	public void SetWorldVolume (float volume)
	{
		this.mWorldVolume = volume;
		this.ReloadVolume ();
	}
	
	public Coroutine PlaySong (Song song)
	{
		return this.PlaySong (song, this.fadeLength);
	}

	public Coroutine PlaySong (Song song, float fadeLength)
	{
		// A null song fades out using the component's fadeLength, not the fadeLength argument.
		if(song == null) {
			this.FadeOut ();
			return null;
		}
		
		// Requesting the song already set returns null without restarting or refading it.
		if(this.mSongId == song.songId)
			return null;
		
		this.mSongId = song.songId;
		
		// Cancels any earlier StepPlaySong, including its endless loop-repeat cycle, before the
		// new one starts.
		StopAllCoroutines();
		return StartCoroutine(StepPlaySong (song, fadeLength));
	}
	
	private IEnumerator StepWaitForRealSeconds (float sec)
	{
		// Waits on realtimeSinceStartup so fades and loop timing keep going when Time.timeScale is
		// changed or zero.
		float endTime = Time.realtimeSinceStartup + sec;
		while(true) {
			if(endTime <= Time.realtimeSinceStartup)
				break;
			yield return null;
		}
	}
	
	private IEnumerator StepPlaySong (Song song, float fadeLength)
	{
		TurntablePlayer player;
		TurntablePlayer otherPlayer;
		
		if(this.mNextPlayer == PLAYER_A) {
			player = this.playerA;
			otherPlayer = this.playerB;
			this.mNextPlayer = PLAYER_B;	
		} else {
			player = this.playerB;
			otherPlayer = this.playerA;
			this.mNextPlayer = PLAYER_A;
		}

		// The previous song fades out fully before the new one starts, so song changes are
		// sequential rather than overlapping.
		if(otherPlayer.IsPlaying()) {
			otherPlayer.FadeTo(0f, fadeLength);
			yield return StartCoroutine(StepWaitForRealSeconds(fadeLength));
		} else {
			yield return null;
			yield return null;
		}

		// The first play includes the intro clip when the song has one; FadeTo raises this player
		// from its current volume to full over fadeLength.
		player.PlaySong(song, true);
		player.FadeTo(1f, fadeLength);

		if(song.loop) {
			if(song.introClip != null) {
				// Waits until duplicateDuration seconds before the intro ends, matching when
				// TurntablePlayer starts the loop clip.
				yield return StartCoroutine(StepWaitForRealSeconds(song.introClip.length - song.duplicateDuration));	
			}			

			// Example: a 30 s clip with duplicateDuration 2 restarts every 28 s, so consecutive
			// copies overlap by 2 s while they crossfade over fadeDuration.
			float loopDuration = song.clip.length;
			loopDuration -= song.duplicateDuration;
			while(true) {
				yield return StartCoroutine(StepWaitForRealSeconds(loopDuration));
				
				if(this.mNextPlayer == PLAYER_A) {
					player = this.playerA;
					otherPlayer = this.playerB;
					this.mNextPlayer = PLAYER_B;	
				} else {
					player = this.playerB;
					otherPlayer = this.playerA;
					this.mNextPlayer = PLAYER_A;
				}				
				
				// The new copy starts silent and rises while the previous player fades to 0, which
				// stops it once that fade ends.
				player.playerVolume = 0f;
				player.PlaySong(song, false);
				player.FadeTo(1f, song.fadeDuration);
				otherPlayer.FadeTo(0f, song.fadeDuration);
			}
		}
	}
	
	public void StopSong () {
		StopAllCoroutines();
		
		this.mSongId = 0;
		this.playerA.StopSong();
		this.playerB.StopSong();
		this.mState = STATE_STOPPED;		
	}
	
	public void FadeOut () {
		this.FadeOut (this.fadeLength);
	}
	
	public void FadeOut (float sec) {
		StopAllCoroutines();
		
		this.mSongId = 0;
		this.mState = STATE_STOPPED;
		
		this.playerA.FadeTo(0f, sec);
		this.playerB.FadeTo(0f, sec);
	}
	
	public Coroutine FadeWorldVolumeTo (float volume, float sec)
	{
		// Runs on playerA's intro source instead of this component, so Turntable's own
		// StopAllCoroutines in PlaySong, StopSong and FadeOut leaves it running; playerA.StopSong,
		// which stops that source's coroutines, does end it.
		this.playerA.introSource.StopAllCoroutines();
		return this.playerA.introSource.StartCoroutine(this.StepFadeWorldVolumeTo(volume, sec));
	}
	
	private IEnumerator StepFadeWorldVolumeTo (float volume, float sec)
	{
		// start is read once, so the fade is linear from the volume at call time.
		float start = Turntable.shared.GetWorldVolume();
		
		if(Mathf.Approximately(start, volume))
			yield break;
		
		float timer = 0f;
		while (true) {
			
			// Dividing by timeScale turns scaled frame time back into real time, matching the
			// real-second waits used for songs.
			float dt = Time.deltaTime / Time.timeScale;
			timer += dt;
			
			float progress = Mathf.Clamp01(timer / sec);
			
			float v = Mathf.Lerp(start, volume, progress);
			
			this.SetWorldVolume(v);
			
			if(progress >= 1f) {
				break;
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Alternates between the two sound sets so a new sound doesn't cut off the one just started;
	/// returns the set used even if Play declined to play.
	/// </summary>
	public TurntableSFXSet PlaySound (SFX sfx)
	{
		if(this.mNextSoundPlayer == PLAYER_A) {
			this.soundSourceA.Play(sfx);
			this.mNextSoundPlayer = PLAYER_B;
			return this.soundSourceA;
		}
		
		this.soundSourceB.Play(sfx);
		this.mNextSoundPlayer = PLAYER_A;
		return this.soundSourceB;				
	}
	
	public void StopAllSounds ()
	{
		this.soundSourceA.StopAllSounds();
		this.soundSourceB.StopAllSounds();
	}
	
	public void StopAllSounds (float sec)
	{
		this.soundSourceA.StopAllSounds(sec);
		this.soundSourceB.StopAllSounds(sec);
	}
}
