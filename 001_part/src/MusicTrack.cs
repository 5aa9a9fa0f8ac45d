using System;
using UnityEngine;

[Serializable]
public class MusicTrack: MonoBehaviour
{
	public int trackId; // id
	public AudioClip musicTrack; // actual track (audioClip)
	/// <summary>
	/// Gain for this track, 1 keeps the clip level.
	/// </summary>
	public float volume = 1f; // simple volume gain

}
