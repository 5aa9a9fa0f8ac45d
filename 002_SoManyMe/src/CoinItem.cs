/*
 * Coin pickup for one level's coin set, stored per level in the saved profile. Awake hides the
 * coin when its coinId is past the level's coin count or the profile already has it. Otherwise it
 * registers for level resets when resettable is set. A trigger hit sets mIsPicked, records the
 * coin, then runs the timed effect sequence that ends by deactivating the object. OnResetLevel
 * reverts uncommitted profile changes, then lets the profile decide whether the coin comes back.
 */
using System.Collections;
using SoManyMe;
using UnityEngine;

public class CoinItem : MonoBehaviour, IResettable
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

	/// <summary>
	/// Set on the first valid trigger and cleared only in OnResetLevel, so a coin can be collected
	/// once per attempt.
	/// </summary>
	bool mIsPicked = false;
	/// <summary>
	/// When false, the coin stays an uncommitted profile change, so the Revert in OnResetLevel can
	/// undo it.
	/// </summary>
	public bool autoCommit = true;

	void OnTriggerEnter(Collider collider)
	{
		if (mIsPicked) return;
		// Colliders on layer 11 never collect the coin.
		if (collider.gameObject.layer == 11) return;

		// Set before acquiring, so further trigger events during the 1.3 s animation return at the
		// check above.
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
		
		// Emitters burst for 0.3 s, then 1.0 s more passes before sound cleanup and deactivation.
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

		int numCoins = Level.GetTotalCoins(levelKey);
		// coinId is zero-based: with 3 coins in the level, ids 0 to 2 stay and id 3 is hidden.
		if (coinId >= numCoins) {
			SMMTools.SetActive(gameObject, false);
			return;
		}

		if (profile.HasAcquiredLevelCoin(levelKey, coinId)) {
			SMMTools.SetActive(gameObject, false);
			return;
		}

		if (resettable) {
			World.current.AddResettable(this);
		}
	}

	private void AcquireItem()
	{
		int levelKey = World.current.levelKey;
		int chapterKey = World.current.chapterKey;

		Profile profile = Preference.profile;

		profile.AcquireLevelCoin(levelKey, coinId);
		if (autoCommit) {
			profile.Commit();
		}

		World.current.gui.ShowWallet();
	}

	public void OnResetLevel()
	{
		int key = World.current.levelKey;
		Profile profile = Preference.profile;

		// Pending changes, such as an uncommitted coin, are reverted and the wallet redrawn with
		// the restored count.
		if (profile.dirty) {
			profile.Revert();
			World.current.gui.ShowWallet();
		}

		if (profile.HasAcquiredLevelCoin(key, coinId)) {
			SMMTools.SetActive(gameObject, false);
		} else {
			SMMTools.SetActive(gameObject, true);
			// The coin was picked but is not in the profile, so the pickup coroutine is stopped
			// and the idle visuals are rebuilt.
			if (mIsPicked) {
				mIsPicked = false;

				StopAllCoroutines();
				pickupEffect.emit = false;
				pickupEffect2.emit = false;

				clip.Rewind();
				clip.Stop();
				clip.transform.localScale = Vector3.one;

				idleEffect.Play(true);
			}
		}
	}
}
