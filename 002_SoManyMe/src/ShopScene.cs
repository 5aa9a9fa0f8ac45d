/*
 * Makes the shop appear in a short scene: it is hidden, the camera flies to it, and 3 s in a
 * firework and a smoke bomb (one unit lower) spawn with two sounds as it is reactivated.
 * UNLOCK_DEVIL_SHOP is saved before EndShortScene.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class ShopScene : ChatScene
{
	public bool		debug;
	public Transform focus;
	public GameObject shop;
	public SFX appearSound1;	
	public SFX appearSound2;
	public SFXSet sound;

	public override IEnumerator StepPlay()
	{
		ChatBooth chat = World.current.chat;

		yield return chat.BeginShortScene();

		SMMTools.SetActive(shop, false);
		yield return new WaitForSeconds(1);

		World.camera.FlyTo(focus, 3f);
		yield return new WaitForSeconds(2f);

		// splash
		Vector3 pos = shop.transform.position;		
		World.current.SpawnAgent(Family.FX_FIREWORK, pos, Quaternion.identity);
		World.current.SpawnAgent(Family.FX_SMOKE_BOMB, pos-Vector3.up, Quaternion.identity);

		sound.Play(appearSound1);
		sound.Play(appearSound2);
		SMMTools.SetActive(shop, true);

		yield return new WaitForSeconds(2f);

		Preference.profile.EarnStory(Story.UNLOCK_DEVIL_SHOP);
		Preference.profile.Commit();

		yield return chat.EndShortScene();

		yield break;
	}
}
