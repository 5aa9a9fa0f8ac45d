/*
 * Costume pickup. Awake resolves the costume key from the level and costumeIndex, or uses a fixed
 * key in debug mode. It hides the item when no costume is assigned or the profile already marks it
 * acquired. On the first trigger hit, the profile status is updated, an achievement score is
 * reported and committed, and the GUI shows the costume. The effect sequence then deactivates the
 * object after about 1.3 s. There is no reset support.
 */
using System.Collections;
using SoManyMe;
using UnityEngine;

public class CostumeItem : MonoBehaviour
{
	public bool debug = false;

	/// <summary>
	/// A value of 0 means no costume, and Awake looks the key up only while it is still 0.
	/// </summary>
	int mCostumeKey = 0;
	public int costumeIndex;

	public Animation clip;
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
		StartCoroutine(PickUp());
	}

	private IEnumerator PickUp()
	{
		// Profile changes are made at the start of the coroutine, before any effect plays.
		AcquireItem();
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
		if (debug) {
			mCostumeKey = Costume.NINJA;
			return;
		}

		if (mCostumeKey == 0) {
			int levelKey = World.current.levelKey;
			mCostumeKey = Level.GetCostumeKey(levelKey, costumeIndex);
		}

		// Level returned 0 for this index, meaning the level has no costume in that slot.
		if (mCostumeKey == 0) {
			SMMTools.SetActive(gameObject, false);
			return;
		}

		Profile profile = Preference.profile;
		// Status is a bit set, and only the ACQUIRED bit is tested here.
		bool hasAcquired = (profile.GetCostumeStatus(mCostumeKey) & Costume.ACQUIRED) > 0;
		if (hasAcquired) {
			SMMTools.SetActive(gameObject, false);
			return;
		}
	}

	void AcquireItem()
	{
		Profile profile = Preference.profile;

		byte costumeStatus = profile.GetCostumeStatus(mCostumeKey % 1024);
		// When the IN_INVENTORY bit is clear, the status is replaced by IN_INVENTORY alone, and
		// any other bits are dropped.
		if ((costumeStatus & Costume.IN_INVENTORY) <= 0) {
			costumeStatus  = Costume.IN_INVENTORY;
		}
		profile.SetCostumeStatus(mCostumeKey, costumeStatus);

		// The score is the number of acquired costumes, cast to byte.
		profile.ReportAchievementScore(Achievement.SCORE_COLLECT_COSTUME, (byte) profile.CountAcquiredCostumes());

		profile.Commit();

		World.current.gui.ShowCostume(mCostumeKey);
	}
}
