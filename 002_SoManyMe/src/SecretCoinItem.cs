/*
 * Secret coin tracked in the profile by coinId alone, with no level key. Awake hides it when
 * already acquired; otherwise it registers for resets if resettable is set. A pickup always
 * commits at once. OnResetLevel acts only while the profile has uncommitted changes, and then
 * shows or hides the coin from the profile.
 */
using System.Collections;
using SoManyMe;
using UnityEngine;

public class SecretCoinItem : MonoBehaviour, IResettable
{
	public bool debug = false;
	public bool resettable = false;
	public int coinId;

	public Animation clip;
	public ParticleSystem idleEffect;
	public ParticleEmitter pickupEffect;
	public ParticleEmitter pickupEffect2;
	public SFX pickupSound;
	public SFXSet sound;

	bool mIsPicked = false;

	void OnTriggerEnter(Collider collider)
	{
		if (mIsPicked) return;
		if (collider.gameObject.layer == 11) return;

		mIsPicked = true;
		AcquireItem();
		PickUp();
	}

	public Coroutine PickUp()
	{
		return StartCoroutine(StepPickUp());
	}

	IEnumerator StepPickUp()
	{
		idleEffect.Stop(false);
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

	void Awake()
	{
		if (debug) return;

		int levelKey = World.current.levelKey;
		Profile profile = Preference.profile;

		if (profile.HasAcquiredSecretCoin(coinId)) {
			SMMTools.SetActive(gameObject, false);
			return;
		}

		if (resettable) {
			World.current.AddResettable(this);
		}
	}

	private void AcquireItem()
	{
		Profile profile = Preference.profile;

		profile.AcquireSecretCoin(coinId);
		// Committed immediately; there is no autoCommit option here.
		profile.Commit();

		World.current.gui.ShowWallet();
	}

	public void OnResetLevel()
	{
		Profile profile = Preference.profile;

		// With no pending profile changes, a reset leaves the coin exactly as it is.
		if (profile.dirty) {
			if (profile.HasAcquiredSecretCoin(coinId)) {
				SMMTools.SetActive(gameObject, false);
			} else {
				SMMTools.SetActive(gameObject, true);
				// Restores only the animation, scale and idle effect. The coroutine and emitters
				// are not touched here.
				if (mIsPicked) {
					mIsPicked = false;

					clip.Rewind();
					clip.Stop();
					clip.transform.localScale = Vector3.one;

					idleEffect.Play(true);
				}
			}
		}
	}
}
