/*
 * Introduces the yellow transmuter fruit once. StepPlay plays a short Filo dialogue unless
 * LUNA_GEL is already earned, then starts StepStartLunaGelTutorial. That coroutine shows a
 * tutorial and keeps it up until the player passes detector's x position. The story is earned only
 * when the tutorial ends, and finishing or skipping the dialogue both lead into the same tutorial.
 */
using System.Collections;
using UnityEngine;

public class LunaGelScene : ChatScene
{
	public bool debug = false;
	public Transform detector;
	
	public FiloVoice filoVoice;

	public override IEnumerator StepPlay()
	{
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.LUNA_GEL))
		{
			yield break;
		}
		
		ChatBooth chat = World.current.chat;
		yield return chat.BeginScene(this);
		
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Oh geez, it's another one of those transmuter fruit."));
		yield return filoChat.Say(Localized.Text("I really shouldn't. But they're soooo tasty."));
		yield return filoChat.Say(Localized.Text("Must.\nResist."), filoVoice.hello);
		yield return filoChat.HideCharacter();
		
		yield return chat.EndScene();
		
		StartCoroutine(StepStartLunaGelTutorial());
	}

	bool HasMoonStone()
	{
		// True when World.current.mMoons holds at least one entry.
		return World.current.mMoons.Count > 0;
	}
	
	IEnumerator StepStartLunaGelTutorial() 
	{
		ChatBooth chat = World.current.chat;
		GUIBooth gui = World.current.gui;
		
		// The threshold is read once, so moving the detector afterwards has no effect on this run.
		float threshold = detector.position.x;
		
		gui.ShowTutorial(Localized.Text("Yellow fruit lets you become a [cyan]shining moon[-],\nwhich attracts [red]Fume-Bloom[-] and [orange]SentryBot[-]. Use it as a decoy."));
		yield return new WaitForSeconds(1.0f);
		
		// Checks once per second rather than each frame, so the tutorial can stay up to a second
		// after the crossing; while World.current.player is null the loop just keeps waiting.
		while (true)
		{
			Agent player = World.current.player;
			if (player != null)
			{
				if (player.body.position.x > threshold)
				{
					break;
				}
			}
			yield return new WaitForSeconds(1.0f);
		}
		
		gui.HideTutorial();
		
		// If the player leaves before crossing, the story stays unearned and the dialogue plays
		// again on the next visit.
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.LUNA_GEL);
		SoManyMe.Preference.profile.Commit();
	}

	public override void OnSkipScene()
	{
		StopAllCoroutines();
		base.OnSkipScene();
		
		World.camera.Resume();
		World.current.RestoreFargoControls();
		
		StartCoroutine(StepStartLunaGelTutorial());
	}
}
