/*
 * Minimal pickup: it plays a sound, hides the plane, stops the particle system, and deactivates
 * itself 1 s later. It runs once.
 */
using UnityEngine;
using System.Collections;

public class PickupItem2 : MonoBehaviour
{
	public Transform body;
	public GameObject plane;
	public ParticleSystem particle;

	bool mIsPicked;

	public SFXSet sound;
	public SFX pickupSound;

	void OnTriggerEnter(Collider collider)
	{
		if (mIsPicked) return;
		if (collider.gameObject.layer == 11) return;

		Pickup();
	}

	public Coroutine Pickup()
	{
		return StartCoroutine(StepPickUp());
	}

	IEnumerator StepPickUp()
	{
		// Guarded inside the coroutine, so repeated Pickup calls end immediately.
		if (mIsPicked) {
			yield break;
		}
		mIsPicked = true;

		sound.Play(pickupSound);
		SMMTools.SetActive(plane, false);
		particle.Stop(true);

		yield return new WaitForSeconds(1.0f);
		
		sound.RemoveAllSources();
		
		SMMTools.SetActive(gameObject, false);
	}
}
