/*
 * A bubble that carries a bonus coin. On first contact it disables its trigger, flies to the
 * coin's position, pops with a sound and a spawned effect, hides itself, and reveals the linked
 * BonusCoinItem if the profile doesn't already hold that coin. Start hides the coin so it stays
 * out of play until the bubble pops, and OnResetLevel returns the bubble to its spawn point.
 * coinPlane is shown only while the coin is still unacquired.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class BubbleCoinItem : MonoBehaviour, IResettable {
	
	public Transform		body;

	public Collider			bodyTrigger;

	private Vector3			mSpawnPoint;

	public BonusCoinItem	bonusCoin;

	public GameObject		coinPlane;

	public SFX				pickupSound;
	public SFX				explodeSound;
	public SFXSet			sound;

	private bool mHasTouched;

	public float flySpeed = 5f;

	public bool HasPicked()
	{
		return mHasTouched;
	}

	void OnTriggerEnter(Collider collider)
	{
		if (mHasTouched)
		{
			return;
		}
		
		if (collider.gameObject.layer == 11)
		{
			return;
		}
		
		mHasTouched = true;

		StartCoroutine(StepTouch());
	}

	private IEnumerator StepTouch()
	{
		bodyTrigger.enabled = false;

		sound.Play(pickupSound);
		yield return StartCoroutine(StepFlyToTarget());

		sound.Play(explodeSound);
		sound.RemoveAllSources(2);

		World.current.SpawnAgent(Family.FX_BALLOON_BOMB, body.position + Vector3.up, Quaternion.identity);

		SMMTools.SetActive(gameObject, false);

		int lv = World.current.levelKey;
		
		if (!Preference.profile.HasAcquiredLevelCoin(lv, bonusCoin.coinId))
		{
			SMMTools.SetActive(bonusCoin.gameObject, true);
		}
	}

	private IEnumerator StepFlyToTarget()
	{
		float timer = 0;

		Vector3 start = body.position;
		Vector3 end = bonusCoin.body.position;

		// Duration is distance over speed, so 10 units at flySpeed 5 take 2 s; a zero distance
		// makes timer / 0 infinite, which Clamp01 turns into 1 on the first frame.
		float sec = (start - end).magnitude / flySpeed;

		while (true)
		{
			timer += Time.deltaTime;
			
			float progress = Mathf.Clamp01(timer / sec);
			
			body.position = Vector3.Lerp(start, end, progress);
			
			if (progress >= 1f)
				break;
			
			yield return null;
		}

	}

	void Awake()
	{
		int lv = World.current.levelKey;
		int total = Level.GetTotalCoins(lv);
		if (bonusCoin.coinId >= total)
		{
			SMMTools.SetActive(gameObject, false);
			return;
		}

		// Debug coins return before registration, so this bubble is not reset with the level.
		if (bonusCoin.debug)
		{
			return;
		}

		mSpawnPoint = body.position;

		mHasTouched = false;

		World.current.AddResettable(this);

		SMMTools.SetActive(coinPlane, !Preference.profile.HasAcquiredLevelCoin(lv, bonusCoin.coinId));
	}

	void Start()
	{
		SMMTools.SetActive(bonusCoin.gameObject, false);
	}
	
	public void OnResetLevel()
	{
		StopAllCoroutines();

		mHasTouched = false;

		int lv = World.current.levelKey;
		Profile u = Preference.profile;

		bodyTrigger.enabled = true;

		body.position = mSpawnPoint;

		SMMTools.SetActive(coinPlane, !Preference.profile.HasAcquiredLevelCoin(lv, bonusCoin.coinId));
		// BonusCoinItem.OnResetLevel reactivates an unacquired coin, so if it runs after this
		// method the disable is undone; StepDelayDisableBonusCoin hides it again one frame later.
		SMMTools.SetActive(bonusCoin.gameObject, false);
		SMMTools.SetActive(gameObject, true);

		StartCoroutine(StepDelayDisableBonusCoin());
	}

	private IEnumerator StepDelayDisableBonusCoin()
	{
		yield return null;
		SMMTools.SetActive(bonusCoin.gameObject, false);
	}

}
