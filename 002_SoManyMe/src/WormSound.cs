/*
 * Plays the assigned sound once, through the SFX set, on Start.
 */
using UnityEngine;

public class WormSound : MonoBehaviour
{
	public SFX wormSound;

	public SFXSet sound;

	void Start()
	{
		sound.Play(wormSound);
	}
}
