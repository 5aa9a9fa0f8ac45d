/*
 * Visual-only pickup: a trigger or a direct Pickup call runs a one-time sequence. It stops idle
 * emission, bursts for 0.3 s, and deactivates after 1.3 s. It touches no profile and has no reset.
 */
using System.Collections;
using SoManyMe;
using UnityEngine;

public class PickupItem : MonoBehaviour
{
	public Animation clip;
	public ParticleEmitter idleEffect;
	public ParticleEmitter pickupEffect;
	public ParticleEmitter pickupEffect2;
	public SFXSet sound;
	public SFX pickupSound;
	
	bool mIsPicked;

	#region MonoBehaviour

	void OnTriggerEnter(Collider collider)
	{
		if (mIsPicked) return;
		if (collider.gameObject.layer == 11) return;

		Pickup();
	}

	#endregion

	public Coroutine Pickup()
	{
		return StartCoroutine(StepPickUp());
	}

	IEnumerator StepPickUp()
	{
		// The guard sits inside the coroutine, so direct Pickup calls also run only once.
		if (mIsPicked) {
			yield break;
		}
		mIsPicked = true;

		idleEffect.emit = false;
		pickupEffect.emit = true;
		pickupEffect2.emit = true;
		clip.Play();

		sound.Play(pickupSound);
		yield return new WaitForSeconds(0.3f);

		pickupEffect.emit = false;
		pickupEffect2.emit = false;
		yield return new WaitForSeconds(1.0f);

		sound.RemoveAllSources();
		
		SMMTools.SetActive(gameObject, false);
	}
}
