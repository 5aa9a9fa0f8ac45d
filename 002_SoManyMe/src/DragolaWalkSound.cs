/*
 * Forwards a walk-sound call from this object to its Dragola.
 */
using UnityEngine;

public class DragolaWalkSound : MonoBehaviour
{
	public Dragola dragola;
	
	public void WalkSound()
	{
		dragola.PlayWalkSound();
	}
}
