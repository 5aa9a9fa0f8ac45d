/*
 * Wraps an AudioSource; volume is a 0–1 crossfade weight that TurntablePlayer multiplies into the
 * output volume.
 */
using UnityEngine;

public class TurntableSource : MonoBehaviour
{
	public AudioSource source;
	public float volume;
	
	public void StopClip ()
	{
		this.source.Stop();
		this.source.loop = false;
		this.volume = 0f;
	}
	
	public void SetOutputVolume (float v)
	{
		this.source.volume = v;
	}
}
