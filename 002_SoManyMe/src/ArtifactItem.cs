/*
 * Handles an artifact pickup: Awake resolves the current level's artifact key and hides the object
 * when the level has none or the profile already holds the artifact. The first qualifying trigger
 * contact runs PickUp, which records the artifact in the profile, plays effects, animation and
 * sound, then deactivates the object.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class ArtifactItem : MonoBehaviour {

	public bool debug;
	/// <summary>
	/// Packed value: key / 1024 is the part that AcquireItem branches on, and key % 1024 (equal to
	/// key &amp; 0x3FF for non-negative keys) is the profile index.
	/// </summary>
	private int mArtifactKey;

	public Animation clip;
	
	public ParticleEmitter	idleEffect;

	public ParticleEmitter pickupEffect;

	public ParticleEmitter pickupEffect2;

	public SFX pickupSound;
	public SFXSet sound;

	private bool mIsPicked;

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
		
		// Set before the coroutine starts and never cleared, so the pickup runs at most once per
		// object.
		mIsPicked = true;

		StartCoroutine(PickUp());
	}

	IEnumerator PickUp()
	{
		AcquireItem();
		idleEffect.emit = false;
		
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
			// key / 1024 is 1 here, so a pickup in debug takes the part 1 path for index 2.
			mArtifactKey = 0x402;
			return;
		}

		int lv = World.current.levelKey;

		mArtifactKey = Level.GetArtifactKey(lv);

		if (mArtifactKey == 0)
		{
			SMMTools.SetActive(gameObject, false);
			return;
		}
		
		Profile u = Preference.profile;

		bool bit = (u.GetArtifactStatus(mArtifactKey & 0x3FF) & (Artifact.IN_BLACKSMITH | Artifact.IN_INVENTORY)) > 0;
		
		if (bit)
		{
			SMMTools.SetActive(gameObject, false);
			return;
		}
	}

	private void AcquireItem()
	{
		Profile u = Preference.profile;

		int part = mArtifactKey / 1024;

		byte status = u.GetArtifactStatus(mArtifactKey % 1024);

		//part 1 is the artifact shown in the level, bit 16
		//part 2 is the artifact shown in the cutscene, bit 8
		if (part == 1)
		{
			if ((status & Artifact.IN_BLACKSMITH) <= 0 && (status & Artifact.IN_INVENTORY) <= 0)
			{
				// This is an assignment rather than an OR, so any other stored status bits are
				// dropped.
				status = Artifact.IN_BLACKSMITH;
			}
		}
		else if (part == 2)
		{
			if ((status & Artifact.IN_SHOP) <= 0 && (status & Artifact.IN_INVENTORY) <= 0 && (status & Artifact.IN_BLACKSMITH) <= 0)
			{
				status = Artifact.IN_SHOP;
			}
		}
		else if (part == 0 && (status & Artifact.IN_INVENTORY) <= 0)
		{
			status = Artifact.IN_INVENTORY;
		}

		u.SetArtifactStatus(mArtifactKey % 1024, status);
		u.Commit();

		World.current.gui.ShowArtifact(mArtifactKey);
	}

}
