/*
 * Friend pickup that grows the world's countFargos. With useProfile it also records the friend in
 * the profile and reports achievements. It spawns a new fargo at the item when the player is the
 * fargo, then reloads the fargo bridge. OnResetLevel undoes a pickup that the profile does not
 * hold: it decrements the count and restores the idle visuals.
 */
using System.Collections;
using SoManyMe;
using UnityEngine;

public class FriendItem : MonoBehaviour, IResettable
{
	public bool debug = false;
	public bool resettable = false;

	public int friendId;
	/// <summary>
	/// When false, pickups are never saved, Awake never hides the item, and the count comes only
	/// from the world.
	/// </summary>
	public bool useProfile = true;

	public Animation clip;
	public ParticleSystem idleEffect;
	public ParticleSystem pickupEffect;
	public SFXSet sound;
	public SFX pickupSound;

	bool mIsPicked;

	void Awake()
	{
		if (debug) return;
		if (useProfile) {
			int key = World.current.levelKey;
			Profile profile = Preference.profile;
			if (profile.HasAcquiredLevelFriend(key, friendId)) {
				SMMTools.SetActive(gameObject, false);
				return;
			}
		}
		
		if (resettable) {
			World.current.AddResettable(this);
		}
	}
	
	/// <summary>
	/// Unlike the other pickups, this one has no layer check, so any collider triggers it.
	/// </summary>
	void OnTriggerEnter(Collider collider)
	{
		if (mIsPicked) return;

		mIsPicked = true;
		StartCoroutine(PickUp());
	}

	IEnumerator PickUp()
	{
		AcquireItem();
		idleEffect.Stop(true);
		pickupEffect.Play(true);
		clip.Play("pickup");

		sound.Play(pickupSound);

		// The two waits total 1.3 s before cleanup.
		yield return new WaitForSeconds(0.3f);

		yield return new WaitForSeconds(1.0f);

		sound.RemoveAllSources();
		
		SMMTools.SetActive(gameObject, false);
	}

	void AcquireItem()
	{
		int numAcquiredFriends = World.current.countFargos;

		if (useProfile) {
			// The count is the larger of the world count and the profile chapter count plus one.
			// Example: world 2, profile 4 gives max(2, 5) = 5, and countFargos then becomes 6.
			numAcquiredFriends = Mathf.Max(numAcquiredFriends, Preference.profile.CountAcquiredChapterFriends(World.current.chapterKey) + 1);
			
			int levelKey = World.current.levelKey;
		
			Profile profile = Preference.profile;
			profile.AcquireLevelFriend(levelKey, friendId);
			profile.ReportAchievementScore(Achievement.SCORE_COLLECT_ME, (byte) profile.CountAcquiredFriends());
			profile.ReportCompletionAchievementScore();
			profile.Commit();
		}
		
		World.current.countFargos = numAcquiredFriends + 1;
		// A new fargo spawns only when the controlled player is the fargo itself.
		if (World.current.player == World.current.fargo) {
			World.current.fargo.OnAcquireNewFriend();
			World.current.SpawnFargo(transform.position);
		}

		World.current.ReloadFargoBridge();
	}

	public void OnResetLevel()
	{
		// Items that were never picked need no restoring.
		if (!mIsPicked) return;

		if (useProfile) {
			int key = World.current.levelKey;
			Profile profile = Preference.profile;
			// Friends already in the profile stay hidden through resets.
			if (profile.HasAcquiredLevelFriend(key, friendId)) {
				SMMTools.SetActive(gameObject, false);
				return;
			}
		}
		
		int count = World.current.countFargos;
		// Undoes one increment made during the pickup.
		World.current.countFargos = (count - 1);

		SMMTools.SetActive(gameObject, true);
		mIsPicked = false;
		StopAllCoroutines();

		idleEffect.Play(true);
		pickupEffect.Stop(true);

		clip.Rewind();
		clip.Stop();
		// Idle restarts from its beginning after the rewind and stop.
		clip.Play("idle");
		clip.transform.localScale = Vector3.one;
	}
}
