/*
 * Asset describing one music track: an optional intro clip, the main clip, playback timing and
 * volume.
 */
using UnityEngine;

public class Song : ScriptableObject {
	
	public int songId;
	public AudioClip introClip; // optional
	public AudioClip clip;
	public float duplicateDuration;
	public float fadeDuration;
	public float trimHead;
	
	public float volume = 1f;
	public bool loop = true;
	
}
