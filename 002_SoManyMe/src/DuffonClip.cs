/*
 * Passes the wing-up sound call from this object to its Duffon.
 */
using UnityEngine;

public class DuffonClip:MonoBehaviour
{
	public Duffon duffon;
	
	public void PlayWingUpSound()
	{
		duffon.PlayWingUpSound();
	}
}
