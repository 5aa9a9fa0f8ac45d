/*
 * Introduces the shopkeeper the first time this level is played after the devil shop is unlocked,
 * and then opens the shop. Awake sets the starting state: with MEET_SHOPKEEPER earned and debug
 * off, the shopkeeper is activated; otherwise the shop's collider stays disabled until StepPlay or
 * OnSkipScene enables it again. StepPlay runs only when UNLOCK_DEVIL_SHOP is earned and
 * MEET_SHOPKEEPER is not, unless debug is set. Each shopkeeper line is wrapped by a CrossFade into
 * an animation and a Blend to weight 0 afterwards. OnSkipScene zeroes all three animations and
 * reaches the same end state: shopkeeper active, story saved, collider enabled.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class MeetShopkeeperScene : ChatScene
{
	public bool		debug;
	
	public SFX			firstTimeActivateSound;
	public SFX			appearSound;
	public SFX			kohdrofHello;
	public SFX			kohdrofRandom;

	public Transform	focusTarget;
	public Shopkeeper	shopkeeper;
	public Shop			shop;
	public ShopBooth 	shopBooth;
	public FiloVoice	filoVoice;
	public SFXSet		sound;

	void Awake()
	{
		// With debug set this always takes the else branch, so the scene can be replayed from a
		// disabled shop.
		if(!debug && Preference.profile.HasEarnStory(Story.MEET_SHOPKEEPER))
		{
			SMMTools.SetActive(shopkeeper.gameObject, true);
		}
		else
		{
			shop.collider.enabled = false;
		}
	}

	public override IEnumerator StepPlay()
	{
		if(!debug)
		{
			if(Preference.profile.HasEarnStory(Story.MEET_SHOPKEEPER)) yield break;
			if(!Preference.profile.HasEarnStory(Story.UNLOCK_DEVIL_SHOP)) yield break;
		}

		ChatBooth chat = World.current.chat;
		
		Fargo filo = World.current.fargo;

		yield return chat.BeginScene(this);

		sound.Play(firstTimeActivateSound);
		// Two quakes 0.5 s apart, then another 1 s, so the shopkeeper appears 1.5 s after the
		// sound.
		World.camera.Quake(0.3f, 2);
		yield return new WaitForSeconds(0.5f);
		World.camera.Quake(0.3f, 1);
		yield return new WaitForSeconds(1f);

		// Position is read from the still-inactive shopkeeper so the effects spawn where it
		// appears.
		Vector3 pos = shopkeeper.body.position;		
		SMMTools.SetActive(shopkeeper.gameObject, true);

		World.current.SpawnAgent(Family.FX_FIREWORK, pos, Quaternion.identity);
		World.current.SpawnAgent(Family.FX_SMOKE_BOMB, pos, Quaternion.identity);
		sound.Play(appearSound);

		shopkeeper.StartManualControl();
		yield return new WaitForSeconds(0.2f);
		// Both face each other's body position taken at this moment.
		shopkeeper.FaceTo(filo.body.position);
		filo.FaceTo(shopkeeper.body.position);

		World.camera.FlyTo(focusTarget, 2f);

		ChatCharacter devilChat = chat.SpawnChatCharacter(Character.SHOPKEEPER, ChatAnchor.BottomLeft);
		shopkeeper.clip.CrossFade("surprise");
		yield return devilChat.Say(Localized.Text("I AM ALIVE."), kohdrofRandom);
		// Blending the weight to 0 ends the pose so the next CrossFade starts from idle.
		shopkeeper.clip.Blend("surprise", 0);
		devilChat.HideCharacter();

		ChatCharacter filoChat = chat.SpawnChatCharacter(Character.FILO, ChatAnchor.BottomRight);

		yield return filoChat.Say(Localized.Text("Who is it this time."), filoVoice.hello);
		filoChat.HideCharacter();
		
		shopkeeper.clip.CrossFade("greeting");
		yield return devilChat.Say(Localized.Text("I am [red]Kohdrof[-], I make your wish come true.. for a good price."), kohdrofHello);
		shopkeeper.clip.Blend("greeting", 0);
		
		devilChat.HideCharacter();

		yield return filoChat.Say(Localized.Text("I'm the one who bring you back! You should give me some discount."), filoVoice.mischief);
		filoChat.HideCharacter();
		
		shopkeeper.clip.CrossFade("talk");
		yield return devilChat.Say(Localized.Text("Eh, that's.. ok.. maybe."), kohdrofRandom);
		shopkeeper.clip.Blend("talk", 0);
		devilChat.HideCharacter();

		yield return filoChat.Say(Localized.Text("Yeah yeah, so what you have for me?"), filoVoice.curious);
		filoChat.HideCharacter();

		shopkeeper.clip.CrossFade("talk");
		yield return devilChat.Say(Localized.Text("What you desire."), kohdrofRandom);
		shopkeeper.clip.Blend("talk", 0);
		devilChat.HideCharacter();

		shopkeeper.StopManualControl();
		World.camera.Resume();
		yield return chat.EndScene();
		// The story is committed before the booth is shown and the collider enabled, so the shop
		// only opens after the meeting is saved.
		Preference.profile.EarnStory(Story.MEET_SHOPKEEPER);
		Preference.profile.Commit();

		shopBooth.ShowShopBooth();
		shop.collider.enabled = true;
	}

	public override void OnSkipScene()
	{
		StopAllCoroutines();
		base.OnSkipScene();
		World.current.RestoreFargoControls();
		shopkeeper.StopManualControl();
		shopkeeper.clip.Blend("talk", 0);
		shopkeeper.clip.Blend("greeting", 0);
		shopkeeper.clip.Blend("surprise", 0);
		SMMTools.SetActive(shopkeeper.gameObject, true);
		Preference.profile.EarnStory(Story.MEET_SHOPKEEPER);
		Preference.profile.Commit();
		World.camera.Resume();
		shop.collider.enabled = true;
	}
}
