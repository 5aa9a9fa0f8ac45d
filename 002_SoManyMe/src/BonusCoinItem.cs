/*
 * A collectible coin tied to one coin slot of the current level. Awake hides it if the slot is
 * beyond the level's coin total or already acquired in the profile, and otherwise registers it for
 * level resets. A trigger contact marks it picked, optionally commits it to the profile, notifies
 * the delegate and plays the pickup coroutine. OnResetLevel restores an uncommitted coin to its
 * idle state.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class BonusCoinItem : MonoBehaviour, IResettable{

	public bool debug;

	public int coinId;
	
	public Transform body;
	
	public Animation clip;
	
	public ParticleSystem	idleEffect;

	public ParticleEmitter pickupEffect;
	
	public ParticleEmitter pickupEffect2;
	
	public SFX pickupSound;

	public SFXSet sound;

	public bool autoCommit;

	private bool mIsPicked;

	private BonusCoinItemDelegate mDelegate;

	public bool HasPicked()
	{
		return mIsPicked;
	}

	void OnTriggerEnter(Collider collider)
	{
		if (mIsPicked)
		{
			return;
		}
		
		if (collider.gameObject.layer == 11)
		{
			return;
		}

		mIsPicked = true;

		// Without autoCommit the coin is only marked picked here, so OnResetLevel finds it absent
		// from the profile and brings it back.
		if (autoCommit)
		{
			Preference.profile.AcquireLevelCoin(World.current.levelKey, coinId);
			Preference.profile.Commit();
			World.current.gui.ShowWallet();
		}

		if (mDelegate != null)
		{
			mDelegate.OnBonusCoinItemPickUp(this);
		}

		PickUp();
	}

	/// <summary>
	/// Returns the Coroutine so a caller can yield until the 1.3 s effect sequence ends.
	/// </summary>
	public Coroutine PickUp()
	{
		return StartCoroutine(StepPickUp());
	}

	private IEnumerator StepPickUp()
	{
		idleEffect.Stop(false);
		
		pickupEffect.emit = true;
		pickupEffect2.emit = true;
		
		clip.Play();
		
		sound.Play(pickupSound);
		
		yield return new WaitForSeconds(.3f);
		
		pickupEffect.emit = false;
		pickupEffect2.emit = false;
		
		yield return new WaitForSeconds(1f);
		
		sound.RemoveAllSources();
		SMMTools.SetActive(gameObject, false);
	}

	void Awake()
	{
		if (debug)
		{
			return;
		}

		int lv = World.current.levelKey;

		Profile u = Preference.profile;
		int total = Level.GetTotalCoins(lv);
		// With a total of 3 coins, ids 0 to 2 stay and id 3 is hidden.
		if (coinId >= total)
		{
			SMMTools.SetActive(gameObject, false);
			return;
		}
		
		
		if (u.HasAcquiredLevelCoin(lv, coinId))
		{
			mIsPicked = true;
			
			SMMTools.SetActive(gameObject, false);
			return;
		}
		else
		{
			mIsPicked = false;
		}

		World.current.AddResettable(this);
	}

	public void OnResetLevel()
	{
		int lv = World.current.levelKey;
		Profile u = Preference.profile;
		
		if (u.HasAcquiredLevelCoin(lv, coinId))
		{
			mIsPicked = true;
			SMMTools.SetActive(gameObject, false);
		}
		else
		{
			SMMTools.SetActive(gameObject, true);
			if (mIsPicked)
			{
				StopAllCoroutines();
				pickupEffect.emit = false;
				pickupEffect2.emit = false;
				mIsPicked = false;
				// Rewind then Stop returns the pickup clip to its first frame, and the scale is
				// forced back to one before the idle particles restart.
				clip.Rewind();
				clip.Stop();
				clip.transform.localScale = Vector3.one;
				idleEffect.Play(true);
			}
		}
	}

	public void SetDelegate(BonusCoinItemDelegate sender)
	{
		mDelegate = sender;
	}
}
